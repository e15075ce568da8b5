/*
 * Runs a three-page wizard that turns the local video catalog into a served catalog. OnStartWizard
 * loads the videos with an empty query, works out the longest folder prefix shared by all their
 * local paths, and offers Windows file sharing, an external web server or built-in HTTP hosting.
 * OnHostingTypeChanged, OnLeavePage1 and OnVerifyFiles route Page1 to Page2 or Page3 and check
 * paths and browser-playable formats. StartupServer checks the web-root choice and calls Install,
 * which builds a Host.ServerConfiguration, prepares upload folders, optionally creates a share
 * through an elevated ServerSetup.exe, saves the config, stops the in-process server, installs the
 * service and connects to it. The root fields and m_AllVideos are filled by OnStartWizard and read
 * by every later step, so it has to run first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xaml;
using ZalnoNia.RemoteCatalogAdminService;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for ShareCatalogWizard.xaml
    /// </summary>
    public partial class ShareCatalogWizard : Window
    {
        /// <summary>
        /// Static, so it is shared by every wizard instance; each constructor call overwrites it.
        /// InstallInternal sets it to null before installing the service and assigns it again only
        /// if the install fails and the local catalog is reconnected.
        /// </summary>
        static RemoteCatalogService.IVideoCatalogService m_VideoCatalog = null;
        /// <summary>
        /// Static like m_VideoCatalog and set to null by InstallInternal at the same point; the
        /// code in this class only stores and clears it.
        /// </summary>
        static RemoteCatalogAdminService.IVideoCatalogAdminService m_VideoCatalogAdmin = null;
        string m_EnteredRootUrl = "";
        /// <summary>
        /// Common root of all videos in cloud-path form, produced by ConvertToCloudPath in
        /// OnStartWizard. It is empty when the videos share no folder, and InstallInternal uses
        /// that emptiness to decide whether any local or share root is written to the config.
        /// </summary>
        string m_SharedCatalogRoot = "";
        /// <summary>
        /// The same common root in local (non-cloud), lower-case form, ending with a backslash.
        /// CheckValidPaths and OnConvertPaths test stored paths against both this and the cloud
        /// form.
        /// </summary>
        string m_SharedCatalogRootNoCloud = "";
        /// <summary>
        /// Built fresh by each InstallInternal run; EnterLastPage later reads its NetworkPort, so
        /// it is null until an install has been started.
        /// </summary>
        Host.ServerConfiguration m_ServerConfig;
        /// <summary>
        /// Result of the empty-query search; reloaded by OnConvertPaths after paths are rewritten
        /// so that the next validation sees the new values.
        /// </summary>
        VideoFileEntry[] m_AllVideos;

        /// <summary>
        /// Path from Host.ServerConfiguration.GetConfigPath(), set at the start of InstallInternal
        /// and then used both for saving and for adjusting the file's permissions.
        /// </summary>
        string m_ConfigFileName;

        /// <summary>
        /// Takes the catalog connections to operate on; they are stored in the static fields before
        /// the XAML loads, so event handlers raised during InitializeComponent already see them.
        /// </summary>
        public ShareCatalogWizard(RemoteCatalogService.IVideoCatalogService video_catalog,
            RemoteCatalogAdminService.IVideoCatalogAdminService video_catalog_admin)
        {
            m_VideoCatalog = video_catalog;
            m_VideoCatalogAdmin = video_catalog_admin;
            InitializeComponent();
            // Owner is set only when a main window exists, so the wizard stays above it and is
            // centred relative to it.
            if (MainWindow.m_MainWindow != null)
            {
                Owner = MainWindow.m_MainWindow;
            }
        }
        /// <summary>
        /// Detaches the wizard from its owner when it closes; any exception from that assignment is
        /// swallowed so closing cannot fail.
        /// </summary>
        void OnClose(object sender, RoutedEventArgs e)
        {
            try
            {
                Owner = null;
            }
            catch (Exception exc1)
            {
            }
            
        }

        /// <summary>
        /// Same owner detach as OnClose, bound to the wizard's Finish action.
        /// </summary>
        void OnFinish(object sender, RoutedEventArgs e)
        {
            try
            {
                Owner = null;
            }
            catch (Exception exc1)
            {
            }
        }
        /// <summary>
        /// Checks whether the current Windows identity is in the built-in Administrators role;
        /// unlike IsRunningAsAdmin, exceptions propagate to the caller.
        /// </summary>
        public static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Blocking HTTP request to a public IP lookup service that returns the machine's public
        /// address as plain text. OnStartWizard runs it through Task.Run so the UI thread does not
        /// wait on the network.
        /// </summary>
        string GetMyIP()
        {
            // The WebClient is disposed as soon as the response body is read; Trim removes any
            // trailing newline in the body.
            using (var client = new WebClient())
                return client.DownloadString("https://api.ipify.org").Trim();
        }

        /// <summary>
        /// Entry handler for the wizard's first page. It refuses to continue without a connection
        /// or with a password set, then fetches every video, computes the common root folder and
        /// sets up the hosting options from that result. Any early exit collapses page1_options so
        /// no hosting choice can be made.
        /// </summary>
        async void OnStartWizard(object sender, RoutedEventArgs e)
        {
            // A null static connection means an earlier install in this or another wizard instance
            // released it.
            if (m_VideoCatalog == null)
            {
                root_status.Text = "Catalog connection was lost. Please close this wizard and try again.";
                page1_options.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            // A catalog with a password blocks sharing entirely; the text explains how to remove
            // it and the busy indicator has not been turned on yet, so nothing else needs
            // resetting.
            if (MainWindow.m_MainWindow.IsPasswordRequired())
            {
                root_status.Text = Application.Current.TryFindResource("Status_CatalogPasswordProtected") as string
                    ?? "Catalog is password protected. To be able to share the catalog you need to remove the password. On the Info menu click on SetPassword and enter an empty string for password.";
                page1_options.Visibility = System.Windows.Visibility.Collapsed;
                return;

            }

            // The busy overlay stays on across the awaited search and IP lookup and is cleared on
            // every later exit path from here.
            find_root_busy.IsBusy = true;
            // Filled only when two paths differ at some character; it names the first file whose
            // character disagreed, shown to the user when there is no shared root.
            string differenting_path = "";
            VideoQuery video_query = new VideoQuery();
            // An empty VideoQuery is used to fetch the full list that every later check iterates
            // over.
            m_AllVideos = await m_VideoCatalog.SearchVideosAsync(video_query);
            if (m_AllVideos == null || m_AllVideos.Length == 0)
            {
                root_status.Text =Application.Current.TryFindResource("Status_NoVideosInCatalog") as string
                ?? "No videos found in catalog";
                page1_options.Visibility = System.Windows.Visibility.Collapsed;
                find_root_busy.IsBusy = false;
                return;
            }

            // Stays empty when no common folder exists, which selects the no-shared-root branch
            // further down.
            string root_file_name = "";
            // A single video needs no comparison: its own folder, up to and including the last
            // backslash, is the root. Example: "c:\movies\a.mp4" gives "c:\movies\".
            if (m_AllVideos.Length == 1)
            {
                // If there is only one file then the root is the parent folder for this file.
                string lower_full_path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(m_AllVideos[0].FilePath, false).ToLower();
                int last_offset = lower_full_path.LastIndexOf("\\") + 1;
                // last_offset is one past the last backslash, so the root keeps its trailing
                // separator; a path without a backslash gives offset 0 and an empty root.
                root_file_name = lower_full_path.Substring(0, last_offset);
            }
            else
            {
                // Get full file names
                List<String> file_names = new List<string>();
                // Paths are converted to local form and lower-cased first, so cloud-prefixed
                // entries and case differences do not split the root.
                foreach (VideoFileEntry video in m_AllVideos)
                {
                    string lower_full_path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(video.FilePath, false).ToLower();
                    file_names.Add(lower_full_path);
                }

                // Implement the common root algorithm
                int i = 0; // current character pos.
                // The first file's folder length bounds the scan: the common root can never be
                // longer than the folder of any one file, the first included.
                int last_offset = file_names[0].LastIndexOf("\\") + 1; // Start at the first file in list.
                // Set when a later path is too short or a character differs; it ends the outer
                // scan at position i.
                bool root_name_found = false;

                // Scans column by column: for each position i every path is compared against the
                // character that the first path has there.
                for (i = 0; i < last_offset; i++)
                {
                    // '\0' marks that no reference character has been taken yet for this column;
                    // the first path in the list supplies it.
                    char current_letter = '\0';

                    foreach (string full_file_name in file_names)
                    {
                        // A path shorter than the current position stops the scan; the root is
                        // then cut back to the last backslash before i as for a mismatch.
                        if (i >= full_file_name.Length) // We have ended since the current file has fewer letters than we are at.
                        {
                            root_name_found = true;
                            break;
                        }

                        // The first path always takes this branch, so its character becomes the
                        // reference for the remaining paths.
                        if (current_letter == '\0')
                        {
                            current_letter = full_file_name[i];
                        }
                        else if (current_letter != full_file_name[i])
                        {
                            // Remembers the path that disagreed so the no-shared-root message can
                            // name it.
                            differenting_path = full_file_name;
                            root_name_found = true; // We have found a different character.
                            break;
                        }
                    }
                    if (root_name_found)
                    {
                        // A difference at the very first character, such as videos on drives c:
                        // and d:, means there is no common folder at all.
                        if (i == 0)
                        {
                            root_file_name = "";
                            break;
                        }
                        // Cuts the first path back to the last backslash before the differing
                        // position. Example: "c:\videos\a\x.mp4" and "c:\videos\b\y.mp4" first
                        // differ at i = 10; the last backslash at or before index 9 is at 9, so
                        // the root is "c:\videos\". If no backslash precedes i, LastIndexOf
                        // returns -1 and the root is empty.
                        root_file_name = file_names[0].Substring(0, file_names[0].LastIndexOf('\\', i - 1) + 1);
                        break;
                    }
                }

                // Reached when every column up to the first file's folder matched, so that whole
                // folder is common. Example: "c:\v\a.mp4" and "c:\v\b\c.mp4" both match through
                // "c:\v\", giving that as the root.
                if (root_name_found == false && i >= last_offset)
                {
                    root_file_name = file_names[0].Substring(0, last_offset);
                }
            }

            // A non-empty root enables all three hosting modes; an empty one forces built-in
            // hosting below.
            if (root_file_name != "")
            {
                // The lower-case local form is kept separately because the path checks and the
                // web-server sub-path calculation need the non-cloud spelling.
                m_SharedCatalogRootNoCloud = root_file_name;
                // The cloud form is what InstallInternal writes into the server configuration as
                // the local roots.
                m_SharedCatalogRoot = CloudStorage.m_GlobalCloudStorage.ConvertToCloudPath(root_file_name);
                string root_status_format = Application.Current.TryFindResource("Status_CatalogRoot") as string
                    ?? "The root for all files in this Catalog is: {0}";
                root_status.Text = string.Format(root_status_format, root_file_name);
                page1_options.Visibility = System.Windows.Visibility.Visible;
                footer_text.Text = Application.Current.TryFindResource("Status_ServerAdminMode") as string
                    ?? "To start the server you need to allow it to run in administrator mode.\nWhen you get a popup asking for permission click Yes to allow the server to start.";
                Page1.NextButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Visible;

                // Guards the IP lookup: a network failure there is written to the console, and
                // because the web-root detection follows it inside the same block, that detection
                // is then skipped as well.
                try
                {
                    string non_cloud_shared_catalog_root = root_file_name;
                    // Prefills the external server URL with the public address; the user can
                    // overwrite it before moving on.
                    input_server_root_url.Text = await Task.Run(() => GetMyIP());

                    // Detect if the root is a root for a website and if so we can suggest a mapping.
                    // We detect this by looking for the word \WWWROOT in the path.
                    string web_root = @"\wwwroot";
                    // The path is already lower-cased, so these lower-case markers match
                    // regardless of the folder's original casing.
                    string htdocs_root = @"\htdocs";
                    // When the root lies under a typical web-server document folder, the path up
                    // to and including that folder is suggested as the www root and the web server
                    // option is preselected. Example: "d:\inetpub\wwwroot\clips\" suggests
                    // "d:\inetpub\wwwroot".
                    if (non_cloud_shared_catalog_root.Contains(web_root))
                    {
                        input_server_root_path.Text = non_cloud_shared_catalog_root.Substring(0, non_cloud_shared_catalog_root.IndexOf(web_root) + web_root.Length);
                        is_webserver.IsChecked = true;
                    }
                    else if (non_cloud_shared_catalog_root.Contains(htdocs_root))
                    {
                        input_server_root_path.Text = non_cloud_shared_catalog_root.Substring(0, non_cloud_shared_catalog_root.IndexOf(htdocs_root) + htdocs_root.Length);
                        is_webserver.IsChecked = true;
                    }
                }
                catch (Exception exc1)
                {
                    // Failures here only affect prefilled suggestions, so they are written to the
                    // console and the wizard continues.
                    System.Console.WriteLine(exc1.Message);
                }
            }
            else // No shared root, must use built in hosting or different wizard options.
            {
                // Without a common folder neither a single share nor one web root can expose all
                // files, so only built-in hosting stays selectable.
                root_status.Text = Application.Current.TryFindResource("Status_NoSharedRoot") as string
                    ?? "Videos in this catalog do not have a shared root.";
                root_status.Text += "\n";
                root_status.Text += Application.Current.TryFindResource("Status_DifferentFolder") as string
                    ?? "At least this video is in a different folder than others:";
                root_status.Text += " ";
                // differenting_path is empty when the scan stopped because a path was shorter
                // rather than because a character differed.
                root_status.Text += differenting_path;
                root_status.Text += "\n\n";
                root_status.Text += "Windows file sharing requires a common root folder.\n";
                root_status.Text += "Use the built-in HTTP server to share videos from multiple locations.";
                page1_options.Visibility = System.Windows.Visibility.Visible;  // Show options for configuration.
                Page1.NextButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Visible;

                // Force builtin hosting when no shared root
                is_window_share.IsEnabled = false;
                // The radio button, share name box and the surrounding border are all disabled and
                // dimmed so the option reads as unavailable.
                is_window_share.ToolTip = "Windows file sharing requires all videos to be under a common root folder";
                input_share_name.IsEnabled = false;
                window_share_border.Opacity = 0.4;
                is_webserver.IsEnabled = false;
                is_webserver.ToolTip = "External web server requires all videos to be under a common root folder";
                input_server_root_url.IsEnabled = false;
                input_server_root_path.IsEnabled = false;
                webserver_border.Opacity = 0.4;
                // Checking the built-in radio raises OnHostingTypeChanged, which sets Page1's next
                // page for this mode.
                is_builtin_hosting.IsChecked = true;

                footer_text.Text = Application.Current.TryFindResource("Status_ServerAdminMode") as string
                    ?? "To start the server you need to allow it to run in administrator mode.\nWhen you get a popup asking for permission click Yes to allow the server to start.";
            }

            // Reached by both root branches; the early returns above clear the indicator
            // themselves.
            find_root_busy.IsBusy = false;
        }
        
        /// <summary>
        /// Appends a line to the install log on page 3 and scrolls it to the bottom. It touches UI
        /// elements, so worker-thread code reaches it through Dispatcher.Invoke and
        /// DispatchedLogMessage. Every message is preceded by a newline, so the log starts with a
        /// blank line.
        /// </summary>
        void WriteLog(string message)
        {
            service_info.Text += "\n" + message;

            // The scroll viewer may not exist yet if the page template has not loaded, so
            // scrolling is skipped in that case.
            if (service_info_scroll != null)
                service_info_scroll.ScrollToEnd();
        }

        /// <summary>
        /// Returns this installation's own FVC license key (empty when unlicensed).
        /// Passed to every server this one manages so the whole fleet shares the same
        /// license.
        /// </summary>
        string GetOwnLicenseKey()
        {
            try
            {
                // Loads the stored license and decodes it; a missing store result or decode result
                // yields an empty key through the null-conditional chain.
                return ZalnoNia.Licensing.FvcLicenseFile.Decode(
                           ZalnoNia.Licensing.FvcLicenseStore.Load())?.Key ?? "";
            }
            catch (Exception)
            {
                // Any exception while reading or decoding is treated like having no license, so
                // installation still proceeds.
                return "";
            }
        }

        /// <summary>Short, non-secret description of a license key for the install log.</summary>
        static string DescribeLicenseKey(string key)
        {
            // Empty or whitespace-only keys produce the "none" text instead of any part of the
            // key.
            if (string.IsNullOrWhiteSpace(key))
                return "(none — server will allow 1 user account)";
            // Only the first nine characters are shown. Example: a 12-character key "ABCDEFGHIJKL"
            // logs "ABCDEFGHI…"; a key of nine characters or fewer logs "(set)" so none of it
            // appears.
            return key.Length > 9 ? key.Substring(0, 9) + "…" : "(set)";
        }

        /// <summary>
        /// Same role check as IsAdministrator, but an exception from reading the identity is logged
        /// to the console and treated as not being an administrator.
        /// </summary>
        bool IsRunningAsAdmin()
        {
            try
            {
                WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                if (principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    return true;
                }
            }
            catch (Exception exc1)
            {
                System.Console.WriteLine(exc1.Message);
            }
            return false;
        }
        
        /// <summary>
        /// Wrapper used by StartupServer: every exception from the install sequence is caught here,
        /// written to the log and shown in a message box, so the async chain does not fault.
        /// </summary>
        async Task Install()
        {
            try
            {
                // InstallInternal returns early on several failures without throwing; only
                // unexpected exceptions reach the catch.
                await InstallInternal();
            }
            catch (Exception ex)
            {
                // Catch and display any exceptions to prevent a crash
                string errorMessage = $"{ex.GetType().Name}: {ex.Message}\n\nStack trace:\n{ex.StackTrace}";
                // The full stack trace goes into the visible log as well as the dialog.
                WriteLog(errorMessage);
                MessageBox.Show(errorMessage, "Install Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Install sequence for the chosen hosting mode. Order matters: the old service is removed,
        /// the config is built and saved, the in-process server is stopped so the catalog file is
        /// free, the service is installed, and the client reconnects to it. Each failure path
        /// enables Finish on Page3 and returns, except the final connection failure, which is only
        /// logged.
        /// </summary>
        async Task InstallInternal()
        {
            // An existing service is uninstalled first so the new configuration and catalog file
            // are not held by the old one.
            if (ServiceUtils.IsServiceRunning())
            {
                try
                {
                    // The uninstall runs off the UI thread; a failure is only written to the
                    // console and the install continues.
                    await Task.Run(() => ServiceUtils.ServerSetupUninstall());
                }
                catch (Exception exc1)
                {
                    System.Console.WriteLine("Failed to uninstall or stop service." + exc1.Message);
                }
            }

            m_ConfigFileName = Host.ServerConfiguration.GetConfigPath();
            // A new configuration object starts from the class defaults (including NetworkPort),
            // and only the fields set below are changed.
            m_ServerConfig = new Host.ServerConfiguration();
            // The new server is configured to accept connections from other machines.
            m_ServerConfig.AllowRemoteConnections = true;
            // Pass our own license key to the new server so every instance in the
            // fleet shares this installation's license. Without it the server falls
            // back to the limited anonymous tier (1 account).
            m_ServerConfig.LicenseKey = GetOwnLicenseKey();

            // Copy face recognition settings from client to server
            VideoScreen.IndexSettings current_settings = MainWindow.GetIndexSettings();
            // The client's AI and thumbnail settings are copied field by field; when no settings
            // are available the server keeps its defaults for all of them.
            if (current_settings != null)
            {
                m_ServerConfig.EnableFaceRecognition = current_settings.EnableFaceRecognition;
                m_ServerConfig.FaceRecognitionConfidenceThreshold = current_settings.FaceRecognitionConfidenceThreshold;
                m_ServerConfig.FaceRecognitionFrameSkip = current_settings.FaceRecognitionFrameSkip;
                m_ServerConfig.FaceRecognitionModelPath = current_settings.FaceRecognitionModelPath;
                m_ServerConfig.EnableSceneClassification = current_settings.EnableSceneClassification;
                m_ServerConfig.EnableObjectDetection = current_settings.EnableObjectDetection;
                m_ServerConfig.SceneClassificationMinConfidence = current_settings.SceneClassificationMinConfidence;
                m_ServerConfig.SceneClassificationFrameSkip = current_settings.SceneClassificationFrameSkip;
                m_ServerConfig.SceneClassificationModelPath = current_settings.SceneClassificationModelPath;
                m_ServerConfig.ObjectDetectionModel = current_settings.ObjectDetectionModel;
                m_ServerConfig.EnableImageTagging = current_settings.EnableImageTagging;
                // ImageTaggingModelPath below is resolved to a full folder only when tagging is
                // enabled; otherwise the client's value is passed unchanged. Example: enabled with
                // an empty path resolves the "TagModels" folder.
                m_ServerConfig.ImageTaggingSensitivity = current_settings.ImageTaggingSensitivity;
                // When tagging is enabled the model folder is resolved; an empty path means TagModels.
                m_ServerConfig.ImageTaggingModelPath = current_settings.EnableImageTagging
                    ? AiModelService.ResolveFeatureModelFolder(string.IsNullOrEmpty(current_settings.ImageTaggingModelPath) ? "TagModels" : current_settings.ImageTaggingModelPath)
                    : current_settings.ImageTaggingModelPath;
                // Tag packs (studio vocabularies) - the server scans every pack in the set, attributing results
                // to its pack, so curated tags apply without importing a CSV on each server. Empty = built-ins only.
                m_ServerConfig.TagPacks = current_settings.TagPacks != null ? string.Join(",", current_settings.TagPacks) : "";
                // Trained tags - a small classifier (TrainedTagModels) that names what the object detector sorted
                // into a category. The folder is resolved only when trained tags are enabled.
                m_ServerConfig.EnableTrainedTags = current_settings.EnableTrainedTags;
                // When trained tags are off the bare folder name is stored instead of a resolved
                // path. The pack list above is joined with commas, so ["a","b"] becomes "a,b" and
                // a null list becomes an empty string.
                m_ServerConfig.TrainedTagModelPath = current_settings.EnableTrainedTags
                    ? AiModelService.ResolveFeatureModelFolder("TrainedTagModels")
                    : "TrainedTagModels";
                // Trained tags need the object detector - without it no box gets extracted, so the
                // classifier never runs server-side. Surface it.
                if (current_settings.EnableTrainedTags && !current_settings.EnableObjectDetection)
                {
                    // Only a log note; the settings are still saved as chosen.
                    WriteLog(Application.Current.TryFindResource("ShareCatalogWizard_TrainedTagsNeedObjectDetection") as string
                        ?? "Note: Trained Tags is enabled but Object detection is not - trained tags that apply to a detected object will not match on the server. Enable object detection under Preferences > AI Classification to use them.");
                }

                // Scene classification server-side:
                // When the selected model exists only in the user model folder and not in the install folder,
                // point the server at the user model folder.
                if (!string.IsNullOrEmpty(current_settings.ObjectDetectionModel))
                {
                    // Only a relative (or null) scene model path is redirected; an absolute path
                    // is already usable by the server.
                    if (!Path.IsPathRooted(current_settings.SceneClassificationModelPath ?? ""))
                    {
                        // Both candidate files use ObjectDetectionModel as the file name, one
                        // under the per-user SceneModels folder and one under the install
                        // SceneModels folder.
                        string installPath = Path.Combine(AiModelService.UserFolder("SceneModels"), current_settings.ObjectDetectionModel);
                        string exeFolder = Path.Combine(AiModelService.InstallFolder("SceneModels"), current_settings.ObjectDetectionModel);
                        // The redirect happens only when the file exists in the per-user folder
                        // and not in the install folder, so an installed copy keeps the configured
                        // path.
                        if (File.Exists(installPath) && !File.Exists(exeFolder))
                        {
                            m_ServerConfig.SceneClassificationModelPath = AiModelService.UserFolder("SceneModels");
                        }
                    }
                }

                // Thumbnail filtering settings follow the same copy-as-is rule as the AI settings.
                m_ServerConfig.RemoveSimilarThumbnails = current_settings.RemoveSimilarThumbnails;
                m_ServerConfig.RemoveSimilarThreshold = current_settings.RemoveSimilarThreshold;
                m_ServerConfig.RemoveFacelessThumbnails = current_settings.RemoveFacelessThumbnails;

                // Copy transcription settings from client to server
                m_ServerConfig.EnableTranscription = current_settings.EnableTranscription;
                // Transcription settings are copied as-is; the model path is not resolved here,
                // unlike the tagging folders.
                m_ServerConfig.TranscriptionModelPath = current_settings.TranscriptionModelPath;
                m_ServerConfig.TranscriptionLanguage = current_settings.TranscriptionLanguage;
            }


            // UNC prefix for this machine, used only when building the Windows share URL.
            string unc_name = "\\\\" + System.Environment.MachineName;
            // The client's application settings supply the catalog database path written into the
            // config below.
            var application_settings = MainWindow.m_MainWindow.GetApplicationSettings();
            // Default share name used by DoShare only if no other mode overrides it; the Windows
            // share branch replaces it with the user's text.
            string share_name = "FVC$";
            // Empty for built-in hosting; the other branches fill it with the address clients use
            // to reach the shared root.
            string new_base_url = "";

            // Windows share mode: clients reach files through the UNC path. Example: machine "PC1"
            // with share "Videos" gives "\\PC1\Videos\".
            if (is_window_share.IsChecked == true)
            {
                share_name = input_share_name.Text.Trim();
                new_base_url = unc_name + "\\" + share_name + "\\";
            }
            else if (is_builtin_hosting.IsChecked == true)
            {
                // Built-in HTTP hosting
                m_ServerConfig.EnableBuiltInFileHosting = true;
                
                // Authentication always enabled by default for security
                m_ServerConfig.RequireAuthForFileHosting = true;
                
                // ID-based streaming always enabled
                m_ServerConfig.UseIdBasedStreaming = true;
                
                // No share url for built-in hosting
                new_base_url = "";
            }
            else
            {
                // Web server mode: the URL entered on page 1 is combined with the part of the
                // video root that lies below the www root.
                new_base_url = input_server_root_url.Text.Trim();
                // Build server URL and path mapping to run client from the shared location.
                // If it starts with http:// or https:// then use as is, else prepend http.
                if (!(new_base_url.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) || new_base_url.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase)))
                {
                    new_base_url = "http://" + new_base_url;
                }
                // Stored with scheme but before the sub-path is added, because EnterLastPage
                // appends the port to this base.
                m_EnteredRootUrl = new_base_url;

                // StartupServer has already checked that the video root starts with this www root,
                // so the offset falls inside the root string.
                int offset = input_server_root_path.Text.Trim().Length;
                // Takes the part of the local root below the www root. Example: root
                // "d:\inetpub\wwwroot\clips\" and www root "d:\inetpub\wwwroot" (18 characters)
                // leave "\clips\".
                string mirror_sub_path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(m_SharedCatalogRoot, false).Substring(offset);
                // Converted to URL separators, so "\clips\" becomes "/clips/".
                mirror_sub_path = mirror_sub_path.Replace('\\', '/');
                // A slash is inserted only when neither side supplies one, to avoid both a missing
                // and a doubled separator.
                if (new_base_url[new_base_url.Length - 1] != '/' && (mirror_sub_path.Length > 0 && mirror_sub_path[0] != '/'))
                {
                    new_base_url += '/';
                }
                new_base_url += mirror_sub_path;
                new_base_url = new_base_url.Replace('\\', '/');
                if (new_base_url[new_base_url.Length - 1] != '/')
                {
                    new_base_url += '/';
                }
            }
            
            // The server opens the same catalog database file the client currently uses, which is
            // why the local server is stopped before the service starts.
            m_ServerConfig.CatalogFile = application_settings.DatabasePath;
            
            // Determine if we have a shared root - file hosting requires it
            bool hasSharedRoot = !string.IsNullOrEmpty(m_SharedCatalogRoot);
            
            // Set video file paths - only if we have a shared root
            if (hasSharedRoot)
            {
                // Local roots are stored in cloud form and the NoCloud variants are derived from
                // them, so both spellings describe the same folder.
                m_ServerConfig.VideoFileLocalRoot = m_SharedCatalogRoot;
                m_ServerConfig.VideoFileLocalRootNoCloud = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(m_ServerConfig.VideoFileLocalRoot, false);
                // For built-in hosting this is the empty base URL set above, even though a shared
                // root exists.
                m_ServerConfig.VideoFileShareRoot = new_base_url;
            }
            else
            {
                // No shared root - leave paths empty, videos will be streamed via file hosting
                m_ServerConfig.VideoFileLocalRoot = "";
                // All roots stay empty without a shared folder; built-in file hosting serves the
                // files instead.
                m_ServerConfig.VideoFileLocalRootNoCloud = "";
                m_ServerConfig.VideoFileShareRoot = "";
            }
            
            // Set photo file paths - photos should be co-located with videos
            if (hasSharedRoot)
            {
                // Photos are typically in the same catalog root as videos (e.g., thumbnail images)
                m_ServerConfig.PhotoFileLocalRoot = m_SharedCatalogRoot;
                // Photos and actor photos use the same root as the videos.
                m_ServerConfig.PhotoFileLocalRootNoCloud = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(m_ServerConfig.PhotoFileLocalRoot, false);
                // Actor photos use the video root as base
                m_ServerConfig.ActorPhotoFileLocalRoot = m_SharedCatalogRoot;
                // Derived with the same conversion as the video NoCloud root.
                m_ServerConfig.ActorPhotoFileLocalRootNoCloud = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(m_ServerConfig.ActorPhotoFileLocalRoot, false);
            }
            else
            {
                // No shared root - leave paths empty, photos will be streamed via file hosting
                m_ServerConfig.PhotoFileLocalRoot = "";
                // Cleared together with the video roots in the no-shared-root case.
                m_ServerConfig.PhotoFileLocalRootNoCloud = "";
                m_ServerConfig.ActorPhotoFileLocalRoot = "";
                m_ServerConfig.ActorPhotoFileLocalRootNoCloud = "";
            }
            
            // Set photo file share roots - derive from video share root if built-in hosting
            if (is_builtin_hosting.IsChecked == true)
            {
                // Built-in hosting: photos are served separately via /files/ endpoints
                string hosting_base_url = $"http://{System.Environment.MachineName}:{m_ServerConfig.NetworkPort}";
                m_ServerConfig.PhotoFileShareRoot = hosting_base_url + "/files/photos/";
                // NetworkPort here is whatever the configuration object holds by default, since
                // nothing in this method changes it.
                m_ServerConfig.ActorPhotoFileShareRoot = hosting_base_url + "/files/actors/";
            }
            else
            {
                // For windows share or web server: use the video share root.
                m_ServerConfig.PhotoFileShareRoot = m_ServerConfig.VideoFileShareRoot;
                // For the share and web server modes photos are served from the same base URL as
                // the videos.
                m_ServerConfig.ActorPhotoFileShareRoot = m_ServerConfig.VideoFileShareRoot;
            }
            // The upload folders sit inside the shared root when there is one. Example: root
            // "d:\clips\" gives "d:\clips\Upload" and "d:\clips\VideoUploads", relying on the
            // root's trailing backslash.
            if (!string.IsNullOrEmpty(m_ServerConfig.VideoFileLocalRootNoCloud))
            {
                m_ServerConfig.ServerUploadFolder = m_ServerConfig.VideoFileLocalRootNoCloud + "Upload";
                m_ServerConfig.VideoUploadDestination = m_ServerConfig.VideoFileLocalRootNoCloud + "VideoUploads";
            }
            else
            {
                // Fallback: Use default catalog location (no shared root configured)
                string catalogRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "FastZalnoNia");
                // Without a shared root the folders go under the machine-wide application data
                // folder instead.
                m_ServerConfig.ServerUploadFolder = Path.Combine(catalogRoot, "Upload");
                m_ServerConfig.VideoUploadDestination = Path.Combine(catalogRoot, "VideoUploads");
            }
            
            // Convert to non-cloud for directory operations only
            string serverUploadLocal = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(m_ServerConfig.ServerUploadFolder, false);
            // Both paths are converted to local form only for the directory calls below; the
            // config keeps the values set above.
            string videoUploadLocal = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(m_ServerConfig.VideoUploadDestination, false);

            // Access denied on the upload folder stops the install before anything else is
            // changed; other directory errors are logged and the install continues.
            try  // If we are unable to write to the path to this directory we will fail with exception access denied
            {
                // CreateDirectory also creates any missing parent folders.
                if (!Directory.Exists(serverUploadLocal))
                {
                    Directory.CreateDirectory(serverUploadLocal);
                }
                WriteLog((Application.Current.TryFindResource("Status_UploadDirectoryIs") as string
                    ?? "Upload directory is:") + " " + serverUploadLocal);
                // The video destination is created only when its path is non-empty.
                if (!string.IsNullOrEmpty(videoUploadLocal) && !Directory.Exists(videoUploadLocal))
                {
                    Directory.CreateDirectory(videoUploadLocal);
                }
                WriteLog("Video destination is: " + videoUploadLocal);
            }
            catch (UnauthorizedAccessException exc)
            {
                WriteLog((Application.Current.TryFindResource("Status_NoWriteAccessToFolder") as string 
                    ?? "No write access to target folder:") + " " + serverUploadLocal + "\n" + exc.Message);
                WriteLog(Application.Current.TryFindResource("Status_NeedWriteToRootFolder") as string 
                    ?? "You need to let this program write to the root folder");
                // Enabling Finish is how every failed install lets the user leave the wizard.
                Page3.CanFinish = true;
                Page3.FinishButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Visible;

                // Returns before sharing, saving the config or touching the service.
                return;
            }
            catch (Exception exc)
            {
                // Non-access errors are logged only; the install carries on and may fail later
                // where the folder is needed.
                WriteLog((Application.Current.TryFindResource("Status_FailedCreateDirectory") as string 
                    ?? "FAILED to create directory") + "\n" + exc.Message);
            }

            // Create a readme file 
            try
            {
                // The readme tells anyone browsing the upload folder that clients write into it.
                string readme_txt = Application.Current.TryFindResource("Status_UploadFolderReadme") as string 
                    ?? "Clients will upload to this folder. Do not manually copy files here.";
                // Written into the upload folder; an existing readme is overwritten.
                File.WriteAllText(serverUploadLocal + "/readme.txt", readme_txt);
            }
            catch (UnauthorizedAccessException exc)
            {
                // Don't write this message since the videos had read access.
                // It is likely there is only read access to the root anyway and the client should show the proper message when trying to read.
            }
            catch (Exception exc)
            {
                // Other failures creating the readme are logged but do not stop the install.
                WriteLog((Application.Current.TryFindResource("Status_FailedCreateReadme") as string 
                    ?? "FAILED to create readme file") + "\n" + exc.Message);
            }

            /// Share the videos
            if (is_window_share.IsChecked == true)
            {
                // DoShare runs on a worker thread, waiting up to 30 seconds for the elevated
                // helper, so the busy overlay covers that time.
                check_service.IsBusy = true;
                // Share the top directory where the videos are located.
                bool ok = await Task.Run(() => DoShare(m_ServerConfig.VideoFileLocalRootNoCloud, share_name));
                // DoShare reports its own errors into the log through the dispatcher, so only the
                // Boolean result is handled here.
                check_service.IsBusy = false;

                // A failed share ends the install before the config is saved, so no service is set
                // up for a share that does not exist.
                if (!ok)
                {
                    this.Page3.CanFinish = true;
                    this.Page3.FinishButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Visible;
                    return;
                }
            }


            //
            // Write the config file
            //
            string errorMessage2 = "";
            // The key settings are logged before saving so the log shows what the service will run
            // with.
            WriteLog("Saving server configuration to: " + m_ConfigFileName);
            WriteLog("  CatalogFile: " + m_ServerConfig.CatalogFile);
            // The license key is logged only in the shortened form from DescribeLicenseKey.
            WriteLog("  LicenseKey: " + DescribeLicenseKey(m_ServerConfig.LicenseKey));
            WriteLog($"  UseIdBasedStreaming: {m_ServerConfig.UseIdBasedStreaming}");
            WriteLog($"  NetworkPort: {m_ServerConfig.NetworkPort}");
            // SaveConfig reports failure through its return value and fills errorMessage2 by
            // reference.
            if (!m_ServerConfig.SaveConfig(m_ConfigFileName, ref errorMessage2))
            {
                WriteLog("Failed to save config: " + errorMessage2);
                this.Page3.CanFinish = true;
                this.Page3.FinishButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Visible;
                return;
            }
            // The config exists on disk from here on, even if later steps fail.
            WriteLog("Configuration saved successfully");

            // Changing the file's ACL needs administrator rights, so it is attempted only when the
            // process runs elevated; the result is not checked.
            if (IsRunningAsAdmin())
            {
                SetFilePermissionForAllAccess(m_ConfigFileName);
            }

            // Stop local server to release catalog file before starting the Windows service
            WriteLog($"Local server running: {MainWindow.IsLocalServerRunning}");
            // The in-process server holds the catalog file, so it has to stop before the Windows
            // service opens the same file.
            if (MainWindow.IsLocalServerRunning)
            {
                WriteLog("Stopping local server to release catalog file...");
                try
                {
                    // CloseServer returns before the server has stopped, hence the polling loop
                    // that follows.
                    MainWindow.m_MainWindow.CloseServer(); // close now asynchronous.
                }
                catch (Exception ex)
                {
                    WriteLog("Exception during CloseServer: " + ex.Message);
                }
                
                // Wait for server to fully stop
                int waitCount = 0;
                // Polls once a second for at most 10 seconds; the install continues either way and
                // only a warning is logged if the server is still running.
                while (MainWindow.IsLocalServerRunning && waitCount < 10)
                {
                    await Task.Delay(1000);
                    waitCount++;
                    WriteLog($"Waiting for server to stop... ({waitCount}s)");
                }

                if (MainWindow.IsLocalServerRunning)
                {
                    WriteLog("Warning: Local server may not have fully stopped after 10 seconds");
                }
                else
                {
                    WriteLog("Local server stopped successfully");
                }
                
                // Force garbage collection to release any file locks
                GC.Collect();
                // The collect, wait for finalizers, collect sequence lets finalizers that close
                // file handles run and then collects their objects, releasing locks on the catalog
                // file.
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            else
            {
                WriteLog("Local server was not running, no need to stop it");
            }
            // Both static connections are dropped because the backend they point to is gone; the
            // failure branch below assigns m_VideoCatalog again after reconnecting.
            m_VideoCatalogAdmin = null;
            m_VideoCatalog = null;

            // Small delay to allow file handles to be released
            await Task.Delay(1000);
            
            // The service is installed after the config is saved and the catalog released, since
            // it reads both on start.
            WriteLog("Starting Windows service installation...");
            // ServerSetupInstall runs on a worker thread and reports success as a Boolean.
            if (!await Task.Run(() => ServiceUtils.ServerSetupInstall()))
            {
                WriteLog(Application.Current.TryFindResource("Status_FailedRunServerSetup") as string
                    ?? "Failed to run ServerSetup installer.");
                WriteLog("Service installation failed. Check if the catalog file is accessible and the service has permissions.");
                
                // Get backend working again
                WriteLog("Attempting to reconnect local catalog...");
                // On install failure the client reopens its own catalog so the application keeps
                // working without the service.
                try
                {
                    // The catalog path from the config is the same file the local server was using
                    // before it was stopped.
                    await MainWindow.m_MainWindow.ReconnectLocalCatalog(m_ServerConfig.CatalogFile);
                    // The fresh connection is stored in the static field so this wizard instance
                    // can be used again.
                    m_VideoCatalog = MainWindow.m_MainWindow.GetVideoCatalog();
                    if (m_VideoCatalog != null)
                    {
                        WriteLog("Local catalog reconnected successfully.");
                    }
                    else
                    {
                        WriteLog("Could not reconnect. Please close this wizard and reopen the catalog.");
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("Failed to reconnect: " + ex.Message);
                    WriteLog("Please close this wizard and reopen the catalog.");
                }
                
                // Finish is enabled whether or not the reconnect worked.
                this.Page3.CanFinish = true;
                this.Page3.FinishButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Visible;
                return;
            }

            // This message is written as soon as the installer reports success; the running state
            // is checked on the next line.
            WriteLog("Windows service started successfully.");

            // A service that is installed but not running skips all connection attempts and ends
            // with a "not running" message.
            bool server_running = ServiceUtils.IsServiceRunning();
            // Try to connect to the new installed server.
            if (server_running == true)
            {
                // Give service time to fully initialize catalog and WCF endpoints
                WriteLog("Waiting for service to initialize...");
                // A fixed three-second pause before the first attempt gives the service time to
                // load the catalog and open its endpoints.
                await Task.Delay(3000);

                // Holds the last connection result; empty means success, and it is logged if all
                // attempts fail.
                string error_message2 = "";

                // Connect to server with retry for catalog loading.
                int conn_retry_count = 0;
                // Up to five attempts with three seconds between them, so roughly twelve seconds
                // of retry after the initial pause.
                const int MAX_CONN_RETRIES = 5;
                while (conn_retry_count < MAX_CONN_RETRIES)
                {
                    try
                    {
                        // ConnectToServer returns an empty string on success and an error text
                        // otherwise; it may also throw.
                        error_message2 = await MainWindow.m_MainWindow.ConnectToServer(m_ServerConfig);
                        if (error_message2 == "")
                        {
                            break; // Success
                        }
                        // A cancelled login is final: retrying would ask the user again.
                        if (error_message2 == "Authentication cancelled")
                        {
                            break; // User cancelled, stop retrying
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are turned into an error text so they count as a failed
                        // attempt and can be retried.
                        error_message2 = "Connection exception: " + ex.GetType().Name + ": " + ex.Message;
                    }
                    
                    conn_retry_count++;
                    // No wait or log follows the last attempt; its message is written by the
                    // failure branch below.
                    if (conn_retry_count < MAX_CONN_RETRIES)
                    {
                        WriteLog($"Connection attempt {conn_retry_count} failed: {error_message2}");
                        WriteLog($"Retrying in {3} seconds...");
                        await Task.Delay(3000);
                    }
                }

                if (error_message2 == "")
                {
                    WriteLog((Application.Current.TryFindResource("Status_ServerInstalledRunning") as string 
                        ?? "Server has been installed and is now running.") + "\n");
                    WriteLog((Application.Current.TryFindResource("Status_FVCConnectedToServer") as string 
                        ?? "Fast ZalnoNia is connected to this server.") + "\n");
                    
                    // For built-in hosting, configure the website mapping so clients use built-in hosting for these files
                    if (is_builtin_hosting.IsChecked == true)
                    {
                        string builtInHostingUrl = $"http://{System.Environment.MachineName}:{m_ServerConfig.NetworkPort}/files/videos/";
                        
                        try
                        {
                            // The catalog is fetched again because the earlier connection was
                            // replaced by the connection to the service.
                            var videoCatalog = MainWindow.m_MainWindow.GetVideoCatalog();
                            if (videoCatalog != null)
                            {
                                // Stored in the catalog under "website_mapping" so clients of this
                                // server read it from the catalog.
                                await videoCatalog.SetSettingAsync("website_mapping", builtInHostingUrl);
                                WriteLog("Set website_mapping to: " + builtInHostingUrl);

                                // The mapping is also registered in this client's global cloud
                                // storage, pointing the URL at the client's hosting root folder,
                                // or an empty string if that setting is absent.
                                var client_application_settings = MainWindow.m_MainWindow.GetApplicationSettings();
                                // Uses the null-conditional operator so missing application
                                // settings give an empty root rather than an exception.
                                String website_root = client_application_settings?.m_HostingRootFolder ?? "";
                                CloudStorage.m_GlobalCloudStorage.AddWebsiteMapping(builtInHostingUrl, website_root);
                            }
                        }
                        catch (Exception exc)
                        {
                            WriteLog("Warning: Failed to set website_mapping: " + exc.Message);
                        }


                        // Page 3's footer is rebuilt per hosting mode; each variant tells users to
                        // connect by machine name or address and port.
                        service_info_footer.Text = Application.Current.TryFindResource("Status_BuiltInHostingEnabled") as string
                            ?? "Built-in HTTP file hosting is enabled.";
                        service_info_footer.Text += "\n";
                        service_info_footer.Text += Application.Current.TryFindResource("Status_ConnectFromOtherComputers") as string
                            ?? "Connect from other computers to this server";
                        service_info_footer.Text += "\n";
                        string enableBuiltInHostingText = Application.Current.TryFindResource("Status_SelectConnectEnterName") as string
                            ?? "Select Connect and enter the name or ip of this computer; {0}:{1}";
                        service_info_footer.Text += string.Format(enableBuiltInHostingText, System.Environment.MachineName, m_ServerConfig.NetworkPort);
                        string serving_at = Application.Current.TryFindResource("Status_FilesServedAt") as string
                            ?? "Files served at: {0}";
                        service_info_footer.Text += "\n" + string.Format(serving_at, "http://" + System.Environment.MachineName + ":" + m_ServerConfig.NetworkPort + "/files/");
                        
                        // Hide web server specific block for built-in hosting
                        browser_block.Visibility = System.Windows.Visibility.Collapsed;
                        
                        // Allow finish for built-in hosting
                        Page3.CanFinish = true;
                        // Built-in hosting and Windows share end the wizard here; Cancel is hidden
                        // because the service is already installed.
                        Page3.FinishButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Visible;
                        // Cancel is hidden so the only way out after a successful install is
                        // Finish.
                        Page3.CancelButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Collapsed;
                    }
                    else if (is_webserver.IsChecked == true)
                    {
                        // The web server mode is the one that continues to a further page, where
                        // EnterLastPage can copy the browser player.
                        service_info_footer.Text = Application.Current.TryFindResource("Status_ConnectFromOtherComputers") as string
                            ?? "Connect from other computers to this server";
                        service_info_footer.Text += "\n";
                        string enableBuiltInHostingText = Application.Current.TryFindResource("Status_SelectConnectEnterName") as string
                            ?? "Select Connect and enter the name or ip of this computer; {0}:{1}";
                        service_info_footer.Text += string.Format(enableBuiltInHostingText, System.Environment.MachineName, m_ServerConfig.NetworkPort);

                        // Show web server specific block for external web server
                        browser_block.Visibility = System.Windows.Visibility.Visible;

                        // Next is shown instead of Finish for this mode.
                        Page3.NextButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Visible;
                    }
                    else
                    {
                        // Windows share mode: clients connect over the local network and reach
                        // files through the share.
                        service_info_footer.Text = Application.Current.TryFindResource("Status_CanConnectLocalNetwork") as string
                            ?? "You can now connect to this server from computers on your local network";
                        service_info_footer.Text += "\n";
                        string canConnectFromLocalnetwork = Application.Current.TryFindResource("Status_SelectConnectEnterName") as string
                            ?? "Select Connect and enter the name or ip of this computer; {0}:{1}";
                        service_info_footer.Text += string.Format(canConnectFromLocalnetwork, System.Environment.MachineName, m_ServerConfig.NetworkPort);

                        // Hide web server specific block for windows share
                        browser_block.Visibility = System.Windows.Visibility.Collapsed;
                        
                        // Allow finish for windows share
                        Page3.CanFinish = true;
                        // Same finishing state as the built-in hosting branch.
                        Page3.FinishButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Visible;
                        Page3.CancelButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Collapsed;
                    }

                    // Guidance for clients that call the server's HTTP REST API (scripts,
                    // AI assistants): they authenticate with an API key, not a username.
                    service_info_footer.Text += "\n";
                    // Appended for every mode.
                    service_info_footer.Text += Application.Current.TryFindResource("ShareCatalogWizard_ApiKeyHint") as string
                        ?? "For scripts and AI assistants, create an API key in Start > Server > Manage Users.";

                    // The service runs independently of this application.
                    service_info_footer.Text += "\n" + (Application.Current.TryFindResource("Status_ServerKeepsRunning") as string
                        ?? "The server will keep running even when Fast ZalnoNia is closed.");
                    service_info_footer.Text += "\n" + (Application.Current.TryFindResource("Status_CheckFirewall") as string
                        ?? "If you have problem connecting, check your firewall and security software.");

                    // The footer panel is shown only after a successful connection.
                    service_info_footer_panel.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // Shows the error from the last connection attempt.
                    WriteLog(error_message2);
                }
            }
            else
            {
                // Shown when the installer reported success but the service was not found running.
                WriteLog(Application.Current.TryFindResource("Status_ServerNotRunning") as string 
                    ?? "Server is not running");
            }
        }

        /// <summary>
        /// Runs on a worker thread from InstallInternal: it refuses drive roots, deletes any
        /// existing share with the same name, then creates the share through the elevated helper.
        /// The result of RemoveShare is not checked, so creation is attempted either way.
        /// </summary>
        bool DoShare(string local_path, string share_name)
        {
            // Confirm the catalog isn't sitting on a drive root BEFORE creating the share - the elevated
            // share helper would happily share an entire drive.
            if (IsDriveRoot(local_path))
            {
                // Message text is looked up by resource key and passed to the UI thread through
                // the dispatcher because this method runs off the UI thread.
                string error_msg = Application.Current.TryFindResource("Status_CannotShareDriveRoot") as string
                    ?? "The videos are directly on the root of a drive. Sharing an entire drive is not supported. Move the videos into a folder and run the wizard again.";
                // Invoke is synchronous, so the message is in the log before false is returned.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ParameterizedThreadStart(DispatchedLogMessage), error_msg);
                return false;
            }

            // Try to remove the old share
            RemoveShare(share_name);

            // Create share using ServerSetup's built-in elevation
            return CreateShareWithElevation(local_path, share_name, "Root for all fast zalnonia videos. Use Fast zalnonia to access");
        }

        /// <summary>
        /// Creates a network share using ServerSetup's elevation dialog
        /// </summary>
        bool CreateShareWithElevation(string folderPath, string shareName, string description)
        {
            // The share is created by a separate process started with the runas verb, which brings
            // up the elevation prompt.
            try
            {
                // Get install path (where ServerSetup.exe is located)
                string installPath = ServiceUtils.GetExePath();

                // Write parameters to a temp file instead of passing them on the command line.
                string tempParamsFile = Path.Combine(Path.GetTempPath(), "fvc_share_params_" + Guid.NewGuid().ToString() + ".txt");
                // The folder path, share name and description are written one per line to a
                // temporary file with a unique name; ServerSetup receives only the file path as
                // its argument.
                try
                {
                    // WriteAllLines keeps the order the helper expects: folder, then share name,
                    // then description.
                    File.WriteAllLines(tempParamsFile, new[] { folderPath, shareName, description });
                }
                catch (Exception exParams)
                {
                    // If the parameter file cannot be written no helper is started.
                    string errorMsg = Application.Current.TryFindResource("Error_FailedCreateTempFile") as string
                        ?? "Failed to create temporary file: {0}";
                    // string.Format puts the exception text into the localised message.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ParameterizedThreadStart(DispatchedLogMessage), string.Format(errorMsg, exParams.Message));
                    return false;
                }

                // Run ServerSetup with -createshare action
                // ServerSetup will handle the elevation automatically
                var psi = new ProcessStartInfo
                {
                    Verb = "runas",
                    FileName = installPath + "ServerSetup.exe",
                    Arguments = $"-createshare \"{tempParamsFile}\" -exit -silent",
                    WorkingDirectory = installPath,
                    UseShellExecute = true
                };

                // Process.Start may return null with UseShellExecute, which is handled below as a
                // failed start.
                var proc = Process.Start(psi);
                // With a process object, the method waits at most 30 seconds.
                if (proc != null)
                {
                    // WaitForExit with a timeout returns when the helper exits or after 30
                    // seconds; its exit code is not read.
                    proc.WaitForExit(30000);
                    // The parameter file is removed whether or not the helper finished; deletion
                    // errors are ignored.
                    try
                    {
                        // Checks existence first, so a file already removed by the helper causes
                        // no exception.
                        if (File.Exists(tempParamsFile))
                        {
                            File.Delete(tempParamsFile);
                        }
                    }
                    catch { }
                    // Success when the helper has exited within the wait time
                    return proc.HasExited;
                }
                
                // Clean up temp file if process failed to start
                try
                {
                    if (File.Exists(tempParamsFile))
                    {
                        File.Delete(tempParamsFile);
                    }
                }
                catch { }
                // Reached only when no process object was returned.
                return false;
            }
            catch (System.ComponentModel.Win32Exception win32Ex) when (win32Ex.NativeErrorCode == 1223)
            {
                // User cancelled UAC - this is required for share operations
                string errorMsg = Application.Current.TryFindResource("Error_ShareCreationCancelledAdminRequired") as string
                    ?? "Share creation cancelled. Administrator privileges are required to create network shares.";
                // The when filter picks out the cancelled elevation prompt; because C# uses the
                // first matching catch, this clause has to stay above the general Win32Exception
                // handler.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ParameterizedThreadStart(DispatchedLogMessage), errorMsg);
                return false;
            }
            catch (System.ComponentModel.Win32Exception win32Ex)
            {
                // Other Win32 errors
                string errorMsg = Application.Current.TryFindResource("Error_FailedCreateShare") as string
                    ?? "Failed to create share: {0}";
                // Any other Win32 error from starting the process lands here with its message.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ParameterizedThreadStart(DispatchedLogMessage), string.Format(errorMsg, win32Ex.Message));
                return false;
            }
            catch (Exception ex)
            {
                // Everything else, such as an error from GetExePath, is reported through the same
                // dispatcher route.
                string errorMsg = Application.Current.TryFindResource("Error_CreatingShare") as string
                    ?? "Error creating share: {0}";
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ParameterizedThreadStart(DispatchedLogMessage), string.Format(errorMsg, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Checks whether current user has sufficient permissions on a folder for a certain type of access.
        /// </summary>
        /// <param name="directoryPath">Folder we wish to be validate for access permissions.</param>
        /// <param name="accessType">Type of folder access we wish to validate permissions for.</param>
        /// <returns>True if current user has sufficient permissions, or false otherwise.</returns>
        public static bool CheckFolderPermissions(String directoryPath, FileSystemRights accessType)
        {
            // Starts as true, so a folder whose access rules contain no matching bit still returns
            // true; only an exception makes the result false.
            bool bHasSpecifiedPermissions = true;

            try
            {
                // Reading the ACL throws for a missing folder or one whose permissions cannot be
                // read, which leads to the false result.
                DirectorySecurity dirAccessRules = new DirectoryInfo(directoryPath).GetAccessControl();
                // Explicit and inherited rules are both included, with identities translated to
                // account names.
                System.Security.AccessControl.AuthorizationRuleCollection acl = dirAccessRules.GetAccessRules(true, true, typeof(NTAccount));

                foreach (object obj in acl)
                {
                    // Every rule in a directory's collection is a FileSystemAccessRule, so the
                    // cast does not fail.
                    FileSystemAccessRule currentRule = (FileSystemAccessRule)obj;

                    // Returns on the first rule that contains any of the requested bits,
                    // regardless of whether the rule allows or denies access and of whom it names.
                    if ((currentRule.FileSystemRights & accessType) > 0)
                    {
                        // bHasSpecifiedPermissions is still true here, so this returns true.
                        return bHasSpecifiedPermissions;
                    }
                }
            }
            catch (Exception exc1)
            {
                bHasSpecifiedPermissions = false;
            }

            return bHasSpecifiedPermissions;
        }

        /// <summary>
        /// True when the (absolute, non-cloud) path is a drive root like "C:\" - i.e. the catalog sits
        /// directly on the root of a drive. Sharing a whole drive is never what the user wants, and the
        /// elevated share helper will silently create one if given such a path, so every share-creation
        /// path checks this first.
        /// </summary>
        internal static bool IsDriveRoot(string path)
        {
            // Any failure to parse the path counts as a drive root, so callers refuse to share it.
            try
            {
                // GetFullPath normalises relative input against the current directory before the
                // comparison.
                string full = Path.GetFullPath(path);
                // A path is a drive root when it equals its own root. Example: "C:\" has root
                // "C:\" and gives true; "C:\clips\" has root "C:\" and gives false. The comparison
                // ignores case, so "c:\" and "C:\" match.
                return string.Equals(Path.GetPathRoot(full), full, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return true; // Unparseable / cloud-only path - treat it as not shareable
            }
        }

        /// <summary>
        /// Sets the folders permission so that anyone who can read the share can do anything to the folder. This means that only the system can share the folder. Unless that folder is open for all access.
        /// For some reason adding read for world sid inherit do not propagate to subfolder and that is why we must do it subfolder by subfolder as we create them 
        /// This code does not work on an older Windows 7 installation etc.
        /// </summary>
        /// <param name="folder_to_share"></param>
        /// <returns></returns>
        bool SetFolderPermissionForSharing(string folder_to_share)
        {
            // Returns false when the path is a drive root or the ACL update throws.
            bool success = true;

            // Never grant access to a drive root - it would open the whole volume (e.g. all of C:).
            if (IsDriveRoot(folder_to_share))
            {
                // Same refusal and message as DoShare, sent through the dispatcher so the method
                // can run off the UI thread.
                string error_msg = Application.Current.TryFindResource("Status_CannotShareDriveRoot") as string
                    ?? "The videos are directly on the root of a drive. Sharing an entire drive is not supported. Move the videos into a folder and run the wizard again.";
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ParameterizedThreadStart(DispatchedLogMessage), error_msg);
                return false;
            }

            // Reads the folder's ACL, adds one rule and writes the whole ACL back.
            try {
                DirectoryInfo dInfo = new DirectoryInfo(folder_to_share);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();
                // WorldSid is the well-known Everyone group.
                SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

                // InheritOnly with container and object inheritance makes the Read rule apply to
                // subfolders and files but not to the folder itself.
                dSecurity.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.Read, 
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, 
                    PropagationFlags.InheritOnly, AccessControlType.Allow));
                // SetAccessControl needs the right to change permissions on the folder; without it
                // an exception is thrown and handled below.
                dInfo.SetAccessControl(dSecurity);

            }
            catch (Exception exc1) {
                // The failure goes both to the console and, through the dispatcher, into the
                // install log.
                System.Console.WriteLine(exc1.Message);
                string errorMsg = string.Format(Application.Current.TryFindResource("Error_FailedSetFolderPermissions") as string
                    ?? "Failed to set folder permissions for: {0}\n{1}", folder_to_share, exc1.Message);
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ParameterizedThreadStart(DispatchedLogMessage), errorMsg);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Adds an Everyone rule to a single file and returns false on any exception. Install calls
        /// it on the saved config file when running elevated.
        /// </summary>
        bool SetFilePermissionForAllAccess(string file_path)
        {
            bool success = true;

            try
            {
                // FileInfo is used here because the target is a file, not a folder.
                FileInfo dInfo = new FileInfo(file_path);
                FileSecurity dSecurity = dInfo.GetAccessControl();
                SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

                // This grants Everyone reading the attributes and the ACL only. The content,
                // writing, delete and permission changes are not included.
                dSecurity.AddAccessRule(new FileSystemAccessRule(everyone, 
                   FileSystemRights.ReadExtendedAttributes
                    | FileSystemRights.ReadAttributes
                    | FileSystemRights.ReadPermissions,
                    InheritanceFlags.None,
                    PropagationFlags.None, AccessControlType.Allow));
                // The ACL is read, extended and written back in one pass.
                dInfo.SetAccessControl(dSecurity);

            }
            catch (Exception exc1)
            {
                // The error is written to the console only; nothing is shown to the user.
                System.Console.WriteLine(exc1.Message);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Adapter matching ParameterizedThreadStart so worker threads can pass a message through
        /// Dispatcher.Invoke into WriteLog on the UI thread; the argument has to be a string.
        /// </summary>
        void DispatchedLogMessage(object arg1)
        {
            string message = (string)arg1;
            WriteLog(message);
        }
        /// <summary>
        /// Deletes the Windows share whose name exactly matches ShareName through WMI. Returns true
        /// when no such share exists or the delete succeeds, and false when the delete reports a
        /// non-zero code or an exception occurs.
        /// </summary>
        bool RemoveShare(string ShareName)
        {
            bool success = true;

            try
            {
                // Lists every share on the machine through the Win32_Share WMI class.
                ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("select * from win32_share");

                // The searcher returns every share; the loop stops at the first name match.
                foreach (ManagementObject share in searcher.Get())
                {
                    // Get the the share name in quotes
                    string tShareName = "";
                    // The relative path has the form Win32_Share.Name="Videos"; the lazy regex
                    // takes the first quoted value.
                    Match tMatch = Regex.Match(share.Path.RelativePath, "\"(.*?)\"");
                    // Without a quoted value the name stays empty, which cannot match a real share
                    // name given by the wizard.
                    if (tMatch.Success)
                    {
                        tShareName = tMatch.ToString();
                        // Remove quotes before returning...
                        tShareName = tShareName.Trim('"');
                    }
                    // An ordinal, case-sensitive comparison, so "videos" does not match an
                    // existing "Videos".
                    if (tShareName == ShareName)
                    {
                        // WMI's Delete method reports its result in the ReturnValue property,
                        // where 0 means success.
                        uint rc = (uint)share.InvokeMethod("Delete", null, null).Properties["ReturnValue"].Value;

                        if (rc != 0)
                        {
                            success = false;
                        }
                        // Returns right after the first match, so at most one share is deleted per
                        // call.
                        return success;
                    }
                }
            }
            catch (Exception exc1)
            {
                // Errors are formatted into the localised message and logged through the
                // dispatcher, as this runs on a worker thread.
                string errorMsg = string.Format(Application.Current.TryFindResource("Error_RemovingOldShare") as string
                    ?? "Error while removing old share: {0}", exc1.Message);
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ParameterizedThreadStart(DispatchedLogMessage), errorMsg);
                success = false;
            }
            return success;
        }
        /// <summary>
        /// Create share of a folder 
        /// </summary>
        /// <param name="FolderPath"></param>
        /// <param name="ShareName"></param>
        /// <param name="Description"></param>
        /// <returns></returns>
        bool QshareFolder(string FolderPath, string ShareName, string Description)
        {
            // Creates a disk share through the WMI Win32_Share Create method and maps its return
            // code to a result; "already shared" counts as success.
            bool success = true;
            try
            {
                // The ManagementClass gives the static Create method of the share class.
                ManagementClass mc = new ManagementClass("Win32_Share");
                // GetMethodParameters returns an object with the input slots of Create, filled in
                // below.
                ManagementBaseObject inParams = mc.GetMethodParameters("Create");

                inParams["Description"] = Description;
                inParams["Name"] = ShareName;
                // Trailing backslashes are removed, but a bare drive gets its backslash back.
                // Example: "C:\clips\" becomes "C:\clips"; "D:\" becomes "D:" and then "D:\".
                FolderPath = FolderPath.TrimEnd('\\');
                //if the folderpath is D:\ or E:\ then adding an additional \ is harmless...
                if (FolderPath.EndsWith(":"))
                    FolderPath += "\\";
                inParams["Path"] = FolderPath;
                inParams["Password"] = null;
                // Type 0 requests a disk share.
                inParams["Type"] = 0; //0 Disk drive 2147483651 Print Queue  3 Device  Pipe
                inParams["MaximumAllowed"] = null;

                // Create returns its code in ReturnValue; the switch below turns it into the
                // Boolean result.
                ManagementBaseObject outParams = mc.InvokeMethod("Create", inParams, null);
                uint error = (uint)outParams.Properties["ReturnValue"].Value;
                switch (error)
                {
                    // Code 0 is success.
                    case 0:
                        break;
                    // Code 2 is reported as access denied with a hint to run as administrator.
                    case 2:
                        string error_msg = string.Format(Application.Current.TryFindResource("Error_FailedShareFolderAccessDenied") as string
                            ?? "Failed to share folder\n{0} as {1}. [Access denied, try running as admin] errorcode:{2}", FolderPath, ShareName, error.ToString());
                        // Cannot affect the UI in this thread, use Invoke to dispatch to the CurrentDispatcher.
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ParameterizedThreadStart(DispatchedLogMessage), error_msg);
                        success = false;
                        break;
                    // Code 22 is treated as success, so an existing share with this name does not
                    // fail the call.
                    case 22:
                        Console.WriteLine("Folder is already shared");
                        break;
                    // Any other code is logged with its number and fails the call.
                    default:
                        string error_msg2 = string.Format(Application.Current.TryFindResource("Error_FailedShareFolder") as string
                            ?? "Failed to share folder\n{0} as {1} errorcode:{2}", FolderPath, ShareName, error.ToString());
                        // Cannot affect the UI in this thread, use Invoke to dispatch to the CurrentDispatcher.
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ParameterizedThreadStart(DispatchedLogMessage), error_msg2);
                        success = false;
                        break;
                }
            }
            catch (Exception exc1)
            {
                // Exceptions, for example when WMI is unavailable, are logged through the
                // dispatcher and make the result false.
                string errorMsg = string.Format(Application.Current.TryFindResource("Error_SharingFolder") as string
                    ?? "Error while sharing folder: {0}", exc1.Message);
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ParameterizedThreadStart(DispatchedLogMessage), errorMsg);
                success = false;
            }
            return success;
        }
        /// <summary>
        /// Page handler that starts the install. Built-in hosting needs no input check; web server
        /// mode needs a www root that is a prefix of the video root, otherwise the wizard returns
        /// to Page1 with a dialog. The busy overlay covers the whole Install call.
        /// </summary>
        async void StartupServer(object sender, RoutedEventArgs e)
        {
            // Windows share mode also falls through without checks here, because OnLeavePage1 has
            // already checked the share name.
            if (is_builtin_hosting.IsChecked == true)
            {
                // Built-in hosting - no validation needed, proceed directly
            }
            else if (is_webserver.IsChecked == true)
            {
                // Trimmed and lower-cased, so it can be compared with the lower-cased video root.
                string www_root_path = input_server_root_path.Text.Trim().ToLower();
                // An empty www root sends the user back to Page1 before anything is installed.
                if (www_root_path == "")
                {
                    // Setting CurrentPage moves the wizard back to the first page.
                    this.wizard.CurrentPage = Page1;
                    string wwwRootTitle = Application.Current.TryFindResource("Dialog_WwwRootError_Title") as string ?? "www root error";
                    string enterwwwroot = Application.Current.TryFindResource("Dialog_EnterWwwRoot_Message") as string 
                        ?? "Please enter the www root of your web server";
                    FvcDialog dialog = new FvcDialog(wwwRootTitle, enterwwwroot);
                    dialog.ShowDialog();
                    return;
                }

                // The video root is converted to local form, since the www root the user enters is
                // a local folder.
                string videoRootLower = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(m_SharedCatalogRoot, false).ToLower();
                // The prefix check keeps the sub-path calculation in InstallInternal valid.
                // Example: www root "d:\inetpub\wwwroot" and video root
                // "d:\inetpub\wwwroot\clips\" pass; video root "e:\clips\" fails.
                if (videoRootLower.StartsWith(www_root_path, StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    this.wizard.CurrentPage = Page1;
                    string invalidWwwRootFormat = Application.Current.TryFindResource("Dialog_VideosNotVisible_Message") as string 
                        ?? "Videos are not visible to the web server\nwww root of web server needs to be a parent folder to where videos are.\nVideo root: {0}\nWeb Server root: {1}\n";
                    string detailedError = string.Format(invalidWwwRootFormat, videoRootLower, www_root_path);
                    string wwwRootTitle = Application.Current.TryFindResource("Dialog_WwwRootError_Title") as string ?? "www root error";
                    FvcDialog dialog = new FvcDialog(wwwRootTitle, detailedError);
                    dialog.ShowDialog();
                    return;
                }
                // Length check kept after the prefix test; it shows a message box instead of an
                // FvcDialog and returns to Page1.
                if (videoRootLower.Length < www_root_path.Length)
                {
                    string wwwRootTitle = Application.Current.TryFindResource("Dialog_WwwRootError_Title") as string ?? "www root error";
                    string invalidWwwRootFormat = Application.Current.TryFindResource("Dialog_VideosNotVisible_Message") as string 
                        ?? "Videos are not visible to the web server\nwww root of web server needs to be a parent folder to where videos are.";
                    System.Windows.MessageBox.Show(invalidWwwRootFormat, wwwRootTitle);
                    this.wizard.CurrentPage = Page1;
                    return;
                }
            }
            // The overlay stays up until Install and its retries finish.
            this.check_service.IsBusy = true;
            // Install catches its own exceptions, so the overlay is always cleared afterwards.
            await Install();
            this.check_service.IsBusy = false;
        }
        /// <summary>
        /// Runs on entering the last page. Only web server mode with browser access checked does
        /// anything: it copies the bundled webcatalog folder into the www root, writes a script
        /// with the server address and opens the player page in the default browser.
        /// </summary>
        void EnterLastPage(object sender, RoutedEventArgs e)
        {
            // For built-in hosting, nothing special needed - clients auto-connect
            if (is_builtin_hosting.IsChecked == true)
            {
                // Built-in hosting - clients will auto-connect via path mapping
            }
            else if (is_webserver.IsChecked == true)
            {
                // The copy happens only when the user asked for browser access.
                if (browser_access.IsChecked == true)
                {
                    // Set only after every file and the generated script are written, so the
                    // browser is not opened after a partial copy.
                    bool copied_ok = false;
                    // Leading and trailing backslashes let the name be appended to both the
                    // install path and the www root.
                    string src_dir_name = "\\webcatalog\\";
                    // The source folder is next to the executable, as returned by
                    // ServiceUtils.GetExePath.
                    string sourceDir = ServiceUtils.GetExePath() + src_dir_name;
                    string destDirectory = input_server_root_path.Text;
                    // The destination is the www root followed by the same folder name. Example:
                    // "d:\inetpub\wwwroot" becomes "d:\inetpub\wwwroot\webcatalog\".
                    destDirectory += src_dir_name;

                    try
                    {
                        //Now Create all of the directories
                        foreach (string dirPath in Directory.GetDirectories(sourceDir, "*",
                            SearchOption.AllDirectories))
                        {
                            // Each source subfolder is mapped into the destination by replacing
                            // the source prefix, recreating the whole tree before any file is
                            // copied.
                            Directory.CreateDirectory(dirPath.Replace(sourceDir, destDirectory));
                        }

                        //Copy all the files & Replaces any files with the same name
                        foreach (string newPath in Directory.GetFiles(sourceDir, "*.*",
                            SearchOption.AllDirectories))
                        {
                            // The third argument overwrites existing files, so running the wizard
                            // again refreshes the copy.
                            File.Copy(newPath, newPath.Replace(sourceDir, destDirectory), true);
                        }

                        // Now we must create a file with the url to server so the java script running the player knows where to connect.
                        {
                            // The generated script tells the player page where the catalog server
                            // is.
                            var file_content = "";
                            file_content += "// This file is autogenerated from Fast zalnonia when you run the share catalog wizard. \n";
                            file_content += "// server_url should be pointing to your Fast zalnonia server.\n";
                            file_content += "// Make sure the url or port is not blocked by your firewall.\n";
                            file_content += "var server_url = \"" + m_EnteredRootUrl + ":" + m_ServerConfig.NetworkPort + "\";\n";
                            // Root of the catalog web service on the server
                            file_content += "var server_root = server_url + \"/VideoCatalogWeb/WebHttpBinding_IVideoCatalogService/\";\n";
                            // Written into the copied webcatalog folder, replacing any earlier
                            // version.
                            File.WriteAllText(destDirectory + "fvc_server_url.js", file_content);
                            copied_ok = true;
                        }
                    }
                    catch (UnauthorizedAccessException exc)
                    {
                        string copyTitle = Application.Current.TryFindResource("Dialog_FailedCopy_Title") as string ?? "Failed to copy";
                        string failedWrite = Application.Current.TryFindResource("Dialog_FailedWriteTarget_Message") as string 
                            ?? "Failed to write to target folder.\n{0}";
                        System.Windows.MessageBox.Show(string.Format(failedWrite, exc.Message), copyTitle);
                    }
                    catch (Exception exc1)
                    {
                        string copyTitle = Application.Current.TryFindResource("Dialog_FailedCopy_Title") as string ?? "Failed to copy";
                        string failedCopyWebPage = Application.Current.TryFindResource("Dialog_FailedCopyWebPage_Message") as string 
                            ?? "Failed to copy one of the web page files.";
                        System.Windows.MessageBox.Show(failedCopyWebPage, copyTitle);
                    }

                    // Only a complete copy leads to opening the player page.
                    if (copied_ok == true)
                    {
                        // Format the URL to the web server index.html hosting the player. 
                        string play_server_url_encoded = input_server_root_url.Text + src_dir_name + "index.html";
                        // The URL is built from the URL box plus the folder and page name, then
                        // lower-cased.
                        play_server_url_encoded = play_server_url_encoded.ToLower();
                        // A bare host gets the http scheme, as in InstallInternal.
                        if (!play_server_url_encoded.StartsWith("http://") && !play_server_url_encoded.StartsWith("https://"))
                        {
                            play_server_url_encoded = "http://" + play_server_url_encoded;
                        }

                        // Launch a page that plays the current video using the external web server.
                        try
                        {
                            // UseShellExecute hands the URL to the system's default browser.
                            System.Diagnostics.Process.Start(new ProcessStartInfo
                            {
                                FileName = play_server_url_encoded,
                                UseShellExecute = true
                            });
                        }
                        catch (Exception exc1)
                        {
                            string errorTitle = Application.Current.TryFindResource("Dialog_Error_Title") as string ?? "Error";
                            string launchError = Application.Current.TryFindResource("Dialog_FailedLaunchWebPage_Message") as string 
                                ?? "Failed to launch web page";
                            FvcDialog fvc = new FvcDialog(errorTitle, launchError);
                            fvc.Show();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Putting focus in the share name input selects the Windows share mode.
        /// </summary>
        private void OnWindowsShareGotFocus(object sender, RoutedEventArgs e)
        {
            is_window_share.IsChecked = true;
        }

        /// <summary>
        /// Putting focus in the web server inputs selects that mode.
        /// </summary>
        private void OnWebServerGotFocus(object sender, RoutedEventArgs e)
        {
            is_webserver.IsChecked = true;
        }

        /// <summary>
        /// Keeps Page1's next page in step with the selected hosting mode: Page2 (verification) for
        /// the share and web server modes, and for built-in hosting only when some video is not in
        /// a web format.
        /// </summary>
        private void OnHostingTypeChanged(object sender, RoutedEventArgs e)
        {
            // Guard: OnHostingTypeChanged fires when radio buttons render before Page1 XAML property is initialized
            if (Page1 == null || Page2 == null || Page3 == null)
                return;

            // Without the null guard this handler would run while the wizard pages are still being
            // created.
            if (is_builtin_hosting.IsChecked == true)
            {
                // Built-in hosting selected - check if we need to verify formats
                if (m_AllVideos != null && HasNonWebFormatVideos())
                {
                    // Page2 shows the format warning before the install.
                    Page1.NextPage = Page2; // Go to verification page to show format warning
                }
                else
                {
                    Page1.NextPage = Page3; // Skip verification, go to install
                }
            }
            else
            {
                // Other hosting types - must go to verification page
                Page1.NextPage = Page2;
            }
        }
        /// <summary>
        /// Runs when leaving Page1: sets the next page for the chosen mode and, for the web server
        /// and share modes, keeps the user on Page1 when a required field is empty.
        /// </summary>
        void OnLeavePage1(object sender, RoutedEventArgs e)
        {
            // The title is looked up once because several branches use it.
            string errorTitle = Application.Current.TryFindResource("Dialog_Error_Title") as string ?? "Error";
            
            // Check built-in hosting first (it has its own radio button now)
            if (is_builtin_hosting.IsChecked == true)
            {
                // Built-in hosting - check if there are non-web format videos that need conversion
                if (m_AllVideos != null && HasNonWebFormatVideos())
                {
                    Page1.NextPage = Page2; // Go to verification page to show format warning
                }
                else
                {
                    Page1.NextPage = Page3; // Skip verification, go to install
                }
            }
            else if (is_webserver.IsChecked == true)
            {
                // The next page is set before validation, so the route is right once the missing
                // input is supplied.
                Page1.NextPage = Page2; // Always go to verification page
                // The www root is compared untrimmed here, so a value of only spaces passes this
                // check; StartupServer trims it later.
                if (this.input_server_root_path.Text == "")
                {
                    string enterwwwroot = Application.Current.TryFindResource("Dialog_EnterWwwRootPath_Message") as string 
                        ?? "Please enter the path (www root) to where files are hosted from on your web server";
                    FvcDialog dialog = new FvcDialog(errorTitle, enterwwwroot);
                    dialog.Show();
                    // Resetting CurrentPage keeps the user on Page1 after the page change was
                    // requested.
                    this.wizard.CurrentPage = Page1;
                    return;
                }

                if (this.input_server_root_url.Text.Trim() == "")
                {
                    string enterurl = Application.Current.TryFindResource("Dialog_EnterServerUrl_Message") as string 
                        ?? "Please enter the url to your web server (http://127.0.0.1 for your local host)";
                    FvcDialog dialog = new FvcDialog(errorTitle, enterurl);
                    dialog.Show();
                    this.wizard.CurrentPage = Page1;
                    return;
                }
            }
            else if (is_window_share.IsChecked == true)
            {
                // The share mode always goes through verification.
                Page1.NextPage = Page2; // Always go to verification page
                // An empty or whitespace share name returns the user to Page1.
                if (this.input_share_name.Text.Trim() == "")
                {
                    string sharename = Application.Current.TryFindResource("Dialog_EnterShareName_Message") as string 
                        ?? "Please enter a name for the windows share";
                    FvcDialog dialog = new FvcDialog(errorTitle, sharename);
                    dialog.Show();
                    this.wizard.CurrentPage = Page1;
                }
            }
        }

        /// <summary>
        /// Counts videos whose stored path starts with neither form of the shared root and shows a
        /// Convert option when any exist. Those are typically paths kept in a cloud form that
        /// differs from the root's spelling.
        /// </summary>
        void CheckValidPaths()
        {
            // Stays 0 when every stored path begins with one of the two root spellings.
            int invalid_count = 0;

            // m_AllVideos is not null here because OnStartWizard returned early when no videos
            // were found.
            foreach (VideoFileEntry video in m_AllVideos)
            {
                string file_path = video.FilePath;

                // The stored path is compared raw, without conversion, against both spellings of
                // the root, ignoring case.
                if (file_path.StartsWith(m_SharedCatalogRoot, StringComparison.InvariantCultureIgnoreCase) == false &&
                    file_path.StartsWith(m_SharedCatalogRootNoCloud, StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    invalid_count++;
                }
            }
            
            // Any mismatch shows the Convert button and leaves Next hidden.
            if (invalid_count > 0)
            {
                string filesInCatalogRoot = Application.Current.TryFindResource("Status_VideosUseCloudPath") as string
                    ?? "{0} video file(s) are in the root BUT use a local machine cloud path.";
                validation_status.Text = string.Format(filesInCatalogRoot, invalid_count) + "\n";
                validation_status.Text += (Application.Current.TryFindResource("Status_NeedConvertPaths") as string
                    ?? "To be able to access these paths from other machines we need to convert them to normal paths.") + "\n";
                validation_status.Text += Application.Current.TryFindResource("Status_ClickConvert") as string
                    ?? "Click 'Convert' to correct these paths now.";
                // The button runs OnConvertPaths.
                ConvertPaths.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                validation_status.Text = (Application.Current.TryFindResource("Status_AllPathsOk") as string
                    ?? "All videos paths looks fine.\nClick Next to proceed") + "\n";
                ConvertPaths.Visibility = System.Windows.Visibility.Collapsed;
                this.Page2.NextButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Visible;
            }
        }

        /// <summary>
        /// True as soon as one video path is not a browser-playable format according to
        /// FileUtilities.IsVideoWebFile; false for a null list or when every file passes.
        /// </summary>
        bool HasNonWebFormatVideos()
        {
            // Returns false when the wizard has not loaded videos yet.
            if (m_AllVideos == null)
                return false;
            foreach (VideoFileEntry video in m_AllVideos)
            {
                // Converted to local form before the format check; unlike CheckVideoFormats it is
                // not lower-cased.
                string file_path_lower = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(video.FilePath, false);
                if (!FileUtilities.IsVideoWebFile(file_path_lower))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs on entering Page2: built-in hosting gets only a format check and always proceeds to
        /// Page3, while the other modes get a path check followed by a format check.
        /// </summary>
        void OnVerifyFiles(object sender, RoutedEventArgs e)
        {
            // For built-in hosting - skip path validation, only check formats
            if (is_builtin_hosting.IsChecked == true)
            {
                // Skip path validation for built-in hosting
                validation_status.Text = "";
                // The status is cleared and the Convert button hidden first because
                // CheckVideoFormats only appends to the text.
                ConvertPaths.Visibility = System.Windows.Visibility.Collapsed;
                // Non-web formats are reported, but they do not block Next for built-in hosting.
                CheckVideoFormats();
                // Override: for built-in hosting, go to install next
                this.Page2.NextPage = Page3;
                // Next is shown regardless of the format result.
                this.Page2.NextButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Visible;
                return;
            }
            
            // For other hosting types - validate paths
            CheckValidPaths();
            // Order matters: CheckValidPaths replaces the status text, while CheckVideoFormats
            // appends to it, so running them the other way round would erase the format messages.
            CheckVideoFormats();
        }
        /// <summary>
        /// Appends format and reachability statistics to the Page2 status. For the web server and
        /// built-in modes it counts browser-playable files; for the web server mode it also counts
        /// files under the www root. With built-in hosting and all files playable, the text is
        /// replaced by a short all-clear.
        /// </summary>
        void CheckVideoFormats()
        {
            // Video format checking is performed for: Built-in hosting OR 'Web Server' share type selected
            // because streamed videos need to be browser-compatible (.mp4/.webm)
            bool needs_format_check = is_webserver.IsChecked == true || is_builtin_hosting.IsChecked == true;
            
            // Windows share mode returns with no format messages.
            if (needs_format_check)
            {
                // Counted with the same test as HasNonWebFormatVideos.
                int web_format_count = 0;
                // Used to compare against both counts below.
                int total_count = m_AllVideos.Length;
                
                // Every video is tested; the count is used both for the message and for the
                // all-clear check.
                foreach (VideoFileEntry video in m_AllVideos)
                {
                    string file_path_lower = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(video.FilePath, false).ToLower();
                    if (FileUtilities.IsVideoWebFile(file_path_lower))
                    {
                        web_format_count++;
                    }
                }
                
                // Example: 8 playable out of 10 reports "8/10" and "2 file(s)" not playable.
                if (web_format_count < total_count)
                {
                    int non_web_count = total_count - web_format_count;
                    string formatCheckMessage = Application.Current.TryFindResource("Status_FilesInWebFormats") as string
                        ?? "{0}/{1} files are in supported web formats.\n";
                    validation_status.Text += string.Format(formatCheckMessage, web_format_count, total_count) + " ";
                    string notWebFormat = Application.Current.TryFindResource("Status_FilesNotWebFormat") as string
                        ?? "{0} file(s) are in formats not supported by the HTML video tag and will not play in a browser.";
                    validation_status.Text += string.Format(notWebFormat, non_web_count) + "\n\n";
                    validation_status.Text += (Application.Current.TryFindResource("Status_VideoMetaWorksAllFormats") as string
                        ?? "Video meta-data and thumbnails work for all videos regardless of format.") + "\n\n";
                    validation_status.Text += (Application.Current.TryFindResource("Status_PreferMp4") as string
                        ?? "Prefer mp4 files for hosting on a web server.") + "\n\n";
                }
                
                // Only the external web server can reach nothing outside its www root.
                if (is_webserver.IsChecked == true)
                {
                    // Same trimmed, lower-cased form that StartupServer checks.
                    string www_root_path = input_server_root_path.Text.Trim().ToLower();
                    
                    // Counts videos whose local path starts with the www root, ignoring case.
                    int accessible_count = 0;
                    foreach (VideoFileEntry video in m_AllVideos)
                    {
                        string file_path_lower = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(video.FilePath, false).ToLower();
                        if (file_path_lower.StartsWith(www_root_path, StringComparison.InvariantCultureIgnoreCase))
                        {
                            accessible_count++;
                        }
                    }
                    
                    // The message appears only when at least one file lies outside the www root.
                    if (accessible_count < total_count)
                    {
                        string wwwPathMessage = Application.Current.TryFindResource("Status_FilesInWwwPath") as string
                            ?? "{0}/{1} files are in the www path.\n";
                        validation_status.Text += string.Format(wwwPathMessage, accessible_count, total_count);
                        validation_status.Text += Application.Current.TryFindResource("Status_FilesNeedWebServerPath") as string
                            ?? "Files need to be in the path to your web server to be hosted.\n";
                        string notAccessible = Application.Current.TryFindResource("Status_FilesNotAccessible") as string
                            ?? "Files not below {0} will not be accessable.\n";
                        validation_status.Text += string.Format(notAccessible, www_root_path);
                    }
                }
                
                // For built-in hosting with everything playable, the status is overwritten rather
                // than appended, replacing any earlier text.
                if (is_builtin_hosting.IsChecked == true && web_format_count == total_count)
                {
                    // Everything is fine, skip ahead
                    validation_status.Text = (Application.Current.TryFindResource("Status_AllFormatsOk") as string
                        ?? "All videos are in web-compatible formats.") + "\n";
                    validation_status.Text += Application.Current.TryFindResource("Status_ClickNextToProceed") as string
                        ?? "Click Next to proceed.";
                }
            }
        }
        /// <summary>
        /// Handler for the Convert button: rewrites the FilePath of each video that matches neither
        /// root spelling to its local (non-cloud) form, then reloads the list and checks again, so
        /// the button disappears once every path matches.
        /// </summary>
        async void OnConvertPaths(object sender, RoutedEventArgs e)
        {            
            // Updates are awaited one at a time, one catalog call per mismatching video.
            foreach(VideoFileEntry video in m_AllVideos)
            {
                // Lower-cased here only for the comparison; the stored value is rebuilt from the
                // original path.
                string file_path = video.FilePath.ToLower();

                // The same mismatch test as CheckValidPaths.
                if (file_path.StartsWith(m_SharedCatalogRoot, StringComparison.InvariantCultureIgnoreCase) == false
                    && file_path.StartsWith(m_SharedCatalogRootNoCloud, StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    // The original, not lower-cased, path is converted to local form, keeping its
                    // casing.
                    string local_path_to_video = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(video.FilePath, false);

                    // Sets the "FilePath" property of the video identified by its ID on the
                    // catalog.
                    await m_VideoCatalog.SetVideoPropertyAsync(video.ID, "FilePath", local_path_to_video);
                }
            }

            VideoQuery video_query = new VideoQuery();
            // The list is fetched again so the check sees the stored paths, not the ones cached
            // before the update.
            m_AllVideos = await m_VideoCatalog.SearchVideosAsync(video_query);
            // Re-running the check sets the status text again and shows Next if all paths now
            // match.
            CheckValidPaths();
        }

    }
}
