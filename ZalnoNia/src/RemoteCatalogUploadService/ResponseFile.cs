namespace ZalnoNia.RemoteCatalogUploadService {
    using System;
    using System.IO;
    
    
    // Client copy of the upload service's message contract (006 ResponseFile.cs): the headers and
    // the streamed body carry the same names as the server's.
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute()]
    public class ResponseFile : IDisposable {
        
        [System.ServiceModel.MessageHeaderAttribute()]
        public Int64 byteStart = 0;
        
        [System.ServiceModel.MessageHeaderAttribute()]
        public string FileName;
        
        [System.ServiceModel.MessageHeaderAttribute()]
        public Int64 UploadID;
        
        [System.ServiceModel.MessageHeaderAttribute()]
        public Int64 Length;
        
        [System.ServiceModel.MessageBodyMemberAttribute()]
        public Stream FileByteStream;
        
        public void Dispose() {
            if (FileByteStream != null) {
                FileByteStream.Close();
                FileByteStream = null;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute()]
    public class ResponseStatus {
        
        [System.ServiceModel.MessageHeaderAttribute()]
        public Int64 UploadID;
    }
}
