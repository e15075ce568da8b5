/*
 * Reports catalog counts of videos, actors, companion images and thumbnails under api/v1/stats.
 * One endpoint returns all four counts together, and four sub-routes each return one count as a
 * long. Every action answers 503 when the catalog is null and 500 when a catalog call throws. No
 * action checks write rights, since none of them changes the catalog.
 */
using Host.Models;
using Microsoft.AspNetCore.Mvc;
using VideoCatalogService;

namespace Host.Controllers;

[ApiController]
[Route("api/v1/stats")]
public class StatsController : BaseApiController
{
    [HttpGet]
    public ActionResult<ApiResponse<CatalogStatsResponse>> GetStats()
    {
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<CatalogStatsResponse>.Fail("Catalog not available"));

        try
        {
            // The four counts come from four separate catalog calls made in order. If any call
            // throws, the counts already read are discarded and the whole response is a 500.
            var stats = new CatalogStatsResponse
            {
                VideoCount = catalog.GetNofVideos(),
                ActorCount = catalog.GetNofActors(),
                ImageCount = catalog.GetNofCompanionImages(),
                ThumbnailCount = catalog.GetNofThumbnails()
            };

            return Ok(ApiResponse<CatalogStatsResponse>.Ok(stats));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<CatalogStatsResponse>.Fail("Error retrieving statistics"));
        }
    }

    /// <summary>
    /// Returns the same value as VideoCount above, without the other three calls.
    /// </summary>
    [HttpGet("videos")]
    public ActionResult<ApiResponse<long>> GetVideoCount()
    {
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<long>.Fail("Catalog not available"));

        try
        {
            var count = catalog.GetNofVideos();
            return Ok(ApiResponse<long>.Ok(count));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<long>.Fail("Error retrieving video count"));
        }
    }

    /// <summary>
    /// Returns the same value as ActorCount in the combined response.
    /// </summary>
    [HttpGet("actors")]
    public ActionResult<ApiResponse<long>> GetActorCount()
    {
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<long>.Fail("Catalog not available"));

        try
        {
            var count = catalog.GetNofActors();
            return Ok(ApiResponse<long>.Ok(count));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<long>.Fail("Error retrieving actor count"));
        }
    }

    /// <summary>
    /// The images route maps to the companion image count, matching ImageCount in the combined
    /// response.
    /// </summary>
    [HttpGet("images")]
    public ActionResult<ApiResponse<long>> GetImageCount()
    {
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<long>.Fail("Catalog not available"));

        try
        {
            var count = catalog.GetNofCompanionImages();
            return Ok(ApiResponse<long>.Ok(count));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<long>.Fail("Error retrieving image count"));
        }
    }

    /// <summary>
    /// Returns the same value as ThumbnailCount in the combined response.
    /// </summary>
    [HttpGet("thumbnails")]
    public ActionResult<ApiResponse<long>> GetThumbnailCount()
    {
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<long>.Fail("Catalog not available"));

        try
        {
            var count = catalog.GetNofThumbnails();
            return Ok(ApiResponse<long>.Ok(count));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<long>.Fail("Error retrieving thumbnail count"));
        }
    }
}
