namespace ZalnoNia.RemoteCatalogUploadService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://catalog-service.example/upload/2015", ConfigurationName="RemoteCatalogUploadService.IVideoCatalogUploadService")]
    public interface IVideoCatalogUploadService {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/SetActiveCatal" +
            "ogInstance")]
        void SetActiveCatalogInstance(long handle);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/SetActiveCatal" +
            "ogInstance")]
        System.Threading.Tasks.Task SetActiveCatalogInstanceAsync(long handle);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/GetActiveCatalogI" +
            "nstance", ReplyAction="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/GetActiveCatalogI" +
            "nstanceResponse")]
        long GetActiveCatalogInstance();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/GetActiveCatalogI" +
            "nstance", ReplyAction="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/GetActiveCatalogI" +
            "nstanceResponse")]
        System.Threading.Tasks.Task<long> GetActiveCatalogInstanceAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/UploadFile", ReplyAction="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/UploadFileResp" +
            "onse")]
        ResponseStatus UploadFile(ResponseFile request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/UploadFile", ReplyAction="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/UploadFileResp" +
            "onse")]
        System.Threading.Tasks.Task<ResponseStatus> UploadFileAsync(ResponseFile request);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/AcceptUploadedV" +
            "ideo")]
        void AcceptUploadedVideo(long upload_id, long video_id, string video_file_path);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/AcceptUploadedV" +
            "ideo")]
        System.Threading.Tasks.Task AcceptUploadedVideoAsync(long upload_id, long video_id, string video_file_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/AcceptUploadedI" +
            "mage", ReplyAction="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/AcceptUploadedI" +
            "mageResponse")]
        long AcceptUploadedImage(long upload_id, long owner_video_id, string video_file_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/AcceptUploadedI" +
            "mage", ReplyAction="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/AcceptUploadedI" +
            "mageResponse")]
        System.Threading.Tasks.Task<long> AcceptUploadedImageAsync(long upload_id, long owner_video_id, string video_file_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/AcceptUploadedA" +
            "ctorImage", ReplyAction="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/AcceptUploadedA" +
            "ctorImageResponse")]
        long AcceptUploadedActorImage(long upload_id, long owner_video_id, string video_file_path);

        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/AcceptUploadedA" +
            "ctorImage", ReplyAction="http://catalog-service.example/upload/2015/IVideoCatalogUploadService/AcceptUploadedA" +
            "ctorImageResponse")]
        System.Threading.Tasks.Task<long> AcceptUploadedActorImageAsync(long upload_id, long owner_video_id, string video_file_path);
    }
}
