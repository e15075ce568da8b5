namespace Host.Models;

/// <summary>
/// Either Query or SimilarTo selects the search kind; Limit is optional and null when omitted.
/// </summary>
public class SemanticSearchRequest
{
    /// <summary>Free-text description for a text-to-image (CLIP) search.</summary>
    public string? Query { get; set; }

    /// <summary>Video id to similarity-search against.</summary>
    public long? SimilarTo { get; set; }

    /// <summary>Video context id.</summary>
    public long? VideoId { get; set; }

    public int? Limit { get; set; }
}
