namespace Host.Models;

/// <summary>
/// What the server can do for visual search right now: the image embedding
/// coverage (similarity search) versus the text tower (describe).
/// </summary>
public class SemanticCoverageDTO
{
    /// <summary>Thumbnails in the catalog.</summary>
    public long TotalThumbnails { get; set; }

    /// <summary>How many of those already carry an embedding.</summary>
    public long IndexedThumbnails { get; set; }

    /// <summary>The tower the indexed embeddings were made with, if any.</summary>
    public string? ModelId { get; set; }

    /// <summary>True iff the server machine can encode a description.</summary>
    public bool DescriptionSearchAvailable { get; set; }
}
