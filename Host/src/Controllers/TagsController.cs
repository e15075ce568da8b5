/*
 * Serves the catalog's video, thumbnail and actor tags, tag groups and genres over HTTP under
 * api/v1/tags. Every action fetches the catalog through GetCatalog and makes one catalog call, or
 * one per supplied field in UpdateVideoTag. Write actions first check CanWrite (403), then the
 * request body (400), then catalog availability (503), and only then call the catalog. Any
 * exception from the catalog call becomes a 500 with a fixed message and no exception detail. List
 * reads turn a null result into an empty array, so clients always get a JSON array on success.
 */
using Host.Models;
using Microsoft.AspNetCore.Mvc;
using VideoCatalogService;

namespace Host.Controllers;

/// <summary>
/// The controller keeps no fields, so each request uses whatever GetCatalog returns at that moment,
/// and a null catalog is reported before any catalog call.
/// </summary>
[ApiController]
[Route("api/v1/tags")]
public class TagsController : BaseApiController
{
    // ==================== Read-Only Endpoints ====================

    [HttpGet("video")]
    public ActionResult<ApiResponse<Tag[]>> GetVideoTags()
    {
        // The null check sits outside the try, so an unavailable catalog gives 503 rather than the
        // generic 500.
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<Tag[]>.Fail("Catalog not available"));

