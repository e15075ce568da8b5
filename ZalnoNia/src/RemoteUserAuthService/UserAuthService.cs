namespace ZalnoNia.RemoteUserAuthService {
    using System.Runtime.Serialization;
    using System;

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AuthResult", Namespace="http://schemas.datacontract.org/2004/07/VideoCatalogService")]
    public class AuthResult {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorMessage { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime ExpiresAt { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Success { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ZalnoNia.RemoteUserAuthService.UserRole Role { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SessionToken { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long UserID { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Username { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class UserAuthServiceClient : System.ServiceModel.ClientBase<ZalnoNia.RemoteUserAuthService.IUserAuthService>, ZalnoNia.RemoteUserAuthService.IUserAuthService {
        
        public UserAuthServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Authenticates with username and password. Does not require an existing session.
        /// </summary>
        /// <param name="username">The username to authenticate with.</param>
        /// <param name="password">The plain-text password.</param>
        /// <returns>An <see cref="AuthResult"/> with the session token on success.</returns>
        public ZalnoNia.RemoteUserAuthService.AuthResult Authenticate(string username, string password) {
            return base.Channel.Authenticate(username, password);
        }
        
        /// <summary>
        /// Authenticates with username and password. Does not require an existing session.
        /// </summary>
        /// <param name="username">The username to authenticate with.</param>
        /// <param name="password">The plain-text password.</param>
        /// <returns>An <see cref="AuthResult"/> with the session token on success.</returns>
        public System.Threading.Tasks.Task<ZalnoNia.RemoteUserAuthService.AuthResult> AuthenticateAsync(string username, string password) {
            return base.Channel.AuthenticateAsync(username, password);
        }
        
        /// <summary>
        /// Invalidates a session server-side.
        /// </summary>
        /// <param name="sessionToken">The session token to invalidate.</param>
        public void Logout(string sessionToken) {
            base.Channel.Logout(sessionToken);
        }
        
        /// <summary>
        /// Invalidates a session server-side.
        /// </summary>
        /// <param name="sessionToken">The session token to invalidate.</param>
        public System.Threading.Tasks.Task LogoutAsync(string sessionToken) {
            return base.Channel.LogoutAsync(sessionToken);
        }
        
        /// <summary>
        /// Returns true if the session token is valid and has not expired.
        /// </summary>
        /// <param name="sessionToken">The session token to validate.</param>
        public bool ValidateSession(string sessionToken) {
            return base.Channel.ValidateSession(sessionToken);
        }
        
        /// <summary>
        /// Returns true if the session token is valid and has not expired.
        /// </summary>
        /// <param name="sessionToken">The session token to validate.</param>
        public System.Threading.Tasks.Task<bool> ValidateSessionAsync(string sessionToken) {
            return base.Channel.ValidateSessionAsync(sessionToken);
        }
        
        /// <summary>
        /// Returns the session that belongs to the given session token.
        /// </summary>
        public ZalnoNia.RemoteUserAuthService.UserSession GetCurrentSession(string sessionToken) {
            return base.Channel.GetCurrentSession(sessionToken);
        }
        
        /// <summary>
        /// Returns the session that belongs to the given session token.
        /// </summary>
        public System.Threading.Tasks.Task<ZalnoNia.RemoteUserAuthService.UserSession> GetCurrentSessionAsync(string sessionToken) {
            return base.Channel.GetCurrentSessionAsync(sessionToken);
        }
        
        /// <summary>
        /// Changes the calling user's password. Requires the old password to match.
        /// </summary>
        /// <param name="sessionToken">The current session token.</param>
        /// <param name="oldPassword">The current password.</param>
        /// <param name="newPassword">The new password.</param>
        public bool ChangePassword(string sessionToken, string oldPassword, string newPassword) {
            return base.Channel.ChangePassword(sessionToken, oldPassword, newPassword);
        }
        
        /// <summary>
        /// Changes the calling user's password. Requires the old password to match.
        /// </summary>
        /// <param name="sessionToken">The current session token.</param>
        /// <param name="oldPassword">The current password.</param>
        /// <param name="newPassword">The new password.</param>
        public System.Threading.Tasks.Task<bool> ChangePasswordAsync(string sessionToken, string oldPassword, string newPassword) {
            return base.Channel.ChangePasswordAsync(sessionToken, oldPassword, newPassword);
        }
        
        /// <summary>
        /// Returns true if authentication is required to connect to catalog databases.
        /// This method does not require a session token—it can be called before authentication.
        /// </summary>
        public bool IsAuthenticationRequired() {
            return base.Channel.IsAuthenticationRequired();
        }
        
        /// <summary>
        /// Returns true if authentication is required to connect to catalog databases.
        /// This method does not require a session token—it can be called before authentication.
        /// </summary>
        public System.Threading.Tasks.Task<bool> IsAuthenticationRequiredAsync() {
            return base.Channel.IsAuthenticationRequiredAsync();
        }
    }
}
