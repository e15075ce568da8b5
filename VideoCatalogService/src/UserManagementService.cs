/*
 * Lets an admin manage users, API keys and the login requirement over SOAP. Every operation first
 * passes its token through AdminCatalog, so a missing catalog, an empty or invalid token, or a
 * non-admin session all give the same null, empty array, false or Failed result. Creating or
 * reactivating a user is checked against ServerLicenseState.CanAddUser with the current active
 * count. API key creation is capped by MaxUsers as well.
 */
using CoreWCF;

namespace VideoCatalogService
{
    /// <summary>
    /// SOAP user administration on the shared default catalog. Every operation needs an admin
    /// session; new users and API keys are capped by ServerLicenseState.
    /// </summary>
    [GlobalErrorBehavior(typeof(GlobalErrorHandler))]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class UserManagementService : IUserManagementService
    {
        /// <summary>Active keys that have not expired.</summary>
        public static int CountActiveApiKeys(SQLiteVideoCatalog catalog)
        {
            // A key counts when it is active and either has no expiry or expires later than now in
            // UTC, so a key whose ExpiresAt has passed is left out even if IsActive is still set.
            return catalog.GetApiKeys().Count(k => k.IsActive && (k.ExpiresAt == null || k.ExpiresAt > DateTime.UtcNow));
        }

        static SQLiteVideoCatalog? AdminCatalog(string sessionToken)
        {
            var catalog = UserAuthService.GetCatalog();
            if (catalog == null || string.IsNullOrEmpty(sessionToken))
                return null;
            var session = catalog.ValidateSession(sessionToken);
            // Only the Admin role gets the catalog back; a valid session with any other role gets
            // null, just like a bad token.
            return session != null && session.Role == UserRole.Admin ? catalog : null;
        }

        public UserAllowance GetUserAllowance(string sessionToken)
        {
            var catalog = AdminCatalog(sessionToken);
            if (catalog == null)
                return null;
            // API keys share the user cap: KeysAllowed is MaxUsers, the same limit that
            // CreateApiKey checks.
            return new UserAllowance
            {
                Used = catalog.CountActiveUsers(),
                Allowed = ServerLicenseState.MaxUsers,
                IsLicensed = ServerLicenseState.IsLicensed,
                KeysUsed = CountActiveApiKeys(catalog),
                KeysAllowed = ServerLicenseState.MaxUsers
            };
        }

        public CatalogUser[] GetAllUsers(string sessionToken)
        {
            return AdminCatalog(sessionToken)?.GetAllUsers() ?? Array.Empty<CatalogUser>();
        }

        public CatalogUser GetUser(string sessionToken, long userId)
        {
            return AdminCatalog(sessionToken)?.GetUser(userId);
        }

        public long CreateUser(string sessionToken, string username, string password, UserRole role)
        {
            var catalog = AdminCatalog(sessionToken);
            if (catalog == null)
                return CreateUserResult.Failed;
            // The licence tests the count taken before creation, so with a cap of 5 and 5 active
            // users this returns LicenseLimitReached and no row is written.
            if (!ServerLicenseState.CanAddUser(catalog.CountActiveUsers()))
                return CreateUserResult.LicenseLimitReached;
            return catalog.CreateUser(username, password, role);
        }

        public bool UpdateUser(string sessionToken, long userId, string newPassword, int? newRole, bool? isActive)
        {
            var catalog = AdminCatalog(sessionToken);
            if (catalog == null)
                return false;
            // Reactivating an account takes a licence slot like a new one.
            if (isActive == true && catalog.GetUser(userId)?.IsActive == false && !ServerLicenseState.CanAddUser(catalog.CountActiveUsers()))
                return false;
            return catalog.UpdateUser(userId, newPassword, newRole, isActive);
        }

        public bool DeleteUser(string sessionToken, long userId)
        {
            return AdminCatalog(sessionToken)?.DeleteUser(userId) ?? false;
        }

        public void SetAuthenticationRequired(string sessionToken, bool required)
        {
            AdminCatalog(sessionToken)?.SetAuthenticationRequired(required);
        }

        public ApiKeyInfo[] GetApiKeys(string sessionToken)
        {
            return AdminCatalog(sessionToken)?.GetApiKeys() ?? Array.Empty<ApiKeyInfo>();
        }

        public ApiKeyInfo CreateApiKey(string sessionToken, string name, UserRole role, int expiresInDays)
        {
            var catalog = AdminCatalog(sessionToken);
            // Refuses once active keys reach MaxUsers; with a cap of 3 and 3 unexpired active
            // keys, null is returned.
            if (catalog == null || CountActiveApiKeys(catalog) >= ServerLicenseState.MaxUsers)
                return null;
            // The session is looked up again only for its UserID, which is passed as the creating
            // user; AdminCatalog has already shown it is valid.
            var session = catalog.ValidateSession(sessionToken)!;
            // A positive expiresInDays sets expiry that many days from now in UTC, so 30 gives now
            // plus 30 days; zero or a negative value creates a key with no expiry.
            return catalog.CreateApiKey(session.UserID, name, role, expiresInDays > 0 ? DateTime.UtcNow.AddDays(expiresInDays) : null);
        }

        public bool RevokeApiKey(string sessionToken, long keyId)
        {
            return AdminCatalog(sessionToken)?.RevokeApiKey(keyId) ?? false;
        }
    }
}
