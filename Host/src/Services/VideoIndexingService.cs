/*
 * Runs an external thumbnail-capture process, talks to it over a loopback net.tcp channel and
 * writes what it returns into a video catalog. Start finds the capture executable, launches it,
 * probes the connection and then sets up the optional face, scene, object, image-tag and
 * trained-tag services. IndexVideoAsync passes requests one at a time through a one-slot semaphore
 * to IndexVideoCoreAsync. That method configures and runs the capture, stores each returned image
 * as a thumbnail and enriches it through the ready services, applies file metadata and
 * transcripts, prunes near-duplicate and faceless thumbnails, and finally picks the poster image.
 * Start and Stop share _lock around the process, channel and running flag, and Dispose calls Stop
 * before releasing the analysis services.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using ImgCapService;
using VideoCatalogService;
using VideoCatalogService.FaceRecognition;

namespace Host.Services
{
    /// <summary>
    /// Manages video indexing via ImgCapHost - extracts thumbnails at intervals from video files.
    /// </summary>
    public class VideoIndexingService : IDisposable
    {
        /// <summary>
        /// Used twice: passed to the child as its /port= argument in Start and built into the
        /// net.tcp address in ConnectToService. The two must agree, or every connect attempt fails.
        /// </summary>
        private const string IMGCAP_PORT = "8739";
        /// <summary>
        /// Fixed path segment of the service address built in ConnectToService. It is used verbatim
        /// and has to match the endpoint the child process exposes.
        /// </summary>
        private const string SERVICE_GUID = "9E8AB5FE-5DA4-44A4-94C8-9FD9E63672A2";
        /// <summary>
        /// Chosen once per process: with the .exe suffix on Windows and without it elsewhere.
        /// FindInstallPath, IsIndexingAvailable and Start all probe for exactly this file name.
        /// </summary>
        private static readonly string ImgCapHostExe = OperatingSystem.IsWindows() ? "ImgCapHost.exe" : "ImgCapHost";
        
        /// <summary>
        /// Child capture process launched by Start. It is null whenever the service is stopped, and
        /// Stop kills it if it is still alive.
        /// </summary>
        private Process? _imgCapProcess;
        /// <summary>
        /// Proxy to the capture service. It is non-null only after a GetVersion probe answered;
        /// IndexVideoCoreAsync treats null as not running and calls Start again.
        /// </summary>
        private IVideoIndexer? _indexerClient;
        /// <summary>
        /// Factory that produced _indexerClient. Stop closes it, which also tears down the channel
        /// created from it.
        /// </summary>
        private ChannelFactory<IVideoIndexer>? _channelFactory;
        /// <summary>
        /// Folder where the capture executable was found, or the app base folder as a fallback.
        /// Relative model, debug and log paths are all resolved against it.
        /// </summary>
        private string _installPath;
        /// <summary>
        /// Destination of Log's file copy. It is assigned in the constructor, and Log skips the
        /// file whenever it is empty.
        /// </summary>
        private string _logFile = null!;
        /// <summary>
        /// Serializes Start and Stop. Monitor locks are reentrant, so Start can call Stop on
        /// failure while it still holds this lock without deadlocking.
        /// </summary>
        private readonly object _lock = new();
        /// <summary>
        /// Set only at the very end of a successful Start, and cleared first thing in Stop.
        /// </summary>
        private bool _isRunning = false;
        /// <summary>
        /// Kept apart from _lock so that log writes from parallel face detection, or from inside
        /// Start, never wait on start or stop.
        /// </summary>
        private readonly object _logLock = new();
        /// <summary>
        /// One-slot gate: only one video is indexed at a time, because each pass configures the
        /// capture service and drains its results through the single shared proxy.
        /// </summary>
        private readonly SemaphoreSlim _indexLock = new(1, 1);
        /// <summary>
        /// Raised before waiting on _indexLock and lowered after the slot is released, so it counts
        /// the running request plus the waiting ones. It is changed only through Interlocked.
        /// </summary>
        private int _queuedIndexRequests = 0;
        
        // Server configuration for indexing parameters
        private readonly ServerConfiguration _config;

        // Face recognition service
        private IFaceRecognitionService? _faceRecognitionService;
        /// <summary>
        /// Actor embeddings reduced to match prototypes. It stays null until the first face pass
        /// loads it, then is reused for every later thumbnail and video of this instance without
        /// reloading. Actors added to the catalog later are therefore not matched by this instance.
        /// </summary>
        private List<(long actorId, FaceEmbedding embedding)>? _cachedActorEmbeddings;

        // Scene classification/object detection/image tagging services
        private VideoCatalogService.SceneClassification.ISceneClassificationService? _sceneClassificationService;
        private VideoCatalogService.ImageTagging.IImageTaggingService? _imageTaggingService;
        /// <summary>
        /// The two loaded flags make the tag-statistics load and the trained-tag load happen at
        /// most once per instance. Each flag is set before its load runs, so a failing load is not
        /// retried on every thumbnail.
        /// </summary>
        private bool _tagStatisticsLoaded = false;
        private VideoCatalogService.TrainedTags.TrainedTagService? _trainedTagService;
        private bool _trainedTagsLoaded = false;

        /// <summary>
        /// Number of index requests waiting for (or running) the single capture service context.
        /// </summary>
        public int QueuedIndexRequests => _queuedIndexRequests;

        /// <summary>
        /// Every message goes to the console with a local timestamp to the millisecond. It is also
        /// appended to the log file when one is set. File errors, such as a locked file or missing
        /// write access, are swallowed so that logging never breaks the caller.
        /// </summary>
        private void Log(string message)
        {
            var line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] {message}";
            Console.WriteLine(line);
            try
            {
                if (!string.IsNullOrEmpty(_logFile))
                {
                    // Appends can come from several threads at once (parallel face detection).
                    // They are serialized here so lines don't interleave or collide on the file.
                    lock (_logLock)
                    {
                        File.AppendAllText(_logFile, line + Environment.NewLine);
                    }
                }
            }
            catch { /* ignore file write errors */ }
        }

        /// <summary>
        /// Reflects _isRunning only. It does not check whether the child process is still alive.
        /// </summary>
        public bool IsRunning => _isRunning;
        
        /// <summary>
        /// Returns true if video indexing is available (ImgCapHost.exe found)
        /// </summary>
        public bool IsIndexingAvailable => !string.IsNullOrEmpty(_installPath) && 
            File.Exists(Path.Combine(_installPath, ImgCapHostExe));

        /// <summary>
        /// A missing configuration falls back to a default ServerConfiguration. The install path is
        /// resolved before the log file path, so the log is written next to the capture executable,
        /// or into the app folder when none was found.
        /// </summary>
        public VideoIndexingService(ServerConfiguration? config = null)
        {
            _config = config ?? new ServerConfiguration();
            _installPath = FindInstallPath();
            _logFile = Path.Combine(_installPath, "VideoIndexingService.log");
            Log($"VideoIndexingService initialized. Install path: {_installPath}");
        }
        
        /// <summary>
        /// Find the fvc install path where ImgCapHost.exe exists
        /// </summary>
        public static string FindInstallPath()
        {
            // Check common locations
            var candidates = new[]
            {
                AppDomain.CurrentDomain.BaseDirectory,  // Current exe directory
                Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..")),  // Parent directory
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Fast zalnonia 8"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Fast zalnonia 8")
            };
            
            // Candidates are checked in order: the app folder, its parent, then the two
            // program-files folders. The first one that contains the executable wins. When none
            // does, the fallback below returns a folder without it, and IsIndexingAvailable then
            // reports false.
            foreach (var path in candidates)
            {
                var imgCapPath = Path.Combine(path, ImgCapHostExe);
                if (File.Exists(imgCapPath))
                {
                    return path;
                }
            }
            
            // Fall back to current directory
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Start the video indexing service
        /// </summary>
        public bool Start()
        {
            // The whole start sequence runs under _lock. A concurrent Start waits here, then
            // returns true at once through the _isRunning check.
            lock (_lock)
            {
                if (_isRunning) return true;

                try
                {
                    var imgCapPath = Path.Combine(_installPath, ImgCapHostExe);
                    // Without the executable, indexing is unavailable. No state changes, so a
                    // later call will probe the file again.
                    if (!File.Exists(imgCapPath))
                    {
                        Log($"ImgCapHost.exe not found at {imgCapPath}. Video indexing will not be available.");
                        return false;
                    }

                    // Launch ImgCapHost.exe with port parameter
                    Log($"Starting ImgCapHost from: {imgCapPath}");
                    // With shell execute off, the file is run directly. The port argument tells
                    // the child which TCP port to listen on, and it has to match the port
                    // ConnectToService dials.
                    var startInfo = new ProcessStartInfo(imgCapPath)
                    {
                        UseShellExecute = false,
                        Arguments = $"/port={IMGCAP_PORT}"
                    };
                    
                    // Store current dir, change to install dir, launch, restore
                    var savedDir = Directory.GetCurrentDirectory();
                    // WorkingDirectory is left empty, so the child inherits this process's current
                    // directory. The current directory is therefore switched to the install folder
                    // only around Process.Start and restored right after.
                    Directory.SetCurrentDirectory(_installPath);
                    Log($"Changed working directory to: {_installPath}");
                    _imgCapProcess = Process.Start(startInfo);
                    // Raise the host priority so thumbnail delivery keeps pace while indexing
                    _imgCapProcess!.PriorityClass = ProcessPriorityClass.AboveNormal;
                    Directory.SetCurrentDirectory(savedDir);
                    
                    // A child that has already exited right after launch counts as a failed start.
                    if (_imgCapProcess == null || _imgCapProcess.HasExited)
                    {
                        Log("Failed to start ImgCapHost process");
                        return false;
                    }
                    
                    Log($"ImgCapHost process started, PID: {_imgCapProcess.Id}");

                    // Wait for service to start up
                    System.Threading.Thread.Sleep(3000);
                    
                    // Try to connect to the service
                    int retries = 3;
                    // Up to three connection attempts follow the fixed 3 s grace period, and every
                    // failed attempt is followed by a 1 s pause. A child that never answers
                    // therefore costs about 3 s plus 3 × 1 s, plus each attempt's own timeout,
                    // before Start gives up.
                    while (retries > 0)
                    {
                        if (ConnectToService())
                            break;
                        retries--;
                        System.Threading.Thread.Sleep(1000);
                    }
                    
                    // _indexerClient is the success signal. A failed connect clears it, so it is
                    // set only when the last attempt answered.
                    if (_indexerClient == null)
                    {
                        Log("Failed to connect to ImgCapHost after retries");
                        // Stop kills the child that is already running, so a failed start leaves
                        // no process behind. Calling it while holding _lock is fine because the
                        // lock is reentrant.
                        Stop();
                        return false;
                    }
                    
                    // The service is marked running before the analysis services are set up.
                    // Failures in those initializers are logged inside them and never make Start
                    // return false.
                    _isRunning = true;
                    Log($"Video indexing service started on port {IMGCAP_PORT}");
                    
                    // Initialize face recognition if enabled
                    InitializeFaceRecognition();
                    // Face recognition is set up first. Scene classification follows, and that
                    // method also initializes image tagging and trained tags.
                    InitializeSceneClassification();
                    
                    return true;
                }
                catch (Exception ex)
                {
                    Log($"Failed to start indexing service: {ex.Message}");
                    // Any exception during launch or connect tears everything down through Stop
                    // and reports failure to the caller.
                    Stop();
                    return false;
                }
            }
        }

        /// <summary>
        /// Connect to the ImgCapHost WCF service
        /// </summary>
        private bool ConnectToService()
        {
            // Each attempt builds a new factory and channel, replacing the fields left by an
            // earlier attempt. Security is off, and buffers and message size are at int.MaxValue
            // so large thumbnail batches fit. The 30-minute send and receive timeouts bound long
            // synchronous calls such as BeginCapture and TranscribeVideo.
            try
            {
                // Use NetTcp - matches the original FVC client connection
                var binding = new System.ServiceModel.NetTcpBinding(System.ServiceModel.SecurityMode.None)
                {
                    ReceiveTimeout = TimeSpan.FromMinutes(30),  // Long timeout for video processing
                    SendTimeout = TimeSpan.FromMinutes(30),
                    OpenTimeout = TimeSpan.FromSeconds(30),
                    MaxBufferSize = int.MaxValue,
                    MaxBufferPoolSize = 2147483647,
                    MaxReceivedMessageSize = 2147483647
                };
                
                // Loopback-only address made of the port and the fixed path segment; it must match
                // the endpoint the child publishes.
                var address = $"net.tcp://127.0.0.1:{IMGCAP_PORT}/{SERVICE_GUID}/ImgCap/";
                
                _channelFactory = new ChannelFactory<IVideoIndexer>(binding, new EndpointAddress(address));
                // Creating the channel does not contact the service. The GetVersion call below is
                // the first real round trip, and so it serves as the connectivity probe.
                _indexerClient = _channelFactory.CreateChannel();
                
                // Test connection
                var version = _indexerClient.GetVersion();
                Log($"Connected to ImgCapHost, version: {version}");
                return true;
            }
            catch (Exception ex)
            {
                Log($"Failed to connect to indexing service: {ex.Message}");
                // Start relies on this reset to tell whether the last attempt succeeded.
                _indexerClient = null;
                return false;
            }
        }

        /// <summary>
        /// Stop the video indexing service
        /// </summary>
        public void Stop()
        {
            // Stop can run repeatedly and on a half-started service. Every resource is
            // null-checked, and close or kill failures are swallowed so the rest of the teardown
            // still happens.
            lock (_lock)
            {
                // Cleared first, so IndexVideoCoreAsync sees the service as stopped even if a
                // later teardown step throws.
                _isRunning = false;
                
                try
                {
                    if (_channelFactory != null)
                    {
                        _channelFactory.Close();
                        _channelFactory = null;
                    }
                }
                catch { /* ignore */ }
                
                _indexerClient = null;
                
                try
                {
                    if (_imgCapProcess != null && !_imgCapProcess.HasExited)
                    {
                        // After Kill, the method waits up to 5 s for the exit. If the child takes
                        // longer, the method moves on and drops the reference anyway.
                        _imgCapProcess.Kill();
                        _imgCapProcess.WaitForExit(5000);
                    }
                }
                catch { /* ignore */ }
                
                _imgCapProcess = null;
                Log("Video indexing service stopped");
            }
        }

        /// <summary>
        /// Open the clip's DV recording-time stream, or null when it carries none (the common
        /// case — only DV cameras record capture timestamps). Lookup failures degrade silently.
        /// </summary>
        private DvVauxReader? OpenDvRecordingTimes(string videoPath)
        {
            // A failure to open or parse the clip is logged and then treated like a clip without
            // DV timing, so indexing continues without capture-time notes.
            try
            {
                return DvVauxReader.Open(videoPath);
            }
            catch (Exception ex)
            {
                Log("[IndexVideo] DV recording time unavailable: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// True when the thumbnail has no @note of its own to keep — the time refinement then
        /// fills it in (@note is never touched once one exists).
        /// </summary>
        private static bool ThumbnailNoteIsEmpty(SQLiteVideoCatalog catalog, long thumbnailId)
        {
            // Returns as soon as the first "@note" entry is found, answering from its value. A
            // null list, no "@note" entry or any exception all count as empty, which lets the
            // caller write the recorded time.
            try
            {
                var props = catalog.GetThumbnailExtendedProperty(thumbnailId);
                if (props == null) return true;
                foreach (var p in props)
                    if (p.Property == "@note") return string.IsNullOrEmpty(p.Value);
                return true;
            }
            catch (Exception) { return true; }
        }

        /// <summary>
        /// Index a video by extracting thumbnails at intervals
        /// </summary>
        /// <param name="catalog">The video catalog to store thumbnails in</param>
        /// <param name="videoId">ID of the video in the catalog</param>
        /// <param name="videoPath">Full path to the video file</param>
        public async Task<bool> IndexVideoAsync(SQLiteVideoCatalog catalog, long videoId, string videoPath)
        {
            // Raised before waiting, so QueuedIndexRequests includes this request while it queues.
            // For example, three overlapping calls show 3 while the first runs, then 2, 1 and 0 as
            // each one finishes.
            Interlocked.Increment(ref _queuedIndexRequests);
            try
            {
                // Waits with no timeout and no cancellation. Each call holds the slot until
                // IndexVideoCoreAsync completes.
                await _indexLock.WaitAsync();
                try
                {
                    return await IndexVideoCoreAsync(catalog, videoId, videoPath);
                }
                finally
                {
                    // Released in finally, so an exception inside indexing cannot leave later
                    // requests blocked.
                    _indexLock.Release();
                }
            }
            finally
            {
                Interlocked.Decrement(ref _queuedIndexRequests);
            }
        }

        /// <summary>
        /// The steps run in this order: ensure the service, configure, capture, store length and
        /// size, walk the updates per thumbnail, then metadata, transcription, pruning and the
        /// poster. Each step after the update loop guards its own errors, so one failing enricher
        /// costs nothing already stored. Only failures in configuration, capture or unguarded
        /// catalog writes reach the outer catch and make the result false.
        /// </summary>
        private async Task<bool> IndexVideoCoreAsync(SQLiteVideoCatalog catalog, long videoId, string videoPath)
        {
            // A stopped service, or one whose proxy was lost, is restarted lazily here, so callers
            // never need to call Start themselves.
            if (!_isRunning || _indexerClient == null)
            {
                Log("Indexing service not running, attempting to start...");
                if (!Start())
                {
                    Log("Failed to start indexing service");
                    return false;
                }
            }

            try
            {
                Log($"[IndexVideo] Starting indexing for video {videoId}: {videoPath}");
                Log($"[IndexVideo] File exists: {File.Exists(videoPath)}");
                
                // Ensure Directshow filters are configured
                Log("[IndexVideo] Configuring indexer settings...");
                
                // Set debug folder to installation directory (has write access) instead of data folder
                var debugFolder = Path.Combine(_installPath, "indexer_debug");
                // CreateDirectory does nothing when the folder already exists. The folder is
                // created before its path is handed to the service.
                Directory.CreateDirectory(debugFolder);
                _indexerClient!.SetDebugFolder(debugFolder);
                Log($"[IndexVideo] Debug folder: {debugFolder}");
                
                // Set directshow merit from configuration
                _indexerClient.SetDirectshowMerit(_config.UseDirectshowMerit);
                
                // Use relative paths for LAV filters - the ImgCapHost resolves these relative to its own folder
                var lavSplitter = _config.LAVSplitterPath ?? "LAVFilters\\LAVSplitter.ax";
                // Configured paths take precedence. The defaults are relative paths with
                // backslashes, passed to the service unchanged.
                var lavDecoder = _config.LAVDecoderPath ?? "LAVFilters\\LAVVideo.ax";
                _indexerClient.SetFilterPaths(lavSplitter, lavDecoder);
                Log($"[IndexVideo] LAV filters: {lavSplitter}, {lavDecoder}");
                
                // Configure extraction settings from configuration
                var sampleStart = _config.SampleStart; // Start time
                // Non-positive config values fall back to defaults: 30 s between samples, 5 to 30
                // thumbnails and 320 px width. The sample start is passed through as-is, with no
                // lower bound.
                var sampleTime = _config.SampleTime > 0 ? _config.SampleTime : 30.0; // Interval between thumbnails
                var minThumbs = _config.MinThumbnails > 0 ? _config.MinThumbnails : 5;
                var maxThumbs = _config.MaxThumbnails > 0 ? _config.MaxThumbnails : 30;
                var thumbWidth = _config.ThumbnailWidth > 0 ? _config.ThumbnailWidth : 320;
                
                _indexerClient.SetSamplePeriod(sampleStart, sampleTime);
                
                _indexerClient.SetSampleLimits(minThumbs, maxThumbs);
                
                _indexerClient.SetOutputFormat(thumbWidth, -1, "jpg");
                
                Log($"[IndexVideo] Settings: start={sampleStart}s, interval={sampleTime}s, thumbs={minThumbs}-{maxThumbs}, width={thumbWidth}px");
                
                // Start the capture - this can take a long time for large files
                Log("[IndexVideo] Starting capture...");
                
                // The capture call is synchronous on the proxy, so it is moved to the thread pool
                // to avoid blocking the awaiting caller for what may be minutes. The wait is
                // bounded by the 30-minute send timeout.
                await Task.Run(() => _indexerClient.BeginCapture(videoPath, -1, null, null, null));
                
                Log("[IndexVideo] Capture completed");

                // Get the updates (thumbnails)
                var length = _indexerClient.GetLength();
                // Length is read once capture has finished. Only positive values are stored,
                // written with the invariant culture, so a length like 93.5 is saved with a dot
                // whatever the machine's locale.
                Log($"[IndexVideo] Video length: {length}s");
                
                // Update video length in the catalog
                if (length > 0)
                {
                    catalog.SetVideoProperty(videoId, "LengthSeconds", length.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    Log($"[IndexVideo] Updated video duration in catalog");
                }
                
                // Update file size
                try 
                {
                    // File size is best-effort. A missing or unreadable file only logs a message,
                    // and a zero-byte file writes nothing.
                    var fileInfo = new FileInfo(videoPath);
                    var fileSize = fileInfo.Length;
                    if (fileSize > 0)
                    {
                        catalog.SetVideoProperty(videoId, "FileSize", fileSize.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        Log($"[IndexVideo] Updated file size in catalog");
                    }
                }
                catch (Exception ex) 
                {
                    Log("[IndexVideo] Could not update file size: " + ex.Message);
                }
                
                Log("[IndexVideo] Getting updates...");
                // All updates arrive in one batch after the capture call has returned, not as a
                // stream during it.
                var updates = _indexerClient.GetUpdates();
                
                int thumbnailCount = 0;
                int errorCount = 0;
                // Holds the bytes of the first image stored in this pass. They are the poster
                // fallback at the end.
                byte[]? firstThumbnailData = null;
                // The DV reader is opened once for the whole batch and disposed in the inner
                // finally, however the loop ends.
                var dvReader = OpenDvRecordingTimes(videoPath);
                if (dvReader != null) Log($"[IndexVideo] DV recording timestamps available ({dvReader.FrameCount} frames)");
                try
                {
                if (updates != null)
                {
                    Log($"[IndexVideo] Received {updates.Length} updates");
                    
                    // Error updates are counted, and images with data become thumbnails. Any other
                    // update type, or an image without data, is ignored and not counted.
                    foreach (var update in updates)
                    {
                        if (update.Type == UpdateType.Error)
                        {
                            Log("[IndexVideo] Error from indexer: " + update.ErrorMessage);
                            errorCount++;
                        }
                        else if (update.Type == UpdateType.NewImage && update.ImageData != null)
                        {
                            // Store thumbnail in catalog
                            var thumbnail = new ThumbnailEntry
                            {
                                VideoFileID = videoId,
                                FrameTimeS = update.SampleTime,
                                FrameNo = update.FrameNo,
                                Width = update.Width,
                                Height = update.Height,
                                Image = update.ImageData,
                                IsVisible = true,
                                Keyword = ""
                            };
                            
                            // The catalog returns -1 when the thumbnail was not added, and the DV
                            // note and analysis steps below all skip that case. Such an image
                            // still counts toward thumbnailCount and can still become the poster
                            // fallback.
                            var thumbnailId = catalog.AddVideoThumbnail(thumbnail);

                            // DV clips carry the wall-clock capture time in their stream timecode;
                            // unless the thumbnail already has a manual @note, record the capture
                            // time as an extended property.
                            if (dvReader != null && thumbnailId != -1)
                            {
                                // Maps the sample time, in seconds into the clip, to the recorded
                                // wall-clock time. A time with no recorded value gives null and
                                // nothing is written. A recorded time is stored to the second.
                                var recorded = dvReader.GetRecordingTimeAtSeconds(update.SampleTime);
                                if (recorded.HasValue && ThumbnailNoteIsEmpty(catalog, thumbnailId))
                                {
                                    catalog.SetThumbnailExtendedProperty(thumbnailId, "@note",
                                        recorded.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                            }
                            
                            // Process face recognition if enabled
                            if (_config.EnableFaceRecognition && _faceRecognitionService?.IsInitialized == true && thumbnailId != -1)
                            {
                                // Frame skip for performance (0 = process all frames)
                                if (_config.FaceRecognitionFrameSkip <= 0 || thumbnailCount % _config.FaceRecognitionFrameSkip == 0)
                                {
                                    // thumbnailCount is the number of images stored before this
                                    // one. With a skip of 3, the images at counts 0, 3, 6 and so
                                    // on are analysed; a skip of 0 or less analyses every image.
                                    try
                                    {
                                        // Awaited in sequence, so face work for one thumbnail
                                        // finishes before the next update is handled. An exception
                                        // here costs only this thumbnail's face matches.
                                        await ProcessFaceRecognition(catalog, videoId, update.ImageData, thumbnailId);
                                    }
                                    catch (Exception faceEx)
                                    {
                                        Log("[IndexVideo] Face recognition error: " + faceEx.Message);
                                        // Continue processing other thumbnails
                                    }
                                }
                            }
                            
                            // Process scene/object/tag classification if enabled
                            if (((_config.EnableSceneClassification || _config.EnableObjectDetection) && _sceneClassificationService?.IsInitialized == true ||
                                 (_config.EnableImageTagging && _imageTaggingService?.IsInitialized == true) ||
                                 (_config.EnableTrainedTags && _trainedTagService?.IsInitialized == true)) && thumbnailId != -1)
                            {
                                // The scene and tag pass has its own skip setting, applied the
                                // same way as the face skip. It runs when any one of the three
                                // service groups is both enabled and ready;
                                // ProcessSceneClassification then decides per group what to run.
                                if (_config.SceneClassificationFrameSkip <= 0 || thumbnailCount % _config.SceneClassificationFrameSkip == 0)
                                {
                                    try
                                    {
                                        await ProcessSceneClassification(catalog, videoId, update.ImageData, thumbnailId);
                                    }
                                    catch (Exception sceneEx)
                                    {
                                        Log("[IndexVideo] Scene classification error: " + sceneEx.Message);
                                    }
                                }
                            }
                            
                            // Store first thumbnail data separately for video image
                            if (firstThumbnailData == null)
                            {
                                // Only the first image is kept here. Later images never replace
                                // it, even if that first thumbnail is pruned later.
                                firstThumbnailData = update.ImageData;
                            }
                            
                            // Incremented after all enrichment, so the frame-skip checks above see
                            // only the count of earlier images.
                            thumbnailCount++;
                        }
                    }
                }
                else
                {
                    Log("[IndexVideo] No updates received (null)");
                }
                
                // Extract metadata using ImgCapHost
                if (_config.ExtractMetaShellInfo)
                {
                    try
                    {
                        // Each metadata source is independent: an error in one is logged and the
                        // next source still runs. A failed result without a message is ignored
                        // silently.
                        var shellResult = _indexerClient.ExtractShellMetadata(videoPath);
                        if (shellResult.Success)
                        {
                            ApplyMetadataResult(catalog, videoId, shellResult, "shell");
                        }
                        else if (!string.IsNullOrEmpty(shellResult.ErrorMessage))
                        {
                            Log($"[IndexVideo] Shell metadata extraction error: {shellResult.ErrorMessage}");
                        }
                    }
                    catch (Exception metaEx)
                    {
                        Log($"[IndexVideo] Failed to extract shell metadata: {metaEx.Message}");
                    }
                }
                
                if (_config.ExtractMetaXMPInfo)
                {
                    try
                    {
                        // When applied, properties whose category is "xmp" are stored under keys
                        // prefixed with "xmp:".
                        var xmpResult = _indexerClient.ExtractXmpMetadata(videoPath);
                        if (xmpResult.Success)
                        {
                            ApplyMetadataResult(catalog, videoId, xmpResult, "xmp");
                        }
                        else if (!string.IsNullOrEmpty(xmpResult.ErrorMessage))
                        {
                            Log($"[IndexVideo] XMP metadata extraction error: {xmpResult.ErrorMessage}");
                        }
                    }
                    catch (Exception xmpEx)
                    {
                        Log($"[IndexVideo] Failed to extract XMP metadata: {xmpEx.Message}");
                    }
                }
                
                // Extract MediaInfo metadata
                if (_config.ExtractMetaMediaInfo)
                {
                    try
                    {
                        // MediaInfo results go through the same ApplyMetadataResult path as XMP,
                        // including extended properties. Only the shell source skips those.
                        var mediaInfoResult = _indexerClient.ExtractMediaInfoMetadata(videoPath);
                        if (mediaInfoResult.Success)
                        {
                            ApplyMetadataResult(catalog, videoId, mediaInfoResult, "mediainfo");
                        }
                        else if (!string.IsNullOrEmpty(mediaInfoResult.ErrorMessage))
                        {
                            Log($"[IndexVideo] MediaInfo extraction error: {mediaInfoResult.ErrorMessage}");
                        }
                    }
                    catch (Exception miEx)
                    {
                        Log($"[IndexVideo] Failed to extract MediaInfo metadata: {miEx.Message}");
                    }
                }
                
                // Perform Whisper transcription if enabled
                if (_config.EnableTranscription)
                {
                    // Backslashes in the configured path become the platform separator. An empty
                    // value falls back to WhisperModels/ggml-base.en.bin, and a relative path is
                    // placed under the install folder. For example, Models\a.bin on Linux becomes
                    // <install>/Models/a.bin.
                    try
                    {
                        // Resolve model path relative to install directory if it's not absolute
                        string modelPath = _config.TranscriptionModelPath?.Replace('\\', Path.DirectorySeparatorChar);
                        if (string.IsNullOrEmpty(modelPath))
                        {
                            modelPath = Path.Combine("WhisperModels", "ggml-base.en.bin");
                        }
                        
                        if (!Path.IsPathRooted(modelPath))
                        {
                            modelPath = Path.Combine(_installPath, modelPath);
                        }
                        
                        // A missing model file only logs a message. Transcription is skipped and
                        // indexing goes on.
                        if (File.Exists(modelPath))
                        {
                            // An unset language is sent as "auto". The call runs on the thread
                            // pool and is bounded by the channel's 30-minute timeouts.
                            Log("[IndexVideo] Starting transcription...");
                            // Run on thread pool for long operations (may take several minutes for transcription)
                            var segments = await Task.Run(() => 
                                _indexerClient.TranscribeVideo(videoPath, modelPath, _config.TranscriptionLanguage ?? "auto"));
                            
                            // Existing subtitles are replaced only when new segments arrive; a
                            // null or empty result leaves the old ones in place. Segments with
                            // only whitespace are dropped, but they still count in the logged
                            // total.
                            if (segments != null && segments.Length > 0)
                            {
                                catalog.RemoveSubtitlesFromVideo(videoId);
                                
                                foreach (var seg in segments)
                                {
                                    if (!string.IsNullOrWhiteSpace(seg.Text))
                                    {
                                        catalog.SetSubtitle(new Subtitle
                                        {
                                            VideoFileID = videoId,
                                            ID = -1,
                                            StartTime = seg.Start,
                                            EndTime = seg.End,
                                            Text = seg.Text.Trim()
                                        });
                                    }
                                }
                                Log($"[IndexVideo] Transcription complete: {segments.Length} segments");
                            }
                            else
                            {
                                Log("[IndexVideo] Transcription returned no segments");
                            }
                        }
                        else
                        {
                            Log($"[IndexVideo] Transcription model not found: {modelPath}");
                        }
                    }
                    catch (Exception transcribeEx)
                    {
                        Log($"[IndexVideo] Transcription error: {transcribeEx.Message}");
                    }
                }

                // Post-processing: remove near-identical thumbnails then remove faceless thumbnails
                if (_config.RemoveSimilarThumbnails && thumbnailCount > 1)
                {
                    // Runs only when at least two images were stored in this pass, and that count
                    // includes images whose catalog insert failed. Faceless pruning runs after
                    // this step, on whatever remains.
                    await RemoveSimilarThumbnailsFromVideo(catalog, videoId);
                }
                
                // Remove faceless thumbnails (only meaningful when face recognition is enabled and initialized)
                if (_config.RemoveFacelessThumbnails && _faceRecognitionService?.IsInitialized == true)
                {
                    // Needs an initialized face service, because detection goes through it. This
                    // step does not depend on whether any actor embeddings exist.
                    await RemoveFacelessThumbnailsFromVideo(catalog, videoId);
                }
                
                // Set video preview image from first remaining thumbnail.
                // Falls back to the original first thumbnail if every remaining thumbnail has no image data.
                if (firstThumbnailData != null)
                {
                    try
                    {
                        // Starts from the first captured image. It is replaced by the first
                        // remaining thumbnail that has image data, so after pruning the poster
                        // shows a thumbnail that still exists. When none remain, or none has data,
                        // the first captured bytes are used.
                        var posterData = firstThumbnailData;
                        var remaining = catalog.GetThumbnailsForVideo(videoId, true);
                        if (remaining != null && remaining.Count > 0)
                        {
                            // "First" means first in the enumeration order of the collection the
                            // catalog returns.
                            var firstRemaining = System.Linq.Enumerable.FirstOrDefault(remaining.Values, t => t?.Image != null && t.Image.Length > 0);
                            if (firstRemaining != null)
                                posterData = firstRemaining.Image;
                        }
                        catalog.SetVideoFileImage(videoId, posterData);
                        // The log message is chosen by comparing array references, not contents.
                        Log(posterData == firstThumbnailData
                            ? "[IndexVideo] Set original first thumbnail as video preview image (fallback)"
                            : "[IndexVideo] Set first surviving thumbnail as video preview image");
                    }
                    catch (Exception imgEx)
                    {
                        Log("[IndexVideo] Failed to set preview image: " + imgEx.Message);
                    }
                }
                
                Log($"[IndexVideo] Completed video {videoId}: duration={length}s, thumbnails={thumbnailCount}, errors={errorCount}");
                // The pass counts as a success when at least one image was stored, or when the
                // service reported no errors. For example: 3 images with 5 errors gives true; 0
                // images with 2 errors gives false; 0 images with no errors, including a null
                // update list, gives true.
                return thumbnailCount > 0 || errorCount == 0;
                }
                finally
                {
                    // Disposed in every case: when the return above runs and when an exception
                    // escapes to the outer catch.
                    dvReader?.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Reached by exceptions from configuration, capture or unguarded catalog writes.
                // The inner exception's message is logged as well, and the pass reports failure.
                Log($"[IndexVideo] Exception indexing video {videoId}: {ex.GetType().Name}: {ex.Message}");
                if (ex.InnerException != null)
                    Log("[IndexVideo] Inner exception: " + ex.InnerException.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Apply metadata from ImgCapHost to the catalog
        /// </summary>
        private void ApplyMetadataResult(SQLiteVideoCatalog catalog, long videoId, 
            ImgCapService.VideoMetadataResult result, string source)
        {
            // Counts every value written; the total is used only for the summary log line.
            int count = 0;
            
            // Update standard video properties
            if (!string.IsNullOrEmpty(result.Title))
            {
                // Title and description are written only when they are non-empty, so an empty
                // result never clears an existing value.
                catalog.SetVideoProperty(videoId, "Title", result.Title);
                Log($"[IndexVideo] Set title from {source}: {result.Title}");
                count++;
            }
            
            if (!string.IsNullOrEmpty(result.Description))
            {
                catalog.SetVideoProperty(videoId, "Description", result.Description);
                Log($"[IndexVideo] Set description from {source}");
                count++;
            }
            
            // A rating of 0 or less counts as absent. The rating is converted with the current
            // culture.
            if (result.Rating > 0)
            {
                catalog.SetVideoProperty(videoId, "Rating", result.Rating.ToString());
                Log($"[IndexVideo] Set rating from {source}: {result.Rating}");
                count++;
            }
            
            // Add keywords as tags
            if (result.Keywords != null)
            {
                // Each non-blank keyword is trimmed and becomes a video tag. Whitespace-only
                // keywords are skipped.
                foreach (var keyword in result.Keywords)
                {
                    if (!string.IsNullOrWhiteSpace(keyword))
                    {
                        catalog.TagVideo(videoId, keyword.Trim());
                        Log($"[IndexVideo] Added tag from {source}: {keyword.Trim()}");
                        count++;
                    }
                }
            }
            
            // Store detailed properties (skip for shell source)
            if (result.Properties != null && source != "shell")
            {
                // Cache existing property metadata so we can create a DB entry for each new property key
                var existingMeta = new HashSet<string>();
                // The existing "video_property" meta is read once per call, and its Aspect values
                // seed the set of known keys, so each new key gets its meta rows only once. If the
                // catalog returns null, values are still stored but no meta is created.
                var propertyMeta = catalog.GetPropertyMeta("video_property");
                bool metaFilterAvailable = propertyMeta != null;
                if (metaFilterAvailable)
                {
                    foreach (var meta in propertyMeta!)
                        if (meta?.Aspect != null) existingMeta.Add(meta.Aspect);
                }

                foreach (var prop in result.Properties)
                {
                    // Entries missing a name or a value are skipped entirely.
                    if (!string.IsNullOrEmpty(prop.Name) && !string.IsNullOrEmpty(prop.Value))
                    {
                        try
                        {
                            // xmp properties are stored with the "xmp:" prefix; plain names stay plain.
                            string propKey = prop.Category == "xmp" ? "xmp:" + prop.Name : prop.Name;

                            // The value is written before any meta. For example, an xmp-category
                            // property named Creator is stored as "xmp:Creator" and given category
                            // "xmp" plus its namespace. A plain key starting with "video_" gets
                            // category "video", and one starting with "audio_" gets "audio".
                            catalog.SetVideoFileExtendedProperty(videoId, propKey, prop.Value);
                            count++;

                            if (metaFilterAvailable && !existingMeta.Contains(propKey))
                            {
                                existingMeta.Add(propKey);
                                catalog.SetPropertyMeta("video_property", propKey, "edit");
                                if (prop.Category == "xmp")
                                {
                                    catalog.SetPropertyMeta("category", propKey, "xmp");
                                    if (!string.IsNullOrEmpty(prop.Namespace))
                                        catalog.SetPropertyMeta("namespace", propKey, prop.Namespace);
                                }
                                else if (propKey.StartsWith("video_")) catalog.SetPropertyMeta("category", propKey, "video");
                                else if (propKey.StartsWith("audio_")) catalog.SetPropertyMeta("category", propKey, "audio");
                            }
                        }
                        catch { /* skip invalid property names */ }
                    }
                }
            }
            
            Log($"[IndexVideo] Applied {count} {source} metadata properties");
        }

        /// <summary>
        /// Initialize face recognition service if enabled in configuration
        /// </summary>
        public void InitializeFaceRecognition()
        {
            // Skips when face recognition is disabled. The model path is a folder, resolved under
            // the install path when relative. A missing folder or a failed Initialize leaves the
            // service null, and every face step checks IsInitialized through a null-conditional,
            // so it is then skipped.
            if (!_config.EnableFaceRecognition)
            {
                Log("[FaceRecognition] Face recognition is disabled in configuration");
                return;
            }

            try
            {
                var modelPath = _config.FaceRecognitionModelPath;
                
                // Make path absolute if relative
                if (!Path.IsPathRooted(modelPath))
                {
                    modelPath = Path.Combine(_installPath, modelPath);
                }

                if (!Directory.Exists(modelPath))
                {
                    Log($"[FaceRecognition] Model path does not exist: {modelPath}");
                    return;
                }

                // Create face recognition service
                _faceRecognitionService = new FaceRecognitionService();

                // Attempt to initialize the service with the configured model path
                if (_faceRecognitionService.Initialize(modelPath))
                {
                    Log($"[FaceRecognition] Service initialized successfully");
                }
                else
                {
                    Log($"[FaceRecognition] Failed to initialize service");
                    // Dropping the instance on failure keeps the rule that the field is either
                    // null or ready.
                    _faceRecognitionService = null;
                }
            }
            catch (Exception ex)
            {
                Log($"[FaceRecognition] Error initializing: {ex.Message}");
                _faceRecognitionService = null;
            }
        }

        /// <summary>
        /// Load actor face embeddings from the catalog for face matching
        /// </summary>
        private async Task LoadActorEmbeddings(SQLiteVideoCatalog catalog)
        {
            try
            {
                // Each stored embedding is decoded from its bytes, and entries that fail to decode
                // are dropped. The third tuple element is ignored.
                var embeddings = catalog.GetAllActorEmbeddings();
                _cachedActorEmbeddings = new List<(long actorId, FaceEmbedding embedding)>();
                
                foreach (var (actorId, embeddingBytes, _) in embeddings)
                {
                    var embedding = FaceEmbedding.FromBytes(embeddingBytes);
                    if (embedding != null)
                    {
                        _cachedActorEmbeddings.Add((actorId, embedding));
                    }
                }
                
                var rawCount = _cachedActorEmbeddings.Count;
                // Collapse each actor's embeddings down to a set of appearance prototypes for matching
                _cachedActorEmbeddings = _faceRecognitionService!.BuildActorMatchSet(_cachedActorEmbeddings);
                Log($"[FaceRecognition] Loaded {rawCount} actor embeddings -> {_cachedActorEmbeddings.Count} appearance prototypes");
            }
            catch (Exception ex)
            {
                Log($"[FaceRecognition] Error loading actor embeddings: {ex.Message}");
                // On error the cache becomes an empty list rather than null.
                // ProcessFaceRecognition therefore never retries the load and returns early for
                // every later thumbnail.
                _cachedActorEmbeddings = new List<(long actorId, FaceEmbedding embedding)>();
            }
        }

        /// <summary>
        /// Process a thumbnail for face recognition and tag matching actors
        /// </summary>
        private async Task ProcessFaceRecognition(SQLiteVideoCatalog catalog, long videoId, byte[] imageData, long thumbnailId)
        {
            // Load actor embeddings if not already loaded
            if (_cachedActorEmbeddings == null)
            {
                // Loaded lazily, on the first thumbnail that reaches face recognition, from
                // whichever catalog that call passes in.
                await LoadActorEmbeddings(catalog);
            }

            // With no actor embeddings there is nothing to match, so face detection is not even
            // run.
            if (_cachedActorEmbeddings!.Count == 0)
            {
                // No actor embeddings to match against
                return;
            }

            // Detect faces in the thumbnail and get their embeddings
            FaceEmbedding[] detectedFaces = _faceRecognitionService!.DetectFacesWithEmbeddings(imageData, _config.FaceRecognitionUseCnn);
            
            // Detection mode follows FaceRecognitionUseCnn. With no faces found, nothing is
            // recorded for this thumbnail.
            if (detectedFaces.Length == 0)
            {
                return;
            }

            Log($"[FaceRecognition] Detected {detectedFaces.Length} face(s) in thumbnail {thumbnailId}");

            // Match each detected face against actor embeddings
            int faceIndex = 0;
            // Prevents tagging the same actor twice when two faces in one thumbnail match them.
            // Only the first matching face gets a detection row.
            var taggedActors = new HashSet<long>();
            
            foreach (var face in detectedFaces)
            {
                // Uses the configured confidence threshold. A face without a match above it
                // produces no tag and no record.
                var match = _faceRecognitionService!.FindBestMatch(
                    face,
                    _cachedActorEmbeddings!,
                    _config.FaceRecognitionConfidenceThreshold);

                if (match.HasValue && !taggedActors.Contains(match.Value.actorId))
                {
                    // Found a matching actor with good confidence
                    catalog.AddActorToVideo(videoId, match.Value.actorId);
                    taggedActors.Add(match.Value.actorId);
                    Log($"[FaceRecognition] Auto-tagged actor {match.Value.actorId} with confidence {match.Value.similarity:P0}");

                    // Record detection record
                    catalog.AddVideoFaceDetection(
                        thumbnailId,
                        faceIndex,
                        face.GetBoundingBoxJson(),
                        null,
                        match.Value.actorId,
                        match.Value.similarity);
                }

                // Advanced for every face, matched or not, so the stored index is the face's
                // position in the detected array. If only the second of two faces matches, it is
                // saved with index 1.
                faceIndex++;
            }
        }

        /// <summary>
        /// Initialize scene classification, object detection, and image tagging services if enabled
        /// </summary>
        public void InitializeSceneClassification()
        {
            // Image tagging and trained tags are set up first and independently of the checks
            // below. They can therefore run even when scene classification and object detection
            // are both disabled and this method returns early.
            InitializeImageTagging();
            InitializeTrainedTags();

            if (!_config.EnableSceneClassification && !_config.EnableObjectDetection)
            {
                Log("[SceneClassification] Scene classification and object detection are disabled in configuration");
                return;
            }
            try
            {
                var modelPath = _config.SceneClassificationModelPath;

                // Make path absolute if relative
                if (!Path.IsPathRooted(modelPath))
                {
                    modelPath = Path.Combine(_installPath, modelPath);
                }

                if (!Directory.Exists(modelPath))
                {
                    Log($"[SceneClassification] Model path does not exist: {modelPath}");
                    return;
                }

                _sceneClassificationService = new VideoCatalogService.SceneClassification.SceneClassificationService();
                // The object model comes from config. Success may still leave either the scene
                // model or the object model missing, which is why both flags are logged and
                // checked again per thumbnail.
                if (_sceneClassificationService.Initialize(modelPath, 0, _config.ObjectDetectionModel))
                {
                    Log($"[SceneClassification] Service initialized successfully (scene: {_sceneClassificationService.HasSceneModel}, object: {_sceneClassificationService.HasObjectModel})");
                }
                else
                {
                    var err = _sceneClassificationService.LastError ?? "Unknown error";
                    Log($"[SceneClassification] Failed to initialize service: {err}");
                    // A failed service is dropped, so the scene and object passes are skipped for
                    // every thumbnail.
                    _sceneClassificationService = null;
                }
            }
            catch (Exception ex)
            {
                Log($"[SceneClassification] Error initializing: {ex.Message}");
                _sceneClassificationService = null;
            }
        }

        /// <summary>
        /// Initialize image tagging: load the image-tagging model and activate the configured tag packs.
        /// </summary>
        private void InitializeImageTagging()
        {
            if (!_config.EnableImageTagging)
            {
                Log("[ImageTagging] Image tagging is disabled in configuration");
                return;
            }
            try
            {
                // Treated as a directory like the other model services; the default is "TagModels".
                var modelPath = string.IsNullOrEmpty(_config.ImageTaggingModelPath)
                    ? "TagModels"
                    : _config.ImageTaggingModelPath;
                // Same resolution as the other model folders: a relative path is placed under the
                // install folder, and the folder must exist.
                if (!Path.IsPathRooted(modelPath))
                {
                    modelPath = Path.Combine(_installPath, modelPath);
                }
                if (!Directory.Exists(modelPath))
                {
                    Log($"[ImageTagging] Model path does not exist: {modelPath} - download the image-tagging model to enable it");
                    return;
                }

                var service = new VideoCatalogService.ImageTagging.ImageTaggingService();
                if (service.Initialize(modelPath))
                {
                    // Apply the packs listed in TagPacks in the config
                    var packIds = (_config.TagPacks ?? string.Empty)
                        .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(p => p.Trim())
                        .Where(p => p.Length > 0)
                        .ToArray();
                    // TagPacks is split on commas or semicolons, each part is trimmed, and blanks
                    // are dropped. For example, "people; animals ,," gives ["people", "animals"];
                    // an unset value gives an empty array, which is passed as is.
                    service.SetActivePacks(packIds);
                    // Assigned only after the packs are applied, so the field never holds a
                    // half-configured service.
                    _imageTaggingService = service;

                    Log($"[ImageTagging] Service initialized successfully ({service.ActiveTagCount} of {service.TagCount} tags active)");
                }
                else
                {
                    Log($"[ImageTagging] Failed to initialize service: {service.LastError ?? "Unknown error"}");
                    // A service that failed to initialize is disposed at once, since it will not
                    // be kept. Dispose errors are ignored.
                    try { service.Dispose(); } catch { /* ignore */ }
                    _imageTaggingService = null;
                }
            }
            catch (Exception ex)
            {
                Log($"[ImageTagging] Error initializing: {ex.Message}");
                _imageTaggingService = null;
            }
        }

        /// <summary>
        /// Initialize the trained-tag recognition models from TrainedTagModels.
        /// </summary>
        private void InitializeTrainedTags()
        {
            if (!_config.EnableTrainedTags)
            {
                Log("[TrainedTags] Trained tags are disabled in configuration");
                return;
            }
            try
            {
                // Defaults to the folder name TrainedTagModels when unset. A relative path is
                // placed under the install folder, as for the other models.
                var modelPath = string.IsNullOrEmpty(_config.TrainedTagModelPath)
                    ? "TrainedTagModels"
                    : _config.TrainedTagModelPath;
                if (!Path.IsPathRooted(modelPath))
                {
                    modelPath = Path.Combine(_installPath, modelPath);
                }
                if (!Directory.Exists(modelPath))
                {
                    Log($"[TrainedTags] Model path does not exist: {modelPath} - download the trained-tags model to enable it");
                    return;
                }

                var service = new VideoCatalogService.TrainedTags.TrainedTagService();
                if (service.Initialize(modelPath))
                {
                    _trainedTagService = service;
                    Log($"[TrainedTags] Service initialized successfully ({service.ModelId})");
                }
                else
                {
                    Log($"[TrainedTags] Failed to initialize service: {service.LastError ?? "Unknown error"}");
                    // Disposed at once for the same reason as a failed image-tagging service;
                    // dispose errors are ignored.
                    try { service.Dispose(); } catch { /* ignore */ }
                    _trainedTagService = null;
                }
            }
            catch (Exception ex)
            {
                Log($"[TrainedTags] Error initializing: {ex.Message}");
                _trainedTagService = null;
            }
        }

        /// <summary>
        /// Process a thumbnail for scene classification and object detection.
        /// Persists results in the catalog and also applies the results as tags
        /// so they appear in the browser's tag filter.
        /// </summary>
        private async Task ProcessSceneClassification(SQLiteVideoCatalog catalog, long videoId, byte[] imageData, long thumbnailId)
        {
            // Readiness of each service is worked out once per thumbnail; a null service counts as
            // not ready.
            bool sceneServiceReady = _sceneClassificationService != null && _sceneClassificationService.IsInitialized;
            bool tagServiceReady = _imageTaggingService != null && _imageTaggingService.IsInitialized;
            bool trainedTagsReady = _trainedTagService != null && _trainedTagService.IsInitialized;

            // Load any stored trained tags on first use
            if (trainedTagsReady && !_trainedTagsLoaded)
            {
                // The flag is set before loading, so a failure is not retried on later thumbnails.
                // Loading uses the catalog passed in by the first call.
                _trainedTagsLoaded = true;
                try
                {
                    // The loader returns how many tags it put into the service. Tags the service
                    // lists as mismatched are reported in the log as disabled.
                    var loaded = VideoCatalogService.TrainedTags.TrainedTagCatalogLoader.LoadFromCatalog(catalog, _trainedTagService!);
                    Log($"[TrainedTags] Loaded {loaded} trained tag(s) from the catalog" +
                        (_trainedTagService!.MismatchedTagNames.Length > 0
                            ? $"; {_trainedTagService.MismatchedTagNames.Length} disabled (taught with a different model)" : ""));
                }
                catch (Exception ex) { Log("[TrainedTags] loading tags failed: " + ex.Message); }
            }

            // Load the tag vocabulary on first use, restoring its learned frequencies when one was
            // saved for this exact vocabulary.
            if (tagServiceReady && !_tagStatisticsLoaded)
            {
                _tagStatisticsLoaded = true;
                try
                {
                    // Statistics are stored per vocabulary hash. Without a hash nothing is loaded,
                    // and a missing blob leaves the service's statistics as they are.
                    var vocabHash = _imageTaggingService!.VocabularyHash;
                    if (!string.IsNullOrEmpty(vocabHash))
                    {
                        var stored = catalog.GetTagStatistics(vocabHash);
                        if (stored != null) _imageTaggingService.LoadStatisticsBlob(stored);
                    }
                }
                catch (Exception ex) { Log("[ImageTagging] loading statistics failed: " + ex.Message); }
            }

            // Each pass needs its config flag and a ready service. Scene and object passes also
            // need their specific model, so object detection that is enabled but has no object
            // model loaded skips that pass.
            bool doSceneClassification = _config.EnableSceneClassification && sceneServiceReady && _sceneClassificationService!.HasSceneModel;
            bool doObjectDetection = _config.EnableObjectDetection && sceneServiceReady && _sceneClassificationService!.HasObjectModel;
            bool doImageTagging = _config.EnableImageTagging && tagServiceReady;
            bool doTrainedTags = _config.EnableTrainedTags && trainedTagsReady && _trainedTagService!.HasTags;

            // With nothing to run, the method returns before any catalog write.
            if (!doSceneClassification && !doObjectDetection && !doImageTagging && !doTrainedTags) return;

            // Minimum confidence threshold
            var minConfidence = (float)_config.SceneClassificationMinConfidence;

            // One tag application per (tag, video) is enough; per-thumbnail rows are still saved below.
            var videoTagsApplied = new HashSet<long>();

            // The same confidence floor applies to scene results, object results and the crop
            // boxes for trained tags. Image tagging uses its own sensitivity instead.
            if (doSceneClassification)
            {
                // Inference runs on the thread pool, while catalog writes stay on this flow, one
                // after another.
                var sceneResults = await Task.Run(() => _sceneClassificationService!.ClassifyScene(imageData, minConfidence, 3));
                foreach (var result in sceneResults)
                {
                    catalog.SaveSceneClassification(thumbnailId, result.Label, result.Confidence,
                        "resnet50_places365", "scene", null);

                    // A tag ID of 0 or less skips both links, but the classification row above is
                    // still saved. videoTagsApplied covers all four passes for this thumbnail
                    // only. A tag ID that two passes share reaches the video once here, and later
                    // thumbnails apply it again.
                    long tagId = catalog.GetOrCreateSceneTag(result.Label, 1 /* scene */);
                    if (tagId > 0)
                    {
                        catalog.TagThumbnailWithConfidence(thumbnailId, tagId, result.Confidence);
                        if (videoTagsApplied.Add(tagId))
                            catalog.TagVideoWithConfidence(videoId, tagId, result.Confidence);
                    }
                    Log($"[SceneClassification] Scene: {result.Label} ({result.Confidence:P0})");
                }
            }

            if (doObjectDetection)
            {
                // Store the actual model file name (yolox_l.onnx -> "yolox_l")
                string objectModelName = Path.GetFileNameWithoutExtension(
                    _sceneClassificationService!.LoadedObjectModelFile ?? "yolox_l.onnx");
                // The stored model name falls back to "yolox_l" when the service reports no loaded
                // file.
                var objectResults = await Task.Run(() => _sceneClassificationService!.DetectObjects(imageData, minConfidence));
                foreach (var result in objectResults)
                {
                    catalog.SaveSceneClassification(thumbnailId, result.Label, result.Confidence,
                        objectModelName, "object", null);

                    long tagId = catalog.GetOrCreateSceneTag(result.Label, 2 /* object */);
                    if (tagId > 0)
                    {
                        catalog.TagThumbnailWithConfidence(thumbnailId, tagId, result.Confidence);
                        if (videoTagsApplied.Add(tagId))
                            catalog.TagVideoWithConfidence(videoId, tagId, result.Confidence);
                    }
                    Log($"[SceneClassification] Object: {result.Label} ({result.Confidence:P0})");
                }
            }

            if (doImageTagging)
            {
                // Zero-shot tagging: score the frame against the tag vocabulary with the configured sensitivity.
                var tagSensitivity = _config.ImageTaggingSensitivity > 0 ? (float)_config.ImageTaggingSensitivity : 3.0f;
                // Store the model file name, not a short option ID
                string tagModelName = Path.GetFileNameWithoutExtension(_imageTaggingService!.LoadedModelFile);
                // A sensitivity of 0 or less falls back to 3.0. Each result carries a z-score,
                // which is logged alongside the label.
                var tagResults = await Task.Run(() => _imageTaggingService!.TagImage(imageData, tagSensitivity));
                foreach (var result in tagResults)
                {
                    catalog.SaveSceneClassification(thumbnailId, result.Label, result.Confidence,
                        tagModelName, "tag", null);

                    long tagId = catalog.GetOrCreateSceneTag(result.Label, 3 /* general tag */);
                    if (tagId > 0)
                    {
                        catalog.TagThumbnailWithConfidence(thumbnailId, tagId, result.Confidence);
                        if (videoTagsApplied.Add(tagId))
                            catalog.TagVideoWithConfidence(videoId, tagId, result.Confidence);
                    }
                    Log($"[ImageTagging] Tag: {result.Label} (z {result.ZScore:0.0})");
                }

                // Statistics are saved whenever the frame counter is a multiple of 200, such as
                // 200 or 400, so the stored blob is updated at most once per 200 counted frames.
                if (_imageTaggingService!.StatisticsFrameCount % 200 == 0)
                    SaveTagStatistics(catalog);
            }

            if (doTrainedTags)
            {
                // Box detection and trained-tag matching run together in one thread-pool task.
                var trainedMatches = await Task.Run(() =>
                {
                    // Detect people/faces so a tag can scope the verdict to the detected region
                    IEnumerable<(string label, Rectangle rect)>? detBoxes = null;
                    // Boxes are computed only when some trained tag uses crops and the object
                    // model is loaded; otherwise null is passed to ProcessImage.
                    if (_trainedTagService!.HasCropTags && sceneServiceReady && _sceneClassificationService!.HasObjectModel)
                    {
                        // Each detection's box tuple is read as x, y, width and height, the order
                        // in which Rectangle's constructor takes them.
                        detBoxes = _sceneClassificationService.DetectObjectsWithBoxes(imageData, minConfidence)
                            .Select(d => (d.Label, new Rectangle(d.BoundingBox.Item1, d.BoundingBox.Item2, d.BoundingBox.Item3, d.BoundingBox.Item4)))
                            .ToArray();
                    }
                    return _trainedTagService!.ProcessImage(imageData, detBoxes);
                });
                foreach (var match in trainedMatches)
                {
                    // The cosine score is stored as the confidence, together with the match's
                    // bounding-box JSON. The service's ModelId is recorded as the model name.
                    catalog.SaveSceneClassification(thumbnailId, match.Name, match.Cosine,
                        _trainedTagService!.ModelId, "custom", match.BoundingBoxJson);

                    long tagId = catalog.GetOrCreateSceneTag(match.Name, 4 /* custom tag */);
                    if (tagId > 0)
                    {
                        catalog.TagThumbnailWithConfidence(thumbnailId, tagId, match.Cosine);
                        if (videoTagsApplied.Add(tagId))
                            catalog.TagVideoWithConfidence(videoId, tagId, match.Cosine);
                    }
                    Log($"[TrainedTags] Match: {match.Name} (cos {match.Cosine:0.00})");
                }
            }
        }

        /// <summary>
        /// Persist the tag vocabulary's learned frequency statistics for the current model and
        /// vocabulary, so they survive restarts.
        /// </summary>
        private void SaveTagStatistics(SQLiteVideoCatalog catalog)
        {
            try
            {
                // Nothing is written unless there is both a vocabulary hash and a blob. The frame
                // count is clamped to int.MaxValue before the narrowing cast, so a very large
                // count cannot wrap to a negative value.
                var hash = _imageTaggingService?.VocabularyHash;
                var blob = _imageTaggingService?.GetStatisticsBlob();
                if (string.IsNullOrEmpty(hash) || blob == null) return;
                catalog.SaveTagStatistics(
                    Path.GetFileNameWithoutExtension(_imageTaggingService!.LoadedModelFile),
                    hash,
                    _imageTaggingService!.TagCount,
                    (int)Math.Min(int.MaxValue, _imageTaggingService!.StatisticsFrameCount),
                    blob);
            }
            catch (Exception ex) { Log("[ImageTagging] saving statistics failed: " + ex.Message); }
        }

        /// <summary>
        /// Remove thumbnails from the catalog that are too visually similar (near-duplicates) to the
        /// immediately preceding kept thumbnail, using a perceptual difference hash.
        /// Keeps the first non-duplicate thumbnail.
        /// </summary>
        private async Task RemoveSimilarThumbnailsFromVideo(SQLiteVideoCatalog catalog, long videoId)
        {
            try
            {
                Log($"[RemoveSimilar] Starting for video {videoId}");

                // Catalog read runs on the thread pool. With fewer than two thumbnails there is
                // nothing to compare.
                var thumbnailDict = await Task.Run(() => catalog.GetThumbnailsForVideo(videoId, true));
                if (thumbnailDict == null || thumbnailDict.Count <= 1)
                {
                    Log($"[RemoveSimilar] Not enough thumbnails for video {videoId}");
                    return;
                }

                // Thumbnails are walked in the enumeration order of the returned collection. Each
                // one is compared only with the last kept thumbnail, not with all earlier ones.
                var thumbnails = thumbnailDict.Values.ToArray();

                // Clamp threshold to the 0.5 - 0.99 range
                double threshold = _config.RemoveSimilarThreshold;
                if (threshold < 0.5) threshold = 0.5;    // never allow removing unrelated frames
                if (threshold > 0.99) threshold = 0.99;  // cap; equal frames (similarity 1.0) are always removed

                // Hash only kept thumbnails — removed ones never become the new reference.
                ulong lastKeptHash = 0UL;
                // Threshold example: a configured 0.3 becomes 0.5, and 1.0 becomes 0.99. The
                // reference hash starts unset until the first decodable image is hashed.
                bool hasLastHash = false;
                var toRemove = new List<long>();

                // The first thumbnail is never removed and becomes the reference. If it has no
                // image or fails to decode, the first later hashable thumbnail takes that role
                // through the else branch below.
                if (thumbnails[0].Image != null && thumbnails[0].Image!.Length > 0)
                {
                    try { lastKeptHash = ComputeDHash(thumbnails[0].Image!); hasLastHash = true; }
                    catch (Exception ex) { Log($"[RemoveSimilar] Error hashing first thumbnail: {ex.Message}"); }
                }

                for (int i = 1; i < thumbnails.Length; i++)
                {
                    var thumbnail = thumbnails[i];
                    // Thumbnails without image data are neither compared nor removed.
                    if (thumbnail.Image == null || thumbnail.Image.Length == 0) continue;

                    try
                    {
                        ulong currentHash = ComputeDHash(thumbnail.Image);
                        if (hasLastHash)
                        {
                            // similarity = 1 - (hamming distance / hash bits); hamming = popcount of xor
                            double similarity = 1.0 - (System.Numerics.BitOperations.PopCount(lastKeptHash ^ currentHash) / 64.0);
                            // Example: hashes that differ in 6 bits give 1 − 6/64 ≈ 0.906, which
                            // is removed at a threshold of 0.9. At the 0.99 cap, a single
                            // differing bit gives about 0.984, so only identical hashes are
                            // removed.
                            if (similarity >= threshold)
                            {
                                toRemove.Add(thumbnail.ID);
                            }
                            else
                            {
                                // A kept thumbnail becomes the new reference. A slow drift across
                                // frames is therefore kept whenever each step differs from the
                                // previous kept frame by more than the threshold allows.
                                lastKeptHash = currentHash;
                            }
                        }
                        else
                        {
                            lastKeptHash = currentHash;
                            hasLastHash = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A thumbnail that fails to decode is kept and does not change the
                        // reference.
                        Log($"[RemoveSimilar] Error hashing thumbnail {thumbnail.ID}: {ex.Message}");
                    }
                }

                foreach (var thumbId in toRemove)
                {
                    // Deletions run only after all hashing is done, so the array being walked is
                    // never changed mid-loop.
                    catalog.DeleteThumbnail(thumbId);
                }

                Log($"[RemoveSimilar] Video {videoId}: removed {toRemove.Count} of {thumbnails.Length} thumbnails (threshold: {threshold:P0})");
            }
            catch (Exception ex)
            {
                // A catalog failure here only logs a message. Indexing still goes on to faceless
                // pruning and the poster.
                Log($"[RemoveSimilar] Error for video {videoId}: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Remove faceless thumbnails from the catalog by detecting faces and deleting those with no detected faces.
        /// At least one thumbnail is always kept per video.
        /// </summary>
        private async Task RemoveFacelessThumbnailsFromVideo(SQLiteVideoCatalog catalog, long videoId)
        {
            try
            {
                Log($"[RemoveFaceless] Starting for video {videoId}");
                
                var thumbnailDict = await Task.Run(() => catalog.GetThumbnailsForVideo(videoId, true));
                
                if (thumbnailDict == null || thumbnailDict.Count == 0)
                {
                    Log($"[RemoveFaceless] No thumbnails for video {videoId}");
                    return;
                }
                
                var thumbnails = thumbnailDict.Values.ToArray();
                
                // Detect faces in parallel and bulk delete
                var toRemoveBag = new System.Collections.Concurrent.ConcurrentBag<long>();
                // At most one detection runs per logical core. Results go into a concurrent bag,
                // because iterations run on several threads.
                int maxParallel = Math.Max(1, Environment.ProcessorCount);
                
                await Parallel.ForEachAsync(thumbnails, new ParallelOptions { MaxDegreeOfParallelism = maxParallel }, (thumbnail, ct) =>
                {
                    // Thumbnails without image data, and those whose detection throws, are never
                    // added to the bag, so they are kept.
                    if (thumbnail.Image == null || thumbnail.Image.Length == 0) return ValueTask.CompletedTask;
                    
                    try
                    {
                        int faceCount = _faceRecognitionService!.DetectFaceCount(thumbnail.Image, false);
                        if (faceCount == 0)
                        {
                            toRemoveBag.Add(thumbnail.ID);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log($"[RemoveFaceless] Error detecting faces in thumbnail {thumbnail.ID}: {ex.Message}");
                    }
                    return ValueTask.CompletedTask;
                });
                
                // Copy bag to list and ensure we keep at least one thumbnail
                var toRemove = toRemoveBag.ToList();
                // If every thumbnail is faceless, the list is cut to n − 1; for example, 5
                // thumbnails that are all faceless give 4 deletions. The bag has no defined order,
                // so which thumbnail survives is not fixed.
                int maxRemovable = thumbnails.Length - 1; // Keep at least one
                if (toRemove.Count > maxRemovable)
                {
                    // Drops everything past index maxRemovable, leaving exactly maxRemovable IDs
                    // to delete.
                    toRemove.RemoveRange(maxRemovable, toRemove.Count - maxRemovable);
                }
                
                // Bulk delete
                foreach (var thumbId in toRemove)
                {
                    // Deletions run one after another on this flow, after all parallel detection
                    // has finished.
                    catalog.DeleteThumbnail(thumbId);
                }
                
                Log($"[RemoveFaceless] Video {videoId}: removed {toRemove.Count} of {thumbnails.Length} faceless thumbnails");
            }
            catch (Exception ex)
            {
                Log($"[RemoveFaceless] Error for video {videoId}: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Compute a 64-bit perceptual difference hash (dHash) of a JPEG thumbnail.
        /// Pipeline: decode JPEG -> resize to 9x8 (HighQualityBicubic interpolation)
        /// -> bit = 1 when luminance(left) > luminance(right), row-major across the 8 columns.
        /// Caller computes Hamming distance (popcount of XOR) between two hashes.
        /// </summary>
        private static ulong ComputeDHash(byte[] jpegData)
        {
            // Accepts any image format that Bitmap can decode. The stream and both bitmaps are
            // disposed when the method returns.
            using var ms = new MemoryStream(jpegData);
            using var src = new Bitmap(ms);
            
            // 9 columns give 8 left-to-right comparisons per row, and 8 rows make 64 bits, exactly
            // one ulong.
            using var resized = new Bitmap(9, 8, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(resized))
            {
                // High-quality bicubic scaling blends the whole picture into 72 pixels, so the
                // hash follows coarse brightness gradients rather than fine detail.
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(src, 0, 0, 9, 8);
            }
            
            // dHash: for every pixel in row i, left/right of columns j and j+1 -> bit j+8*i
            ulong hash = 0;
            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    var left = resized.GetPixel(j, i);
                    var right = resized.GetPixel(j + 1, i);
                    
                    // Compare brightness (luminance) of left and right pixels
                    double lb = 0.299 * left.R + 0.587 * left.G + 0.114 * left.B;
                    double rb = 0.299 * right.R + 0.587 * right.G + 0.114 * right.B;
                    
                    // Brightness uses the common 0.299/0.587/0.114 luma weights. Equal brightness
                    // leaves the bit at 0; only a strictly brighter left pixel sets it.
                    if (lb > rb)
                    {
                        // Bit index is row × 8 + column; for example, row 2, column 5 sets bit 21.
                        hash |= 1UL << (i * 8 + j);
                    }
                }
            }
            
            return hash;
        }

        /// <summary>
        /// Stop runs first, which closes the channel and kills the child. The analysis services and
        /// the semaphore are released afterwards.
        /// </summary>
        public void Dispose()
        {
            Stop();
            _faceRecognitionService?.Dispose();
            _sceneClassificationService?.Dispose();
            _imageTaggingService?.Dispose();
            _trainedTagService?.Dispose();
            _indexLock.Dispose();
        }
    }
}
