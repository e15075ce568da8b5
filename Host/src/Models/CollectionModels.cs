/*
 * Request bodies for archives, bins, clips, playlists, property metadata and subtitles. Required
 * ids such as VideoId and ClipId are plain long, so one that is left out reads as 0. Optional
 * values are nullable, so one that is left out reads as null and is not confused with a zero that
 * was sent.
 */
using VideoCatalogService;

namespace Host.Models;

public class CreateArchiveRequest
{
    public string? Name { get; set; }

    public string? Description { get; set; }

    public string? Location { get; set; }
}

public class UpdateArchiveRequest
{
    public string? Name { get; set; }

    public string? Description { get; set; }

    public string? Location { get; set; }
}

public class AddVideoToBinRequest
{
    public long VideoId { get; set; }
}

/// <summary>
/// A missing ParentId becomes -1 (top level), a missing Color 0.
/// </summary>
public class CreateBinRequest
{
    public string? Label { get; set; }

    public long? ParentId { get; set; }

    public uint? Color { get; set; }
}

/// <summary>
/// Has no ParentId, so this body cannot move a bin under another parent.
/// </summary>
public class UpdateBinRequest
{
    public string? Label { get; set; }

    public uint? Color { get; set; }
}

public class SetBinQueryRequest
{
    /// <summary>
    /// VideoQuery is the catalog's own query type, and it is the reason this file imports
    /// VideoCatalogService.
    /// </summary>
    public VideoQuery? Query { get; set; }
}

/// <summary>
/// Times are in milliseconds.
/// </summary>
public class CreateClipRequest
{
    public long VideoId { get; set; }

    public long StartMs { get; set; }

    public long EndMs { get; set; }
}

public class CreatePlaylistRequest
{
    public string? Name { get; set; }
}

/// <summary>
/// A missing Index is sent to the catalog as -1.
/// </summary>
public class AddClipToPlaylistRequest
{
    public long ClipId { get; set; }

    public int? Index { get; set; }
}

public class CreatePropertyMetaRequest
{
    public string? Property { get; set; }

    public string? Aspect { get; set; }

    public string? Value { get; set; }
}

public class DeletePropertyMetaRequest
{
    public string? Property { get; set; }

    public string? Aspect { get; set; }
}

/// <summary>
/// Times are in milliseconds.
/// </summary>
public class CreateSubtitleRequest
{
    public long StartMs { get; set; }

    public long EndMs { get; set; }

    public string? Text { get; set; }
}

public class SubtitleSearchRequest
{
    public string? Search { get; set; }

    /// <summary>
    /// Both paging values are nullable, so a request without paging has null here rather than 0.
    /// </summary>
    public int? Offset { get; set; }

    public int? Limit { get; set; }
}
