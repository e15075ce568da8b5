/*
 * Wraps the image side of a SigLIP model folder. Initialize reads the folder's metadata for input
 * size, dimension and model_id, then takes a lease on a process-wide encoder from
 * SiglipEncoderRegistry. Embed passes image bytes straight to that encoder. Initialize and Dispose
 * share one lock and must run in that order: Embed returns null until Initialize succeeds, and
 * Dispose releases the lease once.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using DlibDotNet;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using System.Drawing.Imaging;

namespace VideoCatalogService.ImageTagging;

public sealed class ThumbnailEmbeddingService : IDisposable
{
    public const string VisionModelFile = "siglip2_vision.onnx";
    public const string MetaFile = "preset_meta.json";

    public bool IsInitialized => _isInitialized;
    public string? LastError => _lastError;
    public string? ModelId => _modelId;

    public int EmbeddingDim => _dim;
    public bool UsingDirectML => _encoder?.UsingDirectML == true;
    internal SiglipEncoder? Encoder => _encoder;

    /// <summary>
    /// Once initialized, later calls return true without reading the folder again. Any missing
    /// folder, file or model_id, and any exception, returns false and fills LastError. A poolSize
    /// of zero or less becomes 1.
    /// </summary>
    public bool Initialize(string modelPath, int poolSize = 0)
    {
        try
        {
            lock (_lock)
            {
                if (_isInitialized) return true;

                if (string.IsNullOrEmpty(modelPath) || !Directory.Exists(modelPath))
                {
                    _lastError = $"Model path does not exist: {modelPath}";
                    return false;
                }

                // Bundle companero del tagging: siglip2_vision.onnx.
                var modelFile = Path.Combine(modelPath, VisionModelFile);
                if (!File.Exists(modelFile)) { _lastError = $"Missing model file: {VisionModelFile}"; return false; }

                // Defaults to 512 unless the meta gives a positive image_size; for example,
                // image_size 384 makes the leased encoder expect 384.
                int imgSize = 512;
                var metaFile = Path.Combine(modelPath, MetaFile);
                // A corrupt meta file is silently skipped, which leaves _modelId null. The check
                // below then rejects the folder, so a readable meta with model_id is required in
                // practice.
                if (File.Exists(metaFile))
                {
                    try
                    {
                        using var doc = JsonDocument.Parse(File.ReadAllText(metaFile));
                        if (doc.RootElement.TryGetProperty("image_size", out var iz) && iz.TryGetInt32(out var izv) && izv > 0) imgSize = izv;
                        if (doc.RootElement.TryGetProperty("dim", out var dm) && dm.TryGetInt32(out var dmv) && dmv > 0) _dim = dmv;
                        if (doc.RootElement.TryGetProperty("model_id", out var mi)) _modelId = mi.GetString();
                    }
                    catch { /* meta opcional */ }
                }

                // Sin el nombre del modelo el espacio del embedding es
                // indescifrable.
                if (string.IsNullOrEmpty(_modelId))
                {
                    _lastError = $"{MetaFile} is missing model_id";
                    return false;
                }

                // Encoder compartido por proceso (SiglipEncoderRegistry); el pool
                // vive ahi.
                _encoderLease = SiglipEncoderRegistry.Acquire(
                    modelFile, inputSize: imgSize, poolSize: poolSize > 0 ? poolSize : 1);
                // The lease is kept so Dispose can release it. The encoder itself is only borrowed
                // through the lease.
                _encoder = _encoderLease.Encoder;
                _isInitialized = true;
                return true;
            }
        }
        catch (Exception ex)
        {
            _lastError = $"{ex.GetType().Name}: {ex.Message}";
            AiDiagLog.Write($"ThumbnailEmbeddingService.Initialize({modelPath}): {_lastError}");
            return false;
        }
    }

    public float[]? Embed(byte[] imageData)
    {
        // Null or empty input and an uninitialized service give null rather than an exception.
        // Encoder failures are logged, stored in LastError and also give null.
        if (!_isInitialized || imageData == null || imageData.Length == 0) return null;
        try
        {
            if (_disposed) throw new ObjectDisposedException(nameof(ThumbnailEmbeddingService));
            return _encoder!.Embed(imageData);
        }
        catch (Exception ex)
        {
            AiDiagLog.Write($"ThumbnailEmbeddingService.Embed: {ex.GetType().Name}: {ex.Message}");
            _lastError = ex.Message;
            return null;
        }
    }

    public void Dispose()
    {
        lock (_lock)
        {
            // Repeated calls return here, so the lease is disposed at most once.
            if (_disposed) return;
            _disposed = true;
            _isInitialized = false;
            _encoderLease?.Dispose();
            _encoderLease = null;
            _encoder = null;
        }
    }

    private readonly object _lock = new();
    private SiglipEncoderRegistry.Lease? _encoderLease;
    private SiglipEncoder? _encoder;
    private bool _isInitialized;
    private bool _disposed;
    private string? _lastError;
    private string? _modelId;
    /// <summary>
    /// Reported by EmbeddingDim when the meta lacks a positive dim.
    /// </summary>
    private int _dim = 768;
}
