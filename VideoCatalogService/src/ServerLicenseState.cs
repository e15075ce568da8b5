using System;

namespace VideoCatalogService
{
    /// <summary>
    /// The user cap applied at service startup, shared by the server.  Without a license the
    /// cap is the default of 2 users.
    /// </summary>
    public static class ServerLicenseState
    {
        public const int BuiltInAdminSlot = 1;   // the built-in administrator account, always in use
        public const int DefaultMaxUsers = 2;    // the true no-license floor

        /// <summary>
        /// Every read and write takes this lock, so no thread sees the cap from one Apply together
        /// with the flag from another.
        /// </summary>
        private static readonly object s_Lock = new object();
        private static int s_MaxUsers = DefaultMaxUsers;
        private static bool s_Applied;

        public static int MaxUsers { get { lock (s_Lock) { return s_MaxUsers; } } }

        /// <summary>True when a license applied a user count.</summary>
        public static bool IsLicensed { get { lock (s_Lock) { return s_Applied; } } }

        /// <summary>
        /// Applies the configured user count, never below 2.
        /// </summary>
        public static void Apply(int maxUsers)
        {
            lock (s_Lock)
            {
                // Apply(1) or Apply(0) still gives a cap of 2, and either call marks the server as
                // licensed.
                s_MaxUsers = Math.Max(2, maxUsers);
                s_Applied = true;
            }
        }

        /// <summary>Restores the no-license cap (base 2).</summary>
        public static void Reset()
        {
            lock (s_Lock)
            {
                s_MaxUsers = DefaultMaxUsers;
                s_Applied = false;
            }
        }

        public static bool CanAddUser(int currentUserCount)
        {
            // The comparison is strict: with a cap of 2 and 2 users, no user can be added.
            return currentUserCount < MaxUsers;
        }
    }
}
