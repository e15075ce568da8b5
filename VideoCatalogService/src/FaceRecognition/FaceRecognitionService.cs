using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;

namespace VideoCatalogService.FaceRecognition
{
    /// <summary>
    /// Face detection, 128-d embeddings and actor matching on <see cref="DlibFaceEngine"/>. The model
    /// folder (FaceModels) must hold the engine's three dlib files; without them Initialize returns
    /// false with LastError set. Similarity is the cosine of two embeddings.
    /// </summary>
    public sealed class FaceRecognitionService : IFaceRecognitionService
    {
        /// <summary>A match must lead the best other actor by this much, else it is Ambiguous.</summary>
        public const double MinMatchMargin = 0.03;

        /// <summary>Below the threshold by at most this much is Ambiguous rather than NoMatch.</summary>
        public const double AmbiguityBand = 0.05;

        /// <summary>An actor's embeddings this close to one of its prototypes are merged into it.</summary>
        public const double PrototypeMergeSimilarity = 0.95;

        private readonly object _lock = new();
        private readonly ConcurrentBag<DlibFaceEngine> _engines = new();
        private readonly List<DlibFaceEngine> _allEngines = new();
        private SemaphoreSlim? _poolSemaphore;
        private bool _isInitialized;
        private bool _disposed;
        private string? _lastError;

        public bool IsInitialized => _isInitialized;
        public string? LastError => _lastError;

        public bool Initialize(string modelPath) => Initialize(modelPath, 1);

        /// <summary>Loads <paramref name="poolSize"/> engines (at least one) so that many callers detect at once.</summary>
        public bool Initialize(string modelPath, int poolSize)
        {
            lock (_lock)
            {
                if (_isInitialized) return true;
                try
                {
                    int size = Math.Max(1, poolSize);
                    for (int i = 0; i < size; i++)
                    {
                        var engine = DlibFaceEngine.Create(modelPath);
                        _allEngines.Add(engine);
                        _engines.Add(engine);
                    }
                    _poolSemaphore = new SemaphoreSlim(size, size);
                    _isInitialized = true;
                    return true;
                }
                catch (Exception ex)
                {
                    _lastError = $"{ex.GetType().Name}: {ex.Message}";
                    foreach (var engine in _allEngines) engine.Dispose();
                    _allEngines.Clear();
                    _engines.Clear();
                    return false;
                }
            }
        }

        /// <summary>The largest face of a portrait, or null when none is found.</summary>
        public FaceEmbedding? GenerateEmbeddingFromPortrait(byte[] imageData) =>
            DetectFacesWithEmbeddings(imageData, false)
                .OrderByDescending(f => f.BoundingBox.W * f.BoundingBox.H)
                .FirstOrDefault();

        public FaceEmbedding[] DetectFacesWithEmbeddings(byte[] imageData) => DetectFacesWithEmbeddings(imageData, false);

        public FaceEmbedding[] DetectFacesWithEmbeddings(byte[] imageData, bool useCnn)
        {
            if (!_isInitialized || imageData == null || imageData.Length == 0) return Array.Empty<FaceEmbedding>();
            return WithEngine(engine =>
            {
                using var image = LoadImage(imageData);
                var locations = engine.FaceLocations(image, 1, useCnn ? Model.Cnn : Model.Hog);
                var encodings = engine.FaceEncodings(image, locations);
                return locations.Zip(encodings, (l, e) => new FaceEmbedding
                {
                    Data = e,
                    BoundingBox = (l.Left, l.Top, l.Right - l.Left, l.Bottom - l.Top)
                }).ToArray();
            });
        }

        public int DetectFaceCount(byte[] imageData, bool useCnn)
        {
            if (!_isInitialized || imageData == null || imageData.Length == 0) return 0;
            return WithEngine(engine =>
            {
                using var image = LoadImage(imageData);
                return engine.FaceLocations(image, 1, useCnn ? Model.Cnn : Model.Hog).Length;
            });
        }

        /// <summary>
        /// Per actor, embeddings within <see cref="PrototypeMergeSimilarity"/> of a prototype are
        /// averaged into it; the others start new prototypes (one per appearance).
        /// </summary>
        public List<(long actorId, FaceEmbedding embedding)> BuildActorMatchSet(IEnumerable<(long actorId, FaceEmbedding embedding)> knownFaces)
        {
            var result = new List<(long actorId, FaceEmbedding embedding)>();
            foreach (var actor in (knownFaces ?? Enumerable.Empty<(long, FaceEmbedding)>()).Where(k => k.embedding?.Data != null).GroupBy(k => k.actorId))
            {
                var prototypes = new List<(double[] sum, int count)>();
                foreach (var (_, embedding) in actor)
                {
                    int found = prototypes.FindIndex(p => Cosine(p.sum, embedding.Data) >= PrototypeMergeSimilarity);
                    if (found < 0) { prototypes.Add(((double[])embedding.Data.Clone(), 1)); continue; }
                    var (sum, count) = prototypes[found];
                    for (int i = 0; i < sum.Length && i < embedding.Data.Length; i++) sum[i] += embedding.Data[i];
                    prototypes[found] = (sum, count + 1);
                }
                foreach (var (sum, count) in prototypes)
                    result.Add((actor.Key, new FaceEmbedding { Data = sum.Select(v => v / count).ToArray() }));
            }
            return result;
        }

