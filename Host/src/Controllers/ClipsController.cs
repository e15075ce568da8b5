/*
 * Creates, reads and deletes video clips under api/v1/clips, where each clip holds a start and an
 * end time on one video file. Creating and deleting require CanWrite and return 403 otherwise. All
 * three actions answer 503 when GetCatalog yields null and turn any catalog exception into a fixed
 * 500 message.
 */
using Host.Models;
using Microsoft.AspNetCore.Mvc;
using VideoCatalogService;

namespace Host.Controllers
{
    [ApiController]
    [Route("api/v1/clips")]
    public class ClipsController : BaseApiController
    {
        /// <summary>
        /// Creates a new video clip.
        /// </summary>
        [HttpPost]
        public ActionResult<ApiResponse<long>> CreateClip([FromBody] CreateClipRequest request)
        {
            // The write check comes before body validation, so an unauthorised caller gets 403
            // whatever the body holds.
            if (!CanWrite())
                return StatusCode(403, ApiResponse<long>.Fail("Editor or Admin role required"));

            if (request == null || request.VideoId <= 0)
                return BadRequest(ApiResponse<long>.Fail("VideoId is required"));

            // EndMs must be strictly greater, so a zero-length clip with StartMs and EndMs both
            // 1000 gets 400; StartMs is not checked for being negative.
            if (request.EndMs <= request.StartMs)
                return BadRequest(ApiResponse<long>.Fail("EndMs must be greater than StartMs"));

            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<long>.Fail("Catalog not available"));

            try
            {
                // An ID of -1 makes SetVideoClip insert a new clip, and it returns the ID the
                // catalog assigned.
                var clip = new VideoClip
                {
                    ID          = -1,
                    VideoFileID = request.VideoId,
                    StartTime   = request.StartMs,
                    EndTime     = request.EndMs
                };
                var clipId = catalog.SetVideoClip(clip);
                return Ok(ApiResponse<long>.Ok(clipId));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResponse<long>.Fail("Error creating clip"));
            }
        }

        /// <summary>
        /// Returns a clip by ID.
        /// </summary>
        [HttpGet("{id}")]
        public ActionResult<ApiResponse<VideoClip>> GetClip(int id)
        {
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<VideoClip>.Fail("Catalog not available"));

            try
            {
                var clip = catalog.GetVideoClip(id);
                // A clip whose ID is 0 is treated the same as a missing one and yields 404.
                if (clip == null || clip.ID == 0)
                    return NotFound(ApiResponse<VideoClip>.Fail("Clip not found"));

                return Ok(ApiResponse<VideoClip>.Ok(clip));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResponse<VideoClip>.Fail("Error retrieving clip"));
            }
        }

        /// <summary>
        /// Deletes a clip by ID.
        /// </summary>
        [HttpDelete("{id}")]
        public ActionResult<ApiResult> DeleteClip(int id)
        {
            if (!CanWrite())
                return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResult.Fail("Catalog not available"));

            try
            {
                // No lookup comes before the delete, so an unknown id reports success unless the
                // catalog throws.
                catalog.DeleteVideoClip(id);
                return Ok(ApiResult.Ok("Clip deleted"));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResult.Fail("Error deleting clip"));
            }
        }
    }
}
