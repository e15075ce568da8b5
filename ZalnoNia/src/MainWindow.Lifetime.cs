/*
 * Runs the main window's lifetime: a long startup sequence when the window loads, further setup
 * once its content first renders, an ordered teardown when it closes, and the buy-button handler.
 * Startup reports each step to m_LoadScreen, which is closed and set to null at several points, so
 * later steps reach it only through null-conditional calls. The stored settings, the catalog, and
 * the upload and admin connection objects are shared state. Connection results decide which menus
 * are enabled. Closing saves settings, can cancel itself while uploads are still running, stops
 * worker threads with a bounded wait, and then disposes the recognition services before the server
 * is closed.
 */
using System;
using AvalonDock.Controls;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalnoNia.DeviceInput;
using ZalnoNia.RemoteCatalogService;
using WPF.JoshSmith.ServiceProviders.UI;
using VideoPlayer;
using Wpf.Util;

using ZalnoNia.Licensing;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Async startup handler that runs the loading steps in a fixed order, awaiting each slow
        /// step. Catalog opening depends on the start path chosen here and on the connection
        /// result. Menu state depends on the connection status. Extensions, trial checks,
        /// auto-index and recovery come after the windows exist.
        /// </summary>
        private async void MainWindow_Loaded (object sender, RoutedEventArgs e)
        {
            // Every status text is looked up as an application resource, and the English literal
            // is used when the resource key is missing, because TryFindResource then returns null.
            m_LoadScreen.SetStatus((string)Application.Current.TryFindResource("Status_ContentRendered") ?? "Content rendered");

            main_busy_indicator.IsBusy = true;

            // Keybindings are loaded and attached to this window's InputBindings before any
            // catalog work, so shortcuts are in place from the start.
            HotKeyEditor hotKeys = new HotKeyEditor();
            hotKeys.Load();
            hotKeys.SetInputBindings(this.InputBindings);

            m_LoadScreen.SetStatus((string)Application.Current.TryFindResource("Status_LoadedKeybindings") ?? "Loaded keybindings");

            // If something is sent in command line, i.e. from windows explorer
            // selecting file, "open with", as the first argument
            // we load that catalog instead...
            string command_line_open_file = ((App) Application.Current).GetStartCatalog();
            // An empty string means no catalog was passed at start. For example, if
            // StartWithLastLoadedCatalog is set but the stored DatabasePath points to a deleted
            // file, File.Exists fails, the path is cleared, and no catalog is opened below.
            if (command_line_open_file == "")
            {
                // If no catalog was given on command line, see if 
                // we should open the last opened one (default)
                if (m_ApplicationSettings.StartWithLastLoadedCatalog)
                    command_line_open_file = m_ApplicationSettings.DatabasePath;

                if (command_line_open_file != "")
                { 
                    // Make sure the last opened file actually exists
                    if (!File.Exists(command_line_open_file))
                    {
                        // Clearing the path makes the open step further down skip itself rather
                        // than fail on a missing file.
                        command_line_open_file = "";
                    }
                }
            }

            // We start disconnected so that we will know to hide
            // admin UI when we don't have an endpoint
            VideoCatalogService.ConnectionStatus connectionStatus = VideoCatalogService.ConnectionStatus.DISCONNECTED;
            // An empty RemoteServer means no connection attempt is made, and the status stays
            // DISCONNECTED.
            if (m_ApplicationSettings.RemoteServer != "")
            {
                // The same connecting text goes to both the load screen and the busy indicator, so
                // it is visible whichever one is on top.
                m_LoadScreen.SetStatus((string)Application.Current.TryFindResource("Status_Connecting") ?? "Connecting...");
                main_busy_indicator.BusyContent = (string)Application.Current.TryFindResource("Status_Connecting") ?? "Connecting...";

                // This will always try to connect but if connection fails we won't have a connection 
                // for administration and also for videos as it is the same endpoint.
                await ConnectToRemoteServer(m_ApplicationSettings.RemoteServer, m_ApplicationSettings.RemotePort);
                // CONNECTED is set only when ConnectToRemoteServer left an upload object. A failed
                // connection leaves the status DISCONNECTED.
                if (m_VideoCatalogUpload != null)
                    connectionStatus = VideoCatalogService.ConnectionStatus.CONNECTED;

                // Once the connection attempt finishes, the busy text goes back to a generic
                // message while the remaining steps run.
                main_busy_indicator.BusyContent = (string)Application.Current.TryFindResource("Status_Working") ?? "Working...";
            }

            // Open the catalog when none is loaded yet
            if (m_VideoCatalog == null && command_line_open_file != "")
            {
                // The resource string holds a {0} placeholder, which is filled with the catalog
                // path.
                string taskname = (string)Application.Current.TryFindResource("Status_OpeningCatalog") ?? "Opening {0}";
                m_LoadScreen.SetStatus(string.Format(taskname, command_line_open_file));
                // A null password is passed when opening the catalog named at start.
                string password = null;
                await NewProject(command_line_open_file, password, false);
            }

            // When an admin object exists, its own status replaces the one derived from the upload
            // object.
            if (m_VideoCatalogAdmin != null)
                connectionStatus = m_VideoCatalogAdmin.GetConnectionStatus();

            // The -ignorelayout start argument skips restoring the stored layout. The tooltip
            // refresh below runs either way.
            if (!((App)Application.Current).HasArgument("-ignorelayout"))
            {
                // Load stored layout
                m_LoadScreen.SetStatus((string)Application.Current.TryFindResource("Status_LoadLayout") ?? "Load layout");
                // A layout is loaded only when a layout file name has been stored.
                if (m_ApplicationSettings.CurrentLayoutFile2 != null)
                    LoadLayout(m_ApplicationSettings.CurrentLayoutFile2, false, true);
            }

            // We need to set up tooltips again because layout was changed
            UpdateLayoutAnchorableTooltips();

            // Enable/disable menu items
            if (connectionStatus != VideoCatalogService.ConnectionStatus.CONNECTED)
            {
                // When not connected, only the host-videos item is disabled. The other menu items
                // keep whatever state they already had.
                this.file_hostvideos.IsEnabled = false;
            }
            else
            {
                // A connected status enables the editing, import, export, preferences and archive
                // menus.
                this.file_addactor.IsEnabled = true;
                this.file_addvideo.IsEnabled = true; 
                this.file_setpassword.IsEnabled = true;
                this.file_backup.IsEnabled = true;
                this.file_keywords.IsEnabled = true;
                this.file_repair.IsEnabled = true;
                this.import_menu.IsEnabled = true;
                this.export_menu.IsEnabled = true;
                this.menu_preferences.IsEnabled = true;
                this.menu_archive.IsEnabled = true;
                // Share and host items are enabled only when no upload object exists, which can
                // happen when the admin object reports CONNECTED on its own.
                if (m_VideoCatalogUpload == null)
                {
                    this.file_share.IsEnabled = true;
                    this.file_hostvideos.IsEnabled = true;
                }
                else
                {
                    this.file_share.IsEnabled = false;
                    this.file_hostvideos.IsEnabled = false; 
                }
            }
            
            // ClosedOk is set to false in the stored settings once startup reaches this point.
            m_ApplicationSettings.ClosedOk = false;
            LoadDocumentation();
            // Documentation and custom commands load before the status is queried again, so the
            // check below sees the connection as it stands after these calls.
            LoadCustomCommands();

            if (m_VideoCatalogAdmin != null)
                connectionStatus = m_VideoCatalogAdmin.GetConnectionStatus();

            // View types are refreshed here only when not connected.
            if (connectionStatus != VideoCatalogService.ConnectionStatus.CONNECTED)
            {
                UpdateVideoViewType();
                UpdateVideoWallViewType();
                bins_window.UpdateBinsViewType(m_CurrentVideoViewType);
            }

            if (m_VideoCatalog != null)
            {
                // This flag keeps the busy indicator on past the check below, while the first
                // video load is still running.
                m_InitialVideoLoadInProgress = true;
                main_busy_indicator.BusyContent = (string)Application.Current.TryFindResource("Status_LoadingVideos") ?? "Loading videos...";
            }

            m_LoadScreen.SetStatus((string)Application.Current.TryFindResource("Status_InitWindows") ?? "Init windows");

            // The windows are initialized and awaited before the main grid is made visible.
            await InitWindows();

            // Show the first page 
            main_grid.Visibility = Visibility.Visible;

            // Load Extensions here so that they are as close to "full startup" as possible
            try
            {
                // The -safemode argument skips extensions. Any exception thrown while loading them
                // is written to the console, and startup continues.
                if (!((App)Application.Current).HasArgument("-safemode"))
                {
                    // Load all extensions
                    if(m_LoadScreen!=null)
                        m_LoadScreen.SetStatus((string)Application.Current.TryFindResource("Status_LoadExtensions") ?? "Load Extensions");

                    LoadExtensions();
                }
            }
            catch (Exception exp)
            {
                // Extension errors are only logged, so a bad extension cannot stop the window from
                // starting.
                Console.WriteLine(exp.Message);
            }

            m_LoadScreen.SetStatus((string)Application.Current.TryFindResource("Status_UpdatingWindows") ?? "Updating windows...");

            // Don't know why we need this but this is the only thing that have made us
            // get the window to show at full size directly instead first at small size 
            // and then to resize when moved
            try
            {
                // Message pumping runs before and after the first catalog query. Any exception
                // from that query is swallowed, so a catalog that cannot be reached does not stop
                // startup.
                WaitForWindowsMessages();
                m_LoadScreen.SetStatus((string)Application.Current.TryFindResource("Status_ConnectingToCatalog") ?? "Connecting to catalog...");
                if (m_VideoCatalog != null)
                {
                    // First time connect
                    await m_VideoCatalog.GetNofVideosAsync();
                }
                WaitForWindowsMessages();
            }
            catch (Exception)
            {

            }

            // Turn of waiting mouse indicator
            if (!m_InitialVideoLoadInProgress)
            {
                // While the initial video load is in progress, the busy indicator is left on here.
                main_busy_indicator.IsBusy = false;
            }

            // In trial mode the load screen is closed first so it cannot cover the nag dialog.
            // From here on m_LoadScreen may be null, which is why later calls use the
            // null-conditional form.
            if (this.m_ProgramConfiguration.TrialEnabled)
            {
                m_LoadScreen.Close();
                m_LoadScreen = null;

                await m_LicenseHandler.DoTrialNagging(this, this.m_ProgramConfiguration, this.m_ApplicationSettings);
            }

            // We should not block any UI startup with startup here ...
            Task.Run(() => { return OnboardingProgress("started"); });

            m_LoadScreen?.SetStatus((string)Application.Current.TryFindResource("Status_InitializingUI") ?? "Initializing user interface...");
            // For the two configuration names listed, the activate, release and upgrade menus are
            // hidden.
            if (ProgramConfiguration.m_Config.Configname == "vidine_ws" || ProgramConfiguration.m_Config.Configname == "fvc_ws")
            {
                this.menu_activate.Visibility = Visibility.Collapsed;
                this.menu_release.Visibility = Visibility.Collapsed;
                this.menu_upgrade.Visibility = Visibility.Collapsed;
            }

            // For trial builds, the "fvc" configuration shows the buy button only while the
            // license handler reports trial mode. Every other configuration hides the order menu
            // instead.
            if (this.m_ProgramConfiguration.TrialEnabled)
            {
                if (ProgramConfiguration.m_Config.Configname == "fvc")
                {
                    if (m_LicenseHandler.IsTrialMode())
                    {
                        this.buy_button.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    this.menu_order.Visibility = Visibility.Collapsed;
                }
            }

            // This gets rid of the loadscreen which blocks login dialog
            m_DispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            m_DispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // The tick interval is 250 milliseconds (0 days, hours, minutes and seconds plus 250
            // ms).
            m_DispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            m_DispatcherTimer.Start();

            // Class handlers apply to every Window in the application, including dialogs, not only
            // this one, and WPF keeps them registered for the rest of the process.
            EventManager.RegisterClassHandler(typeof(Window),
                UIElement.PreviewKeyDownEvent,
                new KeyEventHandler(this.OnWindowKeyDown));

            EventManager.RegisterClassHandler(typeof(Window),
                    UIElement.PreviewKeyUpEvent,
                    new KeyEventHandler(this.OnWindowKeyUp));

            // Auto-index watches the configured folder. The startup scan runs only when the option
            // is on and no remote server is connected.
            if (m_IndexSettings.AutoIndexEnabled)
            {
                m_LoadScreen?.SetStatus((string)Application.Current.TryFindResource("Status_SettingUpAutoIndex") ?? "Setting up auto index...");
                WatchFolder(m_IndexSettings.AutoIndexFolder);

                // Scan new files in it
                if (m_IndexSettings.AutoIndexScanOnStartup && !IsConnectedToRemoteServer())
                    ScanAutoIndexFolderOnStartup();
            }

            // The add-videos component is told auto-index is running exactly when a file system
            // watcher exists.
            addvideos.SetAutoIndexIsRunning(m_FileSystemWatcher != null);

            // Make sure we have AutoRecover set up correctly
            if (m_VideoCatalog != null)
            {
                // If a crash recovery is pending, the load screen is closed before the recovery
                // message is awaited so it cannot hide the message.
                if (addvideos.IsRecoveringFromCrash())
                {
                    m_LoadScreen?.Close();
                    m_LoadScreen = null;

                    await ShowRecoveryMessage();
                }
            }
            else
            {
                // With no catalog open, the add-videos state is reset instead of being checked for
                // recovery.
                addvideos.Reset();
            }

            // The startup flag is cleared before the welcome step and the startup action run.
            m_IsDoingApplicationStartup = false;

            m_LoadScreen?.SetStatus((string)Application.Current.TryFindResource("Status_FinalizingStartup") ?? "Finalizing startup...");
            m_LoadScreen?.Close();
            // Closing the load screen here is a no-op if an earlier branch already closed it and
            // set it to null.
            m_LoadScreen = null;

            // The welcome step is awaited after the load screen is gone.
            await DoWelcome();

            UpdateAdminButtonVisibility();

            // Run any startup action
            try
            {
                // A negative StartupActionID means no startup action. An exception from the action
                // is logged and does not stop the remaining steps.
                if (m_ApplicationSettings.StartupActionID >= 0)
                    actions.RunCustomAction(m_ApplicationSettings.StartupActionID);
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.Message);
            }

            // The action pipe and device input start only after the UI and startup action are set
            // up.
            StartupActionPipe();

            StartupDeviceInput();

            // Command-line arguments are queued on the dispatcher at Normal priority with a null
            // state object. They therefore run after this handler returns, not inline.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ParameterizedThreadStart(ExecuteCmdLineArguments), null);
        }

        /// <summary>Performs post-startup UI initialization: column widths, browser feature settings, layout panes, video player, access restrictions and default layout.</summary>
        private async void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            // Runs when the window's content first renders. It configures the window, hides panes
            // before capturing the original layout, and saves the default layout only after access
            // restrictions are applied.
            m_LoadScreen.SetStatus((string)Application.Current.TryFindResource("Status_Loaded") ?? "Loaded...");

            TrackPreviewColumnWidth();

            // The window is maximized before the layout and panes are set up.
            WindowState = WindowState.Maximized;
            this.new_project_dlg.Init(m_ApplicationSettings);

            // Allow videos to become UNC paths
            try
            {
                // The feature calls are made as they stand. Any exception they raise is written to
                // the console and does not stop setup.
                CoInternetSetFeatureEnabled(8u, 2u, false);
                CoInternetSetFeatureEnabled(10u, 2u, false);
                CoInternetSetFeatureEnabled(9u, 2u, true);
                CoInternetSetFeatureEnabled(1u, 2u, true);
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.Message);
            }

            m_LoadScreen.SetStatus((string)Application.Current.TryFindResource("Status_GetLayout") ?? "GetLayout");

            // The pane fields used in the block below are read from the layout here, so this call
            // must come before hiding them.
            GetLayoutMembers();

            try
            {
                // Panes are hidden before SaveOriginalLayout so the saved original has them
                // hidden. If any Hide throws, the remaining Hide calls in the block are skipped
                // and the error is only logged.
                m_PaneBins.Hide();
                m_PaneVideoWall.Hide();
                m_PaneAttract.Hide();
                m_PaneAttractWall.Hide();
                m_PaneActions.Hide();
                m_PaneAttractCover.Hide();
                m_PaneFolder.Hide();
                m_PaneActors.Hide();
                m_PaneCast.Hide();
                // The console pane may be absent, so it is hidden through a null-conditional call.
                m_PaneConsoleWindow?.Hide();
                m_TranscriptWindow.Hide();
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.Message);
            }

            SaveOriginalLayout();

            m_LoadScreen.SetStatus((string)Application.Current.TryFindResource("Status_InitVideoPlayer") ?? "InitVideoPlayer");
            // The video player receives the settings by reference.
            video_player.Init(ref m_ApplicationSettings);

            // The photo zoom limit is taken from the stored settings.
            GetMaxPhotoZoom.SetMaxZoom(m_ApplicationSettings.MaxPhotoZoom);

            // Access restrictions
            if (await m_LicenseHandler.IsReaderMode())
            {
                // Reader mode, as reported by the license handler, hides the edit controls.
                HideEditControls();
            }

            if (!ProgramConfiguration.IsFVC())
            {
                // Outside FVC configurations, the connect control is collapsed and the alternate
                // menus are set.
                this.connect.Visibility = Visibility.Collapsed;
                SetVidineMenus();
            }

            m_LoadScreen.SetStatus((string)Application.Current.TryFindResource("Status_SetDefaultLayout") ?? "Set default layout");

            // The default layout file is written after panes, player and access restrictions are
            // in place, so it reflects that state.
            SaveLayout(m_DefaultLayoutFileName, true);

            // A drag-drop manager is attached to the playlist view, together with a separate drop
            // handler.
            m_PlaylistDragManager = new ListViewDragDropManager<ExtendedVideoClip>(playlist_view);
            playlist_view.Drop += new DragEventHandler(playlist_OnDrop);
            // Column sorting on the video view goes through a SortCommand bound to that view.
            Wpf.Util.GridViewSort.SetCommand(video_view, new SortCommand(this.video_view));

            // Theme changes from the shared theme manager are forwarded to this window.
            ThemeManager.Instance.ThemeChanged += this.OnThemeChanged;

            return;
        }

        /// <summary>
        /// Closes down application.
        /// </summary>
        private async void MainWindow_Closing (object sender, CancelEventArgs e)
        {
            // The shutdown action runs only when no uploads are left. Any exception it throws is
            // logged, and closing continues.
            try
            {
                if (m_ApplicationSettings.ShutdownActionID >= 0 && addvideos.GetUploadsLeft() == 0)
                    await actions.RunCustomActionAndWait(m_ApplicationSettings.ShutdownActionID);
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.Message);
            }

            if (m_KeywordManager != null)
                m_KeywordManager.Close();

            CloseTrainedTagManager();

            // When we have an init error we should not write to the database
            // nor remember active bins as it will just cause other errors later
            // since the database is missing vital tables. So Just close and
            // return
            if (m_InitFailed)
            {
                // After a failed init, only device input, the folder tree and the server are shut
                // down, and nothing is saved.
                ShutdownDeviceInput();
                folder_tree.Shutdown();
                CloseServer();
                return;
            }

            // Remember last active bin, this should probably occur on window close event instead but
            // since our program doesn't really close (we just hide it) we store it here instead ...
            if (bins_window!=null)
            {
                // The selected bin's ID is stored, or -1 when no bin is selected.
                Bin bin = bins_window.GetSelectedBin();
                if (bin != null)
                {
                    m_ApplicationSettings.SelectedBinID = bin.BinID;
                }
                else
                {
                    m_ApplicationSettings.SelectedBinID = -1;
                }
            }

            // Settings are saved before the upload check, so they are persisted even when the
            // close is cancelled below.
            SaveToStorage();

            int uploads_left = addvideos.GetUploadsLeft();
            // With pending uploads the close is cancelled. For example, 3 uploads left produces
            // the notification ending "Active uploads = 3".
            if (uploads_left > 0)
            {
                string taskname = (string)Application.Current.TryFindResource("Notification_StillUploading") ?? "Still uploading videos, please wait for uploads to finish before closing. Active uploads = {0}";

                ShowNotificationMessage(string.Format(taskname, uploads_left));
                e.Cancel = true;
                return;
            }

            // Save any changes to saved search
            if (search_window != null && m_VideoCatalog!=null)
            {
                // Search state is saved only for a local catalog, not for a remote connection.
                if (!IsConnectedToRemoteServer())
                    search_window.SaveSearchState();
            }

            // Should we save layout back?
            if (m_ApplicationSettings.UpdateLayoutOnClose && m_ApplicationSettings.CurrentLayoutFile2!=null)
                SaveLayout(m_ApplicationSettings.CurrentLayoutFile2, true);

            if (attract_actors!=null)
                attract_actors.Close();

            if (attract_covers!=null)
                attract_covers.Close();

            // The shared video player window instance is stopped before it is closed down.
            if (VideoPlayerWindow.m_Instance != null)
            {
                VideoPlayerWindow.m_Instance.Stop();
                VideoPlayerWindow.m_Instance.CloseDown();
            }

            if (m_SelectedVideo != null)
                m_SelectedVideo.CloseDownMpv();

            actors.CloseActorDialog();

            ShutdownDeviceInput();

            if (m_InputEditor != null)
            {
                // The field is cleared before Close so any code reached during closing sees no
                // editor. Close errors are ignored.
                InputEditor input_editor = m_InputEditor;
                m_InputEditor = null;
                try
                {
                    input_editor.Close();
                }
                catch
                {

                }
            }

            // Close all FloatingWindowControl (Maximzed bin view etc.)
            var open_windows = dockManager.FloatingWindows.ToArray();

            // The floating windows are iterated from an array copy, because closing a window
            // changes the dock manager's collection. Each Close error is ignored so the rest still
            // close.
            foreach(LayoutFloatingWindowControl window in open_windows)
            {
                try
                {
                    window.Close();
                }
                catch
                {

                }
            }

            // The window is hidden before the slower teardown that follows.
            this.Hide();

            // Close down network watching
            if (m_FileSystemWatcher != null)
                m_FileSystemWatcher.Dispose();

            // Close down the video wall
            if(m_VideoWallHelper != null)
                m_VideoWallHelper.Dispose();

            // The helper is set to null after Dispose so no later code touches a disposed object.
            m_VideoWallHelper = null;

            // end threads
            try
            {
                if (m_UpdateDataViewThread != null)
                {
                    // The running flag is cleared before the event is set, so the woken thread
                    // sees the flag as false and exits. The same order applies to the thumbnail
                    // thread below.
                    m_UpdateDataViewRunning = false;
                    m_UpdateDataViewThreadDoWork.Set();
                }
            }
            catch (Exception)
            {
            }

            try
            {
                // Errors from closing the bins window are ignored.
                bins_window.Close();
            }
            catch (Exception)
            {
            }

            try
            {
                if (m_UpdateThumbnailWindowThread != null)
                {
                    m_UpdateThumbnailWindowRunning = false;
                    m_UpdateThumbnailWindowThreadDoWork.Set();
                }
            }
            catch (Exception)
            {
            }


            if (m_UpdateDataViewThread != null)
            {
                // Each worker thread gets up to 2000 ms while the dispatcher keeps running, so two
                // threads can add up to 4 seconds. Their wake events are disposed only after the
                // wait.
                WaitForThreadWithDispatcher(m_UpdateDataViewThread, 2000);
                if (m_UpdateDataViewThreadDoWork != null)
                    m_UpdateDataViewThreadDoWork.Dispose();
            }

            if (m_UpdateThumbnailWindowThread != null)
            {
                WaitForThreadWithDispatcher(m_UpdateThumbnailWindowThread, 2000);
                m_UpdateThumbnailWindowThreadDoWork.Dispose();
            }

            // Bin work is aborted after its window has been closed.
            bins_window.Abort();

            if (m_GettingStarted != null)
                m_GettingStarted.Close();

            // Folder tree settings are written into the shared settings by reference before the
            // tree is shut down.
            folder_tree.SaveSettings(ref m_ApplicationSettings);
            folder_tree.Shutdown();

            // Each recognition service is disposed with its errors ignored and then set to null.
            // This way one failing Dispose does not block the others or the server shutdown.
            if (m_FaceRecognitionService != null)
            {
                try
                {
                    m_FaceRecognitionService.Dispose();
                }
                catch (Exception)
                {
                }
                m_FaceRecognitionService = null;
            }

            if (m_SceneClassificationService != null)
            {
                try
                {
                    m_SceneClassificationService.Dispose();
                }
                catch (Exception)
                {
                }
                m_SceneClassificationService = null;
            }

            if (m_ImageTaggingService != null)
            {
                try
                {
                    m_ImageTaggingService.Dispose();
                }
                catch (Exception)
                {
                }
                m_ImageTaggingService = null;
            }

            if (m_TrainedTagService != null)
            {
                try
                {
                    m_TrainedTagService.Dispose();
                }
                catch (Exception)
                {
                }
                m_TrainedTagService = null;
            }

            // The separate indexing server is ended before CloseServer, which is the last step.
            AddVideos.EndSeparateIndexingServer();

            CloseServer();
        }

        /// <summary>
        /// Value bundle holding a file path, title, description, URL and a flag for starting
        /// indexing.
        /// </summary>
        private struct AddVideoFileContext
        {
            public string path;
            public string title;
            public string desc;
            public string url;
            public bool start_index;
        }

        /// <summary>
        /// Value bundle holding a folder, plus flags for including subfolders, skipping already
        /// added items and starting indexing.
        /// </summary>
        private struct AddVideoFolderContext
        {
            public string folder;
            public bool include_subfolders;
            public bool skip_added;
            public bool start_index;
        }

        /// <summary>
        /// Pairs a bitmap with a long age counter.
        /// </summary>
        struct CacheEntry
        {
            public System.Windows.Media.Imaging.BitmapSource m_Image;
            public long m_Age;
        }

        /// <summary>
        /// Opens the license portal. It starts from the fixed portal URL and uses the URL from the
        /// license handler whenever that one is non-empty.
        /// </summary>
        private async void BuyNow_Click (object sender, RoutedEventArgs e)
        {
            string url = ZalnoNia.Licensing.FvcLicenseApiClient.PortalUrl;

            try
            {
                var portalUrl = await m_LicenseHandler.GetPortalUrlAsync(m_ApplicationSettings);
                if (!string.IsNullOrEmpty(portalUrl))
                    url = portalUrl;

                OpenUrlInBrowser(url);
            }
            catch (Exception exp)
            {
                // Errors from fetching or opening the URL are shown in a dialog with the URL that
                // was in use and the exception message.
                FvcDialog mb = new FvcDialog((string)Application.Current.TryFindResource("Dialog_ErrorOpeningUrl_Title") ?? "Error opening url",
                    url + "\n" + exp.Message);
                mb.ShowDialog();
            }
        }
    }
}
