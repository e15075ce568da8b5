// Stand-in for CoreWCF: the service builder and the reflection dispatcher shared by both transports.
// Contracts are read from the CoreWCF.* attributes or the System.ServiceModel.* ones, whichever they carry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using CoreWCF.Channels;
using CoreWCF.Dispatcher;
using SSM = System.ServiceModel;

namespace CoreWCF.Configuration
{
    /// <summary>Endpoints of all services, found by the net.tcp listener when a connection names its Via.</summary>
    internal sealed class ServiceModelEndpoints
    {
        private readonly List<ServiceEndpoint> m_Tcp = new List<ServiceEndpoint>();

        internal void Add(ServiceEndpoint endpoint) { lock (m_Tcp) m_Tcp.Add(endpoint); }

        internal ServiceEndpoint Find(string path)
        {
            lock (m_Tcp) return m_Tcp.FirstOrDefault(e => e.PathMatches(path));
        }
    }

    internal sealed class ServiceBuilder : IServiceBuilder
    {
        private readonly IServiceProvider m_Services;
        private readonly Dictionary<Type, ServiceOptions> m_Options = new Dictionary<Type, ServiceOptions>();
        private readonly List<ServiceEndpoint> m_Endpoints = new List<ServiceEndpoint>();

        public ServiceBuilder(IServiceProvider services) { m_Services = services; }

        public IServiceBuilder AddService<TService>() where TService : class => AddService<TService>(null);

        public IServiceBuilder AddService<TService>(Action<ServiceOptions> options) where TService : class
        {
            var serviceOptions = new ServiceOptions();
            options?.Invoke(serviceOptions);
            m_Options[typeof(TService)] = serviceOptions;
            return this;
        }

        public IServiceBuilder AddServiceEndpoint<TService, TContract>(Binding binding, string address)
        {
            m_Options.TryGetValue(typeof(TService), out var options);
            m_Endpoints.Add(new ServiceEndpoint(typeof(TService), ContractInfo.Get(typeof(TContract)), binding, address,
                options ?? new ServiceOptions(), m_Services));
            return this;
        }

        internal void Attach(IApplicationBuilder app)
        {
            var tcp = m_Services.GetService<ServiceModelEndpoints>();
            foreach (var endpoint in m_Endpoints.Where(e => e.Binding is NetTcpBinding))
                tcp?.Add(endpoint);
            var http = m_Endpoints.Where(e => e.Binding is BasicHttpBinding).ToList();
            if (http.Count > 0)
                app.Use((context, next) => HttpTransport.HandleAsync(http, context, next));
        }
    }

    internal sealed class OperationInfo
    {
        internal MethodInfo Method;
        internal string Name;
        internal bool IsOneWay;
        internal Type ResultType;        // void → null, Task<T> → T
        internal Type MessageContract;   // the single parameter type when it is a message contract
    }

    internal sealed class ContractInfo
    {
        private static readonly Dictionary<Type, ContractInfo> s_Cache = new Dictionary<Type, ContractInfo>();
        internal readonly Dictionary<string, OperationInfo> Operations = new Dictionary<string, OperationInfo>();

        internal static ContractInfo Get(Type contract)
        {
            lock (s_Cache)
            {
                if (!s_Cache.TryGetValue(contract, out var info))
                    s_Cache[contract] = info = new ContractInfo(contract);
                return info;
            }
        }

