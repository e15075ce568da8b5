using System.Collections.Concurrent;
using System.Text.Json;
using DlibDotNet;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using Microsoft.ML.Tokenizers;

namespace VideoCatalogService.ImageTagging;

/// <summary>
/// Torre de TEXTO de SigLIP-2, el lado de texto del modelo compartido de
/// tagging. Embebe palabras candidatas bajo demanda en el mismo espacio que la
/// torre de imagen (ThumbnailEmbeddingService) para compararlas con miniaturas.
/// El embedding devuelto va L2-normalizado.
/// </summary>
public sealed class SiglipTextEncoder : IDisposable
{
    public const string TextModelFile = "siglip2_text.onnx";
    public const string TokenizerFile = "tokenizer.model";
    public const string MetaFile = "text_meta.json";
    // Companero en el mismo bundle SigLIP: reusamos su model_id para rechazar
    // un modelo de texto que no pertenece al modelo de imagen.
    public const string VisionMetaFile = "preset_meta.json";

    // UNA sesion ONNX, varios threads. Sesion nueva SOLO en Initialize.
    private readonly object _lock = new();

    private InferenceSession? _session;
    private SentencePieceTokenizer? _tokenizer;
    private bool _disposed;

    public bool IsInitialized { get; private set; }
    public string? LastError { get; private set; }
    public string? ModelId { get; private set; }
    public bool UsingDirectML { get; private set; }

    /// <summary>Tamano de embedding (senal de diagnostico). 768 por defecto.</summary>
    public int EmbeddingDim { get; private set; } = 768;

    // Valores del export (text_meta.json).
    // tokenize() replica HF: ids + </s>, truncados a MAX_LENGTH y paddeados.
    public int MaxLength { get; private set; } = 64;
    public bool Lowercase { get; private set; } = true;
    public int EosId { get; private set; } = 1;
    public int PadId { get; private set; } = 0;

    // True si estan el modelo de texto y su tokenizer.
    public static bool IsAvailable(string folder) =>
        !string.IsNullOrEmpty(folder)
        && File.Exists(Path.Combine(folder, TextModelFile))
        && File.Exists(Path.Combine(folder, TokenizerFile));

