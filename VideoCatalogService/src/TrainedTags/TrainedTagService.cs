using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using VideoCatalogService.ImageTagging;

namespace VideoCatalogService.TrainedTags
{
    /// <summary>
    /// What the desktop client's indexing uses of the trained-tag service.
    /// </summary>
    public interface ITrainedTagService : IDisposable
    {
        bool IsInitialized { get; }
        string? ModelId { get; }
        /// <summary>True when at least one enabled tag has examples taught with this model.</summary>
        bool HasTags { get; }
        float[]? EmbeddingFromBytes(byte[] bytes);
        void SetTrainedTags(IEnumerable<TrainedTagDefinition> definitions);
        /// <summary>Matches a whole frame (no detection boxes).</summary>
        TrainedTagMatch[] ClassifyImageBytes(byte[] imageData);
        /// <summary>Forgets every tag, e.g. when the catalog is closed.</summary>
        void Clear();
    }

    /// <summary>
    /// Few-shot tags taught by example: a frame (or, for a tag with a parent label, each detected box
    /// of that label) is embedded with the SigLIP 2 vision encoder of the TrainedTagModels folder and
    /// compared with the mean of each tag's unit-length example embeddings.
    /// A tag matches when that cosine reaches its cosine threshold and its lead over the best other
    /// tag scored on the same region reaches its margin threshold (no margin check when none is set).
    /// </summary>
    public sealed class TrainedTagService : ITrainedTagService
    {
        /// <summary>Used for a tag that stores no cosine threshold.</summary>
        public const double DefaultCosineThreshold = 0.8;

        private sealed class ActiveTag
        {
            public TrainedTagDefinition Definition = null!;
            public float[] Prototype = null!;
            public bool IsCrop;
        }

        private readonly object _lock = new();
        // The model folder is the thumbnail embeddings' one: same encoder, same model_id.
        private readonly ThumbnailEmbeddingService _embedding = new();
        private ActiveTag[] _tags = Array.Empty<ActiveTag>();
        private string[] _mismatched = Array.Empty<string>();
        private bool _disposed;
        private string? _lastError;

        public bool IsInitialized => _embedding.IsInitialized;
        public string? LastError => _lastError ?? _embedding.LastError;
        public string? ModelId => _embedding.ModelId;
        public bool HasTags => _tags.Length > 0;
        public bool HasCropTags => _tags.Any(t => t.IsCrop);

        /// <summary>Enabled tags left out because they were taught with another model.</summary>
        public string[] MismatchedTagNames => _mismatched;

        /// <summary>
        /// Needs siglip2_vision.onnx and preset_meta.json with model_id (image_size optional, 512
        /// when absent) in <paramref name="modelPath"/>. Returns true at once when already initialized.
        /// </summary>
        public bool Initialize(string modelPath, int poolSize = 0) => _embedding.Initialize(modelPath, poolSize);

        /// <summary>Decodes a stored example embedding (float16); null when unusable.</summary>
        public float[]? EmbeddingFromBytes(byte[] bytes) => EmbeddingCodec.FromHalf(bytes);

        /// <summary>
        /// Replaces the tag set. Disabled tags, tags without examples and tags taught with another
        /// model are kept out of matching; the last are disabled and listed in MismatchedTagNames.
        /// </summary>
        public void SetTrainedTags(IEnumerable<TrainedTagDefinition> definitions)
        {
            var active = new List<ActiveTag>();
            var mismatched = new List<string>();
            foreach (var def in definitions ?? Enumerable.Empty<TrainedTagDefinition>())
            {
                if (def == null || !def.Enabled) continue;
                if (!string.IsNullOrEmpty(def.ModelId) && !string.Equals(def.ModelId, ModelId, StringComparison.OrdinalIgnoreCase))
                {
                    // Disabled here, so the loader does not count it as loaded.
                    def.Enabled = false;
                    mismatched.Add(def.Name);
                    continue;
                }
                var prototype = Prototype(def.ExampleEmbeddings);
                if (prototype == null) continue;
                active.Add(new ActiveTag { Definition = def, Prototype = prototype, IsCrop = !string.IsNullOrEmpty(def.ParentLabel) });
            }
            lock (_lock)
            {
                _tags = active.ToArray();
                _mismatched = mismatched.ToArray();
            }
        }

        public void Clear() => SetTrainedTags(Array.Empty<TrainedTagDefinition>());

        public TrainedTagMatch[] ClassifyImageBytes(byte[] imageData) => ProcessImage(imageData, null);

