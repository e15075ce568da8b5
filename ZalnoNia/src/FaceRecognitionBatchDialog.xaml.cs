/*
 * Runs batch face-recognition jobs over a set of catalog videos from a WPF dialog, in one of three
 * modes chosen by radio buttons. The modes are: tagging actors whose stored face embeddings match
 * faces found in thumbnails, learning extra embeddings for actors already in a video's cast, and
 * deleting thumbnails in which no face is detected. The constructor takes the catalog, an optional
 * recognition service and the selected and filtered video ids. When the service is missing or not
 * initialized and a model path is given, it builds one on a background thread once the window has
 * loaded. Start toggles between launching RunBatchProcessing with a fresh cancellation token and
 * cancelling the current run, and every mode takes its video set from GetVideosToProcessAsync.
 * Worker threads report only through AppendStatus and the progress methods, which post their UI
 * changes to the dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ZalnoNia.RemoteCatalogService;
using VideoScreen;

namespace ZalnoNia
{
    public partial class FaceRecognitionBatchDialog : Window
    {
        /// <summary>
        /// Catalog used for every read and write here: actors, cast, thumbnails, embeddings, cast
        /// additions and thumbnail deletion.
        /// </summary>
        private IVideoCatalogService m_VideoCatalog;
        /// <summary>
        /// Either the instance passed in or one built by InitializeFaceRecognitionAsync; the
        /// FaceRecognitionService property exposes it so the caller can keep a service that was
        /// built here.
        /// </summary>
        private VideoCatalogService.FaceRecognition.IFaceRecognitionService m_FaceRecognitionService;
        private IndexSettings m_Settings;
        /// <summary>
        /// Never null after construction: a null argument becomes an empty array, and an empty
        /// array also disables the matching radio button.
        /// </summary>
        private long[] m_SelectedVideoIds;
        private long[] m_FilteredVideoIds;
        /// <summary>
        /// Replaced by a new source on each start; Stop, Cancel and Escape all cancel whichever
        /// source is current.
        /// </summary>
        private CancellationTokenSource m_CancellationTokenSource;
        /// <summary>
        /// True from the start of a run until its finally block; it decides whether Start and
        /// Cancel stop the current run or start a run and close the dialog.
        /// </summary>
        private bool m_IsProcessing = false;
        /// <summary>
        /// Keeps InitializeFaceRecognitionAsync from running a second time while a load is still
        /// under way.
        /// </summary>
        private bool m_IsInitializing = false;
        private string m_ModelPath = null;
        /// <summary>
        /// Set in the finally block of every run, whether it finished, failed or was cancelled, and
        /// read by callers through ProcessingCompleted.
        /// </summary>
        private bool m_ProcessingCompleted = false;

        public FaceRecognitionBatchDialog(IVideoCatalogService catalog, VideoCatalogService.FaceRecognition.IFaceRecognitionService faceService, 
            IndexSettings settings, long[] selectedVideoIds, long[] filteredVideoIds, string modelPath = null, string autoStartMode = null)
        {
            InitializeComponent();
			
            m_VideoCatalog = catalog;
            m_FaceRecognitionService = faceService;
            // Default settings stand in for a null argument, so the frame skip, pool size, CNN
            // flag and thresholds read later always come from an object.
            m_Settings = settings ?? new IndexSettings();
            m_SelectedVideoIds = selectedVideoIds ?? Array.Empty<long>();
            m_FilteredVideoIds = filteredVideoIds ?? Array.Empty<long>();
            m_ModelPath = modelPath;

            // Enable/disable video selection options based on availability
            radioSelectedVideos.IsEnabled = m_SelectedVideoIds.Length > 0;
            radioFilteredVideos.IsEnabled = m_FilteredVideoIds.Length > 0;

            // If auto-starting remove faceless, pre-select the mode
            if (autoStartMode == "RemoveFaceless")
            {
                // Only the exact text RemoveFaceless changes the checked mode; any other non-null
                // value still auto-starts below with whichever mode is already checked.
                radioModeRemoveFaceless.IsChecked = true;
            }

            // Show/hide panels based on operation mode
            UpdateVideoSelectionVisibility();

            // Set default frame skip value
            txtFrameSkip.Text = m_Settings.FaceRecognitionFrameSkip.ToString();

            // If service was passed in, it's already initialized
            if (m_FaceRecognitionService == null || m_FaceRecognitionService.IsInitialized == false)
            {
                // Service needs to be initialized
                if (string.IsNullOrEmpty(m_ModelPath) == false)
                {
                    // Try to initialize in background
                    btnStart.IsEnabled = false;
                    // Loading the models waits for the Loaded event, so the window is shown with
                    // this status text while InitializeFaceRecognitionAsync works.
                    statusText.Text = "Initializing face recognition models...";
                    Loaded += OnDialogLoaded;
                }
                else
                {
                    // No path provided, show message
                    statusText.Text = "Face recognition service is not initialized.\n\n" +
                                     "Please ensure:\n" +
                                     "1. Face recognition is enabled in Preferences\n" +
                                     "2. Model files exist in the FaceModels folder\n" +
                                     "3. Restart the application after enabling";
                    // Start stays disabled here, so no run can begin without an initialized
                    // service.
                    btnStart.IsEnabled = false;
                }
            }

            // If service is ready and autoStartMode is set, trigger start after window loads
            if (autoStartMode != null && m_FaceRecognitionService != null && m_FaceRecognitionService.IsInitialized)
            {
                // Auto-start depends on the service being ready at construction; a service that
                // InitializeFaceRecognitionAsync builds later enables Start but starts no run.
                // Reusing BtnStart_Click makes the run behave like a user click.
                Loaded += async (s, ev) => BtnStart_Click(s, ev);
            }
        }

        /// <summary>
        /// Registered on Loaded only when models have to be loaded here;
        /// InitializeFaceRecognitionAsync catches its own exceptions, so nothing escapes this async
        /// void handler.
        /// </summary>
        private async void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            await InitializeFaceRecognitionAsync();
        }

        private async Task InitializeFaceRecognitionAsync()
        {
            // A second call during loading returns at once instead of building another service.
            if (m_IsInitializing)
                return;

            m_IsInitializing = true;

            try
            {
                progressBar.IsIndeterminate = true;
                statusText.Text = "Loading face recognition models...\nThis may take a moment on first run.";

                // Run initialization on background thread
                bool success = await Task.Run(() =>
                {
                    // Any exception from building or initializing the service becomes false, so
                    // the failure message below is shown instead of the outer catch.
                    try
                    {
                        // Create and initialize the service
                        m_FaceRecognitionService = new VideoCatalogService.FaceRecognition.FaceRecognitionService();
                        // The pool size from settings is passed to Initialize together with the
                        // model path.
                        int poolSize = m_Settings.FaceRecognitionPoolSize;
                        return m_FaceRecognitionService.Initialize(m_ModelPath, poolSize);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                });

                progressBar.IsIndeterminate = false;
                progressBar.Value = 0;

                // Start is enabled only when Initialize returned true and the service also reports
                // IsInitialized.
                if (success && m_FaceRecognitionService.IsInitialized)
                {
                    statusText.Text = "Face recognition models loaded.\nReady to start...";
                    btnStart.IsEnabled = true;
                }
                else
                {
                    statusText.Text = "Failed to initialize face recognition.\n\n" +
                                     "Please ensure:\n" +
                                     "1. Model files exist in the FaceModels folder:\n" +
                                     "   - shape_predictor_5_face_landmarks.dat\n" +
                                     "   - dlib_face_recognition_resnet_model_v1.dat\n" +
                                     "   - mmod_human_face_detector.dat\n" +
                                     "2. Sufficient memory is available";
                    btnStart.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                // Reached for errors outside the background lambda, such as UI updates; Start
                // stays disabled.
                progressBar.IsIndeterminate = false;
                statusText.Text = $"Error initializing face recognition: {ex.Message}";
                btnStart.IsEnabled = false;
            }
            finally
            {
                // Cleared in finally so a later call can try loading again after a failure.
                m_IsInitializing = false;
            }
        }

        /// <summary>
        /// Mode radio buttons route here so the skip-already-tagged toggle follows the chosen mode.
        /// </summary>
        private void OnOperationModeChanged(object sender, RoutedEventArgs e)
        {
            UpdateVideoSelectionVisibility();
        }

        private void UpdateVideoSelectionVisibility()
        {
            // The null checks let this run while the window is still being built and named
            // controls may not yet be assigned.
            if (panelVideoSelection == null)
                return;

            // Always show video selection - the same video set and frame skip governs all modes
            panelVideoSelection.Visibility = Visibility.Visible;

            // Skip-already-tagged toggle only applies to actor detection
            if (checkSkipAlreadyTagged != null)
            {
                // The toggle shows only while detect-actors mode is checked; RunBatchProcessing
                // reads it only in that mode.
                checkSkipAlreadyTagged.Visibility = radioModeDetectActors?.IsChecked == true
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        private async void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            // While a run is active the same button acts as Stop: it requests cancellation and
            // returns, and the running task ends through its own catch and finally.
            if (m_IsProcessing)
            {
                // Cancel processing
                m_CancellationTokenSource?.Cancel();
                return;
            }

            m_IsProcessing = true;
            btnStart.Content = "Stop";
            // A new source per run, so a cancellation from an earlier run cannot affect this one.
            m_CancellationTokenSource = new CancellationTokenSource();

            try
            {
                await RunBatchProcessing(m_CancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                // Cancellation that escapes RunBatchProcessing lands here, usually from a
                // ThrowIfCancellationRequested in a video loop or a cancelled parallel loop.
                AppendStatus("Processing cancelled by user.");
            }
            catch (Exception ex)
            {
                AppendStatus($"Error: {ex.Message}");
            }
            finally
            {
                // Runs on every outcome, so the button labels and flags always return to the idle
                // state and Cancel becomes Close.
                m_IsProcessing = false;
                btnStart.Content = "Start Analysis";
                btnStart.IsEnabled = true;
                btnCancel.Content = "Close";
                m_ProcessingCompleted = true;
            }
        }

        public bool ProcessingCompleted => m_ProcessingCompleted;
        public VideoCatalogService.FaceRecognition.IFaceRecognitionService FaceRecognitionService => m_FaceRecognitionService;

        /// <summary>
        /// During a run this only cancels and the dialog stays open; once the run ends and the
        /// label reads Close, a further press closes with a false dialog result.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (m_IsProcessing)
            {
                m_CancellationTokenSource?.Cancel();
            }
            else
            {
                DialogResult = false;
                Close();
            }
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Handled is checked first so a control that already used Escape keeps it; otherwise
            // Escape behaves like the Cancel button.
            if (e.Handled == false && e.Key == System.Windows.Input.Key.Escape)
            {
                e.Handled = true;
                // Null event args are fine because BtnCancel_Click reads neither argument.
                BtnCancel_Click(this, null);
            }
        }

        private async Task RunBatchProcessing(CancellationToken token)
        {
            // Each run starts with an empty log.
            statusText.Text = "";  // Clear previous results

            // Exactly one mode branch runs; if no mode is checked nothing is logged and
            // BtnStart_Click still runs its finally block.
            if (radioModeLearnFromTags?.IsChecked == true)
            {
                AppendStatus("Learning embeddings from existing actor tags...\n");
                await LearnFromExistingTags(token);
                AppendStatus("\nComplete!");
            }
            else if (radioModeDetectActors?.IsChecked == true)
            {
                // Detect Actors mode
                AppendStatus("Loading actor face embeddings...");

                // Load all actor embeddings
                var actorEmbeddings = await LoadActorEmbeddings();

                // Without any stored embeddings no face can match, so the run stops before
                // fetching the video list.
                if (actorEmbeddings.Count == 0)
                {
                    AppendStatus("No actor embeddings found. Please add actors with portrait images first.");
                    return;
                }

                AppendStatus($"Loaded {actorEmbeddings.Count} actor embeddings.\n");

                // Get videos to process
                long[] videoIds = await GetVideosToProcessAsync();

                if (videoIds.Length == 0)
                {
                    AppendStatus("No videos to process.");
                    return;
                }

                AppendStatus($"Processing {videoIds.Length} videos...\n");

                int processed = 0;
                int skippedAlreadyTagged = 0;
                int actorsFound = 0;

                // Process each video
                for (int videoIndex = 0; videoIndex < videoIds.Length; videoIndex++)
                {
                    // Cancellation is checked once per video here; inside ProcessVideo the same
                    // token stops the parallel thumbnail loop.
                    token.ThrowIfCancellationRequested();

                    long videoId = videoIds[videoIndex];

                    // Check if video already has cast members
                    if (checkSkipAlreadyTagged?.IsChecked == true)
                    {
                        // GetCast is called with a one-element id array; any returned cast member
                        // means the video is skipped.
                        var existingCast = await Task.Run(() => m_VideoCatalog.GetCast(new long[] { videoId }));
                        if (existingCast != null && existingCast.Length > 0)
                        {
                            skippedAlreadyTagged++;
                            AppendStatus($"  Video {videoId}: Skipped (already has actors in cast)");
                            // Skipped videos still advance the bar so it reaches the total at the
                            // end.
                            UpdateProgress(videoIndex + 1, videoIds.Length);
                            continue;
                        }
                    }

                    // ProcessVideo returns the number of actors it added and returns 0 instead of
                    // throwing when something fails.
                    int foundActors = await ProcessVideo(videoId, actorEmbeddings, token, videoIndex, videoIds.Length);
                    actorsFound += foundActors;
                    processed++;
                    UpdateProgress(videoIndex + 1, videoIds.Length);
                }

                // Clean up memory after processing all videos
                GC.Collect();
                // Waits for finalizers queued by the collection above before the summary line is
                // written.
                GC.WaitForPendingFinalizers();

                // The skipped count appears in the summary only when at least one video was
                // skipped.
                if (skippedAlreadyTagged > 0)
                {
                    AppendStatus($"\nComplete! Processed {processed} videos, skipped {skippedAlreadyTagged} (already had actors in cast), found {actorsFound} actor matches.");
                }
                else
                {
                    AppendStatus($"\nComplete! Processed {processed} videos, found {actorsFound} actor matches.");
                }
            }
            else if (radioModeRemoveFaceless?.IsChecked == true)
            {
                // Remove faceless thumbnails mode
                AppendStatus("Removing thumbnails without detected faces...\n");
                await RemoveFacelessThumbnails(token);
                AppendStatus("\nComplete!");
            }
        }

        // Quality settings - uses configured values from Settings
        private int MinFramesForMatch => m_Settings.FaceRecognitionMinFrames;           // Need N frames matching above minConfidence
        private double MinConfidenceForCount => m_Settings.FaceRecognitionMinConfidence; // Per-frame: each counted match must reach this similarity
        private double MinConfidenceForTag => m_Settings.FaceRecognitionConfidenceThreshold; // Tagging: average of the top-MinFramesForMatch per-frame similarities must reach this

        /// <summary>
        /// Scores one video: finds faces in every Nth thumbnail in parallel, matches each face
        /// against all actor embeddings, tallies frames per actor in ActorMatchTally, then adds
        /// each actor whose evaluation says ShouldTag to the cast. videoIndex and totalVideos only
        /// feed the progress bar. Any exception, including an OperationCanceledException from the
        /// token, is caught at the end, logged as an error line and returned as 0; the caller's
        /// loop then meets the cancelled token at its next check.
        /// </summary>
        private async Task<int> ProcessVideo(long videoId, List<(long, string, VideoCatalogService.FaceRecognition.FaceEmbedding)> actorEmbeddings, CancellationToken token, int videoIndex = 0, int totalVideos = 1)
        {
            int totalFacesDetected = 0;
            int thumbnailsProcessed = 0;
            // Per matched actor: unambiguous frames, ambiguous frames (near-tie with a second
            // actor) and the confidence of every counted frame.
            var actorMatches = new VideoCatalogService.FaceRecognition.ActorMatchTally();

            try
            {
                // Get thumbnails for this video
                var thumbnails = await Task.Run(() => m_VideoCatalog.GetThumbnailsForVideo(videoId, true));

                // A video without thumbnails adds nothing and returns 0.
                if (thumbnails == null || thumbnails.Count == 0)
                {
                    AppendStatus($"  Video {videoId}: No thumbnails found");
                    return 0;
                }

                // Positions in this array are the numbers printed as Thumbnail n in the log.
                var thumbnailList = thumbnails.Values.ToArray();

                // Apply frame skip setting - process every Nth thumbnail
                int frameSkip = int.TryParse(txtFrameSkip.Text, out int parsedSkip) ? Math.Max(1, parsedSkip) : m_Settings.FaceRecognitionFrameSkip;
                // The frame skip comes from the text box; a parsed value below 1 becomes 1, and
                // unparsable text falls back to the settings value. Example: 10 thumbnails with
                // skip 3 keep indices 0, 3, 6 and 9, each paired with its original index. The
                // frameSkip <= 1 test keeps every thumbnail and also avoids a modulo by zero if
                // the settings value is 0.
                var thumbnails2 = new List<(int originalIndex, ThumbnailEntry thumbnail)>();
                for (int i = 0; i < thumbnailList.Length; i++)
                {
                    if (frameSkip <= 1 || (i % frameSkip) == 0)
                    {
                        thumbnails2.Add((i, thumbnailList[i]));
                    }
                }
                // Counts entries with empty images too, so the analyzing counter can stop below
                // this total.
                int thumbnailsToProcess = thumbnails2.Count;

                AppendStatus($"  Video {videoId}: {thumbnailList.Length} thumbnails (processing every {frameSkip})");

                // Read once here, before the parallel loop, rather than in every worker.
                bool useCnn = m_Settings.FaceRecognitionUseCnn;

                // The match set is built once per video from id and embedding pairs only; names
                // are kept in the separate lookup below.
                var actorEmbeddingsForMatch = m_FaceRecognitionService.BuildActorMatchSet(actorEmbeddings.Select(ae => (ae.Item1, ae.Item3)));
                // One name per actor id, taken from the first entry; LoadActorEmbeddings gives
                // every entry of an actor the same name.
                var actorNames = actorEmbeddings.GroupBy(ae => ae.Item1).ToDictionary(g => g.Key, g => g.First().Item2);

                // Up to one worker per processor; the token stops new iterations from being
                // scheduled once cancellation is requested.
                var parallelOptions = new ParallelOptions
                {
                    MaxDegreeOfParallelism = Environment.ProcessorCount,
                    CancellationToken = token
                };

                // Process results in order while allowing parallel detection
                var results = new string[thumbnails2.Count];
                // Both arrays are indexed like thumbnails2: each worker writes only its own slot,
                // and the flush task reads the slots in index order.
                var completed = new bool[thumbnails2.Count];
                // Advanced only by the flush task.
                int nextToFlush = 0;

                // Start flush task that outputs results in order
                var flushTask = Task.Run(async () =>
                {
                    // Polls every 50 ms and waits at the first incomplete slot, so log lines keep
                    // thumbnail order even when later thumbnails finish first. A null result, from
                    // an empty image or a thumbnail without faces, uses up its slot without
                    // printing.
                    while (nextToFlush < thumbnails2.Count)
                    {
                        if (completed[nextToFlush])
                        {
                            var idx = nextToFlush;
                            if (results[idx] != null)
                            {
                                AppendStatus(results[idx]);
                            }
                            nextToFlush++;
                        }
                        else
                        {
                            // With the token passed in, cancellation ends this task with an
                            // OperationCanceledException that surfaces when the task is awaited.
                            await Task.Delay(50, token);
                        }
                    }
                }, token);

                // Parallel detection
                await Task.Run(() =>
                {
                    // Each iteration handles one kept thumbnail; shared counters are changed only
                    // through Interlocked.
                    Parallel.For(0, thumbnails2.Count, parallelOptions, i =>
                    {
                        var (originalIndex, thumbnail) = thumbnails2[i];

                        // Empty images are marked complete without a line so the flush task can
                        // move past them.
                        if (thumbnail.Image == null || thumbnail.Image.Length == 0)
                        {
                            results[i] = null;
                            completed[i] = true;
                            return;
                        }

                        // The increment gives this worker its own position number for the progress
                        // text while other workers keep counting.
                        int processedNow = Interlocked.Increment(ref thumbnailsProcessed);
                        UpdateProgressWithThumbnails(videoIndex, totalVideos, processedNow, thumbnailsToProcess, 
                            $"Video {videoId}: analyzing thumbnail {processedNow}/{thumbnailsToProcess}");

                        // All workers call the one shared service instance.
                        var faces = m_FaceRecognitionService.DetectFacesWithEmbeddings(thumbnail.Image, useCnn);
                        Interlocked.Add(ref totalFacesDetected, faces.Length);

                        if (faces.Length > 0)
                        {
                            var foundActors = new List<string>();

                            foreach (var face in faces)
                            {
                                // Best match plus runner-up in one call, so a near-tie between two
                                // actors is reported as ambiguous.
                                var match = m_FaceRecognitionService.FindBestMatchDetailed(face, actorEmbeddingsForMatch, MinConfidenceForCount);
                                // Only Matched and Ambiguous outcomes reach the line or the tally;
                                // any other outcome adds nothing.
                                if (match.Outcome == VideoCatalogService.FaceRecognition.FaceMatchOutcome.Matched)
                                {
                                    string actorName = actorNames.GetValueOrDefault(match.ActorId, "Unknown");
                                    foundActors.Add($"{actorName} ({match.Confidence:P1})");
                                    // A plain match passes no runner-up name.
                                    actorMatches.Add(match, actorName, null);
                                }
                                else if (match.Outcome == VideoCatalogService.FaceRecognition.FaceMatchOutcome.Ambiguous)
                                {
                                    // Cannot tell which of two look-alike characters this frame
                                    // belongs to. Count it for both (it helps raise either one if
                                    // that actor has enough unique frames of its own) but it can
                                    // never tag either one on its own.
                                    string actorName = actorNames.GetValueOrDefault(match.ActorId, "Unknown");
                                    string runnerUpName = actorNames.GetValueOrDefault(match.RunnerUpActorId, "Unknown");
                                    foundActors.Add($"ambiguous: {actorName} ({match.Confidence:P1}) vs {runnerUpName} ({match.RunnerUpConfidence:P1}), counted for both but cannot tag alone");
                                    // The runner-up name is passed as well, so the tally can
                                    // record this frame for both actors.
                                    actorMatches.Add(match, actorName, runnerUpName);
                                }
                            }

                            // Example: Thumbnail 6: 2 face(s) -> name (81.3%), or no match when no
                            // face reached either outcome.
                            results[i] = foundActors.Count > 0
                                ? $"    Thumbnail {originalIndex}: {faces.Length} face(s) -> {string.Join(", ", foundActors)}"
                                : $"    Thumbnail {originalIndex}: {faces.Length} face(s), no match";
                        }

                        // Set after results[i] is written, so the flush task reaches a finished
                        // line.
                        completed[i] = true;
                    });
                }, token);

                // Awaiting the flush task makes every thumbnail line come before the evaluation
                // block.
                await flushTask;

                // Now evaluate all actors - use cumulative score
                int matchCount = 0;
                
                // The header lists the thresholds that the per-actor evaluation below applies.
                AppendStatus($"  Evaluating matches (require {MinFramesForMatch}+ frames at {MinConfidenceForCount:P0}+ per-frame of which at least one unambiguous, {MinConfidenceForTag:P0}+ top-{MinFramesForMatch} avg to tag):");
                
                // Evaluate receives the minimum frame count and the tag threshold; each result
                // prints one summary line, with frame counts split into unambiguous and ambiguous
                // when any ambiguous frame was counted.
                foreach (var result in actorMatches.Evaluate(MinFramesForMatch, MinConfidenceForTag))
                {
                    string ambiguousNote = result.AmbiguousFrames > 0 ? $" ({result.UniqueFrames} unambiguous, {result.AmbiguousFrames} ambiguous)" : "";
                    AppendStatus($"    {result.ActorName}: {result.TotalFrames} frame(s){ambiguousNote}, top-{MinFramesForMatch} avg {result.AverageConfidence:P1}, max {result.MaxConfidence:P1}");
                    
                    if (result.ShouldTag)
                    {
                        // Cast additions are awaited one actor at a time, and only the actors
                        // added count toward the return value.
                        await m_VideoCatalog.AddActorToVideoAsync(videoId, result.ActorId);
                        matchCount++;
                        AppendStatus($"      -> Added to cast!");
                    }
                    else
                    {
                        // Show why not tagged
                        List<string> reasons = new List<string>();
                        // Each failed condition adds its own reason, so several can show together.
                        // Example: 2 frames with 3 needed and an average of 55% against a 60%
                        // threshold yields two reasons.
                        if (result.UniqueFrames == 0) reasons.Add("no unambiguous frame");
                        if (result.TotalFrames < MinFramesForMatch) reasons.Add($"{result.TotalFrames} of {MinFramesForMatch} frames needed");
                        if (result.AverageConfidence < MinConfidenceForTag) reasons.Add($"avg {result.AverageConfidence:P1} below {MinConfidenceForTag:P0}");
                        AppendStatus($"      -> Not tagged: {string.Join("; ", reasons)}");
                    }
                }

                // The thumbnail count here covers only thumbnails with image data.
                AppendStatus($"  Video {videoId} complete: {thumbnailsProcessed} thumbnails, {totalFacesDetected} faces, {matchCount} actors added");
                return matchCount;
            }
            catch (Exception ex)
            {
                // Errors, cancellation included, are logged for this video only, and 0 is returned
                // so the batch goes on to the next video.
                AppendStatus($"  Error processing video {videoId}: {ex.Message}");
                return 0;
            }
        }

        /// <summary>
        /// For each cast member of each video, finds the face across all thumbnails that is most
        /// similar to any stored embedding of that actor and saves it as a new embedding whose
        /// source is video_ followed by the video id. An actor needs at least one existing
        /// embedding to be matched. Video-sourced entries are remembered so an actor is learned
        /// from a given video only once, and each saved face joins the actor's list for the videos
        /// that follow.
        /// </summary>
        private async Task LearnFromExistingTags(CancellationToken token)
        {
            // Get videos to process
            long[] videoIds = await GetVideosToProcessAsync();

            if (videoIds.Length == 0)
            {
                AppendStatus("No videos to process for learning.");
                return;
            }

            AppendStatus($"Processing {videoIds.Length} videos...\n");

            // Get all actors for name lookup
            var actorNames = new Dictionary<long, string>();
            // Names are built the same way as in LoadActorEmbeddings: first and last name trimmed,
            // or Actor followed by the id when both are empty.
            var actors = await Task.Run(() => m_VideoCatalog.GetActors(null, null, null, true));
            if (actors != null)
            {
                foreach (var actor in actors)
                {
                    string name = $"{actor.FirstName} {actor.LastName}".Trim();
                    if (string.IsNullOrEmpty(name))
                        name = $"Actor {actor.ID}";
                    actorNames[actor.ID] = name;
                }
            }

            // Load existing embeddings per actor
            var existingActorEmbeddings = await ActorEmbeddings.GetAllAsync(m_VideoCatalog);
            // Grows during the run as new embeddings are learned.
            var embeddingsByActor = new Dictionary<long, List<VideoCatalogService.FaceRecognition.FaceEmbedding>>();
            // Keys join actor id and source type, so actor 12 with source video_345 gives
            // 12_video_345, the same text as sourceKey built for the cast member below.
            var existingVideoSources = new HashSet<string>();
            
            if (existingActorEmbeddings != null)
            {
                foreach (var entry in existingActorEmbeddings)
                {
                    // Track video sources already processed
                    if (!string.IsNullOrEmpty(entry.SourceType) && entry.SourceType.StartsWith("video_"))
                    {
                        existingVideoSources.Add($"{entry.ActorID}_{entry.SourceType}");
                    }
                    
                    // Initialize list for actor if not exists
                    if (!embeddingsByActor.ContainsKey(entry.ActorID))
                    {
                        embeddingsByActor[entry.ActorID] = new List<VideoCatalogService.FaceRecognition.FaceEmbedding>();
                    }
                    
                    // Add embedding
                    var existingEmbedding = VideoCatalogService.FaceRecognition.FaceEmbedding.FromBytes(entry.Embedding);
                    // Entries that FromBytes cannot read are left out, but the actor still gets a
                    // list, possibly empty, which the cast check treats as having no embeddings.
                    if (existingEmbedding != null)
                    {
                        embeddingsByActor[entry.ActorID].Add(existingEmbedding);
                    }
                }
            }

            // The per-actor counts listed here reflect stored embeddings before anything is
            // learned in this run.
            AppendStatus($"Loaded embeddings for {embeddingsByActor.Count} actors.");
            foreach (var kvp in embeddingsByActor)
            {
                string actorName = actorNames.TryGetValue(kvp.Key, out var n) ? n : $"Actor {kvp.Key}";
                AppendStatus($"  {actorName}: {kvp.Value.Count} embedding(s)");
            }
            AppendStatus("");

            int processed = 0;
            int learned = 0;
            int skipped = 0;
            int noEmbeddings = 0;
            int noFacesDetected = 0;
            int belowThreshold = 0;

            foreach (long videoId in videoIds)
            {
                // Cancellation is checked once per video; a video already started is finished
                // first.
                token.ThrowIfCancellationRequested();

                // Get cast members for this video
                var cast = await Task.Run(() => m_VideoCatalog.GetCast(new long[] { videoId }));
                // Videos without cast count as processed but print nothing.
                if (cast == null || cast.Length == 0)
                {
                    processed++;
                    UpdateProgress(processed, videoIds.Length);
                    continue;
                }

                // Get thumbnails
                var thumbnails = await Task.Run(() => m_VideoCatalog.GetThumbnailsForVideo(videoId, true));
                if (thumbnails == null || thumbnails.Count == 0)
                {
                    AppendStatus($"  Video {videoId}: No thumbnails");
                    processed++;
                    UpdateProgress(processed, videoIds.Length);
                    continue;
                }

                var thumbnailArray = thumbnails.Values.ToArray();
                // The thumbnail array is shared by every cast member of this video.
                AppendStatus($"  Video {videoId}: {cast.Length} actor(s) in cast, {thumbnailArray.Length} thumbnails");

                // Process each cast member
                foreach (var actor in cast)
                {
                    // Check if already has embedding from this video
                    string sourceKey = $"{actor.ID}_video_{videoId}";
                    // A video already used for this actor is skipped before any face detection.
                    if (existingVideoSources.Contains(sourceKey))
                    {
                        skipped++;
                        AppendStatus($"    {actor.FirstName} {actor.LastName}: Already learned from this video");
                        continue;
                    }

                    // Check if we have at least one existing embedding to match against
                    if (!embeddingsByActor.ContainsKey(actor.ID) || embeddingsByActor[actor.ID].Count == 0)
                    {
                        // Counted once per cast member and video, so one actor without embeddings
                        // can be counted several times.
                        noEmbeddings++;
                        AppendStatus($"    {actor.FirstName} {actor.LastName} (ID {actor.ID}): No existing embeddings to match against");
                        continue;
                    }

                    // The actor's own list is read here, so embeddings learned from earlier videos
                    // in this run take part in the matching.
                    var actorEmbeddings = embeddingsByActor[actor.ID];
                    AppendStatus($"    {actor.FirstName} {actor.LastName}: Matching against {actorEmbeddings.Count} embedding(s)...");

                    // Find best matching face across all thumbnails
                    VideoCatalogService.FaceRecognition.FaceEmbedding bestFace = null;
                    // Starting at 0 means any positive similarity can set bestFace; if none is
                    // above 0, bestFace stays null.
                    double bestSimilarity = 0;
                    int totalFacesInVideo = 0;

                    // Every thumbnail is scanned again for each cast member, so a cast of 3 with
                    // 40 thumbnails means 120 detection calls.
                    foreach (var thumbnail in thumbnailArray)
                    {
                        if (thumbnail.Image == null || thumbnail.Image.Length == 0)
                            continue;

                        // Use CNN detection setting from preferences
                        bool useCnn = m_Settings.FaceRecognitionUseCnn;
                        // The CNN setting is read from the preferences for each thumbnail.
                        var faces = await Task.Run(() => m_FaceRecognitionService.DetectFacesWithEmbeddings(thumbnail.Image, useCnn));
                        totalFacesInVideo += faces.Length;
                        
                        foreach (var face in faces)
                        {
                            // A face whose detection confidence lies strictly between 0 and 1 is
                            // passed over; a value of 0, or of 1 and above, is compared.
                            if (face.DetectionConfidence > 0 && face.DetectionConfidence < 1.0)
                                continue;

                            // Compare against all existing embeddings, keep best match
                            foreach (var existingEmbedding in actorEmbeddings)
                            {
                                // The best pair is kept over every face and every stored
                                // embedding; the strict greater-than keeps the first of equal
                                // similarities.
                                double similarity = m_FaceRecognitionService.CalculateSimilarity(face, existingEmbedding);
                                if (similarity > bestSimilarity)
                                {
                                    bestSimilarity = similarity;
                                    bestFace = face;
                                }
                            }
                        }
                    }

                    // Counted once per cast member when no thumbnail of the video held any face.
                    if (totalFacesInVideo == 0)
                    {
                        noFacesDetected++;
                        AppendStatus($"      No faces detected in any thumbnail");
                    }
                    else
                    {
                        AppendStatus($"      Detected {totalFacesInVideo} face(s), best match: {bestSimilarity:P1}");
                        
                        // Only save if above threshold
                        const double minSimilarityThreshold = 0.58;
                        // The threshold is inclusive: 0.58 is saved, 0.579 is not.
                        if (bestFace != null && bestSimilarity >= minSimilarityThreshold)
                        {
                            // After saving, the source key and the face are added in memory as
                            // well, so this actor is not learned again from this video and later
                            // videos can match against this face.
                            await Task.Run(() => m_VideoCatalog.SaveActorFaceEmbedding(actor.ID, bestFace.ToBytes(), $"video_{videoId}"));
                            learned++;
                            AppendStatus($"      -> Learned new embedding!");
                            
                            // Track that we processed this video
                            existingVideoSources.Add(sourceKey);
                            
                            // Add new embedding to the list so it can be used for next video
                            embeddingsByActor[actor.ID].Add(bestFace);
                        }
                        else if (bestFace != null)
                        {
                            // When faces were found but none had a positive similarity, bestFace
                            // is null and neither this counter nor learned changes.
                            belowThreshold++;
                            AppendStatus($"      Below {minSimilarityThreshold:P0} threshold, not saved");
                        }
                    }
                }

                processed++;
                UpdateProgress(processed, videoIds.Length);
            }

            AppendStatus($"\nSummary:");
            AppendStatus($"  Learned: {learned} new embeddings");
            AppendStatus($"  Skipped: {skipped} (already existed)");
            if (noEmbeddings > 0)
                AppendStatus($"  No reference embeddings: {noEmbeddings} actors");
            if (noFacesDetected > 0)
                AppendStatus($"  No faces detected: {noFacesDetected} videos");
            // The 58% in the message below is written out by hand and matches
            // minSimilarityThreshold.
            if (belowThreshold > 0)
                AppendStatus($"  Below threshold: {belowThreshold} (best match < 58%)");
        }

        /// <summary>
        /// Deletes thumbnails in which DetectFaceCount finds no face, checking every Nth thumbnail
        /// of each video in parallel and then deleting them one at a time. Thumbnails left out by
        /// the frame skip are never deleted. When every thumbnail of a video would go, the first
        /// one is kept so the video is not left without thumbnails.
        /// </summary>
        private async Task RemoveFacelessThumbnails(CancellationToken token)
        {
            // Get videos to process
            long[] videoIds = await GetVideosToProcessAsync();

            if (videoIds.Length == 0)
            {
                AppendStatus("No videos to process.");
                return;
            }

            AppendStatus($"Processing {videoIds.Length} videos...\n");

            int totalRemoved = 0;
            int totalChecked = 0;

            // Apply frame skip setting - same preference as actor identification, same UI control
            int frameSkip = int.TryParse(txtFrameSkip.Text, out int parsedSkip) ? Math.Max(1, parsedSkip) : m_Settings.FaceRecognitionFrameSkip;

            // The frame skip parsed above, with the same rules as in ProcessVideo, applies to
            // every video of the run.
            for (int videoIndex = 0; videoIndex < videoIds.Length; videoIndex++)
            {
                token.ThrowIfCancellationRequested();

                long videoId = videoIds[videoIndex];

                // Get thumbnails for this video
                var thumbnails = await Task.Run(() => m_VideoCatalog.GetThumbnailsForVideo(videoId, true));

                if (thumbnails == null || thumbnails.Count == 0)
                {
                    AppendStatus($"  Video {videoId}: No thumbnails");
                    UpdateProgress(videoIndex + 1, videoIds.Length);
                    continue;
                }

                var allThumbnails = thumbnails.Values.ToArray();
                // Index 0 always passes the skip test, so the first thumbnail is always scanned.
                var scannedThumbnails = new List<ThumbnailEntry>();
                for (int i = 0; i < allThumbnails.Length; i++)
                {
                    if (frameSkip <= 1 || (i % frameSkip) == 0)
                    {
                        scannedThumbnails.Add(allThumbnails[i]);
                    }
                }

                AppendStatus($"  Video {videoId}: checking {scannedThumbnails.Count} of {allThumbnails.Length} thumbnails");

                // Check each thumbnail for faces in parallel
                var toRemove = new ConcurrentBag<long>();
                // Shared by the parallel workers and changed only through Interlocked.
                int checked_count = 0;
                // Math.Max keeps the degree of parallelism at 1 or more.
                int degreeOfParallelism = Math.Max(1, Environment.ProcessorCount);

                // The body does its work synchronously and returns a completed ValueTask; a
                // cancelled token stops the loop with an OperationCanceledException that this
                // method does not catch, so it reaches BtnStart_Click.
                await Parallel.ForEachAsync(scannedThumbnails, new ParallelOptions { MaxDegreeOfParallelism = degreeOfParallelism, CancellationToken = token }, (thumbnail, ct) =>
                {
                    // Empty images count as checked but are never queued for deletion and do not
                    // update the progress bar.
                    if (thumbnail.Image == null || thumbnail.Image.Length == 0)
                    {
                        Interlocked.Increment(ref checked_count);
                        return ValueTask.CompletedTask;
                    }

                    // A thumbnail is queued only when the detected face count is exactly 0; the
                    // ConcurrentBag takes ids from several workers at once.
                    if (m_FaceRecognitionService.DetectFaceCount(thumbnail.Image, false) == 0)
                    {
                        toRemove.Add(thumbnail.ID);
                    }

                    int checkedNow = Interlocked.Increment(ref checked_count);
                    UpdateProgressWithThumbnails(videoIndex, videoIds.Length, checkedNow, scannedThumbnails.Count, $"Video {videoId}");
                    return ValueTask.CompletedTask;
                });

                // If every thumbnail was faceless, keep one - never leave the video with none
                List<long> toRemoveList = toRemove.ToList();
                // True only when every thumbnail of the video is queued, which needs every one to
                // have been scanned. Example: 5 thumbnails, skip 1, none with a face: 4 are
                // deleted and the first is kept. With skip 3 over 10 thumbnails at most 4 are
                // scanned, so this never triggers.
                if (allThumbnails.Length > 0 && toRemoveList.Count >= allThumbnails.Length)
                {
                    // The first thumbnail is always scanned, so in this branch it is in the list
                    // and removing it keeps exactly one.
                    long keepId = allThumbnails[0].ID;
                    toRemoveList.RemoveAll(id => id == keepId);
                    // A string resource by that key is used if present; otherwise the built-in
                    // text is used, with {0} replaced by the thumbnail count.
                    string keptMessage = Application.Current.TryFindResource("Status_FacelessKeepingLastThumbnail") as string
                        ?? "No faces found in any of {0} thumbnails - keeping one so the video is not left without any";
                    AppendStatus($"    {string.Format(keptMessage, allThumbnails.Length)}");
                }

                // Delete the faceless thumbnails found in this video
                foreach (long thumbId in toRemoveList)
                {
                    // Cancellation between deletes leaves thumbnails deleted so far deleted and
                    // the rest in place.
                    token.ThrowIfCancellationRequested();
                    // Each deletion is its own catalog call, run off the UI thread.
                    await Task.Run(() => m_VideoCatalog.DeleteThumbnail(thumbId));
                }

                totalRemoved += toRemoveList.Count;
                // The checked total counts scanned thumbnails, including those with empty images.
                totalChecked += scannedThumbnails.Count;
                AppendStatus($"    Removed {toRemoveList.Count} faceless thumbnails");
                UpdateProgress(videoIndex + 1, videoIds.Length);
            }

            AppendStatus($"\nSummary: checked {totalChecked} thumbnails, removed {totalRemoved} without faces.");
        }

        /// <summary>
        /// Returns one tuple per readable stored embedding: actor id, display name and the
        /// embedding. An actor with several embeddings appears several times, and actors with none
        /// do not appear at all.
        /// </summary>
        private async Task<List<(long, string, VideoCatalogService.FaceRecognition.FaceEmbedding)>> LoadActorEmbeddings()
        {
            var result = new List<(long, string, VideoCatalogService.FaceRecognition.FaceEmbedding)>();

            // Get actor names
            var actorNames = new Dictionary<long, string>();
            var actors = await Task.Run(() => m_VideoCatalog.GetActors(null, null, null, true));
            if (actors != null)
            {
                foreach (var actor in actors)
                {
                    // Trimming means a missing first or last name leaves no stray space; with both
                    // empty, actor 17 is named Actor 17.
                    string name = $"{actor.FirstName} {actor.LastName}".Trim();
                    if (string.IsNullOrEmpty(name))
                        name = $"Actor {actor.ID}";
                    actorNames[actor.ID] = name;
                }
            }

            // Get all embeddings from ActorFaceEmbeddings (supports multiple per actor)
            var embeddings = await ActorEmbeddings.GetAllAsync(m_VideoCatalog);
            if (embeddings != null)
            {
                foreach (var entry in embeddings)
                {
                    var embedding = VideoCatalogService.FaceRecognition.FaceEmbedding.FromBytes(entry.Embedding);
                    // Entries that FromBytes cannot read are left out.
                    if (embedding != null)
                    {
                        string name = actorNames.TryGetValue(entry.ActorID, out var n) ? n : $"Actor {entry.ActorID}";
                        result.Add((entry.ActorID, name, embedding));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Selected videos take precedence over filtered ones, and anything else means all videos;
        /// the stored arrays are returned as they are.
        /// </summary>
        private async Task<long[]> GetVideosToProcessAsync()
        {
            if (radioSelectedVideos.IsChecked == true)
            {
                return m_SelectedVideoIds;
            }
            else if (radioFilteredVideos.IsChecked == true)
            {
                return m_FilteredVideoIds;
            }
            else
            {
                // All videos - get all video IDs from database
                try
                {
                    var query = new VideoQuery();  // Empty query returns all videos
                    var videos = await m_VideoCatalog.SearchVideosAsync(query);
                    // A null search result or any exception in this branch yields an empty array,
                    // which callers report as having no videos to process.
                    return videos?.Select(v => v.ID).ToArray() ?? Array.Empty<long>();
                }
                catch
                {
                    return Array.Empty<long>();
                }
            }
        }

        /// <summary>
        /// Posts the append to the dispatcher, so it can be called from worker threads; messages
        /// posted from one thread are appended in the order they were posted.
        /// </summary>
        private void AppendStatus(string message)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // The view follows new lines only when it was already at the bottom, within 1
                // unit, so a user reading earlier lines is not moved.
                bool shouldScrollToEnd = statusText.VerticalOffset + statusText.ViewportHeight >= statusText.ExtentHeight - 1.0;

                statusText.AppendText(message + "\n");

                if (shouldScrollToEnd)
                {
                    statusText.ScrollToEnd();
                }
            });
        }

        /// <summary>
        /// Copies the selected text if there is any, otherwise the whole log; an empty log copies
        /// nothing.
        /// </summary>
        private void BtnCopyLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string textToCopy = string.IsNullOrEmpty(statusText.SelectedText) == false 
                    ? statusText.SelectedText 
                    : statusText.Text;

                if (string.IsNullOrEmpty(textToCopy) == false)
                {
                    Clipboard.SetText(textToCopy);
                }
            }
            catch (Exception)
            {
                // Clipboard may fail in some environments, ignore silently
            }
        }

        /// <summary>
        /// Posted to the dispatcher so worker code can call it; the bar's maximum is reset on each
        /// call and the text reads like 3 / 10.
        /// </summary>
        private void UpdateProgress(int current, int total)
        {
            Dispatcher.BeginInvoke(() =>
            {
                progressBar.Maximum = total;
                progressBar.Value = current;
                progressText.Text = $"{current} / {total}";
            });
        }

        /// <summary>
        /// The bar counts whole videos, and the current video's thumbnail fraction is added on top.
        /// </summary>
        private void UpdateProgressWithThumbnails(int videoIndex, int totalVideos, int thumbnailIndex, int totalThumbnails, string videoInfo)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // Progress is based on video index, with sub-progress for thumbnails within the video
                double videoProgress = videoIndex;
                // Example: third video (index 2) of 4 with 5 of 20 thumbnails done gives 2.25 of a
                // maximum of 4; with no thumbnails the value stays at the video index.
                if (totalThumbnails > 0)
                {
                    videoProgress += (double)thumbnailIndex / totalThumbnails;
                }
                
                progressBar.Maximum = totalVideos;
                progressBar.Value = videoProgress;
                progressText.Text = videoInfo;
            });
        }
    }
}
