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
    /// HttpContext.Items["UserSession"]. It refuses nothing itself: the controllers decide from
    /// these items (CanWrite, IsAdmin).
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

                string token = ExtractToken(context);
                if (!string.IsNullOrEmpty(token))
                {
                    try
                    {
                        // A session token is tried first; only when it yields null is the same
                        // string tried as an API key. An unknown token leaves the caller anonymous.
                        var session = catalog.ValidateSession(token) ?? catalog.ValidateApiKey(token);
                        if (session != null)
                            context.Items["UserSession"] = session;
                    }
                    catch (Exception ex)
                    {
                        _ = ex;
                    }
                }
            }

            await _next(context);
        }

        /// <summary>
        /// Returns null when neither source carries a token; the query string wins over the header.
        /// </summary>
        private string ExtractToken(HttpContext context)
        {
            if (context.Request.Query.TryGetValue("token", out var queryToken))
            {
                return queryToken.ToString();
            }

            var authHeader = context.Request.Headers["Authorization"].ToString();
            if (!string.IsNullOrEmpty(authHeader) &&
                authHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return authHeader.Substring("Bearer ".Length).Trim();
            }

            return null;
        }
    }
}
