/*
 * Drives a WPF window that copies videos from a source catalog, opened with a path and password
 * through an FvcImporter, into a target catalog and upload service. SetupAsync must be awaited
 * before import begins. It stores the targets, opens the source, and then either disables the
 * import button and shows the importer's error, or lists the source's video and actor counts.
 * OnImport passes the status text, progress image and close button to an ImportCallback and awaits
 * ImportAll, turning any exception into a dialog. When the window is closed, the importer is asked
 * to cancel.
 */
using System;
using System.Windows;
using ZalnoNia.RemoteCatalogService;
using ZalnoNia.RemoteCatalogUploadService;

namespace ZalnoNia
{
    public partial class ImportVideos : Window
    {
        // Importer
        FvcImporter m_FvcImporter = new FvcImporter();
        // Target video catalog
        IVideoCatalogService m_TargetVideoCatalog = null;
        /// <summary>
        /// Both targets stay null until SetupAsync runs, and OnImport passes them straight to
        /// ImportAll.
        /// </summary>
        IVideoCatalogUploadService m_VideoCatalogUpload = null;

        public ImportVideos()
        {
            this.InitializeComponent();
            // The window is owned by the main window only when one exists, so it can also be built
            // without one.
            if(MainWindow.m_MainWindow != null)
            {
                this.Owner = MainWindow.m_MainWindow ;
            }
        }

        /// <summary>
        /// Returns false when the source cannot be opened. The targets are stored even in that
        /// case.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SetupAsync(string catalog_path, string password, IVideoCatalogService target_catalog, IVideoCatalogUploadService target_upload)
        {
            m_TargetVideoCatalog = target_catalog;
            m_VideoCatalogUpload = target_upload;

            // Atempt to setup
            if (await m_FvcImporter.SetupAsync(catalog_path, password) == false)
            {
                this.import_btn.IsEnabled = false;
                // Each status line looks up a localized resource string and falls back to built-in
                // English when the key is missing or is not a string.
                string format = Application.Current.TryFindResource("Error_FailedOpenSourceCatalog") as string
                    ?? "Failed to open source catalog: {0}";
                this.text_status.Text += string.Format(format, m_FvcImporter.GetLastError());
                return false;
            }

            // Report
            IVideoCatalogService source = m_FvcImporter.GetSourceCatalog();
            string status_import = Application.Current.TryFindResource("Status_ImportingVideoFrom") as string
                ?? "Importing video from : {0}";
            // TrimEnd strips trailing whitespace from the formatted text so that exactly one
            // newline ends each status line.
            this.text_status.Text += string.Format(status_import, catalog_path).TrimEnd() + "\n";
            string status_videos = Application.Current.TryFindResource("Status_SourceHasVideos") as string
                ?? "Source has {0} videos that will be imported";
            this.text_status.Text += string.Format(status_videos, await source.GetNofVideosAsync()).TrimEnd() + "\n";
            string status_actors = Application.Current.TryFindResource("Status_SourceHasActors") as string
                ?? "Source has {0} actors that will be imported";
            this.text_status.Text += string.Format(status_actors, await source.GetNofActorsAsync()).TrimEnd() + "\n";
            this.text_status.Text += (Application.Current.TryFindResource("Status_ClickImportToBegin") as string
                ?? "Click the Import button to begin").TrimEnd() + "\n";

            return true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// In an async void handler, an exception from ImportAll that is not caught here would
        /// escape to the dispatcher, so every failure is shown in a dialog.
        /// </summary>
        private async void OnImport(object sender, RoutedEventArgs e)
        {
            this.close_btn.Content = Application.Current.TryFindResource("Button_Cancel") as string ?? "Cancel";
            // Disabling the button keeps a second ImportAll from starting while the first is
            // running.
            this.import_btn.IsEnabled = false;

            this.text_status.Text += (Application.Current.TryFindResource("Status_ImportingVideo") as string
                ?? "Importing video...").TrimEnd() + "\n";

            // Atempt to import
            try
            {
                ImportCallback callback = new ImportCallback(this.text_status, this.image_progress, this.close_btn);
                await m_FvcImporter.ImportAll(m_TargetVideoCatalog, m_VideoCatalogUpload, callback);
            }
            catch (Exception ex)
            {
                string title = Application.Current.TryFindResource("Dialog_ImportVideosFailed_Title") as string
                    ?? "Import Videos Failed";
                string prefix = Application.Current.TryFindResource("Dialog_ImportVideosFailed_Message") as string
                    ?? "Failed to import videos:";
                // The dialog puts the importer's last error and the exception message on separate
                // lines after the prefix.
                FvcDialog d = new FvcDialog(title,
                    prefix + "\n " + m_FvcImporter.GetLastError() + "\n" + ex.Message);
                d.ShowDialog();
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // Asks the importer to stop any import still in progress once the window is gone.
            m_FvcImporter.CancelImport();
        }
    }
}
