// Stand-in for QLM's licence validators (QLM.LicenseValidator and QLMLicenseValidator5). They always
// refuse: every validation returns false with a refusal message, there is no evaluation period and
// no activation key.
using QlmLicenseLib;

namespace QLM
{
    public class LicenseValidator
    {
        public QlmLicense QlmLicenseObject { get; } = new QlmLicense();
        public string ActivationKey { get { return string.Empty; } }
        public bool IsEvaluation { get { return false; } }
        public int EvaluationRemainingDays { get { return -1; } }

        public bool ValidateLicense(string activationKey, string computerKey, string computerName, ref bool hasInternet, ref string message)
        {
            message = QlmLicense.RefusedMessage;
            return false;
        }

        public bool ValidateLicenseAtStartup(string computerName, ref bool hasInternet, ref string message)
        {
            message = QlmLicense.RefusedMessage;
            return false;
        }

        /// <summary>There are no stored keys to delete.</summary>
        public void DeleteKeys()
        {
        }
    }

    public class QLMLicenseValidator5
    {
        public QlmLicense QlmLicense { get; } = new QlmLicense();
        public bool IsEvaluation { get { return false; } }
        public int EvaluationRemainingDays { get { return -1; } }

        public bool ValidateLicense(string activationKey, string computerKey, string computerName, ref bool filterByMachine, ref string message)
        {
            message = QlmLicense.RefusedMessage;
            return false;
        }

        public bool ValidateLicenseAtStartup(string computerName, ref bool filterByMachine, ref string message)
        {
            message = QlmLicense.RefusedMessage;
            return false;
        }
    }
}
