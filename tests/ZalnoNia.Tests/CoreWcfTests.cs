using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using CoreWCF.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Xunit;

namespace ZalnoNia.Tests.CoreWcf
{
    // Server side: a small contract in the CoreWCF attribute family, in another namespace than the client's.
    [CoreWCF.ServiceContract(Namespace = "http://server.example/2015")]
    public interface ISample
    {
        [CoreWCF.OperationContract] int Length(byte[] data);
        [CoreWCF.OperationContract] int Count();
        [CoreWCF.OperationContract] void Fail();
        [CoreWCF.OperationContract(IsOneWay = true)] void Reset();
        [CoreWCF.OperationContract] UploadReply Upload(UploadFile file);
    }

    [CoreWCF.MessageContract]
    public class UploadFile
    {
        [CoreWCF.MessageHeader] public string FileName;
        [CoreWCF.MessageBodyMember] public Stream FileByteStream;
    }

    [CoreWCF.MessageContract]
    public class UploadReply
    {
        [CoreWCF.MessageHeader] public long Received;
    }

    public class ErrorBehaviorAttribute : Attribute
    {
        public ErrorBehaviorAttribute(Type type) { ErrorHandlerType = type; }
        public Type ErrorHandlerType { get; }
    }

    public class SampleErrorHandler : CoreWCF.Dispatcher.IErrorHandler
    {
        public bool HandleError(Exception error) => true;

        public void ProvideFault(Exception error, CoreWCF.Channels.MessageVersion version, ref CoreWCF.Channels.Message fault)
        {
            var exception = new CoreWCF.FaultException("handled: " + error.Message);
            fault = CoreWCF.Channels.Message.CreateMessage(version, exception.CreateMessageFault(), exception.Action);
        }
    }

    [ErrorBehavior(typeof(SampleErrorHandler))]
    [CoreWCF.ServiceBehavior(InstanceContextMode = CoreWCF.InstanceContextMode.PerSession)]
    public class SampleService : ISample
    {
        private int m_Calls;
        public int Length(byte[] data) => data.Length;
        public int Count() => ++m_Calls;
        public void Fail() => throw new InvalidOperationException("no catalog");
        public void Reset() => m_Calls = 0;
        public UploadReply Upload(UploadFile file)
        {
            using (file.FileByteStream)
                return new UploadReply { Received = file.FileByteStream.Length + file.FileName.Length };
        }
    }

    // Client side, as a generated proxy declares it.
    [ServiceContract(Name = "ISample", Namespace = "http://client.example/2015")]
    public interface ISampleClient
    {
        [OperationContract] int Length(byte[] data);
        [OperationContract] int Count();
        [OperationContract] void Fail();
        [OperationContract(IsOneWay = true)] void Reset();
        [OperationContract] UploadReplyClient Upload(UploadFileClient file);
    }

    [MessageContract(WrapperName = "UploadFile")]
    public class UploadFileClient
    {
        [MessageHeader] public string FileName;
        [MessageBodyMember] public Stream FileByteStream;
    }

    [MessageContract(WrapperName = "UploadReply")]
    public class UploadReplyClient
    {
        [MessageHeader] public long Received;
    }

    public class CoreWcfHostFixture : IDisposable
    {
        public readonly int HttpPort = FreePort(), TcpPort = FreePort();
        private readonly WebApplication m_App;

        public CoreWcfHostFixture()
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, HttpPort));
            builder.WebHost.UseNetTcp(IPAddress.Loopback, TcpPort);
            builder.Services.AddServiceModelServices();
            m_App = builder.Build();
            m_App.UseServiceModel(b => b.AddService<SampleService>()
                .AddServiceEndpoint<SampleService, ISample>(new CoreWCF.BasicHttpBinding { MessageEncoding = CoreWCF.WSMessageEncoding.Mtom }, "/Sample")
                .AddServiceEndpoint<SampleService, ISample>(new CoreWCF.BasicHttpBinding { TransferMode = CoreWCF.TransferMode.Streamed }, "/Upload/")
                .AddServiceEndpoint<SampleService, ISample>(new CoreWCF.NetTcpBinding(CoreWCF.SecurityMode.None), $"net.tcp://127.0.0.1:{TcpPort}/Sample"));
            m_App.StartAsync().Wait();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public ISampleClient Http(WSMessageEncoding encoding, string path = "Sample/", TransferMode mode = TransferMode.Buffered) =>
            new ChannelFactory<ISampleClient>(new BasicHttpBinding { MessageEncoding = encoding, TransferMode = mode },
                new EndpointAddress($"http://127.0.0.1:{HttpPort}/{path}")).CreateChannel();

        public void Dispose() => m_App.StopAsync().Wait();
    }

    public class CoreWcfTests : IClassFixture<CoreWcfHostFixture>
    {
        private readonly CoreWcfHostFixture m_Host;

        public CoreWcfTests(CoreWcfHostFixture host) { m_Host = host; }

        [Theory]
        [InlineData(WSMessageEncoding.Text)]
        [InlineData(WSMessageEncoding.Mtom)]
        public void BasicHttpCallReturnsResult(WSMessageEncoding encoding) =>
            Assert.Equal(5000, m_Host.Http(encoding).Length(new byte[5000]));

        [Fact]
        public void ThrowingOperationComesBackAsFaultThroughErrorHandler()
        {
            var fault = Assert.Throws<FaultException>(() => m_Host.Http(WSMessageEncoding.Text).Fail());
            Assert.Equal("handled: no catalog", fault.Message);
        }

        [Fact]
        public void StreamedUploadReadsHeadersAndStream()
        {
            var client = m_Host.Http(WSMessageEncoding.Mtom, "Upload", TransferMode.Streamed);
            var reply = client.Upload(new UploadFileClient { FileName = "a.mp4", FileByteStream = new MemoryStream(new byte[100000]) });
            Assert.Equal(100005, reply.Received);
        }

        [Fact]
        public void NetTcpPerSessionKeepsOneInstancePerConnection()
        {
            var factory = new ChannelFactory<ISampleClient>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress($"net.tcp://127.0.0.1:{m_Host.TcpPort}/Sample/"));
            var first = factory.CreateChannel();
            Assert.Equal(1, first.Count());
            Assert.Equal(2, first.Count());
            first.Reset();
            Assert.Equal(1, first.Count());
            ((IClientChannel)first).Close();
            Assert.Equal(1, factory.CreateChannel().Count());
            Assert.Throws<FaultException>(() => factory.CreateChannel().Fail());
        }
    }
}
