using System.Threading.Tasks;

namespace ZalnoNia.Licensing
{
    /// <summary>
    /// Talks to the licence server (FvcLicenseServer). Activation by key or by purchase email
    /// returns what the server answers; the server issues no buy or portal sessions here, so
    /// CreateBuySessionUrlAsync gives null and callers use their static links.
    /// </summary>
    public class FvcLicenseApiClient
    {
        public const string PortalUrl = "https://vendor-site.example/account/";

        public Task<FvcApiResult> ActivateByKeyAsync(string licenseKey, FvcMachineFingerprint machine)
        {
            return FvcLicenseServer.ActivateAsync(licenseKey, machine.MachineId);
        }

        public Task<FvcApiResult> ActivateByEmailAsync(string email, FvcMachineFingerprint machine)
        {
            return FvcLicenseServer.ActivateAsync(email, machine.MachineId);
        }

        public Task<string> CreateBuySessionUrlAsync(string licenseKey, string product)
        {
            return Task.FromResult<string>(null);
        }
    }
}