        /// <summary>
        /// Tags without a parent label are scored on the whole frame. A tag with a parent label is
        /// scored on each box whose label equals it, the best box giving the match and its
        /// BoundingBoxJson; with no boxes at all (null) it is scored on the whole frame.
        /// </summary>
        public TrainedTagMatch[] ProcessImage(byte[] imageData, IEnumerable<(string label, Rectangle rect)>? detections)
        {
            var tags = _tags;
            if (!IsInitialized || tags.Length == 0 || imageData == null || imageData.Length == 0) return Array.Empty<TrainedTagMatch>();
            try
            {
                if (_disposed) throw new ObjectDisposedException(nameof(TrainedTagService));

                var best = new Dictionary<ActiveTag, TrainedTagMatch>();
                using var ms = new MemoryStream(imageData);
                using var bitmap = new Bitmap(ms);

                var frameTags = detections == null ? tags : tags.Where(t => !t.IsCrop).ToArray();
                if (frameTags.Length > 0)
                    Score(_embedding.Encoder!.Embed(bitmap), frameTags, null, best);

                if (detections != null)
                {
                    foreach (var (label, rect) in detections)
                    {
                        var boxTags = tags.Where(t => t.IsCrop && string.Equals(t.Definition.ParentLabel, label, StringComparison.OrdinalIgnoreCase)).ToArray();
                        var r = Rectangle.Intersect(rect, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                        if (boxTags.Length == 0 || r.Width <= 0 || r.Height <= 0) continue;
                        using var crop = bitmap.Clone(r, PixelFormat.Format24bppRgb);
                        Score(_embedding.Encoder!.Embed(crop), boxTags, $"{{\"x\":{r.X},\"y\":{r.Y},\"w\":{r.Width},\"h\":{r.Height}}}", best);
                    }
                }

                return best.Values.OrderByDescending(m => m.Cosine).ToArray();
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                AiDiagLog.Write($"TrainedTagService.ProcessImage: {ex.GetType().Name}: {ex.Message}");
                return Array.Empty<TrainedTagMatch>();
            }
        }

        private static void Score(float[]? embedding, ActiveTag[] tags, string? boxJson, Dictionary<ActiveTag, TrainedTagMatch> best)
        {
            if (embedding == null) return;
            var cos = new double[tags.Length];
            for (int i = 0; i < tags.Length; i++) cos[i] = Dot(embedding, tags[i].Prototype);

            for (int i = 0; i < tags.Length; i++)
            {
                // The lead over the best other tag on this region; with no other tag, over 0.
                double other = 0.0;
                for (int j = 0; j < tags.Length; j++)
                    if (j != i && cos[j] > other) other = cos[j];
                double margin = cos[i] - other;

                var def = tags[i].Definition;
                if (cos[i] < (def.CosineThreshold ?? DefaultCosineThreshold)) continue;
                if (def.MarginThreshold.HasValue && margin < def.MarginThreshold.Value) continue;
                if (best.TryGetValue(tags[i], out var seen) && seen.Cosine >= cos[i]) continue;
                best[tags[i]] = new TrainedTagMatch
                {
                    TrainedTagId = def.Id,
                    Name = def.Name,
                    ParentLabel = def.ParentLabel,
                    Cosine = cos[i],
                    Margin = margin,
                    BoundingBoxJson = boxJson
                };
            }
        }

        /// <summary>Unit-length mean of the examples; null when there is none or they cancel out.</summary>
        private static float[]? Prototype(List<float[]> examples)
        {
            if (examples == null || examples.Count == 0) return null;
            int dim = examples[0].Length;
            var sum = new double[dim];
            foreach (var e in examples)
            {
                // An example of another length belongs to another model; it is left out.
                if (e == null || e.Length != dim) continue;
                for (int d = 0; d < dim; d++) sum[d] += e[d];
            }
            double norm = Math.Sqrt(sum.Sum(v => v * v));
            if (norm < 1e-12) return null;
            var result = new float[dim];
            for (int d = 0; d < dim; d++) result[d] = (float)(sum[d] / norm);
            return result;
        }

        private static double Dot(float[] a, float[] b)
        {
            // A prototype of another length than the embedding never matches.
            if (a.Length != b.Length) return double.NegativeInfinity;
            double s = 0.0;
            for (int i = 0; i < a.Length; i++) s += (double)a[i] * b[i];
            return s;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed) return;
                _disposed = true;
                _embedding.Dispose();
            }
        }
    }
}
