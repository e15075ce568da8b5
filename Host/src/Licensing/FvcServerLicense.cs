using System.Text.Json;

namespace ZalnoNia.Licensing
{
    /// <summary>
    /// The server's licence: a licence file cached in the store directory after a successful online
    /// activation. Only a file the licence server signed is used; anything else counts as no licence.
    /// </summary>
    public static class FvcServerLicense
    {
        const string CacheFileName = "server-license.lic";
        static string s_StoreDirectory = AppContext.BaseDirectory;

        public static void UseStoreDirectory(string directory)
        {
            s_StoreDirectory = directory;
        }

        static string CachePath => Path.Combine(s_StoreDirectory, CacheFileName);

        /// <summary>The cached licence, or null when there is none or it isn't signed by the licence server.</summary>
        public static FvcLicensePayload ReadCached()
        {
            if (!File.Exists(CachePath))
                return null;
            string licenseFile = File.ReadAllText(CachePath);
            if (!FvcLicenseServer.IsSignedByServer(licenseFile))
                return null;
            return JsonSerializer.Deserialize<FvcLicensePayload>(licenseFile);
        }

        /// <summary>Activates the key with the licence server; a granted licence is cached.</summary>
        public static async Task<FvcApiResult> ActivateOnlineAsync(string licenseKey)
        {
            var result = await FvcLicenseServer.ActivateAsync(licenseKey, Environment.MachineName).ConfigureAwait(false);
            if (result.Ok && !string.IsNullOrEmpty(result.LicenseFile))
            {
                Directory.CreateDirectory(s_StoreDirectory);
                File.WriteAllText(CachePath, result.LicenseFile);
            }
            return result;
        }
    }
}
