using System.Threading.Tasks;
using System.Windows;

namespace ZalnoNia.Licensing
{
    /// <summary>
    /// The FVC licence: a licence file the licence server signed, cached after online activation.
    /// Without one the activation dialog is shown at start; the program runs only once a signed
    /// licence is in place.
    /// </summary>
    public class FvcLicenseImpl : ILicenseHandler
    {
        readonly FvcLicenseApiClient m_Api = new FvcLicenseApiClient();
        readonly FvcMachineFingerprint m_Machine = new FvcMachineFingerprint();
        FvcLicenseState m_State = FvcLicenseState.FromStore();

        bool IsLicensed => m_State.Status == FvcLicenseStatus.Valid || m_State.Status == FvcLicenseStatus.Trial;

        /// <summary>Shows the activation dialog; a licence it brings back is used only if the server signed it.</summary>
        public bool ShowActivation(Window owner)
        {
            FvcActivationDialog dlg = new FvcActivationDialog(m_Api, m_Machine);
            if (owner != null && owner.IsVisible)
                dlg.Owner = owner;
            dlg.ShowCurrentLicense(m_State);
            if (dlg.ShowDialog() == true && FvcLicenseFile.Decode(dlg.ActivatedLicenseFile) != null)
            {
                FvcLicenseStore.Save(dlg.ActivatedLicenseFile);
                m_State = FvcLicenseState.FromStore();
            }
            return IsLicensed;
        }

        public void ReleaseLicense()
        {
            FvcLicenseStore.Delete();
            m_State = FvcLicenseState.FromStore();
        }

        public Task<bool> StartupCheck(ProgramConfiguration program_configuration, ApplicationSettings application_settings)
        {
            m_State = FvcLicenseState.FromStore();
            if (IsLicensed)
                return Task.FromResult(true);
            return Task.FromResult(ShowActivation(null));
        }

        public Task DoTrialNagging(Window owner, ProgramConfiguration program_configuration, ApplicationSettings application_settings)
        {
            if (IsTrialMode())
                ShowActivation(owner);
            return Task.CompletedTask;
        }

        public bool IsTrialMode()
        {
            return m_State.IsTrial;
        }

        public Task<bool> IsReaderMode()
        {
            return Task.FromResult(!IsLicensed);
        }

        public Task<string> GetPortalUrlAsync(ApplicationSettings application_settings)
        {
            return Task.FromResult(FvcLicenseApiClient.PortalUrl);
        }

        public string GetOrderURL(ProgramConfiguration program_configuration)
        {
            return ProgramConfiguration.MakeBuyLink();
        }
    }
}
