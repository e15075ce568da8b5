/*
 * Exposes the catalog's bins under api/v1/bins: listing bins and sub-bins, paging a bin's videos,
 * reading and setting a bin's query, creating, updating and deleting bins, and adding or removing
 * videos. Every action fetches the catalog through GetCatalog on each request and answers 503 when
 * it is null, then makes one or two catalog calls inside a try block. Actions that change data
 * first require CanWrite to pass and return 403 otherwise. Results are wrapped in ApiResponse or
 * ApiResult, and any exception from the catalog becomes a fixed 500 message with no exception
 * details.
 */
using Host.Models;
using Microsoft.AspNetCore.Mvc;
using VideoCatalogService;

namespace Host.Controllers
{
    [ApiController]
    [Route("api/v1/bins")]
    public class BinsController : BaseApiController
    {
        /// <summary>
        /// Returns all bins in the catalog.
        /// </summary>
        [HttpGet]
        public ActionResult<ApiResponse<Bin[]>> GetAllBins()
        {
            // The catalog is fetched afresh on each request; a null result short-circuits to 503
            // before any catalog call is made.
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<Bin[]>.Fail("Catalog not available"));

            try
            {
                var bins = catalog.GetAllBins();
                // A null result from the catalog is replaced with an empty array, so the response
                // carries an empty list rather than null.
                return Ok(ApiResponse<Bin[]>.Ok(bins ?? Array.Empty<Bin>()));
            }
            catch (Exception)
            {
                // The exception is discarded, so the client only sees this fixed message; every
                // action in this controller follows the same pattern.
                return StatusCode(500, ApiResponse<Bin[]>.Fail("Error retrieving bins"));
            }
        }

        /// <summary>
        /// Returns sub-bins within the given bin.
        /// </summary>
        [HttpGet("{id}/bins")]
        public ActionResult<ApiResponse<Bin[]>> GetBinsInBin(long id)
        {
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<Bin[]>.Fail("Catalog not available"));

