using System;
using System.Runtime.InteropServices;

namespace ZalnoNia
{
    /// <summary>
    /// Connects to a network share with the given credentials (WNetAddConnection2) so the server's
    /// video folder can be read. LastError is the Windows error code, 0 on success.
    /// </summary>
    public class UNCAccess
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        static extern int WNetAddConnection2(ref NETRESOURCE net_resource, string password, string username, int flags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        static extern int WNetCancelConnection2(string name, int flags, bool force);

        const int RESOURCETYPE_DISK = 1;

        readonly string m_UNCPath;

        public int LastError { get; private set; }

        public UNCAccess(string unc_path, string username, string domain, string password)
        {
            m_UNCPath = unc_path;
            NETRESOURCE nr = new NETRESOURCE { dwType = RESOURCETYPE_DISK, lpRemoteName = unc_path };
            string user = String.IsNullOrEmpty(domain) ? username : domain + "\\" + username;
            try
            {
                LastError = WNetAddConnection2(ref nr, password, user, 0);
            }
            catch (Exception)
            {
                // mpr.dll is there only on Windows.
                LastError = -1;
            }
        }

        /// <summary>Drops the connection made by the constructor.</summary>
        public void NetUseDelete()
        {
            try
            {
                WNetCancelConnection2(m_UNCPath, 0, true);
            }
            catch (Exception)
            {
            }
        }
    }
}
