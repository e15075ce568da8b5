/*
 * Exposes HTTP endpoints under api/v1/videos for searching, reading, streaming, indexing and
 * editing video entries in the catalog that the base controller's GetCatalog returns. Each action
 * fetches that catalog first and answers 503 when it is null. Write actions call CanWrite before
 * anything else and answer 403 without the Editor or Admin role. Catalog exceptions become a 500
 * with a fixed message, and successes are wrapped in ApiResponse or ApiResult. Streaming and
 * indexing find the file on disk through ResolveVideoFilePath, which expands "[LOCAL]" paths
 * against the catalog file's folder, and indexing runs as a background task on the optional
 * VideoIndexingService.
 */
using Host.Models;
using Host.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using VideoCatalogService;

namespace Host.Controllers;

/// <summary>
/// Controller for video operations
/// </summary>
[ApiController]
[Route("api/v1/videos")]
public class VideosController : BaseApiController
{
    /// <summary>
    /// Optional indexing service. When it is null, IndexVideo answers 503 and every other action
    /// works without it.
    /// </summary>
    private readonly VideoIndexingService? _indexingService;

    /// <summary>
    /// A null service is accepted here, and only IndexVideo checks for it.
    /// </summary>
    public VideosController(VideoIndexingService? indexingService)
    {
        _indexingService = indexingService;
    }

    /// <summary>
    /// Resolves the playable/indexable file path for a video entry. FilePath is tried first,
    /// then ServerPath; each has any "[LOCAL]" placeholder expanded against the directory of
    /// the catalog file and is only returned if the file exists on disk.
    /// </summary>
    internal static string? ResolveVideoFilePath(VideoFileEntry video, SQLiteVideoCatalog catalog)
    {
        // A null entry yields null rather than throwing, so callers need only the single
        // IsNullOrEmpty check on the result.
        if (video is null) return null;

        // FilePath is tried before ServerPath, and the first one that expands to an existing file
        // wins. A FilePath that is missing on this machine falls through to ServerPath.
        foreach (var path in new[] { video.FilePath, video.ServerPath })
        {
            // Expand any "[LOCAL]" placeholder against the catalog file's folder.
            var candidate = ExpandLocalPlaceholder(path, catalog);
            // Null or empty candidates are skipped as well as paths that don't exist, so null
            // comes back only when neither candidate is an existing file.
            if (!string.IsNullOrEmpty(candidate) && System.IO.File.Exists(candidate))
                return candidate;
        }

        return null;
    }

    /// <summary>
    /// Expands the catalog's "[LOCAL]" placeholder (used for local/digitized media) against the
    /// directory containing the catalog file — so local videos can be found on disk.
    /// e.g. "[LOCAL]Digitized_Videos/a1/video.mp4" + C:\catalogs → C:\catalogs\Digitized_Videos\a1\video.mp4.
    /// Paths without the placeholder are returned unchanged.
    /// </summary>
    private static string? ExpandLocalPlaceholder(string? path, SQLiteVideoCatalog catalog)
    {
        // Null and empty values pass through unchanged, and the caller then rejects them.
        if (string.IsNullOrEmpty(path)) return path;
        // The prefix match ignores case, so "[local]" is expanded too. Any other path, absolute or
        // relative, is returned as it is.
        if (!path.StartsWith("[LOCAL]", StringComparison.OrdinalIgnoreCase)) return path;

        // With no catalog or no catalog file path, the placeholder stays in the string, and the
        // File.Exists check in the caller then fails for it.
        var catalogFilePath = catalog?.GetCatalogFilePath();
        if (string.IsNullOrEmpty(catalogFilePath)) return path;

        // GetDirectoryName gives null or empty for a root path or a bare file name, and the raw
        // path is returned in that case.
        var catalogDir = System.IO.Path.GetDirectoryName(catalogFilePath);
        if (string.IsNullOrEmpty(catalogDir)) return path;

        // Leading separators are stripped because Path.Combine returns its second argument
        // unchanged when that argument is rooted, which would drop the catalog directory. For
        // example, "[LOCAL]\a\b.mp4" becomes "a\b.mp4" before combining.
        var relative = path.Substring("[LOCAL]".Length).TrimStart('\\', '/');
        return System.IO.Path.Combine(catalogDir, relative);
    }

    /// <summary>
    /// Search videos with optional filters
    /// </summary>
    [HttpGet]
    public ActionResult<ApiResponse<VideoFileEntry[]>> SearchVideos(
        [FromQuery] VideoSearchRequest? request)
    {
        // A null catalog is reported as 503 before any of the request is examined. Every action in
        // this controller follows the same pattern.
        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResponse<VideoFileEntry[]>.Fail("Catalog not available"));

