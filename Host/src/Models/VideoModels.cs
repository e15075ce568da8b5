using VideoCatalogService;

namespace Host.Models;

/// <summary>
/// Search wins over every other filter; Keywords and Actors are comma separated (Actors as ids).
/// </summary>
public class VideoSearchRequest
{
    public string? Search { get; set; }

    public string? Keywords { get; set; }

    public bool? MatchAllKeywords { get; set; }

    public string? Actors { get; set; }

    public string? Title { get; set; }

    public int? Genre { get; set; }

    public int? MinRating { get; set; }

    public int? MaxRating { get; set; }

    public int? Limit { get; set; }

    public int? Offset { get; set; }
}

public class AddVideoRequest
{
    public string? Path { get; set; }

    public string? Title { get; set; }

    public double? LengthSeconds { get; set; }

    public string? Description { get; set; }

    public int? Genre { get; set; }

    public int? Rating { get; set; }

    public string? Link { get; set; }
}

/// <summary>
/// Tags is one comma-separated string.
/// </summary>
public class TagVideoRequest
{
    public string? Tags { get; set; }
}

public class SetRatingRequest
{
    public int Rating { get; set; }
}

public class UpdateVideoRequest
{
    public string? Title { get; set; }

    public string? Description { get; set; }

    public string? Link { get; set; }

    public int? Rating { get; set; }

    public int? Genre { get; set; }
}

public class UpdateVideoPathRequest
{
    public string? NewPath { get; set; }
}

/// <summary>
/// Companion image ids; an omitted one is sent to the catalog as -1.
/// </summary>
public class SetCoverImagesRequest
{
    public long? FrontCoverId { get; set; }

    public long? BackCoverId { get; set; }
}

public class ArchiveVideoRequest
{
    public long ArchiveId { get; set; }
}

/// <summary>
/// Used for both videos and thumbnails.
/// </summary>
public class SetExtendedPropertyRequest
{
    public string? PropertyName { get; set; }

    public string? Value { get; set; }
}

public class CatalogStatsResponse
{
    public long VideoCount { get; set; }

    public long ActorCount { get; set; }

    public long ImageCount { get; set; }

    public long ThumbnailCount { get; set; }
}
