/*
 * Handles login, logout, session checks and password changes over SOAP, resolving the default
 * catalog again on every call and forwarding to its SQLite methods. A token counts as a session
 * only while that catalog's ValidateSession returns it. Failures come back as false, null or a
 * failed AuthResult rather than as faults.
 */
using CoreWCF;

namespace VideoCatalogService
{
    /// <summary>
    /// SOAP login service on the shared default catalog: sessions are the catalog's Sessions rows.
    /// </summary>
    [GlobalErrorBehavior(typeof(GlobalErrorHandler))]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class UserAuthService : IUserAuthService
    {
        /// <summary>
        /// Null when the default instance's catalog is not a SQLiteVideoCatalog; every caller here
        /// treats that as no service.
        /// </summary>
        internal static SQLiteVideoCatalog? GetCatalog()
        {
            return VideoCatalogInstanceManager.GetVideoCatalog(VideoCatalogInstanceManager.GetOrCreateDefaultInstance()) as SQLiteVideoCatalog;
        }

        public AuthResult Authenticate(string username, string password)
        {
            var catalog = GetCatalog();
            if (catalog == null)
                return new AuthResult { Success = false, ErrorMessage = "Catalog not available" };
            // Null credentials become empty strings, so the catalog never receives null.
            return catalog.AuthenticateUser(username ?? "", password ?? "");
        }

        public void Logout(string sessionToken)
        {
            GetCatalog()?.InvalidateSession(sessionToken);
        }

        public bool ValidateSession(string sessionToken)
        {
            return GetCurrentSession(sessionToken) != null;
        }

        public UserSession GetCurrentSession(string sessionToken)
        {
            // Null or empty tokens are rejected before the catalog is looked up, and both
            // ValidateSession and ChangePassword depend on this check.
            if (string.IsNullOrEmpty(sessionToken))
                return null;
            return GetCatalog()?.ValidateSession(sessionToken);
        }

        public bool ChangePassword(string sessionToken, string oldPassword, string newPassword)
        {
            var session = GetCurrentSession(sessionToken);
            if (session == null || string.IsNullOrEmpty(newPassword))
                return false;
            return GetCatalog()!.ChangeUserPassword(session.UserID, oldPassword, newPassword);
        }

        public bool IsAuthenticationRequired()
        {
            var catalog = GetCatalog();
            return catalog != null && catalog.IsAuthenticationRequired();
        }
    }
}
