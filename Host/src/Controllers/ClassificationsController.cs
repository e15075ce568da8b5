/*
 * Serves scene classification data from the catalog under api/v1/classifications: the distinct
 * labels, the thumbnail ids that match a label at a minimum confidence, and the labelled
 * thumbnails of one video. None of the three actions checks CanWrite, and all of them only read.
 * Each action answers 503 when GetCatalog yields null, turns a null catalog result into an empty
 * array and turns any exception into a fixed 500 message.
 */
using Host.Models;
using Microsoft.AspNetCore.Mvc;

namespace Host.Controllers
{
    [ApiController]
    [Route("api/v1/classifications")]
    public class ClassificationsController : BaseApiController
    {
        /// <summary>
        /// Returns all distinct scene classification labels.
        /// </summary>
        [HttpGet("labels")]
        public ActionResult<ApiResponse<string[]>> GetDistinctLabels()
        {
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<string[]>.Fail("Catalog not available"));

            try
            {
                var labels = catalog.GetDistinctSceneLabels();
                return Ok(ApiResponse<string[]>.Ok(labels ?? Array.Empty<string>()));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResponse<string[]>.Fail("Error retrieving labels"));
            }
        }

        /// <summary>
        /// Searches for ThumbnailIDs by scene classification label.
        /// </summary>
        [HttpGet("search")]
        public ActionResult<ApiResponse<long[]>> SearchByLabel([FromQuery] ClassificationSearchRequest request)
        {
            // The request is bound from the query string, and a missing or empty Label is rejected
            // with 400 before the catalog is fetched.
            if (request == null || string.IsNullOrEmpty(request.Label))
                return BadRequest(ApiResponse<long[]>.Fail("Label is required"));

            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<long[]>.Fail("Catalog not available"));

            try
            {
                // An absent MinConfidence is passed to the catalog as 0.0.
                var ids = catalog.SearchThumbnailIdsBySceneLabel(request.Label, request.MinConfidence ?? 0.0);

                // Paging runs in memory over the full id list, with offset before limit, and
                // values of zero or below are ignored. The ?. operator carries a null list through
                // both steps until it becomes an empty array. For 10 ids with Offset=5 and
                // Limit=3, the sixth to eighth ids are returned. Unlike the bin video listing, no
                // total count is returned.
                if (request.Offset.HasValue && request.Offset.Value > 0)
                    ids = ids?.Skip(request.Offset.Value).ToArray();
                if (request.Limit.HasValue && request.Limit.Value > 0)
                    ids = ids?.Take(request.Limit.Value).ToArray();

                return Ok(ApiResponse<long[]>.Ok(ids ?? Array.Empty<long>()));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResponse<long[]>.Fail("Error searching classifications"));
            }
        }

        /// <summary>
        /// Returns scene classifications for a specific video.
        /// </summary>
        [HttpGet("video/{videoId}")]
        public ActionResult<ApiResponse<VideoSceneClassificationDTO[]>> GetVideoClassifications(long videoId)
        {
            var catalog = GetCatalog();
            if (catalog == null)
                return StatusCode(503, ApiResponse<VideoSceneClassificationDTO[]>.Fail("Catalog not available"));

            try
            {
                var results = catalog.GetSceneClassificationsForVideo(videoId);
                // Each catalog result is copied into a DTO that keeps only its ThumbnailID, Label
                // and Confidence; a null result skips the mapping.
                var dtos = results?.Select(t => new VideoSceneClassificationDTO
                {
                    ThumbnailID = t.ThumbnailID,
                    Label      = t.Label,
                    Confidence = t.Confidence
                }).ToArray();

                return Ok(ApiResponse<VideoSceneClassificationDTO[]>.Ok(dtos ?? Array.Empty<VideoSceneClassificationDTO>()));
            }
            catch (Exception)
            {
                return StatusCode(500, ApiResponse<VideoSceneClassificationDTO[]>.Fail("Error retrieving classifications"));
            }
        }
    }
}