        private ContractInfo(Type contract)
        {
            foreach (var method in new[] { contract }.Concat(contract.GetInterfaces()).SelectMany(t => t.GetMethods()))
            {
                var attribute = Attr(method, "OperationContractAttribute");
                if (attribute == null)
                    continue;
                bool isTask = typeof(Task).IsAssignableFrom(method.ReturnType);
                string name = Prop<string>(attribute, "Name") ?? method.Name;
                if (isTask && name == method.Name && name.EndsWith("Async", StringComparison.Ordinal))
                    name = name.Substring(0, name.Length - 5);
                var parameters = method.GetParameters();
                Operations[name] = new OperationInfo
                {
                    Method = method,
                    Name = name,
                    IsOneWay = Prop<bool>(attribute, "IsOneWay"),
                    ResultType = isTask ? (method.ReturnType.IsGenericType ? method.ReturnType.GetGenericArguments()[0] : null)
                        : method.ReturnType == typeof(void) ? null : method.ReturnType,
                    MessageContract = parameters.Length == 1 && Attr(parameters[0].ParameterType, "MessageContractAttribute") != null
                        ? parameters[0].ParameterType : null,
                };
            }
        }

        /// <summary>Finds the operation by the body element's local name, else by the last part of the action.</summary>
        internal OperationInfo Find(string bodyName, string action)
        {
            if (bodyName != null && Operations.TryGetValue(bodyName, out var op))
                return op;
            string last = action?.Trim('"').Split('/').LastOrDefault();
            return last != null && Operations.TryGetValue(last, out op) ? op : null;
        }

        /// <summary>An attribute of the CoreWCF or the System.ServiceModel family, by its class name.</summary>
        internal static object Attr(MemberInfo member, string name) =>
            member.GetCustomAttributes(true).FirstOrDefault(a => a.GetType().Name == name
                && (a.GetType().Namespace == "CoreWCF" || a.GetType().Namespace == "System.ServiceModel"));

        internal static T Prop<T>(object attribute, string name)
        {
            var property = attribute.GetType().GetProperty(name);
            return property != null && property.GetValue(attribute) is T value ? value : default;
        }
    }

    /// <summary>One endpoint of a service; reads requests, calls the operation and builds the reply.</summary>
    internal sealed class ServiceEndpoint
    {
        internal readonly Type ServiceType;
        internal readonly ContractInfo Contract;
        internal readonly Binding Binding;
        internal readonly ServiceOptions Options;
        internal readonly bool PerSession;
        private readonly string m_Path;
        private readonly IErrorHandler m_ErrorHandler;

        internal ServiceEndpoint(Type serviceType, ContractInfo contract, Binding binding, string address, ServiceOptions options, IServiceProvider services)
        {
            ServiceType = serviceType;
            Contract = contract;
            Binding = binding;
            Options = options;
            m_Path = Uri.TryCreate(address, UriKind.Absolute, out var uri) ? uri.AbsolutePath : address;
            var behavior = serviceType.GetCustomAttribute<ServiceBehaviorAttribute>();
            PerSession = behavior == null || behavior.InstanceContextMode == InstanceContextMode.PerSession;
            // The service names its error handler through an attribute with a Type property (GlobalErrorBehavior).
            var handlerType = serviceType.GetCustomAttributes(true)
                .SelectMany(a => a.GetType().GetProperties().Where(p => p.PropertyType == typeof(Type)).Select(p => p.GetValue(a) as Type))
                .FirstOrDefault(t => t != null && typeof(IErrorHandler).IsAssignableFrom(t));
            // Only the first such type found is used, and one instance is created per endpoint.
            // CoreWCF instead adds error handlers through a service behavior's
            // ApplyDispatchBehavior and does not scan attributes for Type properties.
            if (handlerType != null)
                m_ErrorHandler = (IErrorHandler)ActivatorUtilities.CreateInstance(services, handlerType);
        }

        internal bool PathMatches(string path) =>
            string.Equals(m_Path.TrimEnd('/'), (path ?? "").TrimEnd('/'), StringComparison.OrdinalIgnoreCase);

        internal object CreateInstance(IServiceProvider services) =>
            ActivatorUtilities.GetServiceOrCreateInstance(services, ServiceType);

