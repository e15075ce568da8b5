namespace ZalnoNia.RemoteCatalogUploadService {

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class VideoCatalogUploadServiceClient : System.ServiceModel.ClientBase<ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService>, ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService {
        
        public VideoCatalogUploadServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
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
        
        public ResponseStatus UploadFile(ResponseFile request) {
            return base.Channel.UploadFile(request);
        }
        
        public System.Threading.Tasks.Task<ResponseStatus> UploadFileAsync(ResponseFile request) {
            return base.Channel.UploadFileAsync(request);
        }
        
        public void AcceptUploadedVideo(long upload_id, long video_id, string video_file_path) {
            base.Channel.AcceptUploadedVideo(upload_id, video_id, video_file_path);
        }
        
        public System.Threading.Tasks.Task AcceptUploadedVideoAsync(long upload_id, long video_id, string video_file_path) {
            return base.Channel.AcceptUploadedVideoAsync(upload_id, video_id, video_file_path);
        }
        
        public long AcceptUploadedImage(long upload_id, long owner_video_id, string video_file_path) {
            return base.Channel.AcceptUploadedImage(upload_id, owner_video_id, video_file_path);
        }
        
        public System.Threading.Tasks.Task<long> AcceptUploadedImageAsync(long upload_id, long owner_video_id, string video_file_path) {
            return base.Channel.AcceptUploadedImageAsync(upload_id, owner_video_id, video_file_path);
        }
        
        public long AcceptUploadedActorImage(long upload_id, long owner_video_id, string video_file_path) {
            return base.Channel.AcceptUploadedActorImage(upload_id, owner_video_id, video_file_path);
        }
        
        public System.Threading.Tasks.Task<long> AcceptUploadedActorImageAsync(long upload_id, long owner_video_id, string video_file_path) {
            return base.Channel.AcceptUploadedActorImageAsync(upload_id, owner_video_id, video_file_path);
        }
    }
}
