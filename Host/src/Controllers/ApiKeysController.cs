/*
 * Exposes admin-only endpoints to list, create and revoke API keys. Each action checks for the
 * Admin role first, then gets the catalog (503 if none), then wraps the catalog calls so that any
 * exception becomes a 500 with a fixed message. Creation also counts active keys against the
 * server license limit. It turns the request's optional role and expiry into the values stored
 * with the key.
 */
using Microsoft.AspNetCore.Mvc;
using VideoCatalogService;
using Host.Models;

namespace Host.Controllers;

[ApiController]
[Route("api/v1/apikeys")]
public class ApiKeysController : BaseApiController
{
    [HttpGet]
    public ActionResult<ApiResponse<ApiKeyResponse[]>> GetApiKeys()
    {
        if (!IsAdmin())
            return StatusCode(403, ApiResponse<ApiKeyResponse[]>.Fail("Admin role required"));

        var catalog = GetCatalog();
        if (catalog == null) return StatusCode(503, ApiResponse<ApiKeyResponse[]>.Fail("Catalog not available"));

        try
        {
            // A null list from the catalog is treated as empty, so the response is an empty array
            // with a count of zero rather than an error.
            var keys = (catalog.GetApiKeys() ?? Array.Empty<ApiKeyInfo>())
                .Select(ApiKeyResponse.From)
                .ToArray();
            return Ok(ApiResponse<ApiKeyResponse[]>.Ok(keys, keys.Length));
        }
        catch (Exception ex)
        {
            return StatusCode(500, ApiResponse<ApiKeyResponse[]>.Fail("Error retrieving API keys"));
        }
    }

    [HttpPost]
    public ActionResult<ApiResponse<ApiKeyResponse>> CreateApiKey([FromBody] Models.CreateApiKeyRequest request)
    {
        if (!IsAdmin())
            return StatusCode(403, ApiResponse<ApiKeyResponse>.Fail("Admin role required"));

        if (request == null || string.IsNullOrWhiteSpace(request.Name))
            return BadRequest(ApiResponse<ApiKeyResponse>.Fail("Name is required"));

        var catalog = GetCatalog();
        if (catalog == null) return StatusCode(503, ApiResponse<ApiKeyResponse>.Fail("Catalog not available"));

        var session = GetSession();
        // IsAdmin already returns false without a session, so this fetch mainly supplies the
        // UserID passed to CreateApiKey below.
        if (session == null) return StatusCode(403, ApiResponse<ApiKeyResponse>.Fail("Admin role required"));

        try
        {
            // The license's user limit also caps active keys. With a limit of 3 and 3 active keys
            // the request is refused with 403, and one key must be revoked first.
            var licenseLimit = VideoCatalogService.ServerLicenseState.MaxUsers;
            var activeKeys = VideoCatalogService.UserManagementService.CountActiveApiKeys(catalog);
            if (activeKeys >= licenseLimit)
                return StatusCode(403, ApiResponse<ApiKeyResponse>.Fail(
                    $"This server's license allows {licenseLimit} active API key(s) and {activeKeys} are in use. Revoke one or raise the license."));

            // Keys get the Viewer role when the request names none.
            var keyRole = UserRole.Viewer;
            if (!string.IsNullOrWhiteSpace(request.Role))
            {
                // TryParse also accepts numeric text. IsDefined rejects numbers outside the enum,
                // and the leading-digit test rejects numbers that do map to a role. So "editor"
                // passes as Editor, while "1" or "99" gets a 400.
                if (!Enum.TryParse<UserRole>(request.Role.Trim(), ignoreCase: true, out keyRole)
                    || !Enum.IsDefined(typeof(UserRole), keyRole)
                    || char.IsDigit(request.Role.Trim()[0]))
                {
                    return BadRequest(ApiResponse<ApiKeyResponse>.Fail($"'{request.Role}' is not a valid role. Use Viewer, Editor or Admin."));
                }
            }

            DateTime? expiresAt = null;
            if (request.ExpiresInDays != null)
            {
                // Zero or negative days are rejected. A value of 30 gives an expiry 30 days after
                // the current UTC time, and an absent value leaves expiresAt null.
                if (request.ExpiresInDays.Value <= 0)
                    return BadRequest(ApiResponse<ApiKeyResponse>.Fail("expiresInDays must be greater than zero"));
                expiresAt = DateTime.UtcNow.AddDays(request.ExpiresInDays.Value);
            }

            var key = catalog.CreateApiKey(session.UserID, request.Name, keyRole, expiresAt);
            if (key == null) return StatusCode(500, ApiResponse<ApiKeyResponse>.Fail("Failed to create API key"));
            return Ok(ApiResponse<ApiKeyResponse>.Ok(ApiKeyResponse.From(key)));
        }
        catch (Exception ex)
        {
            return StatusCode(500, ApiResponse<ApiKeyResponse>.Fail("Error creating API key"));
        }
    }

    [HttpDelete("{id}")]
    public ActionResult<ApiResult> RevokeApiKey(long id)
    {
        if (!IsAdmin())
            return StatusCode(403, ApiResult.Fail("Admin role required"));

        var catalog = GetCatalog();
        if (catalog == null) return StatusCode(503, ApiResult.Fail("Catalog not available"));

        try
        {
            var revoked = catalog.RevokeApiKey(id);
            // A false result means no key with that ID was revoked, and it is reported as 404.
            if (!revoked)
                return NotFound(ApiResult.Fail("API key not found"));
            return Ok(ApiResult.Ok("API key revoked"));
        }
        catch (Exception ex)
        {
            return StatusCode(500, ApiResult.Fail("Error revoking API key"));
        }
    }
}
