/*
 * Provides REST endpoints for listing, creating, reading, updating and deleting archive records in
 * the catalog. Reads need no role. Create, update and delete require Editor or Admin through
 * CanWrite, which also allows writes when the catalog does not require authentication. Each action
 * gets the catalog first (503 if unavailable) and maps any exception from the catalog to a 500
 * with a fixed message.
 */
using Microsoft.AspNetCore.Mvc;
using VideoCatalogService;
using Host.Models;

namespace Host.Controllers;

[ApiController]
[Route("api/v1/archives")]
public class ArchivesController : BaseApiController
{
    [HttpGet]
    public ActionResult<ApiResponse<Archive[]>> GetAllArchives()
    {
        var catalog = GetCatalog();
        if (catalog == null) return StatusCode(503, ApiResponse<Archive[]>.Fail("Catalog not available"));

        try
        {
            var archives = catalog.GetArchives();
            // A null result from the catalog becomes an empty array.
            return Ok(ApiResponse<Archive[]>.Ok(archives ?? Array.Empty<Archive>()));
        }
        catch (Exception ex)
        {
            return StatusCode(500, ApiResponse<Archive[]>.Fail("Error retrieving archives"));
        }
    }

    [HttpPost]
    public ActionResult<ApiResponse<long>> CreateArchive([FromBody] Host.Models.CreateArchiveRequest request)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResponse<long>.Fail("Editor or Admin role required"));

        // A missing body or empty name gives 400 before the catalog is touched.
        if (request == null || string.IsNullOrEmpty(request.Name))
            return BadRequest(ApiResponse<long>.Fail("Name is required"));

        var catalog = GetCatalog();
        if (catalog == null) return StatusCode(503, ApiResponse<long>.Fail("Catalog not available"));

        try
        {
            // A null description or location is passed as an empty string, and the fourth argument
            // is always empty. The new archive ID returned by the catalog becomes the response
            // data.
            var archiveID = catalog.CreateArchiveMedia(
                request.Name,
                request.Description ?? "",
                request.Location ?? "",
                ""
            );
            return Ok(ApiResponse<long>.Ok(archiveID));
        }
        catch (Exception ex)
        {
            return StatusCode(500, ApiResponse<long>.Fail("Error creating archive"));
        }
    }

    [HttpGet("{id}")]
    public ActionResult<ApiResponse<Archive>> GetArchive(int id)
    {
        var catalog = GetCatalog();
        if (catalog == null) return StatusCode(503, ApiResponse<Archive>.Fail("Catalog not available"));

        try
        {
            var archive = catalog.GetArchive(id);
            // An archive with ID 0 is treated as not found, the same as null.
            if (archive == null || archive.ID == 0)
                return NotFound(ApiResponse<Archive>.Fail("Archive not found"));

            return Ok(ApiResponse<Archive>.Ok(archive));
        }
        catch (Exception ex)
        {
            return StatusCode(500, ApiResponse<Archive>.Fail("Error retrieving archive"));
        }
    }

    [HttpPut("{id}")]
    public ActionResult<ApiResult> UpdateArchive(int id, [FromBody] Host.Models.UpdateArchiveRequest request)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        var catalog = GetCatalog();
        if (catalog == null) return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // A missing body passes a null name and description, while location falls back to an
            // empty string. The fourth argument is always empty here too.
            catalog.UpdateArchiveMedia(
                id,
                request?.Name,
                request?.Description,
                request?.Location ?? "",
                ""
            );
            return Ok(ApiResult.Ok("Archive updated"));
        }
        catch (Exception ex)
        {
            return StatusCode(500, ApiResult.Fail("Error updating archive"));
        }
    }

    [HttpDelete("{id}")]
    public ActionResult<ApiResult> DeleteArchive(int id)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        var catalog = GetCatalog();
        if (catalog == null) return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // Success is reported whenever DeleteArchive returns without throwing, since this
            // action does not check that the ID existed.
            catalog.DeleteArchive(id);
            return Ok(ApiResult.Ok("Archive deleted"));
        }
        catch (Exception ex)
        {
            return StatusCode(500, ApiResult.Fail("Error deleting archive"));
        }
    }
}
