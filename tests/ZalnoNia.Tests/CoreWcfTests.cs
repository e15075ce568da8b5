/*
 * Hosts the catalog, admin and upload services in-process with CoreWCF and calls them through
 * System.ServiceModel client channels built from local copies of the contracts. Basic HTTP
 * endpoints with MTOM, streamed for upload, listen on a Kestrel port, and net.tcp endpoints listen
 * on a second port, both on loopback. xUnit creates the fixture once for the test class: it picks
 * two free ports, builds and starts the web app in its constructor, and stops it on Dispose. Tests
 * get channels from Http<T>, which returns a ready channel, or Tcp<T>, which returns the factory
 * so a test can open several sessions.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using CoreWCF.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using VideoCatalogService;
using Xunit;

namespace ZalnoNia.Tests.CoreWcf
{
    // Client-side copies of the server contracts, in the client's namespace (not the server's), as the
    // desktop client's generated proxies declare them.
    [ServiceContract(Name = "IVideoCatalogService", Namespace = "http://catalog-service.example/2015")]
    public interface ICatalogClient
    {
        /// <summary>
        /// One-way, so the client gets no reply; a later request/reply call on the same channel is
        /// what shows the value took effect.
        /// </summary>
        [OperationContract(IsOneWay = true)] void SetActiveCatalogInstance(long handle);
        [OperationContract] long GetActiveCatalogInstance();
    }

    /// <summary>
    /// The admin contract also carries the catalog setter, so a session on the admin endpoint can
    /// choose which catalog its later calls work on.
    /// </summary>
    [ServiceContract(Name = "IVideoCatalogAdminService", Namespace = "http://catalog-service.example/admin/2015")]
    public interface IAdminClient
    {
        [OperationContract(IsOneWay = true)] void SetActiveCatalogInstance(long handle);
        [OperationContract] void SetUploadFolder(string server_folder);
    }

    [ServiceContract(Name = "IVideoCatalogUploadService", Namespace = "http://catalog-service.example/upload/2015")]
    public interface IUploadClient
    {
        /// <summary>
        /// Request and reply are message contracts: the metadata travels as headers and the stream
        /// is the single body member.
        /// </summary>
        [OperationContract] UploadStatus UploadFile(UploadRequest request);
    }

    /// <summary>
    /// The wrapper name is kept equal on client and server so both sides agree on the message's
    /// wrapper element.
    /// </summary>
    [MessageContract(WrapperName = "ResponseFile")]
    public class UploadRequest
    {
        [MessageHeader] public long byteStart;
        [MessageHeader] public string FileName;
        [MessageHeader] public long UploadID;
        [MessageHeader] public long Length;
        /// <summary>
        /// The body is the last part sent, so every header above must be set before the call.
        /// </summary>
        [MessageBodyMember] public Stream FileByteStream;
    }

    [MessageContract(WrapperName = "ResponseStatus")]
    public class UploadStatus
    {
        [MessageHeader] public long UploadID;
    }

    public class CoreWcfHostFixture : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so both ports are known when the
        /// listeners and endpoint addresses are built.
        /// </summary>
        public readonly int HttpPort = FreePort(), TcpPort = FreePort();
        /// <summary>
        /// One web app serves both the HTTP and the net.tcp listeners; it lives as long as the
        /// fixture.
        /// </summary>
        private readonly WebApplication m_App;

        public CoreWcfHostFixture()
        {
            var builder = WebApplication.CreateBuilder();
            // Kestrel listens only on loopback at the probed HTTP port.
            builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, HttpPort));
            builder.WebHost.UseNetTcp(IPAddress.Loopback, TcpPort);
            builder.Services.AddServiceModelServices();
            m_App = builder.Build();
            // One binding without security is shared by both tcp endpoints; Tcp<T> builds its
            // client binding with SecurityMode.None to match.
            var tcp = new CoreWCF.NetTcpBinding(CoreWCF.SecurityMode.None);
            // Each service type is registered once and then given its endpoints; the catalog
            // service is reachable both over HTTP and over net.tcp. Only the upload endpoint uses
            // streamed transfer, so its request body is not buffered whole.
            m_App.UseServiceModel(b => b.AddService<VideoCatalogService.VideoCatalogService>().AddService<VideoCatalogAdminService>().AddService<VideoCatalogUploadService>()
                .AddServiceEndpoint<VideoCatalogService.VideoCatalogService, IVideoCatalogService>(new CoreWCF.BasicHttpBinding { MessageEncoding = CoreWCF.WSMessageEncoding.Mtom },
                    "/VideoCatalog/BasicHttpBinding_IVideoCatalogService")
                .AddServiceEndpoint<VideoCatalogUploadService, IVideoCatalogUploadService>(new CoreWCF.BasicHttpBinding
                    { MessageEncoding = CoreWCF.WSMessageEncoding.Mtom, TransferMode = CoreWCF.TransferMode.Streamed }, "/VideoCatalogUpload/BasicHttpBinding_IVideoCatalogUploadService/")
                .AddServiceEndpoint<VideoCatalogService.VideoCatalogService, IVideoCatalogService>(tcp, $"net.tcp://127.0.0.1:{TcpPort}/test/PipeCatalog")
                .AddServiceEndpoint<VideoCatalogAdminService, IVideoCatalogAdminService>(tcp, $"net.tcp://127.0.0.1:{TcpPort}/test/PipeCatalogAdmin"));
            // Blocks until the listeners are up, so a test can connect as soon as the fixture
            // exists.
            m_App.StartAsync().Wait();
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick a free port; the probe is stopped at once so the host can
            // bind that number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The caller picks encoding and transfer mode, so one helper serves both the buffered
        /// catalog calls and the streamed upload; every call builds a new factory.
        /// </summary>
        public T Http<T>(string path, WSMessageEncoding encoding, TransferMode mode = TransferMode.Buffered) =>
            new ChannelFactory<T>(new BasicHttpBinding { MessageEncoding = encoding, TransferMode = mode },
                new EndpointAddress($"http://127.0.0.1:{HttpPort}/{path}/")).CreateChannel();

        /// <summary>
        /// Returns the factory rather than a channel, so one test can open more than one session
        /// from it.
        /// </summary>
        public ChannelFactory<T> Tcp<T>(string path) =>
            new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress($"net.tcp://127.0.0.1:{TcpPort}/test/{path}"));

        /// <summary>
        /// Waits for the stop so the ports are released when the fixture is disposed.
        /// </summary>
        public void Dispose() => m_App.StopAsync().Wait();
    }

    public class CoreWcfTests : IClassFixture<CoreWcfHostFixture>
    {
        private readonly CoreWcfHostFixture m_Host;

        public CoreWcfTests(CoreWcfHostFixture host) { m_Host = host; }

        /// <summary>
        /// A text client and an MTOM client both call the MTOM endpoint and must get the same
        /// answer.
        /// </summary>
        [Theory]
        [InlineData(WSMessageEncoding.Text)]
        [InlineData(WSMessageEncoding.Mtom)]
        public void CatalogCallOverBasicHttp(WSMessageEncoding encoding)
        {
            var client = m_Host.Http<ICatalogClient>("VideoCatalog/BasicHttpBinding_IVideoCatalogService", encoding);
            // The host runs in the test process, so this call reads the same instance manager the
            // service uses.
            Assert.Equal(VideoCatalogInstanceManager.GetOrCreateDefaultInstance(), client.GetActiveCatalogInstance());
        }

        [Fact]
        public void StreamedUploadStoresTheFile()
        {
            // A fresh folder name on each run; the cleanup below removes every temp entry whose
            // name starts with it.
            string folder = Path.Combine(Path.GetTempPath(), "corewcf-upload-" + Guid.NewGuid().ToString("N"));
            VideoCatalogUploadService.SetUploadFolder(folder);
            var client = m_Host.Http<IUploadClient>("VideoCatalogUpload/BasicHttpBinding_IVideoCatalogUploadService", WSMessageEncoding.Mtom, TransferMode.Streamed);
            // The Length header matches the 70000-byte stream; the assertion treats an UploadID of
            // -1 as a failed upload.
            var status = client.UploadFile(new UploadRequest { FileName = "a.mp4", Length = 70000, FileByteStream = new MemoryStream(new byte[70000]) });
            Assert.NotEqual(-1, status.UploadID);
            foreach (var entry in Directory.GetFileSystemEntries(Path.GetDirectoryName(folder), Path.GetFileName(folder) + "*"))
                if (File.Exists(entry)) File.Delete(entry); else Directory.Delete(entry, true);
        }

        [Fact]
        public void NetTcpPerSessionKeepsOneInstancePerConnection()
        {
            var factory = m_Host.Tcp<ICatalogClient>("PipeCatalog");
            var session = factory.CreateChannel();
            // Both calls go over the same channel, so the one-way set is seen by the request/reply
            // call that follows.
            session.SetActiveCatalogInstance(4242);
            Assert.Equal(4242, session.GetActiveCatalogInstance());
            ((IClientChannel)session).Close();
            // A new channel from the same factory starts a new session, which must not see 4242.
            Assert.NotEqual(4242, factory.CreateChannel().GetActiveCatalogInstance());
        }

        [Fact]
        public void ThrowingOperationComesBackAsFaultFromGlobalErrorHandler()
        {
            var admin = m_Host.Tcp<IAdminClient>("PipeCatalogAdmin").CreateChannel();
            admin.SetActiveCatalogInstance(-5);   // no such catalog: the next call locks on null and throws
            var fault = Assert.Throws<FaultException>(() => admin.SetUploadFolder("x"));
            // The fault message has to name GlobalErrorHandler, so the exception reached the
            // client through that handler.
            Assert.Contains("GlobalErrorHandler", fault.Message);
        }
    }
}
