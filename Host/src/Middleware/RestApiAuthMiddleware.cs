using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;
using VideoCatalogService;

namespace Host.Middleware
{
    /// <summary>
    /// Middleware that resolves the caller of a REST request under /api/.
    /// It places the shared catalog in HttpContext.Items["Catalog"] and, when a valid session token
    /// or API key is sent (query string or Authorization: Bearer header), the matching session in
    /// HttpContext.Items["UserSession"]. When the catalog requires authentication, a request without
    /// a valid token gets 401, as FileAuthMiddleware answers on /files; only the auth routes an
    /// anonymous caller must reach stay open. The controllers decide the rest (CanWrite, IsAdmin).
    /// </summary>
    public class RestApiAuthMiddleware
    {
        private readonly RequestDelegate _next;

        public RestApiAuthMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // Only the REST routes get the items; SOAP, static files and /files pass untouched.
            if (!context.Request.Path.StartsWithSegments("/api"))
            {
                await _next(context);
                return;
            }

            // The default catalog instance is the one the SOAP services and the admin service share.
            SQLiteVideoCatalog catalog = null;
            try
            {
                long instanceId = VideoCatalogInstanceManager.GetOrCreateDefaultInstance();
                catalog = VideoCatalogInstanceManager.GetVideoCatalog(instanceId) as SQLiteVideoCatalog;
            }
            catch (Exception ex)
            {
                // Leave catalog null; the controllers answer 503 themselves.
                _ = ex;
            }

            if (catalog != null)
            {
                context.Items["Catalog"] = catalog;

                string token = FileAuthMiddleware.ExtractToken(context);
                // A browser's media element sends no header: on the media routes the session cookie
                // that login sets serves as the token.
                if (string.IsNullOrEmpty(token) && MediaSessionCookie.IsMediaRequest(context.Request))
                    token = context.Request.Cookies[MediaSessionCookie.Name(context.Request)];
                UserSession session = null;
                if (!string.IsNullOrEmpty(token))
                {
                    try
                    {
                        // A session token is tried first; only when it yields null is the same
                        // string tried as an API key.
                        session = catalog.ValidateSession(token) ?? catalog.ValidateApiKey(token);
                        if (session != null)
                            context.Items["UserSession"] = session;
                    }
                    catch (Exception ex)
                    {
                        _ = ex;
                    }
                }

                bool required;
                try
                {
                    required = catalog.IsAuthenticationRequired();
                }
                catch (Exception)
                {
                    // Require a token when the flag cannot be read, as on /files.
                    required = true;
                }

                if (required && session == null && !IsAnonymousRoute(context.Request.Path))
                {
                    context.Response.StatusCode = 401;
                    context.Response.Headers["WWW-Authenticate"] = string.IsNullOrEmpty(token) ? "Bearer" : "Bearer error=\"invalid_token\"";
                    await context.Response.WriteAsync(string.IsNullOrEmpty(token) ? "Authentication required" : "Invalid or expired token");
                    return;
                }
            }

            await _next(context);
        }

        /// <summary>
        /// The routes a caller must reach before it has a token: whether login is needed, login
        /// itself, and the session check that tells an anonymous caller so.
        /// </summary>
        private static bool IsAnonymousRoute(PathString path)
        {
            return path.StartsWithSegments("/api/v1/auth/required", StringComparison.OrdinalIgnoreCase)
                || path.StartsWithSegments("/api/v1/auth/login", StringComparison.OrdinalIgnoreCase)
                || path.StartsWithSegments("/api/v1/auth/session", StringComparison.OrdinalIgnoreCase);
        }
    }
}