            try
            {
                var bins = catalog.GetBinsInBin(id);
                return Ok(ApiResponse<Bin[]>.Ok(bins ?? Array.Empty<Bin>()));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResponse<Bin[]>.Fail("Error retrieving bins"));
            }
        }

        /// <summary>
        /// Returns videos in the given bin.
        /// </summary>
        [HttpGet("{id}/videos")]
        public ActionResult<ApiResponse<VideoFileEntry[]>> GetVideosInBin(long id, [FromQuery] int? limit = null, [FromQuery] int? offset = null)
        {
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<VideoFileEntry[]>.Fail("Catalog not available"));

            try
            {
                // The total is counted before paging, so the response reports the full size of the
                // bin: with 50 videos, offset=10 and limit=20, items 10 to 29 are returned with
                // total 50.
                var videos = catalog.GetVideosInBin(id) ?? Array.Empty<VideoFileEntry>();
                var total = videos.Length;

                // Offset is applied before limit, and absent values or values of zero or below are
                // ignored. An offset beyond the end leaves an empty array. Paging happens in
                // memory after the whole bin has been loaded.
                if (offset.HasValue && offset.Value > 0)
                    videos = videos.Skip(offset.Value).ToArray();
                if (limit.HasValue && limit.Value > 0)
                    videos = videos.Take(limit.Value).ToArray();

                return Ok(ApiResponse<VideoFileEntry[]>.Ok(videos, total));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResponse<VideoFileEntry[]>.Fail("Error retrieving videos in bin"));
            }
        }

        /// <summary>
        /// Adds a video to a bin.
        /// </summary>
        [HttpPost("{id}/videos")]
        public ActionResult<ApiResult> AddVideoToBin(long id, [FromBody] AddVideoToBinRequest request)
        {
            // Permission is checked before the body is validated or the catalog is fetched, so an
            // unauthorised caller gets 403 even with a malformed request.
            if (!CanWrite())
                return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

            // Only the body's VideoId is validated; the bin id from the route goes to the catalog
            // as given.
            if (request == null || request.VideoId <= 0)
                return BadRequest(ApiResult.Fail("VideoId is required"));

            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResult.Fail("Catalog not available"));

            try
            {
                // The argument order is video first, then bin, whereas RemoveVideoFromBin below
                // takes the bin first.
                catalog.AddVideoToBin(request.VideoId, id);
                return Ok(ApiResult.Ok("Video added to bin"));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResult.Fail("Error adding video to bin"));
            }
        }

        /// <summary>
        /// Removes a video from a bin.
        /// </summary>
        [HttpDelete("{id}/videos/{videoId}")]
        public ActionResult<ApiResult> RemoveVideoFromBin(long id, long videoId)
        {
            if (!CanWrite())
                return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResult.Fail("Catalog not available"));

            try
            {
                catalog.RemoveVideoFromBin(id, videoId);
                return Ok(ApiResult.Ok("Video removed from bin"));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResult.Fail("Error removing video from bin"));
            }
        }

        /// <summary>
        /// Returns the query for a bin.
        /// </summary>
        [HttpGet("{id}/query")]
        public ActionResult<ApiResponse<VideoQuery>> GetBinQuery(long id)
        {
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<VideoQuery>.Fail("Catalog not available"));

            try
            {
                // A null query from the catalog is still returned as a successful response, not as
                // 404.
                var query = catalog.GetBinQuery(id);
                return Ok(ApiResponse<VideoQuery>.Ok(query));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResponse<VideoQuery>.Fail("Error retrieving bin query"));
            }
        }

        /// <summary>
        /// Creates a new bin.
        /// </summary>
        [HttpPost]
        public ActionResult<ApiResponse<Bin>> CreateBin([FromBody] CreateBinRequest request)
        {
            if (!CanWrite())
                return StatusCode(403, ApiResponse<Bin>.Fail("Editor or Admin role required"));

            // IsNullOrEmpty lets a label made only of whitespace through.
            if (request == null || string.IsNullOrEmpty(request.Label))
                return BadRequest(ApiResponse<Bin>.Fail("Label is required"));

            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<Bin>.Fail("Catalog not available"));

            try
            {
                // An omitted ParentId is sent as -1 and an omitted Color as 0, and the fourth
                // argument is always null here; the bin the catalog returns is sent back as the
                // response data.
                var bin = catalog.CreateBin(request.Label, request.ParentId ?? -1, request.Color ?? 0, null);
                return Ok(ApiResponse<Bin>.Ok(bin));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResponse<Bin>.Fail("Error creating bin"));
            }
        }

        /// <summary>
        /// Deletes a bin.
        /// </summary>
        [HttpDelete("{id}")]
        public ActionResult<ApiResult> DeleteBin(long id)
        {
            if (!CanWrite())
                return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResult.Fail("Catalog not available"));

            try
            {
                // No existence check is made first, so whether an unknown id succeeds or throws is
                // decided by the catalog.
                catalog.RemoveBin(id);
                return Ok(ApiResult.Ok("Bin deleted"));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResult.Fail("Error deleting bin"));
            }
        }

        /// <summary>
        /// Updates bin properties (label, color).
        /// </summary>
        [HttpPut("{id}")]
        public ActionResult<ApiResult> UpdateBin(long id, [FromBody] UpdateBinRequest request)
        {
            if (!CanWrite())
                return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResult.Fail("Catalog not available"));

            try
            {
                // Each field is written with its own SetBinProperty call, using the property name
                // as a string and the colour as its decimal text, so 255 is sent as "255". Absent
                // fields are left unchanged, and an empty label counts as absent. If the colour
                // write throws after the label was written, the label change stays and 500 is
                // returned.
                if (!string.IsNullOrEmpty(request.Label))
                    catalog.SetBinProperty(id, "Label", request.Label);
                if (request.Color.HasValue)
                    catalog.SetBinProperty(id, "Color", request.Color.Value.ToString());
                // A body that sets neither field still reports success without touching the
                // catalog.
                return Ok(ApiResult.Ok("Bin updated"));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResult.Fail("Error updating bin"));
            }
        }

        /// <summary>
        /// Sets the query for a bin.
        /// </summary>
        [HttpPut("{id}/query")]
        public ActionResult<ApiResult> SetBinQuery(long id, [FromBody] SetBinQueryRequest request)
        {
            if (!CanWrite())
                return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResult.Fail("Catalog not available"));

            try
            {
                // A missing body passes a null query to the catalog instead of being rejected with
                // 400.
                catalog.SetBinQuery(id, request?.Query);
                return Ok(ApiResult.Ok("Bin query updated"));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResult.Fail("Error setting bin query"));
            }
        }
    }
}
