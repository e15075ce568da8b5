using System.Runtime.InteropServices;
using System.Security;

namespace ZalnoNia
{
    [SuppressUnmanagedCodeSecurity]
    internal static class SafeNativeMethods
    {
        /// <summary>The shell's "logical" string order: digit runs compare as numbers, case is ignored.</summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int StrCmpLogicalW(string psz1, string psz2);
    }
}
