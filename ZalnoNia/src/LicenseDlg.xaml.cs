/*
 * Shows the application's license state and lets the user validate, activate, buy or delete a
 * license key. On load it reads the stored activation and computer keys from ApplicationSettings
 * and checks them with the supplied LicenseValidator. If either key is missing, it falls back to
 * startup validation. It then fills license_info with an evaluation, trial, activated or
 * needs-activation message. OnActivate either checks a typed key pair directly or calls the
 * licensing web service and parses its response; on success it saves the keys in
 * ApplicationSettings and through the QLM license object, then ends the dialog with DialogResult
 * true. All user-facing text comes from application resources, with an English fallback when a
 * resource is missing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Xml.Serialization;
using QlmLicenseLib;

namespace ZalnoNia
{
    public partial class LicenseDlg : Window
    {
        /// <summary>
        /// Holds the key pair accepted by the last successful OnActivate. Window_Loaded declares
        /// locals with the same names, so it neither reads nor sets these fields.
        /// </summary>
        private string activationKey = string.Empty;
        private string computerKey = string.Empty;
        /// <summary>
        /// The endpoint and communication key are used only by the online branch of OnActivate,
        /// which assigns the key to the QLM object before each activation call.
        /// </summary>
        protected string webServiceUrl = "https://licensing.example/qlmservice.asmx";
        protected string communicationEncryptionKey = "<COMMUNICATION_ENCRYPTION_KEY>";
        /// <summary>
        /// Version and user data strings are passed unchanged to ActivateLicense.
        /// </summary>
        private string qlmVersion = "5.2.0.18";
        private string qlmUserData = string.Empty;
        QLM.LicenseValidator lv;
        /// <summary>
        /// Set by Window_Loaded when the current key equals either trial key in the resources. It
        /// is public so the caller can read it after the dialog closes.
        /// </summary>
        public bool m_IsTrial;
        ApplicationSettings m_ApplicationSettings;

        /// <summary>
        /// The validator and settings objects are shared with the caller, and this dialog changes
        /// their state. Owner is set only when the main window exists and is visible, because WPF
        /// rejects an Owner window that has not been shown. Online activation is the preselected
        /// mode.
        /// </summary>
        public LicenseDlg(QLM.LicenseValidator validator, ApplicationSettings application_settings)
        {
            this.InitializeComponent();
            this.lv = validator;

            if (MainWindow.m_MainWindow != null && MainWindow.m_MainWindow.IsVisible)
                this.Owner = MainWindow.m_MainWindow;

            // The machine name shown here is the same value passed as the computer name to every
            // validation and activation call.
            machine_id.Text = Environment.MachineName;
            online_activation.IsChecked = true;
            manual_activation.IsChecked = false;
            m_ApplicationSettings = application_settings;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string computerName = Environment.MachineName;
            // hasInternet and message are passed by ref and may be updated by the validator. The
            // returned message appears in the needs-activation text.
            bool hasInternet = true;
            bool validated;
            string message = "";
            // Retrieve stored keys and validate license
            string activationKey = this.m_ApplicationSettings.ActivationKey;
            string computerKey = this.m_ApplicationSettings.ComputerKey;
            // Explicit validation runs only when both stored keys are non-empty. After a
            // successful startup validation, the activation key is taken from the validator, so
            // the trial check and the serial box below can see it.
            if (!string.IsNullOrEmpty(activationKey) && !string.IsNullOrEmpty(computerKey))
                validated = this.lv.ValidateLicense(activationKey, computerKey, computerName, ref hasInternet, ref message);
            else
            {
                validated = this.lv.ValidateLicenseAtStartup(computerName, ref hasInternet, ref message);
                if (validated)
                    activationKey = this.lv.ActivationKey;
            }

            if (!string.IsNullOrEmpty(activationKey))
            {
                // Trial detection is a plain string comparison with the two trial keys from
                // resources, and it is skipped for an empty key.
                if (activationKey == Properties.app_resources.trial_key || activationKey == Properties.app_resources.short_trial_key)
                    m_IsTrial = true;
            }

            // The evaluation branch appends to license_info instead of replacing it and leaves the
            // serial box empty. Only a negative day count means expired, so a count of 0 shows "0
            // Days left of Trial." for a trial key.
            if (this.lv.IsEvaluation)
            {
                if (this.lv.EvaluationRemainingDays < 0)
                {
                    if (m_IsTrial)
                        this.license_info.Text += (Application.Current.TryFindResource("License_TrialExpired") as string ?? "Fully functional trial has expired.");
                    else
                        this.license_info.Text += (Application.Current.TryFindResource("License_Expired") as string ?? "License has expired.");
                }
                else if (m_IsTrial)
                {
                    string trial_format = Application.Current.TryFindResource("License_TrialDaysLeft") as string ?? "{0} Days left of Trial.";
                    this.license_info.Text += string.Format(trial_format, this.lv.EvaluationRemainingDays);
                }
                else
                {
                    string subscription_format = Application.Current.TryFindResource("License_SubscriptionDaysLeft") as string ?? "{0} Days left on subscription period.";
                    this.license_info.Text += string.Format(subscription_format, this.lv.EvaluationRemainingDays);
                }
            }
            else
            {
                // Outside evaluation, the serial box shows the key in use, which may be empty, and
                // license_info is replaced.
                this.serial.Text = activationKey;
                if (validated)
                {
                    string ok_format = Application.Current.TryFindResource("Status_AppActivated") as string ?? "{0} is activated on this computer";
                    this.license_info.Text = string.Format(ok_format, Properties.app_resources.app_title);
                }
                else
                {
                    // {0} receives the application title and {1} receives the validator's message,
                    // placed on a new line.
                    string bad_format = Application.Current.TryFindResource("Status_NeedActivation") as string ?? "You need to Activate {0}\n{1}";
                    this.license_info.Text = string.Format(bad_format, Properties.app_resources.app_title, message);
                }
            }
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnUnlock(object sender, RoutedEventArgs e)
        {
            // The typed serial is validated with an empty computer key. On success, an approval
            // dialog shows the validator's message, and setting DialogResult closes this dialog;
            // that step requires the dialog to have been opened with ShowDialog. On failure, the
            // dialog stays open.
            string key = serial.Text;
            string computerName = Environment.MachineName;
            bool hasInternet = true;
            string message = "";
            if (this.lv.ValidateLicense(key, string.Empty, computerName, ref hasInternet, ref message))
            {
                string approved_title = Application.Current.TryFindResource("Dialog_Approved_Title") as string ?? "Approved";
                string approved_format = Application.Current.TryFindResource("Dialog_LicenseApproved_Message") as string ?? "License approved : ";
                FvcDialog d1 = new FvcDialog(approved_title, approved_format + message);
                d1.ShowDialog();
                this.DialogResult = true;
            }
            else
            {
                string invalid_title = Application.Current.TryFindResource("Dialog_Invalid_Title") as string ?? "Invalid";
                string invalid_format = Application.Current.TryFindResource("Dialog_LicenseNotApproved_Message") as string ?? "License not approved : ";
                FvcDialog d2 = new FvcDialog(invalid_title, invalid_format + message);
                d2.ShowDialog();
            }
        }

        private void OnBuy(object sender, RoutedEventArgs e)
        {
            // One product id gets a purchase link built by ProgramConfiguration; every other id
            // opens a fixed store page. UseShellExecute is needed for the URL to open in the
            // default browser.
            if (Properties.app_resources.product_id == "vidine")
            {
                string link = ProgramConfiguration.MakeBuyLink();
                Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
            }
            else
                Process.Start(new ProcessStartInfo(@"https://store.example/order") { UseShellExecute = true });
        }

        private void OnActivate(object sender, RoutedEventArgs e)
        {
            try
            {
                string computerName = Environment.MachineName;
                string resultMessage = string.Empty;

                // The wait cursor covers the whole operation. Each branch clears it before showing
                // any dialog, and the final reset and the catch block clear it again so an
                // exception cannot leave it set.
                Mouse.OverrideCursor = Cursors.Wait;

                if (this.manual_activation.IsChecked == true)
                {
                    // Manual mode validates the serial and the machine key the user typed, with no
                    // service call.
                    bool hasInternet = false;
                    if (this.lv.ValidateLicense(serial.Text, machine_key.Text, computerName, ref hasInternet, ref resultMessage))
                    {
                        Mouse.OverrideCursor = null;
                        this.activationKey = serial.Text;
                        this.computerKey = machine_key.Text;
                        // Keys are saved to settings first and then to QLM storage. If the second
                        // save fails, the error is shown, but the activation still counts as a
                        // success.
                        this.m_ApplicationSettings.StoreKeys(this.activationKey, this.computerKey);
                        try { this.lv.QlmLicenseObject.StoreKeys(this.activationKey, this.computerKey); }
                        catch (Exception error)
                        {
                            string store_failed_format = Application.Current.TryFindResource("Dialog_FailedQlmStoreKey_Message") as string ?? "Failed to qlm store key:\n{0}";
                            MessageBox.Show(string.Format(store_failed_format, error.Message));
                        }
                        string activated_title = Application.Current.TryFindResource("Dialog_Activated_Title") as string ?? "Activated";
                        string success_format = Application.Current.TryFindResource("Dialog_ActivationSuccess_Message") as string ?? "{0} Successfully Activated : {1}";
                        FvcDialog d1 = new FvcDialog(activated_title, string.Format(success_format, Properties.app_resources.app_title, resultMessage));
                        d1.Owner = this;
                        d1.ShowDialog();
                        this.DialogResult = true;
                    }
                    else
                    {
                        Mouse.OverrideCursor = null;
                        // When validation fails during evaluation, the user sees the remaining
                        // days instead of the failure reason.
                        if (this.lv.IsEvaluation)
                        {
                            string eval_title = Application.Current.TryFindResource("Dialog_Evaluation_Title") as string ?? "Evaluation";
                            string remaining_format = Application.Current.TryFindResource("Dialog_ThanksTryingApp_Message") as string ?? "Thanks for trying {0}.\n{1} Days of evaluation remaining.";
                            FvcDialog d2 = new FvcDialog(eval_title, string.Format(remaining_format, Properties.app_resources.app_title, this.lv.EvaluationRemainingDays));
                            d2.Owner = this;
                            d2.ShowDialog();
                        }
                        else
                        {
                            string failed_title = Application.Current.TryFindResource("Dialog_ActivationFailed_Title") as string ?? "Activation Failed";
                            string notactivated_format = Application.Current.TryFindResource("Dialog_NotActivated_Message") as string ?? "{0} was NOT Activated : {1}";
                            FvcDialog d3 = new FvcDialog(failed_title, string.Format(notactivated_format, Properties.app_resources.app_title, resultMessage));
                            d3.Owner = this;
                            d3.ShowDialog();
                        }
                    }
                }
                else
                {
                    string encryptedResponse = string.Empty;
                    // The encryption key must be set before ActivateLicense so the encrypted
                    // response can be read. ParseResults fills licenseInfo, and the computer key
                    // comes from the server response rather than the machine_key box.
                    this.lv.QlmLicenseObject.CommunicationEncryptionKey = this.communicationEncryptionKey;
                    this.lv.QlmLicenseObject.ActivateLicense(this.webServiceUrl, serial.Text, computerName, Environment.MachineName, this.qlmVersion, this.qlmUserData, out encryptedResponse);
                    ILicenseInfo licenseInfo = new LicenseInfo();
                    if (this.lv.QlmLicenseObject.ParseResults(encryptedResponse, ref licenseInfo, ref resultMessage))
                    {
                        Mouse.OverrideCursor = null;
                        this.activationKey = serial.Text;
                        this.computerKey = licenseInfo.ComputerKey;
                        this.m_ApplicationSettings.StoreKeys(this.activationKey, this.computerKey);
                        try { this.lv.QlmLicenseObject.StoreKeys(this.activationKey, this.computerKey); }
                        catch (Exception error)
                        {
                            string store_failed_format = Application.Current.TryFindResource("Dialog_FailedStoreKey_Message") as string ?? "Failed to store key:\n{0}";
                            MessageBox.Show(string.Format(store_failed_format, error.Message));
                        }
                        string activated_title = Application.Current.TryFindResource("Dialog_Activated_Title") as string ?? "Activated";
                        string success_format = Application.Current.TryFindResource("Dialog_ActivationSuccess_Message") as string ?? "{0} Successfully Activated : {1}";
                        FvcDialog d4 = new FvcDialog(activated_title, string.Format(success_format, Properties.app_resources.app_title, resultMessage));
                        d4.ShowDialog();
                        this.DialogResult = true;
                    }
                    else
                    {
                        // On a parse failure, resultMessage holds the reason given by
                        // ParseResults, and the dialog stays open for another try.
                        Mouse.OverrideCursor = null;
                        string failed_title = Application.Current.TryFindResource("Dialog_ActivationFailed_Title") as string ?? "Activation Failed";
                        string notactivated_format = Application.Current.TryFindResource("Dialog_NotActivated_Message") as string ?? "{0} was NOT Activated : {1}";
                        FvcDialog d5 = new FvcDialog(failed_title, string.Format(notactivated_format, Properties.app_resources.app_title, resultMessage));
                        d5.ShowDialog();
                    }
                }
                // Covers any path that reaches here with the cursor still set.
                Mouse.OverrideCursor = null;
            }
            catch (Exception exc)
            {
                // Any exception from validation, the web call or parsing is reported here.
                // DialogResult is left unset, so the dialog stays open.
                Mouse.OverrideCursor = null;
                string except_format = Application.Current.TryFindResource("Dialog_ExceptionWhileActivating_Message") as string ?? "Exception while activating:\n{0}";
                MessageBox.Show(string.Format(except_format, exc.Message));
            }
        }

        private void OnCheckedOnlineActivation(object sender, RoutedEventArgs e)
        {
            // The machine key is editable only in manual mode, because the online branch takes the
            // computer key from the server.
            this.machine_key.IsEnabled = false;
        }

        private void OnCheckedManuakActivation(object sender, RoutedEventArgs e)
        {
            this.machine_key.IsEnabled = true;
        }

        private void OnClearKey(object sender, RoutedEventArgs e)
        {
            // Keys are removed through the validator, and the confirmation appears once DeleteKeys
            // returns. The dialog stays open afterward.
            this.lv.DeleteKeys();
            MessageBox.Show(Application.Current.TryFindResource("Dialog_KeysDeleted_Message") as string ?? "Keys deleted");
        }

        private void OnAdvanced(object sender, RoutedEventArgs e)
        {
            // Shows the advanced options and hides their button. Hidden, unlike Collapsed, keeps
            // the button's layout space, so the surrounding controls do not shift.
            this.expander.Visibility = Visibility.Visible;
            this.advanced.Visibility = Visibility.Hidden;
        }
    }
}
