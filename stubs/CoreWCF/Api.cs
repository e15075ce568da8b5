// Stand-in for CoreWCF (the CoreWCF.Primitives / CoreWCF.Http / CoreWCF.NetTcp packages), which no
// package registry here serves: the public members this product calls, written from its callers.
// The dispatcher behind them is in Dispatch.cs, HttpTransport.cs and NetTcpTransport.cs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using SSM = System.ServiceModel;

namespace CoreWCF
{
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, Inherited = false)]
    public sealed class ServiceContractAttribute : Attribute
    {
        public string Namespace { get; set; }
    }

    /// <summary>
    /// Has only IsOneWay, unlike CoreWCF's attribute, which also has Name, Action and ReplyAction.
    /// As a result, the dispatcher's reflective lookup of a Name property finds one only on
    /// System.ServiceModel attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OperationContractAttribute : Attribute
    {
        public bool IsOneWay { get; set; }
    }

    public enum InstanceContextMode { PerSession, PerCall }
    public enum ConcurrencyMode { Single, Multiple }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceBehaviorAttribute : Attribute
    {
        public InstanceContextMode InstanceContextMode { get; set; } = InstanceContextMode.PerSession;
        public ConcurrencyMode ConcurrencyMode { get; set; } = ConcurrencyMode.Single;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MessageContractAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class MessageHeaderAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class MessageBodyMemberAttribute : Attribute
    {
    }

    public class FaultException : Exception
    {
        public FaultException(string reason) : base(reason) { }

        public string Action { get; set; } = "http://schemas.microsoft.com/net/2005/12/windowscommunicationfoundation/dispatcher/fault";

        public Channels.MessageFault CreateMessageFault() =>
            new Channels.MessageFault(SSM.FaultCode.CreateSenderFaultCode(null), Message);
    }

    public enum WSMessageEncoding { Text, Mtom }
    public enum TransferMode { Buffered, Streamed }
    public enum BasicHttpSecurityMode { None }
    public enum SecurityMode { None, Transport }

    public sealed class BasicHttpSecurity
    {
        public BasicHttpSecurityMode Mode { get; set; }
    }

    public sealed class NetTcpSecurity
    {
        public SecurityMode Mode { get; set; } = SecurityMode.Transport;
    }

    public class BasicHttpBinding : Channels.Binding
    {
        public int MaxBufferSize { get; set; } = 65536;
        public long MaxReceivedMessageSize { get; set; } = 65536;
        public WSMessageEncoding MessageEncoding { get; set; }
        public TransferMode TransferMode { get; set; }
        public BasicHttpSecurity Security { get; } = new BasicHttpSecurity();
    }

    public class NetTcpBinding : Channels.Binding
    {
        public NetTcpBinding() { }
        public NetTcpBinding(SecurityMode securityMode) { Security.Mode = securityMode; }

        public int MaxBufferSize { get; set; } = 65536;
        public long MaxBufferPoolSize { get; set; } = 524288;
        public long MaxReceivedMessageSize { get; set; } = 65536;
        public int MaxConnections { get; set; } = 12;
        public NetTcpSecurity Security { get; } = new NetTcpSecurity();
    }
}

namespace CoreWCF.Channels
{
    public abstract class Binding
    {
        public TimeSpan OpenTimeout { get; set; } = TimeSpan.FromMinutes(1);
        public TimeSpan CloseTimeout { get; set; } = TimeSpan.FromMinutes(1);
        public TimeSpan SendTimeout { get; set; } = TimeSpan.FromMinutes(1);
        public TimeSpan ReceiveTimeout { get; set; } = TimeSpan.FromMinutes(10);
    }

    /// <summary>A SOAP message; here it carries the WCF client package's message.</summary>
    public sealed class Message
    {
        internal Message(SSM.Channels.Message inner) { Inner = inner; }
        internal SSM.Channels.Message Inner { get; }