    /// <summary>
    /// Returns true at once when already initialized, so a second call with another folder keeps
    /// the first model. Settings read from the meta file are applied before later checks, so a
    /// failed call can leave MaxLength, Lowercase, EosId and PadId changed.
    /// </summary>
    public bool Initialize(string folder)
    {
        try
        {
            lock (_lock)
            {
                if (IsInitialized) return true;

                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    LastError = $"Model path does not exist: {folder}";
                    return false;
                }

                var modelFile = Path.Combine(folder, TextModelFile);
                var tokFile = Path.Combine(folder, TokenizerFile);
                if (!File.Exists(modelFile)) { LastError = $"Missing model file: {TextModelFile}"; return false; }
                if (!File.Exists(tokFile)) { LastError = $"Missing tokenizer: {TokenizerFile}"; return false; }

                string? modelId = null;
                var metaFile = Path.Combine(folder, MetaFile);
                if (File.Exists(metaFile))
                {
                    using var doc = JsonDocument.Parse(File.ReadAllText(metaFile));
                    var root = doc.RootElement;
                    if (root.TryGetProperty("model_id", out var m)) modelId = m.GetString();
                    // A max_length of 1 or less is ignored, because Tokenize keeps MaxLength - 1
                    // slots for ids and needs at least one.
                    if (root.TryGetProperty("max_length", out var ml) && ml.TryGetInt32(out var mlv) && mlv > 1) MaxLength = mlv;
                    if (root.TryGetProperty("lowercase", out var lc)
                        && (lc.ValueKind == JsonValueKind.True || lc.ValueKind == JsonValueKind.False)) Lowercase = lc.GetBoolean();
                    if (root.TryGetProperty("eos_id", out var eos) && eos.TryGetInt32(out var eosv)) EosId = eosv;
                    if (root.TryGetProperty("pad_id", out var pad) && pad.TryGetInt32(out var padv)) PadId = padv;
                }
                // A missing text_meta.json also lands here, because modelId stays null.
                if (string.IsNullOrEmpty(modelId))
                {
                    // Sin el nombre del modelo no hay manera de impedir mezclar
                    // espacios de embedding.
                    LastError = $"{MetaFile} is missing model_id";
                    return false;
                }

                // Companero de la miniatura, opcional.
                string? visionModelId = null;
                var visionMetaFile = Path.Combine(folder, VisionMetaFile);
                if (File.Exists(visionMetaFile))
                {
                    try
                    {
                        using var vdoc = JsonDocument.Parse(File.ReadAllText(visionMetaFile));
                        if (vdoc.RootElement.TryGetProperty("model_id", out var vm)) visionModelId = vm.GetString();
                        // EmbeddingDim comes from the image meta file, not the text model, so it
                        // reports the image side's size.
                        if (vdoc.RootElement.TryGetProperty("dim", out var vd) && vd.TryGetInt32(out var vdv) && vdv > 0) EmbeddingDim = vdv;
                    }
                    catch { /* companero opcional; si esta corrupto seguimos sin el */ }
                }
                // The check runs only when the companion file gives a model_id; without it any
                // text model passes. The comparison is ordinal, so case counts.
                if (visionModelId is not null && !string.Equals(visionModelId, modelId, StringComparison.Ordinal))
                {
                    // Si no es el mismo modelo, los embeddings viven en espacios
                    // distintos y el tagging produciria tags sin sentido.
                    LastError = $"Text model {modelId} does not belong to the image model {visionModelId}";
                    return false;
                }
                ModelId = modelId;

                using (var fs = File.OpenRead(tokFile))
                    _tokenizer = SentencePieceTokenizer.Create(fs, false, true);

                var opts = new SessionOptions();
                opts.GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_ALL;
                opts.InterOpNumThreads = 1;
                opts.IntraOpNumThreads = Math.Max(1, Environment.ProcessorCount / 2);
                // If DirectML cannot be added, the session runs on CPU with basic graph
                // optimization only.
                try
                {
                    opts.AppendExecutionProvider_DML(0);
                    UsingDirectML = true;
                }
                catch (Exception)
                {
                    UsingDirectML = false;
                    opts.GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_BASIC;
                }

                // IsInitialized is set only after the session exists, so a throwing constructor
                // leaves the encoder uninitialized and a later call can retry.
                _session = new InferenceSession(modelFile, opts);
                IsInitialized = true;
                return true;
            }
        }
        catch (Exception ex)
        {
            LastError = $"{ex.GetType().Name}: {ex.Message}";
            AiDiagLog.Write($"SiglipTextEncoder.Initialize({folder}): {LastError}");
            return false;
        }
    }

    /// <summary>
    /// Tokeniza igual que HF SiglipTokenizer con padding max_length: ids + EOS,
    /// truncados a MaxLength (respetando el EOS al final) y paddeados.
    /// </summary>
    public long[]? Tokenize(string text)
    {
        // Null, empty and whitespace-only text give null, never an all-padding row.
        if (!IsInitialized || string.IsNullOrWhiteSpace(text)) return null;

        var input = Lowercase ? text.ToLowerInvariant() : text;
        var ids = ((Tokenizer)_tokenizer!).EncodeToIds(input, true, true);

        var seq = new List<long>(MaxLength);
        foreach (var id in ids)
        {
            // With MaxLength 64, at most 63 ids are kept, so the closing EOS always fits.
            if (seq.Count == MaxLength - 1) break; // hueco para el EOS de cierre
            seq.Add(id);
        }
        // EOS is added only if the last kept id is not already EOS. Example: ids [5, 9, 1] with
        // EosId 1 stay as is, and [5, 9] become [5, 9, 1].
        if (seq.Count == 0 || seq[^1] != EosId) seq.Add(EosId);

        // The row always has exactly MaxLength entries, padded with PadId after the sequence.
        var tokens = new long[MaxLength];
        for (int i = 0; i < MaxLength; i++)
            tokens[i] = i < seq.Count ? seq[i] : PadId;
        return tokens;
    }

    /// <summary>
    /// Returns an L2-normalized vector, or null for empty text, an uninitialized encoder, a failed
    /// run or a near-zero vector.
    /// </summary>
    public float[]? Encode(string text)
    {
        var tokens = Tokenize(text);
        if (tokens is null) return null;

        try
        {
            var tensor = new DenseTensor<long>(tokens, new[] { 1, tokens.Length });
            var inputs = new List<NamedOnnxValue>
            {
                NamedOnnxValue.CreateFromTensor("input_ids", tensor)
            };

            float[] result;
            // Run happens under the same lock as Dispose, so the session cannot be disposed in the
            // middle of a run.
            lock (_lock)
            {
                if (_disposed) throw new ObjectDisposedException(nameof(SiglipTextEncoder));
                using var r = _session!.Run(inputs, new[] { "pooler_output" });
                result = r.First().AsEnumerable<float>().ToArray();
            }

            // Defensivo: renormalizamos a L2.
            double norm = 0;
            for (int i = 0; i < result.Length; i++) norm += (double)result[i] * result[i];
            // A squared norm under 1e-12 gives null instead of dividing by nearly zero.
            if (norm < 1e-12) return null;
            norm = Math.Sqrt(norm);
            // Example: [3, 4] has norm 5 and becomes [0.6, 0.8].
            for (int i = 0; i < result.Length; i++) result[i] = (float)(result[i] / norm);
            return result;
        }
        catch (Exception ex)
        {
            LastError = $"{ex.GetType().Name}: {ex.Message}";
            AiDiagLog.Write($"SiglipTextEncoder.Encode: {LastError}");
            return null;
        }
    }

    /// <summary>
    /// Safe to call more than once. Afterwards IsInitialized is false, and Encode reports failure
    /// and returns null.
    /// </summary>
    public void Dispose()
    {
        lock (_lock)
        {
            if (_disposed) return;
            _disposed = true;
            IsInitialized = false;
            _session?.Dispose();
            _session = null;
            _tokenizer = null; // SentencePieceTokenizer no es IDisposable
        }
    }
}
