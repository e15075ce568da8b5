/*
 * Backs a dialog that creates a new archive-media entry in the video catalog service or edits an
 * existing one, depending on whether a non-negative archive ID was passed in. In edit mode the
 * constructor starts an asynchronous load that fills the text fields from the stored archive.
 * Picking a root folder fills both the root path and a derived device identifier. Every path that
 * changes the fields ends by re-evaluating whether OK may be pressed, and OK sends the field
 * values to the service before closing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
    public partial class AddArchiveMedia : Window
    {
        private IVideoCatalogService? m_VideoCatalog;

        /// <summary>
        /// Stays -1 in create mode; any value of zero or more makes OnOK update that archive
        /// instead of creating one.
        /// </summary>
        private int m_SelectedArchiveID = -1;

        public AddArchiveMedia(IVideoCatalogService? video_catalog, int edit_archive_id = -1)
        {
            this.InitializeComponent();

            if (MainWindow.m_MainWindow != null)
            {
                Owner = MainWindow.m_MainWindow;
            }
            m_VideoCatalog = video_catalog;
            
            if (m_VideoCatalog != null)
            {
                // The ID is only stored when a catalog exists, so with no service the dialog stays
                // in create mode.
                this.m_SelectedArchiveID = edit_archive_id;
                if (edit_archive_id >= 0)
                {
                    this.LoadArchiveForEdit(edit_archive_id);
                }
            }
        }

        /// <summary>
        /// Runs without being awaited by the constructor, so the fields fill in after the window is
        /// built.
        /// </summary>
        private async void LoadArchiveForEdit(int edit_archive_id)
        {
            var a = await m_VideoCatalog.GetArchiveAsync(edit_archive_id);
            archive_title.Text = a.Title;
            archive_identifier.Text = a.DeviceID;
            archive_description.Text = a.Description;
            archive_root.Text = a.DeviceRoot;

            // The fields were set in code rather than by typing, so the key-driven handler never
            // saw them and the OK state is recomputed here.
            this.UpdateOkButton();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// On success, or when there is no catalog, the window closes; if the service call throws,
        /// the message is shown and the dialog stays open so the input is kept.
        /// </summary>
        private async void OnOK(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.m_VideoCatalog != null)
                {
                    if (this.m_SelectedArchiveID >= 0)
                    {
                        await this.m_VideoCatalog.UpdateArchiveMediaAsync(this.m_SelectedArchiveID, archive_title.Text, archive_description.Text, archive_identifier.Text, archive_root.Text);
                    }
                    else
                    {
                        await this.m_VideoCatalog.CreateArchiveMediaAsync(archive_title.Text, archive_description.Text, archive_identifier.Text, archive_root.Text);
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(this, ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            this.Close();
        }

        private void OnPickArchiveRoot(object sender, RoutedEventArgs e)
        {
            Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog commonOpenFileDialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
            commonOpenFileDialog.Title = System.Windows.Application.Current.TryFindResource("Dialog_SelectArchiveRoot_Title") as string ?? "Select root folder for this archive device";
            commonOpenFileDialog.IsFolderPicker = true;
            commonOpenFileDialog.AddToMostRecentlyUsedList = false;
            commonOpenFileDialog.AllowNonFileSystemItems = false;
            commonOpenFileDialog.EnsureFileExists = true;
            commonOpenFileDialog.EnsurePathExists = true;
            commonOpenFileDialog.EnsureReadOnly = false;
            commonOpenFileDialog.EnsureValidNames = true;
            commonOpenFileDialog.Multiselect = false;
            commonOpenFileDialog.ShowPlacesList = true;
            if (commonOpenFileDialog.ShowDialog(this) == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                this.archive_root.Text = commonOpenFileDialog.FileName;
                // Runs after the root text is set on the line above, because GetArchiveIdentifier
                // reads the root from that field.
                this.archive_identifier.Text = GetArchiveIdentifier(commonOpenFileDialog.FileName);
                this.UpdateOkButton();
            }
        }

        private string GetArchiveIdentifier(string path)
        {
            // A random GUID string is the fallback identifier, kept whenever building the
            // DriveInfo or reading its volume label throws.
            var id = Guid.NewGuid().ToString();
            
            try
            {
                var drive_info = new DriveInfo(this.archive_root.Text);
                id = drive_info.VolumeLabel;
            }
            catch (System.Exception)
            {
                
            }
            
            return id;
        }

        private void UpdateOkButton()
        {
            bool enable_state = false;
            // Requires a title that is not blank after trimming, a root longer than one character,
            // and a root folder that exists. For example, a title of two spaces has Length 2 but
            // trims to 0, so OK stays disabled.
            if (archive_title.Text.Length > 0 && archive_root.Text.Length > 1 && archive_title.Text.Trim().Length > 0 && Directory.Exists(this.archive_root.Text))
            {
                enable_state = true;
            }
            ID_OK.IsEnabled = enable_state;
        }

        private void UpdateOkState(object sender, KeyEventArgs e)
        {
            UpdateOkButton();
        }
    }
}