        try
        {
            VideoFileEntry[] videos;

            // A non-empty free-text Search takes precedence, and the keyword, actor, title, genre
            // and rating filters are ignored. Offset and Limit below still apply.
            if (!string.IsNullOrEmpty(request?.Search))
            {
                // Simple search from string
                videos = catalog.SearchVideosFromString(request.Search!);
            }
            else
            {
                // Structured query via VideoQuery – preserves all parameters including Actors
                var query = new VideoQuery();

                // Apply keywords filter
                if (!string.IsNullOrEmpty(request?.Keywords))
                {
                    // Keywords arrive as one comma-separated query value, so "beach, sunset"
                    // becomes ["beach", "sunset"].
                    var keywordsList = request.Keywords
                        .Split(',', StringSplitOptions.RemoveEmptyEntries)
                        .Select(k => k.Trim())
                        .ToArray();
                    query.IncludeKeywords = keywordsList;
                    // An absent MatchAllKeywords is treated as false.
                    query.IsIncludeKeywordsAND = request.MatchAllKeywords ?? false;
                }

                // Apply actors filter
                if (!string.IsNullOrEmpty(request?.Actors))
                {
                    // Actor IDs that don't parse as long are skipped without error, so "3, x,7"
                    // gives [3, 7]. If none parse, no actor filter is set at all.
                    var actorIds = new List<long>();
                    var actorsList = request.Actors
                        .Split(',', StringSplitOptions.RemoveEmptyEntries);
                    foreach (var a in actorsList)
                    {
                        if (long.TryParse(a.Trim(), out var actorId))
                        {
                            actorIds.Add(actorId);
                        }
                    }
                    if (actorIds.Count > 0)
                        query.IncludeActors = actorIds.ToArray();
                }

                // Apply properties filter
                if (!string.IsNullOrEmpty(request?.Title) ||
                    request?.MinRating.HasValue == true ||
                    request?.MaxRating.HasValue == true ||
                    request?.Genre.HasValue == true)
                {
                    // Properties is created only when at least one of these filters is present, so
                    // a plain keyword or actor search leaves it unset.
                    query.Properties = new VideoQueryProperties();
                    if (!string.IsNullOrEmpty(request?.Title))
                        query.Properties.Title = request.Title;
                    if (request?.Genre.HasValue == true)
                        query.Properties.Genre = request.Genre.Value;
                    if (request?.MinRating.HasValue == true)
                    {
                        // The minimum rating goes into the query's single Rating/RatingCompare
                        // pair as a ">=" comparison.
                        query.Properties.Rating = request.MinRating.Value;
                        query.Properties.RatingCompare = ">=";
                    }
                }

                videos = catalog.SearchVideos(query);

                // The query holds a single rating comparison, so MaxRating is applied to the results.
                if (videos is not null && request?.MaxRating.HasValue == true)
                {
                    // With MinRating 2 and MaxRating 4, the catalog returns ratings of 2 and
                    // above, and this filter keeps only those of 4 or below.
                    var maxRating = request.MaxRating.Value;
                    videos = videos.Where(v => v.Rating <= maxRating).ToArray();
                }
            }

            if (videos is not null)
            {
                // The total is taken before paging so the client sees the full match count. For
                // example, 45 matches with Offset 40 and Limit 10 return 5 entries with total 45.
                var total = videos.Length;

                // Apply pagination
                if (request?.Offset is > 0)
                    videos = videos.Skip(request.Offset.Value).ToArray();
                // An absent or non-positive Offset or Limit leaves the list untouched, so a
                // request without them returns every match.
                if (request?.Limit is > 0)
                    videos = videos.Take(request.Limit.Value).ToArray();

                return Ok(ApiResponse<VideoFileEntry[]>.Ok(videos, total));
            }

            // A null result from the catalog is reported as an empty successful page rather than
            // as an error.
            return Ok(ApiResponse<VideoFileEntry[]>.Ok(Array.Empty<VideoFileEntry>(), 0));
        }
        catch (Exception)
        {
            // Exception details are not passed to the client. Each action here answers 500 with
            // only a fixed message.
            return StatusCode(500, ApiResponse<VideoFileEntry[]>.Fail("An error occurred while searching videos"));
        }
    }

    /// <summary>
    /// Get a specific video by ID
    /// </summary>
    [HttpGet("{id}")]
    public ActionResult<ApiResponse<VideoFileEntry>> GetVideo(long id)
    {
        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResponse<VideoFileEntry>.Fail("Catalog not available"));

        try
        {
            var video = catalog.GetVideoFileEntry(id);
            // An entry with ID 0 is treated as not found, the same as null. The same check is used
            // wherever an entry is looked up by ID.
            if (video is null || video.ID == 0)
                return NotFound(ApiResponse<VideoFileEntry>.Fail("Video not found"));

            return Ok(ApiResponse<VideoFileEntry>.Ok(video));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<VideoFileEntry>.Fail("Error retrieving video"));
        }
    }
	
    /// <summary>
    /// Get video boxart image
    /// </summary>
    [HttpGet("{id}/image")]
    public ActionResult GetVideoImage(long id)
    {
        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, "Catalog not available");

        try
        {
            var imageData = catalog.GetVideoFileImage(id);
            // Null or zero-length bytes count as no image and give 404.
            if (imageData is null || imageData.Length == 0)
                return NotFound("Image not found");

            // The bytes are sent with a fixed image/jpeg content type.
            return File(imageData, "image/jpeg");
        }
        catch (Exception)
        {
            return StatusCode(500, "Error retrieving image");
        }
    }
	
    /// <summary>
    /// Stream video content for playback
    /// </summary>
    [HttpGet("{id}/stream")]
    public ActionResult StreamVideo(long id)
    {
        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, "Catalog not available");

        try
        {
            var video = catalog.GetVideoFileEntry(id);
            if (video is null || video.ID == 0)
                return NotFound("Video not found");

            // The file must exist on disk at request time. A catalog entry whose file has been
            // moved gives 404 here, not 500.
            var filePath = ResolveVideoFilePath(video, catalog);
            if (string.IsNullOrEmpty(filePath))
            {
                // Neither the file path nor the server path exists on disk.
                return NotFound("Video file not found on server");
            }

            // Determine MIME type
            var contentTypeProvider = new FileExtensionContentTypeProvider();
            // The framework's extension map is consulted first, and the switch below only covers
            // extensions that map doesn't know.
            if (!contentTypeProvider.TryGetContentType(filePath, out var contentType))
            {
                // The extension is lower-cased so ".MP4" matches. Anything unlisted, including a
                // file with no extension, is served as application/octet-stream.
                var extension = System.IO.Path.GetExtension(filePath).ToLowerInvariant();
                contentType = extension switch
                {
                    ".mp4" => "video/mp4",
                    ".webm" => "video/webm",
                    ".mkv" => "video/x-matroska",
                    ".avi" => "video/x-msvideo",
                    ".mov" => "video/quicktime",
                    ".wmv" => "video/x-ms-wmv",
                    ".flv" => "video/x-flv",
                    ".m4v" => "video/x-m4v",
                    ".ts" => "video/mp2t",
                    ".mts" => "video/mp2t",
                    ".m2ts" => "video/mp2t",
                    ".3gp" => "video/3gpp",
                    _ => "application/octet-stream"
                };
            }

            // Stream the file
            var fileInfo = new System.IO.FileInfo(filePath);
            // The file is opened read-only with FileShare.Read so other readers, such as
            // concurrent streams of the same video, can open it too. The stream is not disposed
            // here, because the FileStreamResult returned below disposes it after the response is
            // written.
            var fileStream = new System.IO.FileStream(
                filePath,
                System.IO.FileMode.Open,
                System.IO.FileAccess.Read,
                System.IO.FileShare.Read);

            // Range processing lets players request byte ranges and receive 206 Partial Content.
            // This is what allows seeking without downloading the whole file.
            return File(fileStream, contentType, enableRangeProcessing: true);
        }
        catch (Exception)
        {
            return StatusCode(500, "Error streaming video");
        }
    }
	
    /// <summary>
    /// Get thumbnails for a video
    /// </summary>
    [HttpGet("{id}/thumbnails")]
    public ActionResult<ApiResponse<ThumbnailEntry[]>> GetVideoThumbnails(
        long id,
        [FromQuery] bool includeImageData = false,
        [FromQuery] int? limit = null,
        [FromQuery] int? offset = null)
    {
        var catalog = GetCatalog();

        if (catalog is null)
        {
            return StatusCode(503, ApiResponse<ThumbnailEntry[]>.Fail("Catalog not available"));
        }

        try
        {
            // includeImageData is passed through, so by default clients get thumbnail metadata
            // without the image bytes.
            var thumbnailDict = catalog.GetThumbnailsForVideo(id, includeImageData);
            if (thumbnailDict is null)
            {
                // A null dictionary is answered as an empty list, not as 404.
                return Ok(ApiResponse<ThumbnailEntry[]>.Ok(Array.Empty<ThumbnailEntry>()));
            }

            // Only the dictionary's values are returned, and the keys are dropped.
            var thumbnails = thumbnailDict.Values.ToArray();
            // The total counts all thumbnails before offset and limit, as in SearchVideos.
            int total = thumbnails.Length;

            // Apply pagination
            if (offset.HasValue && offset.Value > 0)
                thumbnails = thumbnails.Skip(offset.Value).ToArray();
            if (limit.HasValue && limit.Value > 0)
                thumbnails = thumbnails.Take(limit.Value).ToArray();

            return Ok(ApiResponse<ThumbnailEntry[]>.Ok(thumbnails, total));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<ThumbnailEntry[]>.Fail("Error retrieving thumbnails"));
        }
    }

    /// <summary>
    /// Get actors in a specific video
    /// </summary>
    [HttpGet("{id}/actors")]
    public ActionResult<ApiResponse<Actor[]>> GetVideoActors(
        long id,
        [FromQuery] bool skipImageData = true)
    {
        var catalog = GetCatalog();

        if (catalog is null)
        {
            return StatusCode(503, ApiResponse<Actor[]>.Fail("Catalog not available"));
        }

        try
        {
            // skipImageData defaults to true, so actor image bytes are left out unless the caller
            // passes false.
            var actors = catalog.GetActorsForVideo(id, skipImageData);
            // A null result from the catalog becomes an empty array, so the client always gets a
            // list.
            return Ok(ApiResponse<Actor[]>.Ok(actors ?? Array.Empty<Actor>()));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<Actor[]>.Fail("Error retrieving actors"));
        }
    }

    /// <summary>
    /// Get tags applied to a specific video
    /// </summary>
    [HttpGet("{id}/tags")]
    public ActionResult<ApiResponse<TagInstance[]>> GetVideoTags(long id)
    {
        var catalog = GetCatalog();

        if (catalog is null)
        {
            return StatusCode(503, ApiResponse<TagInstance[]>.Fail("Catalog not available"));
        }

        try
        {
            // The tag lookup takes a batch of IDs, so a one-element array serves this single-video
            // route.
            var tags = catalog.GetTagsForVideos(new[] { id });
            return Ok(ApiResponse<TagInstance[]>.Ok(tags ?? Array.Empty<TagInstance>()));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<TagInstance[]>.Fail("Error retrieving tags"));
        }
    }

    /// <summary>
    /// Add a video to the catalog
    /// </summary>
    [HttpPost]
    public ActionResult<ApiResponse<VideoFileEntry>> AddVideo(
        [FromBody] AddVideoRequest request)
    {
        // Write actions check the role first, then the body, then the catalog. An unauthorised
        // caller therefore gets 403 even when the body is invalid.
        if (!CanWrite())
            return StatusCode(403, ApiResponse<VideoFileEntry>.Fail("Editor or Admin role required"));

        if (request is null || string.IsNullOrEmpty(request.Path))
            return BadRequest(ApiResponse<VideoFileEntry>.Fail("Path is required"));

        // The path check comes from the base controller. A failure gives 400 before the catalog is
        // touched.
        if (!IsValidFilePath(request.Path))
            return BadRequest(ApiResponse<VideoFileEntry>.Fail("Invalid file path"));

        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResponse<VideoFileEntry>.Fail("Catalog not available"));

        try
        {
            // Optional fields fall back to defaults. With no Title, "D:\clips\holiday.mp4" gets
            // the title "holiday". A missing length, genre or rating becomes 0, and a missing
            // description or link becomes an empty string.
            var id = catalog.AddVideo(
                request.Path,
                request.Title ?? System.IO.Path.GetFileNameWithoutExtension(request.Path),
                request.LengthSeconds ?? 0,
                request.Description ?? string.Empty,
                request.Genre ?? 0,
                request.Rating ?? 0,
                request.Link ?? string.Empty,
                null,
                0,
                null,
                null);

            // A positive ID means the insert worked. The entry is then read back so the response
            // carries the stored values.
            if (id > 0)
            {
                var video = catalog.GetVideoFileEntry(id);
                return Ok(ApiResponse<VideoFileEntry>.Ok(video!));
            }

            // A zero or negative ID from AddVideo is reported as 500 even though no exception was
            // thrown.
            return StatusCode(500, ApiResponse<VideoFileEntry>.Fail("Failed to add video"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<VideoFileEntry>.Fail("Error adding video"));
        }
    }

    /// <summary>
    /// Tag a video for organization and searching
    /// </summary>
    [HttpPut("{id}/tags")]
    public ActionResult<ApiResult> TagVideo(
        long id,
        [FromBody] TagVideoRequest request)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        // A null body and an empty tag string are both rejected before the catalog is fetched.
        if (request is null || string.IsNullOrEmpty(request.Tags))
            return BadRequest(ApiResult.Fail("Tags are required"));

        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            catalog.TagVideo(id, request.Tags);
            // The reported count comes from the request string, not from the catalog. "a, ,b,"
            // splits into "a", " " and "b", the blank entry is dropped, and the message reads
            // "Added 2 tag(s)".
            var count = request.Tags.Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Count(t => !string.IsNullOrWhiteSpace(t));
            return Ok(ApiResult.Ok($"Added {count} tag(s)"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error tagging video"));
        }
    }

    /// <summary>
    /// Remove a tag from a video
    /// </summary>
    [HttpDelete("{id}/tags/{tagInstanceId}")]
    public ActionResult<ApiResult> RemoveVideoTag(long id, long tagInstanceId)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            catalog.RemoveTagsFromVideo(tagInstanceId);
            return Ok(ApiResult.Ok("Tag removed"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error removing tag"));
        }
    }

    /// <summary>
    /// Set rating for a video
    /// </summary>
    [HttpPut("{id}/rating")]
    public ActionResult<ApiResult> SetVideoRating(
        long id,
        [FromBody] SetRatingRequest request)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        // The rating must be within 0 to 5 inclusive, and a null body is rejected with the same
        // message.
        if (request is null || request.Rating < 0 || request.Rating > 5)
            return BadRequest(ApiResult.Fail("Rating must be between 0 and 5"));

        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // The rating is written through the generic property setter as a string under the name
            // "Rating". UpdateVideo writes it the same way.
            catalog.SetVideoProperty(id, "Rating", request.Rating.ToString());
            return Ok(ApiResult.Ok($"Rating set to {request.Rating}"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error setting rating"));
        }
    }

    /// <summary>
    /// Get random videos from the catalog
    /// </summary>
    [HttpGet("random")]
    public ActionResult<ApiResponse<VideoFileEntry[]>> GetRandomVideos(
        [FromQuery] int count = 10)
    {
        var catalog = GetCatalog();

        if (catalog is null)
        {
            return StatusCode(503, ApiResponse<VideoFileEntry[]>.Fail("Catalog not available"));
        }

        try
        {
            // count is passed to the catalog unchanged. The result's dictionary values form the
            // response, and a null result becomes an empty array.
            var result = catalog.GetRandomVideoFileEntries(count);
            var videos = result?.Values.ToArray() ?? Array.Empty<VideoFileEntry>();

            return Ok(ApiResponse<VideoFileEntry[]>.Ok(videos));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<VideoFileEntry[]>.Fail("Error retrieving random videos"));
        }
    }

    /// <summary>
    /// Get videos that haven't been processed for indexing (unknown length or no thumbnails yet).
    /// This endpoint returns videos that are candidates for first-time indexing.
    /// </summary>
    [HttpGet("pending-indexing")]
    public ActionResult<ApiResponse<VideoFileEntry[]>> GetVideosPendingIndexing(
        [FromQuery] int? limit = null,
        [FromQuery] int? offset = null)
    {
        var catalog = GetCatalog();

        if (catalog is null)
        {
            return StatusCode(503, ApiResponse<VideoFileEntry[]>.Fail("Catalog not available"));
        }

        try
        {
            // Get all video entries
            var allVideos = catalog.SearchVideos(new VideoQuery());
            var pendingVideos = new List<VideoFileEntry>();

            if (allVideos is not null)
            {
                // A video is pending when its length is zero or less, or when its length is known
                // but it has no thumbnail IDs. The thumbnail lookup runs only for videos with a
                // known length, so each of those costs one extra catalog call.
                foreach (var video in allVideos)
                {
                    // Video length not known
                    if (video.LengthSeconds <= 0)
                    {
                        pendingVideos.Add(video);
                    }
                    else
                    {
                        // No thumbnails extracted yet
                        var thumbnailIDs = catalog.GetThumbnailsIDsForVideo(video.ID);
                        if (thumbnailIDs is null || thumbnailIDs.Length == 0)
                        {
                            pendingVideos.Add(video);
                        }
                    }
                }
            }

            var result = pendingVideos.ToArray();
            // The total counts every pending video before offset and limit are applied.
            int total = result.Length;

            // Apply pagination
            if (offset.HasValue && offset.Value > 0)
                result = result.Skip(offset.Value).ToArray();
            if (limit.HasValue && limit.Value > 0)
                result = result.Take(limit.Value).ToArray();

            return Ok(ApiResponse<VideoFileEntry[]>.Ok(result, total));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<VideoFileEntry[]>.Fail("Error retrieving pending videos"));
        }
    }

    /// <summary>
    /// Index a video by extracting thumbnails.
    /// The indexing runs in the background; the request is answered with 202 Accepted.
    /// </summary>
    [HttpPost("{id}/index")]
    public ActionResult<ApiResult> IndexVideo(long id)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        // The service checks follow the catalog check, so a missing catalog is reported first.
        if (_indexingService is null)
            return StatusCode(503, ApiResult.Fail("Indexing service not available"));

        // Availability is checked before the video lookup, so a server that cannot index answers
        // 503 for any ID, whether or not it exists.
        if (!_indexingService.IsIndexingAvailable)
            return StatusCode(503, ApiResult.Fail(
                "Indexing is not available on this server: ImgCapHost.exe was not found next to it. " +
                "The server has to run from a full Fast ZalnoNia installation to index videos."));

        try
        {
            // Get the video
            var video = catalog.GetVideoFileEntry(id);
            if (video is null || video.ID == 0)
                return NotFound(ApiResult.Fail("Video not found"));

            // The path is resolved here, before the background task starts, so a missing file
            // reaches the caller as 404 instead of appearing only in the trace log.
            var filePath = ResolveVideoFilePath(video, catalog);
            if (string.IsNullOrEmpty(filePath))
                return NotFound(ApiResult.Fail("Video file not found on server"));

            // The queue count is read before the task starts, so it reflects requests already
            // waiting ahead of this one and decides the wording of the 202 message.
            var queued = _indexingService.QueuedIndexRequests;

            // Run indexing in the background: extraction can take long enough for a
            // proxy timeout to fire. The caller only needs to know the request was
            // accepted; it can re-check the video afterwards.
            Task.Run(async () =>
            {
                try
                {
                    // The lambda captures catalog, id and filePath from this request, and the task
                    // keeps using them after the response is sent.
                    await _indexingService.IndexVideoAsync(catalog, id, filePath);
                }
                catch (Exception indexEx)
                {
                    // Failures go only to the trace output, because the HTTP response has already
                    // been returned by then.
                    System.Diagnostics.Trace.WriteLine(
                        $"Background indexing failed for video {id}: {indexEx}");
                }
            });

            // 202 Accepted is returned whether indexing starts now or waits. With 2 requests
            // queued, the message reads "behind 2 other request(s)".
            return Accepted(ApiResult.Ok(queued > 0
                ? $"Indexing queued for video {id} (behind {queued} other request(s))"
                : $"Indexing started for video {id}"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error starting indexing"));
        }
    }

    /// <summary>
    /// Get videos by IDs in batch
    /// </summary>
    [HttpPost("batch")]
    public ActionResult<ApiResponse<VideoFileEntry[]>> GetVideosBatch([FromBody] long[] ids)
    {
        // A missing or empty ID array gives 400 rather than an empty result.
        if (ids is null || ids.Length == 0)
            return BadRequest(ApiResponse<VideoFileEntry[]>.Fail("At least one video ID is required"));

        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResponse<VideoFileEntry[]>.Fail("Catalog not available"));

        try
        {
            // Get videos one at a time using GetVideoFileEntry
            var videos = ids.Select(id => catalog.GetVideoFileEntry(id))
                .Where(v => v is not null && v.ID != 0)
                .ToArray();
            // Each ID costs one catalog lookup. Unknown IDs are dropped without error, while order
            // and duplicates are kept. For example, [5, 99, 5] with 99 missing returns two copies
            // of entry 5 with total 2.
            return Ok(ApiResponse<VideoFileEntry[]>.Ok(videos, total: videos.Length));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<VideoFileEntry[]>.Fail("Error retrieving videos"));
        }
    }

    /// <summary>
    /// Delete a video from the catalog
    /// </summary>
    [HttpDelete("{id}")]
    public ActionResult<ApiResult> DeleteVideo(long id)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // The response is 200 whenever RemoveVideoByID returns without throwing, and no
            // existence check is made first.
            catalog.RemoveVideoByID(id);
            return Ok(ApiResult.Ok("Video deleted"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error deleting video"));
        }
    }

    /// <summary>
    /// Update video metadata
    /// </summary>
    [HttpPut("{id}")]
    public ActionResult<ApiResult> UpdateVideo(
        long id,
        [FromBody] UpdateVideoRequest request)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // Each field is written by its own SetVideoProperty call, and only when supplied. Null
            // or empty strings leave the stored text unchanged, so these text fields cannot be
            // cleared through this route. An exception part way through returns 500 after the
            // earlier fields have already been written.
            if (!string.IsNullOrEmpty(request.Title))
                catalog.SetVideoProperty(id, "Title", request.Title);
            if (!string.IsNullOrEmpty(request.Description))
                catalog.SetVideoProperty(id, "Description", request.Description);
            if (!string.IsNullOrEmpty(request.Link))
                catalog.SetVideoProperty(id, "Link", request.Link);
            if (request.Rating.HasValue)
                catalog.SetVideoProperty(id, "Rating", request.Rating.Value.ToString());
            // Genre and rating are sent as their string form, the same way SetVideoRating stores a
            // rating.
            if (request.Genre.HasValue)
                catalog.SetVideoProperty(id, "Genre", request.Genre.Value.ToString());

            return Ok(ApiResult.Ok("Video updated"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error updating video"));
        }
    }

    /// <summary>
    /// Update the file path for a video (used when a file is moved or renamed)
    /// </summary>
    [HttpPut("{id}/path")]
    public ActionResult<ApiResult> UpdateVideoPath(
        long id,
        [FromBody] UpdateVideoPathRequest request)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        if (request is null || string.IsNullOrEmpty(request.NewPath))
            return BadRequest(ApiResult.Fail("NewPath is required"));

        if (!IsValidFilePath(request.NewPath))
            return BadRequest(ApiResult.Fail("Invalid file path"));

        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // Get the current video entry to find the old path
            var video = catalog.GetVideoFileEntry(id);
            if (video is null || video.ID == 0)
                return NotFound(ApiResult.Fail("Video not found"));

            // Update the path
            var success = catalog.UpdateVideoFilePath(video.FilePath, request.NewPath);

            // UpdateVideoFilePath is keyed by the current FilePath taken from the entry above, not
            // by the ID, which is why the entry is looked up first. A false return is reported as
            // 500.
            if (success)
                return Ok(ApiResult.Ok("Video path updated"));

            return StatusCode(500, ApiResult.Fail("Failed to update video path"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error updating video path"));
        }
    }

    /// <summary>
    /// Set video boxart image
    /// </summary>
    [HttpPut("{id}/image")]
    public ActionResult<ApiResult> SetVideoImage(long id, [FromBody] byte[] imageData)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        // A null or empty body gives 400 before the catalog is fetched, so the catalog never
        // receives an empty image.
        if (imageData is null || imageData.Length == 0)
            return BadRequest(ApiResult.Fail("Image data is required"));

        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            catalog.SetVideoFileImage(id, imageData);
            return Ok(ApiResult.Ok("Video image updated"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error setting video image"));
        }
    }

    /// <summary>
    /// Set video genre
    /// </summary>
    [HttpPut("{id}/genre")]
    public ActionResult<ApiResult> SetVideoGenre(long id, [FromQuery] string genre)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        // Genre arrives as a query-string value rather than in the body, and it is passed to
        // SetVideoGenre as text.
        if (string.IsNullOrEmpty(genre))
            return BadRequest(ApiResult.Fail("Genre is required"));

        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            catalog.SetVideoGenre(id, genre);
            return Ok(ApiResult.Ok("Video genre updated"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error setting video genre"));
        }
    }

    /// <summary>
    /// Associate an actor with a video
    /// </summary>
    [HttpPost("{id}/cast/{actorId}")]
    public ActionResult<ApiResult> AddActorToVideo(long id, long actorId)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // Success is reported whenever the catalog call returns without throwing. No check is
            // made first that the video or actor exists.
            catalog.AddActorToVideo(id, actorId);
            return Ok(ApiResult.Ok("Actor added to video"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error adding actor to video"));
        }
    }

    /// <summary>
    /// Remove an actor from a video
    /// </summary>
    [HttpDelete("{id}/cast/{actorId}")]
    public ActionResult<ApiResult> RemoveActorFromVideo(long id, long actorId)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            catalog.RemoveActorFromVideo(id, actorId);
            return Ok(ApiResult.Ok("Actor removed from video"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error removing actor from video"));
        }
    }

    /// <summary>
    /// Get companion images for a video
    /// </summary>
    [HttpGet("{id}/images")]
    public ActionResult<ApiResponse<VideoCompanionImage[]>> GetVideoCompanionImages(long id)
    {
        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResponse<VideoCompanionImage[]>.Fail("Catalog not available"));

        try
        {
            // A null result becomes an empty array, as in the other list getters.
            var images = catalog.GetVideoCompanionImages(id);
            return Ok(ApiResponse<VideoCompanionImage[]>.Ok(images ?? Array.Empty<VideoCompanionImage>()));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<VideoCompanionImage[]>.Fail("Error retrieving companion images"));
        }
    }

    /// <summary>
    /// Remove a companion image
    /// </summary>
    [HttpDelete("{id}/images/{imageId}")]
    public ActionResult<ApiResult> RemoveVideoCompanionImage(long id, long imageId)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            catalog.RemoveVideoCompanionImage(imageId);
            return Ok(ApiResult.Ok("Companion image removed"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error removing companion image"));
        }
    }

    /// <summary>
    /// Get cover images for a video
    /// </summary>
    [HttpGet("{id}/covers")]
    public ActionResult<ApiResponse<CoverImage>> GetVideoCoverImages(long id)
    {
        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResponse<CoverImage>.Fail("Catalog not available"));

        try
        {
            var covers = catalog.GetCoverImagesForVideo(id);
            // The catalog's CoverImage is returned as it is, with no fallback when it is null.
            return Ok(ApiResponse<CoverImage>.Ok(covers));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<CoverImage>.Fail("Error retrieving cover images"));
        }
    }

    /// <summary>
    /// Set cover images for a video
    /// </summary>
    [HttpPut("{id}/covers")]
    public ActionResult<ApiResult> SetVideoCoverImages(long id, [FromBody] SetCoverImagesRequest request)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // A cover ID left out of the request is sent to the catalog as -1.
            catalog.SetCoverImages(id, request.FrontCoverId ?? -1, request.BackCoverId ?? -1);
            return Ok(ApiResult.Ok("Cover images updated"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error setting cover images"));
        }
    }

    /// <summary>
    /// Get extended properties for a video
    /// </summary>
    [HttpGet("{id}/properties")]
    public ActionResult<ApiResponse<ExtendedProperty[]>> GetVideoExtendedProperties(long id)
    {
        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResponse<ExtendedProperty[]>.Fail("Catalog not available"));

        try
        {
            var props = catalog.GetVideoFileExtendedProperty(id);
            return Ok(ApiResponse<ExtendedProperty[]>.Ok(props ?? Array.Empty<ExtendedProperty>()));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<ExtendedProperty[]>.Fail("Error retrieving extended properties"));
        }
    }

    /// <summary>
    /// Set extended property for a video
    /// </summary>
    [HttpPut("{id}/properties")]
    public ActionResult<ApiResult> SetVideoExtendedProperty(
        long id,
        [FromBody] SetExtendedPropertyRequest request)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        // Only PropertyName is required, and an empty or missing name gives 400.
        if (request is null || string.IsNullOrEmpty(request.PropertyName))
            return BadRequest(ApiResult.Fail("PropertyName is required"));

        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // A null Value is stored as an empty string.
            catalog.SetVideoFileExtendedProperty(id, request.PropertyName, request.Value ?? string.Empty);
            return Ok(ApiResult.Ok("Extended property set"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error setting extended property"));
        }
    }

    /// <summary>
    /// Get archive IDs for a video
    /// </summary>
    [HttpGet("{id}/archives")]
    public ActionResult<ApiResponse<int[]>> GetVideoArchives(long id)
    {
        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResponse<int[]>.Fail("Catalog not available"));

        try
        {
            var archives = catalog.GetArchivesForVideo(id);
            // A null result becomes an empty array.
            return Ok(ApiResponse<int[]>.Ok(archives ?? Array.Empty<int>()));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<int[]>.Fail("Error retrieving archives"));
        }
    }

    /// <summary>
    /// Archive a video
    /// </summary>
    [HttpPost("{id}/archive")]
    public ActionResult<ApiResult> ArchiveVideo(long id, [FromBody] ArchiveVideoRequest request)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        // ArchiveId must be positive, and zero or negative is treated as not supplied.
        if (request is null || request.ArchiveId <= 0)
            return BadRequest(ApiResult.Fail("ArchiveId is required"));

        var catalog = GetCatalog();
        if (catalog is null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            catalog.ArchiveVideo(id, (int)request.ArchiveId);
            return Ok(ApiResult.Ok("Video archived"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error archiving video"));
        }
    }
}
