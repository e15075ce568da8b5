namespace ZalnoNia.RemoteCatalogAdminService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ConnectionStatus", Namespace="http://schemas.datacontract.org/2004/07/VideoCatalogService")]
    public enum ConnectionStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DISCONNECTED = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CONNECTING = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CONNECTED = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ERROR_CATALOG_MISSING = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ERROR_CONNECTION = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ERROR_PASSWORD_WRONG = 5,
    }
}
