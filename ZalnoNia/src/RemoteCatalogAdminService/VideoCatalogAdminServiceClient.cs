namespace ZalnoNia.RemoteCatalogAdminService {

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class VideoCatalogAdminServiceClient : System.ServiceModel.ClientBase<ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService>, ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService {
        
        public VideoCatalogAdminServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public long NewCatalogInstance() {
            return base.Channel.NewCatalogInstance();
        }
        
        public System.Threading.Tasks.Task<long> NewCatalogInstanceAsync() {
            return base.Channel.NewCatalogInstanceAsync();
        }
        
        public void SetActiveCatalogInstance(long handle) {
            base.Channel.SetActiveCatalogInstance(handle);
        }
        
        public System.Threading.Tasks.Task SetActiveCatalogInstanceAsync(long handle) {
            return base.Channel.SetActiveCatalogInstanceAsync(handle);
        }
        
        public long GetActiveCatalogInstance() {
            return base.Channel.GetActiveCatalogInstance();
        }
        
        public System.Threading.Tasks.Task<long> GetActiveCatalogInstanceAsync() {
            return base.Channel.GetActiveCatalogInstanceAsync();
        }
        
        public bool Connect(string catalog_file, string password) {
            return base.Channel.Connect(catalog_file, password);
        }
        
        public System.Threading.Tasks.Task<bool> ConnectAsync(string catalog_file, string password) {
            return base.Channel.ConnectAsync(catalog_file, password);
        }
        
        public bool IsCatalogWritable() {
            return base.Channel.IsCatalogWritable();
        }
        
        public System.Threading.Tasks.Task<bool> IsCatalogWritableAsync() {
            return base.Channel.IsCatalogWritableAsync();
        }
        
        public void Vacuum() {
            base.Channel.Vacuum();
        }
        
        public System.Threading.Tasks.Task VacuumAsync() {
            return base.Channel.VacuumAsync();
        }
        
        public void ChangePassword(string new_password) {
            base.Channel.ChangePassword(new_password);
        }
        
        public System.Threading.Tasks.Task ChangePasswordAsync(string new_password) {
            return base.Channel.ChangePasswordAsync(new_password);
        }
        
        public void Disconnect() {
            base.Channel.Disconnect();
        }
        
        public System.Threading.Tasks.Task DisconnectAsync() {
            return base.Channel.DisconnectAsync();
        }
        
        public VideoCatalogService.ConnectionStatus GetConnectionStatus() {
            return base.Channel.GetConnectionStatus();
        }
        
        public System.Threading.Tasks.Task<VideoCatalogService.ConnectionStatus> GetConnectionStatusAsync() {
            return base.Channel.GetConnectionStatusAsync();
        }
        
        public void SetLogFile(string log_file_path) {
            base.Channel.SetLogFile(log_file_path);
        }
        
        public System.Threading.Tasks.Task SetLogFileAsync(string log_file_path) {
            return base.Channel.SetLogFileAsync(log_file_path);
        }
        
        public void CloseLogFile() {
            base.Channel.CloseLogFile();
        }
        
        public System.Threading.Tasks.Task CloseLogFileAsync() {
            return base.Channel.CloseLogFileAsync();
        }
        
        public void SetLogToConsole(bool enable) {
            base.Channel.SetLogToConsole(enable);
        }
        
        public System.Threading.Tasks.Task SetLogToConsoleAsync(bool enable) {
            return base.Channel.SetLogToConsoleAsync(enable);
        }
        
        public string GetServerVersion() {
            return base.Channel.GetServerVersion();
        }
        
        public System.Threading.Tasks.Task<string> GetServerVersionAsync() {
            return base.Channel.GetServerVersionAsync();
        }
        
        public void AddVideoServerMapping(string local_file_root, string local_file_root_no_cloud, string shared_root) {
            base.Channel.AddVideoServerMapping(local_file_root, local_file_root_no_cloud, shared_root);
        }
        
        public System.Threading.Tasks.Task AddVideoServerMappingAsync(string local_file_root, string local_file_root_no_cloud, string shared_root) {
            return base.Channel.AddVideoServerMappingAsync(local_file_root, local_file_root_no_cloud, shared_root);
        }
        
        public void AddPhotoServerMapping(string local_file_root, string local_file_root_no_cloud, string shared_root) {
            base.Channel.AddPhotoServerMapping(local_file_root, local_file_root_no_cloud, shared_root);
        }
        
        public System.Threading.Tasks.Task AddPhotoServerMappingAsync(string local_file_root, string local_file_root_no_cloud, string shared_root) {
            return base.Channel.AddPhotoServerMappingAsync(local_file_root, local_file_root_no_cloud, shared_root);
        }
        
        public void AddActorPhotoServerMapping(string local_file_root, string local_file_root_no_cloud, string shared_root) {
            base.Channel.AddActorPhotoServerMapping(local_file_root, local_file_root_no_cloud, shared_root);
        }
        
        public System.Threading.Tasks.Task AddActorPhotoServerMappingAsync(string local_file_root, string local_file_root_no_cloud, string shared_root) {
            return base.Channel.AddActorPhotoServerMappingAsync(local_file_root, local_file_root_no_cloud, shared_root);
        }

        public string Backup() {
            return base.Channel.Backup();
        }

        public System.Threading.Tasks.Task<string> BackupAsync() {
            return base.Channel.BackupAsync();
        }

        public string RecoverCatalog(string target_path) {
            return base.Channel.RecoverCatalog(target_path);
        }

        public System.Threading.Tasks.Task<string> RecoverCatalogAsync(string target_path) {
            return base.Channel.RecoverCatalogAsync(target_path);
        }

        public string Restore(string catalog_path) {
            return base.Channel.Restore(catalog_path);
        }

        public System.Threading.Tasks.Task<string> RestoreAsync(string catalog_path) {
            return base.Channel.RestoreAsync(catalog_path);
        }

        public bool StartBackup() {
            return base.Channel.StartBackup();
        }

        public System.Threading.Tasks.Task<bool> StartBackupAsync() {
            return base.Channel.StartBackupAsync();
        }

        public VideoCatalogService.BackupStatus GetBackupStatus() {
            return base.Channel.GetBackupStatus();
        }

        public System.Threading.Tasks.Task<VideoCatalogService.BackupStatus> GetBackupStatusAsync() {
            return base.Channel.GetBackupStatusAsync();
        }

        public void CancelBackup() {
            base.Channel.CancelBackup();
        }

        public System.Threading.Tasks.Task CancelBackupAsync() {
            return base.Channel.CancelBackupAsync();
        }

        public bool StartOptimize(bool indexes_only) {
            return base.Channel.StartOptimize(indexes_only);
        }

        public System.Threading.Tasks.Task<bool> StartOptimizeAsync(bool indexes_only) {
            return base.Channel.StartOptimizeAsync(indexes_only);
        }

        public VideoCatalogService.BackupStatus GetOptimizeStatus() {
            return base.Channel.GetOptimizeStatus();
        }

        public System.Threading.Tasks.Task<VideoCatalogService.BackupStatus> GetOptimizeStatusAsync() {
            return base.Channel.GetOptimizeStatusAsync();
        }

        public void CancelOptimize() {
            base.Channel.CancelOptimize();
        }

        public System.Threading.Tasks.Task CancelOptimizeAsync() {
            return base.Channel.CancelOptimizeAsync();
        }

        public bool StartRecover(string target_path) {
            return base.Channel.StartRecover(target_path);
        }

        public System.Threading.Tasks.Task<bool> StartRecoverAsync(string target_path) {
            return base.Channel.StartRecoverAsync(target_path);
        }

        public VideoCatalogService.RecoverStatus GetRecoverStatus() {
            return base.Channel.GetRecoverStatus();
        }

        public System.Threading.Tasks.Task<VideoCatalogService.RecoverStatus> GetRecoverStatusAsync() {
            return base.Channel.GetRecoverStatusAsync();
        }

        public void CancelRecover() {
            base.Channel.CancelRecover();
        }

        public System.Threading.Tasks.Task CancelRecoverAsync() {
            return base.Channel.CancelRecoverAsync();
        }
    }
}
