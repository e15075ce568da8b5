using VideoCatalogService;
using VideoCatalogService.ImageTagging;

namespace Host.Services;

/// <summary>
/// Text embedding for the visual search tab.
///
/// The description is encoded here, on the host that owns the models. The
/// encoder is the SigLIP text tower + tokenizer from the models folder of
/// the computer sharing the catalog.
/// </summary>
public sealed class VisualSearchService : IDisposable
{
    /// <summary>What a client is told when the server has no text tower — a
    /// setup instruction.</summary>
    public const string MissingMessage =
        "Visual search needs the Visual search model on the computer that shares the catalog. Download it there from Manage AI models, then search again.";

    private readonly ServerConfiguration _config;
    private readonly string _installPath;
    private readonly object _lock = new();
    private SiglipTextEncoder? _encoder;
    private string? _lastError;

    public VisualSearchService(ServerConfiguration config)
    {
        _config = config;
        _installPath = VideoIndexingService.FindInstallPath();
    }

    /// <summary>The folder the text tower loads from: the path the server's
    /// own configuration names, else the standard fallback location.</summary>
    public string ModelFolder {
        get {
            // The configured paths are tried in order; the first usable one wins, relative ones
            // are taken from the install folder.
            foreach (string? candidate in new[] { _config?.TrainedTagModelPath, _config?.ImageTaggingModelPath }) {
                // The TAG model folders are image scorers — a text tower
                // there is the wrong artifact.
                if (string.IsNullOrEmpty(candidate)
                    || string.Equals(candidate, "TrainedTagModels", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(candidate, "TagModels", StringComparison.OrdinalIgnoreCase))
                    continue;

                return Path.IsPathRooted(candidate)
                    ? candidate
                    : Path.Combine(_installPath, candidate);
            }

            // Reached only when neither configured path is usable.
            return AiModelLocations.Resolve(null, _installPath,
                "TrainedTagModels", "siglip2_text.onnx");
        }
    }

    /// <summary>Reported by server-info: the Describe box is disabled when
    /// this is false.</summary>
    public bool TextEncoderAvailable => SiglipTextEncoder.IsAvailable(ModelFolder);

    /// <summary>
    /// Read from preset_meta.json on every call; any missing file, bad JSON or non-string id yields
    /// null instead of throwing.
    /// </summary>
    public string? ModelId {
        get {
            try {
                string meta = Path.Combine(ModelFolder, "preset_meta.json");
                if (!File.Exists(meta))
                    return null;
                using var doc = System.Text.Json.JsonDocument.Parse(File.ReadAllText(meta));
                return doc.RootElement.TryGetProperty("model_id", out System.Text.Json.JsonElement id)
                    ? id.GetString()
                    : null;
            }
            catch {
                return null;
            }
        }
    }

    /// <summary>Encodes a query string to the catalog's float16 embedding
    /// format. Fails with the fallback message when the text tower is
    /// absent, and with the engine's own reason when loading/encoding itself
    /// fails.</summary>
    public bool TryEncode(string text, out byte[] embedding, out string? modelId, out string error)
    {
        // Out values are set first so every early return leaves them defined; callers must check
        // the result before reading them.
        embedding = null!;
        modelId = null;
        error = null!;

        if (string.IsNullOrWhiteSpace(text)) {
            error = "Provide a description to search for.";
            return false;
        }

        SiglipTextEncoder encoder;
        lock (_lock) {
            // The encoder is loaded lazily and once; a failed load keeps nothing, so the next call
            // tries again.
            if (_encoder is null || !_encoder.IsInitialized) {
                string folder = ModelFolder;
                if (!SiglipTextEncoder.IsAvailable(folder)) {
                    error = MissingMessage;
                    return false;
                }

                var candidate = new SiglipTextEncoder();
                // A candidate is only published after it initialises, so other threads never see a
                // half-loaded encoder.
                if (!candidate.Initialize(folder)) {
                    _lastError = candidate.LastError;
                    try { candidate.Dispose(); } catch { }
                    error = "Visual search: the text model could not be loaded on the server ("
                            + (_lastError ?? "unknown error") + ").";
                    return false;
                }

                _encoder = candidate;
                AiDiagLog.Write($"Server visual search: text encoder loaded ({candidate.ModelId}, DML={candidate.UsingDirectML})");
            }

            // Copied under the lock so encoding runs outside it and concurrent searches are not
            // serialised on the encode step.
            encoder = _encoder;
        }

        float[]? unit = encoder.Encode(text);
        if (unit == null) {
            error = "Visual search: the description could not be encoded ("
                    + (encoder.LastError ?? "unknown error") + ").";
            return false;
        }

        // Converts to the catalog's float16 storage so the query compares directly with stored
        // thumbnail embeddings.
        embedding = EmbeddingCodec.ToHalf(unit);
        modelId = encoder.ModelId;
        return true;
    }

    /// <summary>
    /// After this a later TryEncode would load a fresh encoder.
    /// </summary>
    public void Dispose()
    {
        lock (_lock) {
            try { _encoder?.Dispose(); } catch { }
            _encoder = null;
        }
    }
}