        try
        {
            var tags = catalog.GetAllVideoTags();
            // A null array from the catalog is replaced by an empty one, so success responses
            // never carry null data.
            return Ok(ApiResponse<Tag[]>.Ok(tags ?? Array.Empty<Tag>()));
        }
        catch (Exception)
        {
            // The caught exception is discarded and not logged here; the client sees only this
            // fixed message.
            return StatusCode(500, ApiResponse<Tag[]>.Fail("Error retrieving video tags"));
        }
    }

    /// <summary>
    /// The literal segment "thumbnail" on GET does not clash with "thumbnail/{id}", which is used
    /// for DELETE and for the usage count.
    /// </summary>
    [HttpGet("thumbnail")]
    public ActionResult<ApiResponse<Tag[]>> GetThumbnailTags()
    {
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<Tag[]>.Fail("Catalog not available"));

        try
        {
            var tags = catalog.GetAllThumbnailTags();
            return Ok(ApiResponse<Tag[]>.Ok(tags ?? Array.Empty<Tag>()));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<Tag[]>.Fail("Error retrieving thumbnail tags"));
        }
    }

    /// <summary>
    /// Actor tags have only this list and the usage count in this controller; no create, update or
    /// delete action exists for them here.
    /// </summary>
    [HttpGet("actor")]
    public ActionResult<ApiResponse<Tag[]>> GetActorTags()
    {
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<Tag[]>.Fail("Catalog not available"));

        try
        {
            var tags = catalog.GetAllActorTags();
            return Ok(ApiResponse<Tag[]>.Ok(tags ?? Array.Empty<Tag>()));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<Tag[]>.Fail("Error retrieving actor tags"));
        }
    }

    /// <summary>
    /// Returns the groups themselves; tag membership is read through the two groups/{groupId}
    /// routes below.
    /// </summary>
    [HttpGet("groups")]
    public ActionResult<ApiResponse<TagGroup[]>> GetTagGroups()
    {
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<TagGroup[]>.Fail("Catalog not available"));

        try
        {
            var groups = catalog.GetAllTagGroups();
            return Ok(ApiResponse<TagGroup[]>.Ok(groups ?? Array.Empty<TagGroup>()));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<TagGroup[]>.Fail("Error retrieving tag groups"));
        }
    }

    /// <summary>
    /// groupId is bound from the route as a long; with ApiController a non-numeric segment fails
    /// model binding and is answered with 400 before this method runs.
    /// </summary>
    [HttpGet("groups/{groupId}/video")]
    public ActionResult<ApiResponse<Tag[]>> GetVideoTagsInGroup(long groupId)
    {
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<Tag[]>.Fail("Catalog not available"));

        try
        {
            var tags = catalog.GetVideoTagsInGroup(groupId);
            return Ok(ApiResponse<Tag[]>.Ok(tags ?? Array.Empty<Tag>()));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<Tag[]>.Fail("Error retrieving tags in group"));
        }
    }

    /// <summary>
    /// Same group id space as the video route, but the lookup goes to the thumbnail tag set.
    /// </summary>
    [HttpGet("groups/{groupId}/thumbnail")]
    public ActionResult<ApiResponse<Tag[]>> GetThumbnailTagsInGroup(long groupId)
    {
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<Tag[]>.Fail("Catalog not available"));

        try
        {
            var tags = catalog.GetThumbnailTagsInGroup(groupId);
            return Ok(ApiResponse<Tag[]>.Ok(tags ?? Array.Empty<Tag>()));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<Tag[]>.Fail("Error retrieving tags in group"));
        }
    }

    /// <summary>
    /// Genres are returned as VideoGenre objects; unlike tags they are renamed by name, not by id,
    /// in RenameGenre.
    /// </summary>
    [HttpGet("genres")]
    public ActionResult<ApiResponse<VideoGenre[]>> GetGenres()
    {
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<VideoGenre[]>.Fail("Catalog not available"));

        try
        {
            var genres = catalog.GetGenres();
            return Ok(ApiResponse<VideoGenre[]>.Ok(genres ?? Array.Empty<VideoGenre>()));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<VideoGenre[]>.Fail("Error retrieving genres"));
        }
    }

    // ==================== Write Endpoints ====================

    [HttpPost]
    public ActionResult<ApiResponse<Tag>> CreateVideoTag([FromBody] CreateTagRequest request)
    {
        // Authorization is checked before the body, so an unauthorized caller gets 403 even when
        // the body is missing or invalid.
        if (!CanWrite())
            return StatusCode(403, ApiResponse<Tag>.Fail("Editor or Admin role required"));

        // IsNullOrEmpty accepts a whitespace-only name such as "  ".
        if (request == null || string.IsNullOrEmpty(request.Name))
            return BadRequest(ApiResponse<Tag>.Fail("Name is required"));

        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<Tag>.Fail("Catalog not available"));

        try
        {
            // Omitted optional fields get defaults: for a body of {"Name":"Outdoor"} the tag has
            // TagParentID -1, Color 0, and empty Description and Link.
            var tag = new Tag
            {
                Name = request.Name,
                TagParentID = request.ParentId ?? -1,
                Color = request.Color ?? 0,
                Description = request.Description ?? "",
                Link = request.Link ?? ""
            };

            // The id from the catalog is copied onto the local object, so the response echoes the
            // request values plus the new id, not a re-read of the stored tag.
            var tagId = catalog.CreateVideoTag(tag);
            tag.TagID = tagId;
            return Ok(ApiResponse<Tag>.Ok(tag));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<Tag>.Fail("Error creating tag"));
        }
    }

    /// <summary>
    /// Tag ids are int while group ids are long. Success is reported whenever the catalog call
    /// returns without throwing, whether or not the id existed.
    /// </summary>
    [HttpDelete("{id}")]
    public ActionResult<ApiResult> DeleteVideoTag(int id)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            catalog.DeleteVideoTagFromCatalog(id);
            return Ok(ApiResult.Ok("Video tag deleted"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error deleting tag"));
        }
    }

    [HttpPut("{id}")]
    public ActionResult<ApiResult> UpdateVideoTag(int id, [FromBody] UpdateTagRequest request)
    {
        // Unlike the create actions, there is no null check on request before the try; reading
        // request.Name on a null body throws inside the try and the client receives 500.
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // Each supplied field becomes a separate SetVideoTagProperty call keyed by property
            // name. For {"Color":5,"Link":"x"} two calls run: Color with "5", then Link with "x".
            // Empty strings are skipped like missing ones, so this action cannot set a text field
            // to empty.
            if (!string.IsNullOrEmpty(request.Name))
                catalog.SetVideoTagProperty(id, "Name", request.Name);
            // Color is sent as its string form, since SetVideoTagProperty takes the value as a
            // string.
            if (request.Color.HasValue)
                catalog.SetVideoTagProperty(id, "Color", request.Color.Value.ToString());
            if (!string.IsNullOrEmpty(request.Description))
                catalog.SetVideoTagProperty(id, "Description", request.Description);
            if (!string.IsNullOrEmpty(request.Link))
                catalog.SetVideoTagProperty(id, "Link", request.Link);

            // The calls are not grouped: if a later call throws, earlier properties are already
            // set while the response is a 500.
            return Ok(ApiResult.Ok("Video tag updated"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error updating tag"));
        }
    }

    /// <summary>
    /// Thumbnail tags can only be deleted and counted here; creating and editing are offered for
    /// video tags only.
    /// </summary>
    [HttpDelete("thumbnail/{id}")]
    public ActionResult<ApiResult> DeleteThumbnailTag(int id)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            catalog.DeleteThumbTagFromCatalog(id);
            return Ok(ApiResult.Ok("Thumbnail tag deleted"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error deleting tag"));
        }
    }

    /// <summary>
    /// The response payload is the new group's id as a long rather than a group object.
    /// </summary>
    [HttpPost("groups")]
    public ActionResult<ApiResponse<long>> CreateTagGroup([FromBody] CreateTagGroupRequest request)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResponse<long>.Fail("Editor or Admin role required"));

        // As with tags, only null and empty names are rejected.
        if (request == null || string.IsNullOrEmpty(request.Name))
            return BadRequest(ApiResponse<long>.Fail("Name is required"));

        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<long>.Fail("Catalog not available"));

        try
        {
            // The name is passed unchanged; no trimming or duplicate check is done here.
            var groupId = catalog.CreateTagGroup(request.Name);
            return Ok(ApiResponse<long>.Ok(groupId));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<long>.Fail("Error creating tag group"));
        }
    }

    /// <summary>
    /// The group id is a long here and in every groups route, matching the type the catalog returns
    /// from CreateTagGroup.
    /// </summary>
    [HttpDelete("groups/{id}")]
    public ActionResult<ApiResult> DeleteTagGroup(long id)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // Success is reported whenever this call returns without throwing.
            catalog.DeleteTagGroup(id);
            return Ok(ApiResult.Ok("Tag group deleted"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error deleting tag group"));
        }
    }

    /// <summary>
    /// Renaming uses the same body rule as creation: a missing body or empty name gives 400 before
    /// the catalog is fetched.
    /// </summary>
    [HttpPut("groups/{id}")]
    public ActionResult<ApiResult> RenameTagGroup(long id, [FromBody] RenameTagGroupRequest request)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        if (request == null || string.IsNullOrEmpty(request.Name))
            return BadRequest(ApiResult.Fail("Name is required"));

        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            catalog.RenameTagGroup(id, request.Name);
            return Ok(ApiResult.Ok("Tag group renamed"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error renaming tag group"));
        }
    }

    /// <summary>
    /// Only video tags can be added to a group through this controller; thumbnail tags in a group
    /// can be read but not added here.
    /// </summary>
    [HttpPost("groups/{groupId}/tags/{tagId}")]
    public ActionResult<ApiResult> AddTagToGroup(long groupId, int tagId)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // The catalog method takes the tag id first and the group id second, the reverse of
            // the order in the route.
            catalog.AddVideoTagToGroup(tagId, groupId);
            return Ok(ApiResult.Ok("Tag added to group"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error adding tag to group"));
        }
    }

    [HttpDelete("groups/{groupId}/tags/{tagId}")]
    public ActionResult<ApiResult> RemoveTagFromGroup(long groupId, int tagId)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // Same argument order as AddVideoTagToGroup: tag id first, then group id.
            catalog.RemoveVideoTagFromGroup(tagId, groupId);
            return Ok(ApiResult.Ok("Tag removed from group"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error removing tag from group"));
        }
    }

    /// <summary>
    /// Usage reads need no write permission. The count is a long value type, so there is no null
    /// substitution as in the list reads.
    /// </summary>
    [HttpGet("{id}/usage")]
    public ActionResult<ApiResponse<long>> GetVideoTagUsage(int id)
    {
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<long>.Fail("Catalog not available"));

        try
        {
            // Whatever count the catalog returns for an id is passed through unchanged.
            var usage = catalog.GetVideoTagUse(id);
            return Ok(ApiResponse<long>.Ok(usage));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<long>.Fail("Error retrieving tag usage"));
        }
    }

    /// <summary>
    /// Uses the thumbnail tag id space; the same number can name a different tag than on the video
    /// usage route.
    /// </summary>
    [HttpGet("thumbnail/{id}/usage")]
    public ActionResult<ApiResponse<long>> GetThumbnailTagUsage(int id)
    {
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<long>.Fail("Catalog not available"));

        try
        {
            var usage = catalog.GetThumbTagUse(id);
            return Ok(ApiResponse<long>.Ok(usage));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<long>.Fail("Error retrieving tag usage"));
        }
    }

    /// <summary>
    /// Counts uses of an actor tag; the catalog call differs from the video and thumbnail versions
    /// only in which tag set it reads.
    /// </summary>
    [HttpGet("actor/{id}/usage")]
    public ActionResult<ApiResponse<long>> GetActorTagUsage(int id)
    {
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<long>.Fail("Catalog not available"));

        try
        {
            var usage = catalog.GetActorTagUse(id);
            return Ok(ApiResponse<long>.Ok(usage));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<long>.Fail("Error retrieving tag usage"));
        }
    }

    /// <summary>
    /// Genres are addressed by name, so both the old and new names come from the body and the route
    /// has no id.
    /// </summary>
    [HttpPut("genres")]
    public ActionResult<ApiResult> RenameGenre([FromBody] RenameGenreRequest request)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        // Both names must be non-empty; renaming a genre to its own name is not rejected here.
        if (request == null || string.IsNullOrEmpty(request.OldName) || string.IsNullOrEmpty(request.NewName))
            return BadRequest(ApiResult.Fail("OldName and NewName are required"));

        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // Whether an unknown OldName is an error is up to the catalog; only a thrown exception
            // turns into a 500.
            catalog.RenameGenre(request.OldName, request.NewName);
            return Ok(ApiResult.Ok("Genre renamed"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error renaming genre"));
        }
    }
}
