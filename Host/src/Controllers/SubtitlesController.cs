/*
 * Serves REST endpoints under api/v1 to list, create, delete and search subtitles in a video
 * catalog supplied by the base controller. Each action gets the catalog with GetCatalog and
 * answers 503 when it is null. The create and delete actions first check CanWrite and answer 403
 * when it fails. Catalog calls sit inside try/catch, so any exception becomes a 500 with a fixed
 * message, and results are wrapped in ApiResponse or ApiResult envelopes.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using VideoCatalogService;
using Host.Models;

namespace Host.Controllers
{
    [ApiController]
    [Route("api/v1")]
    public class SubtitlesController : BaseApiController
    {
        [HttpGet("videos/{videoId}/subtitles")]
        public ActionResult<ApiResponse<Subtitle[]>> GetVideoSubtitles(long videoId, [FromQuery] int? limit = null, [FromQuery] int? offset = null)
        {
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<Subtitle[]>.Fail("Catalog not available"));
            try
            {
                // A null result from the catalog is treated as an empty array, so the response
                // carries an empty list and a total of 0.
                var all = catalog.GetAllSubtitles(videoId) ?? Array.Empty<Subtitle>();
                // The total is counted before paging so clients see the full count. For example,
                // with 10 subtitles, offset 4 and limit 3, items 5 to 7 are returned with a total
                // of 10.
                var total = all.Length;
                var result = all;
                // A zero or negative offset or limit is ignored, and the skip is applied before
                // the take.
                if (offset.HasValue && offset.Value > 0)
                    result = result.Skip(offset.Value).ToArray();
                if (limit.HasValue && limit.Value > 0)
                    result = result.Take(limit.Value).ToArray();
                return Ok(ApiResponse<Subtitle[]>.Ok(result, total));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResponse<Subtitle[]>.Fail("Error retrieving subtitles"));
            }
        }

        [HttpPost("videos/{videoId}/subtitles")]
        public ActionResult<ApiResponse<long>> CreateSubtitle(long videoId, [FromBody] CreateSubtitleRequest request)
        {
            if (!CanWrite())
                return StatusCode(403, ApiResponse<long>.Fail("Editor or Admin role required"));
            if (request == null)
                return BadRequest(ApiResponse<long>.Fail("Request body is required"));
            // Equal start and end times are rejected, so a zero-length cue cannot be created.
            // These checks run before the catalog lookup, so bad input gets a 400 even when the
            // catalog is unavailable.
            if (request.EndMs <= request.StartMs)
                return BadRequest(ApiResponse<long>.Fail("EndMs must be greater than StartMs"));
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<long>.Fail("Catalog not available"));
            try
            {
                // No ID is set here; the value returned by SetSubtitle is sent back as the new id.
                // A null Text is stored as an empty string.
                var sub = new Subtitle
                {
                    VideoFileID = videoId,
                    StartTime = request.StartMs,
                    EndTime = request.EndMs,
                    Text = request.Text ?? "",
                };
                var id = catalog.SetSubtitle(sub);
                return Ok(ApiResponse<long>.Ok(id));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResponse<long>.Fail("Error creating subtitle"));
            }
        }

        [HttpDelete("videos/{videoId}/subtitles")]
        public ActionResult<ApiResult> DeleteVideoSubtitles(long videoId)
        {
            if (!CanWrite())
                return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResult.Fail("Catalog not available"));
            try
            {
                // The action returns 200 unless the catalog throws, whether or not the video had
                // any subtitles.
                catalog.RemoveSubtitlesFromVideo(videoId);
                return Ok(ApiResult.Ok("Subtitles removed from video"));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResult.Fail("Error removing subtitles"));
            }
        }

        [HttpGet("subtitles/{id}")]
        public ActionResult<ApiResponse<Subtitle>> GetSubtitle(long id)
        {
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<Subtitle>.Fail("Catalog not available"));
            try
            {
                var sub = catalog.GetSubtitle(id);
                // A subtitle whose ID is 0 is answered with 404, the same as a null result.
                if (sub == null || sub.ID == 0)
                    return NotFound(ApiResponse<Subtitle>.Fail("Subtitle not found"));
                return Ok(ApiResponse<Subtitle>.Ok(sub));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResponse<Subtitle>.Fail("Error retrieving subtitle"));
            }
        }

        [HttpDelete("subtitles/{id}")]
        public ActionResult<ApiResult> DeleteSubtitle(long id)
        {
            if (!CanWrite())
                return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResult.Fail("Catalog not available"));
            try
            {
                // No existence check comes first, so the outcome for an unknown id depends only on
                // whether RemoveSubtitle throws.
                catalog.RemoveSubtitle(id);
                return Ok(ApiResult.Ok("Subtitle deleted"));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResult.Fail("Error deleting subtitle"));
            }
        }

        [HttpGet("subtitles/search")]
        public ActionResult<ApiResponse<long[]>> SearchSubtitles([FromQuery] SubtitleSearchRequest request)
        {
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<long[]>.Fail("Catalog not available"));
            try
            {
                // A missing request or search string becomes an empty string. Paging is then
                // applied in memory to whatever ids the catalog returns.
                var ids = catalog.SearchSubtitlesFromString(request?.Search ?? "", -1);
                // A null Offset or Limit makes the lifted comparison false, so that step is
                // skipped. Unlike the video listing, no total is reported.
                if (request?.Offset > 0 && ids != null) ids = ids.Skip(request.Offset.Value).ToArray();
                if (request?.Limit > 0 && ids != null) ids = ids.Take(request.Limit.Value).ToArray();
                // A null id array from the catalog is returned as an empty array.
                return Ok(ApiResponse<long[]>.Ok(ids ?? Array.Empty<long>()));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResponse<long[]>.Fail("Error searching subtitles"));
            }
        }
    }
}
