/*
 * Keeps a queue of video files for the add-videos pane and indexes them one at a time. Each entry
 * is marked as in progress and saved, then captured by a separate indexer host process over
 * net.tcp, and the frames it returns become catalog thumbnails. A file without an ID is first
 * added to the catalog, and it is uploaded when connected to a remote server. The indexer channel,
 * host process and capture target are static and shared, while the queue, cancellation source and
 * button state belong to one pane. StartIndexing launches IndexQueue without awaiting it;
 * StopIndexing cancels the token and aborts the indexer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using ZalnoNia.RemoteVideoIndexer;
using FAlphaFS = Alphaleonis.Win32.Filesystem;

namespace ZalnoNia
{
    /// <summary>
    /// The add videos pane: a queue of files; indexing adds each to the catalog and has the
    /// indexer host (ImgCapHost, net.tcp on 127.0.0.1) capture its thumbnails, as the server does.
    /// </summary>
    public partial class AddVideos
    {
        /// <summary>
        /// Compared against the lower-cased extension, so MOVIE.MKV matches .mkv; this list also
        /// builds the Videos filter of the add-files dialog.
        /// </summary>
        static readonly string[] s_VideoExtensions = { ".mp4", ".m4v", ".mkv", ".avi", ".mov", ".wmv", ".mpg", ".mpeg", ".webm", ".flv", ".ts", ".m2ts", ".mts", ".3gp", ".vob", ".dv", ".braw" };
        static readonly string[] s_ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".webp", ".tif", ".tiff" };

        /// <summary>
        /// The video being captured now; thumbnails from the indexer land in its CapturedImages.
        /// </summary>
        private static VideoEntry m_VideoBeingCaptured = new VideoEntry();

        /// <summary>
        /// Cached channel to the indexer host, reused by ConnectIndexer while its factory stays
        /// opened, and cleared by EndSeparateIndexingServer.
        /// </summary>
        private static RemoteVideoIndexer.IVideoIndexer m_Indexer = null;
        private static int m_OCRThreads = 0;
        private static int m_ObjectThreads = 0;
        private static int m_FaceRecognitionThreads = 0;
        private static int m_ClipThreads = 0;
        private static double m_FramesPerSecond = 0;

        readonly ObservableCollection<VideoEntry> m_Queue = new ObservableCollection<VideoEntry>();
        CancellationTokenSource m_Cancel = null;
        bool m_EditingEnabled = true;
        bool m_AutoIndexRunning = false;
        string m_SkipFile = null;
        /// <summary>
        /// Reset at the start of each IndexOne, so the rate worked out in UpdateProgress covers
        /// only the current file.
        /// </summary>
        DateTime m_ProgressStart = DateTime.Now;

        public AddVideos()
        {
            InitializeComponent();
            queue_view.ItemsSource = m_Queue;
        }

        public static bool IsVideoFile(string path)
        {
            // A null path is treated as empty, which has no extension and so is never a video.
            return s_VideoExtensions.Contains(Path.GetExtension(path ?? "").ToLowerInvariant());
        }

        static bool IsImageFile(string path)
        {
            return s_ImageExtensions.Contains(Path.GetExtension(path ?? "").ToLowerInvariant());
        }

        /// <summary>
        /// Images that are other programs' thumbnails of the video (folder.jpg, *-thumb.jpg,
        /// *-poster.jpg, ...), skipped when SkipCompanionThumbnails is set.
        /// </summary>
        public static bool IsThumbnailImage(string path, ApplicationSettings settings)
        {
            string name = Path.GetFileNameWithoutExtension(path ?? "").ToLowerInvariant();
            // Matching is on the lower-cased name without its extension, so Movie-Poster.PNG and
            // folder.jpg both count, while posterframe.jpg does not.
            return name == "folder" || name == "thumb" || name == "poster" || name == "fanart" ||
                   name.EndsWith("-thumb") || name.EndsWith("_thumb") || name.EndsWith(".thumb") ||
                   name.EndsWith("-poster") || name.EndsWith("-fanart");
        }

        /// <summary>
        /// The companion images of video_path in dir: images named after the video, or every image
        /// when the folder holds this video only (first call). Sub-folders are searched when
        /// recurse is set.
        /// </summary>
        public static List<string> GetCompanionImagesFromFolder(FAlphaFS.DirectoryInfo dir, string video_path, bool first, int depth, bool recurse)
        {
            var result = new List<string>();
            try
            {
                string video_name = Path.GetFileNameWithoutExtension(video_path).ToLowerInvariant();
                var files = dir.GetFiles().Select(f => f.FullName).ToList();
                // The all-images rule applies only when first is set and the folder holds at most
                // one video. In a folder with two videos, only images whose names start with the
                // video's name are taken, such as clip.jpg and clip-2.png for clip.mp4.
                bool only_video = first && files.Count(IsVideoFile) <= 1;
                foreach (string file in files.Where(IsImageFile))
                    if (only_video || Path.GetFileNameWithoutExtension(file).ToLowerInvariant().StartsWith(video_name))
                        result.Add(file);
                // Sub-folders are searched only while depth is below 4. They inherit the
                // all-images rule only if this folder had it, so a second video higher up turns on
                // name matching for everything below.
                if (recurse && depth < 4)
                    foreach (var sub in dir.GetDirectories())
                        result.AddRange(GetCompanionImagesFromFolder(sub, video_path, first && only_video, depth + 1, recurse));
            }
            catch (Exception ex)
            {
                // A folder that cannot be listed is logged and returns whatever was gathered
                // before the failure, without stopping the caller.
                Console.WriteLine("GetCompanionImagesFromFolder: " + ex.Message);
            }
            return result;
        }

        public static void ResetTagStatisticsSession()
        {
            m_TagStatisticsLoaded = false;
            m_TrainedTagsLoaded = false;
        }

        public void SetEditingEnabled(bool enabled)
        {
            m_EditingEnabled = enabled;
            add_files_btn.IsEnabled = enabled;
            add_folder_btn.IsEnabled = enabled;
            start_btn.IsEnabled = enabled && !m_IsIndexing;
        }

        public void SetAutoIndexIsRunning(bool running)
        {
            m_AutoIndexRunning = running;
            auto_index_info.Visibility = running ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// True when the last run ended (crashed) while a file was being indexed.
        /// </summary>
        public bool IsRecoveringFromCrash()
        {
            var settings = MainWindow.m_MainWindow.GetApplicationSettings();
            // True only when a file path is stored and ClosedOk is false; either condition alone
            // gives false.
            return !string.IsNullOrEmpty(settings.m_CurrentlyIndexing) && !settings.ClosedOk;
        }

        public void SkipCrashedFile(string path)
        {
            // IndexQueue compares this only with the head of the queue, so the file is dropped
            // once when it reaches the front and the marker then clears.
            m_SkipFile = path;
        }

        public void Reset()
        {
            m_Queue.Clear();
            m_Indexing = false;
            m_IsIndexing = false;
            UpdateProgress(0, 100, "");
            UpdateButtons();
        }

        public int GetUploadsLeft()
        {
            // While an upload is running, the whole queue, including the entry being uploaded, is
            // reported as left; otherwise the result is zero.
            return m_ServiceUploader != null && m_IsUploading ? m_Queue.Count : 0;
        }

        public void Close()
        {
            StopIndexing();
        }

        void UpdateButtons()
        {
            start_btn.IsEnabled = m_EditingEnabled && !m_IsIndexing && m_Queue.Count > 0;
            stop_btn.IsEnabled = m_IsIndexing;
        }

        /// <summary>
        /// Progress of the current file (frame of last), with an estimate of the time left.
        /// </summary>
        public void UpdateProgress(int frame, int last, string tooltip, int eta = -1, int frames = -1)
        {
            // Calls from other threads are posted again to the dispatcher with the same arguments,
            // since the controls may only be touched on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => UpdateProgress(frame, last, tooltip, eta, frames)));
                return;
            }
            // Maximum is at least 1 and Value is clamped to 0..last, so UpdateProgress(150, 100,
            // ...) shows a full bar and a last of 0 cannot give an empty range.
            progress_bar.Maximum = Math.Max(1, last);
            progress_bar.Value = Math.Max(0, Math.Min(last, frame));
            if (frames > 0)
                m_FramesPerSecond = frames / Math.Max(0.001, (DateTime.Now - m_ProgressStart).TotalSeconds);
            // A non-negative eta in seconds is added as minutes and seconds, so 75 becomes "
            // (1:15)"; the default of -1 shows the tooltip text alone.
            progress_text.Text = (tooltip ?? "") + (eta >= 0 ? "  (" + TimeSpan.FromSeconds(eta).ToString(@"m\:ss") + ")" : "");
            progress_bar.ToolTip = tooltip;
        }

        public void OnCapturedImage(VideoScreen.CapturedImage image)
        {
            try
            {
                // Missing or empty image data leaves the current preview unchanged, and a decode
                // error is swallowed, so a bad frame never interrupts indexing.
                byte[] data = image.GetImageData();
                if (data == null || data.Length == 0)
                    return;
                var bitmap = new BitmapImage();
                using (var ms = new MemoryStream(data))
                {
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = ms;
                    bitmap.EndInit();
                }
                capture_preview.Source = bitmap;
            }
            catch (Exception) { }
        }

        #region Queue

        public void QueueVideoFile(string path, string title, string url, string desc, string encrypted, List<string> tags, bool start_index)
        {
            // Ignored while editing is disabled or when the same path is already queued, so adding
            // a folder twice does not create duplicate entries.
            if (!m_EditingEnabled || m_Queue.Any(v => v.FullvideoPath == path))
                return;
            // A missing title falls back to the file name; explicit tags win, otherwise a list
            // built from the pane's current tags is used, or null when there are none. Settings
            // are built from the global index settings at queue time.
            var entry = new VideoEntry(path, string.IsNullOrEmpty(title) ? Path.GetFileNameWithoutExtension(path) : title)
            {
                Link = url ?? "",
                Description = desc ?? "",
                Encrypted = encrypted,
                TagList = tags ?? (m_CurrentTags != null ? m_CurrentTags.ToList() : null),
                Settings = new VideoScreen.IndexSettings(MainWindow.GetIndexSettings()),
            };
            m_Queue.Add(entry);
            UpdateButtons();
            if (start_index)
                StartIndexing();
        }

        public void QueueFolder(string folder, bool include_subfolders, bool skip_added, bool start_index)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return;
            var catalog = MainWindow.m_MainWindow.GetVideoCatalog();
            foreach (string path in Directory.EnumerateFiles(folder, "*", include_subfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).Where(IsVideoFile))
            {
                // With skip_added, a file the catalog already knows (an ID of 0 or more) is not
                // queued.
                if (skip_added && catalog != null && catalog.GetVideoFileID(path) >= 0)
                    continue;
                // start_index is passed as false for each file, so indexing starts at most once,
                // after the whole folder is queued.
                QueueVideoFile(path, null, "", "", null, null, false);
            }
            if (start_index)
                StartIndexing();
        }

        public void QueueTranscription(long video_id, string path)
        {
            // Unlike QueueVideoFile, this skips the editing and duplicate checks and starts at
            // once. The entry carries the existing video ID, so IndexOne does not add the file to
            // the catalog again.
            var entry = new VideoEntry(video_id, path, -1) { Settings = new VideoScreen.IndexSettings(MainWindow.GetIndexSettings()) };
            entry.Settings.TranscriptionOnly = true;
            entry.Settings.EnableTranscription = true;
            m_Queue.Add(entry);
            StartIndexing();
        }

        /// <summary>
        /// Adds one frame at play_pos as a thumbnail of video_id (or saves it to output_file).
        /// </summary>
        public void CaptureSingleFrame(long video_id, double play_pos, string output_file)
        {
            var catalog = MainWindow.m_MainWindow.GetVideoCatalog();
            if (catalog == null)
                return;
            var file = catalog.GetVideoFileEntry(video_id);
            var entry = new VideoEntry(video_id, file.FilePath, play_pos) { Settings = new VideoScreen.IndexSettings(MainWindow.GetIndexSettings()) };
            // With an output file, the first captured frame is written there and nothing is stored
            // in the catalog; otherwise the frame becomes a thumbnail of video_id.
            if (output_file != null)
            {
                entry.OutFile = output_file;
                entry.m_CaptureTo = VideoEntry.VE_CAPTURETO.ECaptureToFile;
            }
            m_Queue.Add(entry);
            StartIndexing();
        }

        private void OnAddFiles(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog { Multiselect = true, Filter = "Videos|" + string.Join(";", s_VideoExtensions.Select(x => "*" + x)) + "|All files (*.*)|*.*" };
            if (dlg.ShowDialog() == true)
                foreach (string path in dlg.FileNames)
                    QueueVideoFile(path, null, "", "", null, null, false);
        }

        private void OnAddFolder(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFolderDialog();
            if (dlg.ShowDialog() == true)
                QueueFolder(dlg.FolderName, include_subfolders.IsChecked == true, true, false);
        }

        private void OnStart(object sender, RoutedEventArgs e) { StartIndexing(); }
        private void OnStop(object sender, RoutedEventArgs e) { StopIndexing(); }

        private void OnClear(object sender, RoutedEventArgs e)
        {
            // The queue is left alone during a run because IndexQueue reads and removes its head.
            if (!m_IsIndexing)
            {
                m_Queue.Clear();
                UpdateButtons();
            }
        }

        #endregion

        #region Indexing

        public void StartIndexing()
        {
            // A second call during a run returns here, as does one with an empty queue or no
            // catalog, so each pane has at most one IndexQueue loop.
            if (m_IsIndexing || m_Queue.Count == 0 || MainWindow.m_MainWindow.GetVideoCatalog() == null)
                return;
            m_IsIndexing = true;
            m_Indexing = true;
            m_Cancel = new CancellationTokenSource();
            UpdateButtons();
            // The task is not awaited; IndexQueue logs errors for each entry and resets the flags
            // itself in its finally block.
            _ = IndexQueue(m_Cancel.Token);
        }

        public void StopIndexing()
        {
            m_Cancel?.Cancel();
            // Aborting the channel makes a capture call that is waiting on the host fail, so
            // stopping does not wait for the capture to finish; errors from an already faulted
            // channel are ignored.
            try { m_Indexer?.Abort(); } catch (Exception) { }
        }

        async Task IndexQueue(CancellationToken cancel)
        {
            m_VideoCatalog = MainWindow.m_MainWindow.GetVideoCatalog();
            // An uploader exists only when the run is connected to a remote server; IndexOne and
            // GetUploadsLeft test it for null.
            if (MainWindow.m_MainWindow.IsConnectedToRemoteServer())
                m_ServiceUploader = new ServerUploader(MainWindow.m_MainWindow.GetVideoCatalogUpload(), new AddVideoUploadCallback(upload_status, Dispatcher));
            try
            {
                while (m_Queue.Count > 0 && !cancel.IsCancellationRequested)
                {
                    VideoEntry entry = m_Queue[0];
                    // The crashed file is removed without being indexed and the marker is cleared,
                    // so a later entry for the same path is indexed normally.
                    if (entry.FullvideoPath == m_SkipFile)
                    {
                        m_SkipFile = null;
                        m_Queue.RemoveAt(0);
                        continue;
                    }
                    MainWindow.m_MainWindow.MarkIndexingStart(entry.FullvideoPath);
                    // Saving right after marking the start puts the in-progress path in storage
                    // before the file is processed.
                    MainWindow.m_MainWindow.SaveToStorage();
                    try
                    {
                        await IndexOne(entry, cancel);
                        // The entry leaves the queue whether it succeeded or failed, so one bad
                        // file cannot stall the loop. A cancellation thrown inside IndexOne also
                        // lands in the catch and is logged like an error.
                        m_Queue.Remove(entry);
                    }
                    catch (Exception ex)
                    {
                        entry.Error = ex.Message;
                        m_Queue.Remove(entry);
                        MainWindow.m_MainWindow.WriteToConsole(entry.FullvideoPath + ": " + ex.Message);
                    }
                    MainWindow.m_MainWindow.MarkIndexingDone();
                }
            }
            finally
            {
                // Runs on normal end, on cancellation and on an unexpected error: the uploader is
                // dropped, flags and buttons are reset, the data view is refreshed and the
                // onboarding step is reported.
                m_ServiceUploader = null;
                m_IsIndexing = false;
                m_Indexing = false;
                UpdateButtons();
                UpdateProgress(0, 100, "");
                MainWindow.m_MainWindow.UpdateDataView();
                await MainWindow.m_MainWindow.OnboardingProgress("videos_added");
            }
        }

        /// <summary>
        /// Adds the file to the catalog (or finds it), captures thumbnails through the indexer
        /// host and stores them, then runs the enabled AI engines over them.
        /// </summary>
        async Task IndexOne(VideoEntry entry, CancellationToken cancel)
        {
            m_ProgressStart = DateTime.Now;
            UpdateProgress(0, 100, Path.GetFileName(entry.FullvideoPath));
            RemoteVideoIndexer.IVideoIndexer indexer = await ConnectIndexer();
            VideoScreen.IndexSettings settings = entry.Settings ?? MainWindow.GetIndexSettings();

            indexer.SetDirectshowMerit(settings.UseDirectshowMerit);
            indexer.SetFilterPaths(settings.LAVSplitterPath, settings.LAVDecoderPath);
            indexer.SetSamplePeriod(settings.SampleStart, settings.SampleTime);
            indexer.SetSampleLimits(settings.Least, settings.Most);
            indexer.SetOutputFormat(settings.Width, -1, "jpg");

            // The shared capture target switches to this entry and its image list is emptied
            // before capture, so only this capture's frames are kept.
            m_VideoBeingCaptured = entry;
            entry.CapturedImages.Clear();
            // The capture call runs on the thread pool so the UI thread is not held. The token
            // only prevents it from starting; StopIndexing's Abort ends one already in progress.
            await Task.Run(() => indexer.BeginCapture(entry.FullvideoPath, entry.SaveSingleFrameAt, entry.Encrypted, entry.IV, null), cancel);
            double length = indexer.GetLength();
            IndexerUpdate[] updates = indexer.GetUpdates() ?? new IndexerUpdate[0];

            if (entry.m_CaptureTo == VideoEntry.VE_CAPTURETO.ECaptureToFile)
            {
                // Single-frame-to-file mode uses only the first image update that has data. If
                // none came back, no file is written, and the catalog is never touched.
                var image = updates.FirstOrDefault(u => u.Type == UpdateType.NewImage && u.ImageData != null);
                if (image != null)
                    File.WriteAllBytes(entry.OutFile, image.ImageData);
                return;
            }

            long video_id = entry.VideoID;
            // A negative ID marks a file new to the catalog; entries from QueueTranscription or
            // CaptureSingleFrame already carry an ID and skip adding, tagging and upload.
            if (video_id < 0)
            {
                long file_size = File.Exists(entry.FullvideoPath) ? new FileInfo(entry.FullvideoPath).Length : 0;
                // The first captured image also serves as the catalog preview, or null when no
                // image came back.
                byte[] preview = updates.FirstOrDefault(u => u.Type == UpdateType.NewImage && u.ImageData != null)?.ImageData;
                // Negative ratings are stored as 0, and a missing file gives a size of 0 rather
                // than an error.
                video_id = await m_VideoCatalog.AddVideoAsync(entry.FullvideoPath, entry.Title, length, entry.Description ?? "", 0,
                    entry.Rating < 0 ? 0 : entry.Rating, entry.Link ?? "", preview, file_size, entry.Encrypted, entry.IV);
                if (entry.TagList != null)
                    foreach (string tag in entry.TagList)
                        await m_VideoCatalog.TagVideoAsync(video_id, tag);
                entry.VideoID = video_id;
                if (m_ServiceUploader != null)
                    await UploadVideoFile(entry.FullvideoPath, video_id);
            }

            int count = 0;
            foreach (IndexerUpdate update in updates)
            {
                cancel.ThrowIfCancellationRequested();
                // Error updates are logged and skipped, so a capture with some bad frames still
                // stores the good ones.
                if (update.Type == UpdateType.Error)
                {
                    MainWindow.m_MainWindow.WriteToConsole(update.ErrorMessage);
                    continue;
                }
                if (update.Type != UpdateType.NewImage || update.ImageData == null)
                    continue;
                var thumb = new RemoteCatalogService.ThumbnailEntry
                {
                    VideoFileID = video_id, FrameTimeS = update.SampleTime, FrameNo = update.FrameNo,
                    Width = update.Width, Height = update.Height, Image = update.ImageData, IsVisible = true, Keyword = "",
                };
                long thumb_id = await m_VideoCatalog.AddGetVideoThumbnailAsync(thumb);
                var captured = new VideoScreen.CapturedImage(update.FrameNo, update.SampleTime, update.ImageData, update.Width, update.Height) { id = thumb_id };
                entry.CapturedImages.Add(captured);
                OnCapturedImage(captured);
                // Thumbnails fill up to 60 of the bar's 100 steps, divided by all updates. With 10
                // updates of which 8 are images, the 4th image shows 24 and the last shows 48,
                // since error updates count in the divisor but never advance count.
                UpdateProgress(++count * 60 / Math.Max(1, updates.Length), 100, Path.GetFileName(entry.FullvideoPath));
            }

            await SaveMetadataWithDetectionAsync(entry, video_id);
        }

        /// <summary>
        /// Streams the file to the server, which stores it under its video root as the video's
        /// ServerPath.
        /// </summary>
        async Task UploadVideoFile(string path, long video_id)
        {
            // The BackgroundWorker serves only as a progress channel for the uploader; its
            // percentages are shown against 1000, so 500 fills half the bar.
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.ProgressChanged += (s, e) => UpdateProgress(e.ProgressPercentage, 1000, Path.GetFileName(path));
            m_IsUploading = true;
            try
            {
                int upload_handle = await Task.Run(() => m_ServiceUploader.BeginUploadVideo(path, worker));
                // A negative handle means the upload never started. The IOException fails this
                // entry in IndexQueue after the video row has already been added.
                if (upload_handle < 0)
                    throw new IOException("Upload failed: " + path);
                await m_ServiceUploader.EndUploadVideo(upload_handle, video_id, path);
            }
            finally
            {
                m_IsUploading = false;
            }
        }

        /// <summary>
        /// Starts the indexer host when it isn't running and opens a net.tcp channel to it.
        /// </summary>
        static async Task<RemoteVideoIndexer.IVideoIndexer> ConnectIndexer()
        {
            // An opened factory with a channel is reused; a closed or faulted one forces a new
            // connection on the next file.
            if (m_Indexer != null && m_ChannelFactory != null && m_ChannelFactory.State == CommunicationState.Opened)
                return m_Indexer;

            // Timeouts of 30 minutes keep a long capture call from timing out, and size limits
            // raised to int.MaxValue let replies carrying many full images through.
            var binding = new NetTcpBinding(SecurityMode.None)
            {
                ReceiveTimeout = TimeSpan.FromMinutes(30),
                SendTimeout = TimeSpan.FromMinutes(30),
                OpenTimeout = TimeSpan.FromSeconds(30),
                MaxBufferSize = int.MaxValue,
                MaxBufferPoolSize = int.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
            };
            string address = "net.tcp://127.0.0.1:" + m_ImgCapPort + "/" + m_SeparateServiceGuid + "/ImgCap/";

            // The host is started only when no process is tracked or the tracked one has exited,
            // and it is given the same port that the address uses.
            if (m_HostProcess == null || m_HostProcess.HasExited)
            {
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, OperatingSystem.IsWindows() ? "ImgCapHost.exe" : "ImgCapHost");
                if (!File.Exists(exe))
                    throw new FileNotFoundException("The indexer host is missing", exe);
                m_HostProcess = Process.Start(new ProcessStartInfo(exe)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    Arguments = "/port=" + m_ImgCapPort,
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                });
            }

            Exception last = null;
            // CreateChannel does not contact the host, so GetVersion is the probe. Up to 20
            // attempts, 500 ms apart, give a freshly started host about 10 seconds plus call time
            // to start listening before the last error is wrapped and thrown.
            for (int attempt = 0; attempt < 20; attempt++)
            {
                try
                {
                    m_ChannelFactory = new ChannelFactory<RemoteVideoIndexer.IVideoIndexer>(binding, new EndpointAddress(address));
                    m_Indexer = m_ChannelFactory.CreateChannel();
                    m_Indexer.GetVersion();
                    return m_Indexer;
                }
                catch (Exception ex)
                {
                    last = ex;
                    m_ChannelFactory?.Abort();
                    await Task.Delay(500);
                }
            }
            throw new Exception("Failed to connect to the indexer host", last);
        }

        /// <summary>
        /// Ends the indexer host this program started (on close).
        /// </summary>
        public static void EndSeparateIndexingServer()
        {
            // Abort rather than Close, so shutdown does not wait on a channel that may be busy or
            // faulted; errors from it are ignored.
            try { m_ChannelFactory?.Abort(); } catch (Exception) { }
            m_ChannelFactory = null;
            m_Indexer = null;
            KillIndexingProcess();
        }

        public static void KillIndexingProcess()
        {
            try
            {
                if (m_HostProcess != null && !m_HostProcess.HasExited)
                    m_HostProcess.Kill();
            }
            catch (Exception ex)
            {
                Console.WriteLine("KillIndexingProcess: " + ex.Message);
            }
            // The reference is dropped even when Kill failed, so the next ConnectIndexer starts a
            // fresh host.
            m_HostProcess = null;
        }

        #endregion
    }
}
