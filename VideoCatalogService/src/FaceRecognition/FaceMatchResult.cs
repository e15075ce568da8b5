namespace VideoCatalogService.FaceRecognition;

/// <summary>Outcome of attempting to match an embedding against the enrolled gallery.</summary>
public class FaceMatchResult
{
    public FaceMatchOutcome Outcome { get; set; }
    public long ActorId { get; set; }
    public double Confidence { get; set; }
    /// <summary>
    /// This is the second-best candidate, kept beside the best one so the gap between their
    /// confidences can be judged.
    /// </summary>
    public long RunnerUpActorId { get; set; }
    public double RunnerUpConfidence { get; set; }
}

/// <summary>Result of processing a detected face through embedding extraction and optional match.</summary>
public class FaceDetectionResult
{
    /// <summary>The 128-dimensional face embedding.</summary>
    public FaceEmbedding Embedding { get; set; } = null!;

    /// <summary>Matched actor ID, or null if no match found.</summary>
    public long? MatchedActorId { get; set; }

    /// <summary>Match confidence (0..1), or 0 if no match found.</summary>
    public double MatchConfidence { get; set; }
}
