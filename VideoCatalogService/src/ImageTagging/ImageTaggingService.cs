using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace VideoCatalogService.ImageTagging;

public class ImageTaggingService : IImageTaggingService, IDisposable
{
    private const string VisionModelFile = "siglip2_vision.onnx";
    private const string TagsFile = "tags.txt";
    private const string MatrixFile = "tag_matrix.bin";
    private const string StatsFile = "tag_stats.bin";
    private const string MetaFile = "preset_meta.json";
    private const string PacksFile = "packs.json";

    private SiglipEncoder? _encoder;
    private string[]? _tagLabels;
    private float[]? _tagMatrix;
    private float[]? _tagMu, _tagSigma;
    private int _dim;

    // Vocabulary packs: packs.json assigns every tag to a named pack; pack names
    // live in a dictionary, each tag references a single pack index. Only "core"
    // is active until SetActivePacks names more, and core tags keep their own
    // z-scores regardless of what else is on.
    private string[]? _packNames;
    private int[]? _tagPack;
    private bool[]? _packActive;
    private readonly object _lock = new object();
    private readonly object _statsLock = new object();
    private int _inputSize = 256;

    // Three statistics states, all per preset: the shipped baseline (never
    // modified), the online accumulators (grown by TagImage) and the active
    // calibration (blend of both).
    private const int MinCalibrationFrames = 100;
    private const float CalibrationBlend = 0.25f;
    private string _vocabularyHash = string.Empty;
    private bool _isCalibrated;
    private float[]? _shippedMu;
    private float[]? _shippedSigma;

    private bool _isInitialized;
    private bool _disposed;
    private string? _lastError;
    private string? _loadedModelFile;

    public bool IsInitialized => _isInitialized;
    public string? LastError => _lastError;
    public int TagCount => _tagLabels?.Length ?? 0;
    public string? LoadedModelFile => _loadedModelFile;
    public bool HasPacks => _packNames != null && _packNames.Length > 1;

    /// <summary>
    /// SHA-256 over the model filename plus every label, in label order. Any
    /// change of model, vocabulary or tag order yields a different hash.
    /// </summary>
    public string VocabularyHash => _vocabularyHash;

    /// <summary>True once statistics gathered from real data have been applied.</summary>
    public bool IsCalibrated => _isCalibrated;

    /// <summary>Tags that would actually be applied right now (all packs when packs are not used).</summary>
    public int ActiveTagCount
    {
        get
        {
            // With no labels loaded there is nothing to count, so zero.
            if (_tagLabels == null) return 0;
            // Without pack data every tag counts as active.
            if (_tagPack == null || _packActive == null) return _tagLabels.Length;
            int n = 0;
            for (int i = 0; i < _tagLabels.Length; i++)
                if (_packActive[_tagPack[i]]) n++;
            return n;
        }
    }

    public string[] GetPackNames() => _packNames?.ToArray() ?? Array.Empty<string>();

    /// <summary>
    /// Which packs take part in tagging. "core" is always active; anything else
    /// must be named explicitly. No model is reloaded.
    /// </summary>
    public void SetActivePacks(IEnumerable<string> packNames)
    {
        lock (_lock)
        {
            if (_packNames == null || _packActive == null) return;
            // A null argument means no optional packs, leaving only core on; names match
            // case-insensitively.
            var wanted = new HashSet<string>(packNames ?? Enumerable.Empty<string>(),
                                             StringComparer.OrdinalIgnoreCase);
            // Index 0 is always the core pack — it cannot be switched off.
            for (int i = 0; i < _packNames.Length; i++)
                _packActive[i] = (i == 0) || wanted.Contains(_packNames[i]);
        }
    }

