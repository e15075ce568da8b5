/*
 * Handles login, logout and session queries, and tells clients whether the catalog requires
 * authentication. Login asks the catalog to authenticate; on success it sets the media session
 * cookie and returns the token in the body. Logout reads the token from the query or an
 * Authorization Bearer header, invalidates it in the catalog and clears the cookie. Session
 * details come from the UserSession found in HttpContext.Items, not from the token.
 */
using Microsoft.AspNetCore.Mvc;
using VideoCatalogService;
using Host.Models;

namespace Host.Controllers;

[ApiController]
[Route("api/v1/auth")]
public class AuthController : ControllerBase
{
    [HttpGet("required")]
    public ActionResult<AuthStatusResponse> GetAuthRequired()
    {
        var catalog = GetCatalog();
        if (catalog == null)
        {
            return StatusCode(503, ApiResult.Fail("Catalog not available"));
        }

        // If the catalog throws during the check, the response reports authentication as not
        // required.
        bool isRequired = false;
        try
        {
            isRequired = catalog.IsAuthenticationRequired();
        }
        catch (Exception ex)
        {
        }

        return Ok(new AuthStatusResponse { AuthenticationRequired = isRequired });
    }

    [HttpPost("login")]
    public ActionResult<LoginResponse> Login([FromBody] Host.Models.LoginRequest request)
    {
        if (request == null || string.IsNullOrEmpty(request.Username))
        {
            return BadRequest(new LoginResponse { Success = false, Error = "Username is required" });
        }

        var catalog = GetCatalog();
        if (catalog == null)
        {
            return StatusCode(503, new LoginResponse { Success = false, Error = "Catalog not available" });
        }

        try
        {
            // A null password is sent as an empty string, so the catalog decides how a missing
            // password fails.
            var result = catalog.AuthenticateUser(request.Username, request.Password ?? "");
            if (result.Success)
            {
                // The token is set as a cookie with the same expiry and is also returned in the
                // body.
                Host.Middleware.MediaSessionCookie.Set(HttpContext, result.SessionToken, result.ExpiresAt);
                return Ok(new LoginResponse
                {
                    Success = true,
                    Token = result.SessionToken,
                    ExpiresAt = result.ExpiresAt,
                    Role = result.Role.ToString()
                });
            }
            else
            {
                // A failed login gets 401 with the catalog's message, or a generic one when the
                // catalog gives none.
                return Unauthorized(new LoginResponse
                {
                    Success = false,
                    Error = result.ErrorMessage ?? "Authentication failed"
                });
            }
        }
        catch (Exception ex)
        {
            return StatusCode(500, new LoginResponse { Success = false, Error = "Authentication error" });
        }
    }

    [HttpPost("logout")]
    public ActionResult<ApiResult> Logout()
    {
        // Only the per-request catalog is used here, without the default-instance fallback that
        // GetCatalog adds.
        var catalog = HttpContext.Items["Catalog"] as SQLiteVideoCatalog;
        if (catalog == null)
        {
            return StatusCode(503, ApiResult.Fail("Catalog not available"));
        }

        var token = ExtractToken();
        if (string.IsNullOrEmpty(token))
        {
            return BadRequest(ApiResult.Fail("No session token provided"));
        }

        try
        {
            catalog.InvalidateSession(token);
            Host.Middleware.MediaSessionCookie.Clear(HttpContext);
            return Ok(ApiResult.Ok("Logged out successfully"));
        }
        catch (Exception ex)
        {
            return StatusCode(500, ApiResult.Fail("Logout error"));
        }
    }

    [HttpGet("session")]
    public ActionResult<SessionResponse> GetSession()
    {
        var session = HttpContext.Items["UserSession"] as UserSession;
        if (session == null)
        {
            // With no session and authentication turned off, the caller is reported as an
            // anonymous Editor, in line with CanWrite in BaseApiController. If the catalog is
            // missing, the plain unauthenticated response is returned.
            var catalog = HttpContext.Items["Catalog"] as SQLiteVideoCatalog;
            if (catalog != null && !catalog.IsAuthenticationRequired())
            {
                return Ok(new SessionResponse
                {
                    IsAuthenticated = false,
                    Username = "anonymous",
                    Role = "Editor"
                });
            }
            return Ok(new SessionResponse { IsAuthenticated = false });
        }

        return Ok(new SessionResponse
        {
            IsAuthenticated = true,
            UserID = session.UserID,
            Username = session.Username,
            Role = session.Role.ToString()
        });
    }

    /// <summary>
    /// Prefers the catalog stored for this request and otherwise falls back to the default
    /// instance, creating it if needed. Any failure yields null, which callers turn into 503.
    /// </summary>
    private SQLiteVideoCatalog? GetCatalog()
    {
        var catalog = HttpContext.Items["Catalog"] as SQLiteVideoCatalog;
        if (catalog != null) return catalog;

        try
        {
            var defaultInstanceId = VideoCatalogInstanceManager.GetOrCreateDefaultInstance();
            return VideoCatalogInstanceManager.GetVideoCatalog(defaultInstanceId) as SQLiteVideoCatalog;
        }
        catch
        {
            return null;
        }
    }

    private string? ExtractToken()
    {
        // A "token" query parameter takes precedence over the header even when it is empty; in
        // that case Logout answers 400.
        if (Request.Query.TryGetValue("token", out var queryToken))
        {
            return queryToken.ToString();
        }

        var authHeader = Request.Headers["Authorization"].ToString();
        if (!string.IsNullOrEmpty(authHeader) && authHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            // The prefix is matched case-insensitively and the rest is trimmed, so "bearer abc "
            // yields "abc".
            return authHeader.Substring("Bearer ".Length).Trim();
        }

        return null;
    }
}
