/*
 * Runs a media catalog server as a hosted service. Construction creates a globally named,
 * world-accessible mutex that marks the process as running. StartAsync then opens the firewall
 * port, connects a VideoCatalogAdminService to the catalog file, activates the server license,
 * registers video, photo and actor-photo root mappings, and finally builds and starts an ASP.NET
 * Core host. That host serves four CoreWCF SOAP endpoints, REST controllers with Swagger docs, an
 * optional www web client and, when enabled, the media folders under /files. StopAsync tears down
 * the license activator, then the host, then the mutex, and Dispose releases whatever StopAsync
 * left behind.
 */
using CoreWCF;
using CoreWCF.Configuration;
using CoreWCF.Description;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Hosting;
using Host;
 using Host.Middleware;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.OpenApi.Models;
using System.Text.Json;
using System.Text.Json.Serialization;
using Swashbuckle.AspNetCore.SwaggerUI;
using System.Security.AccessControl;
using System.Security.Principal;
using VideoCatalogService;

namespace FVCWindowsService;

public class FVCHostedService : IHostedService, IDisposable
{
    private readonly ILogger<FVCHostedService> _logger;
    private readonly ServerConfiguration _serverConfig;
    /// <summary>
    /// The Global\ prefix puts the mutex in the machine-wide kernel namespace, so it can be opened
    /// by this exact name from other sessions.
    /// </summary>
    private readonly string _mutexName = "Global\\fvcs_BD74961F-3F23-4F82-83FC-6B4700E984E8";
    /// <summary>
    /// Held from construction until UnRegisterAsRunning or Dispose; its existence is the signal,
    /// not its ownership, since it is created unowned.
    /// </summary>
    private Mutex? _installerMutex;
    /// <summary>
    /// Set by StartAsync only after the host has been built and started; null before that and again
    /// after StopAsync.
    /// </summary>
    private WebApplication? _wcfHost;
    /// <summary>
    /// Created in StartAsync after the catalog connects; StopAsync disposes it and sets it to null
    /// so Dispose does not repeat that.
    /// </summary>
    private ServerLicenseActivator? _licenseActivator;

    public FVCHostedService(ILogger<FVCHostedService> logger, ServerConfiguration serverConfig)
    {
        _logger = logger;
        _serverConfig = serverConfig;
        // The mutex is created here at construction, not in StartAsync, so the running marker
        // exists even if startup later fails; only StopAsync or Dispose removes it.
        RegisterAsRunning();
    }

    /// <summary>
    /// Steps run in a fixed order and each depends on earlier ones: the file-root mappings are set
    /// on the admin service connected just before, and the host is built last. Every failure except
    /// the firewall step is logged and rethrown, which aborts the host's startup.
    /// </summary>
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("FVCHostedService starting...");

