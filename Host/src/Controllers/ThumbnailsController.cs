/*
 * Exposes thumbnails stored in the video catalog over HTTP: searching, reading metadata, image
 * bytes, tags, extended properties and classifications, plus write operations that add, delete,
 * tag, set properties on and classify thumbnails. Every action follows the same path: it fetches
 * the catalog through GetCatalog from the base controller and answers 503 when there is none,
 * makes one or two catalog calls inside a try block, and turns any exception into a 500 with a
 * fixed message. Write actions first check CanWrite (403 on failure), then validate the request
 * body (400), and only then touch the catalog.
 */
using Microsoft.AspNetCore.Mvc;
using VideoCatalogService;
using Host.Models;

namespace Host.Controllers
{
    /// <summary>
    /// REST API controller for thumbnails (scenes).
    /// Thumbnails are extracted frames from videos, related by TimeMs.
    /// </summary>
    [ApiController]
    [Route("api/v1/thumbnails")]
    public class ThumbnailsController : BaseApiController
    {
        /// <summary>Search for thumbnails. Keywords for fuzzy matching (via search field), VideoId for specific video.</summary>
        [HttpGet("search")]
        public ActionResult<ApiResponse<SceneQueryResult?>> SearchThumbnails([FromQuery] ThumbnailSearchRequest request)
        {
            // A null catalog is answered with 503 before the request is inspected at all, so bad
            // query parameters still get 503 while the catalog is missing.
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<SceneQueryResult?>.Fail("Catalog not available"));

            try
            {
                // VideoQuery narrows which videos are searched and SceneQuery narrows which
                // thumbnails match; the catalog receives both in one SearchThumbnails call.
                var query = new VideoQuery();
                var sceneQuery = new SceneQuery();
                // Keywords is split on commas and each piece is trimmed, so "cat, dog" gives
                // ["cat","dog"]. Search is assigned afterwards and replaces that array when both
                // are given, splitting on spaces instead, so "red car" gives ["red","car"].
                if (!string.IsNullOrEmpty(request?.Keywords))
                    sceneQuery.IncludeKeywords = request.Keywords.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(k => k.Trim()).ToArray();
                // Search uses Keywords field for fuzzy matching
                if (!string.IsNullOrEmpty(request?.Search))
                    sceneQuery.IncludeKeywords = request.Search.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Only when VideoId is present is the video query restricted to that one ID;
                // otherwise Properties stays unset.
                if (request?.VideoId != null)
                    query.Properties = new VideoQueryProperties { ID = request.VideoId.Value };

                var result = catalog.SearchThumbnails(query, sceneQuery);

                // Taken before the limit is applied, so with 40 matches and Limit 10 this still
                // holds 40.
                int queryTimeMs = result?.SceneThumbnails?.Length ?? 0;
                // Filter output by limit
                if (request?.Limit != null && request.Limit > 0 && result?.SceneThumbnails != null)
                    result.SceneThumbnails = result.SceneThumbnails.Take(request.Limit.Value).ToArray();

                // Filter VideoFiles to only include those referenced by returned thumbnails
                if (result?.SceneThumbnails != null && result?.VideoFiles != null)
                {
                    // Runs after the limit, so a video referenced only by thumbnails that Take
                    // dropped is also removed from VideoFiles; the HashSet keeps each lookup
                    // constant time.
                    var referenced = result.SceneThumbnails.Select(t => t.VideoFileID).ToHashSet();
                    result.VideoFiles = result.VideoFiles.Where(v => referenced.Contains(v.ID)).ToArray();
                }

                return Ok(ApiResponse<SceneQueryResult?>.Ok(result, queryTimeMs));
            }
            catch (Exception ex)
            {
                // The exception is not passed to the client; it sees only the fixed message.
                return StatusCode(500, ApiResponse<SceneQueryResult?>.Fail("Error searching thumbnails"));
            }
        }

        /// <summary>Get thumbnail entry by ID (without image data).</summary>
        [HttpGet("{id}")]
        public ActionResult<ApiResponse<ThumbnailEntry?>> GetThumbnail(long id)
        {
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<ThumbnailEntry?>.Fail("Catalog not available"));

