/*
 * Drives a login window for a subscription license. The constructor prefills stored credentials,
 * and the login handler awaits a license lookup. When the returned license has an empty error
 * string, the handler copies the credentials into application settings and non-empty server values
 * into program configuration, then saves through the main window and closes. Callers read the
 * outcome through GetLicense after the window closes. Other buttons open the order page from the
 * license handler, open a support page, or close without logging in.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Threading;
using System.Runtime.Serialization.Json;
using System.Net.Http;


namespace CSScriptEvaluatorApi
{
    /// <summary>
    /// Holds a single index value; nothing shown reads it.
    /// </summary>
    public class InputData
    {
        public int Index;
    }
}

namespace ZalnoNia
{
    public static class ExtensionMethods

    {
        // Needed to allow dialog/dispatcher to update text field
        private static Action EmptyDelegate = delegate () { };

        /// <summary>
        /// Synchronously posts a no-op delegate at Normal priority and blocks until the dispatcher
        /// runs it, so work already queued at that priority or higher is processed first.
        /// </summary>
        public static void Refresh(this UIElement uiElement)

        {
            uiElement.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, EmptyDelegate);
        }
    }

    public partial class CCBillDialog : System.Windows.Window
    {
        ApplicationSettings m_ApplicationSettings;
        ProgramConfiguration m_ProgramConfiguration;
        CCBillLicense m_License;

        private ILicenseHandler m_LicenseHandler;

        // C'tor
        public
        CCBillDialog(ILicenseHandler license_handler, ProgramConfiguration program_configuration, ApplicationSettings application_settings)
        {
            InitializeComponent();

            m_LicenseHandler = license_handler;
            m_ProgramConfiguration = program_configuration;
            m_ApplicationSettings = application_settings;

            txt_header.Text = "Welcome";
            txt_content.Text = "Please enter your account information below or click Signup.";

            // The null checks leave the designer's default text in place when no credentials were
            // saved.
            if (m_ApplicationSettings.SubscriptionUser != null)
                user_email.Text = m_ApplicationSettings.SubscriptionUser;

            if (m_ApplicationSettings.SubscriptionPw != null)
                user_pw.Text = m_ApplicationSettings.SubscriptionPw;
        }

        /// <summary>
        /// Returns null if login never ran or the lookup returned null. After a failed attempt it
        /// can instead hold a license whose error field is set, so callers should check error as
        /// well as null.
        /// </summary>
        public CCBillLicense GetLicense()
        {
            return m_License;
        }

        private async void OnActivate(object sender, RoutedEventArgs e)
        {
            // The button stays disabled across the await so a second click cannot start an
            // overlapping lookup. It is re-enabled at the end on every path.
            login_btn.IsEnabled = false;

            string user = user_email.Text.Trim();
            string pw = user_pw.Text.Trim();

            string default_message = "Failed to login. Please double check your username and password. Make sure you are connected to the internet.\n";

            m_License = await CCBillLicenseImpl.GetLicense(user, pw);

            if (m_License == null)
            {
                string dialog_msg = default_message;

                // Can't create License
                FvcDialog dialog = new FvcDialog("Failed to login", dialog_msg);
                dialog.ShowDialog();
            }
            else if (m_License != null)
            {
                // Any value other than exactly the empty string counts as an error and is appended
                // to the default message shown to the user.
                if (m_License.error != "")
                {
                    string error = default_message + m_License.error;

                    // Can't create License
                    FvcDialog dialog = new FvcDialog("Failed to login", error);
                    dialog.ShowDialog();
                }
                else
                {
                    // Credentials are stored only after a successful lookup, and before
                    // SaveToStorage so that the save includes them.
                    m_ApplicationSettings.SubscriptionUser = user;
                    m_ApplicationSettings.SubscriptionPw = pw;

                    if (m_License.affcampaign != null && m_License.affcampaign != "")
                        m_ProgramConfiguration.AffCampaign = m_License.affcampaign;

                    if (m_License.affsource != null && m_License.affsource != "")
                        m_ProgramConfiguration.AffSource = m_License.affsource;

                    if (m_License.startpageurl != null && m_License.startpageurl != "")
                        m_ProgramConfiguration.StartPageUrl = m_License.startpageurl;

                    // Unlike the other fields, an empty trial type still enables the trial; only
                    // null skips it.
                    if (m_License.trialtype != null)
                    {
                        m_ProgramConfiguration.TrialEnabled = true;
                        m_ProgramConfiguration.TrialType = m_License.trialtype;
                    }

                    if (m_License.newsurl != null && m_License.newsurl != "")
                        m_ProgramConfiguration.NewsURL = m_License.newsurl;

                    MainWindow.m_MainWindow.SaveToStorage();

                    // If they were able to create a license then go ahead and close this window

                    Close();
                }



            }

            login_btn.IsEnabled = true;
        }

        private void OnBuy(object sender, RoutedEventArgs e)
        {
            string order_url = m_LicenseHandler.GetOrderURL(m_ProgramConfiguration);
            Process.Start(order_url);
        }

        private void OnTry(object sender, RoutedEventArgs e)
        {
            // Closes without touching m_License, so GetLicense reports whatever the last login
            // attempt left, which may be null.
            Close();
        }

        private void OnSupport(object sender, RoutedEventArgs e)
        {
            string support_txt_url = "https://support.example/ccbill/support.htm";
            Process.Start(support_txt_url);
        }
    }


    // Helper Classes

    [DataContract]
    public class CCBillLicense
    {
        /// <summary>
        /// No DataMember sets a Name, so each property name is its serialized member name.
        /// </summary>
        [DataMember]
        public string user { get; set; }
        [DataMember]
        public string pw { get; set; }
        [DataMember]
        public string expiry { get; set; }
        [DataMember]
        public string error { get; set; }
        [DataMember]
        public string info { get; set; }
        [DataMember]
        public string startpageurl { get; set; }
        [DataMember]
        public string orderurl { get; set; }
        [DataMember]
        public string affsource { get; set; }
        [DataMember]
        public string affcampaign { get; set; }
        [DataMember]
        public string newsurl { get; set; }
        [DataMember]
        public string trialtype { get; set; }
    }
}