        try
        {
            // Open firewall port
            try
            {
                // A firewall failure only logs a warning and startup continues, so the port may
                // still be blocked for remote clients.
                FirewallUtils.OpenPort(_serverConfig.NetworkPort, "FvcServer");
                _logger.LogInformation("Opened firewall port {Port}", _serverConfig.NetworkPort);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to open firewall port {Port}", _serverConfig.NetworkPort);
            }

            _logger.LogInformation("Connecting to catalog database...");
            var adminService = new VideoCatalogAdminService();
            try
            {
                // A missing password is passed as an empty string rather than null.
                var password = _serverConfig.CatalogPassword ?? "";
                adminService.Connect(_serverConfig.CatalogFile, password);
                _logger.LogInformation("Connected to catalog file: {CatalogFile}", _serverConfig.CatalogFile);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to open catalog file: {CatalogFile}", _serverConfig.CatalogFile);
                // Unlike the firewall step, a catalog connection failure is fatal: it is rethrown
                // here and again by the outer catch.
                throw;
            }

            // Activation messages are routed into this service's log at Information level.
            _licenseActivator = new ServerLicenseActivator(_serverConfig, msg => _logger.LogInformation("{Message}", msg));
            // Activation is awaited and can be cancelled through the startup token; periodic
            // refresh starts only after activation completes without throwing.
            await _licenseActivator.ActivateAsync(cancellationToken);
            _licenseActivator.StartPeriodicRefresh();

            _logger.LogInformation("Setting file root mappings...");
            // SetFileRoots returns false only when a mapping is missing or fails while ID-based
            // streaming is off; that case becomes a fatal exception here.
            if (!SetFileRoots(adminService))
            {
                var errorMsg = "Failed to set Video or Photo file mappings";
                _logger.LogError(errorMsg);
                throw new Exception(errorMsg);
            }

            // Because the host is built and started last, no request is served before the catalog,
            // license and file mappings are in place.
            _wcfHost = CreateCoreWcfHost();
            await _wcfHost.StartAsync(cancellationToken);


            _logger.LogInformation("FVCHostedService started successfully on port {Port}", _serverConfig.NetworkPort);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to start FVCHostedService");
            throw;
        }
    }

    /// <summary>
    /// Shuts down in reverse order of startup. All steps share one try, so an exception from the
    /// host's StopAsync skips UnRegisterAsRunning, and Dispose releases the mutex instead. Errors
    /// are logged, not rethrown.
    /// </summary>
    public async Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("FVCHostedService stopping...");

        try
        {
            _licenseActivator?.Dispose();
            _licenseActivator = null;
            // Stopping before DisposeAsync lets in-flight requests end within the token's limit;
            // clearing the field keeps Dispose from disposing the host a second time.
            if (_wcfHost != null)
            {
                await _wcfHost.StopAsync(cancellationToken);
                await _wcfHost.DisposeAsync();
                _wcfHost = null;
            }
            UnRegisterAsRunning();
            _logger.LogInformation("FVCHostedService stopped successfully");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error stopping FVCHostedService");
        }
    }

    /// <summary>
    /// Builds, but does not start, one WebApplication that hosts SOAP, REST, Swagger and static
    /// files on a single Kestrel port. Middleware order matters: the /files handlers and their auth
    /// middleware come first, then the error-logging wrapper, the www client, Swagger, CORS, REST
    /// auth, the CoreWCF endpoints and finally the controllers.
    /// </summary>
    private WebApplication CreateCoreWcfHost()
    {
        // 8000 is used only when this expression yields null; otherwise it is the configured port,
        // the same one opened in the firewall.
        var port = _serverConfig?.NetworkPort ?? 8000;
        _logger.LogInformation("Creating CoreWCF host on port {Port}", port);

        try
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.ConfigureKestrel(options =>
            {
                // Removing the body-size cap and both minimum data rates lets very large or slow
                // transfers run without Kestrel aborting them. AllowSynchronousIO permits
                // synchronous stream reads and writes, which Kestrel otherwise rejects with an
                // exception.
                options.Limits.MaxRequestBodySize = null;
                options.Limits.MinRequestBodyDataRate = null;
                options.Limits.MinResponseDataRate = null;
                options.AllowSynchronousIO = true;
                // Listens with plain HTTP on all network interfaces at the chosen port.
                options.ListenAnyIP(port);
            });

            builder.Services.Configure<FormOptions>(options =>
            {
                // The L suffix makes the product a long: 10 × 1024 × 1024 × 1024 = 10,737,418,240,
                // which would overflow a 32-bit int.
                options.MultipartBodyLengthLimit = 10L * 1024 * 1024 * 1024; // 10 GB
            });

            builder.Services.AddServiceModelServices();
            builder.Services.AddServiceModelMetadata();
            // Controllers and middleware resolved from the container get the same configuration
            // instance this class uses.
            builder.Services.AddSingleton(_serverConfig);
            // The factory runs on first resolution, and that single instance is reused for the
            // app's lifetime.
            builder.Services.AddSingleton<Host.Services.VideoIndexingService>(sp =>
                new Host.Services.VideoIndexingService(_serverConfig));

            builder.Services.AddControllers()
                .AddJsonOptions(options =>
                {
                    // REST JSON uses camelCase property names and omits properties whose value is
                    // null.
                    options.JsonSerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
                    options.JsonSerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
                });

            builder.Services.AddEndpointsApiExplorer();
            builder.Services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new OpenApiInfo
                {
                    Title = "VideoCatalog REST API",
                    Version = "v1",
                    Description = "REST API for Fast ZalnoNia"
                });
                // Describes an HTTP bearer scheme read from the Authorization header; this shapes
                // only the generated docs and UI and does not itself check requests.
                c.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
                {
                    Description = "Session token obtained from /api/v1/auth/login. Enter: Bearer {token}",
                    Name = "Authorization",
                    In = ParameterLocation.Header,
                    Type = SecuritySchemeType.Http,
                    Scheme = "bearer"
                });
                // A global requirement with an empty scope list makes the Swagger UI attach the
                // Bearer token to every operation it sends.
                c.AddSecurityRequirement(new OpenApiSecurityRequirement
                {
                    {
                        new OpenApiSecurityScheme
                        {
                            Reference = new OpenApiReference
                            {
                                Type = ReferenceType.SecurityScheme,
                                Id = "Bearer"
                            }
                        },
                        Array.Empty<string>()
                    }
                });
            });

            builder.Services.AddCors(options =>
            {
                // The WebClient policy allows any origin, method and header; it takes effect only
                // through the UseCors call further down.
                options.AddPolicy("WebClient", policy => policy
                    .AllowAnyOrigin()
                    .AllowAnyMethod()
                    .AllowAnyHeader());
            });

            // Register catalog services with DI
            builder.Services.AddTransient<VideoCatalogService.VideoCatalogService>();
            // Transient registration gives each resolution a new instance of these service
            // classes.
            builder.Services.AddTransient<VideoCatalogUploadService>();
            builder.Services.AddTransient<UserAuthService>();
            builder.Services.AddTransient<UserManagementService>();

            // After Build the service collection is fixed, so every registration must come before
            // this line.
            var app = builder.Build();

            // Configure static file hosting
            if (_serverConfig.EnableBuiltInFileHosting)
            {
                // These handlers are added before any other middleware, so /files requests are
                // answered, or stopped by FileAuthMiddleware, before the logging wrapper, CORS or
                // REST auth run.
                ConfigureStaticFileHosting(app, _serverConfig, port);
            }
            else
            {
                // Even when disabled, initialize hosting info so catalog service doesn't crash on null
                VideoCatalogService.VideoCatalogService.SetHostingInfo(
                    enabled: false,
                    authRequired: false,
                    videoUrl: null,
                    photoUrl: null,
                    actorUrl: null,
                    useIdBasedStreaming: false
                );
            }

            // Logs exceptions from any later middleware or endpoint with the request path, then
            // rethrows; middleware registered before it, including the /files handlers, is outside
            // its reach.
            app.Use(async (context, next) =>
            {
                try
                {
                    await next();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Unhandled exception in request pipeline for {Path}", context.Request.Path);
                    throw; // Re-throw so server can handle it properly
                }
            });
            // Serve web client from www directory at root (must be after static files)
            var wwwPath = Path.Combine(AppContext.BaseDirectory, "www");
            // The web client is served only when a www folder exists beside the executable;
            // otherwise the root path has no UI.
            if (Directory.Exists(wwwPath))
            {
                // UseDefaultFiles only rewrites a directory request such as / to a default file
                // like index.html, so it must precede UseStaticFiles, which then serves that file.
                app.UseDefaultFiles(new DefaultFilesOptions
                {
                    FileProvider = new PhysicalFileProvider(wwwPath)
                });
                app.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = new PhysicalFileProvider(wwwPath),
                    RequestPath = ""
                });
                _logger.LogInformation("Web UI available at root path");
            }

            // The OpenAPI JSON is served at /swagger/v1/swagger.json, which the UI at /api/docs
            // loads.
            app.UseSwagger();
            app.UseSwaggerUI(c =>
            {
                c.SwaggerEndpoint("/swagger/v1/swagger.json", "VideoCatalog API v1");
                c.RoutePrefix = "api/docs";
            });

            // CORS runs before the REST auth middleware, so CORS headers are applied and preflight
            // requests are answered before authentication is checked.
            app.UseCors("WebClient");
            app.UseMiddleware<RestApiAuthMiddleware>();

            // Exception details are only included in faults when running in the Development environment
            var includeExceptionDetailInFaults = app.Environment.IsDevelopment();

            // Configure CoreWCF endpoints - ServiceBuilder is available via app (which is IApplicationBuilder)
            app.UseServiceModel(serviceBuilder =>
            {
                // Register VideoCatalogService explicitly with options controlling exception details in faults
                serviceBuilder.AddService<VideoCatalogService.VideoCatalogService>(options =>
                {
                    options.DebugBehavior.IncludeExceptionDetailInFaults = includeExceptionDetailInFaults;
                });
                // Each service gets one endpoint at a fixed relative address; the catalog, auth
                // and user-management services use the buffered MTOM binding, uploads the streamed
                // one.
                serviceBuilder.AddServiceEndpoint<VideoCatalogService.VideoCatalogService, IVideoCatalogService>(
                    CreateBasicHttpBinding(),
                    "/VideoCatalog/BasicHttpBinding_IVideoCatalogService");

                serviceBuilder.AddService<VideoCatalogUploadService>(options =>
                {
                    options.DebugBehavior.IncludeExceptionDetailInFaults = includeExceptionDetailInFaults;
                });
                // This address ends with a trailing slash, unlike the other three.
                serviceBuilder.AddServiceEndpoint<VideoCatalogUploadService, IVideoCatalogUploadService>(
                    CreateUploadHttpBinding(),
                    "/VideoCatalogUpload/BasicHttpBinding_IVideoCatalogUploadService/");

                serviceBuilder.AddService<UserAuthService>(options =>
                {
                    options.DebugBehavior.IncludeExceptionDetailInFaults = includeExceptionDetailInFaults;
                });
                serviceBuilder.AddServiceEndpoint<UserAuthService, IUserAuthService>(
                    CreateBasicHttpBinding(),
                    "/UserAuth/BasicHttpBinding_IUserAuthService");

                serviceBuilder.AddService<UserManagementService>(options =>
                {
                    options.DebugBehavior.IncludeExceptionDetailInFaults = includeExceptionDetailInFaults;
                });
                serviceBuilder.AddServiceEndpoint<UserManagementService, IUserManagementService>(
                    CreateBasicHttpBinding(),
                    "/UserManagement/BasicHttpBinding_IUserManagementService");
            });

            // Controllers are mapped after UseServiceModel, so REST routes under /api/v1/ sit
            // behind the CORS and auth middleware above.
            app.MapControllers();

            _logger.LogInformation("REST API enabled at /api/v1/, Swagger UI at /api/docs");

            return app;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to create CoreWCF host");
            throw;
        }
    }

    /// <summary>
    /// A buffered binding with one-minute open, send, close and receive timeouts. MaxBufferSize and
    /// MaxReceivedMessageSize are equal at int.MaxValue, about 2 GB, since a buffered message must
    /// fit its buffer. MTOM sends binary content as raw MIME parts instead of base64 text. Each
    /// call returns a new instance.
    /// </summary>
    private CoreWCF.Channels.Binding CreateBasicHttpBinding()
    {
        var binding = new BasicHttpBinding
        {
            OpenTimeout = TimeSpan.FromMinutes(1),
            SendTimeout = TimeSpan.FromMinutes(1),
            CloseTimeout = TimeSpan.FromMinutes(1),
            ReceiveTimeout = TimeSpan.FromMinutes(1),
            MaxBufferSize = int.MaxValue,
            MaxReceivedMessageSize = int.MaxValue,
            MessageEncoding = WSMessageEncoding.Mtom
        };
        return binding;
    }

    /// <summary>
    /// Streamed transfer lets a body far larger than the buffer flow through, so
    /// MaxReceivedMessageSize can be long.MaxValue while only 65536 bytes are buffered, for
    /// headers. Timeouts stay at the binding's defaults, unlike the buffered binding.
    /// </summary>
    private CoreWCF.Channels.Binding CreateUploadHttpBinding()
    {
        var binding = new BasicHttpBinding
        {
            TransferMode = TransferMode.Streamed,
            MessageEncoding = WSMessageEncoding.Mtom,
            MaxBufferSize = 65536,
            MaxReceivedMessageSize = long.MaxValue
        };
        return binding;
    }

    /// <summary>
    /// Grants the Everyone SID full control so processes under other accounts can open the mutex.
    /// new Mutex(false, name) opens an existing kernel object of that name and does not take
    /// ownership. Failures are only logged; if SetAccessControl throws, the handle already created
    /// is still kept.
    /// </summary>
    private void RegisterAsRunning()
    {
        try
        {
            var mutexAccessRule = new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.FullControl,
                AccessControlType.Allow);
            var security = new MutexSecurity();
            security.AddAccessRule(mutexAccessRule);
            _installerMutex = new Mutex(false, _mutexName);
            _installerMutex.SetAccessControl(security);
            _logger.LogInformation("Registered service as running (mutex created)");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to create installer mutex");
        }
    }

    /// <summary>
    /// Closing the handle removes the named mutex once no other process holds one. The field is
    /// cleared so Dispose does not close it again.
    /// </summary>
    private void UnRegisterAsRunning()
    {
        try
        {
            if (_installerMutex != null)
            {
                _installerMutex.Dispose();
                _installerMutex = null;
                _logger.LogInformation("Disposed installer mutex");
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to dispose installer mutex");
        }
    }

    /// <summary>
    /// Appends the given separator unless the path already ends in a backslash or a slash; null,
    /// empty or whitespace input yields an empty string. For example, D:\Videos becomes D:\Videos\,
    /// media/videos with '/' becomes media/videos/, and D:\Videos/ is returned unchanged.
    /// </summary>
    private static string EnsureTrailingSeparator(string path, char separator = '\\')
    {
        if (string.IsNullOrWhiteSpace(path) || path.Length == 0) return string.Empty;
        char lastChar = path[path.Length - 1];
        return (lastChar != '\\' && lastChar != '/') ? $"{path}{separator}" : path;
    }

    /// <summary>
    /// Same steps as the video mapping: the local root is required, the no-cloud root falls back to
    /// it, and an empty share root is passed as an empty string. Returns false when the local root
    /// is missing or any step throws.
    /// </summary>
    private bool SetActorPhotoMapping(VideoCatalogAdminService adminService)
    {
        try
        {
            var actorPhotoLocalRoot = _serverConfig.ActorPhotoFileLocalRoot;
            if (string.IsNullOrEmpty(actorPhotoLocalRoot))
            {
                _logger.LogInformation("Actor photo file root not specified");
                return false;
            }

            actorPhotoLocalRoot = EnsureTrailingSeparator(actorPhotoLocalRoot, '\\');

            var actorPhotoLocalRootNoCloud = _serverConfig.ActorPhotoFileLocalRootNoCloud;
            if (string.IsNullOrEmpty(actorPhotoLocalRootNoCloud))
                actorPhotoLocalRootNoCloud = actorPhotoLocalRoot;
            else
                actorPhotoLocalRootNoCloud = EnsureTrailingSeparator(actorPhotoLocalRootNoCloud, '\\');

            var actorPhotoShareRoot = _serverConfig.ActorPhotoFileShareRoot;
            actorPhotoShareRoot = EnsureTrailingSeparator(actorPhotoShareRoot, '/');

            adminService.AddActorPhotoServerMapping(actorPhotoLocalRoot, actorPhotoLocalRootNoCloud, actorPhotoShareRoot);
            _logger.LogInformation("Set actor photo mapping: {Root}", actorPhotoLocalRoot);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to set ActorPhotoMapping");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Follows the same rules as SetVideoMapping, applied to the photo roots.
    /// </summary>
    private bool SetPhotoMapping(VideoCatalogAdminService adminService)
    {
        try
        {
            var photoLocalRoot = _serverConfig.PhotoFileLocalRoot;
            if (string.IsNullOrEmpty(photoLocalRoot))
            {
                _logger.LogInformation("Photo file root not specified");
                return false;
            }

            photoLocalRoot = EnsureTrailingSeparator(photoLocalRoot, '\\');

            var photoLocalRootNoCloud = _serverConfig.PhotoFileLocalRootNoCloud;
            if (string.IsNullOrEmpty(photoLocalRootNoCloud))
                photoLocalRootNoCloud = photoLocalRoot;
            else
                photoLocalRootNoCloud = EnsureTrailingSeparator(photoLocalRootNoCloud, '\\');

            var photoShareRoot = _serverConfig.PhotoFileShareRoot;
            photoShareRoot = EnsureTrailingSeparator(photoShareRoot, '/');

            adminService.AddPhotoServerMapping(photoLocalRoot, photoLocalRootNoCloud, photoShareRoot);
            _logger.LogInformation("Set photo mapping: {Root}", photoLocalRoot);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to set PhotoMapping");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Normalizes the three video roots and registers them on the connected admin service. With
    /// VideoFileLocalRoot D:\Videos and no no-cloud root, both local arguments become D:\Videos\,
    /// and a share root of media/videos becomes media/videos/. Returns false, without throwing,
    /// when the local root is empty or registration fails.
    /// </summary>
    private bool SetVideoMapping(VideoCatalogAdminService adminService)
    {
        try
        {
            var videoLocalRoot = _serverConfig.VideoFileLocalRoot;
            if (string.IsNullOrEmpty(videoLocalRoot))
            {
                _logger.LogInformation("Video file root not specified");
                return false;
            }

            videoLocalRoot = EnsureTrailingSeparator(videoLocalRoot, '\\');

            var videoLocalRootNoCloud = _serverConfig.VideoFileLocalRootNoCloud;
            // An empty no-cloud root falls back to the already normalized local root, so both
            // local arguments end in a backslash.
            if (string.IsNullOrEmpty(videoLocalRootNoCloud))
                videoLocalRootNoCloud = videoLocalRoot;
            else
                videoLocalRootNoCloud = EnsureTrailingSeparator(videoLocalRootNoCloud, '\\');

            var videoShareRoot = _serverConfig.VideoFileShareRoot;
            // Share roots get a forward slash; a null or empty share root becomes an empty string,
            // not a lone slash.
            videoShareRoot = EnsureTrailingSeparator(videoShareRoot, '/');

            adminService.AddVideoServerMapping(videoLocalRoot, videoLocalRootNoCloud, videoShareRoot);
            _logger.LogInformation("Set video mapping: {Root}", videoLocalRoot);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to set VideoMapping");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Tries the video, photo and actor-photo mappings in that order. With ID-based streaming off,
    /// the first one that returns false stops the rest and yields false; with it on, each failure
    /// is only logged and all three are tried. The upload folder is never fatal, so once the
    /// mappings pass the method returns true.
    /// </summary>
    private bool SetFileRoots(VideoCatalogAdminService adminService)
    {
        bool useIdBasedStreaming = _serverConfig.UseIdBasedStreaming;

        // Video mapping (mandatory unless ID-based streaming is enabled)
        if (!SetVideoMapping(adminService))
        {
            if (useIdBasedStreaming)
            {
                _logger.LogInformation("Video mapping not set (using ID-based streaming)");
            }
            else
            {
                _logger.LogError("Failed to set video mapping");
                return false;
            }
        }

        // Photo mapping (mandatory unless ID-based streaming is enabled)
        if (!SetPhotoMapping(adminService))
        {
            if (useIdBasedStreaming)
            {
                _logger.LogInformation("Photo mapping not set (using ID-based streaming)");
            }
            else
            {
                _logger.LogError("Failed to set photo mapping");
                return false;
            }
        }

        // Actor photo mapping (mandatory unless ID-based streaming is enabled)
        if (!SetActorPhotoMapping(adminService))
        {
            if (useIdBasedStreaming)
            {
                _logger.LogInformation("Actor photo mapping not set (using ID-based streaming)");
            }
            else
            {
                _logger.LogError("Failed to set actor photo mapping");
                return false;
            }
        }

        // Upload folder is optional
        if (string.IsNullOrEmpty(_serverConfig.ServerUploadFolder))
        {
            _logger.LogWarning("ServerUploadFolder not specified - uploads will be disabled");
        }
        else
        {
            try
            {
                // A failure here is logged as an error but not returned, so the server still
                // starts without an upload folder.
                adminService.SetUploadFolder(_serverConfig.ServerUploadFolder);
                _logger.LogInformation("Set upload folder: {Folder}", _serverConfig.ServerUploadFolder);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to set upload folder: {Folder}", _serverConfig.ServerUploadFolder);
            }
        }

        return true;
    }

    /// <summary>
    /// Releases whatever StopAsync did not; after a normal stop all three fields are null and this
    /// does nothing. The host is disposed by blocking on DisposeAsync, and any error there is
    /// ignored so the license activator and mutex are still disposed.
    /// </summary>
    public void Dispose()
    {
        // Dispose WCF host if it's still running
        try
        {
            _wcfHost?.DisposeAsync().AsTask().Wait();
        }
        catch
        {
            // Ignore errors during disposal
        }

        _licenseActivator?.Dispose();
        _installerMutex?.Dispose();
    }

    /// <summary>
    /// Trims whitespace and trailing separators so PhysicalFileProvider gets a root without one,
    /// except for drive roots, which keep one backslash. D:\Videos\ becomes D:\Videos, f: becomes
    /// f:\ with its case kept, and f:/ becomes F:\ upper-cased. Null or empty input is returned as
    /// is; whitespace-only input becomes empty.
    /// </summary>
    private static string NormalizePath(string path)
    {
        if (string.IsNullOrEmpty(path))
            return path;

        // Trim whitespace
        path = path.Trim();

        // Remove trailing backslashes and forward slashes (but keep root like "F:\")
        // First, handle special case of drive-only paths like "F:" -> "F:\"
        if (path.Length == 2 && char.IsLetter(path[0]) && path[1] == ':')
        {
            return path + "\\";
        }

        // Handle drive root with trailing slash - ensure it has proper backslash
        if (path.Length == 3 && char.IsLetter(path[0]) && path[1] == ':' &&
            (path[2] == '\\' || path[2] == '/'))
        {
            return path[0].ToString().ToUpper() + ":\\";
        }

        // Remove any trailing separators for other paths
        return path.TrimEnd('\\', '/');
    }

    /// <summary>
    /// Serves the three media roots under /files/videos, /files/photos and /files/actors,
    /// preferring each no-cloud root over its local root. A root that is empty, absent on disk or
    /// fails to open is skipped with a log entry while the others still apply. Hosting info is
    /// marked enabled whether or not any root was mounted.
    /// </summary>
    private void ConfigureStaticFileHosting(WebApplication app, ServerConfiguration config, int port)
    {
        _logger.LogInformation("Configuring static file hosting...");

        // Authentication middleware for /files/* endpoints (if required)
        if (config.RequireAuthForFileHosting)
        {
            // Registered before the static file handlers below, so it runs first for their
            // requests.
            app.UseMiddleware<FileAuthMiddleware>();
            _logger.LogInformation("File authentication middleware enabled");
        }

        // MIME type provider with video and other common types
        var mimeTypeProvider = new FileExtensionContentTypeProvider();
        // These entries add to or replace the provider's built-in extension table; the one
        // instance is shared by all three roots.
        mimeTypeProvider.Mappings[".mkv"] = "video/x-matroska";
        mimeTypeProvider.Mappings[".avi"] = "video/x-msvideo";
        mimeTypeProvider.Mappings[".wmv"] = "video/x-ms-wmv";
        mimeTypeProvider.Mappings[".flv"] = "video/x-flv";
        mimeTypeProvider.Mappings[".webm"] = "video/webm";
        mimeTypeProvider.Mappings[".m4v"] = "video/x-m4v";
        mimeTypeProvider.Mappings[".ts"] = "video/mp2t";
        mimeTypeProvider.Mappings[".mts"] = "video/mp2t";
        mimeTypeProvider.Mappings[".m2ts"] = "video/mp2t";
        mimeTypeProvider.Mappings[".mov"] = "video/quicktime";
        mimeTypeProvider.Mappings[".3gp"] = "video/3gpp";

        // Build file paths (use NoCloud variants if specified)
        var videoPath = !string.IsNullOrEmpty(config.VideoFileLocalRootNoCloud)
            ? config.VideoFileLocalRootNoCloud
            : config.VideoFileLocalRoot;

        var photoPath = !string.IsNullOrEmpty(config.PhotoFileLocalRootNoCloud)
            ? config.PhotoFileLocalRootNoCloud
            : config.PhotoFileLocalRoot;

        var actorPhotoPath = !string.IsNullOrEmpty(config.ActorPhotoFileLocalRootNoCloud)
            ? config.ActorPhotoFileLocalRootNoCloud
            : config.ActorPhotoFileLocalRoot;

        // Normalize paths: remove trailing backslashes and ensure proper format
        // PhysicalFileProvider works best with paths without trailing separators
        videoPath = NormalizePath(videoPath);
        photoPath = NormalizePath(photoPath);
        actorPhotoPath = NormalizePath(actorPhotoPath);

        _logger.LogInformation("File hosting paths - Video: '{VideoRoot}', Photo: '{PhotoRoot}', Actor: '{ActorRoot}'",
            videoPath, photoPath, actorPhotoPath);

        // Configure video file serving
        if (!string.IsNullOrEmpty(videoPath) && Directory.Exists(videoPath))
        {
            try
            {
                // PhysicalFileProvider throws for a path that is not absolute, and the catch turns
                // that into a logged error instead of a failed startup.
                var videoFileProvider = new PhysicalFileProvider(videoPath);
                // Video files with an unlisted extension are still served, as
                // application/octet-stream; the photo and actor roots below leave
                // ServeUnknownFileTypes off, so such files are not served there.
                app.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = videoFileProvider,
                    RequestPath = "/files/videos",
                    ContentTypeProvider = mimeTypeProvider,
                    ServeUnknownFileTypes = true,
                    DefaultContentType = "application/octet-stream"
                });
                _logger.LogInformation("Serving videos from: {VideoRoot}", videoPath);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to configure video file provider for path: {VideoRoot}", videoPath);
            }
        }
        else
        {
            _logger.LogWarning("Video file root not configured or does not exist: {VideoRoot}", videoPath);
        }

        // Configure photo file serving
        if (!string.IsNullOrEmpty(photoPath) && Directory.Exists(photoPath))
        {
            try
            {
                var photoFileProvider = new PhysicalFileProvider(photoPath);
                app.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = photoFileProvider,
                    RequestPath = "/files/photos",
                    ContentTypeProvider = mimeTypeProvider
                });
                _logger.LogInformation("Serving photos from: {PhotoRoot}", photoPath);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to configure photo file provider for path: {PhotoRoot}", photoPath);
            }
        }
        else
        {
            _logger.LogWarning("Photo file root not configured or does not exist: {PhotoRoot}", photoPath);
        }

        // Configure actor photo file serving
        if (!string.IsNullOrEmpty(actorPhotoPath) && Directory.Exists(actorPhotoPath))
        {
            try
            {
                var actorPhotoFileProvider = new PhysicalFileProvider(actorPhotoPath);
                app.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = actorPhotoFileProvider,
                    RequestPath = "/files/actors",
                    ContentTypeProvider = mimeTypeProvider
                });
                _logger.LogInformation("Serving actor photos from: {ActorRoot}", actorPhotoPath);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to configure actor photo file provider for path: {ActorRoot}", actorPhotoPath);
            }
        }
        else
        {
            _logger.LogWarning("Actor photo file root not configured or does not exist: {ActorRoot}", actorPhotoPath);
        }

        // Initialize hosting info for VideoCatalogService using shared port
        // Add trailing slash to ensure directory-like URLs
        // Always set hosting info so catalog service knows if file hosting is enabled
        var baseUrl = $"http://0.0.0.0:{port}";
        VideoCatalogService.VideoCatalogService.SetHostingInfo(
            enabled: true,
            authRequired: config.RequireAuthForFileHosting,
            videoUrl: $"{baseUrl}/files/videos/",
            photoUrl: $"{baseUrl}/files/photos/",
            actorUrl: $"{baseUrl}/files/actors/",
            useIdBasedStreaming: config.UseIdBasedStreaming
        );
        _logger.LogInformation("Static file hosting configured successfully");
    }
}
