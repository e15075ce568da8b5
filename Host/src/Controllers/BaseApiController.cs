/*
 * Gives the API controllers shared helpers for finding the catalog, reading the current session
 * and deciding permissions from its role.
 */
using Microsoft.AspNetCore.Mvc;
using VideoCatalogService;

namespace Host.Controllers;

[ApiController]
public abstract class BaseApiController : ControllerBase
{
    protected SQLiteVideoCatalog? GetCatalog()
    {
        // The per-request catalog wins. Otherwise the default instance is used, and any exception
        // there yields null.
        if (HttpContext.Items["Catalog"] is SQLiteVideoCatalog catalog)
            return catalog;

        return GetCatalogFromManager();
    }

    protected SQLiteVideoCatalog? GetCatalogFromManager()
    {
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

    protected UserSession? GetSession()
    {
        return HttpContext.Items["UserSession"] as UserSession;
    }

    /// <summary>
    /// With no session, writing is allowed only if a catalog exists and does not require
    /// authentication. A Viewer session is refused.
    /// </summary>
    protected bool CanWrite()
    {
        var session = GetSession();
        if (session == null)
        {
            var catalog = GetCatalog();
            if (catalog != null && !catalog.IsAuthenticationRequired())
                return true;
            return false;
        }
        return session.Role == UserRole.Editor
            || session.Role == UserRole.Admin;
    }

    protected bool IsAdmin()
    {
        var session = GetSession();
        // A missing session gives a null role, which never equals Admin, so the result is false.
        return session?.Role == UserRole.Admin;
    }

    protected bool IsValidFilePath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return false;

        try
        {
            var fullPath = Path.GetFullPath(path);
            // Any ".." substring is rejected, including names like "clip..mp4". A path that
            // GetFullPath cannot resolve throws and returns false.
            if (path.Contains(".."))
                return false;

            return true;
        }
        catch
        {
            return false;
        }
    }
}
