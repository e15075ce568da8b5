/*
 * Keeps the main window's shared state and the steps that link it to a catalog. The constructor
 * loads three settings sources from the settings folder, binds the views to the window's
 * observable collections, binds the commands and starts the view-update threads. A local catalog
 * goes through NewProject: it drops the current proxies, then CreateLocalProxies starts or waits
 * for the in-process server and opens net.tcp channels bound to a fresh catalog instance, and the
 * admin channel opens the file. Remote connections fill the same proxy fields instead, from the
 * Connect pane or from BasicHttp clients, and each connection path here clears the old proxies
 * with DropProxies before assigning new ones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;
using AvalonDock.Layout;
using Microsoft.AspNetCore.Builder;
using QuantumBitDesigns.Threading;
using WPF.JoshSmith.ServiceProviders.UI;
using ZalnoNia.Properties;
using ZalnoNia.RemoteCatalogService;
using ZalnoNia.RemoteCatalogAdminService;
using ZalnoNia.RemoteCatalogUploadService;
using ZalnoNia.RemoteUserAuthService;
using static ZalnoNia.ServiceBindings;

namespace ZalnoNia
{
    /// <summary>
    /// The main window's state and its start chain: settings, licence check (StartupInit),
    /// local catalog server or remote connection, and the proxies the panes use.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set to the newest MainWindow by its constructor. Static helpers such as GetIndexSettings
        /// and HasMultipleTabsOpen read it through a null check, so before any window exists they
        /// return null or false.
        /// </summary>
        public static MainWindow m_MainWindow = null;

        public partial class ExtendedVideoClip
        {
            bool m_IsMarkedForCut = false;
            string m_Filename = null;
            int m_Rating = -2;
            long m_FileSize = -1;
            int m_Progress = 0;
            double m_Duration = 0;
            double m_Timecode = 0;
            bool m_Playing = false;
            long m_StartThumbID = -1;
            long m_EndThumbID = -1;
            string m_TimecodeStart = "";

            /// <summary>
            /// A playlist row made from a catalog clip; title, rating and size are read from the
            /// catalog on first use.
            /// </summary>
            public ExtendedVideoClip(VideoClip clip)
            {
                // Every field comes from the catalog clip, and StartTime and EndTime keep the
                // clip's unit. Only the start label divides by 1000 first, so a clip from 12500 to
                // 20000 gets m_Duration 7500 and a label formatted from 12.5.
                ID = clip.ID;
                VideoFileID = clip.VideoFileID;
                StartTime = clip.StartTime;
                EndTime = clip.EndTime;
                m_Duration = clip.EndTime - clip.StartTime;
                m_TimecodeStart = FormattedSlider.FormatTime(clip.StartTime / 1000.0);
            }
        }

        /// <summary>
        /// Steps of the getting-started checklist. OnboardingProgress records each finished one by
        /// its enum name in m_UiState.OnboardingDone.
        /// </summary>
        public enum OnboardingStep { AddVideos, Play, Search, Keywords, Details, Workspace, Ai }

        /// <summary>
        /// The order the checklist follows. NextOnboardingStep returns the first step here that
        /// isn't done, and OnboardingProgress shows review_bar once the done count equals this
        /// array's length of seven.
        /// </summary>
        public static readonly OnboardingStep[] OnboardingStepOrder =
        {
            OnboardingStep.AddVideos, OnboardingStep.Play, OnboardingStep.Search, OnboardingStep.Keywords,
            OnboardingStep.Details, OnboardingStep.Workspace, OnboardingStep.Ai
        };

        /// <summary>
        /// Registered on MainWindow with a default of 90.0 for any window that never sets it.
        /// </summary>
        public static readonly DependencyProperty PreviewThumbMaxHeightProperty =
            DependencyProperty.Register("PreviewThumbMaxHeight", typeof(double), typeof(MainWindow), new PropertyMetadata(90.0));

        /// <summary>
        /// 9 / 16 = 0.5625, the ratio between the two sides of a 16:9 frame.
        /// </summary>
        const double PreviewThumbHeightToWidthFactor = 9.0 / 16.0;
        const long KEY_PREV_STATE_BIT = 1L << 30;

        // Settings and configuration
        ApplicationSettings m_ApplicationSettings;
        VideoScreen.IndexSettings m_IndexSettings;
        ProgramConfiguration m_ProgramConfiguration;
        LoadScreen m_LoadScreen;
        ILicenseHandler m_LicenseHandler;
        /// <summary>
        /// Public so start-up code outside this class can mark a failed start. While it is true,
        /// CreateLocalProxies returns false and never starts the local server.
        /// </summary>
        public bool m_InitFailed = false;
        bool m_PreviousRunClosedOk = true;
        bool m_IsDoingApplicationStartup = true;
        bool m_InitialVideoLoadInProgress = false;
        bool m_BoxedAppInitialized = false;
        string m_OpenedDatabasePath = "";
        string m_DefaultLayoutFileName;

        // Catalog proxies
        RemoteCatalogService.IVideoCatalogService m_VideoCatalog = null;
        IVideoCatalogAdminService m_VideoCatalogAdmin = null;
        IVideoCatalogUploadService m_VideoCatalogUpload = null;
        ChannelFactory<RemoteCatalogService.IVideoCatalogService> m_CatalogFactory = null;
        ChannelFactory<IVideoCatalogAdminService> m_AdminFactory = null;
        /// <summary>
        /// Starts as Admin and changes only when a remote login returns a role. CanEdit and
        /// UpdateAdminButtonVisibility ignore it while the local server is in use.
        /// </summary>
        RemoteUserAuthService.UserRole m_UserRole = RemoteUserAuthService.UserRole.Admin;
        string m_SessionToken = null;
        /// <summary>
        /// "host:port" of the remote server, or empty for a local catalog. OnUserManagement splits
        /// the host and port back out of it.
        /// </summary>
        string m_ConnectedTo = "";
        UNCAccess m_UNC = null;

        // Local catalog server
        Microsoft.Extensions.Hosting.IHost m_WebApp = null;
        /// <summary>
        /// Static and volatile because the server's host thread changes these flags while
        /// WaitForLocalServer polls them from the UI thread.
        /// </summary>
        static volatile bool m_LocalServerIsRunning = false;
        static volatile bool m_ServerShuttingDown = false;
        /// <summary>
        /// WaitForLocalServer stops waiting as soon as this drops to false while the server isn't
        /// running.
        /// </summary>
        volatile bool m_LocalServerStartInProgress = false;
        /// <summary>
        /// CloseServer sets this event so the host thread can stop the server.
        /// </summary>
        EventWaitHandle m_CloseHostEvent = null;
        string m_LocalServideGuid = Guid.NewGuid().ToString("N");
        int m_LocalNetTcpPort = 0;
        /// <summary>
        /// True means a local catalog. CanEdit and UpdateAdminButtonVisibility then give full
        /// rights whatever m_UserRole says, and IsConnectedToRemoteServer returns the negation of
        /// this flag.
        /// </summary>
        bool m_UseLocalServer = true;
        bool m_UseIdBasedStreaming = false;
        string m_RemoteServerBaseUrl = "";

        // Selection and views
        CVideoSelection m_SelectedVideo = null;
        ObservableCollection<CVideoFileEntry> m_VideoCollection = new ObservableCollection<CVideoFileEntry>();
        ObservableCollection<CVideoFileEntry> m_AttractVideoCollection = new ObservableCollection<CVideoFileEntry>();
        ObservableCollection<CThumbnailEntry> m_ThumbnailCollection = new ObservableCollection<CThumbnailEntry>();
        /// <summary>
        /// Initial and maximum count are both 1, so it admits one holder at a time.
        /// </summary>
        Semaphore m_SearchQuerySemaphore = new Semaphore(1, 1);
        RemoteCatalogService.VideoQuery m_CurrentVideoSearchQuery = null;
        RemoteCatalogService.SceneQuery m_CurrentSceneSearchQuery = null;
        string m_CurrentVideoSearchString = "";
        string m_CurrentVideoViewType = "grid";
        GridViewColumn m_PreviewColumn = null;
        VideoWallHelper m_VideoWallHelper = null;
        ListViewDragDropManager<ExtendedVideoClip> m_PlaylistDragManager = null;
        ObservableCollection<ExtendedVideoClip> m_PlaylistClips = new ObservableCollection<ExtendedVideoClip>();
        ObservableCollection<WebBrowserTab> m_BrowserTabs = new ObservableCollection<WebBrowserTab>();
        bool m_PlaylistPlaying = false;
        bool m_PlaylistPaused = false;
        // Clip held by the playlist's Copy/Cut for Paste; the playlist it was cut from, -1 after a Copy.
        ExtendedVideoClip m_PlaylistClipboard = null;
        long m_PlaylistCutFrom = -1;

        // Worker threads that refresh the views
        Thread m_UpdateDataViewThread = null;
        EventWaitHandle m_UpdateDataViewThreadDoWork = null;
        volatile bool m_UpdateDataViewRunning = false;
        Thread m_UpdateThumbnailWindowThread = null;
        EventWaitHandle m_UpdateThumbnailWindowThreadDoWork = null;
        volatile bool m_UpdateThumbnailWindowRunning = false;
        /// <summary>
        /// The video whose thumbnails the scene window shows. After deleting, the RemoveThumbnail
        /// command reloads this video's thumbnails.
        /// </summary>
        long m_ThumbnailWindowVideoID = -1;

        // Panes, dialogs and helpers
        LayoutAnchorable m_PaneBins, m_PaneVideoWall, m_PaneAttract, m_PaneAttractWall, m_PaneActions, m_PaneAttractCover,
            m_PaneFolder, m_PaneActors, m_PaneCast, m_PaneConsoleWindow, m_TranscriptWindow;
        LayoutDocument m_DocScenesWindow;
        Window m_KeywordManager = null;
        GettingStartedGuide m_GettingStarted = null;
        DeviceInput.InputEditor m_InputEditor = null;
        DeviceInput.DeviceInputManager m_DeviceInputManager = null;
        DispatcherTimer m_DispatcherTimer = null;
        DispatcherTimer m_NotificationTimer = null;
        FileSystemWatcher m_FileSystemWatcher = null;
        ScriptConsole m_ScriptConsole = null;
        NamedPipeServerStream m_ActionPipe = null;
        Extensions m_Extensions = null;
        RemoteVideoIndexer.IVideoIndexerCallback m_IndexerCallbacks = null;
        public DelegateMarshaler _delegateMarshaller;

        // AI services shared with indexing
        VideoCatalogService.FaceRecognition.IFaceRecognitionService m_FaceRecognitionService = null;
        VideoCatalogService.SceneClassification.ISceneClassificationService m_SceneClassificationService = null;
        VideoCatalogService.ImageTagging.IImageTaggingService m_ImageTaggingService = null;
        VideoCatalogService.TrainedTags.ITrainedTagService m_TrainedTagService = null;

        // Image caches
        readonly Dictionary<string, CacheEntry> m_CompanionThumbCache = new Dictionary<string, CacheEntry>();
        readonly HashSet<string> m_DoNotPrefetch = new HashSet<string>();
        readonly Dictionary<long, System.Windows.Media.Imaging.BitmapSource> m_VideoImageCache = new Dictionary<long, System.Windows.Media.Imaging.BitmapSource>();
        long m_CacheAge = 0;
        const int MaxCompanionThumbCache = 2000;

        /// <summary>
        /// Win32 urlmon function that turns one Internet feature control on or off for the process.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("urlmon.dll")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Error)]
        static extern int CoInternetSetFeatureEnabled(uint FeatureEntry, uint dwFlags, bool fEnable);

        /// <summary>
        /// Builds the window and its settings. The licence check and the catalog server start
        /// later, in StartupInit, which App calls next.
        /// </summary>
        public MainWindow(LoadScreen load_screen)
        {
            // Set first, so static helpers that read m_MainWindow already find this window while
            // the rest of the constructor runs.
            m_MainWindow = this;
            m_LoadScreen = load_screen;
            _delegateMarshaller = DelegateMarshaler.Create();
            m_ProgramConfiguration = ProgramConfiguration.m_Config;

            // Settings are read before InitializeComponent, so code that runs while the XAML is
            // built finds m_ApplicationSettings and m_IndexSettings loaded rather than null.
            LoadFromStorage();
            // Path of the layout that the UserLayoutReset command restores.
            m_DefaultLayoutFileName = Path.Combine(GetSettingsFolder(), "default_layout.xml");

            InitializeComponent();

            Title = app_resources.app_title;
            // The lists show the window's own collections, so adding to or clearing a collection
            // updates its view. video_view and video_wall_view share m_VideoCollection and so show
            // the same videos.
            playlist_view.ItemsSource = m_PlaylistClips;
            video_view.ItemsSource = m_VideoCollection;
            video_wall_view.ItemsSource = m_VideoCollection;
            attract_video_wall_view.ItemsSource = m_AttractVideoCollection;
            scene_view.ItemsSource = m_ThumbnailCollection;
            browser_tabs.ItemsSource = m_BrowserTabs;

            // The console field is filled before Scripting.Init receives the window.
            m_ScriptConsole = script_console;
            Scripting.Init(this);
            BindCommands();
            // Started last, after the collections, views and command bindings are in place.
            StartUpdateThreads();
        }

        #region Settings

        /// <summary>
        /// Window state kept beside the application settings: recent catalogs, view type, theme,
        /// onboarding and the one-time prompts.
        /// </summary>
        public class UiState
        {
            /// <summary>
            /// These defaults hold for a new UiState and also for any element missing from
            /// ui_state.xml. XmlSerializer builds the object with its constructor and leaves absent
            /// properties at their initial values.
            /// </summary>
            public List<string> RecentCatalogs { get; set; } = new List<string>();
            public string VideoViewType { get; set; } = "grid";
            public string Theme { get; set; } = "Dark";
            public bool ShowWelcome { get; set; } = true;
            /// <summary>
            /// Comma-separated names of finished OnboardingStep values, such as "AddVideos,Play".
            /// OnboardingDone() splits this back into a set.
            /// </summary>
            public string OnboardingDone { get; set; } = "";
            public bool HideGettingStarted { get; set; }
            public bool HideReviewBar { get; set; }
        }

        UiState m_UiState = new UiState();

        /// <summary>
        /// Directory.CreateDirectory does nothing when the folder already exists, so every caller
        /// can write into the returned folder at once.
        /// </summary>
        static string GetSettingsFolder()
        {
            string folder = ApplicationSettings.GetSettingsFolder();
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Returns null when the file is missing or can't be read or deserialized; the error is
        /// only logged. Callers fall back to a default object with ??.
        /// </summary>
        static T ReadXml<T>(string path) where T : class
        {
            try
            {
                if (File.Exists(path))
                    using (var stream = File.OpenRead(path))
                        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to read " + path + ": " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// File.Create replaces any existing file. A failure is logged and not thrown, so saving
        /// never stops the caller.
        /// </summary>
        static void WriteXml<T>(string path, T value)
        {
            try
            {
                using (var stream = File.Create(path))
                    new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to write " + path + ": " + ex.Message);
            }
        }

        void LoadFromStorage()
        {
            // ApplicationSettings has its own loader. The window state and the index settings come
            // from ui_state.xml and index_settings.xml, and each falls back to a new default
            // object.
            m_ApplicationSettings = ApplicationSettings.Load();
            m_UiState = ReadXml<UiState>(Path.Combine(GetSettingsFolder(), "ui_state.xml")) ?? new UiState();
            m_IndexSettings = ReadXml<VideoScreen.IndexSettings>(Path.Combine(GetSettingsFolder(), "index_settings.xml")) ?? new VideoScreen.IndexSettings();
        }

        /// <summary>
        /// Writes the application and index settings to the user's settings folder.
        /// </summary>
        public void SaveToStorage()
        {
            // The three writes are independent: a failure in one is logged and the others still
            // run.
            try { m_ApplicationSettings.Save(); } catch (Exception ex) { Console.WriteLine("Failed to save settings: " + ex.Message); }
            WriteXml(Path.Combine(GetSettingsFolder(), "ui_state.xml"), m_UiState);
            WriteXml(Path.Combine(GetSettingsFolder(), "index_settings.xml"), m_IndexSettings);
        }

        public ApplicationSettings GetApplicationSettings() { return m_ApplicationSettings; }
        public ApplicationSettings GetApplicationSettingsRef() { return m_ApplicationSettings; }
        /// <summary>
        /// Null while no MainWindow exists.
        /// </summary>
        public static VideoScreen.IndexSettings GetIndexSettings() { return m_MainWindow?.m_IndexSettings; }

        /// <summary>
        /// The local server's settings file, or null when there is none.
        /// </summary>
        public static Host.ServerConfiguration LoadServerConfig()
        {
            // Any failure to locate or read the configuration, such as no file yet, gives null
            // instead of an exception.
            try { return Host.ServerConfiguration.LoadConfig(Host.ServerConfiguration.GetConfigPath()); }
            catch (Exception) { return null; }
        }

        /// <summary>The key encrypted (masked) video files are made and played with.</summary>
        string EncryptionKey => m_ApplicationSettings.ComputerKey ?? "";

        #endregion

        #region Catalog connection

        public RemoteCatalogService.IVideoCatalogService GetVideoCatalog() { return m_VideoCatalog; }
        public string GetSessionToken() { return m_SessionToken; }
        public bool IsConnectedToRemoteServer() { return !m_UseLocalServer; }
        public IVideoCatalogUploadService GetVideoCatalogUpload() { return m_VideoCatalogUpload; }
        /// <summary>
        /// A local catalog can always be edited; on a remote server every role except Viewer can
        /// edit.
        /// </summary>
        public bool CanEdit() { return m_UseLocalServer || m_UserRole != RemoteUserAuthService.UserRole.Viewer; }

        public bool IsPasswordRequired()
        {
            // True only when a catalog is connected, the settings' catalog path is the one this
            // window opened, and that catalog was opened with a non-empty password.
            return m_VideoCatalog != null && !string.IsNullOrEmpty(m_ApplicationSettings.DatabasePath) &&
                   m_ApplicationSettings.DatabasePath == m_OpenedDatabasePath && m_CatalogPassword != null && m_CatalogPassword != "";
        }
        string m_CatalogPassword = null;

        /// <summary>
        /// Waits (pumping messages) until the local host thread has bound its port or given up.
        /// </summary>
        async Task<bool> WaitForLocalServer()
        {
            // Polls every 50 ms for at most 600 rounds, 30 seconds in all. The loop ends early
            // once the server runs or its start is no longer in progress. The result is the
            // running flag, so a timeout or a failed start gives false.
            for (int i = 0; i < 600 && m_LocalServerStartInProgress && !m_LocalServerIsRunning; i++)
                await Task.Delay(50);
            return m_LocalServerIsRunning;
        }

        /// <summary>
        /// net.tcp proxies to the in-process catalog server, wired to one catalog instance.
        /// </summary>
        async Task<bool> CreateLocalProxies()
        {
            // The catalog server only ever starts after StartupInit's licence check passed.
            if (m_InitFailed)
                return false;
            // The server is started only when it isn't running. A start already under way is then
            // waited for like a new one.
            if (!m_LocalServerIsRunning)
                StartCatalogServer();
            if (!await WaitForLocalServer())
                return false;

            // The loopback connection has no transport security. Messages and buffers may reach
            // int.MaxValue bytes, and calls may run 30 minutes before timing out.
            var binding = new NetTcpBinding(SecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                SendTimeout = TimeSpan.FromMinutes(30),
                ReceiveTimeout = TimeSpan.FromMinutes(30),
            };
            string root = "net.tcp://127.0.0.1:" + m_LocalNetTcpPort + "/" + m_LocalServideGuid + "/";
            m_CatalogFactory = new ChannelFactory<RemoteCatalogService.IVideoCatalogService>(binding, new EndpointAddress(root + "PipeCatalog"));
            m_AdminFactory = new ChannelFactory<IVideoCatalogAdminService>(binding, new EndpointAddress(root + "PipeCatalogAdmin"));
            var admin = m_AdminFactory.CreateChannel();
            var catalog = m_CatalogFactory.CreateChannel();
            // The admin service creates a catalog instance and returns its handle, and
            // SetActiveCatalogInstance binds the catalog channel to that handle. ConnectAsync on
            // the admin channel and the queries on the catalog channel therefore act on the same
            // catalog.
            long handle = await admin.NewCatalogInstanceAsync();
            catalog.SetActiveCatalogInstance(handle);
            // The fields are set only after the handle arrives, so an exception above leaves them
            // as DropProxies left them.
            m_VideoCatalogAdmin = admin;
            m_VideoCatalog = catalog;
            // The local server has no upload service. ConnectToRemoteServer relies on this null to
            // tell that no remote connection was made.
            m_VideoCatalogUpload = null;
            return true;
        }

        void DropProxies()
        {
            // Each step has its own try, so one failing close can't stop the others. Abort drops
            // the channels without waiting for them to close.
            try { m_VideoCatalogAdmin?.Disconnect(); } catch (Exception) { }
            try { m_CatalogFactory?.Abort(); } catch (Exception) { }
            try { m_AdminFactory?.Abort(); } catch (Exception) { }
            // The fields are nulled whatever happened above, so later code sees no connection.
            m_CatalogFactory = null;
            m_AdminFactory = null;
            m_VideoCatalog = null;
            m_VideoCatalogAdmin = null;
            m_VideoCatalogUpload = null;
        }

        /// <summary>
        /// Opens (creating when missing) a local catalog file through the in-process server and
        /// shows it. Returns false when the server or the catalog can't be opened.
        /// </summary>
        async Task<bool> NewProject(string catalog_path, string password, bool show_errors)
        {
            // The earlier connection is dropped first, so after a failure there is no connection
            // at all rather than the old one.
            try
            {
                DropProxies();
                m_UseLocalServer = true;
                if (!await CreateLocalProxies())
                {
                    if (show_errors)
                        new FvcDialog(Application.Current.TryFindResource("Dialog_LocalConnectionFailed_Title") as string ?? "Local connection failed",
                            Application.Current.TryFindResource("Dialog_FailedStartLocalServer_Message") as string ?? "Failed to start local server").ShowDialog();
                    return false;
                }
                // A null password is sent as "".
                if (!await m_VideoCatalogAdmin.ConnectAsync(catalog_path, password ?? ""))
                {
                    DropProxies();
                    if (show_errors)
                        new FvcDialog(Application.Current.TryFindResource("Dialog_FailedOpenCatalog_Title") as string ?? "Failed to open catalog", catalog_path).ShowDialog();
                    return false;
                }
                // The password and paths are stored only after the catalog opened.
                // IsPasswordRequired compares the settings' DatabasePath with
                // m_OpenedDatabasePath.
                m_CatalogPassword = password;
                m_OpenedDatabasePath = catalog_path;
                m_ApplicationSettings.DatabasePath = catalog_path;
                // Cleared so that OnUserManagement treats the connection as local.
                m_ConnectedTo = "";
                UpdateMenusForLocalConnection();
                await UpdateCatalog(Path.GetFileNameWithoutExtension(catalog_path));
                await OnboardingProgress("catalog_opened");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("NewProject failed: " + ex);
                DropProxies();
                if (show_errors)
                    new FvcDialog(Application.Current.TryFindResource("Dialog_FailedOpenCatalog_Title") as string ?? "Failed to open catalog", ex.Message).ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Opens catalog_path (the App's "open with" and second-instance path).
        /// </summary>
        public async Task<bool> OpenCatalog(string catalog_path, string password)
        {
            // Errors are shown to the user. Only a success closes the file screen and refreshes
            // the video list.
            bool ok = await NewProject(catalog_path, password, true);
            if (ok)
            {
                CloseFileScreen();
                UpdateDataView();
            }
            return ok;
        }

        public async Task ReconnectLocalCatalog(string catalog_path)
        {
            // Reopens with the password the current catalog was opened with.
            await OpenCatalog(catalog_path, m_CatalogPassword);
        }

        /// <summary>
        /// Startup connection to the remote server saved in the settings, through the Connect
        /// pane (which calls SetConnectedToRemoteServer once connected). When that fails, e.g.
        /// because a password is needed, the pane stays shown with its message.
        /// </summary>
        async Task ConnectToRemoteServer(string server, string port)
        {
            // The Connect pane is filled with the saved server and port before the attempt.
            connect.Init(server, port, m_ConnectedTo, null);
            await connect.TryToConnect();
            // A non-null upload proxy is set only by SetConnectedToRemoteServer and
            // ConnectToServer, and DropProxies clears it, so null here means the attempt didn't
            // connect.
            if (m_VideoCatalogUpload == null)
            {
                pane_connect.Show();
                pane_connect.IsActive = true;
            }
        }

        /// <summary>
        /// Called by the Connect pane once it holds working remote proxies.
        /// </summary>
        public async Task SetConnectedToRemoteServer()
        {
            // Drops the local or earlier proxies before taking over the pane's remote proxies.
            DropProxies();
            m_UseLocalServer = false;
            m_VideoCatalog = connect.GetRemoteService();
            m_VideoCatalogUpload = connect.GetRemoteUploadService();
            m_SessionToken = connect.GetSessionToken();
            m_UserRole = connect.GetUserRole();
            m_UNC = connect.GetUNC();
            m_ConnectedTo = connect.GetRemoteServerName() + ":" + connect.GetRemoteServerPort();
            m_RemoteServerBaseUrl = "http://" + m_ConnectedTo + "/";
            // Stored in the settings so the next start can reconnect to the same server.
            m_ApplicationSettings.RemoteServer = connect.GetRemoteServerName();
            m_ApplicationSettings.RemotePort = connect.GetRemoteServerPort();
            // Companion images, covers and the attract view stop using the local server.
            CompanionImages.SetLocalServerUse(false);
            AttractCovers.SetLocalServerUse(false);
            Attract.SetLocalServerUse(false);
            UpdateMenusForRemoteConnection();
            await UpdateCatalog(m_ConnectedTo);
            await UpdateWebUIInfo();
            UpdateAdminButtonVisibility();
            CloseFileScreen();
            UpdateDataView();
        }

        /// <summary>
        /// Connects to the catalog server that the share wizard just configured on this machine.
        /// Returns "" on success, or the error text.
        /// </summary>
        public async Task<string> ConnectToServer(Host.ServerConfiguration config)
        {
            string host = "127.0.0.1";
            string port = config.NetworkPort.ToString();
            string url = "http://" + host + ":" + port + "/";
            try
            {
                var auth = new UserAuthServiceClient(CreateBasicHttpBinding(), new EndpointAddress(url + "UserAuth/BasicHttpBinding_IUserAuthService/"));
                string token = null;
                // When the server needs no login, the role stays Admin and there is no session
                // token.
                var role = RemoteUserAuthService.UserRole.Admin;
                if (await auth.IsAuthenticationRequiredAsync())
                {
                    var login = AskLogin();
                    if (login == null)
                        return "Authentication cancelled";
                    var result = await auth.AuthenticateAsync(login.Item1, login.Item2);
                    if (!result.Success)
                        return "Login failed: " + (result.ErrorMessage ?? "Invalid credentials");
                    token = result.SessionToken;
                    role = result.Role;
                }
                var catalog = new VideoCatalogServiceClient(CreateBasicHttpBinding(), new EndpointAddress(url + "VideoCatalog/BasicHttpBinding_IVideoCatalogService/"));
                // A first call to the new catalog client. It runs before DropProxies, so a server
                // that doesn't answer throws here and the current connection stays in place.
                await catalog.GetNofVideosAsync();
                DropProxies();
                m_VideoCatalog = catalog;
                m_VideoCatalogUpload = new VideoCatalogUploadServiceClient(CreateUploadHttpBinding(), new EndpointAddress(url + "VideoCatalogUpload/BasicHttpBinding_IVideoCatalogUploadService/"));
                m_SessionToken = token;
                m_UserRole = role;
                m_UseLocalServer = false;
                m_UseIdBasedStreaming = config.UseIdBasedStreaming;
                m_ConnectedTo = host + ":" + port;
                m_RemoteServerBaseUrl = url;
                m_ApplicationSettings.RemoteServer = host;
                m_ApplicationSettings.RemotePort = port;
                UpdateMenusForRemoteConnection();
                await UpdateCatalog(m_ConnectedTo);
                await UpdateWebUIInfo();
                // "" marks success. Exceptions return their message, and a cancelled or failed
                // login returns its own text.
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Small user name / password prompt; null when cancelled.
        /// </summary>
        Tuple<string, string> AskLogin()
        {
            // The user name field starts as "admin".
            var user = new TextBox { Text = "admin", Margin = new Thickness(4) };
            var pw = new PasswordBox { Margin = new Thickness(4) };
            var ok = new Button { Content = "OK", IsDefault = true, Margin = new Thickness(4), Padding = new Thickness(16, 2, 16, 2) };
            var panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(new TextBlock { Text = Application.Current.TryFindResource("Login_Username") as string ?? "User name" });
            panel.Children.Add(user);
            panel.Children.Add(new TextBlock { Text = Application.Current.TryFindResource("Login_Password") as string ?? "Password" });
            panel.Children.Add(pw);
            panel.Children.Add(ok);
            var dlg = new Window { Title = app_resources.app_title, Content = panel, SizeToContent = SizeToContent.WidthAndHeight, Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner, MinWidth = 300 };
            // Only OK sets DialogResult to true. Closing the dialog any other way makes ShowDialog
            // return false, so the method returns null.
            ok.Click += (s, e) => dlg.DialogResult = true;
            return dlg.ShowDialog() == true ? Tuple.Create(user.Text, pw.Password) : null;
        }

        /// <summary>
        /// Stops the in-process catalog server (the host thread ends after its StopAsync).
        /// </summary>
        public void CloseServer()
        {
            // The proxies go first. The event is set only when it exists and the server is
            // running, and the host thread then stops the server.
            DropProxies();
            if (m_CloseHostEvent != null && m_LocalServerIsRunning)
                m_CloseHostEvent.Set();
        }

        #endregion

        #region Application single-instance helpers

        /// <summary>
        /// The named pipe that action scripts talk through; created on first use.
        /// </summary>
        public NamedPipeServerStream GetActionPipe()
        {
            // Created once and then reused, with one server instance, byte mode and asynchronous
            // I/O.
            if (m_ActionPipe == null)
                m_ActionPipe = new NamedPipeServerStream("ZalnoNiaActionPipe", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            return m_ActionPipe;
        }

        void StartupActionPipe()
        {
            // Starts waiting for one client without blocking. Only exceptions thrown while the
            // wait starts reach the catch.
            try
            {
                // Scripts connect to the pipe and read what ActionPipeImpl writes to it.
                _ = GetActionPipe().WaitForConnectionAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public ScriptConsole GetScriptConsole() { return m_ScriptConsole; }

        void UnRegisterAsRunning()
        {
            // Disposes and clears the pipe, so a later GetActionPipe creates a new one.
            try { m_ActionPipe?.Dispose(); } catch (Exception) { }
            m_ActionPipe = null;
        }

        #endregion
    }
}
