/*
 * Keeps the user's preferences as one XML-serialized object that is read once by Load and written
 * back whole by Save. Load records the path it uses in GlobalSettings, then deserializes the file
 * and falls back to a fresh default object when the file is absent or cannot be read.
 * XmlSerializer runs the parameterless constructor before it applies the elements it finds. So the
 * constructor's values act as defaults for any property missing from an older or hand-edited file.
 * Fields marked XmlIgnore are never written and start from the constructor on every run.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;

namespace ZalnoNia
{
    /// <summary>
    /// The user's own settings, kept as XML ("settings" root) in %LocalAppData%\FastZalnoNia\settings.xml.
    /// Properties missing from the file keep the defaults set by the constructor.
    /// </summary>
    [XmlRoot("settings")]
    public class ApplicationSettings
    {
        /// <summary>
        /// Serialized by member name, so renaming a member makes stored values of the old name fail
        /// to deserialize.
        /// </summary>
        public enum IncludeActorCompanions
        {
            DontIncludeActors,
            DoIncludeActors,
            IncludeIfNoOtherCompanions
        }

        /// <summary>
        /// Any property not assigned here (HideAutoTagged, LastNewsItem, CurrentLayoutFile2, the
        /// licence strings and others) gets its type default when the file lacks it: false, 0 or
        /// null. A new setting therefore needs its default added here to behave the same for old
        /// files.
        /// </summary>
        public ApplicationSettings()
        {
            DatabasePath = "";
            ProjectFolder = "";
            RemoteServer = "";
            // The port is kept as text, not a number.
            RemotePort = "8754";
            StartWithLastLoadedCatalog = true;
            ClosedOk = true;
            StartupActionID = -1;
            ShutdownActionID = -1;
            SelectedBinID = -1;
            CustomActions = new Collection<CCustomAction>();
            ShowCommonActions = true;
            ExternalVideoPlayer = "";
            ExternalVideoEditor = "";
            ExternalPhotoViewer = "";
            AutoTag = "";
            CompanionFilePattern = "*.*";
            AllowFileRightClick = true;
            FileViewCurrentFolder = "";
            FileViewThumbSize = 96;
            FolderViewWidth = 200;
            FileAskBeforeDelete = true;
            FileViewShowFolders = true;
            FileViewShowVideos = true;
            FileViewShowImages = true;
            Volume = 0.5;
            FastPlaybackSpeed = 2.0;
            SlowPlaybackSpeed = 0.5;
            LAVSplitterPath = "";
            LAVVideoDecoderPath = "";
            LAVAudioDecoderPath = "";
            MaxPhotoZoom = 4.0;
            SlideshowTime = 5;
            ShowActorCompanionImages = IncludeActorCompanions.IncludeIfNoOtherCompanions;
            StartUrl = "";
            BrowserMaxConcurrentDownloads = 2;
            // VideoWallDisplayTimeMS is 5000 while AttractVideoWallDisplayTimeS is 10, so the two
            // are set in different units.
            VideoWallDisplayTimeMS = 5000;
            AttractVideoWallDisplayTimeS = 10;
            TutorialVideoSound = true;
            AutoSelectVideo = true;
            m_CurrentlyIndexing = "";
            m_HostingRootFolder = "";
            // Derived from the settings folder, so by default the plugins sit in a "plugins"
            // folder beside settings.xml under local application data.
            m_PluginsFolder = Path.Combine(GetSettingsFolder(), "plugins");
        }

        #region Load and save

        public static string GetSettingsFolder()
        {
            // Environment.SpecialFolder.LocalApplicationData is per user and not roaming, so each
            // Windows account has its own settings.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FastZalnoNia");
        }

        public static string GetSettingsPath()
        {
            return Path.Combine(GetSettingsFolder(), "settings.xml");
        }

        /// <summary>
        /// Reads the settings file (the default path when none is given). A missing or unreadable
        /// file gives the defaults.
        /// </summary>
        public static ApplicationSettings Load(string path = null)
        {
            // A null argument means the default location; an explicit path lets a caller read some
            // other settings file.
            path = path ?? GetSettingsPath();
            // Set before the read, so the path is recorded even when the file is missing or fails
            // to parse.
            GlobalSettings.m_SettingsPath = path;
            try
            {
                // An absent file is not an error: control skips to the defaults below without
                // logging.
                if (File.Exists(path))
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(ApplicationSettings));
                        // The cast is needed because Deserialize returns object.
                        return (ApplicationSettings)serializer.Deserialize(fs);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, whether I/O or malformed XML, is only written to the console, and
                // the caller still gets defaults. A later Save to the same path then replaces the
                // unreadable file.
                Console.WriteLine("Failed to read settings : " + e.Message);
            }
            return new ApplicationSettings();
        }

        /// <summary>Writes the whole settings file (the default path when none is given).</summary>
        public void Save(string path = null)
        {
            path = path ?? GetSettingsPath();
            // Creates the settings folder on first save; it does nothing when the folder already
            // exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // FileMode.Create truncates an existing file, so the file always holds exactly the
            // current object. Unlike Load, exceptions here reach the caller.
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ApplicationSettings));
                serializer.Serialize(fs, this);
            }
        }

        #endregion

        /// <summary>
        /// Only assigns the two properties in memory; they reach disk on the next Save.
        /// </summary>
        public void StoreKeys(string activation_key, string computer_key)
        {
            ActivationKey = activation_key;
            ComputerKey = computer_key;
        }

        /// <summary>True when no remote server is set or it names this machine.</summary>
        public bool IsRemoteServerLocal()
        {
            // Null or empty counts as local, so a fresh install with the default "" talks to this
            // machine.
            if (String.IsNullOrEmpty(RemoteServer))
                return true;
            // Trimmed and lowercased first; for example " LocalHost " becomes "localhost" and
            // gives true. Any other spelling of this machine, such as its IP address, gives false.
            string server = RemoteServer.Trim().ToLowerInvariant();
            return server == "localhost" || server == "127.0.0.1" || server == Environment.MachineName.ToLowerInvariant();
        }

        // Catalog and connection
        public string DatabasePath { get; set; }
        public string ProjectFolder { get; set; }
        public bool StartWithLastLoadedCatalog { get; set; }
        public string RemoteServer { get; set; }
        public string RemotePort { get; set; }
        public bool ClosedOk { get; set; }
        /// <summary>
        /// No default is set, so this stays null until a file supplies it.
        /// </summary>
        public string CurrentLayoutFile2 { get; set; }
        public bool UpdateLayoutOnClose { get; set; }
        public int LastNewsItem { get; set; }
        /// <summary>
        /// Kept as long, while BinPicker reports bin IDs as int.
        /// </summary>
        public long SelectedBinID { get; set; }
        public bool ForceSoftwareUIRendering { get; set; }

        // Licence and account
        public string ActivationKey { get; set; }
        public string ComputerKey { get; set; }
        public string SubscriptionUser { get; set; }
        public string SubscriptionPw { get; set; }
        public string SubscriptionUserID { get; set; }

        // Actions
        public Collection<CCustomAction> CustomActions { get; set; }
        public bool ShowCommonActions { get; set; }
        public int StartupActionID { get; set; }
        public int ShutdownActionID { get; set; }
        public string ExternalVideoPlayer { get; set; }
        public string ExternalVideoEditor { get; set; }
        public string ExternalPhotoViewer { get; set; }

        // File organiser
        public string AutoTag { get; set; }
        public bool HideAutoTagged { get; set; }
        public bool MoveAllFiles { get; set; }
        public bool MoveCreateFolder { get; set; }
        public bool AutoSyncOrganizerFolder { get; set; }
        public string CompanionFilePattern { get; set; }
        public bool AllowFileRightClick { get; set; }
        public bool FileAskBeforeDelete { get; set; }
        public string FileViewCurrentFolder { get; set; }
        public int FileViewStyle { get; set; }
        public int FileViewThumbSize { get; set; }
        public double FolderViewWidth { get; set; }
        public bool FileViewAutoPlay { get; set; }
        public bool FileViewAutoSearch { get; set; }
        public bool FileViewHideFiles { get; set; }
        public bool FileViewShowFolders { get; set; }
        public bool FileViewShowVideos { get; set; }
        public bool FileViewShowImages { get; set; }

        // Player
        public double Volume { get; set; }
        public double FastPlaybackSpeed { get; set; }
        public double SlowPlaybackSpeed { get; set; }
        public bool AutohidePlayButtons { get; set; }
        public string LAVSplitterPath { get; set; }
        public string LAVVideoDecoderPath { get; set; }
        public string LAVAudioDecoderPath { get; set; }
        public bool TutorialVideoSound { get; set; }
        public bool ShowTimelineOnVideoSelect { get; set; }
        public bool AutoSelectVideo { get; set; }

        // Images
        public double MaxPhotoZoom { get; set; }
        public bool ShowCompanionSlideshow { get; set; }
        public bool ShowRandomOrderSlideshow { get; set; }
        public int SlideshowTime { get; set; }
        public bool SkipCompanionThumbnails { get; set; }
        /// <summary>
        /// The default from the constructor is IncludeIfNoOtherCompanions.
        /// </summary>
        public IncludeActorCompanions ShowActorCompanionImages { get; set; }
        public bool UseMpvPlayerForImages { get; set; }
        public bool UseMpvPlayerWhenALTForImages { get; set; }
        public bool MpvNewInstanceForNewImages { get; set; }

        // Video details, browser, video wall
        public bool HideEmptyExendedProperties { get; set; }
        public string StartUrl { get; set; }
        public int BrowserMaxConcurrentDownloads { get; set; }
        public int VideoWallDisplayTimeMS { get; set; }
        public int VideoWallRevealMode { get; set; }
        public int AttractVideoWallDisplayTimeS { get; set; }

        // Device input
        public bool EnableDeviceInput { get; set; }
        public bool EnableXInputDevice { get; set; }
        public bool EnableMidiDevice { get; set; }

        // Kept for this run only
        [XmlIgnore] public string m_CurrentlyIndexing;
        [XmlIgnore] public int m_CurrentlyIndexingCount;
        /// <summary>
        /// Public fields take part in XML serialization just like the public properties do.
        /// </summary>
        public string m_HostingRootFolder;
        public string m_PluginsFolder;
    }

    /// <summary>Where the settings file of this run lives (set when the settings are loaded).</summary>
    public static class GlobalSettings
    {
        /// <summary>
        /// This static initializer gives the default path before any Load; Load then overwrites it
        /// with the path it actually read.
        /// </summary>
        public static string m_SettingsPath = ApplicationSettings.GetSettingsPath();
    }
}