    public bool Initialize(string modelPath, int poolSize = 0)
    {
        try
        {
            lock (_lock)
            {
                // A second call is a no-op, so a different model path needs a new instance.
                if (_isInitialized) return true;

                // The modelset directory arrives already resolved by the caller.
                if (string.IsNullOrEmpty(modelPath) || !Directory.Exists(modelPath))
                {
                    _lastError = "Tag model path does not exist: " + modelPath;
                    return false;
                }

                var visionModel = Path.Combine(modelPath, VisionModelFile);
                var tagsFile = Path.Combine(modelPath, TagsFile);
                var matrixFile = Path.Combine(modelPath, MatrixFile);
                var statsFile = Path.Combine(modelPath, StatsFile);
                // All four files are required; packs.json and preset_meta.json are optional.
                foreach (var file in new[] { visionModel, tagsFile, matrixFile, statsFile })
                {
                    if (!File.Exists(file))
                    {
                        _lastError = "Missing tagging preset file: " + Path.GetFileName(file);
                        return false;
                    }
                }

                // Resolution is a property of the preset: preset_meta.json may carry
                // "image_size". Without it, keep 256.
                var metaFile = Path.Combine(modelPath, MetaFile);
                if (File.Exists(metaFile))
                {
                    try
                    {
                        using var meta = System.Text.Json.JsonDocument.Parse(File.ReadAllText(metaFile));
                        if (meta.RootElement.TryGetProperty("image_size", out var sz) &&
                            sz.TryGetInt32(out var px) && px > 0)
                            _inputSize = px;
                    }
                    catch { /* malformed meta: fall back to the default 256 */ }
                }

                // Blank lines are dropped before counting, so tag indexes follow the non-blank
                // lines only and must line up with the matrix rows.
                _tagLabels = File.ReadAllLines(tagsFile)
                                 .Where(l => !string.IsNullOrWhiteSpace(l))
                                 .Select(l => l.Trim())
                                 .ToArray();

                var (rows, dim, matrix) = ReadMatrix(matrixFile);
                var (statsRows, statsCols, stats) = ReadMatrix(statsFile);
                // Stats hold one (mean, sigma) pair per tag, so the file must be [tags, 2]; any
                // other shape aborts before state is touched.
                if (rows != _tagLabels.Length || statsRows != _tagLabels.Length || statsCols != 2)
                {
                    _lastError = $"Preset shape mismatch: {_tagLabels.Length} tags, matrix [{rows},{dim}], stats [{statsRows},{statsCols}].";
                    return false;
                }

                // Loaded after the shape check so its length test compares against the final tag
                // count.
                LoadPacks(Path.Combine(modelPath, PacksFile), _tagLabels.Length);

                // label-set version: any change of the labels or their order
                // changes the hash
                using (var sha = SHA256.Create())
                {
                    // Only the model file name without extension enters the hash, not its
                    // contents, so swapping weights under the same name keeps the hash.
                    var text = Path.GetFileNameWithoutExtension(VisionModelFile) + "\n"
                               + string.Join("\n", _tagLabels);
                    var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
                    _vocabularyHash = Convert.ToHexString(bytes).ToLowerInvariant();
                }
                // The shipped statistics are not a calibration from real data.
                _isCalibrated = false;

                _dim = dim;
                _tagMatrix = matrix;
                _tagMu = new float[rows];
                _tagSigma = new float[rows];
                for (int i = 0; i < rows; i++)
                {
                    _tagMu[i] = stats[i * 2];
                    // Sigma is floored at 1e-6 so the z-score division never hits zero.
                    _tagSigma[i] = stats[i * 2 + 1] > 1e-6f ? stats[i * 2 + 1] : 1e-6f;
                }
                // The shipped baseline never leaves memory: the active calibration
                // is always a blend of it with what has been measured.
                _shippedMu = (float[])_tagMu.Clone();
                _shippedSigma = (float[])_tagSigma.Clone();

                lock (_statsLock)
                {
                    _statsSum = new double[rows];
                    _statsSumSq = new double[rows];
                    _statsCount = 0;
                }

                // Session count falls back to 1 when no positive pool size is given.
                _encoder = new SiglipEncoder(
                    visionModelPath: visionModel,
                    inputSize: _inputSize,
                    poolSize: poolSize > 0 ? poolSize : 1);
                _loadedModelFile = VisionModelFile;

                // Set last, so a throw anywhere above leaves the service uninitialized and
                // Initialize can be retried.
                _isInitialized = true;
                return true;
            }
        }
        catch (Exception ex)
        {
            _lastError = ex.GetType().Name + ": " + ex.Message;
            return false;
        }
    }

    public ImageTagResult[] TagImage(byte[] imageData, float sensitivity = 3f)
    {
        if (!_isInitialized) return Array.Empty<ImageTagResult>();
        if (imageData == null || imageData.Length == 0) return Array.Empty<ImageTagResult>();

        try
        {
            // Checked inside the try so disposal is reported through LastError and an empty
            // result.
            if (_disposed) throw new ObjectDisposedException(nameof(ImageTaggingService));

            var embedding = _encoder!.Embed(imageData);
            if (embedding == null) return Array.Empty<ImageTagResult>();

            // Decode also feeds the online statistics, so every tagged frame counts toward
            // calibration.
            return Decode(embedding, sensitivity);
        }
        catch (Exception ex)
        {
            _lastError = ex.Message;
            return Array.Empty<ImageTagResult>();
        }
    }

    // ---- online evidence statistics -----------------------------------------

    private double[]? _statsSum;
    private double[]? _statsSumSq;
    private long _statsCount;

    public long StatisticsFrameCount => System.Threading.Interlocked.Read(ref _statsCount);
    public bool HasEnoughStatistics => StatisticsFrameCount >= MinCalibrationFrames;

