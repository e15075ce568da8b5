/*
 * Reads "/name=value" switches from the command line, starts a CoreWCF NetTcp host on loopback
 * that serves VideoIndexer through IVideoIndexer, then sleeps forever to keep the process alive.
 * Main sets m_Port before StartIndexingServer reads it, and StartIndexingServer stores the built
 * host in m_App for CloseIndexingServer. Inside startup, services are registered before Build,
 * endpoints are added after Build, and Start comes last.
 */
namespace ImgCapHost
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Hosting;

    using CoreWCF;
    using CoreWCF.Channels;
    using CoreWCF.Configuration;

    using ImgCapService;          // VideoIndexer/IVideoIndexer

    internal class App
    {
        /// <summary>
        /// Default port, replaced by "/port=N". A non-numeric value makes int.Parse throw during
        /// startup, and that error is only logged.
        /// </summary>
        private static string m_Port = "8734";
        /// <summary>
        /// Becomes the first path segment of the endpoint address, so clients must use the same
        /// value.
        /// </summary>
        private static string m_SeparateServiceGuid = "9E8AB5FE-5DA4-44A4-94C8-9FD9E63672A2";
        /// <summary>
        /// Stays null until Build succeeds, which is why CloseIndexingServer checks it.
        /// </summary>
        private static WebApplication m_App = null;

        public static void Main(params string[] args)
        {
            if (args != null)
            {
                foreach (string arg in args)
                {
                    // Splits on every '=', so "/log=a=b" uses "a" and drops "b". Arguments with no
                    // '=' are ignored.
                    string[] parts = arg.Split('=');
                    if (parts != null && parts.Length >= 2)
                    {
                        if (parts[0] == "/log")
                        {
                            try
                            {
                                // FileMode.Create truncates an existing file. Put "/log" before
                                // "/port" so that the port message also goes to the file.
                                FileStream log = new FileStream(parts[1], FileMode.Create);
                                StreamWriter log_writer = new StreamWriter(log);
                                // The writer is never closed, so AutoFlush is what gets each line
                                // into the file.
                                log_writer.AutoFlush = true;
                                Console.SetOut(log_writer);
                                Console.SetError(log_writer);
                            }
                            catch (Exception ex)
                            {
                                // If the file can't be opened, output stays on the original
                                // console.
                                Console.WriteLine(ex.Message);
                            }
                        }
                        else if (parts[0] == "/port")
                        {
                            m_Port = parts[1];
                            Console.WriteLine(@"Using port: " + m_Port);
                        }
                    }
                }
            }

            Console.WriteLine("Starting indexing service");
            StartIndexingServer();

            // CoreWCF host runs independently; keep process alive
            while (true)
            {
                Thread.Sleep(10000);
            }
        }

        private static void StartIndexingServer()
        {
            try
            {
                Console.WriteLine("Creating CoreWCF NetTcp host for .NET 8...");

                // Parse the fixed port once and use it consistently for both
                // the transport listener and the service endpoint Via.
                int portNumber = int.Parse(m_Port);

                // No args are passed, so the host configuration never sees the command-line
                // switches.
                WebApplicationBuilder builder = WebApplication.CreateBuilder();

                // Do NOT add ASP.NET Core HTTP/Kestrel endpoints.
                // CoreWCF.NetTcp uses its own TCP transport.
                builder.WebHost.UseUrls();

                // Configure built-in NetTcp transport on the specified port
                builder.WebHost.UseNetTcp(IPAddress.Loopback, portNumber);

                // CoreWCF's own service model infrastructure (runs before Build).
                builder.Services.AddServiceModelServices();
                builder.Services.AddServiceModelMetadata();

                // The indexer service must be registered with the DI container
                // BEFORE builder.Build() is called; otherwise DI resolution
                // fails with "Unable to resolve service for type '...VideoIndexer'".
                builder.Services.AddSingleton<VideoIndexer>();

                Console.WriteLine("Building application...");
                // The service collection is fixed from here on, so VideoIndexer had to be
                // registered above.
                m_App = builder.Build();

                m_App.UseServiceModel(serviceBuilder =>
                {
                    serviceBuilder.AddService<VideoIndexer>(serviceOptions =>
                    {
                        // Use the CoreWCF approach to exception details
                        serviceOptions.DebugBehavior.IncludeExceptionDetailInFaults = true;
                    });

                    // SecurityMode.None means no transport security or client authentication.
                    NetTcpBinding nettcpBinding = new NetTcpBinding(SecurityMode.None);
                    // MaxValue means idle sessions never time out on receive or send. Only opening
                    // a connection is limited, to 5 seconds.
                    nettcpBinding.ReceiveTimeout = TimeSpan.MaxValue;
                    nettcpBinding.SendTimeout = TimeSpan.MaxValue;
                    nettcpBinding.OpenTimeout = TimeSpan.FromSeconds(5);
                    // 2147483647 is int.MaxValue, which removes the buffer and message size
                    // limits.
                    nettcpBinding.MaxBufferSize = 2147483647;
                    nettcpBinding.MaxBufferPoolSize = 2147483647;
                    nettcpBinding.MaxReceivedMessageSize = 2147483647;
                    // Caps concurrent connections at 64.
                    nettcpBinding.MaxConnections = 64;

                    string serviceNameInstance = $"{m_SeparateServiceGuid}/ImgCap/";

                    serviceBuilder.AddServiceEndpoint<VideoIndexer, IVideoIndexer>(
                        nettcpBinding, $"net.tcp://127.0.0.1:{m_Port}/{serviceNameInstance}");

                    Console.WriteLine($"NetTcp endpoint: net.tcp://127.0.0.1:{m_Port}/{serviceNameInstance}");
                    Console.WriteLine("Using NetTcp with manual transport configuration");
                });

                Console.WriteLine("Starting service...");
                // Start returns once the host is running rather than blocking, which is why Main
                // loops.
                m_App.Start();

                // The sleep doesn't check anything, so the success message prints regardless.
                Thread.Sleep(1000); // Give it a moment to start
                Console.WriteLine($"Service started successfully! Listening on NetTcp port {m_Port}");
            }
            catch (Exception ex)
            {
                // The exception is logged but not rethrown, so Main carries on into its sleep
                // loop.
                Console.WriteLine("FATAL ERROR: Failed to start local server");
                Console.WriteLine($"Exception: {ex.GetType().Name}");
                Console.WriteLine($"Message: {ex.Message}");
                // Only two levels of inner exceptions are printed; any deeper ones are not shown.
                if (ex.InnerException != null)
                {
                    Console.WriteLine($"Inner Exception: {ex.InnerException.Message}");
                    if (ex.InnerException.InnerException != null)
                    {
                        Console.WriteLine($"Inner Inner Exception: {ex.InnerException.InnerException.Message}");
                    }
                }
                Console.WriteLine($"Stack trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Stops the host first and then disposes it, blocking on each step.
        /// </summary>
        private static void CloseIndexingServer()
        {
            try
            {
                if (m_App != null)
                {
                    Console.WriteLine("Stopping service...");
                    // Wait wraps any failure in an AggregateException, and the catch below logs
                    // its message.
                    m_App.StopAsync().Wait();
                    m_App.DisposeAsync().AsTask().Wait();
                    Console.WriteLine("Service stopped.");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to close down local server correctly: " + e.Message);
            }
        }
    }
}
