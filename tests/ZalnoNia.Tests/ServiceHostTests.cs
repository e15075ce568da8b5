/*
 * Runs the Windows-service host in-process through its hosted service, configured with temporary
 * catalog and media folders, a free loopback port and a licence key, and checks it over REST, SOAP
 * and licence activation. The class fixture starts the service once for every test in the class,
 * and disposes it afterwards. The tests share only the port. One test logs in over the JSON REST
 * API and passes the returned token to the SOAP allowance call, expecting an unlicensed cap of two
 * users. The other runs the licence activator directly and checks the static licence state after
 * the key is refused.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text.Json;
using FVCWindowsService;
using Host;
using Microsoft.Extensions.Logging.Abstractions;
using VideoCatalogService;
using Xunit;

namespace ZalnoNia.Tests
{
    // Client-side copy of the user management contract, as a caller would declare it.
    [ServiceContract(Name = "IUserManagementService", Namespace = "http://media-catalog.example/usermgmt/2015")]
    public interface IUserManagementClient
    {
        [OperationContract] UserAllowance GetUserAllowance(string sessionToken);
    }

    // The Windows-service host's hosted service, started in-process on a free loopback port with a licence key.
    public class ServiceHostFixture : IDisposable
    {
        public readonly int Port;
        private readonly FVCHostedService m_Service;

        public ServiceHostFixture()
        {
            // Binding to port 0 makes the OS pick a free loopback port. The listener is stopped
            // again so the hosted service can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // Each fixture gets its own temp root with videos, photos and actors subfolders. The
            // media roots keep a trailing slash as they are combined here.
            string root = Directory.CreateTempSubdirectory("fvc-svc").FullName;
            foreach (var dir in new[] { "videos", "photos", "actors" })
                Directory.CreateDirectory(Path.Combine(root, dir));
            var config = new ServerConfiguration
            {
                CatalogFile = Path.Combine(root, "catalog.vcat"),
                VideoFileLocalRoot = Path.Combine(root, "videos/"),
                PhotoFileLocalRoot = Path.Combine(root, "photos/"),
                ActorPhotoFileLocalRoot = Path.Combine(root, "actors/"),
                NetworkPort = Port,
                LicenseKey = "ABC-123"
            };
            m_Service = new FVCHostedService(NullLogger<FVCHostedService>.Instance, config);
            // Under the test runner the entry assembly is testhost; naming the app finds the Host's REST controllers.
            Environment.SetEnvironmentVariable("ASPNETCORE_APPLICATIONNAME", "Host");
            m_Service.StartAsync(CancellationToken.None).Wait();
            // The variable is cleared once StartAsync has completed, so the override applies only
            // to this startup.
            Environment.SetEnvironmentVariable("ASPNETCORE_APPLICATIONNAME", null);
        }

        /// <summary>
        /// Dispose blocks until StopAsync completes, so the port is released before the fixture is
        /// gone.
        /// </summary>
        public void Dispose() => m_Service.StopAsync(CancellationToken.None).Wait();
    }

    public class ServiceHostTests : IClassFixture<ServiceHostFixture>
    {
        private readonly int m_Port;

        public ServiceHostTests(ServiceHostFixture fixture) => m_Port = fixture.Port;

        [Fact]
        public async Task RestLoginThenSoapAllowanceStaysAtTwoUsers()
        {
            var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{m_Port}/") };
            // The login body is an anonymous object that serializes to lowercase username and
            // password JSON fields.
            var login = await http.PostAsJsonAsync("api/v1/auth/login", new { username = "admin", password = "admin" });
            var body = JsonDocument.Parse(await login.Content.ReadAsStringAsync()).RootElement;
            // The test stops here unless the JSON response has success set to true. The same body
            // supplies the token below.
            Assert.True(body.GetProperty("success").GetBoolean());

            // The client uses a BasicHttpBinding with MTOM message encoding and addresses the user
            // management endpoint on the same port the REST API uses.
            var client = new ChannelFactory<IUserManagementClient>(new BasicHttpBinding { MessageEncoding = WSMessageEncoding.Mtom },
                new EndpointAddress($"http://127.0.0.1:{m_Port}/UserManagement/BasicHttpBinding_IUserManagementService")).CreateChannel();
            // The session token issued by the REST login is passed unchanged to the SOAP
            // operation.
            var allowance = client.GetUserAllowance(body.GetProperty("token").GetString());
            Assert.Equal(2, allowance.Allowed);
            Assert.False(allowance.IsLicensed);
        }

        [Fact]
        public async Task ActivationWithKeyIsRefusedAndCapStaysTwo()
        {
            var log = new List<string>();
            // The activator gets a fresh configuration holding only the key. Every message it
            // reports is appended to the local list through the log.Add callback.
            await new ServerLicenseActivator(new ServerConfiguration { LicenseKey = "ABC-123" }, log.Add).ActivateAsync();
            Assert.Contains(log, m => m.Contains("did not accept the key"));
            // MaxUsers and IsLicensed are read statically, so these checks see process-wide state
            // after the activation attempt.
            Assert.Equal(2, ServerLicenseState.MaxUsers);
            Assert.False(ServerLicenseState.IsLicensed);
        }
    }
}
