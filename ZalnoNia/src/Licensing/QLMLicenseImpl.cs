using System;

namespace ZalnoNia
{
    /// <summary>The older QLM licence: the keys kept in the settings are validated by QLM's validator.</summary>
    public class QLMLicenseImpl
    {
        public bool CheckStoredLicense(ApplicationSettings settings)
        {
            if (String.IsNullOrEmpty(settings.ActivationKey) || String.IsNullOrEmpty(settings.ComputerKey))
                return false;
            bool has_internet = true;
            string message = "";
            return new QLM.LicenseValidator().ValidateLicense(settings.ActivationKey, settings.ComputerKey, Environment.MachineName, ref has_internet, ref message);
        }
    }
}