        public static Message CreateMessage(MessageVersion version, MessageFault fault, string action) =>
            new Message(SSM.Channels.Message.CreateMessage(version.Inner, fault.Code, fault.Reason, action));
    }

    public sealed class MessageVersion
    {
        internal MessageVersion(SSM.Channels.MessageVersion inner) { Inner = inner; }
        internal SSM.Channels.MessageVersion Inner { get; }
    }

    public sealed class MessageFault
    {
        internal MessageFault(SSM.FaultCode code, string reason) { Code = code; Reason = reason; }
        internal SSM.FaultCode Code { get; }
        internal string Reason { get; }
    }
}

namespace CoreWCF.Description
{
    public class ServiceDebugBehavior
    {
        public bool IncludeExceptionDetailInFaults { get; set; }
    }
}

namespace CoreWCF.Dispatcher
{
    using CoreWCF.Channels;

    public interface IErrorHandler
    {
        bool HandleError(Exception error);
        void ProvideFault(Exception error, MessageVersion version, ref Message fault);
    }

    public interface IOperationInvoker
    {
        object[] AllocateInputs();
        ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(object instance, object[] inputs);
    }

    public static class DispatchOperationRuntimeHelpers
    {
        internal static readonly ConcurrentDictionary<string, IOperationInvoker> Invokers = new ConcurrentDictionary<string, IOperationInvoker>();

        /// <summary>Only records the invoker; dispatch goes by reflection on the contract.</summary>
        public static void RegisterOperationInvoker(string key, IOperationInvoker invoker) => Invokers[key] = invoker;
    }
}

namespace CoreWCF.Configuration
{
    using CoreWCF.Channels;

    public class ServiceOptions
    {
        public Description.ServiceDebugBehavior DebugBehavior { get; } = new Description.ServiceDebugBehavior();
    }

    public interface IServiceBuilder
    {
        IServiceBuilder AddService<TService>() where TService : class;
        IServiceBuilder AddService<TService>(Action<ServiceOptions> options) where TService : class;
        IServiceBuilder AddServiceEndpoint<TService, TContract>(Binding binding, string address);
    }

    public static class ServiceModelServiceCollectionExtensions
    {
        /// <summary>
        /// Registers only the net.tcp endpoint registry. CoreWCF's version registers its whole
        /// service-model runtime, including the IServiceBuilder that UseServiceModel resolves.
        /// </summary>
        public static IServiceCollection AddServiceModelServices(this IServiceCollection services)
        {
            services.TryAddSingleton<ServiceModelEndpoints>();
            return services;
        }

        /// <summary>No metadata behavior is added by any caller, so there is nothing to publish.</summary>
        public static IServiceCollection AddServiceModelMetadata(this IServiceCollection services) => services;
    }

    public static class ServiceModelApplicationBuilderExtensions
    {
        /// <summary>
        /// Makes a new builder on each call and attaches its endpoints as soon as configure
        /// returns, whereas CoreWCF takes a single builder from the service provider. Options given
        /// to AddService in one UseServiceModel call are therefore not seen by endpoints added in
        /// another call.
        /// </summary>
        public static IApplicationBuilder UseServiceModel(this IApplicationBuilder app, Action<IServiceBuilder> configure)
        {
            var builder = new ServiceBuilder(app.ApplicationServices);
            configure(builder);
            builder.Attach(app);
            return app;
        }
    }

    public static class NetTcpWebHostBuilderExtensions
    {
        /// <summary>Without an address the listener stays on loopback, where every caller's net.tcp address points.</summary>
        public static IWebHostBuilder UseNetTcp(this IWebHostBuilder builder, int port) => UseNetTcp(builder, IPAddress.Loopback, port);

        public static IWebHostBuilder UseNetTcp(this IWebHostBuilder builder, IPAddress address, int port) =>
            NetTcpTransport.Listen(builder, address, port);
    }
}
