/*
 * Runs Host.Program.Main inside the test process three times: first with no catalog configured and
 * empty input, then with a catalog argument, ended by setting its private shutdown signal, and
 * finally as the server the whole collection shares, fed console lines through a blocking reader.
 * Private members of Program are reached by reflection. All console output goes into one
 * StringWriter, and WaitFor searches it from an offset, so a command only matches text written
 * after it was sent. Tests then talk to that server over REST with bearer tokens and over SOAP to
 * check setup, console commands, auth, licensing caps, uploads and file hosting.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Text.Json;
using Host;
using VideoCatalogService;
using Xunit;
using static System.Net.HttpStatusCode;
using static ZalnoNia.Tests.ServerHost.ServerHostFixture;

namespace ZalnoNia.Tests.ServerHost;

// Client-side contracts in the desktop client's namespaces.
[ServiceContract(Name = "IVideoCatalogService", Namespace = "http://catalog-service.example/2015")]
public interface ICatalogSoap { [OperationContract] HostingInfo GetHostingInfo(); }

/// <summary>
/// Soap&lt;T&gt; builds the endpoint address from this Name, so it must match the server's contract
/// name.
/// </summary>
[ServiceContract(Name = "IVideoCatalogUploadService", Namespace = "http://catalog-service.example/upload/2015")]
public interface IUploadSoap
{
    [OperationContract] UploadReply UploadFile(UploadMessage request);
    /// <summary>
    /// One-way: nothing comes back, so the test checks the stored file on disk instead.
    /// </summary>
    [OperationContract(IsOneWay = true)] void AcceptUploadedVideo(long upload_id, long video_id, string video_file_path);
    [OperationContract] long AcceptUploadedImage(long upload_id, long owner_video_id, string video_file_path);
}

[MessageContract(WrapperName = "ResponseFile")]
public class UploadMessage { [MessageHeader] public long byteStart, UploadID, Length; [MessageHeader] public string FileName; [MessageBodyMember] public Stream FileByteStream; }

[MessageContract(WrapperName = "ResponseStatus")]
public class UploadReply { [MessageHeader] public long UploadID; }

[ServiceContract(Name = "IUserAuthService", Namespace = "http://catalog-service.example/auth/2015")]
public interface IAuthSoap
{
    [OperationContract] AuthResult Authenticate(string username, string password);
    [OperationContract] bool IsAuthenticationRequired();
}

[ServiceContract(Name = "IUserManagementService", Namespace = "http://catalog-service.example/usermgmt/2015")]
public interface IUsersSoap
{
    [OperationContract] long CreateUser(string sessionToken, string username, string password, UserRole role);
    /// <summary>
    /// The test passes null for password and role when it only changes isActive.
    /// </summary>
    [OperationContract] bool UpdateUser(string sessionToken, long userId, string newPassword, int? newRole, bool? isActive);
    [OperationContract(IsOneWay = true)] void SetAuthenticationRequired(string sessionToken, bool required);
    /// <summary>
    /// The test expects null for a token that is not signed in.
    /// </summary>
    [OperationContract] UserAllowance GetUserAllowance(string sessionToken);
}

/// <summary>
/// ReadLine blocks in Take until a test adds a line, so Main's console loop waits for input instead
/// of reaching end of input; only ReadLine is overridden.
/// </summary>
sealed class FedInput : TextReader
{
    public readonly BlockingCollection<string> Lines = new();
    public override string ReadLine() => Lines.Take();
}

// Host.Program.Main in-process: no catalog + closed input (setup), closed input ended by the
// signal Ctrl+C sets, then the shared server fed console commands.
public class ServerHostFixture : IDisposable
{
    /// <summary>
    /// Main and the fields read below are private statics of Program.
    /// </summary>
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;
    /// <summary>
    /// Program is looked up by name in the assembly that holds ServerConfiguration.
    /// </summary>
    static readonly Type Program = typeof(ServerConfiguration).Assembly.GetType("Host.Program")!;
    /// <summary>
    /// A unique root per run keeps the catalogs, uploads and logs of different runs apart.
    /// </summary>
    public readonly string Root = Path.Combine(Path.GetTempPath(), "fvc-host-" + Guid.NewGuid().ToString("N"));
    public readonly int Port;
    public readonly HttpClient Http;
    /// <summary>
    /// Collects the output of all three Main runs; WaitFor offsets into it keep earlier runs from
    /// matching.
    /// </summary>
    readonly StringWriter m_Out = new();
    public readonly string AdminToken;
    /// <summary>
    /// m_Backup holds the user's config file, or null when none existed, so Restore can leave the
    /// file as it found it.
    /// </summary>
    readonly string m_ConfigPath = ServerConfiguration.GetConfigPath(), m_Backup;
    readonly TextWriter m_OldOut = Console.Out;
    readonly TextReader m_OldIn = Console.In;
    readonly FedInput m_In = new();
    /// <summary>
    /// Runs the shared server until Dispose sends quit.
    /// </summary>
    readonly Thread m_Main;

    // Console.Out wraps m_Out in a writer that locks itself on every write.
    public string Out { get { lock (Console.Out) return m_Out.ToString(); } }

    public ServerHostFixture()
    {
        // Port 0 yields a free port; the probe is stopped so the server can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        foreach (var d in new[] { "videos", "photos", "actors", "upload", "dest" })
            Directory.CreateDirectory(Root + "/" + d);
        // Read before any WriteConfig overwrites the file.
        m_Backup = File.Exists(m_ConfigPath) ? File.ReadAllText(m_ConfigPath) : null;
        Console.SetOut(m_Out);
        // In-process the entry assembly is the test host: name the app so its controllers are found.
        Environment.SetEnvironmentVariable("ASPNETCORE_APPLICATIONNAME", "Host");

        // An empty catalog with empty input: Main runs on this thread and has to return by itself,
        // leaving the setup prompt in the output.
        WriteConfig("");
        Console.SetIn(new StringReader(""));
        RunMain();

        WriteConfig(Root + "/other.vcat");   // args[0] wins over this
        // On its own thread because Main blocks until it is told to stop.
        var closed = new Thread(() => RunMain(Root + "/catalog.vcat"));
        closed.Start();
        // Once the server is up, the private m_ShutdownSignal is set, which is what Ctrl+C sets.
        WaitFor("Stop it with Ctrl+C");
        ((ManualResetEventSlim)Program.GetField("m_ShutdownSignal", Private)!.GetValue(null)!).Set();
        // If Main does not return within 20 s, the fixture fails.
        if (!closed.Join(20000)) throw new TimeoutException("The shutdown signal did not stop the server");
        // Output before this offset belongs to the first two runs, so only the third run's prompt
        // can satisfy the wait.
        int from = Out.Length;
        // The blocking reader is installed before Main starts so its console loop reads from it.
        Console.SetIn(m_In);
        m_Main = new Thread(() => RunMain(Root + "/catalog.vcat"));
        m_Main.Start();
        WaitFor("Write 'quit'", from);
        // The running server no longer needs the file, so the user's config is put back at once;
        // tests that save the config restore it again themselves.
        Restore();
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{Port}/api/v1/") };
        AdminToken = Login("admin", "admin");
        // All tests start with authentication required; tests that switch it off switch it back
        // on.
        Soap<IUsersSoap>("UserManagement").SetAuthenticationRequired(AdminToken, true);
    }

    /// <summary>
    /// Writes the config as raw XML elements; built-in file hosting is on for the /files and
    /// GetHostingInfo checks.
    /// </summary>
    void WriteConfig(string catalog) => File.WriteAllText(m_ConfigPath,
        $"<ServerConfiguration><CatalogFile>{catalog}</CatalogFile><VideoFileLocalRoot>{Root}/videos/</VideoFileLocalRoot>" +
        $"<PhotoFileLocalRoot>{Root}/photos/</PhotoFileLocalRoot><ActorPhotoFileLocalRoot>{Root}/actors/</ActorPhotoFileLocalRoot>" +
        $"<ServerUploadFolder>{Root}/upload/</ServerUploadFolder><VideoUploadDestination>{Root}/dest/</VideoUploadDestination>" +
        $"<NetworkPort>{Port}</NetworkPort><EnableBuiltInFileHosting>true</EnableBuiltInFileHosting></ServerConfiguration>");

    public void Restore()
    {
        // When no config existed before, the file is deleted rather than left behind.
        if (m_Backup != null) File.WriteAllText(m_ConfigPath, m_Backup); else File.Delete(m_ConfigPath);
    }

    /// <summary>
    /// The array is wrapped in an object array so Invoke passes it as Main's single string[]
    /// argument instead of spreading it as the parameter list.
    /// </summary>
    static void RunMain(params string[] args) => Program.GetMethod("Main", Private)!.Invoke(null, new object[] { args });

    public void WaitFor(string text, int from = 0)
    {
        // Polls every 100 ms and searches only from offset from; after 300 tries, about 30 s, it
        // throws with the whole output so the failure shows what the server printed.
        for (int i = 0; Out.IndexOf(text, from, StringComparison.Ordinal) < 0; i++, Thread.Sleep(100))
            if (i == 300) throw new TimeoutException("No '" + text + "' in:\n" + Out);
    }

    public void Command(string line, string expect)
    {
        // The length is taken before the line is queued, so only output written after the command
        // can match; with an empty expect IndexOf matches at from and the call returns at once.
        int from = Out.Length;
        m_In.Lines.Add(line);
        WaitFor(expect, from);
    }

    public T Soap<T>(string folder, TransferMode mode = TransferMode.Buffered) =>
        new ChannelFactory<T>(new BasicHttpBinding { MessageEncoding = WSMessageEncoding.Mtom, TransferMode = mode }, new EndpointAddress(
            $"http://127.0.0.1:{Port}/{folder}/BasicHttpBinding_{typeof(T).GetCustomAttribute<ServiceContractAttribute>()!.Name}")).CreateChannel();

    public string Login(string user, string password) =>
        Json(Http.PostAsJsonAsync("auth/login", new { username = user, password }).Result).GetProperty("token").GetString();

    public HttpResponseMessage Send(HttpMethod method, string path, string token, object body = null)
    {
        // Content that is already HttpContent, such as a multipart form, is sent as it is; any
        // other object is serialized as JSON, and null sends no body.
        var request = new HttpRequestMessage(method, path) { Content = body as HttpContent ?? (body == null ? null : JsonContent.Create(body)) };
        // A null or empty token sends no Authorization header, which is how the tests act as an
        // anonymous caller.
        if (!string.IsNullOrEmpty(token)) request.Headers.Authorization = new("Bearer", token);
        return Http.Send(request);
    }

    public static string Text(HttpResponseMessage reply) => reply.Content.ReadAsStringAsync().Result;
    public static JsonElement Json(HttpResponseMessage reply) => JsonDocument.Parse(Text(reply)).RootElement;

    public void Dispose()
    {
        // Marks where quit's output starts, so the check below only accepts "Closing server"
        // written after it.
        int from = Out.Length;
        m_In.Lines.Add("quit");
        bool stopped = m_Main.Join(30000);
        // An upload starts indexing: stop the indexer host it may have launched.
        var app = (Microsoft.AspNetCore.Builder.WebApplication)Program.GetField("m_WebApp", Private)!.GetValue(null);
        (app?.Services.GetService(typeof(Host.Services.VideoIndexingService)) as IDisposable)?.Dispose();
        // Console, environment and config are restored before the stop check can throw, so a
        // failed quit still leaves the process as it was.
        Console.SetIn(m_OldIn);
        Console.SetOut(m_OldOut);
        Environment.SetEnvironmentVariable("ASPNETCORE_APPLICATIONNAME", null);
        Restore();
        if (!stopped || !Out.Substring(from).Contains("Closing server"))
            throw new InvalidOperationException("quit did not stop the server");
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}

/// <summary>
/// Every class in this collection shares one fixture, and the collection never runs in parallel
/// with another one, because the fixture changes process-wide Console streams, an environment
/// variable and the config file.
/// </summary>
[CollectionDefinition("ServerHost", DisableParallelization = true)]
public class ServerHostCollection : ICollectionFixture<ServerHostFixture> { }

[Collection("ServerHost")]
public class ServerHostTests
{
    readonly ServerHostFixture m_Host;
    public ServerHostTests(ServerHostFixture host) { m_Host = host; }

    /// <summary>
    /// Most replies wrap their payload in a data property.
    /// </summary>
    JsonElement Data(HttpResponseMessage reply) => Json(reply).GetProperty("data");
    /// <summary>
    /// A token counts as signed in when auth/session reports isAuthenticated for it; an empty token
    /// asks anonymously.
    /// </summary>
    bool SignedIn(string token) => Json(Get("auth/session", token)).GetProperty("isAuthenticated").GetBoolean();
    /// <summary>
    /// A null token means the admin token; an empty string means no header at all.
    /// </summary>
    HttpResponseMessage Get(string path, string token = null) => m_Host.Send(HttpMethod.Get, path, token ?? m_Host.AdminToken);
    HttpResponseMessage Post(string path, object body, string token = null) => m_Host.Send(HttpMethod.Post, path, token ?? m_Host.AdminToken, body);
    /// <summary>
    /// The path under /clips/ is never created on disk, so only a catalog entry is made.
    /// </summary>
    long NewVideo(string title) => Data(Post("videos", new { path = "/clips/" + title, title })).GetProperty("id").GetInt64();

    [Fact]
    public void StartSetupAndClosedInput()
    {
        // The output holds all three runs: the setup prompt comes from the first, the shutdown
        // message from the Ctrl+C run.
        Assert.Contains("Please provide the path to your video catalog", m_Host.Out);
        Assert.Contains("Shutdown requested", m_Host.Out);
        // The catalog named in args exists while the one in the config was never created, so the
        // argument was used.
        Assert.True(File.Exists(m_Host.Root + "/catalog.vcat"));
        Assert.False(File.Exists(m_Host.Root + "/other.vcat"));
        Assert.Contains($"Server opened at : http://localhost:{m_Host.Port}/VideoCatalog/", m_Host.Out);
    }

    [Fact]
    public void ConsoleCommands()
    {
        m_Host.Command("logconsole on", "Console logging is ON");
        string log = m_Host.Root + "/server.log";
        m_Host.Command("logfile " + log, "Logging to file : " + log);
        // logfile without a file name ends file logging; the file keeps the line written when
        // logging started.
        m_Host.Command("logfile", "Ended filelogging");
        Assert.Contains("FileLogging started", File.ReadAllText(log));
        try
        {
            // An empty expect returns at once; the saved file is checked only after the next
            // command, help, has answered.
            m_Host.Command("save", "");
            m_Host.Command("help", "'logfile <file>' - log to file");
            Assert.Contains($"<NetworkPort>{m_Host.Port}</NetworkPort>", File.ReadAllText(ServerConfiguration.GetConfigPath()));
        }
        finally { m_Host.Restore(); }
    }

    [Fact]
    public void SoapEndpointsAnswerWcfClients()
    {
        var auth = m_Host.Soap<IAuthSoap>("UserAuth");
        // The fixture switched authentication on, so the auth service reports it as required.
        Assert.True(auth.IsAuthenticationRequired());
        Assert.False(auth.Authenticate("admin", "wrong").Success);
        var users = m_Host.Soap<IUsersSoap>("UserManagement");
        Assert.Null(users.GetUserAllowance("not-a-token"));
        // An admin session gets ServerLicenseState.MaxUsers as its user allowance.
        Assert.Equal(ServerLicenseState.MaxUsers, users.GetUserAllowance(auth.Authenticate("admin", "admin").SessionToken).Allowed);
        var hosting = m_Host.Soap<ICatalogSoap>("VideoCatalog").GetHostingInfo();
        Assert.True(hosting.BuiltInHostingEnabled);
        // Hosting URLs are built on localhost with the server's port.
        Assert.Equal($"http://localhost:{m_Host.Port}/files/videos/", hosting.VideoFilesUrl);

        var upload = m_Host.Soap<IUploadSoap>("VideoCatalogUpload", TransferMode.Streamed);
        // Each call stages a three-byte file and returns its upload id.
        long Upload(string name) => upload.UploadFile(new UploadMessage { FileName = name, Length = 3, FileByteStream = new MemoryStream(new byte[] { 1, 2, 3 }) }).UploadID;
        long video = NewVideo("soap.mp4");
        upload.AcceptUploadedVideo(Upload("soap.mp4"), video, "soap.mp4");
        // The accepted file is expected under the video root, named by the video's id.
        Assert.True(File.Exists($"{m_Host.Root}/videos/{video}.mp4"));
        Assert.True(upload.AcceptUploadedImage(Upload("cover.jpg"), video, "cover.jpg") > 0);
    }

    [Fact]
    public void EachRestControllerAnswers()
    {
        long actor = Data(Post("actors", new { firstName = "Ann" })).GetProperty("id").GetInt64();
        long video = NewVideo("rest.mp4");
        // One write for each REST controller, each with the least body it accepts.
        var writes = new (string, object)[] {
            ("tags", new { name = "beach" }), ("bins", new { label = "best" }), ("playlists", new { name = "mix" }),
            ("clips", new { videoId = video, startMs = 0, endMs = 1000 }), ($"videos/{video}/subtitles", new { startMs = 0, endMs = 500, text = "hi" }),
            ("archives", new { name = "disk 1" }), ("properties/meta", new { property = "camera", aspect = "make", value = "X" }),
            ("thumbnails", new { videoId = video, timeMs = 1000, imageData = new byte[] { 1 } }) };
        foreach (var (path, body) in writes)
            Assert.True(Post(path, body).IsSuccessStatusCode, path);
        foreach (var path in new[] { "stats", "classifications/labels", "thumbnails/search?search=x", "subtitles/search?search=hi", "apikeys", $"actors/{actor}" })
            Assert.True(Get(path).IsSuccessStatusCode, path);
        Assert.Equal("rest.mp4", Data(Get("videos?search=rest"))[0].GetProperty("title").GetString());
        long low = Data(Post("videos", new { path = "/clips/rated-low.mp4", title = "rated-low", rating = 1 })).GetProperty("id").GetInt64();
        Post("videos", new { path = "/clips/rated-high.mp4", title = "rated-high", rating = 5 });
        // Only the rating-1 video matches title "rated" with maxRating 2; the rating-5 one is
        // filtered out.
        Assert.Equal(new[] { low }, Data(Get("videos?title=rated&maxRating=2")).EnumerateArray().Select(v => v.GetProperty("id").GetInt64()));
        // Indexing is refused before anything is queued: 503 without the indexer host, else 404 (no file).
        bool indexer = File.Exists(AppContext.BaseDirectory + "ImgCapHost" + (OperatingSystem.IsWindows() ? ".exe" : ""));
        // The indexer host is looked for beside the test binaries, with .exe on Windows.
        Assert.Equal(indexer ? NotFound : ServiceUnavailable, Post($"videos/{video}/index", null).StatusCode);
    }

    [Fact]
    public void RestWritesLandWhereTheyAreReadBack()
    {
        long a = NewVideo("slips-a.mp4"), b = NewVideo("slips-b.mp4");
        // Creating a clip returns the bare id as data rather than an object.
        long clip = Data(Post("clips", new { videoId = a, startMs = 1000, endMs = 3000 })).GetInt64();
        Assert.Equal(a, Data(Get($"clips/{clip}")).GetProperty("videoFileID").GetInt64());

        long playlist = Data(Post("playlists", new { name = "slips" })).GetInt64();
        long second = Data(Post("clips", new { videoId = b, startMs = 0, endMs = 500 })).GetInt64();
        Assert.True(Post($"playlists/{playlist}/clips", new { clipId = clip }).IsSuccessStatusCode);
        // The first clip is added without an index, the second at index 5; reading index 5 must
        // then give the second clip.
        Assert.True(Post($"playlists/{playlist}/clips", new { clipId = second, index = 5 }).IsSuccessStatusCode);
        Assert.Equal(second, Data(Get($"playlists/{playlist}/clips/5")).GetProperty("id").GetInt64());
        Assert.True(m_Host.Send(HttpMethod.Delete, $"playlists/{playlist}/clips/5", m_Host.AdminToken).IsSuccessStatusCode);
        // After index 5 is deleted only the first clip remains.
        Assert.Equal(new[] { clip }, Data(Get($"playlists/{playlist}/clips")).EnumerateArray().Select(e => e.GetInt64()));

        long archive = Data(Post("archives", new { name = "shelf" })).GetInt64();
        Assert.Equal(archive, Data(Get($"archives/{archive}")).GetProperty("id").GetInt64());

        long actor = Data(Post("actors", new { firstName = "Tagged" })).GetProperty("id").GetInt64();
        Assert.True(Post($"actors/{actor}/tags", new { tags = "lead" }).IsSuccessStatusCode);
        // The id of the tag's first instance on the actor is the one deleted below.
        long instance = Data(Get($"actors/{actor}/tags"))[0].GetProperty("id").GetInt64();
        Assert.True(m_Host.Send(HttpMethod.Delete, $"actors/{actor}/tags/{instance}", m_Host.AdminToken).IsSuccessStatusCode);
        Assert.Empty(Data(Get($"actors/{actor}/tags")).EnumerateArray());

        // Two scenes of one video stay two; a search narrowed to a video returns only its scenes.
        long Scene(long video, int ms) => Data(Post("thumbnails", new { videoId = video, timeMs = ms, imageData = new byte[] { 1 } })).GetInt64();
        var scenes = new[] { Scene(a, 500), Scene(a, 1500), Scene(b, 500) };
        // Video a lists its two scenes; the one on b is not counted.
        Assert.Equal(2, Data(Get($"videos/{a}/thumbnails")).GetArrayLength());
        foreach (long scene in scenes)
            Assert.True(Post($"thumbnails/{scene}/tags", new { tags = "sunset" }).IsSuccessStatusCode);
        var found = Data(Get($"thumbnails/search?search=sunset&videoId={b}")).GetProperty("sceneThumbnails");
        // All three scenes carry the tag, but the videoId filter leaves only the one on b.
        Assert.Equal(new[] { b }, found.EnumerateArray().Select(t => t.GetProperty("videoFileID").GetInt64()));

        Assert.Equal(a, Data(Get($"videos/{a}/covers")).GetProperty("videoID").GetInt64());
    }

    [Fact]
    public void RestUploadAddsVideoAndImage()
    {
        // Staging folders left from before a restart are not reused.
        for (int stale = 1; stale <= 10; stale++)
            Directory.CreateDirectory($"{m_Host.Root}/upload/{stale}");
        var form = new MultipartFormDataContent { { new ByteArrayContent(new byte[] { 0, 0, 0, 24 }), "file", "holiday.mp4" } };
        // Staging folders 1 to 10 already exist, so the new upload id must be above 10.
        long upload = Json(Post("upload/video", form)).GetProperty("uploadId").GetInt64();
        Assert.True(upload > 10);
        var done = Data(Post($"upload/video/{upload}/complete", new { title = "Holiday" }));
        // Completing the upload moves the file to the video destination under its uploaded name.
        Assert.Equal(m_Host.Root + "/dest/holiday.mp4", done.GetProperty("filePath").GetString());
        long video = done.GetProperty("id").GetInt64();
        Assert.Equal("Holiday", Data(Get($"videos/{video}")).GetProperty("title").GetString());

        // The videoId form field ties the image to the video, which then lists exactly one image.
        var image = new MultipartFormDataContent { { new ByteArrayContent(new byte[] { 1 }), "file", "still.jpg" }, { new StringContent(video.ToString()), "videoId" } };
        Assert.True(Json(Post("upload/image", image)).GetProperty("uploadId").GetInt64() > 0);
        Assert.Single(Data(Get($"videos/{video}/images")).EnumerateArray());
    }

    [Fact]
    public void FileHostingNeedsTokenAndSwaggerIsServed()
    {
        // A file placed under the photos root is served at /files/photos/.
        File.WriteAllText(m_Host.Root + "/photos/a.jpg", "jpg");
        // An empty token sends no header, so only the token in the query decides access.
        Assert.Equal(Unauthorized, Get("/files/photos/a.jpg?token=bad", "").StatusCode);
        Assert.Equal("jpg", Text(Get("/files/photos/a.jpg?token=" + m_Host.AdminToken, "")));
        // Swagger UI and its JSON are served without a token.
        Assert.Equal(OK, Get("/api/docs/index.html", "").StatusCode);
        Assert.Contains("/api/v1/upload/video", Text(Get("/swagger/v1/swagger.json", "")));
    }

    [Fact]
    public void AuthRolesKeysAndCaps()
    {
        // Authentication on: /api refuses anonymous and unknown callers, except the auth routes
        // an anonymous caller needs; off, anonymous reads pass.
        Assert.Equal(Unauthorized, Get("videos", "").StatusCode);
        Assert.Equal(Unauthorized, Get("videos", "not-a-token").StatusCode);
        // The auth/required route answers anonymous callers.
        Assert.True(Json(Get("auth/required", "")).GetProperty("authenticationRequired").GetBoolean());
        Assert.False(SignedIn(""));
        var users = m_Host.Soap<IUsersSoap>("UserManagement");
        users.SetAuthenticationRequired(m_Host.AdminToken, false);
        // Authentication is switched back on in finally, so later tests still find it required.
        try { Assert.Equal(OK, Get("videos", "").StatusCode); }
        finally { users.SetAuthenticationRequired(m_Host.AdminToken, true); }
        // With authentication on again, an anonymous write is refused.
        Assert.Equal(Unauthorized, Post("actors", new { firstName = "No" }, "").StatusCode);


        // Unlicensed: admin + one more user, and two active API keys.
        long viewerId = users.CreateUser(m_Host.AdminToken, "viewer", "pw", UserRole.Viewer);
        // CreateUser returns the new id, above zero, or a CreateUserResult code such as the cap
        // below.
        Assert.True(viewerId > 0);
        Assert.Equal(CreateUserResult.LicenseLimitReached, users.CreateUser(m_Host.AdminToken, "third", "pw", UserRole.Viewer));
        // A deactivated account's slot is reused; reactivating it past the cap is refused.
        Assert.True(users.UpdateUser(m_Host.AdminToken, viewerId, null, null, false));
        long third = users.CreateUser(m_Host.AdminToken, "third", "pw", UserRole.Viewer);
        Assert.False(users.UpdateUser(m_Host.AdminToken, viewerId, null, null, true));
        // Deactivating the third user frees its slot, so the viewer can be reactivated.
        Assert.True(users.UpdateUser(m_Host.AdminToken, third, null, null, false) && users.UpdateUser(m_Host.AdminToken, viewerId, null, null, true));
        string viewer = m_Host.Login("viewer", "pw");
        Assert.Equal("Viewer", Json(Get("auth/session", viewer)).GetProperty("role").GetString());
        // A viewer may neither write nor manage API keys.
        Assert.Equal(Forbidden, Post("actors", new { firstName = "No" }, viewer).StatusCode);
        Assert.Equal(Forbidden, Get("apikeys", viewer).StatusCode);

        var key = Data(Post("apikeys", new { name = "editor key", role = "Editor" }));
        // The key's secret works as a bearer token with the role it was created with.
        string secret = key.GetProperty("key").GetString();
        Assert.True(Post("actors", new { firstName = "By key" }, secret).IsSuccessStatusCode);
        Assert.True(Post("apikeys", new { name = "second", expiresInDays = 1 }).IsSuccessStatusCode);
        // With two keys active, a third is refused.
        Assert.Equal(Forbidden, Post("apikeys", new { name = "over cap" }).StatusCode);

        Assert.True(m_Host.Send(HttpMethod.Delete, "apikeys/" + key.GetProperty("id").GetInt64(), m_Host.AdminToken).IsSuccessStatusCode);
        // Once its key is deleted, the secret is refused.
        Assert.Equal(Unauthorized, Post("actors", new { firstName = "Revoked" }, secret).StatusCode);
        // The catalog is reached in-process, which allows making a key whose expiry is already a
        // minute past.
        var catalog = (SQLiteVideoCatalog)VideoCatalogInstanceManager.GetVideoCatalog(VideoCatalogInstanceManager.GetOrCreateDefaultInstance());
        string expired = catalog.CreateApiKey(1, "old", UserRole.Admin, DateTime.UtcNow.AddMinutes(-1)).Key;
        Assert.False(SignedIn(expired));

        // After logout the viewer's token is no longer signed in.
        Assert.True(Post("auth/logout", null, viewer).IsSuccessStatusCode);
        Assert.False(SignedIn(viewer));
    }
}