    /// <summary>
    /// Called with every frame's cosine vector. Additive over frames, so
    /// exported accumulators can be merged by simple addition.
    /// </summary>
    private void AccumulateStatistics(float[] cosines)
    {
        lock (_statsLock)
        {
            if (_statsSum == null) return;
            // Bounded by both lengths so a shorter cosine vector cannot index out of range.
            for (int t = 0; t < _statsSum.Length && t < cosines.Length; t++)
            {
                float c = cosines[t];
                _statsSum[t] += c;
                _statsSumSq![t] += (double)c * c;
            }
            _statsCount++;
        }
    }

    private const int StatsBlobVersion = 1;

    /// <summary>
    /// Serializes the accumulators as a binary blob:
    /// int32 tagCount | int32 version | int64 frameCount | double[tagCount] sums | double[tagCount] sums of squares.
    /// Importable back with LoadStatisticsBlob.
    /// </summary>
    public byte[] GetStatisticsBlob()
    {
        lock (_statsLock)
        {
            // Returns null when nothing has been gathered yet, not an empty blob.
            if (_statsSum == null || _statsCount == 0) return null;
            int rows = _statsSum.Length;
            // Header is 16 bytes, then two doubles per tag; 1000 tags gives 16 + 16000 = 16016
            // bytes.
            var blob = new byte[4 + 4 + 8 + rows * 2 * 8];
            using var ms = new MemoryStream(blob);
            using var bw = new BinaryWriter(ms);
            // BinaryWriter writes little-endian, matching BitConverter on the usual little-endian
            // hosts used by the loader.
            bw.Write(rows);
            bw.Write(StatsBlobVersion);
            bw.Write(_statsCount);
            for (int t = 0; t < rows; t++) bw.Write(_statsSum[t]);
            for (int t = 0; t < rows; t++) bw.Write(_statsSumSq![t]);
            return blob;
        }
    }

    /// <summary>
    /// Replaces the accumulators with a previously exported blob and applies
    /// them. The caller must have verified the blob belongs to this modelset
    /// version — tag count alone is not a sufficient check.
    /// </summary>
    public bool LoadStatisticsBlob(byte[] blob)
    {
        if (!_isInitialized || _tagLabels == null || blob == null) return false;
        int rows = _tagLabels.Length;
        // Size, tag count and version are all checked before any accumulator is replaced.
        if (blob.Length != 16 + rows * 2 * 8) return false;
        if (BitConverter.ToInt32(blob, 0) != rows) return false;
        if (BitConverter.ToInt32(blob, 4) != StatsBlobVersion) return false;
        lock (_statsLock)
        {
            // Overwrites rather than merges; to merge, add blobs element-wise before loading.
            _statsCount = BitConverter.ToInt64(blob, 8);
            _statsSum = new double[rows];
            _statsSumSq = new double[rows];
            for (int t = 0; t < rows; t++)
            {
                _statsSum[t] = BitConverter.ToDouble(blob, 16 + t * 8);
                _statsSumSq[t] = BitConverter.ToDouble(blob, 16 + (rows + t) * 8);
            }
        }
        // Applied immediately; below MinCalibrationFrames it leaves the current calibration
        // unchanged yet still returns true.
        ApplyStatistics();
        return true;
    }

    public void ResetStatistics()
    {
        if (!_isInitialized) return;
        lock (_statsLock)
        {
            if (_statsSum != null)
            {
                Array.Clear(_statsSum, 0, _statsSum.Length);
                Array.Clear(_statsSumSq!, 0, _statsSumSq!.Length);
            }
            _statsCount = 0;
            // back to the shipped baseline: the encoder's own distribution
            lock (_lock)
            {
                if (_shippedMu != null && _tagMu != null)
                {
                    Array.Copy(_shippedMu, _tagMu, _tagMu.Length);
                    Array.Copy(_shippedSigma!, _tagSigma!, _tagSigma!.Length);
                }
                _isCalibrated = false;
            }
        }
    }

    /// <summary>
    /// Activates the evidence gathered so far, tag by tag:
    /// mean = blend · observed + (1 − blend) · baseline, and the same blend for
    /// sigma, where the baselines are the shipped ones — not the ones currently
    /// in memory, so calling this twice cannot compound the blend. Returns false
    /// below the evidence floor.
    /// </summary>
    public bool ApplyStatistics()
    {
        if (!_isInitialized) return false;
        lock (_statsLock)
        {
            if (_statsSum == null || _statsCount < MinCalibrationFrames) return false;
            int rows = _statsSum.Length;
            lock (_lock)
            {
                for (int t = 0; t < rows; t++)
                {
                    // Population variance E[c²] − mean², clamped at 0 against rounding making it
                    // slightly negative.
                    double mu = _statsSum[t] / _statsCount;
                    double var = Math.Max(0.0,
                        _statsSumSq![t] / _statsCount - mu * mu);
                    double sd = Math.Sqrt(var);
                    // With blend 0.25, observed mean 0.10 and shipped 0.02: 0.25·0.10 + 0.75·0.02
                    // = 0.04.
                    _tagMu![t] = (float)(CalibrationBlend * mu
                                         + (1.0 - CalibrationBlend) * _shippedMu![t]);
                    float s = (float)(CalibrationBlend * sd
                                      + (1.0 - CalibrationBlend) * _shippedSigma![t]);
                    _tagSigma![t] = s > 1e-6f ? s : 1e-6f;
                }
                _isCalibrated = true;
            }
        }
        return true;
    }

