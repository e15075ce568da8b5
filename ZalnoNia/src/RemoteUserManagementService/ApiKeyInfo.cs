namespace ZalnoNia.RemoteUserManagementService {
    using System.Runtime.Serialization;
    using System;

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ApiKeyInfo", Namespace="http://schemas.datacontract.org/2004/07/VideoCatalogService")]
    public class ApiKeyInfo {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime CreatedAt { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> ExpiresAt { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long ID { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsActive { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Key { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> LastUsedAt { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ZalnoNia.RemoteUserAuthService.UserRole Role { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long UserID { get; set; }
    }
}
