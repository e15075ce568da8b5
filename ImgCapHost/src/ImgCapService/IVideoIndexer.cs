/*
 * Declares the video indexer's service contract and the data it exchanges. BeginCapture samples
 * frames and queues IndexerUpdate records, which the client then drains by polling GetUpdates.
 * ExtractAudio, TranscribeVideo and the metadata calls return their results directly. The Set
 * operations are one-way and store settings that a later BeginCapture reads, so a client sends
 * them first.
 */
using System;
using System.Runtime.Serialization;

namespace ImgCapService
{
    #region Data Contracts

    /// <summary>
    /// Every type below shares the namespace of the client copy (005 RemoteVideoIndexer), so a
    /// client of either contract binds; a type in another namespace arrives with default values.
    /// </summary>
    [DataContract(Namespace = "urn:zalralio:videoindexer:8f3e9a2c-4d1b-4c5e-9a7f-3b2c8d6e1a4f")]
    public enum UpdateType : int
    {
        [EnumMember]
        Error = 0,

        /// <summary>
        /// Progress counts the samples taken so far and MaxProgress is the total sample count; one
        /// Progress update follows each NewImage.
        /// </summary>
        [EnumMember]
        Progress = 1,

        [EnumMember]
        FrameData = 2,

        [EnumMember]
        Thumbnail = 3,

        [EnumMember]
        AudioExtraction = 4,

        [EnumMember]
        Transcription = 5,

        /// <summary>
        /// A sampled frame, encoded in the output format (ImageData), at Width x Height.
        /// </summary>
        [EnumMember]
        NewImage = 6,
    }

    /// <summary>
    /// Queued by the indexer and drained by GetUpdates, in the order they were added.
    /// </summary>
    [DataContract(Namespace = "urn:zalralio:videoindexer:8f3e9a2c-4d1b-4c5e-9a7f-3b2c8d6e1a4f")]
    public class IndexerUpdate
    {
        [DataMember]
        public UpdateType Type { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public int Progress { get; set; }

        [DataMember]
        public int MaxProgress { get; set; }

        /// <summary>
        /// Sample time multiplied by the average frame rate, rounded; for example, 30 s at 25 fps
        /// gives 750. When there is no usable rate, the sample's index is used instead.
        /// </summary>
        [DataMember]
        public int FrameNo { get; set; }

        [DataMember]
        public double SampleTime { get; set; }

        [DataMember]
        public byte[] ImageData { get; set; }

        /// <summary>
        /// Read from the encoded image's header, so it stays 0 when neither a PNG IHDR nor a JPEG
        /// SOF marker is found.
        /// </summary>
        [DataMember]
        public int Width { get; set; }

        [DataMember]
        public int Height { get; set; }

        [DataMember]
        public int Size { get; set; }

        [DataMember]
        public int Stride { get; set; }

        /// <summary>
        /// Set to 24 on every NewImage, whatever the output format is.
        /// </summary>
        [DataMember]
        public int Bits { get; set; }
    }

    [DataContract(Namespace = "urn:zalralio:videoindexer:8f3e9a2c-4d1b-4c5e-9a7f-3b2c8d6e1a4f")]
    public class VideoMetadataProperty
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string Category { get; set; }

        /// <summary>
        /// Only XMP properties carry an XML namespace URI here; properties from ffprobe tags and
        /// streams leave it null.
        /// </summary>
        [DataMember]
        public string Namespace { get; set; }
    }

    [DataContract(Namespace = "urn:zalralio:videoindexer:8f3e9a2c-4d1b-4c5e-9a7f-3b2c8d6e1a4f")]
    public class VideoMetadataResult
    {
        /// <summary>
        /// False only when the file is missing or probing throws; a file without XMP still
        /// succeeds.
        /// </summary>
        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int Rating { get; set; }

        /// <summary>
        /// ExtractMediaInfoMetadata leaves this null. ExtractAllMetadata merges tag keywords with
        /// dc:subject items and drops duplicates.
        /// </summary>
        [DataMember]
        public string[] Keywords { get; set; }

        [DataMember]
        public VideoMetadataProperty[] Properties { get; set; }
    }

    [DataContract(Namespace = "urn:zalralio:videoindexer:8f3e9a2c-4d1b-4c5e-9a7f-3b2c8d6e1a4f")]
    public class TranscriptionSegment
    {
        [DataMember]
        public double Start { get; set; }

        [DataMember]
        public double End { get; set; }

        [DataMember]
        public string Text { get; set; }
    }

    #endregion

    /// <summary>
    /// Name and namespace are the defaults (IVideoIndexer, http://tempuri.org/), as in the client
    /// copy; the setters are one-way there, so they are one-way here.
    /// </summary>
    [System.ServiceModel.ServiceContract]
    public interface IVideoIndexer
    {
        [System.ServiceModel.OperationContract]
        void BeginCapture(string movie_file, double save_single_image_offset, string encrypted, byte[] IV, string pw);

        [System.ServiceModel.OperationContract]
        long ExtractAudio(string movie_file, string out_audio_file);

        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void Abort();

        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void SetDebugFolder(string path);

        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void SetDirectshowMerit(bool enable);

        /// <summary>
        /// Example with length 60, start 0 and period 30: the count is 2, which is below the
        /// default least of 5, so 5 samples are taken 12 s apart, at 0, 12, 24, 36 and 48.
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void SetSamplePeriod(double start, double period);

        /// <summary>
        /// Example with a 3600 s video and a period of 30: the count is 120, which is above a most
        /// of 30, so 30 samples are taken 120 s apart.
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void SetSampleLimits(int least, int most);

        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void SetFilterPaths(string splitter, string decoder);

        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void SetBrawSourcePath(string brawSourcePath);

        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void SetOutputFormat(int width, int height, string format);

        [System.ServiceModel.OperationContract]
        double GetLength();

        [System.ServiceModel.OperationContract]
        string GetVersion();

        /// <summary>
        /// Returns and removes everything queued so far, oldest first, so a second call made right
        /// after returns an empty array. BeginCapture clears the queue, so any updates that were
        /// never polled are lost.
        /// </summary>
        [System.ServiceModel.OperationContract]
        IndexerUpdate[] GetUpdates();

        [System.ServiceModel.OperationContract]
        VideoMetadataResult ExtractShellMetadata(string videoPath);

        [System.ServiceModel.OperationContract]
        VideoMetadataResult ExtractXmpMetadata(string videoPath);

        [System.ServiceModel.OperationContract]
        VideoMetadataResult ExtractMediaInfoMetadata(string videoPath);

        [System.ServiceModel.OperationContract]
        VideoMetadataResult ExtractAllMetadata(string videoPath);

        [System.ServiceModel.OperationContract]
        VideoMetadataResult ExtractBrawMetadata(string videoPath);

        [System.ServiceModel.OperationContract]
        TranscriptionSegment[] TranscribeVideo(string videoPath, string modelPath, string language);
    }
}
