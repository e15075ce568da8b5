using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Text.Json;

namespace VideoCatalogService.ImageTagging
{
    /// <summary>
    /// Service for auto-tagging image content in video thumbnails.
    /// </summary>
    public interface IImageTaggingService : IDisposable
    {
        /// <summary>
        /// A poolSize of 0 lets the service choose the number of sessions.
        /// </summary>
        bool Initialize(string modelPath, int poolSize = 0);
        bool IsInitialized { get; }
        string? LastError { get; }
        int TagCount { get; }
        string? LoadedModelFile { get; }

        /// <summary>
        /// Classify a thumbnail JPEG and return matching FreeFlix tags with confidence scores.
        /// </summary>
        /// <param name="imageData">JPEG image bytes</param>
        /// <param name="sensitivity">Controls how permissive tagging is.</param>
        ImageTagResult[] TagImage(byte[] imageData, float sensitivity = 3.0f);

        /// <summary>
        /// Get all valid FreeFlix tags that the current model can produce.
        /// </summary>
        string[] GetTagVocabulary();

        // ---- Vocabulary packs / live reconfiguration ----

        /// <summary>True when tag vocabulary packs are available.</summary>
        bool HasPacks { get; }

        /// <summary>Number of tags currently enabled for inference.</summary>
        int ActiveTagCount { get; }

        /// <summary>Names of all available packs.</summary>
        string[] GetPackNames();

        /// <summary>Swap which packs are enabled, keeping the loaded model.</summary>
        void SetActivePacks(IEnumerable<string> packNames);

        // ---- Running statistics (lifetime, per catalog) ----

        /// <summary>Identifies the currently enabled vocabulary.</summary>
        string VocabularyHash { get; }

        /// <summary>True once thresholds are in use.</summary>
        bool IsCalibrated { get; }

        /// <summary>Frames accumulated so far in the current statistics.</summary>
        long StatisticsFrameCount { get; }

        /// <summary>True once enough frames have been seen to switch onto adaptive thresholds.</summary>
        bool HasEnoughStatistics { get; }

        /// <summary>Serialize the running statistics for catalog persistence.</summary>
        byte[] GetStatisticsBlob();
        /// <summary>Restore statistics from catalog persistence.</summary>
        bool LoadStatisticsBlob(byte[] blob);
        /// <summary>Wipe the statistics and start the calibration period over.</summary>
        void ResetStatistics();
        /// <summary>Switch inference onto the thresholds derived from the accumulated statistics.</summary>
        bool ApplyStatistics();
    }
}
