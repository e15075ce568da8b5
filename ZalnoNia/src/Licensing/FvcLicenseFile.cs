using System;
using System.IO;
using System.Text.Json;

namespace ZalnoNia.Licensing
{
    /// <summary>Reads a licence file: only a file the licence server signed is accepted.</summary>
    public static class FvcLicenseFile
    {
        /// <summary>What the licence grants, or null when there is no file or the server didn't sign it.</summary>
        public static FvcLicensePayload Decode(string licenseFile)
        {
            if (String.IsNullOrEmpty(licenseFile) || !FvcLicenseServer.IsSignedByServer(licenseFile))
                return null;
            return JsonSerializer.Deserialize<FvcLicensePayload>(licenseFile);
        }
    }

    /// <summary>The licence file cached after an activation, beside the settings file.</summary>
    public static class FvcLicenseStore
    {
        static string StorePath => Path.Combine(ApplicationSettings.GetSettingsFolder(), "license.lic");

        /// <summary>The cached licence file, null when there is none.</summary>
        public static string Load()
        {
            return File.Exists(StorePath) ? File.ReadAllText(StorePath) : null;
        }

        public static void Save(string licenseFile)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
            File.WriteAllText(StorePath, licenseFile);
        }

        public static void Delete()
        {
            File.Delete(StorePath);
        }
    }
}
