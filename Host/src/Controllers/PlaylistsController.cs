/*
 * Serves playlists over HTTP under api/v1/playlists: listing, creating and deleting playlists, and
 * reading, adding and removing their clips. Each action gets the catalog from the base controller
 * and answers 503 when it is null. Any exception from the catalog becomes a 500 with a fixed
 * message and no exception detail. Write actions first require CanWrite to be true and answer 403
 * otherwise. Results are wrapped in ApiResponse or ApiResult envelopes.
 */
using Host.Models;
using Microsoft.AspNetCore.Mvc;
using VideoCatalogService;

namespace Host.Controllers;

[ApiController]
[Route("api/v1/playlists")]
public class PlaylistsController : BaseApiController
{
    [HttpGet]
    public ActionResult<ApiResponse<VideoPlaylist[]>> GetAllPlaylists()
    {
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<VideoPlaylist[]>.Fail("Catalog not available"));

        try
        {
            var playlists = catalog.GetAllVideoPlaylists();
            // A null list from the catalog is replaced by an empty array, so a successful response
            // always carries an array.
            return Ok(ApiResponse<VideoPlaylist[]>.Ok(playlists ?? Array.Empty<VideoPlaylist>()));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<VideoPlaylist[]>.Fail("Error retrieving playlists"));
        }
    }

    [HttpPost]
    public ActionResult<ApiResponse<long>> CreatePlaylist([FromBody] CreatePlaylistRequest request)
    {
        // The permission check runs before input validation, so a caller without write rights gets
        // 403 even when the body is invalid or the catalog is missing.
        if (!CanWrite())
            return StatusCode(403, ApiResponse<long>.Fail("Editor or Admin role required"));

        // IsNullOrEmpty lets a whitespace-only name such as " " through to the catalog.
        if (request == null || string.IsNullOrEmpty(request.Name))
            return BadRequest(ApiResponse<long>.Fail("Name is required"));

        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<long>.Fail("Catalog not available"));

        try
        {
            // The id assigned by the catalog is returned as the response data.
            var playlistId = catalog.CreateVideoPlaylist(request.Name);
            return Ok(ApiResponse<long>.Ok(playlistId));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<long>.Fail("Error creating playlist"));
        }
    }

    [HttpDelete("{id}")]
    public ActionResult<ApiResult> DeletePlaylist(long id)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // No existence check is made here, so the result is 200 unless the catalog call
            // throws.
            catalog.DeletePlaylist(id);
            return Ok(ApiResult.Ok("Playlist deleted"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error deleting playlist"));
        }
    }

    [HttpGet("{id}/clips")]
    public ActionResult<ApiResponse<int[]>> GetPlaylistClipIds(long id)
    {
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<int[]>.Fail("Catalog not available"));

        try
        {
            var clipIds = catalog.GetPlaylistClipIDs(id);
            return Ok(ApiResponse<int[]>.Ok(clipIds ?? Array.Empty<int>()));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<int[]>.Fail("Error retrieving clip IDs"));
        }
    }

    [HttpPost("{id}/clips")]
    public ActionResult<ApiResult> AddClipToPlaylist(long id, [FromBody] AddClipToPlaylistRequest request)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        // A zero or negative ClipId is rejected, so ClipId 0 gets 400 rather than reaching the
        // catalog.
        if (request == null || request.ClipId <= 0)
            return BadRequest(ApiResult.Fail("ClipId is required"));

        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // A request without Index passes -1; the controller gives that value no meaning of its
            // own.
            catalog.SetClipToPlaylist(id, request.Index ?? -1, (int)request.ClipId);
            return Ok(ApiResult.Ok("Clip added to playlist"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error adding clip to playlist"));
        }
    }

    [HttpGet("{id}/clips/{index}")]
    public ActionResult<ApiResponse<VideoClip>> GetPlaylistClipAtIndex(long id, int index)
    {
        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResponse<VideoClip>.Fail("Catalog not available"));

        try
        {
            var clip = catalog.GetPlaylistClip(id, index);
            // A returned clip whose ID is 0 is treated as absent, the same as null.
            if (clip == null || clip.ID == 0)
                return NotFound(ApiResponse<VideoClip>.Fail("Clip not found at index"));

            return Ok(ApiResponse<VideoClip>.Ok(clip));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResponse<VideoClip>.Fail("Error retrieving clip"));
        }
    }

    [HttpDelete("{id}/clips/{index}")]
    public ActionResult<ApiResult> RemovePlaylistClip(long id, int index)
    {
        if (!CanWrite())
            return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

        var catalog = GetCatalog();
        if (catalog == null)
            return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            // The catalog removes by clip id, so the clip at the index is looked up first.
            var clip = catalog.GetPlaylistClip(id, index);
            // Only a null clip yields 404 here, and then no removal call is made.
            if (clip == null)
                return NotFound(ApiResult.Fail("Clip not found at index"));
            catalog.RemovePlaylistClip(id, clip.ID);
            return Ok(ApiResult.Ok("Clip removed from playlist"));
        }
        catch (Exception)
        {
            return StatusCode(500, ApiResult.Fail("Error removing clip from playlist"));
        }
    }
}
