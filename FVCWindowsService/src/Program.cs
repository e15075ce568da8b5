/*
 * Starts a .NET generic host that can run as a Windows service and runs FVCHostedService inside
 * it. A shared server configuration is loaded from its config path, and a default one is used if
 * loading fails. On Windows, log output also goes to the Event Log.
 */
using System;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ImgCapService;
using VideoCatalogService;
namespace FVCWindowsService
{
    class Program
    {
        static void Main(string[] args)
        {
            var builder = CreateHostBuilder(args).Build();
            // Run blocks until the host shuts down, for example when the service is stopped.
            builder.Run();
        }

        static IHostBuilder CreateHostBuilder(string[] args) =>
            Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder(args)
            .UseWindowsService(options =>
            {
                options.ServiceName = "FastZalnoNiaService";
            })
            .ConfigureServices((hostContext, services) =>
            {
                services.AddHostedService<FVCHostedService>();
                // Load server configuration
                services.AddSingleton<Host.ServerConfiguration>(provider =>
                {
                    // The factory runs the first time the configuration is resolved, not when it
                    // is registered.
                    var configFile = Host.ServerConfiguration.GetConfigPath();
                    try
                    {
                        // A null result is turned into an exception, so the catch below handles it
                        // the same way as a read error.
                        return Host.ServerConfiguration.LoadConfig(configFile) ?? throw new InvalidOperationException("No server configuration could be read");
                    }
                    catch (Exception ex)
                    {
                        var logger = provider.GetService<ILogger<Program>>();
                        logger?.LogError(ex, "Failed to load server configuration from {ConfigFile}", configFile);
                        // Return default configuration as fallback
                        return new Host.ServerConfiguration();
                    }
                });
            })
            .ConfigureLogging((hostContext, logging) =>
            {
                // Other platforms keep only the default logging providers.
                if (OperatingSystem.IsWindows())
                {
                    logging.AddEventLog(settings =>
                    {
                        settings.SourceName = "FastZalnoNiaService";
                    });
                }
            });
    }
}
