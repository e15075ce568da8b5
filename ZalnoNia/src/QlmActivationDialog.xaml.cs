using System;
using System.Windows;
using QlmLicenseLib;
using QlmWpfControls.Events;
using QlmWpfControls;
using System.Media;
using System.Windows.Threading;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for QlmActivationDialog.xaml
    /// </summary>
    public partial class QlmActivationDialog : Window
    {
        ApplicationSettings m_ApplicationSettings;

        /// <summary>
        /// License values are copied into the control once, when the dialog is constructed.
        /// </summary>
        public QlmActivationDialog(ApplicationSettings application_settings, QlmLicense license) 
        {
            InitializeComponent();
            m_ApplicationSettings = application_settings;

            // Setup the license and web service objects in the control.
            license_control.QlmProductID = license.ProductID;
            license_control.QlmMajorVersion = license.MajorVersion;
            license_control.QlmMinorVersion = license.MinorVersion;
            license_control.QlmGUID = license.GUID;
            license_control.QlmPublicKey = license.PublicKey;
            license_control.QlmLicenseType = LicenseTypeEnum.Trial;  // Determines what modes the activation control will be in
            license_control.QlmCommunicationEncryptionKey = license.CommunicationEncryptionKey;
            license_control.QlmStoreKeysLocation = license.StoreKeysLocation;
            license_control.QlmStoreKeysOptions = license.StoreKeysOptions;
            license_control.QlmWebServiceUrl = license.DefaultWebServiceUrl;
            license_control.QlmProxyButtonVisible = false;
        }

        /// <summary>
        /// Activation process changed the license status
        /// </summary>
        private void QlmActivationControl_QlmActivate(object sender, ActivationRoutedEventArgs e)
        {
            string msg = e.Message;
            // Modal, so the activation control waits until the user dismisses the message.
            FvcDialog dlg = new FvcDialog("Activation", msg);
            dlg.ShowDialog();
        }

        /// <summary>
        /// Close button was clicked.
        /// </summary>
        private void QlmActivationControl_QlmClose(Object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog. The caller gets true
            // only for a valid license.
            if (license_control.QlmIsLicenseValid)
                this.DialogResult = true;
            else
                this.DialogResult = false;
        
        }

        /// <summary>
        /// Evaluate button was clicked
        /// </summary>
        private void QlmActivationControl_QlmEvaluate(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false, the same result
            // as an invalid license.
            this.Close();
        }

    }
}
