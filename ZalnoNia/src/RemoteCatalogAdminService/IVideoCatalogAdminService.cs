namespace ZalnoNia.RemoteCatalogAdminService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://catalog-service.example/admin/2015", ConfigurationName="RemoteCatalogAdminService.IVideoCatalogAdminService")]
    public interface IVideoCatalogAdminService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/NewCatalogInstance", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/NewCatalogInstanceResponse")]
        long NewCatalogInstance();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/NewCatalogInstance", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/NewCatalogInstanceResponse")]
        System.Threading.Tasks.Task<long> NewCatalogInstanceAsync();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/SetActiveCatalogInstance")]
        void SetActiveCatalogInstance(long handle);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/SetActiveCatalogInstance")]
        System.Threading.Tasks.Task SetActiveCatalogInstanceAsync(long handle);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetActiveCatalogInstance", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetActiveCatalogInstanceResponse")]
        long GetActiveCatalogInstance();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetActiveCatalogInstance", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetActiveCatalogInstanceResponse")]
        System.Threading.Tasks.Task<long> GetActiveCatalogInstanceAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/Connect", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/ConnectResponse")]
        bool Connect(string catalog_file, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/Connect", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/ConnectResponse")]
        System.Threading.Tasks.Task<bool> ConnectAsync(string catalog_file, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/IsCatalogWritable", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/IsCatalogWritableResponse")]
        bool IsCatalogWritable();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/IsCatalogWritable", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/IsCatalogWritableResponse")]
        System.Threading.Tasks.Task<bool> IsCatalogWritableAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/Vacuum", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/VacuumResponse")]
        void Vacuum();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/Vacuum", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/VacuumResponse")]
        System.Threading.Tasks.Task VacuumAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/ChangePassword", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/ChangePasswordResponse")]
        void ChangePassword(string new_password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/ChangePassword", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/ChangePasswordResponse")]
        System.Threading.Tasks.Task ChangePasswordAsync(string new_password);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/Disconnect")]
        void Disconnect();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/Disconnect")]
        System.Threading.Tasks.Task DisconnectAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetConnectionStatus", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetConnectionStatusResponse")]
        VideoCatalogService.ConnectionStatus GetConnectionStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetConnectionStatus", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetConnectionStatusResponse")]
        System.Threading.Tasks.Task<VideoCatalogService.ConnectionStatus> GetConnectionStatusAsync();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/SetLogFile")]
        void SetLogFile(string log_file_path);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/SetLogFile")]
        System.Threading.Tasks.Task SetLogFileAsync(string log_file_path);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/CloseLogFile")]
        void CloseLogFile();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/CloseLogFile")]
        System.Threading.Tasks.Task CloseLogFileAsync();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/SetLogToConsole")]
        void SetLogToConsole(bool enable);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/SetLogToConsole")]
        System.Threading.Tasks.Task SetLogToConsoleAsync(bool enable);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetServerVersion", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetServerVersionResponse")]
        string GetServerVersion();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetServerVersion", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetServerVersionResponse")]
        System.Threading.Tasks.Task<string> GetServerVersionAsync();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/AddVideoServerMapping")]
        void AddVideoServerMapping(string local_file_root, string local_file_root_no_cloud, string shared_root);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/AddVideoServerMapping")]
        System.Threading.Tasks.Task AddVideoServerMappingAsync(string local_file_root, string local_file_root_no_cloud, string shared_root);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/AddPhotoServerMapping")]
        void AddPhotoServerMapping(string local_file_root, string local_file_root_no_cloud, string shared_root);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/AddPhotoServerMapping")]
        System.Threading.Tasks.Task AddPhotoServerMappingAsync(string local_file_root, string local_file_root_no_cloud, string shared_root);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/AddActorPhotoServerMapping")]
        void AddActorPhotoServerMapping(string local_file_root, string local_file_root_no_cloud, string shared_root);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/AddActorPhotoServerMapping")]
        System.Threading.Tasks.Task AddActorPhotoServerMappingAsync(string local_file_root, string local_file_root_no_cloud, string shared_root);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/Backup", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/BackupResponse")]
        string Backup();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/Backup", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/BackupResponse")]
        System.Threading.Tasks.Task<string> BackupAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/RecoverCatalog", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/RecoverCatalogResponse")]
        string RecoverCatalog(string target_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/RecoverCatalog", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/RecoverCatalogResponse")]
        System.Threading.Tasks.Task<string> RecoverCatalogAsync(string target_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/Restore", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/RestoreResponse")]
        string Restore(string catalog_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/Restore", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/RestoreResponse")]
        System.Threading.Tasks.Task<string> RestoreAsync(string catalog_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/StartBackup", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/StartBackupResponse")]
        bool StartBackup();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/StartBackup", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/StartBackupResponse")]
        System.Threading.Tasks.Task<bool> StartBackupAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetBackupStatus", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetBackupStatusResponse")]
        VideoCatalogService.BackupStatus GetBackupStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetBackupStatus", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetBackupStatusResponse")]
        System.Threading.Tasks.Task<VideoCatalogService.BackupStatus> GetBackupStatusAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/CancelBackup", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/CancelBackupResponse")]
        void CancelBackup();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/CancelBackup", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/CancelBackupResponse")]
        System.Threading.Tasks.Task CancelBackupAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/StartOptimize", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/StartOptimizeResponse")]
        bool StartOptimize(bool indexes_only);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/StartOptimize", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/StartOptimizeResponse")]
        System.Threading.Tasks.Task<bool> StartOptimizeAsync(bool indexes_only);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetOptimizeStatus", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetOptimizeStatusResponse")]
        VideoCatalogService.BackupStatus GetOptimizeStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetOptimizeStatus", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetOptimizeStatusResponse")]
        System.Threading.Tasks.Task<VideoCatalogService.BackupStatus> GetOptimizeStatusAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/CancelOptimize", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/CancelOptimizeResponse")]
        void CancelOptimize();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/CancelOptimize", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/CancelOptimizeResponse")]
        System.Threading.Tasks.Task CancelOptimizeAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/StartRecover", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/StartRecoverResponse")]
        bool StartRecover(string target_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/StartRecover", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/StartRecoverResponse")]
        System.Threading.Tasks.Task<bool> StartRecoverAsync(string target_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetRecoverStatus", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetRecoverStatusResponse")]
        VideoCatalogService.RecoverStatus GetRecoverStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetRecoverStatus", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/GetRecoverStatusResponse")]
        System.Threading.Tasks.Task<VideoCatalogService.RecoverStatus> GetRecoverStatusAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/CancelRecover", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/CancelRecoverResponse")]
        void CancelRecover();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/CancelRecover", ReplyAction="http://catalog-service.example/admin/2015/IVideoCatalogAdminService/CancelRecoverResponse")]
        System.Threading.Tasks.Task CancelRecoverAsync();
    }
}
