using System.Threading.Tasks;
using System.Windows;

namespace ZalnoNia
{
    /// <summary>The licence system the program runs under (LicenseFactory picks it).</summary>
    public interface ILicenseHandler
    {
        /// <summary>False ends the program: no valid licence and none activated.</summary>
        Task<bool> StartupCheck(ProgramConfiguration program_configuration, ApplicationSettings application_settings);
        Task DoTrialNagging(Window owner, ProgramConfiguration program_configuration, ApplicationSettings application_settings);
        bool IsTrialMode();
        /// <summary>True when the catalog may only be read, not edited.</summary>
        Task<bool> IsReaderMode();
        Task<string> GetPortalUrlAsync(ApplicationSettings application_settings);
        string GetOrderURL(ProgramConfiguration program_configuration);
        /// <summary>Shows the activation dialog and keeps the licence it brings back; true when licensed.</summary>
        bool ShowActivation(Window owner);
        /// <summary>Removes this computer's licence; its seat is freed on the account page.</summary>
        void ReleaseLicense();
    }
}
