// Stand-in for Soraco's QLM licence library (QlmLicenseLib, not served by NuGet). No licence server
// can be reached here, so it always refuses: activation gets no answer that ParseResults accepts,
// and no key is ever stored.
namespace QlmLicenseLib
{
    public enum EStoreKeysTo
    {
        ERegistry,
        EFolder,
    }

    public enum EStoreKeysOptions
    {
        EStoreKeysPerUser,
        EStoreKeysPerMachine,
    }

    public interface ILicenseInfo
    {
        string ComputerKey { get; set; }
    }

    public class LicenseInfo : ILicenseInfo
    {
        public string ComputerKey { get; set; } = string.Empty;
    }

    public class QlmLicense
    {
        public const string RefusedMessage = "The license was not validated: no license server accepts this key.";

        public int ProductID { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public string GUID { get; set; }
        public string PublicKey { get; set; }
        public string CommunicationEncryptionKey { get; set; }
        public EStoreKeysTo StoreKeysLocation { get; set; }
        public EStoreKeysOptions StoreKeysOptions { get; set; }
        public string DefaultWebServiceUrl { get; set; }

        /// <summary>No server answers: the response is empty, and ParseResults refuses it.</summary>
        public void ActivateLicense(string webServiceUrl, string activationKey, string computerKey, string computerName,
                                    string qlmVersion, string userData, out string response)
        {
            response = string.Empty;
        }

        /// <summary>Accepts no response: always false.</summary>
        public bool ParseResults(string response, ref ILicenseInfo licenseInfo, ref string message)
        {
            message = RefusedMessage;
            return false;
        }

        /// <summary>Stores nothing.</summary>
        public void StoreKeys(string activationKey, string computerKey)
        {
        }
    }
}
