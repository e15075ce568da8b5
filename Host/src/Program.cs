/*
 * Starts a console server that loads or interactively builds its configuration, opens a video
 * catalog, and hosts SOAP services, a REST API, Swagger, an optional web UI and optional file
 * routes on one ASP.NET Core server. Main loads the configuration, applies command-line overrides,
 * and runs the first-time setup when no catalog file is set. It then registers the local folders
 * with the admin service and connects to the catalog before any request can arrive. After that it
 * builds and starts the web application, reads console commands until told to quit or until
 * Ctrl+C, then stops the host before disconnecting the catalog. The static fields carry the
 * configuration, the web application and the shutdown signal between these static methods.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using CoreWCF;
using CoreWCF.Channels;
using CoreWCF.Configuration;
using Host.Services;
using VideoCatalogService;

namespace Host
{
    /// <summary>
    /// Static entry class; all state lives in its static fields, so its methods are not meant to
    /// run for more than one server per process.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Replaced wholesale in Main by the loaded configuration; the setup readers and the
        /// mapping methods all read and write this one instance, which is also registered as a DI
        /// singleton.
        /// </summary>
        private static ServerConfiguration m_ServerConfig = new();
        /// <summary>
        /// Stays null until the builder runs; shutdown uses null-conditional calls because a build
        /// or start failure returns from Main before the command loop.
        /// </summary>
        private static WebApplication? m_WebApp = null;
        /// <summary>
        /// Starts unset and is set only by the Ctrl+C handler; the thread waiting on it is the one
        /// that would otherwise read commands.
        /// </summary>
        private static readonly ManualResetEventSlim m_ShutdownSignal = new(false);

        /// <summary>
        /// Prints the console commands that the loop in Main recognizes.
        /// </summary>
        private static void PrintHelp()
        {
            Console.WriteLine("'quit' - Quit server");
            Console.WriteLine("'save' - Save config xml");
            Console.WriteLine("'logconsole on|off ' - log to text console");
            Console.WriteLine("'logfile <file>' - log to file");
        }

        // An I/O failure on the console is treated as "no input", never as fatal.
        private static string? ReadLineOrNull()
        {
            // Console.ReadLine returns null at end of input, and this wrapper maps an IOException
            // to the same null, so callers handle both cases with one check.
            try
            {
                return Console.ReadLine();
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// Holds the window open so a failure message can be read; with redirected input it returns
        /// at once and the process exits without waiting.
        /// </summary>
        private static void PauseBeforeExit(string? message = null)
        {
            if (Console.IsInputRedirected)
                return;
            if (!string.IsNullOrEmpty(message))
                Console.WriteLine(message);
            ReadLineOrNull();
        }

        // Used when there is no console to read commands from.
        // Ctrl+C asks for a clean shutdown.
        private static void WaitForShutdownSignal()
        {
            // Setting Cancel keeps the process alive after Ctrl+C, so Main can still stop the host
            // and disconnect the catalog instead of being terminated mid-request.
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                m_ShutdownSignal.Set();
            };
            // Blocks the main thread until the handler sets the event; the server keeps running on
            // its own threads meanwhile.
            m_ShutdownSignal.Wait();
            Console.WriteLine("Shutdown requested - closing server...");
        }

        /// <summary>
        /// Called when setup input runs out, telling the operator to edit the configuration file at
        /// the path the loader uses.
        /// </summary>
        private static void ReportSetupNotPossible()
        {
            Console.WriteLine();
            Console.WriteLine("No console input is available, so the first time setup cannot be completed here.");
            Console.WriteLine("Edit the server configuration instead and start the server again:");
            Console.WriteLine("  " + ServerConfiguration.GetConfigPath());
            Console.WriteLine("At minimum <CatalogFile> has to point at your .vcat catalog file.");
        }

        /// <summary>
        /// Re-prompts until the trimmed, lower-cased line has at least min_length characters; a
        /// null read ends setup. For example, "  C:\VC\CAT.VCAT " becomes "c:\vc\cat.vcat" (14
        /// characters) and is accepted with min_length 4, while "ab" keeps looping.
        /// </summary>
        private static string? ReadSetupValue(int min_length)
        {
            while (true)
            {
                Console.Write(">");
                string? raw = ReadLineOrNull();
                if (raw == null)
                {
                    ReportSetupNotPossible();
                    return null;
                }
                // Lower-casing applies to every setup answer, so paths are stored in lower case.
                string value = raw.ToLower().TrimEnd().TrimStart();
                if (value.Length >= min_length)
                    return value;
            }
        }

        /// <summary>
        /// Each setup reader returns false only when input has run out, which stops DoSetup before
        /// anything is saved.
        /// </summary>
        private static bool ReadVCat()
        {
            Console.WriteLine("Please provide the path to your video catalog filename (vcat file).");
            Console.WriteLine("If you are creating a new catalog, write where you want your catalog stored.");
            Console.WriteLine("If you are using a present catalog, provide the path to the catalog.");
            Console.WriteLine("Example: c:\\videocatalog\\videocatalog.vcat");
            string? value = ReadSetupValue(4);
            if (value == null)
                return false;
            // Only the catalog path is stored; opening or creating the catalog happens later in
            // Main through Connect.
            m_ServerConfig.CatalogFile = value;
            return true;
        }

        /// <summary>
        /// Derives the three local asset folders from one root and creates them on disk.
        /// </summary>
        private static bool ReadVideoRoot()
        {
            Console.WriteLine("Please provide a local root folder for videos in the catalog.");
            Console.WriteLine("Example: c:\\videocatalog\\");
            string? value = ReadSetupValue(3);
            if (value == null)
                return false;
            try
            {
                // The root is concatenated directly, so the answer is expected to end in a
                // separator: "c:\videocatalog\" gives "c:\videocatalog\videos\", "...\photos\" and
                // "...\actorphotos\".
                m_ServerConfig.VideoFileLocalRoot = value + "videos\\";
                Directory.CreateDirectory(m_ServerConfig.VideoFileLocalRoot);
                m_ServerConfig.PhotoFileLocalRoot = value + "photos\\";
                Directory.CreateDirectory(m_ServerConfig.PhotoFileLocalRoot);
                m_ServerConfig.ActorPhotoFileLocalRoot = value + "actorphotos\\";
                Directory.CreateDirectory(m_ServerConfig.ActorPhotoFileLocalRoot);
            }
            catch (Exception ex)
            {
                // A failure while creating a folder is reported, but the setup still continues to
                // the next question.
                Console.WriteLine("Failed to set asset folders\n");
                Console.WriteLine(ex.Message);
            }
            // Returns true even after a folder error, because false is reserved for "no more
            // input".
            return true;
        }

        /// <summary>
        /// Builds the share roots the same way as the local ones, so
        /// "\\server_computer\videocatalog\" gives "\\server_computer\videocatalog\videos\" and
        /// matching photo and actor photo paths.
        /// </summary>
        private static bool ReadVideoShare()
        {
            Console.WriteLine("Please provide the windows share path to the video root folder.");
            Console.WriteLine("You might need to share your video root folder if you have not already.");
            Console.WriteLine("Example: \\\\server_computer\\videocatalog\\");
            string? value = ReadSetupValue(2);
            if (value == null)
                return false;
            // Only these share roots are set; SetVideoMapping and its siblings later append a '/'
            // only when the value lacks a trailing separator.
            m_ServerConfig.VideoFileShareRoot = value + "videos\\";
            m_ServerConfig.PhotoFileShareRoot = value + "photos\\";
            m_ServerConfig.ActorPhotoFileShareRoot = value + "actorphotos\\";
            return true;
        }

        /// <summary>
        /// The value is stored as typed (lower-cased); SetFileRoots later passes it to the admin
        /// service, and an empty value disables uploads there.
        /// </summary>
        private static bool ReadUploadFolder()
        {
            Console.WriteLine("Please provide the temporary upload folder.");
            Console.WriteLine("Client upload videos, at completion the video is moved to the video folder.");
            Console.WriteLine("When the server close this folder should be empty, left videos are failed uploads.");
            Console.WriteLine("Example: c:\\videocatalog\\upload\\");
            string? value = ReadSetupValue(2);
            if (value == null)
                return false;
            // No folder is created here, unlike the video root.
            m_ServerConfig.ServerUploadFolder = value;
            return true;
        }

        /// <summary>
        /// Asks the four questions in a fixed order and saves the configuration only when all four
        /// were answered; any early return leaves the file untouched and CatalogFile possibly
        /// empty.
        /// </summary>
        private static void DoSetup()
        {
            Console.WriteLine("\nWelcome to the VideoCatalog");
            Console.WriteLine("We need some basic information before starting your server");
            if (!ReadVCat())
                return;
            if (!ReadVideoRoot())
                return;
            if (!ReadVideoShare())
                return;
            if (!ReadUploadFolder())
                return;
            // The configuration is written to the same path that Main loads from, so the next
            // start skips setup.
            Console.WriteLine("Saving server configuration...");
            string result_string = "";
            string configPath = ServerConfiguration.GetConfigPath();
            // SaveConfig reports failure through its return value and fills result_string with the
            // message to print.
            if (m_ServerConfig.SaveConfig(configPath, ref result_string))
                Console.WriteLine("Server config saved as : " + configPath);
            else
                Console.WriteLine(result_string);
        }

        /// <summary>
        /// The catalog must be connected and the folder mappings set before the web host starts,
        /// since the services start taking requests as soon as Start returns.
        /// </summary>
        static void Main(string[] args)
        {
            string configPath = ServerConfiguration.GetConfigPath();

            VideoCatalogAdminService video_catalog_admin_service = new();
            VideoCatalogUploadService video_catalog_upload_service = new();

            {
                // A null result means no usable file was loaded; defaults are used and the empty
                // CatalogFile then triggers setup.
                var loaded = ServerConfiguration.LoadConfig(configPath);
                if (loaded == null)
                {
                    Console.WriteLine("No server configuration found at " + configPath + ". Starting from defaults.");
                    m_ServerConfig = new ServerConfiguration();
                }
                else
                {
                    m_ServerConfig = loaded;
                }
            }

            // Args can override configured values.
            if (args.Length > 0)
                m_ServerConfig.CatalogFile = args[0];
            // Arguments are positional: catalog file, video local root, video share root, upload
            // folder; photo and actor photo roots are not overridable here, and overrides are
            // saved only by setup or the 'save' command.
            if (args.Length > 1)
                m_ServerConfig.VideoFileLocalRoot = args[1];
            if (args.Length > 2)
                m_ServerConfig.VideoFileShareRoot = args[2];
            if (args.Length > 3)
                m_ServerConfig.ServerUploadFolder = args[3];

            // Setup handling.
            if (m_ServerConfig.CatalogFile == "")
            {
                // Setup runs only when neither the file nor the first argument supplied a catalog
                // path.
                DoSetup();
            }

            // Checked again because setup may have stopped early without setting a catalog.
            if (m_ServerConfig.CatalogFile == "")
            {
                Console.WriteLine("\nFailed to read a catalog file from the server config.");
            }
            else
            {
                Console.WriteLine("Version 2.00 (.NET 10)");
                Console.WriteLine("Server needs to be run with local administrator rights");
                Console.WriteLine(
                    "Make sure that network port "
                        + m_ServerConfig.NetworkPort.ToString()
                        + " is open for tcp traffic and the client is allowed in the windows firewall"
                );

                // Mapping failure ends the program before the catalog is opened, unless id-based
                // streaming makes the mappings optional inside SetFileRoots.
                if (!SetFileRoots(video_catalog_admin_service))
                {
                    PauseBeforeExit();
                    return;
                }

                // An empty password is passed to Connect.
                string passwd = "";
                try
                {
                    // Any exception while opening the catalog is printed and ends the program
                    // before the web host is built.
                    video_catalog_admin_service.Connect(
                        m_ServerConfig.CatalogFile,
                        passwd
                    );
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed to open catalog : " + m_ServerConfig.CatalogFile);
                    Console.WriteLine(ex.Message);
                    PauseBeforeExit();
                    return;
                }

                // Setup ASP.NET Core built-in web server with CoreWCF
                try
                {
                    // baseUrl is only used in console messages; the listening addresses come from
                    // the Kestrel options below, and with remote connections the printed URL
                    // literally shows 0.0.0.0.
                    int port = m_ServerConfig.NetworkPort;
                    string baseUrl = m_ServerConfig.AllowRemoteConnections
                        ? $"http://0.0.0.0:{port}"
                        : $"http://localhost:{port}";

                    // The builder is created without the process arguments, so the positional
                    // arguments above are not seen as host configuration.
                    var builder = WebApplication.CreateBuilder();

                    // Configure Kestrel with larger limits for file uploads and add CoreWCF services
                    builder.WebHost.ConfigureKestrel(options =>
                    {
                        // Set max request body size to 10 GB for large video uploads
                        options.Limits.MaxRequestBodySize = 10L * 1024 * 1024 * 1024;

                        // The same flag decides both the listening socket and the printed base
                        // URL, keeping them consistent.
                        if (m_ServerConfig.AllowRemoteConnections)
                        {
                            // Listen on all interfaces (0.0.0.0)
                            options.ListenAnyIP(port);
                            Console.WriteLine($"Remote connections ENABLED - listening on all network interfaces");
                        }
                        else
                        {
                            // Listen on localhost only
                            options.ListenLocalhost(port);
                            Console.WriteLine($"Remote connections DISABLED - listening on localhost only");
                        }
                    });

                    // Configure form options for large multipart uploads (10 GB)
                    builder.Services.Configure<Microsoft.AspNetCore.Http.Features.FormOptions>(options =>
                    {
                        // Matches the Kestrel body limit: 10 × 1024³ = 10,737,418,240 bytes, so
                        // multipart form uploads can reach the same size as raw request bodies.
                        options.MultipartBodyLengthLimit = 10L * 1024 * 1024 * 1024; // 10 GB
                    });

                    // Registers CoreWCF's services, which UseServiceModel below needs.
                    builder.Services.AddServiceModelServices();

                    // Register REST API services
                    builder.Services.AddSingleton(m_ServerConfig);
                    // The factory runs when the container first resolves the indexing service and
                    // hands it the same configuration object; shutdown asks the container for this
                    // single instance to stop it.
                    builder.Services.AddSingleton(sp => new VideoIndexingService(m_ServerConfig));

                    // Configure JSON serialization for REST API controllers
                    builder.Services.AddControllers()
                        .AddJsonOptions(options =>
                        {
                            // REST responses use camelCase property names and omit properties
                            // whose value is null.
                            options.JsonSerializerOptions.PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase;
                            options.JsonSerializerOptions.DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull;
                        });

                    // Add Swagger/OpenAPI support
                    builder.Services.AddEndpointsApiExplorer();
                    // One OpenAPI document named "v1" is generated; its name must match the JSON
                    // path given to the Swagger UI below.
                    builder.Services.AddSwaggerGen(c =>
                    {
                        c.SwaggerDoc("v1", new Microsoft.OpenApi.Models.OpenApiInfo
                        {
                            Title = "VideoCatalog REST API",
                            Version = "v1",
                            Description = "REST API for Fast ZalnoNia"
                        });

                        // Declares an HTTP bearer scheme so the Swagger UI offers a token field
                        // and sends the value in the Authorization header.
                        c.AddSecurityDefinition("Bearer", new Microsoft.OpenApi.Models.OpenApiSecurityScheme
                        {
                            Description = "Session token obtained from /api/v1/auth/login. Enter: Bearer {token}",
                            Name = "Authorization",
                            In = Microsoft.OpenApi.Models.ParameterLocation.Header,
                            Type = Microsoft.OpenApi.Models.SecuritySchemeType.Http,
                            Scheme = "bearer"
                        });

                        // Applied globally, so every operation in the generated document is shown
                        // as needing the bearer token.
                        c.AddSecurityRequirement(new Microsoft.OpenApi.Models.OpenApiSecurityRequirement
                        {
                            {
                                new Microsoft.OpenApi.Models.OpenApiSecurityScheme
                                {
                                    Reference = new Microsoft.OpenApi.Models.OpenApiReference
                                    {
                                        Type = Microsoft.OpenApi.Models.ReferenceType.SecurityScheme,
                                        Id = "Bearer"
                                    }
                                },
                                Array.Empty<string>()
                            }
                        });
                    });

                    // Add CORS support for web clients
                    builder.Services.AddCors(options =>
                    {
                        // Named policy used by UseCors below; it accepts requests from any origin,
                        // with any method and any header.
                        options.AddPolicy("WebClient", policy =>
                        {
                            policy.AllowAnyOrigin()
                                  .AllowAnyMethod()
                                  .AllowAnyHeader();
                        });
                    });

                    // Middleware runs in registration order from here on, and a static file match
                    // answers the request without reaching anything registered after it.
                    m_WebApp = builder.Build();

                    // Configure static file hosting before CoreWCF
                    if (m_ServerConfig.EnableBuiltInFileHosting)
                    {
                        // The file routes are registered first, so their optional auth middleware
                        // and static handlers run before the web UI, Swagger, CORS, REST auth and
                        // SOAP middleware.
                        ConfigureStaticFileHosting(m_WebApp, m_ServerConfig, port);
                    }
                    else
                    {
                        // With hosting disabled the catalog service is told so, with no file URLs,
                        // so it does not hand out /files links.
                        VideoCatalogService.VideoCatalogService.SetHostingInfo(false, false, null, null, null, false);
                    }

                    // Serve the web client from <exe>/www. UseDefaultFiles maps "/" to
                    // "index.html" so the app opens straight at http://host:port/.
                    // Documentation inside that folder under serverdocs\ is served at
                    // /serverdocs/.
                    string wwwRoot = Path.Combine(AppContext.BaseDirectory, "www");
                    // Without a www folder the root URL serves nothing, and the Web UI message is
                    // not printed.
                    if (Directory.Exists(wwwRoot))
                    {
                        // UseDefaultFiles only rewrites "/" to "/index.html", so it must be
                        // registered before the UseStaticFiles call that actually serves the file.
                        m_WebApp.UseDefaultFiles(new DefaultFilesOptions
                        {
                            FileProvider = new PhysicalFileProvider(wwwRoot)
                        });
                        // An empty RequestPath mounts the folder at the site root, so its
                        // subfolders such as serverdocs are served under the same names.
                        m_WebApp.UseStaticFiles(new StaticFileOptions
                        {
                            FileProvider = new PhysicalFileProvider(wwwRoot),
                            RequestPath = ""
                        });
                        Console.WriteLine("Web UI available at: " + baseUrl + "/");
                        string docsFolder = Path.Combine(wwwRoot, "serverdocs");
                        if (Directory.Exists(docsFolder))
                        {
                            Console.WriteLine("Server documentation available at: " + baseUrl + "/serverdocs/");
                        }
                    }

                    // Add Swagger middleware
                    m_WebApp.UseSwagger();
                    // The UI is served at /api/docs and reads the document that UseSwagger
                    // publishes at the given JSON path.
                    m_WebApp.UseSwaggerUI(c =>
                    {
                        c.SwaggerEndpoint("/swagger/v1/swagger.json", "VideoCatalog API v1");
                        c.RoutePrefix = "api/docs";
                    });

                    // Add CORS middleware
                    m_WebApp.UseCors("WebClient");

                    // Add REST API authentication middleware
                    m_WebApp.UseMiddleware<Middleware.RestApiAuthMiddleware>();

                    // Configure CoreWCF with basic HTTP endpoints for SOAP compatibility
                    m_WebApp.UseServiceModel(serviceBuilder =>
                    {
                        // VideoCatalogService - Main service for catalog operations
                        var basicHttpBinding = new BasicHttpBinding
                        {
                            OpenTimeout = TimeSpan.FromMinutes(1),
                            SendTimeout = TimeSpan.FromMinutes(1),
                            CloseTimeout = TimeSpan.FromMinutes(1),
                            ReceiveTimeout = TimeSpan.FromMinutes(1),
                            MaxBufferSize = int.MaxValue,
                            MaxReceivedMessageSize = 2147483647,
                            MessageEncoding = WSMessageEncoding.Mtom
                        };

                        // The same buffered binding (one-minute timeouts, MTOM, int.MaxValue
                        // limits) is shared by the catalog, auth and user management endpoints;
                        // WCF requires MaxBufferSize to equal MaxReceivedMessageSize in buffered
                        // mode, and 2147483647 equals int.MaxValue.
                        serviceBuilder.AddService<VideoCatalogService.VideoCatalogService>();
                        serviceBuilder.AddServiceEndpoint<VideoCatalogService.VideoCatalogService, IVideoCatalogService>(
                            basicHttpBinding,
                            "/VideoCatalog/BasicHttpBinding_IVideoCatalogService"
                        );

                        // VideoCatalogUploadService - For large file uploads
                        var uploadBinding = new BasicHttpBinding
                        {
                            TransferMode = TransferMode.Streamed,
                            MessageEncoding = WSMessageEncoding.Mtom,
                            MaxBufferSize = 65536,
                            MaxReceivedMessageSize = long.MaxValue
                        };

                        // The upload binding streams the body, so only the 64 KiB buffer (65,536
                        // bytes) is held in memory, while long.MaxValue removes the total size cap
                        // for large video uploads.
                        serviceBuilder.AddService<VideoCatalogUploadService>();
                        serviceBuilder.AddServiceEndpoint<VideoCatalogUploadService, IVideoCatalogUploadService>(
                            uploadBinding,
                            "/VideoCatalogUpload/BasicHttpBinding_IVideoCatalogUploadService"
                        );

                        // UserAuthService - For user authentication (login/register)
                        serviceBuilder.AddService<VideoCatalogService.UserAuthService>();
                        // Each endpoint address is relative to the Kestrel base URL, and the
                        // console messages after Start print these prefixes.
                        serviceBuilder.AddServiceEndpoint<VideoCatalogService.UserAuthService, IUserAuthService>(
                            basicHttpBinding,
                            "/UserAuth/BasicHttpBinding_IUserAuthService"
                        );

                        // UserManagementService - For managing users (admin only)
                        serviceBuilder.AddService<VideoCatalogService.UserManagementService>();
                        serviceBuilder.AddServiceEndpoint<VideoCatalogService.UserManagementService, IUserManagementService>(
                            basicHttpBinding,
                            "/UserManagement/BasicHttpBinding_IUserManagementService"
                        );
                    });

                    // Map REST API controllers
                    m_WebApp.MapControllers();

                    // Start returns once the server is listening, leaving the main thread free for
                    // the command loop.
                    m_WebApp.Start();

                    // These URLs are printed only after a successful start; an exception from any
                    // step above skips them and goes to the catch.
                    Console.WriteLine("Server opened at : " + baseUrl + "/VideoCatalog/");
                    Console.WriteLine("Server upload opened at : " + baseUrl + "/VideoCatalogUpload/");
                    Console.WriteLine("Authentication service at : " + baseUrl + "/UserAuth/");
                    Console.WriteLine("User management service at : " + baseUrl + "/UserManagement/");
                    if (m_ServerConfig.EnableBuiltInFileHosting)
                    {
                        Console.WriteLine("File hosting enabled:");
                        Console.WriteLine("  Videos: " + baseUrl + "/files/videos/");
                        Console.WriteLine("  Photos: " + baseUrl + "/files/photos/");
                        Console.WriteLine("  Actor photos: " + baseUrl + "/files/actors/");
                        Console.WriteLine("  Authentication required: " + (m_ServerConfig.RequireAuthForFileHosting ? "Yes" : "No"));
                    }
                    Console.WriteLine("REST API enabled:");
                    Console.WriteLine("  API Base URL: " + baseUrl + "/api/v1/");
                    Console.WriteLine("  Swagger UI: " + baseUrl + "/api/docs");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed to open server: " + ex.Message);
                    Console.WriteLine("Tip: Are you running the server as Administrator?");
                    PauseBeforeExit("Press enter to close");
                    return;
                }

                // Reading commands.
                Console.WriteLine("Write 'quit' to quit the server\n'Help' for help");
                // s is null only when input has ended, which switches the server to waiting for
                // Ctrl+C.
                bool keep_on_reading = true;
                string? s = "";
                while (keep_on_reading)
                {
                    Console.Write(">");
                    s = ReadLineOrNull();
                    // End of input, such as a closed or redirected stdin, does not stop the
                    // server; the thread blocks until Ctrl+C and then leaves the loop to shut
                    // down.
                    if (s == null)
                    {
                        Console.WriteLine("No console input available - the server keeps running. Stop it with Ctrl+C.");
                        WaitForShutdownSignal();
                        keep_on_reading = false;
                        continue;
                    }
                    // Commands are matched case-insensitively, and surrounding spaces are ignored.
                    s = s.Trim();
                    s = s.ToLower();
                    // Splitting on single spaces means two spaces between words produce an empty
                    // part, so "logconsole  on" has three parts and is rejected as the wrong
                    // number of arguments.
                    string[] parts = s.Split(' ');
                    // quit and help must match exactly, while logconsole and logfile are matched
                    // by prefix.
                    if (s == "quit")
                    {
                        Console.WriteLine("Closing server...");
                        keep_on_reading = false;
                        // The catalog is closed after the host stops (see below).
                    }
                    else if (s == "help")
                    {
                        PrintHelp();
                    }
                    else if (s == "save")
                    {
                        string result_string = "";
                        // Saves to the path computed at startup, including any values overridden
                        // by command-line arguments.
                        if (!m_ServerConfig.SaveConfig(configPath, ref result_string))
                        {
                            Console.WriteLine(result_string);
                        }
                    }
                    else if (s.StartsWith("logconsole"))
                    {
                        // Needs exactly the keyword and one argument, on or off.
                        if (parts.Length != 2)
                        {
                            Console.WriteLine("Wrong number of arguments. logconsole [on|off]");
                        }
                        else
                        {
                            if (parts[1] == "on")
                            {
                                video_catalog_admin_service.SetLogToConsole(true);
                                Console.WriteLine("Console logging is ON");
                            }
                            else if (parts[1] == "off")
                            {
                                video_catalog_admin_service.SetLogToConsole(false);
                                Console.WriteLine("Console logging is OFF");
                            }
                            else
                                Console.WriteLine("invalid argument to log console");
                        }
                    }
                    else if (s.StartsWith("logfile"))
                    {
                        // "logfile" alone closes the current log file; one argument opens a new
                        // one; anything more is rejected.
                        if (parts.Length == 1)
                        {
                            video_catalog_admin_service.CloseLogFile();
                            Console.WriteLine("Ended filelogging");
                        }
                        else if (parts.Length != 2)
                        {
                            Console.WriteLine("Wrong number of arguments. logfile [logfilepath]");
                        }
                        else
                        {
                            // The name comes from the lower-cased command line, so the log file
                            // path is used in lower case.
                            string filename = parts[1];
                            video_catalog_admin_service.SetLogFile(filename);
                            Console.WriteLine("Logging to file : " + filename);
                        }
                    }
                }
                // Close the catalog only after in-flight requests have drained, so an
                // upload or lookup that is mid-flight is not cut off by the close.
                try
                {
                    // StopAsync lets in-flight requests finish, and Wait blocks until it
                    // completes, so the catalog is still open while they run.
                    m_WebApp?.StopAsync().Wait();
                    // The indexer host the server started goes with it.
                    m_WebApp?.Services.GetService<VideoIndexingService>()?.Stop();
                }
                catch (Exception)
                {
                    // Host was not running - nothing to drain.
                }
                // Runs after the host has stopped, or after a failed stop, so no request can reach
                // a closed catalog through this host.
                video_catalog_admin_service.Disconnect();
            }
        }

        // Appends the separator when the path does not already end in '\' or '/'.
        static string EnsureTrailingSeparator(string path, char separator)
        {
            // Null and empty both return an empty string, so callers never receive null.
            if (string.IsNullOrEmpty(path)) return path ?? "";
            // Only the last character is inspected; either slash counts as a separator whichever
            // one the caller asked for.
            char last = path[path.Length - 1];
            if (last != '\\' && last != '/')
                path += separator;
            return path;
        }

        /// <summary>
        /// Returns true when a root is set; otherwise prints which setting to edit in the
        /// configuration file and returns false.
        /// </summary>
        static bool ReportMissingRoot(string root, string settingName, string what)
        {
            // Whitespace-only values count as set here.
            if (!string.IsNullOrEmpty(root)) return true;
            Console.WriteLine("No local folder is configured for " + what + ".");
            Console.WriteLine($"Set <{settingName}> in {ServerConfiguration.GetConfigPath()} and start the server again.");
            return false;
        }

        /// <summary>
        /// The three mapping methods follow the same steps for their own folder type: require a
        /// local root, normalize separators, fall back for the no-cloud root, then register the
        /// mapping with the admin service.
        /// </summary>
        static bool SetActorPhotoMapping(VideoCatalogAdminService admin_service)
        {
            try
            {
                if (!ReportMissingRoot(m_ServerConfig.ActorPhotoFileLocalRoot, "ActorPhotoFileLocalRoot", "actor photos"))
                    return false;
                // Local roots get a backslash separator because they are Windows file paths.
                string localRoot = EnsureTrailingSeparator(m_ServerConfig.ActorPhotoFileLocalRoot, '\\');
                string localRootNoCloud = m_ServerConfig.ActorPhotoFileLocalRootNoCloud;
                // When no separate no-cloud root is configured, the ordinary local root serves
                // both roles.
                if (string.IsNullOrEmpty(localRootNoCloud)) localRootNoCloud = localRoot;
                else localRootNoCloud = EnsureTrailingSeparator(localRootNoCloud, '\\');
                // The share root gets '/' only if it lacks any trailing slash; a share written as
                // "\\server\vc\actorphotos\" already ends in '\' and is left alone, and an empty
                // share becomes "".
                string shareRoot = EnsureTrailingSeparator(m_ServerConfig.ActorPhotoFileShareRoot, '/');
                // Exceptions from registering the mapping are caught below and turned into false.
                admin_service.AddActorPhotoServerMapping(localRoot, localRootNoCloud, shareRoot);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure becomes false, which SetFileRoots treats as fatal unless id-based
                // streaming is on.
                Console.WriteLine("Failed to set the actor photo mapping: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same steps as the actor photo mapping, applied to the companion image folders.
        /// </summary>
        static bool SetPhotoMapping(VideoCatalogAdminService admin_service)
        {
            try
            {
                if (!ReportMissingRoot(m_ServerConfig.PhotoFileLocalRoot, "PhotoFileLocalRoot", "companion images"))
                    return false;
                string localRoot = EnsureTrailingSeparator(m_ServerConfig.PhotoFileLocalRoot, '\\');
                string localRootNoCloud = m_ServerConfig.PhotoFileLocalRootNoCloud;
                if (string.IsNullOrEmpty(localRootNoCloud)) localRootNoCloud = localRoot;
                else localRootNoCloud = EnsureTrailingSeparator(localRootNoCloud, '\\');
                string shareRoot = EnsureTrailingSeparator(m_ServerConfig.PhotoFileShareRoot, '/');
                admin_service.AddPhotoServerMapping(localRoot, localRootNoCloud, shareRoot);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to set the companion image mapping: " + ex.Message);
                return false;
            }
        }

        static bool SetVideoMapping(VideoCatalogAdminService admin_service)
        {
            try
            {
                if (!ReportMissingRoot(m_ServerConfig.VideoFileLocalRoot, "VideoFileLocalRoot", "video files"))
                    return false;
                string localRoot = EnsureTrailingSeparator(m_ServerConfig.VideoFileLocalRoot, '\\');
                string localRootNoCloud = m_ServerConfig.VideoFileLocalRootNoCloud;
                if (string.IsNullOrEmpty(localRootNoCloud)) localRootNoCloud = localRoot;
                else localRootNoCloud = EnsureTrailingSeparator(localRootNoCloud, '\\');
                string shareRoot = EnsureTrailingSeparator(m_ServerConfig.VideoFileShareRoot, '/');
                admin_service.AddVideoServerMapping(localRoot, localRootNoCloud, shareRoot);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to set the video file mapping: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// All three mappings are always attempted because each call is the left operand; only
        /// whether a failure ends startup depends on the streaming flag.
        /// </summary>
        static bool SetFileRoots(VideoCatalogAdminService admin_service)
        {
            // With id-based streaming on, a missing or failing folder mapping is reported but does
            // not stop the server.
            bool optional = m_ServerConfig.UseIdBasedStreaming;

            // Video folder is essential - the catalog is useless without it.
            if (!SetVideoMapping(admin_service) && !optional)
                return false;

            // The photo and actor photo mappings are optional under the same rule as the video
            // mapping.
            if (!SetPhotoMapping(admin_service) && !optional)
                return false;

            if (!SetActorPhotoMapping(admin_service) && !optional)
                return false;

            // Upload folder is only needed for client uploads.
            if (string.IsNullOrEmpty(m_ServerConfig.ServerUploadFolder))
            {
                // A missing upload folder is not an error: the method still succeeds.
                Console.WriteLine("No upload folder configured - uploads are disabled.");
                return true;
            }
            // A configured folder the admin service rejects does stop startup, even when the
            // mappings were optional.
            try
            {
                admin_service.SetUploadFolder(m_ServerConfig.ServerUploadFolder);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to set upload folder : " + m_ServerConfig.ServerUploadFolder);
                Console.WriteLine(ex.Message);
                return false;
            }
            return true;
        }

        // Normalize path for ASP.NET Core PhysicalFileProvider compatibility
        // Handles edge cases like "e:" -> "e:\" and ensures no trailing slash
        static string NormalizePath(string path)
        {
            // Null and empty values are returned as they are, and ConfigureStaticFileHosting then
            // skips that route with a warning.
            if (string.IsNullOrEmpty(path))
                return path;

            // Surrounding whitespace is removed before the length-based drive checks.
            path = path.Trim();

            // Handle drive letter only (e.g., "e:" -> "e:\")
            if (path.Length == 2 && char.IsLetter(path[0]) && path[1] == ':')
            {
                // A bare "e:" means the current directory on that drive under Windows rules, so a
                // backslash is added to get the drive root; the letter's case is kept.
                return path + "\\";
            }

            // Handle drive letter with trailing slash (e.g., "E:/" -> "E:\")
            if (path.Length == 3 && char.IsLetter(path[0]) && path[1] == ':' && (path[2] == '\\' || path[2] == '/'))
            {
                // Three-character drive roots such as "e:/" or "e:\" are returned upper-cased as
                // "E:\" rather than trimmed, since trimming would leave a bare "E:".
                return path[0].ToString().ToUpper() + ":\\";
            }

            // Remove trailing slashes/backslashes for normal paths
            return path.TrimEnd('\\', '/');
        }

        /// <summary>
        /// Mounts up to three folders as static file routes and then tells the catalog service
        /// which URLs to hand out; it must run before the other middleware that Main registers
        /// after it.
        /// </summary>
        static void ConfigureStaticFileHosting(WebApplication app, ServerConfiguration config, int port)
        {
            // Add authentication middleware for file hosting if required
            if (config.RequireAuthForFileHosting)
            {
                // Registered before every file route, so when auth is required it sees each /files
                // request before a static handler can answer it.
                app.UseMiddleware<FileAuthMiddleware>();
            }

            // Setup MIME types for video files
            var contentTypeProvider = new FileExtensionContentTypeProvider();
            // These entries are added to or replace entries in the provider's default extension
            // table, which is shared by all three routes.
            contentTypeProvider.Mappings[".mkv"] = "video/x-matroska";
            contentTypeProvider.Mappings[".avi"] = "video/x-msvideo";
            contentTypeProvider.Mappings[".wmv"] = "video/x-ms-wmv";
            contentTypeProvider.Mappings[".flv"] = "video/x-flv";
            contentTypeProvider.Mappings[".webm"] = "video/webm";
            contentTypeProvider.Mappings[".m4v"] = "video/x-m4v";
            contentTypeProvider.Mappings[".ts"] = "video/mp2t";
            contentTypeProvider.Mappings[".mts"] = "video/mp2t";
            contentTypeProvider.Mappings[".m2ts"] = "video/mp2t";
            contentTypeProvider.Mappings[".mov"] = "video/quicktime";
            contentTypeProvider.Mappings[".3gp"] = "video/3gpp";
            // Raw camera files get the generic binary type, so clients download them instead of
            // trying to play them.
            contentTypeProvider.Mappings[".braw"] = "application/octet-stream";

            // Get local roots from the configuration
            string videoRoot = !string.IsNullOrEmpty(config.VideoFileLocalRootNoCloud)
                ? config.VideoFileLocalRootNoCloud
                : config.VideoFileLocalRoot;
            // Each route prefers the no-cloud root and falls back to the ordinary local root, like
            // the mappings set earlier on the admin service.
            string photoRoot = !string.IsNullOrEmpty(config.PhotoFileLocalRootNoCloud)
                ? config.PhotoFileLocalRootNoCloud
                : config.PhotoFileLocalRoot;
            string actorPhotoRoot = !string.IsNullOrEmpty(config.ActorPhotoFileLocalRootNoCloud)
                ? config.ActorPhotoFileLocalRootNoCloud
                : config.ActorPhotoFileLocalRoot;

            // Normalize paths for PhysicalFileProvider compatibility
            // This handles edge cases like "e:" -> "e:\" and strips trailing slashes
            videoRoot = NormalizePath(videoRoot);
            // A root such as "c:\photos\" becomes "c:\photos" before the existence check and the
            // provider.
            photoRoot = NormalizePath(photoRoot);
            actorPhotoRoot = NormalizePath(actorPhotoRoot);

            // Setup static file hosting for videos
            if (!string.IsNullOrEmpty(videoRoot) && Directory.Exists(videoRoot))
            {
                try
                {
                    // Constructing the provider can throw for an unusable path; only this route
                    // has a guard, which prints the error and leaves /files/videos unregistered.
                    var videoFileProvider = new PhysicalFileProvider(videoRoot);
                    // Only the video route serves unknown extensions, as application/octet-stream;
                    // the photo and actor routes serve only extensions the provider knows.
                    app.UseStaticFiles(new StaticFileOptions
                    {
                        FileProvider = videoFileProvider,
                        RequestPath = "/files/videos",
                        ContentTypeProvider = contentTypeProvider,
                        ServeUnknownFileTypes = true,
                        DefaultContentType = "application/octet-stream"
                    });
                    Console.WriteLine("Serving videos from: " + videoRoot);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ERROR setting up video file provider: " + ex.Message);
                }
            }
            else
            {
                Console.WriteLine("WARNING: Video file root not configured or does not exist: " + videoRoot);
            }

            // Setup static file hosting for photos
            if (!string.IsNullOrEmpty(photoRoot) && Directory.Exists(photoRoot))
            {
                // A photo root that is empty or missing on disk is not mounted, and requests under
                // /files/photos then fall through to later middleware.
                app.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = new PhysicalFileProvider(photoRoot),
                    RequestPath = "/files/photos",
                    ContentTypeProvider = contentTypeProvider
                });
                Console.WriteLine("Serving photos from: " + photoRoot);
            }
            else
            {
                Console.WriteLine("WARNING: Photo file root not configured or does not exist: " + photoRoot);
            }

            // Setup static file hosting for actor photos
            if (!string.IsNullOrEmpty(actorPhotoRoot) && Directory.Exists(actorPhotoRoot))
            {
                // Actor photos are mounted under /files/actors, the same path handed to the
                // catalog service below.
                app.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = new PhysicalFileProvider(actorPhotoRoot),
                    RequestPath = "/files/actors",
                    ContentTypeProvider = contentTypeProvider
                });
                Console.WriteLine("Serving actor photos from: " + actorPhotoRoot);
            }
            else
            {
                Console.WriteLine("WARNING: Actor photo file root not configured or does not exist: " + actorPhotoRoot);
            }

            // Tell VideoCatalogService about the hosting info
            string baseUrl = config.AllowRemoteConnections
                ? $"http://0.0.0.0:{port}"
                : $"http://localhost:{port}";

            VideoCatalogService.VideoCatalogService.SetHostingInfo(
                true,
                config.RequireAuthForFileHosting,
                baseUrl + "/files/videos/",
                baseUrl + "/files/photos/",
                baseUrl + "/files/actors/",
                config.UseIdBasedStreaming
            );
        }
    }
}
