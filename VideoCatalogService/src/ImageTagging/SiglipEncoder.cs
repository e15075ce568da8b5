using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace VideoCatalogService.ImageTagging;

/// <summary>
/// SigLIP 2 vision encoder (ONNX export). Produces unit-normalized embeddings in
/// the shared image-text space — the text tower is NOT needed at runtime, tags are
/// matched numerically against a prebaked tag matrix.
///
/// Thread safety: a pool of sessions guarded by a semaphore; Dispose cancels the
/// shutdown token so pending waits throw instead of running on disposed sessions.
/// </summary>
public sealed class SiglipEncoder : IDisposable
{
    private const string InputName = "pixel_values";
    private const string OutputName = "pooler_output";

    private readonly InferenceSession[] _sessionPool;
    private readonly SemaphoreSlim _poolSemaphore;
    private readonly int _poolSize;
    private readonly CancellationTokenSource _shutdownCts = new();
    private readonly object _disposeLock = new();
    private int _nextPoolIndex;
    private bool _disposed;

    /// <summary>
    /// The resolution this model was exported at — a property of the preset.
    /// </summary>
    public int InputSize { get; }
    public bool UsingDirectML { get; }

    public SiglipEncoder(string visionModelPath, int inputSize, int poolSize = 1)
    {
        if (!File.Exists(visionModelPath))
            throw new FileNotFoundException("Vision model not found", visionModelPath);

        InputSize = inputSize;
        _poolSize = Math.Max(1, poolSize);

        var sessionOptions = new SessionOptions();
        sessionOptions.GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_ALL;
        sessionOptions.InterOpNumThreads = 1;
        // Cores are split across the pooled sessions so parallel runs do not oversubscribe the
        // CPU.
        sessionOptions.IntraOpNumThreads = Math.Max(1, Environment.ProcessorCount / _poolSize);

        try
        {
            sessionOptions.AppendExecutionProvider_DML(0);
            UsingDirectML = true;
        }
        catch (Exception)
        {
            UsingDirectML = false;
            sessionOptions.GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_BASIC;
        }

        _sessionPool = new InferenceSession[_poolSize];
        _poolSemaphore = new SemaphoreSlim(_poolSize, _poolSize);

        for (int i = 0; i < _poolSize; i++)
            _sessionPool[i] = new InferenceSession(visionModelPath, sessionOptions);
    }

    /// <summary>Embeds raw encoded image bytes into a SigLIP 2 embedding.
    /// Unit-normalized, so cosine similarity against a matrix of precomputed
    /// tag embeddings reduces to a matrix-vector product.</summary>
    public float[]? Embed(byte[] imageData)
    {
        if (imageData == null || imageData.Length == 0) return null;
        using var ms = new System.IO.MemoryStream(imageData);
        using var bitmap = new System.Drawing.Bitmap(ms);
        // Copying into a new Bitmap detaches it from the stream and gives a plain in-memory format
        // before preprocessing.
        using var normalized = new System.Drawing.Bitmap(bitmap);
        return Embed(normalized);
    }

    public float[]? Embed(Bitmap bitmap)
    {
        if (_disposed) throw new ObjectDisposedException(nameof(SiglipEncoder));

        var input = Preprocess(bitmap);

        // Wait throws OperationCanceledException once Dispose cancels the token, so no caller runs
        // on a disposed session.
        _poolSemaphore.Wait(_shutdownCts.Token);
        float[]? pooled;
        try
        {
            // Round-robin choice; the semaphore bounds concurrency to the pool size, though two
            // callers can land on the same index.
            int poolIdx = Interlocked.Increment(ref _nextPoolIndex) % _poolSize;
            var session = _sessionPool[poolIdx];
            var inputs = new List<NamedOnnxValue> { NamedOnnxValue.CreateFromTensor(InputName, input) };
            using var results = session.Run(inputs);

            pooled = null;
            foreach (var r in results)
            {
                if (r.Name == OutputName)
                {
                    pooled = r.AsTensor<float>().ToArray();
                    break;
                }
            }
        }
        finally
        {
            // Release may race with Dispose disposing the semaphore, so that exception is
            // swallowed.
            try { _poolSemaphore.Release(); } catch (ObjectDisposedException) { }
        }

        if (pooled == null) return null;

        double norm = 0.0;
        for (int i = 0; i < pooled.Length; i++) norm += (double)pooled[i] * pooled[i];
        norm = Math.Sqrt(norm);
        // A near-zero vector cannot be normalized and is treated as no embedding.
        if (norm < 1e-12) return null;
        for (int i = 0; i < pooled.Length; i++) pooled[i] = (float)(pooled[i] / norm);
        return pooled;
    }

    /// <summary>
    /// SigLIP2 preprocessing: resize to (G,G) bilinear, RGB → float → CHW,
    /// (pixel/255 - 0.5) / 0.5, mapping [0,255] → [-1,1]. NO ImageNet mean/std.
    /// </summary>
    private DenseTensor<float> Preprocess(Bitmap bitmap)
    {
        int size = InputSize;
        // Force 24bpp RGB first so the pixel layout is known to LockBits.
        using var resized = new Bitmap(size, size, PixelFormat.Format24bppRgb);
        using (var g = Graphics.FromImage(resized))
        {
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
            g.DrawImage(bitmap, 0, 0, size, size);
        }

        var rectangle = new Rectangle(0, 0, size, size);
        var data = resized.LockBits(rectangle, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
        byte[] pixelBytes;
        int stride;
        try
        {
            stride = data.Stride;
            // Stride can exceed width·3 because rows are padded, so offsets use stride, not width.
            pixelBytes = new byte[stride * size];
            Marshal.Copy(data.Scan0, pixelBytes, 0, pixelBytes.Length);
        }
        finally { resized.UnlockBits(data); }

        int planeSize = size * size;
        var floatBuffer = new float[3 * planeSize];
        for (int y = 0; y < size; y++)
        {
            int rowOffset = y * stride;
            int chwRowOffset = y * size;
            for (int x = 0; x < size; x++)
            {
                int pxOff = rowOffset + x * 3;
                int chwIdx = chwRowOffset + x;

                // GDI+ stores pixels as B, G, R
                float r = pixelBytes[pxOff + 2] / 255.0f;
                float g = pixelBytes[pxOff + 1] / 255.0f;
                float b = pixelBytes[pxOff + 0] / 255.0f;

                // scale 2 and offset −1: pixel 255 maps to 1, 0 to −1, 128 to about 0.004.
                const float scale = 1f / 0.5f;
                const float offset = -0.5f / 0.5f;
                // Planes go R, then G, then B, giving NCHW layout [1,3,size,size].
                floatBuffer[chwIdx] = r * scale + offset;
                floatBuffer[planeSize + chwIdx] = g * scale + offset;
                floatBuffer[2 * planeSize + chwIdx] = b * scale + offset;
            }
        }

        return new DenseTensor<float>(floatBuffer, new[] { 1, 3, size, size });
    }

    public void Dispose()
    {
        lock (_disposeLock)
        {
            if (_disposed) return;
            _disposed = true;

            try { _shutdownCts.Cancel(); } catch (ObjectDisposedException) { }
            // Take every slot so in-flight runs finish before their sessions are disposed.
            for (int i = 0; i < _poolSize; i++) _poolSemaphore.Wait();
            foreach (var s in _sessionPool)
            {
                try { s?.Dispose(); } catch (Exception) { }
            }
            _poolSemaphore.Dispose();
            try { _shutdownCts.Dispose(); } catch (ObjectDisposedException) { }
        }
    }
}
