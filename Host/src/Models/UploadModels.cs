namespace Host.Models;

/// <summary>
/// UploadId is the staging folder number for a video, or the companion image id for an image.
/// </summary>
public class UploadResponse
{
    public bool Success { get; set; }

    public long UploadId { get; set; }

    public string? Error { get; set; }
}

public class CompleteVideoUploadRequest
{
    public string? Title { get; set; }

    public string? Description { get; set; }

    public int? Genre { get; set; }

    public int? Rating { get; set; }

    public string? Link { get; set; }
}
