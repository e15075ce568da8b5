namespace ZalnoNia.RemoteUserManagementService {
    using System.Runtime.Serialization;
    using System;


    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CatalogUser", Namespace="http://schemas.datacontract.org/2004/07/VideoCatalogService")]
    public class CatalogUser {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime CreatedAt { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long ID { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsActive { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> LastLogin { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ZalnoNia.RemoteUserAuthService.UserRole Role { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Username { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UserAllowance", Namespace="http://schemas.datacontract.org/2004/07/VideoCatalogService")]
    public class UserAllowance {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Allowed { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsLicensed { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int KeysAllowed { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int KeysUsed { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Used { get; set; }
        
        public bool AtLimit {
            get {
                return this.Used >= this.Allowed;
            }
        }
        
        public bool AtKeyLimit {
            get {
                return this.KeysUsed >= this.KeysAllowed;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class UserManagementServiceClient : System.ServiceModel.ClientBase<ZalnoNia.RemoteUserManagementService.IUserManagementService>, ZalnoNia.RemoteUserManagementService.IUserManagementService {
        
        public UserManagementServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Gets the current license and key usage for the authenticated user's account.
        /// </summary>
        /// <param name="sessionToken">Session token of the authenticated user.</param>
        /// <returns>
        /// A <see cref="UserAllowance"/> with current usage counts and license state.
        /// </returns>
        public ZalnoNia.RemoteUserManagementService.UserAllowance GetUserAllowance(string sessionToken) {
            return base.Channel.GetUserAllowance(sessionToken);
        }
        
        /// <summary>
        /// Gets the current license and key usage for the authenticated user's account.
        /// </summary>
        /// <param name="sessionToken">Session token of the authenticated user.</param>
        /// <returns>
        /// A <see cref="UserAllowance"/> with current usage counts and license state.
        /// </returns>
        public System.Threading.Tasks.Task<ZalnoNia.RemoteUserManagementService.UserAllowance> GetUserAllowanceAsync(string sessionToken) {
            return base.Channel.GetUserAllowanceAsync(sessionToken);
        }
        
        /// <summary>
        /// Lists all users.
        /// </summary>
        /// <param name="sessionToken">Session token of the caller.</param>
        /// <returns>Array of all user accounts.</returns>
        public ZalnoNia.RemoteUserManagementService.CatalogUser[] GetAllUsers(string sessionToken) {
            return base.Channel.GetAllUsers(sessionToken);
        }
        
        /// <summary>
        /// Lists all users.
        /// </summary>
        /// <param name="sessionToken">Session token of the caller.</param>
        /// <returns>Array of all user accounts.</returns>
        public System.Threading.Tasks.Task<ZalnoNia.RemoteUserManagementService.CatalogUser[]> GetAllUsersAsync(string sessionToken) {
            return base.Channel.GetAllUsersAsync(sessionToken);
        }
        
        /// <summary>
        /// Retrieves a single user by ID.
        /// </summary>
        /// <param name="sessionToken">Session token of the caller.</param>
        /// <param name="userId">ID of the user to retrieve.</param>
        /// <returns>The requested user.</returns>
        public ZalnoNia.RemoteUserManagementService.CatalogUser GetUser(string sessionToken, long userId) {
            return base.Channel.GetUser(sessionToken, userId);
        }
        
        /// <summary>
        /// Retrieves a single user by ID.
        /// </summary>
        /// <param name="sessionToken">Session token of the caller.</param>
        /// <param name="userId">ID of the user to retrieve.</param>
        /// <returns>The requested user.</returns>
        public System.Threading.Tasks.Task<ZalnoNia.RemoteUserManagementService.CatalogUser> GetUserAsync(string sessionToken, long userId) {
            return base.Channel.GetUserAsync(sessionToken, userId);
        }
        
        /// <summary>
        /// Creates a new user account.
        /// </summary>
        /// <param name="sessionToken">Session token of the caller.</param>
        /// <param name="username">Login name for the new account.</param>
        /// <param name="password">Initial password.</param>
        /// <param name="role">Role to assign.</param>
        /// <returns>The ID of the newly created user.</returns>
        public long CreateUser(string sessionToken, string username, string password, ZalnoNia.RemoteUserAuthService.UserRole role) {
            return base.Channel.CreateUser(sessionToken, username, password, role);
        }
        
        /// <summary>
        /// Creates a new user account.
        /// </summary>
        /// <param name="sessionToken">Session token of the caller.</param>
        /// <param name="username">Login name for the new account.</param>
        /// <param name="password">Initial password.</param>
        /// <param name="role">Role to assign.</param>
        /// <returns>The ID of the newly created user.</returns>
        public System.Threading.Tasks.Task<long> CreateUserAsync(string sessionToken, string username, string password, ZalnoNia.RemoteUserAuthService.UserRole role) {
            return base.Channel.CreateUserAsync(sessionToken, username, password, role);
        }
        
        /// <summary>
        /// Updates a user's password, role, or active state.
        /// </summary>
        /// <param name="sessionToken">Session token of the caller.</param>
        /// <param name="userId">ID of the user to update.</param>
        /// <param name="newPassword">New password.</param>
        /// <param name="newRole">New role as an integer.</param>
        /// <param name="isActive">New active state.</param>
        /// <returns><c>true</c> if the update succeeded.</returns>
        public bool UpdateUser(string sessionToken, long userId, string newPassword, System.Nullable<int> newRole, System.Nullable<bool> isActive) {
            return base.Channel.UpdateUser(sessionToken, userId, newPassword, newRole, isActive);
        }
        
        /// <summary>
        /// Updates a user's password, role, or active state.
        /// </summary>
        /// <param name="sessionToken">Session token of the caller.</param>
        /// <param name="userId">ID of the user to update.</param>
        /// <param name="newPassword">New password.</param>
        /// <param name="newRole">New role as an integer.</param>
        /// <param name="isActive">New active state.</param>
        /// <returns><c>true</c> if the update succeeded.</returns>
        public System.Threading.Tasks.Task<bool> UpdateUserAsync(string sessionToken, long userId, string newPassword, System.Nullable<int> newRole, System.Nullable<bool> isActive) {
            return base.Channel.UpdateUserAsync(sessionToken, userId, newPassword, newRole, isActive);
        }
        
        /// <summary>
        /// Deletes a user account.
        /// </summary>
        /// <param name="sessionToken">Session token of the caller.</param>
        /// <param name="userId">ID of the user to delete.</param>
        /// <returns><c>true</c> if the deletion succeeded.</returns>
        public bool DeleteUser(string sessionToken, long userId) {
            return base.Channel.DeleteUser(sessionToken, userId);
        }
        
        /// <summary>
        /// Deletes a user account.
        /// </summary>
        /// <param name="sessionToken">Session token of the caller.</param>
        /// <param name="userId">ID of the user to delete.</param>
        /// <returns><c>true</c> if the deletion succeeded.</returns>
        public System.Threading.Tasks.Task<bool> DeleteUserAsync(string sessionToken, long userId) {
            return base.Channel.DeleteUserAsync(sessionToken, userId);
        }
        
        /// <summary>
        /// Enables or disables the authentication requirement for catalog connections.
        /// </summary>
        /// <param name="sessionToken">Session token of the caller.</param>
        /// <param name="required">
        /// <c>true</c> to require login before connecting; <c>false</c> to allow unauthenticated connections.
        /// </param>
        public void SetAuthenticationRequired(string sessionToken, bool required) {
            base.Channel.SetAuthenticationRequired(sessionToken, required);
        }
        
        /// <summary>
        /// Enables or disables the authentication requirement for catalog connections.
        /// </summary>
        /// <param name="sessionToken">Session token of the caller.</param>
        /// <param name="required">
        /// <c>true</c> to require login before connecting; <c>false</c> to allow unauthenticated connections.
        /// </param>
        public System.Threading.Tasks.Task SetAuthenticationRequiredAsync(string sessionToken, bool required) {
            return base.Channel.SetAuthenticationRequiredAsync(sessionToken, required);
        }
        
        /// <summary>
        /// Lists all API keys.
        /// </summary>
        /// <param name="sessionToken">Session token of the caller.</param>
        /// <returns>Array of all API keys.</returns>
        public ZalnoNia.RemoteUserManagementService.ApiKeyInfo[] GetApiKeys(string sessionToken) {
            return base.Channel.GetApiKeys(sessionToken);
        }
        
        /// <summary>
        /// Lists all API keys.
        /// </summary>
        /// <param name="sessionToken">Session token of the caller.</param>
        /// <returns>Array of all API keys.</returns>
        public System.Threading.Tasks.Task<ZalnoNia.RemoteUserManagementService.ApiKeyInfo[]> GetApiKeysAsync(string sessionToken) {
            return base.Channel.GetApiKeysAsync(sessionToken);
        }
        
        /// <summary>
        /// Creates a new API key.
        /// </summary>
        /// <param name="sessionToken">Session token of the caller.</param>
        /// <param name="name">Human-readable label for the key.</param>
        /// <param name="role">Role to assign.</param>
        /// <param name="expiresInDays">Days until expiry.</param>
        /// <returns><see cref="ApiKeyInfo"/> of the created key.</returns>
        public ZalnoNia.RemoteUserManagementService.ApiKeyInfo CreateApiKey(string sessionToken, string name, ZalnoNia.RemoteUserAuthService.UserRole role, int expiresInDays) {
            return base.Channel.CreateApiKey(sessionToken, name, role, expiresInDays);
        }
        
        /// <summary>
        /// Creates a new API key.
        /// </summary>
        /// <param name="sessionToken">Session token of the caller.</param>
        /// <param name="name">Human-readable label for the key.</param>
        /// <param name="role">Role to assign.</param>
        /// <param name="expiresInDays">Days until expiry.</param>
        /// <returns><see cref="ApiKeyInfo"/> of the created key.</returns>
        public System.Threading.Tasks.Task<ZalnoNia.RemoteUserManagementService.ApiKeyInfo> CreateApiKeyAsync(string sessionToken, string name, ZalnoNia.RemoteUserAuthService.UserRole role, int expiresInDays) {
            return base.Channel.CreateApiKeyAsync(sessionToken, name, role, expiresInDays);
        }
        
        /// <summary>
        /// Revokes an API key by ID.
        /// </summary>
        /// <param name="sessionToken">Session token of the caller.</param>
        /// <param name="keyId">ID of the key to revoke.</param>
        /// <returns><c>true</c> if the key was revoked.</returns>
        public bool RevokeApiKey(string sessionToken, long keyId) {
            return base.Channel.RevokeApiKey(sessionToken, keyId);
        }
        
        /// <summary>
        /// Revokes an API key by ID.
        /// </summary>
        /// <param name="sessionToken">Session token of the caller.</param>
        /// <param name="keyId">ID of the key to revoke.</param>
        /// <returns><c>true</c> if the key was revoked.</returns>
        public System.Threading.Tasks.Task<bool> RevokeApiKeyAsync(string sessionToken, long keyId) {
            return base.Channel.RevokeApiKeyAsync(sessionToken, keyId);
        }
    }
}
