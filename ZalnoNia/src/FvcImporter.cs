/*
 * Copies the contents of one video catalog service into another: tags with their hierarchy,
 * videos, thumbnails, subtitles, companion and cover images, actors, extended property metadata,
 * playlists, bins, tag groups, archives and face detections. ImportAll is the main path. It builds
 * id maps from source to target as it goes, and later stages use those maps to re-point links, so
 * the stages must run in order. SetupAsync hosts a local catalog service over HTTP and net.tcp,
 * and ShutdownAsync disconnects the source and stops that host. When a server uploader is present,
 * a static BackgroundWorker uploads each new video file while the catalog entry is created, and
 * the import loop waits for it through shared static fields. ImportAllKeywords and ImportAllActors
 * are narrower runs that copy only tags or selected actors.
 */
using System.ComponentModel;
using System.IO;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Threading.Tasks;
using System.Security.Cryptography;
using ZalnoNia.RemoteCatalogService;
using ZalnoNia.RemoteCatalogAdminService;
using ZalnoNia.RemoteCatalogUploadService;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using CoreWCF;
using CoreWCF.Configuration;


namespace ZalnoNia
{
    public class FvcImporter
    {
        /// <summary>
        /// Maps each source actor ID to its target actor ID. ImportAll replaces it with a new map
        /// at the start of each run, and ImportActorIfNotImported fills it. Actor-to-video linking
        /// and the face-detection remap read it, so ImportActorIfNotImported requires ImportAll to
        /// have created it first.
        /// </summary>
        Dictionary<Int64, Int64> m_ActorSourceIdToTargetId = null;
        // Source-side actor embeddings. Populated once per ImportAll run and
        // consulted when copying an actor into the target catalog so the
        // target's face-recognition matcher can find the imported actor
        // without a fresh face extraction pass.
        Dictionary<Int64, ActorFaceEmbeddingEntry> m_SourceActorEmbeddings = null;
        // tracks the id of the thumbnail in this catalog versus the source catalog when it will import a new thumbnail
        Dictionary<Int64, Int64> m_SourceToTargetThumbnailID = null;

        /// <summary>
        /// Snapshot of every target actor, read once at the start of ImportAll and used only for
        /// GUID matching. Actors added during the run are not appended; the source-to-target actor
        /// map is what stops them being imported twice.
        /// </summary>
        Actor[] m_AllTargetActors = null;

        /// <summary>
        /// Assigned by ImportAll for the length of a run and set back to null when the run ends.
        /// </summary>
        public IVideoCatalogService m_TargetVideoCatalog = null;
        /// <summary>
        /// ShutdownAsync clears both source references, and ImportAll always ends by calling
        /// ShutdownAsync, so a source connection must be assigned again before each import.
        /// </summary>
        public IVideoCatalogService m_SourceVideoCatalog = null;
        public IVideoCatalogAdminService m_SourceVideoCatalogAdmin = null;

        /// <summary>
        /// Static host state is shared by every FvcImporter instance, so only one import host
        /// exists per process at a time.
        /// </summary>
        private static EventWaitHandle m_CloseImportHostEvent = null;
        private static bool m_IsServerRunning = false;
        /// <summary>
        /// The net.tcp port the import host listens on; the NetTcp endpoint address in SetupAsync
        /// is built from it too.
        /// </summary>
        private const int IMPORT_NETTCP_PORT = 8133;
        private static WebApplication m_ImportWebApp = null;

        /// <summary>
        /// Upload state is static because the static DoWork handler reads it. The import loop hands
        /// a file to the worker, waits for the completion handler to clear m_VideoBeingUploaded,
        /// and then reads m_UploadVideoHandle.
        /// </summary>
        static private BackgroundWorker BackgroundVideoUploader = null;
        static private VideoFileEntry m_VideoBeingUploaded = null;
        /// <summary>
        /// Handle returned by BeginUploadVideo. Values above zero mean an upload is ready to be
        /// finished with EndUploadVideo; -1 means none was started.
        /// </summary>
        static private int m_UploadVideoHandle = 0;
        /// <summary>
        /// Checked by DoWork only before it begins an upload. Setting it stops a queued upload from
        /// starting but has no effect once BeginUploadVideo is already running.
        /// </summary>
        static private Boolean m_VideoUploadCanceled = false;

        static private ServerUploader m_Serveruploader = null;


        //non static


        private string m_LastError = "";

        /// <summary>
        /// Checked at the top of each iteration of the per-video loop in ImportAll, so a cancel
        /// takes effect between videos and never in the middle of one.
        /// </summary>
        private bool m_CancelImport = false;

        /// <summary>
        /// Counters written only by ImportAllKeywords; each pair holds the Imported and Failed
        /// totals from one ImportTagsWithHierarchy call.
        /// </summary>
        public int m_VideoKeywordsImported = 0;
        public int m_VideoKeywordsFailed = 0;
        public int m_ActorKeywordsImported = 0;
        public int m_ActorKeywordsFailed = 0;


        /// <summary>
        /// Each construction replaces the static worker and subscribes it to this instance's
        /// handlers. The last FvcImporter built therefore owns the progress and completion
        /// callbacks.
        /// </summary>
        public FvcImporter()
        {
            // Progress reporting must be switched on before RunWorkerAsync; otherwise
            // ReportProgress from the uploader throws.
            BackgroundVideoUploader = new BackgroundWorker();

            // Configure the background worker to report progress
            BackgroundVideoUploader.WorkerReportsProgress = true;

            // Set up event handlers
            BackgroundVideoUploader.ProgressChanged += bw_UploadProgress;
            BackgroundVideoUploader.DoWork += bw_VideoUploaderUpdate;
            BackgroundVideoUploader.RunWorkerCompleted += bw_VideoUploaderComplete;
        }

        ~FvcImporter()
        {
        }


        /// <summary>
        /// The reported progress is on a scale of 0 to 1000 and is converted to a percent for the
        /// message. For example, 500 gives (int)(100 * 500 / 1000) = 50, shown as "(50 %)" followed
        /// by the file path.
        /// </summary>
        void bw_UploadProgress(object sender, ProgressChangedEventArgs e)
        {
            int percent = (int)(100.0f * e.ProgressPercentage / 1000.0f);

            string message_string = "("+percent.ToString()+" %)" + m_VideoBeingUploaded.FilePath;

            UpdateUploadProgress(e.ProgressPercentage, 1000, message_string);
        }

        /// <summary>
        /// Runs on a worker thread. It sets the handle to -1 before anything else, so a cancelled
        /// start or a throwing BeginUploadVideo leaves -1 behind for the completion handler and the
        /// import loop to read.
        /// </summary>
        static void bw_VideoUploaderUpdate(object? sender, DoWorkEventArgs e)
        {
            // Sentinel: -1 means "not uploading" so the caller can detect
            // a rejected or skipped upload instead of assuming success.
            m_UploadVideoHandle = -1;

            if (m_VideoUploadCanceled == true)
            {
                return;
            }

            // The argument is the file path passed to RunWorkerAsync by ImportAll.
            string file_path = (string)e.Argument!;

            // The worker is passed along so the uploader can report progress on it, which reaches
            // bw_UploadProgress.
            m_UploadVideoHandle = m_Serveruploader.BeginUploadVideo(file_path, BackgroundVideoUploader);
        }

