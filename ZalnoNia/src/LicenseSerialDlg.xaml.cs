/*
 * Shows a licensing dialog that reports the current license state and lets the user unlock,
 * activate or buy the product. When the window loads, it asks the shared QLM validator for the
 * startup license state and writes trial, subscription or activation text into license_info. The
 * button handlers send the typed serial back through that same validator. A successful unlock or
 * activation sets DialogResult to true. Activation also saves the serial through the application
 * settings and through the QLM license.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using QLM;
namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for LicenseSerialDlg.xaml
    /// </summary>
    public partial class LicenseSerialDlg : Window
    {
        /// <summary>
        /// One validator instance serves both the load-time check and every button handler, so the
        /// evaluation data read in Window_Loaded comes from the same object that later validates
        /// the serial.
        /// </summary>
        QLMLicenseValidator5 lv = new QLMLicenseValidator5();
        /// <summary>
        /// The caller sets this before the window loads; it only picks between trial wording and
        /// expiry or subscription wording in Window_Loaded.
        /// </summary>
        public bool m_IsTrial;
        string activationKey = string.Empty; 
        string computerKey = string.Empty; 
        private ApplicationSettings m_ApplicationSettings;
        protected string webServiceUrl = "http://licensing.example/qlm/qlmservice.asmx";
        protected string communicationEncryptionKey = "{COMMUNICATION-ENCRYPTION-KEY}";

        /// <summary>
        /// The owner is assigned only when the main window exists and is visible, because WPF
        /// rejects an owner window that has not been shown.
        /// </summary>
        public LicenseSerialDlg(ApplicationSettings application_settings)
        {
            InitializeComponent();
            if( MainWindow.m_MainWindow != null && MainWindow.m_MainWindow.IsVisible == true )
            { 
                Owner = MainWindow.m_MainWindow;
            }
            machine_id.Text = System.Environment.MachineName;
            this.m_ApplicationSettings = application_settings;
        }
        /// <summary>
        /// Evaluation licenses append text to license_info, while non-evaluation results replace
        /// it; every string comes from an application resource when one is found, otherwise from
        /// the inline English fallback.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string machineName = System.Environment.MachineName;
            bool filterByMachine = true;
            string message = ""; 

            bool approved = lv.ValidateLicenseAtStartup(machineName, ref filterByMachine, ref message);
            if (lv.IsEvaluation)
            {
                // A negative remaining count means expired, and zero still counts as days left:
                // with 0 days and m_IsTrial set, the label gains "0 Days left of Trial.".
                if (lv.EvaluationRemainingDays < 0)
                {
                    if( m_IsTrial )
                        license_info.Text += Application.Current.TryFindResource("License_TrialExpired") as string ?? "Fully functional trial has expired.";
                    else
                        license_info.Text += Application.Current.TryFindResource("License_Expired") as string ?? "License has expired.";
                }
                else
                {
                    if( m_IsTrial )
                    {
                        string trialDaysLeftFormat = Application.Current.TryFindResource("License_TrialDaysLeft") as string ?? "{0} Days left of Trial.";
                        license_info.Text += string.Format(trialDaysLeftFormat, lv.EvaluationRemainingDays);
                    }
                    else
                    {
                        string subscriptionDaysLeftFormat = Application.Current.TryFindResource("License_SubscriptionDaysLeft") as string ?? "{0} Days left on subscription period.";
                        license_info.Text += string.Format(subscriptionDaysLeftFormat, lv.EvaluationRemainingDays);
                    }
                }
            }
            else
            {
                // Here the bool returned by the startup validation decides the text; message is
                // filled by the validator and is only shown when activation is still needed.
                if (approved)
                {
                    string appActivatedFormat = Application.Current.TryFindResource("Status_AppActivated") as string ?? "{0} is activated on this computer";
                    license_info.Text = string.Format(appActivatedFormat, Properties.app_resources.app_title);
                }
                else
                {
                    string needActivationFormat = Application.Current.TryFindResource("Status_NeedActivation") as string ?? "You need to Activate {0}\n{1}";
                    license_info.Text = string.Format(needActivationFormat, Properties.app_resources.app_title, message);
                }
            }
        }
        private void OnClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Validates the serial against this machine's name; on success, setting DialogResult ends
        /// the dialog with true after the confirmation box closes, and on failure the window stays
        /// open for another try.
        /// </summary>
        private void OnUnlock(object sender, RoutedEventArgs e)
        {
            var serial_text = serial.Text; 
            string machineName = System.Environment.MachineName;
            bool filterByMachine = true;
            string message         = ""; 

            bool Approved1   = lv.ValidateLicense(serial_text, "", machineName, ref filterByMachine, ref message); 

            if( Approved1 == true )
            {
                string approvedTitle = Application.Current.TryFindResource("Dialog_Approved_Title") as string ?? "Approved";
                string licenseApproved = Application.Current.TryFindResource("Dialog_LicenseApproved_Message") as string ?? "License approved : ";
                FvcDialog dialog = new FvcDialog(approvedTitle, licenseApproved + message);
                dialog.ShowDialog();
                DialogResult = true; 
            }
            else
            { 
                string invalidTitle = Application.Current.TryFindResource("Dialog_Invalid_Title") as string ?? "Invalid";
                string licenseNotApproved = Application.Current.TryFindResource("Dialog_LicenseNotApproved_Message") as string ?? "License not approved : ";
                FvcDialog dialog = new FvcDialog(invalidTitle, licenseNotApproved + message); 
                dialog.ShowDialog();
            }
        }

        private void OnBuy(object sender, RoutedEventArgs e)
        {
            // Only the product id "vidine" gets a generated order link; every other product opens
            // the fixed store page. UseShellExecute is required so that the URL opens in the
            // default browser instead of being started as an executable.
            if (Properties.app_resources.product_id == "vidine")
            {
                string order_url = ProgramConfiguration.MakeBuyLink();
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = order_url, UseShellExecute = true });
            }
            else //fvc or default
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = "https://store.example/order/?utm_source=fvc_app", UseShellExecute = true });
            }
        }
        /// <summary>
        /// The parameters are overwritten before use: the typed serial is stored as both keys,
        /// first in the application settings and then in the QLM license. A failure in the QLM
        /// store is shown, but the success dialog and DialogResult still follow.
        /// </summary>
        void WasActivated(string activationKey, string computerKey, string message)
        {
            Mouse.OverrideCursor = null;
            activationKey = serial.Text;
            computerKey = activationKey;
            m_ApplicationSettings.StoreKeys(activationKey, computerKey);
            try
            {
                lv.QlmLicense.StoreKeys(activationKey, computerKey);
            }
            catch (Exception ex)
            {
                string qlmStoreKeyMsg = Application.Current.TryFindResource("Dialog_FailedQlmStoreKey_Message") as string ?? "Failed to qlm store key:\n{0}";
                MessageBox.Show(string.Format(qlmStoreKeyMsg, ex.Message));
            }
            string activatedTitle = Application.Current.TryFindResource("Dialog_Activated_Title") as string ?? "Activated";
            string activationSuccessMsg = Application.Current.TryFindResource("Dialog_ActivationSuccess_Message") as string ?? "Fast ZalnoNia Successfully Activated\n ";
            new FvcDialog(activatedTitle, activationSuccessMsg + message) { Owner = this }.ShowDialog(); 
            DialogResult = true;
        }
        /// <summary>
        /// Activation tries the serial without any machine filter first, then again bound to this
        /// machine's name; the same message variable is passed by reference to both calls, so the
        /// second call receives whatever the first one left in it.
        /// </summary>
        private void OnActivate(object sender, RoutedEventArgs e)
        {
            try
            { 
                string message = string.Empty; 
                // The wait cursor is cleared on every exit path: inside WasActivated, in the
                // failure branch, after the branches and in the catch block. Any exception,
                // including one raised while showing the success dialog, lands in the catch block
                // and is reported in a message box.
                Mouse.OverrideCursor     = Cursors.Wait;
                bool filterByMachine     = false; 
                // An empty machine name with filterByMachine false lets a serial that is not tied
                // to a computer validate; only if this fails is the machine-bound check attempted.
                bool approved            = lv.ValidateLicense(serial.Text, "", "", ref filterByMachine, ref message);
                if (approved)
                {
                    WasActivated(activationKey, computerKey, message);
                }
                else
                {
                    string machineName = System.Environment.MachineName;
                    filterByMachine = true;
                    approved = lv.ValidateLicense(serial.Text, "", machineName, ref filterByMachine, ref message);
                    if (approved)
                    {
                        WasActivated(activationKey, computerKey, message);
                    }
                    else
                    {
                        Mouse.OverrideCursor = null;
                        string activationFailedTitle = Application.Current.TryFindResource("Dialog_ActivationFailed_Title") as string ?? "Activation Failed";
                        string notActivatedMsg = Application.Current.TryFindResource("Dialog_NotActivated_Message") as string ?? "{0} was NOT Activated : {1}";
                        new FvcDialog(activationFailedTitle, string.Format(notActivatedMsg, Properties.app_resources.app_title, message)) { Owner = this }.ShowDialog();
                    }
                }
                // This runs after either branch, so the cursor is reset even when the success path
                // skips the failure branch's own reset.
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                string exceptionMsg = Application.Current.TryFindResource("Dialog_ExceptionWhileActivating_Message") as string ?? "Exception while activating:\n{0}";
                MessageBox.Show(string.Format(exceptionMsg, ex.Message));
            }
        }
    }
}
