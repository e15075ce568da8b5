/*
 * Starts the real server as a separate dotnet process on a temporary folder tree and its own
 * config, signs in over REST, and checks that indexing builds thumbnails and metadata for clips
 * made with ffmpeg. The fixture writes the shared config file, waits until the server has read it
 * and then puts the previous file back; when the output shows the server loaded another root, it
 * kills that process and tries again, up to three attempts. Indexing runs after the request
 * returns, so the tests poll the API until the preview image exists. Dispose sends quit on
 * standard input and kills any indexer host the server logged.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Host;
using Xunit;

namespace ZalnoNia.Tests
{
    /// <summary>
    /// The server run as `dotnet Host.dll` from the test output folder (ImgCapHost lies beside it) on a
    /// config of its own; similar-thumbnail removal is on.
    /// </summary>
    public class IndexingServerFixture : IDisposable
    {
        /// <summary>
        /// Every path written into the config lies under this folder, which Dispose deletes.
        /// </summary>
        public readonly string Root = Directory.CreateTempSubdirectory("fvc-index").FullName;
        public readonly HttpClient Http;
        /// <summary>
        /// Replaced on each start attempt; Output reads the current builder under its lock.
        /// </summary>
        StringBuilder m_Out;
        Process m_Server;

        public IndexingServerFixture()
        {
            foreach (var d in new[] { "videos", "photos", "actors", "upload", "dest" })
                Directory.CreateDirectory(Path.Combine(Root, d));
            // Binding port 0 yields a free port; the probe is stopped so the server can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // error receives any message from SaveConfig; it is not checked.
            string configPath = ServerConfiguration.GetConfigPath(), error = "";
            var config = new ServerConfiguration
            {
                CatalogFile = Path.Combine(Root, "catalog.vcat"), VideoFileLocalRoot = Root + "/videos/", PhotoFileLocalRoot = Root + "/photos/",
                ActorPhotoFileLocalRoot = Root + "/actors/", ServerUploadFolder = Root + "/upload/", VideoUploadDestination = Root + "/dest/",
                NetworkPort = port, RemoveSimilarThumbnails = true
            };
            // The config file is shared: when another server swapped it before this one read it, start again.
            for (int attempt = 1; ; attempt++)
            {
                // The file's prior contents, kept so they can be put back as soon as the server
                // has loaded the config.
                string backup = File.Exists(configPath) ? File.ReadAllText(configPath) : null;
                config.SaveConfig(configPath, ref error);
                // The handler captures this attempt's own builder, so late lines from a killed
                // attempt never land in the next one's output.
                var output = m_Out = new StringBuilder();
                m_Server = new Process { StartInfo = new ProcessStartInfo("dotnet", "Host.dll")
                    { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardInput = true, RedirectStandardOutput = true } };
                m_Server.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
                m_Server.Start();
                m_Server.BeginOutputReadLine();
                // The previous config is restored even if waiting throws, and only once the server
                // has logged that it is loading.
                try { WaitFor("Loading Server config"); }
                finally { if (backup != null) File.WriteAllText(configPath, backup); else File.Delete(configPath); }
                WaitFor("Write 'quit'");
                // The output names Root only when the server loaded this fixture's config, so any
                // other outcome counts as a lost race.
                if (Output.Contains(Root) && !m_Server.HasExited) break;
                // Kills the whole process tree; after the third attempt the assertion fails and
                // shows the output.
                m_Server.Kill(true);
                Assert.True(attempt < 3, Output);
            }

            // The base address ends in a slash, so relative paths such as auth/login are appended
            // to /api/v1/.
            Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/api/v1/") };
            var login = Json(Http.PostAsJsonAsync("auth/login", new { username = "admin", password = "admin" }).Result);
            // The bearer token from the default admin login is sent on every later request.
            Http.DefaultRequestHeaders.Authorization = new("Bearer", login.GetProperty("token").GetString());
        }

        public string Output { get { lock (m_Out) return m_Out.ToString(); } }

        void WaitFor(string text)
        {
            // Polls every 100 ms for at most 600 tries, about 60 s, and also stops when the server
            // exits; it never throws, so callers judge the output afterwards.
            for (int i = 0; i < 600 && !Output.Contains(text) && !m_Server.HasExited; i++) Thread.Sleep(100);
        }

        public static JsonElement Json(HttpResponseMessage reply) =>
            JsonDocument.Parse(reply.Content.ReadAsStringAsync().Result).RootElement;

        public void Dispose()
        {
            // Asks the server to quit through standard input; after 20 s without exit its process
            // tree is killed.
            m_Server.StandardInput.WriteLine("quit");
            if (!m_Server.WaitForExit(20000)) m_Server.Kill(true);
            // The server stops the indexer host it started; one it could not stop is killed by the id it logged.
            foreach (Match started in Regex.Matches(Output, @"ImgCapHost process started, PID: (\d+)"))
                try { Process.GetProcessById(int.Parse(started.Groups[1].Value)).Kill(); } catch (ArgumentException) { }
            // An IOException, for instance from a file still held open, leaves the folder in
            // place.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    public class IndexingTests : IClassFixture<IndexingServerFixture>
    {
        readonly IndexingServerFixture m_Server;
        public IndexingTests(IndexingServerFixture server) { m_Server = server; }

        HttpResponseMessage Get(string path) => m_Server.Http.GetAsync(path).Result;
        JsonElement Data(HttpResponseMessage reply) => IndexingServerFixture.Json(reply).GetProperty("data");

        /// <summary>
        /// Builds a 3 s, 320x240, 10 fps test pattern under Root; ffmpeg must be on the PATH and -y
        /// overwrites a file left by an earlier run.
        /// </summary>
        string MakeVideo(string name)
        {
            string path = Path.Combine(m_Server.Root, name);
            var ffmpeg = Process.Start("ffmpeg", $"-y -loglevel error -f lavfi -i testsrc=duration=3:size=320x240:rate=10 -pix_fmt yuv420p \"{path}\"");
            Assert.True(ffmpeg.WaitForExit(60000) && ffmpeg.ExitCode == 0);
            return path;
        }

        /// <summary>The preview image is set last, once thumbnails, metadata and similar removal are done.</summary>
        void AssertIndexed(long id)
        {
            // Polls every 500 ms for up to 120 tries, about 60 s; the reads below run even when
            // the image never appears, so they are the ones that fail.
            for (int i = 0; i < 120 && Get($"videos/{id}/image").StatusCode != HttpStatusCode.OK; i++) Thread.Sleep(500);
            var video = Data(Get($"videos/{id}"));
            // 3.0 follows from duration=3 in the ffmpeg source.
            Assert.Equal(3.0, video.GetProperty("lengthSeconds").GetDouble());
            Assert.True(video.GetProperty("fileSize").GetInt64() > 0);
            Assert.NotEmpty(Data(Get($"videos/{id}/properties")).EnumerateArray());
            // Five samples (the minimum) of a 3 s clip; near-identical test-pattern frames are removed, the first stays.
            var thumbnails = IndexingServerFixture.Json(Get($"videos/{id}/thumbnails?includeImageData=true"));
            // From five samples at least one is removed and the first is kept, so the total lies
            // between 1 and 4.
            Assert.InRange(thumbnails.GetProperty("total").GetInt32(), 1, 4);
            var first = thumbnails.GetProperty("data")[0];
            // 320 is the width given in size=320x240.
            Assert.Equal(320, first.GetProperty("width").GetInt32());
            // The image data comes back base64-encoded when includeImageData is set; its first
            // byte must be 0xFF.
            Assert.Equal(0xFF, first.GetProperty("image").GetBytesFromBase64()[0]);
        }

        [Fact]
        public void RestIndexMakesThumbnailsAndMetadata()
        {
            // The file is created under the videos root before it is registered; 202 Accepted
            // means the indexing was queued and goes on after the reply.
            long id = Data(m_Server.Http.PostAsJsonAsync("videos", new { path = MakeVideo("videos/pattern.mp4") }).Result).GetProperty("id").GetInt64();
            var reply = m_Server.Http.PostAsync($"videos/{id}/index", null).Result;
            Assert.Equal(HttpStatusCode.Accepted, reply.StatusCode);
            AssertIndexed(id);
        }

        [Fact]
        public void CompletedUploadIsIndexed()
        {
            // Uploads the generated clip as a multipart form; completing the upload returns the
            // new video's id, which must then index like any other.
            var form = new MultipartFormDataContent { { new ByteArrayContent(File.ReadAllBytes(MakeVideo("upload.mp4"))), "file", "upload.mp4" } };
            long upload = IndexingServerFixture.Json(m_Server.Http.PostAsync("upload/video", form).Result).GetProperty("uploadId").GetInt64();
            AssertIndexed(Data(m_Server.Http.PostAsJsonAsync($"upload/video/{upload}/complete", new { title = "Up" }).Result).GetProperty("id").GetInt64());
        }

        [Fact]
        public void MissingFileIsNotIndexed()
        {
            // Registers a path that was never created, so the index request is refused with 404
            // and that error text.
            long id = Data(m_Server.Http.PostAsJsonAsync("videos", new { path = Path.Combine(m_Server.Root, "videos/gone.mp4") }).Result).GetProperty("id").GetInt64();
            var reply = m_Server.Http.PostAsync($"videos/{id}/index", null).Result;
            Assert.Equal(HttpStatusCode.NotFound, reply.StatusCode);
            Assert.Equal("Video file not found on server", IndexingServerFixture.Json(reply).GetProperty("error").GetString());
        }
    }
}
