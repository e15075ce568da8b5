namespace ZalnoNia.RemoteCatalogService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="QueryType", Namespace="http://schemas.datacontract.org/2004/07/VideoCatalogService")]
    public enum QueryType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LIKE = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BETWEEN = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EQUAL = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NOT_EQUAL = 3,
    }
}
