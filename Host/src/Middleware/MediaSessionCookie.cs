/*
 * Builds, sets and deletes an HttpOnly cookie carrying a media token, and decides which requests
 * count as media fetches. Name derives the cookie name from the request's port, and Set and Clear
 * share Options so a deletion matches the path and flags used when the cookie was appended.
 */
using Microsoft.AspNetCore.Http;
using System.Text.RegularExpressions;

namespace Host.Middleware;

public static class MediaSessionCookie
{
    /// <summary>
    /// Anchored at both ends, so /api/v1/videos/12/stream/ matches but /api/v1/videos/12/stream/x
    /// does not.
    /// </summary>
    private static readonly Regex MediaPath = new Regex(
        "^/api/v1/(videos/\\d+/(stream|image)|thumbnails/\\d+/image|actors/\\d+/portrait)/?$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public static string Name(HttpRequest request)
    {
        // Cookies are not scoped by port, so the port goes into the name; port 5000 gives
        // fvc_media_5000.
        return request.Host.Port.HasValue
            ? "fvc_media_" + request.Host.Port.Value
            : "fvc_media";
    }

    /// <summary>
    /// True only for GET/HEAD requests on the exact media routes, not on the
    /// whole /api/v1 prefix.
    /// </summary>
    public static bool IsMediaRequest(HttpRequest request)
    {
        if (!HttpMethods.IsGet(request.Method) && !HttpMethods.IsHead(request.Method))
            return false;

        string path = request.Path.Value ?? "";
        return MediaPath.IsMatch(path);
    }

    public static void Set(HttpContext context, string token, DateTime expiresAtUtc)
    {
        // An empty token appends nothing and leaves any existing cookie in place.
        if (string.IsNullOrEmpty(token))
            return;

        context.Response.Cookies.Append(Name(context.Request), token, Options(context, expiresAtUtc));
    }

    public static void Clear(HttpContext context)
    {
        // The browser removes the cookie only when the deletion uses the same Path, which Options
        // supplies.
        context.Response.Cookies.Delete(Name(context.Request), Options(context, null));
    }

    private static CookieOptions Options(HttpContext context, DateTime? expiresAtUtc)
    {
        return new CookieOptions {
            HttpOnly = true,
            SameSite = SameSiteMode.Strict,
            Secure = context.Request.IsHttps,
            Path = "/api/v1",
            Expires = expiresAtUtc.HasValue
                ? new DateTimeOffset(DateTime.SpecifyKind(expiresAtUtc.Value, DateTimeKind.Utc))
                : null
        };
    }
}
