/*
 * Runs the transcription host inside the test process by invoking its assembly entry point on a
 * background thread with a chosen port, then calls it over net.tcp. The client-side service and
 * data contracts repeat the names and namespaces the serializer matches on. The fixture polls
 * GetVersion until the host answers and hands that working channel to every test. The tests check
 * the version string, and check that a missing or unreadable model yields no segments and exactly
 * one queued Error update.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace ZalnoNia.Tests
{
    // Client-side copy of the transcription host's contract, as a caller would declare it.
    [ServiceContract(Name = "ITranscriptionService")]
    public interface ITranscriptionClient
    {
        [OperationContract]
        TranscriptionSegmentDto[] TranscribeWav(string wavPath, string modelPath, string language);

        [OperationContract]
        TranscriptionUpdateDto[] GetUpdates();

        [OperationContract]
        string GetVersion();
    }

    /// <summary>
    /// DataContractSerializer matches types by contract name and namespace, so these strings must
    /// equal the host's for replies to deserialize.
    /// </summary>
    [DataContract(Name = "TranscriptionSegment", Namespace = "urn:zalralio:videoindexer:8f3e9a2c-4d1b-4c5e-9a7f-3b2c8d6e1a4f")]
    public class TranscriptionSegmentDto
    {
        /// <summary>
        /// Only Text is declared, so that is the only segment member the client reads.
        /// </summary>
        [DataMember] public string Text { get; set; }
    }

    [DataContract(Name = "TranscriptionUpdate", Namespace = "urn:zalralio:transcription:a1b2c3d4-e5f6-7890-abcd-ef0123456789")]
    public class TranscriptionUpdateDto
    {
        [DataMember] public string ErrorMessage { get; set; }
        [DataMember] public TranscriptionUpdateTypeDto Type { get; set; }
    }

    /// <summary>
    /// Enum values travel by member name, so Error and Transcription must match the host's enum
    /// member names.
    /// </summary>
    [DataContract(Name = "TranscriptionUpdateType", Namespace = "urn:zalralio:transcription:a1b2c3d4-e5f6-7890-abcd-ef0123456789")]
    public enum TranscriptionUpdateTypeDto { [EnumMember] Error, [EnumMember] Transcription }

    // Starts the host once through its own Main (which never returns) on a background thread.
    public class TranscriptionHostFixture
    {
        public ITranscriptionClient Client { get; }

        public TranscriptionHostFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The entry point is the host assembly's Main. Invoke takes an object array whose
            // single element is the string[] passed as Main's args.
            var main = typeof(TranscriptionHost.TranscriptionService).Assembly.EntryPoint;
            // A background thread does not keep the test process alive after the tests finish.
            new Thread(() => main.Invoke(null, new object[] { new[] { "/port=" + port } })) { IsBackground = true }.Start();

            // The binding uses no transport security, and the address must equal the path the host
            // listens on.
            var factory = new ChannelFactory<ITranscriptionClient>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress($"net.tcp://127.0.0.1:{port}/B7C3D1E2-8F4A-4D6B-9E5C-1A2B3C4D5E6F/Transcription/"));
            // Each attempt creates a new channel. A CommunicationException while i is below 60
            // aborts that channel and waits 500 ms, for up to 60 retries, about 30 seconds. On the
            // 61st attempt the filter no longer matches, so the exception escapes and the fixture
            // fails.
            for (int i = 0; ; i++)
            {
                var client = factory.CreateChannel();
                // The first channel whose GetVersion succeeds becomes the shared client, and the
                // constructor returns.
                try { client.GetVersion(); Client = client; return; }
                catch (CommunicationException) when (i < 60) { ((ICommunicationObject)client).Abort(); Thread.Sleep(500); }
            }
        }
    }

    public class TranscriptionHostTests : IClassFixture<TranscriptionHostFixture>
    {
        private readonly ITranscriptionClient m_Client;

        public TranscriptionHostTests(TranscriptionHostFixture fixture) => m_Client = fixture.Client;

        [Fact]
        public void GetVersion_OverNetTcp()
        {
            Assert.Equal("1.00", m_Client.GetVersion());
        }

        // A missing model is refused before Whisper is asked; an unreadable one fails inside Whisper.net's
        // native loader. Either way the call returns no segments and leaves the reason in the update queue.
        [Theory]
        [InlineData(false, "Whisper model file not found: ")]
        [InlineData(true, "Transcription error: ")]
        public void TranscribeWav_BadModel_ReturnsEmptyAndQueuesError(bool modelExists, string expected)
        {
            // The WAV is a temp file of zero-filled bytes.
            string wav = Path.GetTempFileName();
            File.WriteAllBytes(wav, new byte[1044]);
            // A GUID prefix makes a model path that does not exist unless the next line writes it.
            string model = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "-ggml-base.en.bin");
            // With modelExists the file exists but holds only zero bytes, so it exists yet cannot
            // be loaded.
            if (modelExists) File.WriteAllBytes(model, new byte[4096]);
            try
            {
                Assert.Empty(m_Client.TranscribeWav(wav, model, "auto"));
                // The predicate makes the assertion pass only if exactly one returned update is of
                // type Error. That update is then returned for the message check.
                var error = Assert.Single(m_Client.GetUpdates(), u => u.Type == TranscriptionUpdateTypeDto.Error);
                Assert.StartsWith(expected, error.ErrorMessage);
            }
            finally { File.Delete(wav); File.Delete(model); }
        }
    }
}
