using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;
using VideoCatalogService;

namespace Host
{
    /// <summary>
    /// Middleware that enforces access-token authentication on the static /files route.
    /// When file hosting requires authentication and the active catalog requires it too,
    /// a valid token (from the query string or an Authorization: Bearer header) is needed
    /// on every /files request.
    /// </summary>
    public class FileAuthMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly ServerConfiguration _serverConfig;

        public FileAuthMiddleware(RequestDelegate next, ServerConfiguration serverConfig)
        {
            _next = next;
            _serverConfig = serverConfig;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // Only constrain the /files route; every other path stays as before.
            if (!context.Request.Path.StartsWithSegments("/files"))
            {
                await _next(context);
                return;
            }

            // With hosting auth turned off, /files is served without touching the catalog at all.
            if (!_serverConfig.RequireAuthForFileHosting)
            {
                await _next(context);
                return;
            }

            // Resolve the active catalog; a catalog that cannot be resolved is denied.
            VideoCatalogService.SQLiteVideoCatalog catalog = null;
            try
            {
                // Every /files request resolves the default catalog instance, so a token is
                // checked against that instance only.
                long instanceId = VideoCatalogService.VideoCatalogInstanceManager.GetOrCreateDefaultInstance();
                catalog = VideoCatalogService.VideoCatalogInstanceManager.GetVideoCatalog(instanceId) as VideoCatalogService.SQLiteVideoCatalog;
            }
            catch (Exception ex)
            {
                // Leave catalog null; the !catalog check below returns 503 instead.
                _ = ex;
            }

            if (catalog == null)
            {
                // 503 rather than 401 so clients can tell an unreachable catalog from a missing or
                // bad token.
                context.Response.StatusCode = 503;
                await context.Response.WriteAsync("Service unavailable - catalog not connected");
                return;
            }

            bool catalogRequiresAuth = false;
            try
            {
                // Read per request, so toggling the catalog flag takes effect without restarting
                // the service.
                catalogRequiresAuth = catalog.IsAuthenticationRequired();
            }
            catch (Exception ex)
            {
                // Require a token when the flag cannot be read.
                catalogRequiresAuth = true;
                _ = ex;
            }

            // The catalog's own auth flag decides: when it does not require authentication,
            // File Hosting stays fully open and no token is ever needed.
            if (!catalogRequiresAuth)
            {
                await _next(context);
                return;
            }

            string token = ExtractToken(context);
            if (string.IsNullOrEmpty(token))
            {
                // The WWW-Authenticate header tells Bearer-aware clients which scheme to retry
                // with.
                context.Response.StatusCode = 401;
                context.Response.Headers["WWW-Authenticate"] = "Bearer";
                await context.Response.WriteAsync("Authentication required");
                return;
            }

            try
            {
                // A session token is tried first; only when it yields null is the same string
                // tried as an API key.
                var session = catalog.ValidateSession(token) ?? catalog.ValidateApiKey(token);
                if (session == null)
                {
                    context.Response.StatusCode = 401;
                    context.Response.Headers["WWW-Authenticate"] = "Bearer error=\"invalid_token\"";
                    await context.Response.WriteAsync("Invalid or expired token");
                    return;
                }
                // Exceptions thrown further down the pipeline are also caught below and turned
                // into 500.
                await _next(context);
            }
            catch (Exception)
            {
                // If the response has already started, setting the status code here throws instead
                // of replacing it.
                context.Response.StatusCode = 500;
                await context.Response.WriteAsync("Authentication error");
            }
        }

        /// <summary>
        /// Returns null when neither source carries a token; an empty token query value returns an
        /// empty string, which the caller treats the same as null.
        /// </summary>
        internal static string ExtractToken(HttpContext context)
        {
            // Accept the token from the query string (media-element friendly) ...
            if (context.Request.Query.TryGetValue("token", out var queryToken))
            {
                // The query string wins even when an Authorization header is also present;
                // repeated token values are joined by ToString with commas.
                return queryToken.ToString();
            }

            // ... or from a standard Authorization: Bearer header.
            var authHeader = context.Request.Headers["Authorization"].ToString();
            if (!string.IsNullOrEmpty(authHeader) &&
                authHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                // The scheme match ignores case, e.g. "bearer abc " yields "abc".
                return authHeader.Substring("Bearer ".Length).Trim();
            }

            return null;
        }
    }
}