        /// <summary>
        /// Dispatches one request message to the instance; returns the reply (null for one-way calls).
        /// </summary>
        internal async Task<SSM.Channels.Message> DispatchAsync(SSM.Channels.Message request, string action, Func<object> instance)
        {
            OperationInfo op = null;
            string ns = null;
            try
            {
                XmlDictionaryReader reader = request.IsEmpty ? null : request.GetReaderAtBodyContents();
                reader?.MoveToContent();
                ns = reader?.NamespaceURI ?? "http://tempuri.org/";
                op = Contract.Find(reader?.LocalName, action);
                if (op == null)
                    throw new SSM.ActionNotSupportedException("No operation matches the action '" + action + "'.");
                object[] args = op.MessageContract != null
                    ? new[] { ReadMessageContract(op.MessageContract, request, reader) }
                    : ReadParameters(op, reader);
                object result;
                try
                {
                    result = op.Method.Invoke(instance(), args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    throw e.InnerException;
                }
                if (result is Task task)
                {
                    await task;
                    result = op.ResultType == null ? null : task.GetType().GetProperty("Result").GetValue(task);
                }
                if (op.IsOneWay)
                    return null;
                string replyAction = (action ?? op.Name).Trim('"') + "Response";
                if (op.ResultType != null && ContractInfo.Attr(op.ResultType, "MessageContractAttribute") != null)
                    return WriteMessageContract(request.Version, replyAction, result, ns);
                return SSM.Channels.Message.CreateMessage(request.Version, replyAction, new ResultWriter(op, result, ns));
            }
            catch (Exception error)
            {
                if (op != null && op.IsOneWay)
                {
                    m_ErrorHandler?.HandleError(error);
                    return null;
                }
                return CreateFault(request.Version, error);
            }
        }

        private SSM.Channels.Message CreateFault(SSM.Channels.MessageVersion version, Exception error)
        {
            Message fault = null;
            if (m_ErrorHandler != null)
            {
                m_ErrorHandler.HandleError(error);
                m_ErrorHandler.ProvideFault(error, new MessageVersion(version), ref fault);
            }
            if (fault != null)
                return fault.Inner;
            // The fixed reason is only the first sentence of WCF's text, which goes on to point to
            // IncludeExceptionDetailInFaults and tracing. With detail turned on, only the message
            // is sent here, not the ExceptionDetail that CoreWCF attaches.
            string reason = error is FaultException || error is SSM.FaultException || Options.DebugBehavior.IncludeExceptionDetailInFaults
                ? error.Message
                : "The server was unable to process the request due to an internal error.";
            var exception = new FaultException(reason);
            return Message.CreateMessage(new MessageVersion(version), exception.CreateMessageFault(), exception.Action).Inner;
        }

        private static object[] ReadParameters(OperationInfo op, XmlDictionaryReader reader)
        {
            var parameters = op.Method.GetParameters();
            var args = new object[parameters.Length];
            if (reader == null || reader.IsEmptyElement)
                return args;
            reader.ReadStartElement();
            reader.MoveToContent();
            // Parameters are matched by element name; absent ones keep their default value.
            while (reader.NodeType == XmlNodeType.Element)
            {
                int i = Array.FindIndex(parameters, p => p.Name == reader.LocalName);
                if (i < 0)
                    reader.Skip();
                else
                    args[i] = new DataContractSerializer(parameters[i].ParameterType, reader.LocalName, reader.NamespaceURI).ReadObject(reader, false);
                reader.MoveToContent();
            }
            for (int i = 0; i < args.Length; i++)
                if (args[i] == null && parameters[i].ParameterType.IsValueType)
                    args[i] = Activator.CreateInstance(parameters[i].ParameterType);
            return args;
        }

        private static IEnumerable<MemberInfo> Members(Type type, string attribute) =>
            type.GetMembers(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => (m is FieldInfo || m is PropertyInfo) && ContractInfo.Attr(m, attribute) != null);

        private static Type MemberType(MemberInfo m) => m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;

        private static void SetMember(MemberInfo m, object target, object value)
        {
            if (m is FieldInfo f) f.SetValue(target, value); else ((PropertyInfo)m).SetValue(target, value);
        }

        private static object GetMember(MemberInfo m, object target) => m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);