        // Handler for worker completed
        private void bw_VideoUploaderComplete(object? sender, RunWorkerCompletedEventArgs e)
        {
            // Clearing this is the signal the import loop polls for, so it must happen on every
            // completion path before the status messages are sent.
            m_VideoBeingUploaded = null;

            // A raised cancel flag or a -1 handle both reset the uploader's cancel state. The
            // message depends on the handle: -1 reports a failure, and any other value with the
            // flag raised reports a stop.
            if (m_VideoUploadCanceled == true || m_UploadVideoHandle == -1)
            {
                m_Serveruploader.ResetCancelUpload();

                if (m_UploadVideoHandle == -1)
                {
                    UpdateUploadProgress(0, 100, Application.Current!.TryFindResource("Status_UploadFailedGeneric") as string ?? "Upload Failed");
                }else
                {
                    UpdateUploadProgress(0, 100, Application.Current!.TryFindResource("Status_UploadStopped") as string ?? "Upload Stopped");
                }

                UpdateUploadProgress(0, 100, Application.Current!.TryFindResource("Status_ProgressDone") as string ?? "Done");
            }
            else
            {
                UpdateUploadProgress(0, 100, Application.Current!.TryFindResource("Status_ProgressDone") as string ?? "Done");
            }
        }


        private void UpdateUploadProgress(int current, int max, string message)
        {
        }

        /// <summary>
        /// Result of one tag import pass. Both counters cover source tags only, so Imported +
        /// Failed equals the number of source tags processed.
        /// </summary>
        private class TagImportResult
        {
            /// <summary>Source to target tag id for each imported source tag (existing or freshly created). Consumers do not need to distinguish newly created tags from dedup matches — both get mapped the same way.</summary>
            public Dictionary<Int64, Int64> SourceToTargetID = new Dictionary<Int64, Int64>();
            /// <summary>
            /// Counts source tags that were matched by name to an existing target tag as well as
            /// tags that were newly created.
            /// </summary>
            public int Imported = 0;
            public int Failed = 0;
        }

        /// <summary>
        /// Builds and starts an ASP.NET Core host serving VideoCatalogService over CoreWCF, all
        /// inside Task.Run so the blocking StartAsync wait does not run on the caller's thread. It
        /// returns false after shutting down and showing a dialog if any step throws, and true once
        /// the host has started.
        /// </summary>
        public async Task<Boolean> SetupAsync(String source_catalog_path, String password)
        {
            // An auto-reset event that starts unsignalled; ShutdownAsync signals it and then drops
            // it.
            m_CloseImportHostEvent = new EventWaitHandle(false, EventResetMode.AutoReset);

            try
            {
                await Task.Run(() =>
                {
                    // Use the settings directory as content root, falling back
                    // to the executable's directory.
                    String vc_directory = System.IO.Path.GetDirectoryName(GlobalSettings.m_SettingsPath);
                    // A settings path with no directory part, or one whose directory does not
                    // exist, falls back to the executable's base directory as the content root.
                    if (String.IsNullOrEmpty(vc_directory) || Directory.Exists(vc_directory) == false)
                    {
                        vc_directory = AppDomain.CurrentDomain.BaseDirectory;
                    }

                    var web_app_builder = WebApplication.CreateBuilder(new WebApplicationOptions
                    {
                        ContentRootPath = vc_directory,
                        Args            = Array.Empty<String>()
                    });

                    // Sets up the Kestrel net.tcp listener on the same port as the NetTcp endpoint
                    // address added below.
                    web_app_builder.WebHost.UseNetTcp(IMPORT_NETTCP_PORT);

                    // The catalog service is registered as a singleton, so every request on both
                    // endpoints shares one service instance.
                    web_app_builder.Services
                        .AddServiceModelServices()
                        .AddServiceModelMetadata()
                        .AddSingleton<global::VideoCatalogService.IVideoCatalogService, global::VideoCatalogService.VideoCatalogService>();

                    m_ImportWebApp = web_app_builder.Build();

                    m_ImportWebApp.UseServiceModel(builder =>
                    {
                        builder.AddService<global::VideoCatalogService.VideoCatalogService>(serviceOptions =>
                        {
                            // Exception details are included in faults, so server-side error
                            // messages reach the client in fault replies.
                            serviceOptions.DebugBehavior.IncludeExceptionDetailInFaults = true;
                        });
                        // A text-encoded HTTP endpoint with no security. The receive limit of
                        // 2147483647 is Int32.MaxValue, so message size is effectively unbounded.
                        builder.AddServiceEndpoint<global::VideoCatalogService.VideoCatalogService, global::VideoCatalogService.IVideoCatalogService>(
                            new BasicHttpBinding
                            {
                                MessageEncoding = WSMessageEncoding.Text,
                                MaxReceivedMessageSize = 2147483647,
                                Security = { Mode = BasicHttpSecurityMode.None }
                            },
                            "/VideoCatalogService.svc");
                        // A net.tcp endpoint bound to the loopback address, using transport
                        // security.
                        builder.AddServiceEndpoint<global::VideoCatalogService.VideoCatalogService, global::VideoCatalogService.IVideoCatalogService>(
                            new NetTcpBinding
                            {
                                MaxReceivedMessageSize = 2147483647,
                                Security = { Mode = SecurityMode.Transport }
                            },
                            $"net.tcp://127.0.0.1:{IMPORT_NETTCP_PORT}/");
                    });

                    // Blocks inside the Task.Run delegate until the host has started, so any
                    // startup failure surfaces as an exception caught below.
                    m_ImportWebApp.StartAsync().GetAwaiter().GetResult();
                });
            }
            catch (Exception e)
            {
                // Tears down any partly built host and the source connection before reporting the
                // failure.
                await ShutdownAsync();

                String title = Application.Current!.TryFindResource("Dialog_LocalConnectionFailed_Title") as String ?? "Local connection failed";
                String msg_prefix = Application.Current!.TryFindResource("Dialog_LocalServerConnectionFailed_Message") as String ?? "Failed to connect to localserver: ";
                FvcDialog fvc_dlg = new FvcDialog(title, msg_prefix + e.Message);
                fvc_dlg.ShowDialog();
                return false;
            }

            return true;
        }

        public IVideoCatalogService? GetSourceCatalog()
        {
            return m_SourceVideoCatalog;
        }

        /// <summary>
        /// Stops in three steps: disconnect the source admin service, signal the close event, and
        /// stop the web host with a ten-second timeout. Every step is guarded by a null check, so
        /// repeated calls are harmless.
        /// </summary>
        public async Task ShutdownAsync()
        {
            // Null the catalog refs first so no further calls go through them
            // once the admin connection is disconnected.
            IVideoCatalogAdminService? admin_catalog = m_SourceVideoCatalogAdmin;
            m_SourceVideoCatalogAdmin = null;
            m_SourceVideoCatalog = null;

            if (admin_catalog != null)
            {
                await Task.Run(() =>
                {
                    // Disconnect runs on the thread pool and any exception from it is swallowed,
                    // so a dropped link cannot stop the rest of the shutdown.
                    try { admin_catalog.Disconnect(); }
                    catch (Exception) { }
                });
            }

            if (m_CloseImportHostEvent != null)
            {
                m_CloseImportHostEvent.Set();
                m_CloseImportHostEvent = null;
            }

            // Stop the import host so its ports are released for the next import.
            if (m_ImportWebApp != null)
            {
                // The field is cleared before the stop is awaited, so a concurrent SetupAsync or
                // ShutdownAsync cannot stop the same host twice.
                var old_app = m_ImportWebApp;
                m_ImportWebApp = null;
                try
                {
                    // StopAsync gets ten seconds to stop gracefully before the token cancels it.
                    using (var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(10)))
                    {
                        await old_app.StopAsync(cts.Token);
                    }
                }
                catch (Exception) { /* already gone, or shutdown timeout; nothing actionable */ }

                m_IsServerRunning = false;
            }
        }


        public String GetLastError()
        {
            return m_LastError;
        }

