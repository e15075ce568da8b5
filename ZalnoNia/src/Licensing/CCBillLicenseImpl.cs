using System.Threading.Tasks;

namespace ZalnoNia
{
    /// <summary>
    /// The subscription login of the CCBill dialog. The subscription server can't be reached, so
    /// no login succeeds: GetLicense gives null and the dialog shows its failure message.
    /// </summary>
    public static class CCBillLicenseImpl
    {
        public static Task<CCBillLicense> GetLicense(string user, string password)
        {
            return Task.FromResult<CCBillLicense>(null);
        }
    }
}
