// Stand-in for the vendor's licence server, which can't be reached from here: it refuses every
// activation and recognises no licence file as signed by it. No key is made and no check passes.
using System.Threading.Tasks;

namespace ZalnoNia.Licensing
{
    public static class FvcLicenseServer
    {
        public static Task<FvcApiResult> ActivateAsync(string licenseKey, string machineId)
        {
            return Task.FromResult(new FvcApiResult
            {
                Ok = false,
                ErrorCode = "LicenseNotFound",
                Error = "The license server did not accept the key."
            });
        }

        /// <summary>Whether the licence file carries the server's signature.</summary>
        public static bool IsSignedByServer(string licenseFile)
        {
            return false;
        }
    }
}
