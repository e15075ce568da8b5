namespace ZalnoNia.RemoteUserManagementService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://catalog-service.example/usermgmt/2015", ConfigurationName="RemoteUserManagementService.IUserManagementService")]
    public interface IUserManagementService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/GetApiKeys", ReplyAction="http://catalog-service.example/usermgmt/2015/IUserManagementService/GetApiKeysRe" +
            "sponse")]
        ApiKeyInfo[] GetApiKeys(string sessionToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/GetApiKeys", ReplyAction="http://catalog-service.example/usermgmt/2015/IUserManagementService/GetApiKeysRe" +
            "sponse")]
        System.Threading.Tasks.Task<ApiKeyInfo[]> GetApiKeysAsync(string sessionToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/CreateApiKey", ReplyAction="http://catalog-service.example/usermgmt/2015/IUserManagementService/CreateApiKeyRe" +
            "sponse")]
        ApiKeyInfo CreateApiKey(string sessionToken, string name, ZalnoNia.RemoteUserAuthService.UserRole role, int expiresInDays);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/CreateApiKey", ReplyAction="http://catalog-service.example/usermgmt/2015/IUserManagementService/CreateApiKeyRe" +
            "sponse")]
        System.Threading.Tasks.Task<ApiKeyInfo> CreateApiKeyAsync(string sessionToken, string name, ZalnoNia.RemoteUserAuthService.UserRole role, int expiresInDays);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/RevokeApiKey", ReplyAction="http://catalog-service.example/usermgmt/2015/IUserManagementService/RevokeApiKeyRe" +
            "sponse")]
        bool RevokeApiKey(string sessionToken, long keyId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/RevokeApiKey", ReplyAction="http://catalog-service.example/usermgmt/2015/IUserManagementService/RevokeApiKeyRe" +
            "sponse")]
        System.Threading.Tasks.Task<bool> RevokeApiKeyAsync(string sessionToken, long keyId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/GetUserAllowance", ReplyAction="http://catalog-service.example/usermgmt/2015/IUserManagementService/GetUserAllowan" +
            "ceResponse")]
        UserAllowance GetUserAllowance(string sessionToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/GetUserAllowance", ReplyAction="http://catalog-service.example/usermgmt/2015/IUserManagementService/GetUserAllowan" +
            "ceResponse")]
        System.Threading.Tasks.Task<UserAllowance> GetUserAllowanceAsync(string sessionToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/GetAllUsers", ReplyAction="http://catalog-service.example/usermgmt/2015/IUserManagementService/GetAllUsersRe" +
            "sponse")]
        CatalogUser[] GetAllUsers(string sessionToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/GetAllUsers", ReplyAction="http://catalog-service.example/usermgmt/2015/IUserManagementService/GetAllUsersRe" +
            "sponse")]
        System.Threading.Tasks.Task<CatalogUser[]> GetAllUsersAsync(string sessionToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/GetUser", ReplyAction="http://catalog-service.example/usermgmt/2015/IUserManagementService/GetUserResp" +
            "onse")]
        CatalogUser GetUser(string sessionToken, long userId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/GetUser", ReplyAction="http://catalog-service.example/usermgmt/2015/IUserManagementService/GetUserResp" +
            "onse")]
        System.Threading.Tasks.Task<CatalogUser> GetUserAsync(string sessionToken, long userId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/CreateUser", ReplyAction="http://catalog-service.example/usermgmt/2015/IUserManagementService/CreateUserRe" +
            "sponse")]
        long CreateUser(string sessionToken, string username, string password, ZalnoNia.RemoteUserAuthService.UserRole role);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/CreateUser", ReplyAction="http://catalog-service.example/usermgmt/2015/IUserManagementService/CreateUserRe" +
            "sponse")]
        System.Threading.Tasks.Task<long> CreateUserAsync(string sessionToken, string username, string password, ZalnoNia.RemoteUserAuthService.UserRole role);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/UpdateUser", ReplyAction="http://catalog-service.example/usermgmt/2015/IUserManagementService/UpdateUserRes" +
            "ponse")]
        bool UpdateUser(string sessionToken, long userId, string newPassword, System.Nullable<int> newRole, System.Nullable<bool> isActive);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/UpdateUser", ReplyAction="http://catalog-service.example/usermgmt/2015/IUserManagementService/UpdateUserRes" +
            "ponse")]
        System.Threading.Tasks.Task<bool> UpdateUserAsync(string sessionToken, long userId, string newPassword, System.Nullable<int> newRole, System.Nullable<bool> isActive);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/DeleteUser", ReplyAction="http://catalog-service.example/usermgmt/2015/IUserManagementService/DeleteUserRes" +
            "ponse")]
        bool DeleteUser(string sessionToken, long userId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/DeleteUser", ReplyAction="http://catalog-service.example/usermgmt/2015/IUserManagementService/DeleteUserRes" +
            "ponse")]
        System.Threading.Tasks.Task<bool> DeleteUserAsync(string sessionToken, long userId);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/SetAuthenticationR" +
            "equired")]
        void SetAuthenticationRequired(string sessionToken, bool required);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/usermgmt/2015/IUserManagementService/SetAuthenticationR" +
            "equired")]
        System.Threading.Tasks.Task SetAuthenticationRequiredAsync(string sessionToken, bool required);
    }
}
