/*
 * Reads, sets and removes metadata entries for a named property under api/v1/properties/meta.
 * Reads need only an available catalog. Writes need CanWrite first, then a non-empty Property,
 * then the catalog, answering 403, 400 or 503 at the first failed step. Catalog exceptions become
 * 500 with a fixed message.
 */
using Host.Models;
using Microsoft.AspNetCore.Mvc;
using VideoCatalogService;

namespace Host.Controllers;

[ApiController]
[Route("api/v1/properties")]
public class PropertiesController : BaseApiController
{
    [HttpGet("meta/{property}")]
    public ActionResult<ApiResponse<PropertyMeta[]>> GetPropertyMeta(string property)
    {
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<PropertyMeta[]>.Fail("Catalog not available"));

        try
        {
            // The property name comes from the route segment, and a null result is returned as an
            // empty array.
            var metadata = catalog.GetPropertyMeta(property);
            return Ok(ApiResponse<PropertyMeta[]>.Ok(metadata ?? Array.Empty<PropertyMeta>()));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<PropertyMeta[]>.Fail("Error retrieving property metadata"));
        }
    }

    [HttpPost("meta")]
    public ActionResult<ApiResult> SetPropertyMeta([FromBody] CreatePropertyMetaRequest request)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        // Only Property is required; Aspect and Value may be omitted.
        if (request == null || string.IsNullOrEmpty(request.Property))
            return BadRequest(ApiResult.Fail("Property is required"));

        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // Missing Aspect or Value is passed as an empty string, never null.
            catalog.SetPropertyMeta(request.Property, request.Aspect ?? "", request.Value ?? "");
            return Ok(ApiResult.Ok("Property metadata created"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error creating property metadata"));
        }
    }

    /// <summary>
    /// This DELETE reads its property and aspect from the request body, not the route.
    /// </summary>
    [HttpDelete("meta")]
    public ActionResult<ApiResult> RemovePropertyMeta([FromBody] DeletePropertyMetaRequest request)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        if (request == null || string.IsNullOrEmpty(request.Property))
            return BadRequest(ApiResult.Fail("Property is required"));

        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // A missing Aspect is passed as an empty string.
            catalog.RemovePropertyMeta(request.Property, request.Aspect ?? "");
            return Ok(ApiResult.Ok("Property metadata deleted"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error deleting property metadata"));
        }
    }
}
