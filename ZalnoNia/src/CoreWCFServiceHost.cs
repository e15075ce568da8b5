/*
 * Hosts two CoreWCF services, a catalog and an admin service, over NetTcp on the loopback address
 * inside an ASP.NET Core web application. The service and contract types are loaded at runtime
 * from VideoCatalogService.dll in the application base directory. Because those types are not
 * known at compile time, the generic AddService and AddServiceEndpoint methods are found and
 * invoked through reflection. The method starts the application synchronously and returns the
 * running instance.
 */
using System;
using System.Linq;
using CoreWCF;
using CoreWCF.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using VideoCatalogService;

namespace ZalnoNia
{
    internal class CoreWCFServiceHost
    {
        public static WebApplication CreateAndStartService(string tcpUrl, int netTcpPort = 808)
        {
            var builder = WebApplication.CreateBuilder();

            builder.WebHost.ConfigureKestrel(serverOptions =>
            {
                // Configure Kestrel
            });
            // Listening only on the loopback address means these endpoints accept connections from
            // the same machine only.
            builder.WebHost.UseNetTcp(System.Net.IPAddress.Loopback, netTcpPort);
            builder.Services.AddServiceModelServices();

            // Load VideoCatalogService assembly
            var assembly = System.Reflection.Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VideoCatalogService.dll"));
            // Passing true makes GetType throw if a type is missing, instead of returning null.
            var serviceType = assembly.GetType("VideoCatalogService.VideoCatalogService", true);
            var interfaceType = assembly.GetType("VideoCatalogService.IVideoCatalogService", true);

            var adminServiceType = assembly.GetType("VideoCatalogService.VideoCatalogAdminService", true);
            var adminInterfaceType = assembly.GetType("VideoCatalogService.IVideoCatalogAdminService", true);

            // Transient registration gives each resolution a new service instance.
            builder.Services.AddTransient(serviceType);
            builder.Services.AddTransient(adminServiceType);

            var app = builder.Build();

            app.UseServiceModel(serviceBuilder =>
            {
                // Both endpoints share this binding: no security, unlimited receive and send
                // timeouts, a two-minute open timeout, maximum message and buffer sizes, and up to
                // 64 connections.
                var netTcpBinding = new NetTcpBinding(SecurityMode.None);
                netTcpBinding.ReceiveTimeout = System.TimeSpan.MaxValue;
                netTcpBinding.OpenTimeout = new System.TimeSpan(0, 2, 0);
                netTcpBinding.SendTimeout = System.TimeSpan.MaxValue;
                netTcpBinding.MaxBufferSize = int.MaxValue;
                netTcpBinding.MaxBufferPoolSize = int.MaxValue;
                netTcpBinding.MaxReceivedMessageSize = int.MaxValue;
                netTcpBinding.MaxConnections = 64;
                // Add service using reflection
                var addServiceMethodDef = typeof(IServiceBuilder).GetMethods()
                    .Where(m => m.Name == "AddService" && m.IsGenericMethod && m.GetGenericArguments().Length == 1 && m.GetParameters().Length == 0)
                    .FirstOrDefault();

                // Both services are registered only when that overload is found.
                if (addServiceMethodDef != null)
                {
                    var method = addServiceMethodDef.MakeGenericMethod(serviceType);
                    method.Invoke(serviceBuilder, null);

                    var methodAdmin = addServiceMethodDef.MakeGenericMethod(adminServiceType);
                    methodAdmin.Invoke(serviceBuilder, null);
                }

                // Add TCP endpoint using reflection
                var addEndpointMethodDef = typeof(IServiceBuilder).GetMethods()
                    .Where(m => m.Name == "AddServiceEndpoint" && m.IsGenericMethod && m.GetGenericArguments().Length == 2
                        && m.GetParameters().Length == 2 && m.GetParameters()[1].ParameterType == typeof(string))
                    .FirstOrDefault();

                if (addEndpointMethodDef != null)
                {
                    var genericMethod = addEndpointMethodDef.MakeGenericMethod(serviceType, interfaceType);
                    string uri = $"net.tcp://127.0.0.1:{netTcpPort}/{tcpUrl.Split('/')[3]}/PipeCatalog";
                    System.Console.WriteLine($"Adding CoreWCF catalog endpoint at: {uri}");
                    genericMethod.Invoke(serviceBuilder, new object[] { netTcpBinding, uri });

                    // Add CoreWCF endpoint for admin
                    var genericMethodAdmin = addEndpointMethodDef.MakeGenericMethod(adminServiceType, adminInterfaceType);
                    string uriAdmin = $"net.tcp://127.0.0.1:{netTcpPort}/{tcpUrl.Split('/')[3]}/PipeCatalogAdmin";
                    System.Console.WriteLine($"Adding CoreWCF admin endpoint at: {uriAdmin}");
                    genericMethodAdmin.Invoke(serviceBuilder, new object[] { netTcpBinding, uriAdmin });
                }
                else
                {
                    // Thrown inside the configuration callback when the endpoint overload is
                    // missing, so no endpoint is added.
                    throw new System.Exception("Could not find AddServiceEndpoint method");
                }
            });

            System.Console.WriteLine("Starting CoreWCF web application...");
            // Wait blocks until the server has started; a startup failure surfaces as an
            // AggregateException.
            app.StartAsync().Wait();
            System.Console.WriteLine("CoreWCF service started successfully");
            System.Console.WriteLine($"Service endpoint: net.tcp://127.0.0.1:{netTcpPort}/{tcpUrl.Split('/')[3]}/PipeCatalog");
            return app;
        }
    }
}
