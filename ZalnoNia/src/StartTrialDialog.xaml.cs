/*
 * Lets a user start a trial by entering the email of an existing account. The dialog checks that
 * email against a web endpoint and, on success, stores the email and returned user id in the main
 * window's settings, saves them, closes and reports onboarding progress. GetUser turns every
 * outcome, including network failures and empty replies, into a CUser, so OnTry only branches on
 * its status, error and user_id. The other buttons hand activation and ordering to
 * MainWindow.m_MainWindow, or open account and help pages in the browser.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Net.Http;
using System.Diagnostics;
using System.Windows.Controls;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace ZalnoNia
{
    public partial class StartTrialDialog : Window
    {
        ApplicationSettings m_ApplicationSettings;
        /// <summary>
        /// Becomes true only on the successful branch of OnTry, so code holding the dialog can read
        /// it after it closes.
        /// </summary>
        public bool m_StartedTrial = false;
        QLMLicenseImpl m_LicenseSystem;

        /// <summary>
        /// Shape of the JSON reply from the account check; members are named to match the reply's
        /// keys, and keys absent from the reply leave their member null.
        /// </summary>
        [DataContract]
        public class CUser
        {
            [DataMember]
            public string status { get; set; }

            [DataMember]
            public string user_id { get; set; }

            [DataMember]
            public string error { get; set; }
        }

        public StartTrialDialog(QLMLicenseImpl licence_impl, ApplicationSettings application_settings)
        {
            InitializeComponent();

            // WPF refuses an owner window that has not been shown yet, so ownership is set only
            // when the main window exists and is visible.
            if (MainWindow.m_MainWindow != null && MainWindow.m_MainWindow.IsVisible)
                Owner = MainWindow.m_MainWindow;

            m_LicenseSystem = licence_impl;

            m_ApplicationSettings = application_settings;

            try
            {
                // A missing network only shows a warning here; the Try button still works and
                // GetUser reports the failure itself.
                if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                {
                    txt_error.Text = Application.Current.TryFindResource("Status_ConnectToInternet") as string ?? "Make sure you are connected to the internet";
                    txt_error.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        async void OnActivate(object sender, RoutedEventArgs e)
        {
            // Runs the main window's activation flow first, then closes this dialog if a stored
            // license now checks out against the current settings.
            await MainWindow.m_MainWindow.OnActivate();

            if (m_LicenseSystem.CheckStoredLicense(MainWindow.m_MainWindow.GetApplicationSettings()))
                Close();
        }

        void OnBuy(object sender, RoutedEventArgs e)
        {
            MainWindow.m_MainWindow.OnOrder();
        }


        /// <summary>
        /// Always returns a CUser, never null; every failure path yields an empty user_id plus a
        /// readable error for OnTry to show.
        /// </summary>
        public async System.Threading.Tasks.Task<CUser> GetUser(string email)
        {
            CUser user = null;

            try
            {
                txt_error.Text = Application.Current.TryFindResource("Status_VerifyingEmail") as string ?? "Verifying email...";
                txt_error.Visibility = Visibility.Visible;

                string url = "https://vendor.example/onboard/has_account.php?email=";
                // The email is escaped so characters like '+' or '&' stay part of the query value;
                // a null email is sent as an empty value.
                url += Uri.EscapeDataString(email ?? "");

                // A 10 second timeout keeps the awaited call from hanging the dialog; a timeout
                // lands in the catch below like any other failure.
                using var http = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) };
                var response = await http.GetAsync(url);
                string response_str = await response.Content.ReadAsStringAsync();

                // An empty body cannot be parsed, so it is turned into an error result instead.
                if (response_str != "")
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(CUser));
                    MemoryStream memory_stream = new MemoryStream(Encoding.UTF8.GetBytes(response_str));
                    // A malformed JSON body throws here and is reported through the connection
                    // error below, with the parser's message.
                    user = (CUser)serializer.ReadObject(memory_stream);
                }
                else
                {
                    user = new CUser();
                    user.user_id = "";
                    user.error = Application.Current.TryFindResource("Error_FailedReadServerResponse") as string ?? "Failed to read response from server";
                }
            }
            catch (Exception e)
            {
                user = new CUser();
                user.user_id = "";

                // The resource text is expected to hold a {0} placeholder, which receives the
                // exception message.
                string error_format = Application.Current.TryFindResource("Error_InternetConnection") as string ?? "Are you connected to the internet?\n{0}";
                user.error = string.Format(error_format, e.Message);
            }

            return user;
        }

        public void SetTrialDaysLeft(int days_left)
        {
            // Only zero or negative counts change the title; a positive count leaves the title as
            // it is.
            if (days_left <= 0)
                txt_title.Content = Application.Current.TryFindResource("Trial_PeriodExpired") as string ?? "Trial period has expired";
        }

        async void OnTry(object sender, RoutedEventArgs e)
        {
            string email_str = email.Text.Trim();
            if (email_str == "")
            {
                txt_error.Text = Application.Current.TryFindResource("Status_EnterSignupEmail") as string ?? "Please enter the email you signed up with";
                return;
            }

            if (email_str.Contains('@') == false || email_str.Length < 6)
            {
                txt_error.Text = Application.Current.TryFindResource("Status_EnterValidEmail") as string ?? "Please enter a valid email";
                return;
            }

            CUser user = await GetUser(email_str);

            // Order matters: an explicit unknown_user status wins, then any error text, then a
            // non-empty user_id counts as success; anything else is treated as no account.
            if (user.status == "unknown_user")
            {
                string error_format = Application.Current.TryFindResource("Status_NoAccountForEmail") as string ?? "Please check the email. There does not seem to be an account registered to that email\n{0}";
                txt_error.Text = string.Format(error_format, user.error);
                txt_error.Visibility = Visibility.Visible;
            }
            else if (user.error != "")
            {
                txt_error.Text = user.error;
                txt_error.Visibility = Visibility.Visible;
            }
            else if (user.user_id != "")
            {
                txt_error.Text = Application.Current.TryFindResource("Status_Ok") as string ?? "Ok";

                // The email and id are written into the object the main window returns, then
                // SaveToStorage persists them.
                var settings = MainWindow.m_MainWindow.GetApplicationSettingsRef();
                settings.SubscriptionUser = email.Text.Trim();
                settings.SubscriptionUserID = user.user_id;

                MainWindow.m_MainWindow.SaveToStorage();

                Close();

                m_StartedTrial = true;

                // Onboarding progress is reported only after the dialog has closed and the trial
                // flag is set.
                await MainWindow.m_MainWindow.OnboardingProgress("started_trial");
            }
            else
            {
                string error_format = Application.Current.TryFindResource("Status_NoAccountForEmail") as string ?? "Please check the email. There does not seem to be an account registered to that email\n{0}";
                txt_error.Text = string.Format(error_format, user.error);
                txt_error.Visibility = Visibility.Visible;
            }
        }

        void OnCreateAccount(object sender, RoutedEventArgs e)
        {
            string url = "https://vendor.example/account/";

            try
            {
                string open_url = url;
                open_url += "?" + MainWindow.m_MainWindow.GetTrackingString();

                // UseShellExecute makes the system open the URL in the default browser rather than
                // treat it as an executable.
                ProcessStartInfo start_info = new ProcessStartInfo();
                start_info.FileName = open_url;
                start_info.UseShellExecute = true;
                Process.Start(start_info);
            }
            catch (Exception ex)
            {
                // The error dialog shows the base URL without the tracking query.
                new FvcDialog(Application.Current.TryFindResource("Dialog_ErrorOpeningUrl_Title") as string ?? "Error opening url", url + "\n" + ex.Message).ShowDialog();
            }
        }

        void OnHelp(object sender, RoutedEventArgs e)
        {
            string url = "https://vendor.example/help/";

            try
            {
                string open_url = url;
                // Same as the account page: the tracking string is appended as the query part.
                open_url += "?" + MainWindow.m_MainWindow.GetTrackingString();

                ProcessStartInfo start_info = new ProcessStartInfo();
                start_info.FileName = open_url;
                start_info.UseShellExecute = true;
                Process.Start(start_info);
            }
            catch (Exception ex)
            {
                new FvcDialog(Application.Current.TryFindResource("Dialog_ErrorOpeningUrl_Title") as string ?? "Error opening url", url + "\n" + ex.Message).ShowDialog();
            }
        }
    }
}