    private void LoadPacks(string packsPath, int tagCount)
    {
        // packs.json is optional: a missing or malformed file degrades to
        // "everything is core", nothing else breaks.
        _packNames = null;
        _tagPack = null;
        _packActive = null;
        if (!File.Exists(packsPath)) return;
        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(File.ReadAllText(packsPath));
            if (!doc.RootElement.TryGetProperty("tag_packs", out var arr) ||
                arr.ValueKind != System.Text.Json.JsonValueKind.Array) return;
            // A length mismatch silently leaves packs off, so every tag is treated as active.
            if (arr.GetArrayLength() != tagCount) return; // out of step with the label set

            // Index 0 is always "core", which SetActivePacks and the active flag rely on.
            var names = new List<string> { "core" };
            var map = new int[tagCount];
            int i = 0;
            foreach (var el in arr.EnumerateArray())
            {
                // A null entry is filed under core.
                var name = el.GetString() ?? "core";
                int idx = names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
                if (idx < 0) { names.Add(name); idx = names.Count - 1; }
                map[i++] = idx;
            }
            _packNames = names.ToArray();
            _tagPack = map;
            _packActive = new bool[_packNames.Length];
            _packActive[0] = true; // core is always on
        }
        catch
        {
            _packNames = null; _tagPack = null; _packActive = null;
        }
    }

    private ImageTagResult[] Decode(float[] embedding, float sensitivity)
    {
        // A shorter embedding would overrun v in the dot product, so it yields no tags.
        if (embedding.Length < _dim) return Array.Empty<ImageTagResult>();

        var v = embedding;
        int n = _tagLabels!.Length;
        var cos = new float[n];
        for (int t = 0; t < n; t++)
        {
            float s = 0f;
            int o = t * _dim;
            // Row t of the flat matrix starts at t·dim; with unit vectors on both sides this dot
            // product is the cosine.
            for (int c = 0; c < _dim; c++) s += _tagMatrix![o + c] * v[c];
            cos[t] = s;
        }
        // Evidence accumulates for every tag, including inactive packs: optional
        // packs calibrate as a side effect of normal tagging instead of needing a
        // dedicated pass. Selection below still only considers active tags.
        AccumulateStatistics(cos);

        var results = new List<ImageTagResult>();
        for (int t = 0; t < n; t++)
        {
            if (_tagPack != null && !_packActive![_tagPack[t]]) continue;
            // Z-score against the tag's current calibration; e.g. cos 0.12, mean 0.04, sigma 0.02
            // gives z = 4.
            float z = (cos[t] - _tagMu![t]) / _tagSigma![t];
            // Strictly greater: a z exactly at the sensitivity is dropped.
            if (z <= sensitivity) continue;
            results.Add(new ImageTagResult
            {
                Label = _tagLabels[t],
                LabelIndex = t,
                Cosine = cos[t],
                ZScore = z,
                // display-only: steepness 1, centered at the sensitivity cut
                Confidence = 1f / (1f + (float)Math.Exp(-(z - sensitivity))),
            });
        }
        // Highest z first, not highest cosine.
        results.Sort((a, b) => b.ZScore.CompareTo(a.ZScore));
        return results.ToArray();
    }

    /// <summary>
    /// The vocabulary this service tags against, in label order — the order
    /// that goes into VocabularyHash.
    /// </summary>
    public string[] GetTagVocabulary() => _tagLabels ?? Array.Empty<string>();

    private static (int rows, int dim, float[] data) ReadMatrix(string path)
    {
        using var br = new BinaryReader(File.OpenRead(path));
        int rows = br.ReadInt32();
        int dim = br.ReadInt32();
        // Header rows and dim are trusted; a truncated file throws EndOfStreamException, caught by
        // Initialize.
        var data = new float[rows * dim];
        for (int i = 0; i < data.Length; i++) data[i] = br.ReadSingle();
        return (rows, dim, data);
    }

    public void Dispose()
    {
        if (_disposed) return;
        lock (_lock)
        {
            if (_disposed) return;
            _disposed = true;
            _isInitialized = false;
            _encoder?.Dispose();
            _encoder = null;
        }
    }
}
