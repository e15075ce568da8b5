/*
 * Runs the enabled AI engines over a video's captured screenshots and stores what they find
 * against the frames and the video. It gets the scene/object, image-tagging and trained-tag
 * services from the main window, initializing each on demand. It loads per-session statistics
 * once, guarded by instance flags. It then picks every frameSkip-th screenshot with a positive id
 * and runs each engine off the calling thread. Each result becomes a classification row, a
 * thumbnail tag and, once per tag id, a video tag, while progress is posted through the
 * dispatcher. Image-tag statistics are saved at the end, and any exception ends the work silently.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace ZalnoNia
{
    public partial class AddVideos
    {
        /// <summary>
        /// Needs videoFileId to be the catalog id of the video, because every video-level tag link
        /// is written against it. The screenshots in captured_video.CapturedImages need catalog ids
        /// already assigned, since frames with an id of zero or less are skipped.
        /// </summary>
        private async Task SaveMetadataWithDetectionAsync(VideoEntry captured_video, long videoFileId)
        {
            try
            {
                // Sets the bar to 99 of 100 first; once frames are processed, the per-frame
                // updates below report values between 60 and 100 instead.
                UpdateProgress(99, 100, "Running scene classification...");

                // Get scene classification service from MainWindow (shared instance)
                var sceneService = MainWindow.m_MainWindow.GetSceneClassificationService();
                // Only attempt on-demand initialization when scene classification or object detection
                // is actually enabled for this video — avoids loading heavy models for tag-only or trained-tag-only jobs
                if (captured_video.Settings.EnableSceneClassification ||
                    captured_video.Settings.EnableObjectDetection)
                {
                    // The service is fetched again after the on-demand attempt, because the
                    // earlier reference may be null or may still report not initialized.
                    if (sceneService == null || !sceneService.IsInitialized)
                    {
                        // Try to initialize on-demand
                        MainWindow.m_MainWindow.TryInitializeSceneClassificationOnDemand();
                        sceneService = MainWindow.m_MainWindow.GetSceneClassificationService();
                    }
                }
                // Computed even when neither scene option is enabled, so a service that is already
                // initialized counts as ready without an initialization attempt.
                bool sceneServiceReady = sceneService != null &&
                                         sceneService.IsInitialized;

                // Fetch image tagging service if enabled for this job
                VideoCatalogService.ImageTagging.IImageTaggingService? tagService = null;
                // Image tagging is looked up only when this video asks for it, so tagService stays
                // null otherwise and RunImageTagging below is false.
                if (captured_video.Settings.EnableImageTagging)
                {
                    tagService = MainWindow.m_MainWindow.GetImageTaggingService();
                    // Same pattern as the scene service: try to initialize once, then re-read the
                    // reference from the main window.
                    if (tagService == null || !tagService.IsInitialized)
                    {
                        MainWindow.m_MainWindow.TryInitializeImageTaggingOnDemand();
                        tagService = MainWindow.m_MainWindow.GetImageTaggingService();
                    }
                    // Push the selected packs to the tagging service.
                    tagService?.SetActivePacks((System.Collections.Generic.IEnumerable<string>)captured_video.Settings.TagPacks ?? System.Array.Empty<string>());
                    // Load per-tag stats from the catalog once, keyed by the vocabulary hash.
                    if (tagService != null && tagService.IsInitialized && !m_TagStatisticsLoaded)
                    {
                        m_TagStatisticsLoaded = true; // set before await to prevent re-entry from concurrent workers
                        try
                        {
                            // With a null or empty vocabulary hash, no statistics are looked up,
                            // and the flag stays set, so no later video retries this.
                            string? vocabHash = tagService.VocabularyHash;
                            if (!string.IsNullOrEmpty(vocabHash))
                            {
                                // The catalog read runs on the thread pool so the awaiting caller
                                // is not blocked while the blob is fetched.
                                var statsBlob = await Task.Run(() => m_VideoCatalog.GetTagStatistics(vocabHash));
                                // When no blob is stored for this hash, the service keeps whatever
                                // statistics it already has.
                                if (statsBlob != null) tagService.LoadStatisticsBlob(statsBlob);
                            }
                        }
                        catch (Exception) { /* non-blocking */ }
                    }
                }

                // Fetch trained tag service if enabled for this job
                VideoCatalogService.TrainedTags.ITrainedTagService? trainedTagService = null;
                // Trained tags are resolved only when enabled; a null service here skips both the
                // aggregate load and the per-frame matching.
                if (captured_video.Settings.EnableTrainedTags)
                {
                    trainedTagService = MainWindow.m_MainWindow.GetTrainedTagService();
                    // If initialization fails again, trainedTagService stays null or uninitialized
                    // and RunTrainedTags ends up false.
                    if (trainedTagService == null || !trainedTagService.IsInitialized)
                    {
                        MainWindow.m_MainWindow.TryInitializeTrainedTagsOnDemand();
                        trainedTagService = MainWindow.m_MainWindow.GetTrainedTagService();
                    }
                }

                // Load trained tag aggregate stats once at session start — called after EnableTrainedTags is resolved
                if (trainedTagService != null && trainedTagService.IsInitialized && !m_TrainedTagsLoaded)
                {
                    // The flag is set before the await, as with the tag statistics. If LoadAsync
                    // throws, the outer catch ends all detection for this video and the flag stays
                    // set.
                    m_TrainedTagsLoaded = true;
                    await TrainedTagProxyLoader.LoadAsync(m_VideoCatalog, trainedTagService);
                }

                // Determine which engines to run for this video (from per-video settings)
                bool RunSceneClassification = captured_video.Settings.EnableSceneClassification
                                 && sceneServiceReady
                                 && sceneService!.HasSceneModel;
                // The null-forgiving use of sceneService is sound here because sceneServiceReady,
                // checked first, already requires it to be non-null.
                bool RunObjectDetection = captured_video.Settings.EnableObjectDetection
                                 && sceneServiceReady
                                 && sceneService!.HasObjectModel;
                // Only IsInitialized is required for tagging, whereas trained tags below also need
                // HasTags, so an empty trained-tag set is skipped.
                bool RunImageTagging = captured_video.Settings.EnableImageTagging
                                 && tagService != null
                                 && tagService.IsInitialized;
                bool RunTrainedTags = captured_video.Settings.EnableTrainedTags
                                 && trainedTagService != null
                                 && trainedTagService.IsInitialized
                                 && trainedTagService.HasTags;

                // When no engine qualifies, nothing else runs for this video, including the
                // statistics save at the end.
                if (RunSceneClassification || RunObjectDetection || RunImageTagging || RunTrainedTags)
                {
                    int frameSkip     = captured_video.Settings.SceneClassificationFrameSkip;
                    float minConfidence = (float)captured_video.Settings.SceneClassificationMinConfidence;
                    // A sensitivity of zero or below falls back to 3.0, so an unset setting still
                    // gives the tagger a usable value.
                    float tagSensitivity = captured_video.Settings.ImageTaggingSensitivity > 0
                        ? (float)captured_video.Settings.ImageTaggingSensitivity
                        : 3.0f;
                    // Pre-capture on UI thread to avoid cross-thread access inside Task.Run
                    string? tagModelName = RunImageTagging
                        ? System.IO.Path.GetFileNameWithoutExtension(tagService!.LoadedModelFile)
                        : null;

                    // framesToProcess = actual frames that will be scored (not total shots),
                    // so the progress bar advances evenly.
                    int totalShots = captured_video.CapturedImages.Count;
                    // Ceiling division matching the skip rule below: 10 shots with frameSkip 3
                    // gives (10+2)/3 = 4, for positions 0, 3, 6 and 9. Shots later dropped for a
                    // bad id still count here, so the bar can stop short of 100%.
                    int framesToProcess = frameSkip > 1
                        ? (totalShots + frameSkip - 1) / frameSkip
                        : totalShots;
                    int processedFrames = 0;

                    // Enumerate frame shots synchronously before any background work;
                    // only iterate here, results carry plain data.
                    var framesToScore = new System.Collections.Generic.List<(VideoScreen.CapturedImage shot, long frameCatalogId)>();
                    {
                        // The index advances for every shot, including ones with bad ids, so the
                        // choice follows list position rather than the count of valid shots.
                        int shotIndex2 = 0;
                        foreach (var capturedImage in captured_video.CapturedImages)
                        {
                            if (frameSkip > 1 && shotIndex2 % frameSkip != 0) { shotIndex2++; continue; }
                            shotIndex2++;
                            // A non-positive id means the screenshot has no catalog row to attach
                            // results to.
                            if (capturedImage.id <= 0) continue;
                            framesToScore.Add((capturedImage, capturedImage.id));
                        }
                    }

                    // Track which tag IDs have already been linked to the video during this run.
                    var savedTagIds = new System.Collections.Generic.HashSet<long>();

                    // Frames are handled one after another, and within a frame the engines run in
                    // a fixed order: scene, object, tag, then custom.
                    foreach (var (capturedImage, currentImageId) in framesToScore)
                    {
                        processedFrames++;
                        // The posted delegate reads processedFrames when it runs, not when it is
                        // queued, so it shows the count at that moment. The null-conditional calls
                        // skip the update when there is no application or dispatcher.
                        _ = Application.Current?.Dispatcher?.BeginInvoke(() =>
                        {
                            int i = processedFrames;
                            int t = framesToProcess;
                            double pct = t > 0 ? i * 100.0 / t : 0;
                            // ETA is the remaining frames divided by throughput, rounded to
                            // nearest: t=40, i=10, 2.5 fps gives 30/2.5 + 0.5 = 12.5, truncated to
                            // 12. It is -1 when the rate is unknown or nothing remains.
                            int eta = m_FramesPerSecond > 0 && t > i
                                ? (int)((t - i) / m_FramesPerSecond + 0.5) : -1;
                            // Maps frame progress onto the 60–100 band: pct 50 gives 60 + 20 = 80.
                            UpdateProgress(60 + (int)(pct * 0.40), 100,
                                $"{i}/{t} screenshots ({pct:0}%)  OCR–{m_OCRThreads} OBJ–{m_ObjectThreads} FR–{m_FaceRecognitionThreads} CLIP–{m_ClipThreads}",
                                eta: eta, frames: i);
                        });
                        // Frames without image bytes are skipped after they have already been
                        // counted toward progress.
                        byte[]? imageData = capturedImage.GetImageData();
                        if (imageData == null || imageData.Length == 0)
                            continue;

                        // Scene classification
                        if (RunSceneClassification)
                        {
                            // Inference runs on the thread pool; the results are then written one
                            // at a time on the awaiting context.
                            var sceneResults = await Task.Run(() =>
                                sceneService!.ClassifyScene(imageData!, minConfidence));
                            foreach (var sceneResult in sceneResults)
                            {
                                await m_VideoCatalog.SaveSceneClassificationAsync(
                                    currentImageId, sceneResult.Label, sceneResult.Confidence, "resnet50_places365", "scene");
                                // The second argument differs per engine: 1 here, 2 for objects, 3
                                // for image tags and 4 for trained tags.
                                long tagId = await m_VideoCatalog.GetOrCreateSceneTagAsync(sceneResult.Label, 1);
                                // The classification row is already saved, so when no tag id comes
                                // back only the thumbnail and video links are skipped.
                                if (tagId > 0)
                                {
                                    m_AiTagsAddedDuringIndexing = true;
                                    await m_VideoCatalog.TagThumbnailWithConfidenceAsync(currentImageId, tagId, sceneResult.Confidence);
                                    // Link each tag to the video only once.
                                    if (!savedTagIds.Contains(tagId))
                                    {
                                        // The video link uses the confidence of the first result
                                        // that produced this tag id in this run. The same set is
                                        // shared by all four engines and all frames, so later
                                        // results with the same id do not add another link.
                                        await m_VideoCatalog.TagVideoWithConfidenceAsync(videoFileId, tagId, sceneResult.Confidence);
                                        savedTagIds.Add(tagId);
                                    }
                                }
                            }
                        }

                        // Object detection (YOLOX)
                        if (RunObjectDetection)
                        {
                            // Falls back to a fixed file name when the service reports no loaded
                            // object model file; the name is worked out again for every frame.
                            string objectModelName = System.IO.Path.GetFileNameWithoutExtension(
                                sceneService!.LoadedObjectModelFile ?? "yolox_l.onnx");
                            var objectResults = await Task.Run(() =>
                                sceneService!.DetectObjects(imageData!, minConfidence));
                            foreach (var objectResult in objectResults)
                            {
                                await m_VideoCatalog.SaveSceneClassificationAsync(
                                    currentImageId, objectResult.Label, objectResult.Confidence, objectModelName, "object");
                                long tagId = await m_VideoCatalog.GetOrCreateSceneTagAsync(objectResult.Label, 2);
                                if (tagId > 0)
                                {
                                    m_AiTagsAddedDuringIndexing = true;
                                    await m_VideoCatalog.TagThumbnailWithConfidenceAsync(currentImageId, tagId, objectResult.Confidence);
                                    if (!savedTagIds.Contains(tagId))
                                    {
                                        await m_VideoCatalog.TagVideoWithConfidenceAsync(videoFileId, tagId, objectResult.Confidence);
                                        savedTagIds.Add(tagId);
                                    }
                                }
                            }
                        }

                        // Image tagging
                        if (RunImageTagging)
                        {
                            // tagModelName was captured before the loop, so the stored model name
                            // comes from the file loaded when this run began.
                            var imageTagResults = await Task.Run(() =>
                                tagService!.TagImage(imageData!, tagSensitivity));
                            foreach (var imageTagResult in imageTagResults)
                            {
                                await m_VideoCatalog.SaveSceneClassificationAsync(
                                    currentImageId, imageTagResult.Label, imageTagResult.Confidence, tagModelName!, "tag");
                                long tagId = await m_VideoCatalog.GetOrCreateSceneTagAsync(imageTagResult.Label, 3);
                                if (tagId > 0)
                                {
                                    m_AiTagsAddedDuringIndexing = true;
                                    await m_VideoCatalog.TagThumbnailWithConfidenceAsync(currentImageId, tagId, imageTagResult.Confidence);
                                    if (!savedTagIds.Contains(tagId))
                                    {
                                        await m_VideoCatalog.TagVideoWithConfidenceAsync(videoFileId, tagId, imageTagResult.Confidence);
                                        savedTagIds.Add(tagId);
                                    }
                                }
                            }
                        }

                        // Trained tags — stored as SceneType='custom' rows.
                        if (RunTrainedTags)
                        {
                            // No threshold is passed here, unlike the other engines; the cosine
                            // score of each match stands in for confidence in every write below.
                            var trainedMatchResults = await Task.Run(() =>
                                trainedTagService!.ClassifyImageBytes(imageData!));

                            foreach (var trainedMatchResult in trainedMatchResults)
                            {
                                // Trained matches also carry bounding-box JSON, which is stored
                                // with the row; the other engines do not pass it.
                                await m_VideoCatalog.SaveSceneClassificationAsync(
                                    currentImageId, trainedMatchResult.Name, trainedMatchResult.Cosine,
                                    trainedTagService!.ModelId, "custom", trainedMatchResult.BoundingBoxJson);
                                long tagId = await m_VideoCatalog.GetOrCreateSceneTagAsync(trainedMatchResult.Name, 4);
                                if (tagId > 0)
                                {
                                    m_AiTagsAddedDuringIndexing = true;
                                    await m_VideoCatalog.TagThumbnailWithConfidenceAsync(currentImageId, tagId, trainedMatchResult.Cosine);
                                    if (!savedTagIds.Contains(tagId))
                                    {
                                        await m_VideoCatalog.TagVideoWithConfidenceAsync(videoFileId, tagId, trainedMatchResult.Cosine);
                                        savedTagIds.Add(tagId);
                                    }
                                }
                            }
                        }
                    }

                    // Persist the updated per-tag statistics for the current vocabulary.
                    if (RunImageTagging)
                    {
                        // Runs once after all frames, so the statistics gathered across every
                        // scored frame are written in one save.
                        try
                        {
                            string? vocabHash = tagService!.VocabularyHash;
                            var statsBlob = tagService.GetStatisticsBlob();
                            if (!string.IsNullOrEmpty(vocabHash) && statsBlob != null)
                            {
                                // The frame count is clamped before narrowing: a 64-bit count
                                // above 2147483647 is stored as int.MaxValue instead of wrapping
                                // to a negative number.
                                await Task.Run(() => m_VideoCatalog.SaveTagStatistics(System.IO.Path.GetFileNameWithoutExtension(tagService.LoadedModelFile), vocabHash, tagService.TagCount, (int)Math.Min(int.MaxValue, tagService.StatisticsFrameCount), statsBlob));
                            }
                        }
                        catch (Exception) { /* non-blocking */ }
                    }
                }
            }
            catch (Exception)
            {
                // If metadata saving or scene classification fails, continue without it
                // The video is already saved, so this is not critical
            }
        }
    }
}
