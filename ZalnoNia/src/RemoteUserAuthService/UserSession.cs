namespace ZalnoNia.RemoteUserAuthService {
    using System.Runtime.Serialization;
    using System;

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UserSession", Namespace="http://schemas.datacontract.org/2004/07/VideoCatalogService")]
    public class UserSession {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime ExpiresAt { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ZalnoNia.RemoteUserAuthService.UserRole Role { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long UserID { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Username { get; set; }
    }
}