        /// <summary>
        /// Hashes the whole file with SHA-256 and returns the digest as 64 uppercase hex characters
        /// without dashes. BitConverter produces "AB-CD-…" and the Replace call strips the
        /// separators. It throws if the file cannot be opened.
        /// </summary>
        private static string GetChecksum(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                var sha = new SHA256Managed();
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", String.Empty);
            }
        }


        /// <summary>
        /// Raises both flags. The upload flag stops a queued background upload from starting, and
        /// the import flag ends ImportAll at the next video boundary.
        /// </summary>
        public void CancelImport()
        {
            m_VideoUploadCanceled = true;
            m_CancelImport = true;
        }

        /// <summary>
        /// Runs the full import in stages, and each later stage uses the id maps built by earlier
        /// ones: actor tags, videos (with their tags, thumbnails, subtitles, images and actors),
        /// extended property metadata, actors not linked to any video, playlists, bins, tag groups,
        /// archives, and face detections. Any uncaught exception marks the whole run failed.
        /// Playlist, bin, tag group, archive and face-detection failures are reported and the run
        /// continues. The source connection is shut down when the run ends.
        /// </summary>
        public async Task ImportAll(IVideoCatalogService target_catalog, IVideoCatalogUploadService target_upload, IFvcImportUpdateCallback status_update)
        {
            m_LastError = "";

            try
            {
                m_TargetVideoCatalog = target_catalog;
                m_CancelImport = false;

                // The target actor list is read once here for GUID matching in
                // ImportActorIfNotImported.
                m_AllTargetActors = await m_TargetVideoCatalog.GetActorsAsync(null, "", "", true);

                // A new uploader is made per run only when an upload service is given. Every later
                // branch on m_Serveruploader chooses between uploading file content and sending
                // local or cloud paths.
                m_Serveruploader = null;
                if (target_upload != null)
                {
                    m_Serveruploader = new ServerUploader(target_upload, status_update);
                }

                // Fresh maps per run, so ids from an earlier import never leak into this one.
                m_ActorSourceIdToTargetId = new Dictionary<Int64, Int64>();
                m_SourceToTargetThumbnailID = new Dictionary<Int64, Int64>();
                // Pull all source-side embeddings up front. Failing this call
                // is non-fatal — actors are then imported without their embeddings.
                m_SourceActorEmbeddings = new Dictionary<Int64, ActorFaceEmbeddingEntry>();
                // Embeddings are keyed by source actor ID. If the same ID appears twice, the later
                // entry wins.
                try
                {
                    var src_list = await ActorEmbeddings.GetAllAsync(m_SourceVideoCatalog);
                    if (src_list != null)
                    {
                        foreach (var emb in src_list)
                        {
                            m_SourceActorEmbeddings[emb.ActorID] = emb;
                        }
                    }
                }
                catch (Exception) { /* source GetAll failure never blocks import */ }

                // ----------------------------
                // import the tag list
                // ----------------------------
                await ImportTagsWithHierarchy(
                    () => m_SourceVideoCatalog.GetAllActorTagsAsync(),
                    () => m_TargetVideoCatalog.GetAllActorTagsAsync(),
                    tag => m_TargetVideoCatalog.CreateActorTagAsync(tag),
                    (tag_id, parent_id) => m_TargetVideoCatalog.SetActorTagPropertyAsync(tag_id, "TagParentID", parent_id.ToString()));

                // get the videos and put their path in multiple formats into a HashSet so we can compare
                VideoQuery video_query = new VideoQuery();
                // An empty query returns the source videos. Paths are converted from cloud form to
                // local form so they can be compared with target paths and opened for hashing.
                VideoFileEntry[] all_source_videos = await m_SourceVideoCatalog.SearchVideosAsync(video_query);
                foreach (var sv in all_source_videos)
                    sv.FilePath = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(sv.FilePath, false);

                // The progress range is sized to the number of source videos plus three. For
                // example, 10 source videos give a maximum of 13.
                status_update.InitProgress(1, all_source_videos.Length + 3);

                VideoQuery target_video_query = new VideoQuery();
                // Target paths get the same conversion so the case-insensitive path comparison
                // below compares like with like.
                VideoFileEntry[] all_target_videos = await m_TargetVideoCatalog.SearchVideosAsync(target_video_query);
                if (all_target_videos != null)
                    foreach (var tv in all_target_videos)
                        tv.FilePath = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(tv.FilePath, false);


                status_update.ProgressUpdate();

                // start with the set of source actors and remove actors as they are imported, after this we will have a list of
                // actors not pinned to any video and import them
                Actor[] all_source_actors = await m_SourceVideoCatalog.GetActorsAsync(null, "", "", false);
                // Holds every source actor ID. Actors linked to an imported video are removed from
                // it, and whatever remains is imported after the video loop.
                System.Collections.Generic.List<Int64> actors_left_to_import = new System.Collections.Generic.List<Int64>();
                foreach (var a in all_source_actors)
                {
                    actors_left_to_import.Add(a.ID);
                }



                // ----------------------------
                // import the tag list
                // ----------------------------
                var tag_import_result = await ImportTagsWithHierarchy(
                    () => m_SourceVideoCatalog.GetAllVideoTagsAsync(),
                    () => m_TargetVideoCatalog.GetAllVideoTagsAsync(),
                    tag => m_TargetVideoCatalog.CreateVideoTagAsync(tag),
                    (tag_id, parent_id) => m_TargetVideoCatalog.SetVideoTagPropertyAsync(tag_id, "TagParentID", parent_id.ToString()));
                // Maps source video tag IDs to target IDs. Tagging videos, tagging thumbnails and
                // filling tag groups all use it.
                Dictionary<Int64, Int64> source_to_target_tagid = tag_import_result.SourceToTargetID;

                // ----------------------------
                // import the videos
                // ----------------------------
                Dictionary<Int64, Int64> SourceToTargetVideoID = new Dictionary<long, long> ();
                // Collects every extended property name seen on imported videos and thumbnails, so
                // their metadata can be copied once after the loop.
                var AllExtendedPropertyName = new System.Collections.Generic.HashSet <string>();
                if (all_source_videos != null)
                {
                    foreach (VideoFileEntry source_video in all_source_videos)
                    {
                        // Cancelling shuts down and returns right away. Neither HasSucceeded nor
                        // HasFailed is sent on this path, and the StatusUpdate call is the only
                        // notice the caller gets.
                        if (m_CancelImport == true)
                        {
                            status_update.StatusUpdate(Application.Current.TryFindResource("Status_ImportCancelled") as string ?? "Import cancelled");
                            await ShutdownAsync();
                            return;
                        }

                        status_update.ProgressUpdate();

                        string checksum = "";
                        // A checksum already stored in the source catalog is used without hashing.
                        // The existence check, and the skip for a missing file, apply only when
                        // there is no stored checksum to fall back on.
                        if (source_video.SHA256 != "" && source_video.SHA256 != null)
                        {
                            checksum = source_video.SHA256;
                        }
                        else
                        {
                            FileInfo fi_source = new FileInfo(source_video.FilePath);
                            if (fi_source.Exists == true)
                            {
                                try
                                {
                                    String attempting_checksum = Application.Current.TryFindResource("Status_ImportingFile") as string ?? "Importing {0}";
                                    status_update.StatusUpdate(string.Format(attempting_checksum, source_video.FilePath));
                                    // Hashing runs on the thread pool so large files do not block
                                    // the caller. If it throws, checksum stays empty and the video
                                    // is still processed.
                                    checksum = await Task.Run(() => GetChecksum(source_video.FilePath));
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine("Failed to calculate checksum for " + source_video.FilePath + "\n" + e.Message);
                                }
                            }
                            else
                            {
                                var not_found_status = Application.Current.TryFindResource("Status_SourceNotFound") as string ?? "Source not found {0}";
                                status_update.StatusUpdate(string.Format(not_found_status, source_video.FilePath));
                                // A missing source file with no stored checksum is skipped
                                // entirely: it gets no target entry and no id mapping.
                                continue;
                            }
                        }

                        // it is important to figure out if the video is already in the target catalog, this is achieved by comparing
                        // the path and the checksum.
                        Boolean video_is_imported = false;
                        // A source video counts as already present when a target entry has the
                        // same path (ignoring case) or the same SHA-256. Target IDs found this way
                        // still go into SourceToTargetVideoID, so later stages such as archives
                        // and bins include those videos.
                        if (all_target_videos != null)
                        {
                            foreach (VideoFileEntry target_entry in all_target_videos)
                            {
                                if (string.Equals(target_entry.FilePath, source_video.FilePath, StringComparison.OrdinalIgnoreCase) == true)
                                {
                                    SourceToTargetVideoID.Add(source_video.ID, target_entry.ID);

                                    video_is_imported = true;

                                    break;
                                }

                                // A missing target checksum is computed once and stored on the
                                // in-memory target entry. Later source videos compare against the
                                // cached value without hashing the file again.
                                if (target_entry.SHA256 == "" || target_entry.SHA256 == null)
                                {
                                    FileInfo fi = new FileInfo(target_entry.FilePath);
                                    if (fi.Exists == true)
                                    {
                                        try
                                        {
                                            target_entry.SHA256 = await Task.Run(() => GetChecksum(target_entry.FilePath));

                                        }
                                        catch (Exception e)
                                        {
                                            Console.WriteLine("Failed to calculate checksum for " + target_entry.FilePath + "\n" + e.Message);
                                        }
                                    }
                                }
                                // This is an ordinal, case-sensitive comparison between the
                                // target's stored or computed hash and the source checksum.
                                if (target_entry.SHA256 == checksum)
                                {
                                    SourceToTargetVideoID.Add(source_video.ID, target_entry.ID);

                                    video_is_imported = true;

                                    break;
                                }
                            }
                        }

                        if (video_is_imported == true)
                        {
                            var skipped_status = Application.Current.TryFindResource("Status_SkippedAlreadyInTarget") as string ?? "Skipped {0} video already in target catalog";
                            status_update.StatusUpdate(string.Format(skipped_status, source_video.FilePath));
                        }
                        else
                        {
                            // The background upload starts before the catalog entry is created, so
                            // the file transfer runs while the metadata calls below are in
                            // progress.
                            if (m_Serveruploader != null)
                            {
                                var upload_status = Application.Current.TryFindResource("Status_UploadingForUpload") as string ?? "Uploading {0} for upload";
                                status_update.StatusUpdate(string.Format(upload_status, source_video.FilePath));
                                m_VideoBeingUploaded = source_video;
                                m_UploadVideoHandle = 0;
                                m_VideoUploadCanceled = false;
                                // RunWorkerAsync throws if the worker is still busy. The wait
                                // loops below, which run after every upload attempt, keep that
                                // from happening on the next video.
                                BackgroundVideoUploader.RunWorkerAsync(m_VideoBeingUploaded.FilePath);
                            }
                            // The source thumbnail image is passed to AddVideoAsync below, which
                            // may receive null if the source has no image.
                            byte[]? video_thumbnail = await m_SourceVideoCatalog.GetVideoFileImageAsync(source_video.ID);
                            string path_to_send = source_video.FilePath;

                            // Convert to cloud path format before storing in target catalog
                            if (m_Serveruploader != null)
                            {
                                // When uploading, the target entry's path is the file checksum.
                                // Otherwise the local path is converted back to cloud form before
                                // it is stored.
                                path_to_send = checksum;
                            }
                            else
                            {
                                path_to_send = CloudStorage.m_GlobalCloudStorage.ConvertToCloudPath(path_to_send);
                            }
                            Int64 target_video_id = await m_TargetVideoCatalog.AddVideoAsync(path_to_send,
                                                                                source_video.Title,
                                                                                source_video.LengthSeconds,
                                                                                source_video.Description,
                                                                                source_video.Genre,
                                                                                source_video.Rating,
                                                                                source_video.Link,
                                                                                video_thumbnail!,
                                                                                source_video.FileSize,
                                                                                source_video.Encrypted,
                                                                                source_video.IV);
                            // A return value of -1 means the target rejected the entry. The
                            // pending upload is stopped and cancelled, and no mapping is recorded,
                            // so later stages skip this video.
                            if (target_video_id == -1)
                            {
                                var fail_status = Application.Current.TryFindResource("Error_FailedToAddFile") as string ?? "Failed to add {0}";
                                status_update.ErrorUpdate(string.Format(fail_status, source_video.FilePath));
                                m_VideoUploadCanceled = true;
                                // Each one-second await yields so the worker's completion handler
                                // can run and clear m_VideoBeingUploaded; the loop ends once it
                                // has.
                                while (m_VideoBeingUploaded != null)
                                {
                                    await Task.Delay(1000);
                                }

                                if (m_Serveruploader != null)
                                {
                                    await m_Serveruploader.CancelUpload(source_video.FilePath);
                                }
                            }
                            else
                            {
                                // Recorded before any follow-up calls, so if they fail the video
                                // is still known to later stages such as playlists and archives.
                                SourceToTargetVideoID.Add(source_video.ID, target_video_id);

                                // it's important to set the checksum since we will use this for comparison later, some catalog
                                // versions do not store the checksum
                                await m_TargetVideoCatalog.SetVideoPropertyAsync(target_video_id, "SHA256", checksum);

                                if (m_Serveruploader != null)
                                {
                                    // Raising the flag here stops a worker that has not started
                                    // yet from beginning an upload. Once the completion handler
                                    // clears m_VideoBeingUploaded, the handle is either a positive
                                    // handle or -1.
                                    m_VideoUploadCanceled = true;
                                    while (m_VideoBeingUploaded != null)
                                    {
                                        await Task.Delay(1000);
                                    }

                                    if (m_UploadVideoHandle > 0)
                                    {
                                        var adding_status = Application.Current.TryFindResource("Status_AddingAs") as string ?? "Adding {0} as {1}";
                                        status_update.StatusUpdate(string.Format(adding_status, source_video.FilePath, target_video_id));
                                        // Finishes the upload and ties the transferred file to the
                                        // newly created target video.
                                        await m_Serveruploader.EndUploadVideo(m_UploadVideoHandle, target_video_id, source_video.FilePath);
                                        var uploaded_status = Application.Current.TryFindResource("Status_Uploaded") as string ?? "Uploaded {0}";
                                        status_update.StatusUpdate(string.Format(uploaded_status, source_video.FilePath));
                                    }
                                    else
                                    {
                                        var upload_fail_status = Application.Current.TryFindResource("Status_UploadFailed") as string ?? "Upload failed {0}";
                                        status_update.StatusUpdate(string.Format(upload_fail_status, source_video.FilePath));
                                    }
                                }
                                else
                                {
                                    var added_status = Application.Current.TryFindResource("Status_Added") as string ?? "Added {0}";
                                    status_update.ErrorUpdate(string.Format(added_status, source_video.FilePath));
                                }

                                // tag the video
                                long[] selected_videos = new long[1];
                                selected_videos[0] = source_video.ID;
                                TagInstance[] tags_for_video = await m_SourceVideoCatalog.GetTagsForVideosAsync(selected_videos);

                                // A tag with a positive confidence and a mapped target ID is
                                // copied by ID with its confidence. Any other tag is applied by
                                // name, which leaves the target to resolve or create the tag.
                                foreach(var tag_instance in tags_for_video)
                                {
                                    if (tag_instance.Confidence > 0 && source_to_target_tagid.TryGetValue(tag_instance.TagID, out Int64 target_tag_id) == true)
                                    {
                                        await m_TargetVideoCatalog.TagVideoWithConfidenceAsync(target_video_id, target_tag_id, tag_instance.Confidence);
                                    }
                                    else
                                    {
                                        await m_TargetVideoCatalog.TagVideoAsync(target_video_id, tag_instance.Name);
                                    }
                                }

                                // get the extended properties
                                ExtendedProperty[] extended_video_properties = await m_SourceVideoCatalog.GetVideoFileExtendedPropertyAsync(source_video.ID);
                                foreach (ExtendedProperty extended_video_property in extended_video_properties)
                                {
                                    await m_TargetVideoCatalog.SetVideoFileExtendedPropertyAsync(target_video_id, extended_video_property.Property, extended_video_property.Value);

                                    AllExtendedPropertyName.Add(extended_video_property.Property);
                                }

                                //start by importign any thumbnails that are associated with this video
                                long[] selected_thumbs = new long[1];
                                Int64[] thumbnail_ids = await m_SourceVideoCatalog.GetThumbnailsIDsForVideoAsync(source_video.ID);
                                foreach (Int64 thumbnail_id in thumbnail_ids)
                                {
                                    ThumbnailEntry thumbnail_entry = await m_SourceVideoCatalog.GetThumbnailAsync(thumbnail_id);
                                    // The copied thumbnail entry is re-pointed at the target video
                                    // before it is added.
                                    thumbnail_entry.VideoFileID = target_video_id;

                                    selected_thumbs[0] = thumbnail_id;

                                    TagInstance[] tags_for_thumbnail = await m_SourceVideoCatalog.GetTagsForThumbsAsync(selected_thumbs);
                                    // The thumbnail's tag names are joined into one keyword
                                    // string. For example, tags "beach" and "sunset" give "beach,
                                    // sunset".
                                    String keyword_string = "";
                                    foreach (TagInstance tag in tags_for_thumbnail)
                                    {
                                        if (keyword_string != "")
                                        {
                                            keyword_string += ", ";
                                        }
                                        keyword_string += tag.Name;
                                    }
                                    thumbnail_entry.Keyword = keyword_string;

                                    Int64 target_thumbnail_id = await m_TargetVideoCatalog.AddGetVideoThumbnailAsync(thumbnail_entry);

                                    // store the thumbnail id so we can tag objects to it later when we import tags for each image
                                    m_SourceToTargetThumbnailID[thumbnail_id] = target_thumbnail_id;

                                    //ok now migrate the thumbnail extended properties
                                    ExtendedProperty[] extended_thumbnail_properties = await m_SourceVideoCatalog.GetThumbnailExtendedPropertyAsync(thumbnail_id);
                                    foreach (var extended_thumbnail_property in extended_thumbnail_properties)
                                    {
                                        await m_TargetVideoCatalog.SetThumbnailExtendedPropertyAsync(target_thumbnail_id, extended_thumbnail_property.Property, extended_thumbnail_property.Value);

                                        AllExtendedPropertyName.Add(extended_thumbnail_property.Property);
                                    }

                                    //tag the thumbnail appropriately
                                    foreach (var tag_instance in tags_for_thumbnail)
                                    {
                                        if (tag_instance.Confidence > 0 && source_to_target_tagid.TryGetValue(tag_instance.TagID, out Int64 target_tag_id) == true)
                                        {
                                            await m_TargetVideoCatalog.TagThumbnailWithConfidenceAsync(target_thumbnail_id, target_tag_id, tag_instance.Confidence);
                                        }
                                    }

                                    // Migrate scene classifications for this thumbnail
                                    try
                                    {
                                        var scene_classifications = await m_SourceVideoCatalog.GetSceneClassificationsAsync(thumbnail_id);
                                        if (scene_classifications != null)
                                        {
                                            foreach (var sc in scene_classifications)
                                            {
                                                await m_TargetVideoCatalog.SaveSceneClassificationAsync(
                                                    target_thumbnail_id,
                                                    sc.Label,
                                                    sc.Confidence,
                                                    sc.ModelName,
                                                    sc.ClassificationType,
                                                    sc.BoundingBox);
                                            }
                                        }
                                    }
                                    catch (Exception) { /* scene classifications won't exist for all thumbnails */ }
                                }

                                // Migrate subtitles
                                try
                                {
                                    var subtitles = await m_SourceVideoCatalog.GetAllSubtitlesAsync(source_video.ID);
                                    if (subtitles != null)
                                    {
                                        foreach (var subtitle in subtitles)
                                        {
                                            // An ID of -1 marks the subtitle as new, so the target
                                            // creates a record instead of updating an existing
                                            // one, and the video link is changed to the target
                                            // video.
                                            subtitle.ID = -1; // new target id
                                            subtitle.VideoFileID = target_video_id;
                                            await m_TargetVideoCatalog.SetSubtitleAsync(subtitle);
                                        }
                                    }
                                }
                                catch (Exception) { /* subtitles won't exist for all videos */ }

                                // now add any images associated with the video
                                Dictionary<Int64, Int64> source_to_target_imageid = new Dictionary<Int64, Int64>();
                                try
                                {
                                    VideoCompanionImage[] videos_companion_images = await m_SourceVideoCatalog.GetVideoCompanionImagesAsync(source_video.ID);
                                    foreach (VideoCompanionImage companion_image in videos_companion_images)
                                    {
                                        // The target ID stays -1 when BeginUploadImage returns
                                        // false. The image is still recorded in the map with -1 as
                                        // its target ID.
                                        Int64 target_image_id = -1;
                                        if (m_Serveruploader != null)
                                        {
                                            if (m_Serveruploader.BeginUploadImage(companion_image.Path) == true)
                                            {
                                                target_image_id = await m_Serveruploader.EndUploadImage(target_video_id, companion_image.Path);
                                            }
                                        }
                                        else
                                        {
                                            target_image_id = await m_TargetVideoCatalog.AddCompanionImageAsync(target_video_id, companion_image.Path, "");
                                        }
                                        source_to_target_imageid.Add(companion_image.ImageID, target_image_id);
                                    }

                                    CoverImage cover_images = await m_SourceVideoCatalog.GetCoverImagesForVideoAsync(source_video.ID);

                                    Int32 front_cover_id = -1;
                                    // A cover ID of -1 means no cover. Any other ID must be in the
                                    // map, or the indexer throws and the catch below skips setting
                                    // covers for this video.
                                    if (cover_images.FrontCoverCompanionID != -1)
                                    {
                                        front_cover_id = (Int32)source_to_target_imageid[cover_images.FrontCoverCompanionID];
                                    }

                                    Int32 back_cover_id = -1;
                                    if (cover_images.BackCoverCompanionID != -1)
                                    {
                                        back_cover_id = (Int32)source_to_target_imageid[cover_images.BackCoverCompanionID];
                                    }

                                    await m_TargetVideoCatalog.SetCoverImagesAsync(target_video_id, front_cover_id, back_cover_id);
                                }
                                catch (Exception e)
                                {
                                    // Companion image and cover failures are written only to the
                                    // console, so the import carries on with this video's actors.
                                    Console.WriteLine("Failed:" + e.Message);;
                                }

                                // now import the actors associated with this video
                                Actor[] actors_in_video = await m_SourceVideoCatalog.GetActorsForVideoAsync(source_video.ID, false);
                                foreach (Actor actor_in_video in actors_in_video)
                                {
                                    // Imports the actor the first time it is seen and reuses the
                                    // stored target ID after that, so an actor who appears in many
                                    // videos is created only once.
                                    await ImportActorIfNotImported(actor_in_video);

                                    actors_left_to_import.Remove(actor_in_video.ID);

                                    // The target ID used here is the one just added to the map by
                                    // ImportActorIfNotImported.
                                    await m_TargetVideoCatalog.AddActorToVideoAsync(target_video_id, m_ActorSourceIdToTargetId[actor_in_video.ID]);
                                }

                            }

                        }

                    }

                    status_update.ProgressUpdate();


                    // Import extended properties ---------------------------
                    status_update.StatusUpdate(Application.Current.TryFindResource("Status_ImportExtendedProperties") as string ?? "Import extended properties");

                    // Metadata is copied once for each property name collected from every imported
                    // video and thumbnail, not once per occurrence.
                    foreach (var extended_property_name in    AllExtendedPropertyName)
                    {
                        String property_name = extended_property_name;
                        PropertyMeta[] property_meta = await m_SourceVideoCatalog.GetPropertyMetaAsync(property_name);
                        foreach (PropertyMeta aspect in property_meta)
                        {
                            await m_TargetVideoCatalog.SetPropertyMetaAsync(property_name, aspect.Aspect, aspect.Value);
                        }
                    }

                    status_update.ProgressUpdate();

                    // Import actors that are not pinned to any video
                    status_update.StatusUpdate(Application.Current.TryFindResource("Status_ImportActors") as string ?? "Import actors");
                    // The inner search finds the Actor object for each leftover ID. Actors already
                    // imported through a video were removed from the list earlier, and
                    // ImportActorIfNotImported would skip them anyway.
                    foreach (Int64 actor_id in actors_left_to_import)
                    {
                        foreach (Actor actor in all_source_actors)
                        {
                            if (actor_id == actor.ID)
                            {
                                await ImportActorIfNotImported(actor);
                                break;
                            }
                        }
                    }

                    status_update.ProgressUpdate();

                    // Migrate playlists
                    status_update.StatusUpdate(Application.Current.TryFindResource("Status_ImportPlaylists") as string ?? "Import playlists");
                    try
                    {
                        var all_playlists = await m_SourceVideoCatalog.GetAllVideoPlaylistsAsync();
                        foreach (VideoPlaylist playlist in all_playlists)
                        {
                            // Each source playlist creates a new target playlist, even if one with
                            // the same name already exists.
                            Int64 target_playlist_id = await m_TargetVideoCatalog.CreateVideoPlaylistAsync(playlist.Name);

                            // Get clips in this playlist from source
                            int[] clip_ids = await m_SourceVideoCatalog.GetPlaylistClipIDsAsync(playlist.ID);
                            // Clips whose video has no target mapping are left out, and positions
                            // stay contiguous. For example, clips 5, 6 and 7 where clip 6's video
                            // is unmapped end up at positions 0 and 1.
                            if (clip_ids != null)
                            {
                                int target_position = 0;
                                foreach (int clip_id in clip_ids)
                                {
                                    VideoClip clip = await m_SourceVideoCatalog.GetVideoClipAsync(clip_id);
                                    if (clip != null && SourceToTargetVideoID.TryGetValue(clip.VideoFileID, out Int64 target_video_id))
                                    {
                                        clip.VideoFileID = target_video_id;
                                        // The clip is stored as a new target clip linked to the
                                        // target video, and the returned ID is what goes into the
                                        // playlist.
                                        clip.ID = -1; // new target clip
                                        int target_clip_id = await m_TargetVideoCatalog.SetVideoClipAsync(clip);
                                        await m_TargetVideoCatalog.SetClipToPlaylistAsync(target_playlist_id, target_position++, target_clip_id);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        status_update.ErrorUpdate("Playlist import failed: " + e.Message);
                    }

                    status_update.ProgressUpdate();

                    // Migrate bins
                    status_update.StatusUpdate(Application.Current.TryFindResource("Status_ImportBins") as string ?? "Import Bins");
                    try
                    {
                        // Despite its name, this dictionary maps source bin IDs to target bin IDs
                        // for this stage.
                        Dictionary<Int64, Int64> source_to_target_imageid = new Dictionary<long, long>();
                        Bin[] all_bins = await m_SourceVideoCatalog.GetAllBinsAsync();
                        foreach (Bin a_bin in all_bins)
                        {
                            // Every bin is created with parent -1 at first, because its parent bin
                            // may not exist in the target yet.
                            Bin target_bin = await m_TargetVideoCatalog.CreateBinAsync(a_bin.Label, -1, a_bin.Color, a_bin.Query);
                            source_to_target_imageid.Add(a_bin.BinID, target_bin.BinID);
                        }

                        // resolve parent bins
                        foreach (Bin a_bin in all_bins)
                        {
                            if (a_bin.ParentID != -1)
                            {
                                // The first lookup gives the bin's own target ID and the second
                                // its parent's target ID. The parent link is set only when both
                                // bins were created.
                                if (source_to_target_imageid.TryGetValue(a_bin.BinID, out long source_bin_id) && source_to_target_imageid.TryGetValue(a_bin.ParentID, out long target_bin_id))
                                {
                                    await m_TargetVideoCatalog.SetBinPropertyAsync(source_bin_id, "Parent", target_bin_id.ToString());
                                }
                            }
                        }

                        // add videos to bins
                        foreach (Bin a_bin in all_bins)
                        {
                            // Only videos with a target mapping are added, so skipped or failed
                            // videos are left out of their bins.
                            if (source_to_target_imageid.TryGetValue(a_bin.BinID, out long target_bin_id))
                            {
                                VideoFileEntry[]? bin_videos = await m_SourceVideoCatalog.GetVideosInBinAsync(a_bin.BinID);
                                if (bin_videos != null)
                                {
                                    foreach (VideoFileEntry bin_video in bin_videos)
                                    {
                                        if (SourceToTargetVideoID.TryGetValue(bin_video.ID, out Int64 target_vid_id))
                                        {
                                            await m_TargetVideoCatalog.AddVideoToBinAsync(target_vid_id, target_bin_id);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        status_update.ErrorUpdate("Bin import failed: " + e.Message);
                    }

                    status_update.ProgressUpdate();

                    // Migrate tag groups
                    status_update.StatusUpdate(Application.Current.TryFindResource("Status_ImportTagGroups") as string ?? "Import Tag Groups");
                    try
                    {
                        // Maps source tag group IDs to target group IDs for this stage.
                        Dictionary<Int64, Int64> source_to_target_imageid = new Dictionary<long, long>();
                        TagGroup[] all_groups = await m_SourceVideoCatalog.GetAllTagGroupsAsync();
                        foreach (TagGroup a_group in all_groups)
                        {
                            Int64 target_group_id = await m_TargetVideoCatalog.CreateTagGroupAsync(a_group.Name);
                            source_to_target_imageid.Add(a_group.GroupID, target_group_id);

                            // Only video tags that have a target mapping are added to the new
                            // group.
                            Tag[] video_tags_in_group = await m_SourceVideoCatalog.GetVideoTagsInGroupAsync(a_group.GroupID);
                            foreach (Tag tag in video_tags_in_group)
                            {
                                if (source_to_target_tagid.TryGetValue(tag.TagID, out Int64 target_tag_id))
                                {
                                    await m_TargetVideoCatalog.AddVideoTagToGroupAsync(target_tag_id, target_group_id);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        status_update.ErrorUpdate("Tag group import failed: " + e.Message);
                    }

                    status_update.ProgressUpdate();

                    // Migrate archives
                    status_update.StatusUpdate(Application.Current.TryFindResource("Status_ImportArchives") as string ?? "Import archives");
                    try
                    {
                        Dictionary<Int32, Int32> archive_source_to_target_id = new Dictionary<Int32, Int32>();
                        Archive[]? all_archives = await m_SourceVideoCatalog.GetArchivesAsync();
                        if (all_archives != null)
                        {
                            foreach (Archive a in all_archives)
                            {
                                // A return value of -1 means the archive was not created, and
                                // videos assigned to it are not archived in the target.
                                Int32 target_archive_id = await m_TargetVideoCatalog.CreateArchiveMediaAsync(a.Title, a.Description, a.DeviceID, a.DeviceRoot);
                                if (target_archive_id != -1)
                                {
                                    archive_source_to_target_id[a.ID] = target_archive_id;
                                }
                            }

                            // archive all imported videos
                            foreach (var vid_kvp in SourceToTargetVideoID)
                            {
                                Int32[]? video_archive_ids = await m_SourceVideoCatalog.GetArchivesForVideoAsync(vid_kvp.Key);
                                if (video_archive_ids != null)
                                {
                                    foreach (Int32 src_archive_id in video_archive_ids)
                                    {
                                        if (archive_source_to_target_id.TryGetValue(src_archive_id, out Int32 tgt_archive_id))
                                        {
                                            await m_TargetVideoCatalog.ArchiveVideoAsync(vid_kvp.Value, tgt_archive_id);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        status_update.ErrorUpdate("Archive import failed: " + e.Message);
                    }

                    status_update.ProgressUpdate();

                    // Migrate face detections for imported thumbnails
                    status_update.StatusUpdate(Application.Current.TryFindResource("Status_ImportFaceDetections") as string ?? "Import face detections");
                    try
                    {
                        // Goes through every thumbnail imported in this run. Thumbnails of skipped
                        // or failed videos are not in the map, so they are left out.
                        foreach (var thumb_kvp in m_SourceToTargetThumbnailID)
                        {
                            VideoFaceDetectionDTO[]? face_detections = await m_SourceVideoCatalog.GetFaceDetectionsForThumbnailAsync(thumb_kvp.Key);
                            if (face_detections != null)
                            {
                                foreach (var fd in face_detections)
                                {
                                    Int64 target_matched_actor_id = -1;
                                    // A matched actor is remapped to its target ID. A detection
                                    // with no match, or whose actor was not imported, is stored
                                    // with -1.
                                    if (fd.MatchedActorID != -1 && m_ActorSourceIdToTargetId.TryGetValue(fd.MatchedActorID, out Int64 mapped_actor_id))
                                    {
                                        target_matched_actor_id = mapped_actor_id;
                                    }
                                    await m_TargetVideoCatalog.AddVideoFaceDetectionAsync(
                                        thumb_kvp.Value,
                                        fd.FaceIndex,
                                        fd.BoundingBox,
                                        fd.Embedding,
                                        target_matched_actor_id,
                                        fd.Confidence);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        status_update.ErrorUpdate("Face detection import failed: " + e.Message);
                    }

                }

                status_update.ProgressUpdate();
                status_update.HasSucceeded(Application.Current.TryFindResource("Status_ImportDone") as string ?? "Import Done");



            }
            catch (Exception e)
            {
                // Any uncaught exception fails the whole run; the message is kept for GetLastError
                // and reported through the callback.
                m_LastError = e.Message;
                var error_status = Application.Current.TryFindResource("Status_ImportError") as string ?? "Import error {0}";
                status_update.ErrorUpdate(string.Format(error_status, e.Message));
                status_update.HasFailed(Application.Current.TryFindResource("Status_ImportFailed") as string ?? "Import failed");
            }

            // Cleared on both the success and failure paths. The cancel path returns before
            // reaching this point.
            m_TargetVideoCatalog = null;

            await ShutdownAsync();
        }

        /// <summary>
        /// The source-to-target actor map has to exist first, so this method can only be called
        /// during or after ImportAll. An actor whose GUID matches a target actor reuses that target
        /// ID. An actor without a GUID gets a new one written back to the source, so a later import
        /// can match it, and is then imported.
        /// </summary>
        public async Task ImportActorIfNotImported(Actor actor)
        {

            Int64 target_actor_id = -1;
            Boolean actor_already_in_catalog = false;
            // An actor already in the map is left alone, which is what makes repeated calls for
            // the same actor cheap.
            if (m_ActorSourceIdToTargetId.ContainsKey(actor.ID) == false)
            {
                // if the source has a guid we might already have it in the target catalog
                if (actor.GUID != null && actor.GUID != "")
                {
                    // Matching by GUID uses the target snapshot taken at the start of ImportAll.
                    foreach (Actor target_actor in m_AllTargetActors)
                    {
                        if (target_actor.GUID == actor.GUID)
                        {
                            target_actor_id = target_actor.ID;
                            actor_already_in_catalog = true;
                            break;
                        }
                    }
                }
                else
                {
                    // create a guid to help decide when they are the same person 
                    actor.GUID = Guid.NewGuid().ToString();
                    // Writes the generated GUID back to the source so both catalogs end up with
                    // the same GUID for this actor after the import.
                    await m_SourceVideoCatalog.UpdateActorAsync(actor);

                }

                if (actor_already_in_catalog == false)
                {
                    target_actor_id = await ImportActor(actor);

                }

                // Records the target ID on every path, including the GUID-match path, so later
                // lookups succeed.
                m_ActorSourceIdToTargetId.Add(actor.ID, target_actor_id);
            }
        }

        /// <summary>
        /// Adds the actor to the target and uses the Int32 that AddActorToDBAsync returns as the
        /// target actor ID. It then copies the actor's face embedding if one was loaded, its tags
        /// by name, and its companion images, either uploaded or as paths.
        /// </summary>
        public async Task<Int64> ImportActor(Actor actor)
        {
            Int32 nr_inserted = await m_TargetVideoCatalog.AddActorToDBAsync(actor);
            Int64 target_actor_id = nr_inserted;

            // Propagate the source actor's stored embedding so the target
            // catalog's face-recognition pipeline can keep matching this
            // person. Best-effort: a failure here just means there is
            // nothing to match against until a fresh recompute.
            try
            {
                // An embedding is copied only when one was loaded for this source actor and it is
                // non-empty.
                if (m_SourceActorEmbeddings != null
                    && m_SourceActorEmbeddings.TryGetValue(actor.ID, out ActorFaceEmbeddingEntry src_emb)
                    && src_emb.Embedding != null
                    && src_emb.Embedding.Length > 0)
                {
                    await m_TargetVideoCatalog.SaveActorFaceEmbeddingAsync(
                        target_actor_id,
                        src_emb.Embedding,
                        src_emb.SourceType ?? "");
                }
            }
            catch (Exception) { /* target may not support embeddings (older version) */ }

            TagInstance[] tags_in_actor = await m_SourceVideoCatalog.GetActorTagsAsync(actor.ID);

            foreach (TagInstance tag in tags_in_actor)
            {
                // Tags are applied by name, so the target resolves each name against its own actor
                // tags.
                await m_TargetVideoCatalog.TagActorAsync(target_actor_id, tag.Name);
            }


            ActorCompanionImage[] companion_images = await m_SourceVideoCatalog.GetActorCompanionImagesAsync(actor.ID);
            foreach (ActorCompanionImage companion_image in companion_images)
            {
                // Companion images go through the uploader when one exists for this run, and
                // otherwise only the source path is sent to the target.
                if (m_Serveruploader != null)
                {
                    m_Serveruploader.BeginUploadImage(companion_image.Path);
                    await m_Serveruploader.EndUploadActorImage(target_actor_id, companion_image.Path);
                }
                else
                {
                    await m_TargetVideoCatalog.AddActorCompanionImageAsync(target_actor_id, companion_image.Path, "");
                }
            }

            return target_actor_id;
        }

        // Generic source/target tag walk with dedup by name. Parent links are resolved in a second pass, once every source tag has a target id.
        private async Task<TagImportResult> ImportTagsWithHierarchy(
            Func<Task<Tag[]?>> get_source_tags,
            Func<Task<Tag[]?>> get_target_tags,
            Func<Tag, Task<Tag?>> create_target_tag,
            Func<Int64, Int64, Task> set_target_tag_parent)
        {
            // Two passes. Pass one maps each source tag to a target tag, reusing one with the same
            // name or creating a new one. Pass two sets parent links once all IDs are known. For
            // example, target "A"=10 with source A=1 and B=2 (B's parent is 1) gives 1→10, B
            // created as 11, then 11's parent is set to 10.
            var result = new TagImportResult();

            var source_tags_raw = await get_source_tags();
            var source_tags = source_tags_raw ?? new Tag[0];

            var target_tags_raw = await get_target_tags();
            if (target_tags_raw == null) target_tags_raw = new Tag[0];

            // Target tags are indexed by name. If two target tags share a name, the later one in
            // the list is the one matched.
            var target_by_name = new System.Collections.Generic.Dictionary<string, Tag>();
            foreach (var t in target_tags_raw)
            {
                if (t.Name != null) target_by_name[t.Name] = t;
            }

            // Tracks which target ids we just created, so phase 2 knows parents it can freely set without stomping existing hierarchy.
            var created_in_target = new System.Collections.Generic.HashSet<Int64>();

            // Phase 1: map every source tag to a target tag id. Existing matches by name; otherwise create and record the created id.
            foreach (var tag in source_tags)
            {
                // Tags with a null name never match an existing target tag, so each of them is
                // created.
                if (tag.Name != null && target_by_name.TryGetValue(tag.Name, out Tag? target_existing))
                {
                    result.SourceToTargetID[tag.TagID] = target_existing.TagID;
                    result.Imported++;
                    continue;
                }

                // Parent -1 at creation, because the parent may not have a target ID yet; pass two
                // links it.
                var new_tag = new Tag()
                {
                    TagID = -1,
                    TagParentID = -1,
                    Name = tag.Name,
                    Color = tag.Color,
                    Link = tag.Link,
                    Description = tag.Description,
                    Image = tag.Image,
                    KeywordType = tag.KeywordType,
                };

                var target_tag = await create_target_tag(new_tag);

                // A null result or an ID of -1 counts as a failure. The tag gets no mapping, so
                // its children cannot be linked to it.
                if (target_tag == null || target_tag.TagID == -1)
                {
                    result.Failed++;
                    continue;
                }

                result.SourceToTargetID[tag.TagID] = target_tag.TagID;
                created_in_target.Add(target_tag.TagID);
                result.Imported++;
            }

            // Phase 2: set parent links now that every source tag has a target id. Only stomp the target parent if we just created the target tag (fresh link) or if the target tag currently has no parent (otherwise we would override operator-managed hierarchy).
            foreach (var tag in source_tags)
            {
                // A link is set only when both the tag and its parent were mapped, and never when
                // they map to the same target tag, which can happen when two source tags share a
                // name.
                if (tag.TagParentID == -1) continue;
                if (!result.SourceToTargetID.TryGetValue(tag.TagID, out Int64 target_tag_id)) continue;
                if (!result.SourceToTargetID.TryGetValue(tag.TagParentID, out Int64 target_parent_id)) continue;
                if (target_tag_id == target_parent_id) continue;
                bool should_set = created_in_target.Contains(target_tag_id);
                // An existing target tag has its parent set only if it had no parent, so an
                // existing hierarchy in the target is kept.
                if (!should_set && tag.Name != null && target_by_name.TryGetValue(tag.Name, out Tag? existing) && existing.TagParentID == -1)
                {
                    should_set = true;
                }
                if (should_set)
                {
                    await set_target_tag_parent(target_tag_id, target_parent_id);
                }
            }

            return result;
        }

        /// <summary>
        /// Copies video tags and then actor tags into the given target catalog and records the
        /// counts in the public counters. It returns true only if both passes finish without
        /// throwing. Tags that fail to be created are counted, not thrown.
        /// </summary>
        public async Task<Boolean> ImportAllKeywords(IVideoCatalogService target_catalog)
        {
            // Counters are reset first, so a failure part-way through leaves zero for any pass
            // that never ran.
            m_VideoKeywordsImported = 0;
            m_VideoKeywordsFailed = 0;
            m_ActorKeywordsImported = 0;
            m_ActorKeywordsFailed = 0;

            Boolean ret_val = false;
            m_LastError = "";

            try
            {

                var video_result = await ImportTagsWithHierarchy(
                    () => m_SourceVideoCatalog.GetAllVideoTagsAsync(),
                    () => target_catalog.GetAllVideoTagsAsync(),
                    tag => target_catalog.CreateVideoTagAsync(tag),
                    (tag_id, parent_id) => target_catalog.SetVideoTagPropertyAsync(tag_id, "TagParentID", parent_id.ToString()));
                m_VideoKeywordsImported = video_result.Imported;
                m_VideoKeywordsFailed = video_result.Failed;

                var actor_result = await ImportTagsWithHierarchy(
                    () => m_SourceVideoCatalog.GetAllActorTagsAsync(),
                    () => target_catalog.GetAllActorTagsAsync(),
                    tag => target_catalog.CreateActorTagAsync(tag),
                    (tag_id, parent_id) => target_catalog.SetActorTagPropertyAsync(tag_id, "TagParentID", parent_id.ToString()));
                m_ActorKeywordsImported = actor_result.Imported;
                m_ActorKeywordsFailed = actor_result.Failed;

                ret_val = true;

            }
            catch (Exception e)
            {
                m_LastError = e.Message;
            }


            return ret_val;
        }


        /// <summary>
        /// Copies only the listed source actors into the target, with their tags and companion
        /// images. It uses a local uploader and its own target actor snapshot, so the importer's
        /// run state is not touched. Actors whose GUID matches a target actor are skipped, and it
        /// returns false with m_LastError set if anything throws.
        /// </summary>
        public async Task<Boolean> ImportAllActors(Int64[] actor_ids, IVideoCatalogService target_catalog, IVideoCatalogUploadService target_upload, IFvcImportUpdateCallback status_update)
        {
            ServerUploader? server_uploader = null;
            if (target_upload != null)
            {
                server_uploader = new ServerUploader(target_upload, status_update);
            }

            Boolean ret_val = false;
            m_LastError = "";

            try
            {

                // Read once before the loop, so actors added in this call are not in the list.
                Actor[] all_target_actors = await target_catalog.GetActorsAsync(null, "", "", true);

                foreach (Int64 actor_id in actor_ids)
                {
                    Boolean skip_actor = false;

                    // Always re-read the actor from the source catalog.
                    Actor actor = await m_SourceVideoCatalog.GetActorAsync((Int32)actor_id);

                    // An actor with a GUID is skipped if the target has that GUID. An actor
                    // without one gets a new GUID written back to the source and is then added.
                    if (actor.GUID != null && actor.GUID != "")
                    {
                        foreach (Actor target_actor in all_target_actors)
                        {
                            if (target_actor.GUID == actor.GUID)
                            {
                                skip_actor = true;
                                break;
                            }
                        }
                        if (skip_actor == true) continue;
                    }
                    else
                    {
                        // create a guid to help decide when they are the same person 
                        actor.GUID = Guid.NewGuid().ToString();
                        await m_SourceVideoCatalog.UpdateActorAsync(actor);

                    }


                    // Add to target catalog (include tags by name)
                    Int32 new_actor_id = await target_catalog.AddActorToDBAsync(actor);

                    // import tags
                    TagInstance[] tags_in_actor = await m_SourceVideoCatalog.GetActorTagsAsync((Int32)actor_id);
                    if (tags_in_actor != null)
                    {
                        foreach (TagInstance tag in tags_in_actor)
                        {
                            await target_catalog.TagActorAsync(new_actor_id, tag.Name);
                        }
                    }


                    // import companion images
                    ActorCompanionImage[] companion_images = await m_SourceVideoCatalog.GetActorCompanionImagesAsync(actor_id);
                    if (companion_images != null)
                    {
                        foreach (ActorCompanionImage companion_image in companion_images)
                        {
                            if (server_uploader != null)
                            {
                                server_uploader.BeginUploadImage(companion_image.Path);
                                await server_uploader.EndUploadActorImage(new_actor_id, companion_image.Path);
                            }
                            else
                            {
                                await target_catalog.AddActorCompanionImageAsync(new_actor_id, companion_image.Path, "");
                            }
                        }
                    }
                }

                // Reached only when every listed actor was processed or skipped without an
                // exception.
                ret_val = true;

            }
            catch (Exception e)
            {
                m_LastError = e.Message;
            }

            return ret_val;
        }

    }
}
