namespace ZalnoNia.RemoteUserAuthService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://catalog-service.example/auth/2015", ConfigurationName="RemoteUserAuthService.IUserAuthService")]
    public interface IUserAuthService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/auth/2015/IUserAuthService/Authenticate", ReplyAction="http://catalog-service.example/auth/2015/IUserAuthService/AuthenticateResponse")]
        AuthResult Authenticate(string username, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/auth/2015/IUserAuthService/Authenticate", ReplyAction="http://catalog-service.example/auth/2015/IUserAuthService/AuthenticateResponse")]
        System.Threading.Tasks.Task<AuthResult> AuthenticateAsync(string username, string password);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/auth/2015/IUserAuthService/Logout")]
        void Logout(string sessionToken);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/auth/2015/IUserAuthService/Logout")]
        System.Threading.Tasks.Task LogoutAsync(string sessionToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/auth/2015/IUserAuthService/ValidateSession", ReplyAction="http://catalog-service.example/auth/2015/IUserAuthService/ValidateSessionRespons" +
            "e")]
        bool ValidateSession(string sessionToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/auth/2015/IUserAuthService/ValidateSession", ReplyAction="http://catalog-service.example/auth/2015/IUserAuthService/ValidateSessionRespons" +
            "e")]
        System.Threading.Tasks.Task<bool> ValidateSessionAsync(string sessionToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/auth/2015/IUserAuthService/GetCurrentSession", ReplyAction="http://catalog-service.example/auth/2015/IUserAuthService/GetCurrentSessionRespo" +
            "nse")]
        UserSession GetCurrentSession(string sessionToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/auth/2015/IUserAuthService/GetCurrentSession", ReplyAction="http://catalog-service.example/auth/2015/IUserAuthService/GetCurrentSessionRespo" +
            "nse")]
        System.Threading.Tasks.Task<UserSession> GetCurrentSessionAsync(string sessionToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/auth/2015/IUserAuthService/ChangePassword", ReplyAction="http://catalog-service.example/auth/2015/IUserAuthService/ChangePasswordRespon" +
            "se")]
        bool ChangePassword(string sessionToken, string oldPassword, string newPassword);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/auth/2015/IUserAuthService/ChangePassword", ReplyAction="http://catalog-service.example/auth/2015/IUserAuthService/ChangePasswordRespon" +
            "se")]
        System.Threading.Tasks.Task<bool> ChangePasswordAsync(string sessionToken, string oldPassword, string newPassword);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/auth/2015/IUserAuthService/IsAuthenticationRequired", ReplyAction="http://catalog-service.example/auth/2015/IUserAuthService/IsAuthenticationRe" +
            "quiredResponse")]
        bool IsAuthenticationRequired();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/auth/2015/IUserAuthService/IsAuthenticationRequired", ReplyAction="http://catalog-service.example/auth/2015/IUserAuthService/IsAuthenticationRe" +
            "quiredResponse")]
        System.Threading.Tasks.Task<bool> IsAuthenticationRequiredAsync();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UserRole", Namespace="http://schemas.datacontract.org/2004/07/VideoCatalogService")]
    public enum UserRole : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Admin = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Editor = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Viewer = 2,
    }
}