        /// <summary>Headers by local name; the body member (a Stream for uploads) from the body's base64 content.</summary>
        private static object ReadMessageContract(Type type, SSM.Channels.Message request, XmlDictionaryReader reader)
        {
            object target = Activator.CreateInstance(type);
            foreach (var member in Members(type, "MessageHeaderAttribute"))
            {
                for (int i = 0; i < request.Headers.Count; i++)
                {
                    if (request.Headers[i].Name != member.Name)
                        continue;
                    using var header = request.Headers.GetReaderAtHeader(i);
                    SetMember(member, target, new DataContractSerializer(MemberType(member), header.LocalName, header.NamespaceURI).ReadObject(header, false));
                }
            }
            var body = Members(type, "MessageBodyMemberAttribute").FirstOrDefault();
            if (body == null || reader == null)
                return target;
            if (reader.LocalName != body.Name && !reader.IsEmptyElement)
            {
                reader.ReadStartElement();   // the wrapper element
                reader.MoveToContent();
            }
            if (reader.NodeType != XmlNodeType.Element || reader.LocalName != body.Name)
                return target;
            if (MemberType(body) == typeof(Stream))
            {
                // The whole upload is copied into a temporary file before the operation runs,
                // whatever the binding's TransferMode. CoreWCF in streamed mode instead hands the
                // operation a stream over the incoming message. DeleteOnClose removes the file
                // once the operation closes the stream.
                var stream = new FileStream(Path.GetTempFileName(), FileMode.Open, FileAccess.ReadWrite, FileShare.None, 81920, FileOptions.DeleteOnClose);
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement();
                    var buffer = new byte[81920];
                    int count;
                    while ((count = reader.ReadContentAsBase64(buffer, 0, buffer.Length)) > 0)
                        stream.Write(buffer, 0, count);
                }
                stream.Position = 0;
                SetMember(body, target, stream);
            }
            else
                SetMember(body, target, new DataContractSerializer(MemberType(body), reader.LocalName, reader.NamespaceURI).ReadObject(reader, false));
            return target;
        }

        private static SSM.Channels.Message WriteMessageContract(SSM.Channels.MessageVersion version, string action, object result, string ns)
        {
            var type = result.GetType();
            // Only the headers and an empty wrapper element named after the result type are
            // written. The result's body member is not serialized, unlike CoreWCF, which writes it
            // into the body.
            var reply = SSM.Channels.Message.CreateMessage(version, action, new WrapperWriter(type.Name, ns));
            foreach (var member in Members(type, "MessageHeaderAttribute"))
                reply.Headers.Add(SSM.Channels.MessageHeader.CreateHeader(member.Name, ns, GetMember(member, result),
                    new DataContractSerializer(MemberType(member), member.Name, ns)));
            return reply;
        }

        private sealed class WrapperWriter : SSM.Channels.BodyWriter
        {
            private readonly string m_Name, m_Ns;
            internal WrapperWriter(string name, string ns) : base(true) { m_Name = name; m_Ns = ns; }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(m_Name, m_Ns);
                writer.WriteEndElement();
            }
        }

        /// <summary>Writes {Op}Response/{Op}Result in the request's namespace.</summary>
        private sealed class ResultWriter : SSM.Channels.BodyWriter
        {
            private readonly OperationInfo m_Op;
            private readonly object m_Result;
            private readonly string m_Ns;

            internal ResultWriter(OperationInfo op, object result, string ns) : base(true) { m_Op = op; m_Result = result; m_Ns = ns; }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(m_Op.Name + "Response", m_Ns);
                // Out and ref parameters are not written after the result, unlike CoreWCF, which
                // adds them to the response element.
                if (m_Op.ResultType != null)
                    new DataContractSerializer(m_Op.ResultType, m_Op.Name + "Result", m_Ns).WriteObject(writer, m_Result);
                writer.WriteEndElement();
            }
        }
    }
}
