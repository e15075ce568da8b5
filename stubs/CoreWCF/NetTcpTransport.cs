// Stand-in for CoreWCF.NetTcp: the .NET Message Framing protocol (duplex session mode, security None)
// on a Kestrel connection handler; messages are read and written with the WCF client package's
// binary session encoder. SecurityMode.Transport is served the same as None.
using System;
using System.IO;
using System.IO.Pipelines;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using SSM = System.ServiceModel;

namespace CoreWCF.Configuration
{
    internal static class NetTcpTransport
    {
        internal static IWebHostBuilder Listen(IWebHostBuilder builder, IPAddress address, int port)
        {
            builder.ConfigureServices(services => services.TryAddSingleton<ServiceModelEndpoints>());
            return builder.ConfigureKestrel(options => options.Listen(address, port, listen => listen.UseConnectionHandler<NetTcpConnectionHandler>()));
        }
    }

    internal sealed class NetTcpConnectionHandler : ConnectionHandler
    {
        private const byte VersionRecord = 0x00, ModeRecord = 0x01, ViaRecord = 0x02, KnownEncodingRecord = 0x03,
            SizedEnvelopeRecord = 0x06, EndRecord = 0x07, FaultRecord = 0x08, PreambleAckRecord = 0x0B, PreambleEndRecord = 0x0C;
        private const string FaultPrefix = "http://schemas.microsoft.com/ws/2006/05/framing/faults/";

        private readonly IServiceProvider m_Services;
        private readonly ServiceModelEndpoints m_Endpoints;

        public NetTcpConnectionHandler(IServiceProvider services, ServiceModelEndpoints endpoints)
        {
            m_Services = services;
            m_Endpoints = endpoints;
        }

        public override async Task OnConnectedAsync(ConnectionContext connection)
        {
            var input = connection.Transport.Input.AsStream();
            var output = connection.Transport.Output.AsStream();
            try
            {
                // Preamble: version, mode, via, encoding, preamble end.
                string via = null;
                // The version, mode and encoding values are read and ignored, so any of them is
                // accepted, whereas the .NET Message Framing protocol has the server send a fault
                // for a version, mode or encoding it does not support.
                for (bool end = false; !end;)
                {
                    switch (await ReadByteAsync(input))
                    {
                        case VersionRecord: await ReadBytesAsync(input, 2); break;
                        case ModeRecord: await ReadByteAsync(input); break;
                        case ViaRecord: via = Encoding.UTF8.GetString(await ReadBytesAsync(input, await ReadSizeAsync(input))); break;
                        case KnownEncodingRecord: await ReadByteAsync(input); break;
                        case PreambleEndRecord: end = true; break;
                        default:
                            // An upgrade request (TLS/Negotiate) or another record this server does not take.
                            await WriteFaultAsync(output, "UnsupportedMode");
                            return;
                    }
                }
                var endpoint = Uri.TryCreate(via, UriKind.Absolute, out var viaUri) ? m_Endpoints.Find(viaUri.AbsolutePath) : null;
                if (endpoint == null)
                {
                    await WriteFaultAsync(output, "EndpointNotFound");
                    return;
                }
                await output.WriteAsync(new[] { PreambleAckRecord });
                await output.FlushAsync();
                await ServeSessionAsync(endpoint, input, output);
            }
            catch (EndOfStreamException)
            {
                // The client went away.
            }
        }

        private async Task ServeSessionAsync(ServiceEndpoint endpoint, Stream input, Stream output)
        {
            // The quotas are set to Max and the binding's own encoding settings are not consulted,
            // unlike CoreWCF, where the endpoint's binding sets them.
            var quotas = new SSM.Channels.BinaryMessageEncodingBindingElement();
            XmlDictionaryReaderQuotas.Max.CopyTo(quotas.ReaderQuotas);
            var encoder = quotas.CreateMessageEncoderFactory().CreateSessionEncoder();
            var buffers = SSM.Channels.BufferManager.CreateBufferManager(0, int.MaxValue);
            using var scope = m_Services.CreateScope();
            object sessionInstance = null;
            Func<object> instance = endpoint.PerSession
                ? () => sessionInstance ??= endpoint.CreateInstance(scope.ServiceProvider)
                : () => endpoint.CreateInstance(scope.ServiceProvider);
            while (true)
            {
                byte record = await ReadByteAsync(input);
                if (record == EndRecord)
                {
                    await output.WriteAsync(new[] { EndRecord });
                    await output.FlushAsync();
                    return;
                }
                if (record != SizedEnvelopeRecord)
                {
                    await WriteFaultAsync(output, "InvalidRecordType");
                    return;
                }
                // One request at a time per connection: the session's instance never sees two calls at once.
                var request = encoder.ReadMessage(new ArraySegment<byte>(await ReadBytesAsync(input, await ReadSizeAsync(input))), buffers, encoder.ContentType);
                var reply = await endpoint.DispatchAsync(request, request.Headers.Action, instance);
                if (reply == null)
                    continue;
                reply.Headers.RelatesTo = request.Headers.MessageId;
                var bytes = encoder.WriteMessage(reply, int.MaxValue, buffers);
                var frame = new MemoryStream();
                frame.WriteByte(SizedEnvelopeRecord);
                WriteSize(frame, bytes.Count);
                frame.Write(bytes.Array, bytes.Offset, bytes.Count);
                buffers.ReturnBuffer(bytes.Array);
                await output.WriteAsync(frame.GetBuffer().AsMemory(0, (int)frame.Length));
                await output.FlushAsync();
            }
        }

        private static async Task WriteFaultAsync(Stream output, string fault)
        {
            var frame = new MemoryStream();
            var text = Encoding.UTF8.GetBytes(FaultPrefix + fault);
            frame.WriteByte(FaultRecord);
            WriteSize(frame, text.Length);
            frame.Write(text);
            await output.WriteAsync(frame.ToArray());
            await output.FlushAsync();
        }

        private static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
                stream.WriteByte((byte)(size | 0x80));
            stream.WriteByte((byte)size);
        }

        private static async Task<int> ReadSizeAsync(Stream input)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = await ReadByteAsync(input);
                size |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                    return size;
            }
        }

        private static async Task<byte> ReadByteAsync(Stream input) => (await ReadBytesAsync(input, 1))[0];

        private static async Task<byte[]> ReadBytesAsync(Stream input, int count)
        {
            var buffer = new byte[count];
            await input.ReadExactlyAsync(buffer);
            return buffer;
        }
    }
}
