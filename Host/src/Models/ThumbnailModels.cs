/*
 * Request bodies for thumbnail search, upload, tagging and scene classification, plus
 * classification DTOs. Optional fields are nullable, while the required ids and times are plain
 * numbers.
 */
namespace Host.Models;

/// <summary>
/// Keywords is comma separated, Search space separated (Search wins when both are given).
/// </summary>
public class ThumbnailSearchRequest
{
    public string? Keywords { get; set; }

    public string? Search { get; set; }

    public long? VideoId { get; set; }

    public int? Limit { get; set; }
}

public class AddThumbnailRequest
{
    public long VideoId { get; set; }

    public long TimeMs { get; set; }

    public byte[]? ImageData { get; set; }
}

public class TagThumbnailRequest
{
    public string? Tags { get; set; }
}

public class SaveClassificationRequest
{
    public string? Label { get; set; }

    /// <summary>
    /// Not nullable, so a body without Confidence gives 0.
    /// </summary>
    public double Confidence { get; set; }
}

public class SceneClassificationDTO
{
    public long ID { get; set; }

    public long ThumbnailID { get; set; }

    public string? Label { get; set; }

    public double Confidence { get; set; }

    public string? ClassificationType { get; set; }

    public string? BoundingBox { get; set; }
}

/// <summary>
/// A reduced form of SceneClassificationDTO that keeps only the thumbnail, label and confidence.
/// </summary>
public class VideoSceneClassificationDTO
{
    public long ThumbnailID { get; set; }

    public string? Label { get; set; }

    public double Confidence { get; set; }
}

public class ClassificationSearchRequest
{
    public string? Label { get; set; }

    /// <summary>
    /// Null means no threshold was given.
    /// </summary>
    public double? MinConfidence { get; set; }

    public int? Offset { get; set; }

    public int? Limit { get; set; }
}