        public (long actorId, double similarity)? FindBestMatch(FaceEmbedding faceToMatch, IEnumerable<(long actorId, FaceEmbedding embedding)> knownFaces, double confidenceThreshold)
        {
            var result = FindBestMatchDetailed(faceToMatch, knownFaces, confidenceThreshold);
            return result.Outcome == FaceMatchOutcome.Matched ? (result.ActorId, result.Confidence) : null;
        }

        /// <summary>
        /// Matched: the best actor reaches the threshold and leads the runner-up actor by
        /// <see cref="MinMatchMargin"/>. Ambiguous: it reaches the threshold without that lead, or falls
        /// short by at most <see cref="AmbiguityBand"/>. LowQualityFace: the face has no usable embedding.
        /// </summary>
        public FaceMatchResult FindBestMatchDetailed(FaceEmbedding faceToMatch, IEnumerable<(long actorId, FaceEmbedding embedding)> knownFaces, double confidenceThreshold)
        {
            if (faceToMatch?.Data == null || faceToMatch.Data.Length != FaceEmbedding.Dimensions)
                return new FaceMatchResult { Outcome = FaceMatchOutcome.LowQualityFace };

            var perActor = (knownFaces ?? Enumerable.Empty<(long, FaceEmbedding)>())
                .Where(k => k.embedding?.Data != null)
                .GroupBy(k => k.actorId)
                .Select(g => (actorId: g.Key, similarity: g.Max(k => CalculateSimilarity(faceToMatch, k.embedding))))
                .OrderByDescending(a => a.similarity)
                .Take(2)
                .ToArray();
            if (perActor.Length == 0) return new FaceMatchResult { Outcome = FaceMatchOutcome.NoMatch };

            var result = new FaceMatchResult { ActorId = perActor[0].actorId, Confidence = perActor[0].similarity };
            if (perActor.Length > 1)
            {
                result.RunnerUpActorId = perActor[1].actorId;
                result.RunnerUpConfidence = perActor[1].similarity;
            }
            double margin = result.Confidence - result.RunnerUpConfidence;
            if (result.Confidence >= confidenceThreshold)
                result.Outcome = perActor.Length == 1 || margin >= MinMatchMargin ? FaceMatchOutcome.Matched : FaceMatchOutcome.Ambiguous;
            else
                result.Outcome = result.Confidence >= confidenceThreshold - AmbiguityBand ? FaceMatchOutcome.Ambiguous : FaceMatchOutcome.NoMatch;
            return result;
        }

        public double CalculateSimilarity(FaceEmbedding embedding1, FaceEmbedding embedding2)
        {
            if (embedding1?.Data == null || embedding2?.Data == null) return 0.0;
            return Cosine(embedding1.Data, embedding2.Data);
        }

        private static double Cosine(double[] a, double[] b)
        {
            if (a.Length != b.Length) return 0.0;
            double dot = 0, na = 0, nb = 0;
            for (int i = 0; i < a.Length; i++) { dot += a[i] * b[i]; na += a[i] * a[i]; nb += b[i] * b[i]; }
            return na > 0 && nb > 0 ? dot / Math.Sqrt(na * nb) : 0.0;
        }

        private static FaceImage LoadImage(byte[] imageData)
        {
            using var ms = new MemoryStream(imageData);
            using var bitmap = new Bitmap(ms);
            return DlibFaceEngine.LoadImage(bitmap);
        }

        /// <summary>Runs <paramref name="work"/> on a free engine of the pool.</summary>
        private T WithEngine<T>(Func<DlibFaceEngine, T> work)
        {
            if (_disposed) throw new ObjectDisposedException(nameof(FaceRecognitionService));
            _poolSemaphore!.Wait();
            _engines.TryTake(out var engine);
            try { return work(engine!); }
            finally
            {
                _engines.Add(engine!);
                _poolSemaphore.Release();
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed) return;
                _disposed = true;
                _isInitialized = false;
                // Take every engine so work already running finishes before the engines are disposed.
                if (_poolSemaphore != null)
                    for (int i = 0; i < _allEngines.Count; i++) _poolSemaphore.Wait();
                foreach (var engine in _allEngines) engine.Dispose();
                _allEngines.Clear();
                _poolSemaphore?.Dispose();
            }
        }
    }
}