            try
            {
                var thumb = catalog.GetThumbnail(id);
                // Both a null entry and an entry whose ID is 0 are reported as 404.
                if (thumb == null || thumb.ID == 0)
                    return NotFound(ApiResponse<ThumbnailEntry?>.Fail("Thumbnail not found"));
                return Ok(ApiResponse<ThumbnailEntry?>.Ok(thumb));
            }
            catch (Exception ex)
            {
                return StatusCode(500, ApiResponse<ThumbnailEntry?>.Fail("Error retrieving thumbnail"));
            }
        }

        /// <summary>Get thumbnail image (binary).</summary>
        [HttpGet("{id}/image")]
        public ActionResult GetThumbnailImage(long id)
        {
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, "Catalog not available");

            try
            {
                var image = catalog.GetThumbnailImageFromID(id);
                // A null or zero-length byte array counts as missing; errors here are plain
                // strings because this action returns raw bytes rather than an ApiResponse
                // envelope.
                if (image == null || image.Length == 0)
                    return NotFound("Thumbnail image not found");
                // The content type is fixed to image/jpeg for every image returned.
                return File(image, "image/jpeg");
            }
            catch (Exception ex)
            {
                return StatusCode(500, "Error retrieving thumbnail image");
            }
        }

        /// <summary>Get tags for a thumbnail.</summary>
        [HttpGet("{id}/tags")]
        public ActionResult<ApiResponse<TagInstance[]>> GetThumbnailTags(long id)
        {
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<TagInstance[]>.Fail("Catalog not available"));

            try
            {
                // The single ID is wrapped in an array for the batch catalog call, and a null
                // result becomes an empty array so clients always receive an array.
                var tags = catalog.GetTagsForThumbs(new[] { id });
                return Ok(ApiResponse<TagInstance[]>.Ok(tags ?? Array.Empty<TagInstance>()));
            }
            catch (Exception ex)
            {
                return StatusCode(500, ApiResponse<TagInstance[]>.Fail("Error retrieving tags"));
            }
        }

        /// <summary>Add a thumbnail for a video at a given time.</summary>
        [HttpPost]
        public ActionResult<ApiResponse<long>> AddThumbnail([FromBody] AddThumbnailRequest request)
        {
            // The role check comes before body validation, so a caller without write rights gets
            // 403 even for an empty or invalid body; VideoId 0 or negative is rejected with 400.
            if (!CanWrite()) return StatusCode(403, ApiResponse<long>.Fail("Editor or Admin role required"));
            if (request == null || request.VideoId <= 0)
                return BadRequest(ApiResponse<long>.Fail("VideoId is required"));

            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<long>.Fail("Catalog not available"));

            try
            {
                // The frame number is the frame at that time, as the indexer numbers frames (time
                // times frame rate); a file that can't be read keeps thumbnails apart by the time in
                // milliseconds. Frames are unique per video, so a number of 0 would replace frame 0.
                var video = catalog.GetVideoFileEntry(request.VideoId);
                // With no catalog entry for the video, path stays null and probing is skipped.
                var path = video == null ? null : VideosController.ResolveVideoFilePath(video, catalog);
                double fps = 0;
                // Any probe failure is swallowed and leaves fps at 0, which selects the
                // millisecond fallback below. Example: TimeMs 2500 at 29.97 fps gives 2.5 × 29.97
                // = 74.925, rounded to frame 75; without a frame rate FrameNo is 2500. Math.Round
                // rounds halves to even, so TimeMs 500 at 25 fps (12.5) gives 12.
                try { if (path != null) fps = FFMpegCore.FFProbe.Analyse(path).PrimaryVideoStream?.AverageFrameRate ?? 0; } catch (Exception) { }
                // FrameTimeS always comes from TimeMs, e.g. 2500 becomes 2.5 seconds, whichever
                // branch set FrameNo.
                var thumb = new ThumbnailEntry
                {
                    VideoFileID = request.VideoId,
                    FrameNo = fps > 0 ? (long)Math.Round(request.TimeMs / 1000.0 * fps) : request.TimeMs,
                    FrameTimeS = request.TimeMs / 1000.0,
                    Image = request.ImageData
                };
                // The ID assigned by the catalog is returned to the caller as the response
                // payload.
                var id = catalog.AddVideoThumbnail(thumb);
                return Ok(ApiResponse<long>.Ok(id));
            }
            catch (Exception ex)
            {
                return StatusCode(500, ApiResponse<long>.Fail("Error adding thumbnail"));
            }
        }

        /// <summary>Delete a thumbnail.</summary>
        [HttpDelete("{id}")]
        public ActionResult<ApiResult> DeleteThumbnail(long id)
        {
            if (!CanWrite()) return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResult.Fail("Catalog not available"));

            try
            {
                // The response does not depend on whether a thumbnail with that ID existed; only
                // an exception from the catalog produces a 500.
                catalog.DeleteThumbnail(id);
                return Ok(ApiResult.Ok("Thumbnail deleted"));
            }
            catch (Exception ex)
            {
                return StatusCode(500, ApiResult.Fail("Error deleting thumbnail"));
            }
        }

        /// <summary>Tag a thumbnail.</summary>
        [HttpPost("{id}/tags")]
        public ActionResult<ApiResult> TagThumbnail(long id, [FromBody] TagThumbnailRequest request)
        {
            if (!CanWrite()) return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));
            // Tags is passed to TagThumbs as one string without splitting here; only null or empty
            // is rejected.
            if (request == null || string.IsNullOrEmpty(request.Tags))
                return BadRequest(ApiResult.Fail("Tags are required"));

            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResult.Fail("Catalog not available"));

            try
            {
                catalog.TagThumbs(new[] { id }, request.Tags);
                return Ok(ApiResult.Ok("Thumbnail tagged"));
            }
            catch (Exception ex)
            {
                return StatusCode(500, ApiResult.Fail("Error tagging thumbnail"));
            }
        }

        /// <summary>Remove a tag from a thumbnail.</summary>
        [HttpDelete("{id}/tags/{tagInstanceId}")]
        public ActionResult<ApiResult> RemoveThumbnailTag(long id, long tagInstanceId)
        {
            if (!CanWrite()) return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResult.Fail("Catalog not available"));

            try
            {
                // The catalog call receives the tag instance ID alone.
                catalog.RemoveTagsFromThumbnails(tagInstanceId);
                return Ok(ApiResult.Ok("Tag removed from thumbnail"));
            }
            catch (Exception ex)
            {
                return StatusCode(500, ApiResult.Fail("Error removing tag"));
            }
        }

        /// <summary>Get extended properties for a thumbnail.</summary>
        [HttpGet("{id}/properties")]
        public ActionResult<ApiResponse<ExtendedProperty[]>> GetThumbnailProperties(long id)
        {
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<ExtendedProperty[]>.Fail("Catalog not available"));

            try
            {
                var props = catalog.GetThumbnailExtendedProperty(id);
                // A null property list is returned as an empty array rather than as a null
                // payload.
                return Ok(ApiResponse<ExtendedProperty[]>.Ok(props ?? Array.Empty<ExtendedProperty>()));
            }
            catch (Exception ex)
            {
                return StatusCode(500, ApiResponse<ExtendedProperty[]>.Fail("Error retrieving properties"));
            }
        }

        /// <summary>Set an extended property for a thumbnail.</summary>
        [HttpPut("{id}/properties")]
        public ActionResult<ApiResult> SetThumbnailProperty(long id, [FromBody] SetExtendedPropertyRequest request)
        {
            if (!CanWrite()) return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));
            // Only PropertyName is required; Value is forwarded as given, including null or empty.
            if (request == null || string.IsNullOrEmpty(request.PropertyName))
                return BadRequest(ApiResult.Fail("PropertyName is required"));

            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResult.Fail("Catalog not available"));

            try
            {
                catalog.SetThumbnailExtendedProperty(id, request.PropertyName, request.Value);
                return Ok(ApiResult.Ok("Property set"));
            }
            catch (Exception ex)
            {
                return StatusCode(500, ApiResult.Fail("Error setting property"));
            }
        }

        /// <summary>Get classifications for a thumbnail.</summary>
        [HttpGet("{id}/classifications")]
        public ActionResult<ApiResponse<SceneClassificationDTO[]>> GetThumbnailClassifications(long id)
        {
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<SceneClassificationDTO[]>.Fail("Catalog not available"));

            try
            {
                var rows = catalog.GetSceneClassifications(id);
                // Each catalog row is a tuple mapped by position: Item1 is the classification ID,
                // then label, confidence, type and bounding box. ThumbnailID is filled from the
                // route ID, not from the row, and a null row set becomes an empty array.
                var result = rows?.Select(t => new SceneClassificationDTO
                {
                    ID = t.Item1,
                    ThumbnailID = id,
                    Label = t.Item2,
                    Confidence = t.Item3,
                    ClassificationType = t.Item4,
                    BoundingBox = t.Item5
                }).ToArray() ?? Array.Empty<SceneClassificationDTO>();
                return Ok(ApiResponse<SceneClassificationDTO[]>.Ok(result));
            }
            catch (Exception ex)
            {
                return StatusCode(500, ApiResponse<SceneClassificationDTO[]>.Fail("Error retrieving classifications"));
            }
        }

        /// <summary>Save a classification for a thumbnail.</summary>
        [HttpPost("{id}/classifications")]
        public ActionResult<ApiResult> SaveThumbnailClassification(long id, [FromBody] SaveClassificationRequest request)
        {
            if (!CanWrite()) return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));
            if (request == null || string.IsNullOrEmpty(request.Label))
                return BadRequest(ApiResult.Fail("Label is required"));

            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResult.Fail("Catalog not available"));

            try
            {
                // Every save from this endpoint passes the fixed strings "api" and "scene" and
                // null as the last argument; only label and confidence come from the request.
                catalog.SaveSceneClassification(id, request.Label, request.Confidence, "api", "scene", null);
                return Ok(ApiResult.Ok("Classification saved"));
            }
            catch (Exception ex)
            {
                // Unlike most actions in this controller, the exception message is appended to the
                // error text returned here.
                return StatusCode(500, ApiResult.Fail($"Error saving classification: {ex.Message}"));
            }
        }

        /// <summary>Delete all classifications for a thumbnail.</summary>
        [HttpDelete("{id}/classifications")]
        public ActionResult<ApiResult> DeleteThumbnailClassifications(long id)
        {
            if (!CanWrite()) return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResult.Fail("Catalog not available"));

            try
            {
                // Removes every classification of the thumbnail in one call; there is no
                // per-classification delete in this controller.
                catalog.DeleteSceneClassifications(id);
                return Ok(ApiResult.Ok("Classifications deleted"));
            }
            catch (Exception ex)
            {
                return StatusCode(500, ApiResult.Fail($"Error deleting classifications: {ex.Message}"));
            }
        }
    }
}
