namespace ZalnoNia.RemoteVideoIndexer {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="RemoteVideoIndexer.IVideoIndexer")]
    public interface IVideoIndexer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/BeginCapture", ReplyAction="http://tempuri.org/IVideoIndexer/BeginCaptureResponse")]
        void BeginCapture(string movie_file, double save_single_image_offset, string encrypted, byte[] IV, string pw);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/BeginCapture", ReplyAction="http://tempuri.org/IVideoIndexer/BeginCaptureResponse")]
        System.Threading.Tasks.Task BeginCaptureAsync(string movie_file, double save_single_image_offset, string encrypted, byte[] IV, string pw);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/ExtractAudio", ReplyAction="http://tempuri.org/IVideoIndexer/ExtractAudioResponse")]
        long ExtractAudio(string movie_file, string out_audio_file);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/ExtractAudio", ReplyAction="http://tempuri.org/IVideoIndexer/ExtractAudioResponse")]
        System.Threading.Tasks.Task<long> ExtractAudioAsync(string movie_file, string out_audio_file);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/Abort")]
        void Abort();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/Abort")]
        System.Threading.Tasks.Task AbortAsync();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/SetDebugFolder")]
        void SetDebugFolder(string path);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/SetDebugFolder")]
        System.Threading.Tasks.Task SetDebugFolderAsync(string path);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/SetDirectshowMerit")]
        void SetDirectshowMerit(bool enable);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/SetDirectshowMerit")]
        System.Threading.Tasks.Task SetDirectshowMeritAsync(bool enable);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/SetSamplePeriod")]
        void SetSamplePeriod(double start, double period);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/SetSamplePeriod")]
        System.Threading.Tasks.Task SetSamplePeriodAsync(double start, double period);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/SetSampleLimits")]
        void SetSampleLimits(int least, int most);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/SetSampleLimits")]
        System.Threading.Tasks.Task SetSampleLimitsAsync(int least, int most);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/SetFilterPaths")]
        void SetFilterPaths(string splitter, string decoder);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/SetFilterPaths")]
        System.Threading.Tasks.Task SetFilterPathsAsync(string splitter, string decoder);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/SetBrawSourcePath")]
        void SetBrawSourcePath(string brawSourcePath);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/SetBrawSourcePath")]
        System.Threading.Tasks.Task SetBrawSourcePathAsync(string brawSourcePath);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/SetOutputFormat")]
        void SetOutputFormat(int width, int height, string format);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/SetOutputFormat")]
        System.Threading.Tasks.Task SetOutputFormatAsync(int width, int height, string format);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/GetLength", ReplyAction="http://tempuri.org/IVideoIndexer/GetLengthResponse")]
        double GetLength();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/GetLength", ReplyAction="http://tempuri.org/IVideoIndexer/GetLengthResponse")]
        System.Threading.Tasks.Task<double> GetLengthAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/GetVersion", ReplyAction="http://tempuri.org/IVideoIndexer/GetVersionResponse")]
        string GetVersion();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/GetVersion", ReplyAction="http://tempuri.org/IVideoIndexer/GetVersionResponse")]
        System.Threading.Tasks.Task<string> GetVersionAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/GetUpdates", ReplyAction="http://tempuri.org/IVideoIndexer/GetUpdatesResponse")]
        IndexerUpdate[] GetUpdates();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/GetUpdates", ReplyAction="http://tempuri.org/IVideoIndexer/GetUpdatesResponse")]
        System.Threading.Tasks.Task<IndexerUpdate[]> GetUpdatesAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/ExtractShellMetadata", ReplyAction="http://tempuri.org/IVideoIndexer/ExtractShellMetadataResponse")]
        VideoMetadataResult ExtractShellMetadata(string videoPath);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/ExtractShellMetadata", ReplyAction="http://tempuri.org/IVideoIndexer/ExtractShellMetadataResponse")]
        System.Threading.Tasks.Task<VideoMetadataResult> ExtractShellMetadataAsync(string videoPath);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/ExtractXmpMetadata", ReplyAction="http://tempuri.org/IVideoIndexer/ExtractXmpMetadataResponse")]
        VideoMetadataResult ExtractXmpMetadata(string videoPath);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/ExtractXmpMetadata", ReplyAction="http://tempuri.org/IVideoIndexer/ExtractXmpMetadataResponse")]
        System.Threading.Tasks.Task<VideoMetadataResult> ExtractXmpMetadataAsync(string videoPath);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/ExtractMediaInfoMetadata", ReplyAction="http://tempuri.org/IVideoIndexer/ExtractMediaInfoMetadataResponse")]
        VideoMetadataResult ExtractMediaInfoMetadata(string videoPath);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/ExtractMediaInfoMetadata", ReplyAction="http://tempuri.org/IVideoIndexer/ExtractMediaInfoMetadataResponse")]
        System.Threading.Tasks.Task<VideoMetadataResult> ExtractMediaInfoMetadataAsync(string videoPath);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/ExtractAllMetadata", ReplyAction="http://tempuri.org/IVideoIndexer/ExtractAllMetadataResponse")]
        VideoMetadataResult ExtractAllMetadata(string videoPath);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/ExtractAllMetadata", ReplyAction="http://tempuri.org/IVideoIndexer/ExtractAllMetadataResponse")]
        System.Threading.Tasks.Task<VideoMetadataResult> ExtractAllMetadataAsync(string videoPath);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/ExtractBrawMetadata", ReplyAction="http://tempuri.org/IVideoIndexer/ExtractBrawMetadataResponse")]
        VideoMetadataResult ExtractBrawMetadata(string videoPath);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/ExtractBrawMetadata", ReplyAction="http://tempuri.org/IVideoIndexer/ExtractBrawMetadataResponse")]
        System.Threading.Tasks.Task<VideoMetadataResult> ExtractBrawMetadataAsync(string videoPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/TranscribeVideo", ReplyAction="http://tempuri.org/IVideoIndexer/TranscribeVideoResponse")]
        TranscriptionSegment[] TranscribeVideo(string videoPath, string modelPath, string language);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVideoIndexer/TranscribeVideo", ReplyAction="http://tempuri.org/IVideoIndexer/TranscribeVideoResponse")]
        System.Threading.Tasks.Task<TranscriptionSegment[]> TranscribeVideoAsync(string videoPath, string modelPath, string language);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IVideoIndexerCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/OnErrorCallback")]
        void OnErrorCallback(string message);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/OnProgressCallback")]
        void OnProgressCallback(int current, int max);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/OnFrameData")]
        void OnFrameData(int frame_no, double sample_time, byte[] pixels, int width, int height, int size, int stride, int bits, int progress, int max_progress);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVideoIndexer/OnThumbnail")]
        void OnThumbnail(int frame_no, double sample_time, byte[] image, int width, int height);
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="urn:zalralio:videoindexer:8f3e9a2c-4d1b-4c5e-9a7f-3b2c8d6e1a4f")]
    public enum UpdateType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Progress = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FrameData = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Thumbnail = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AudioExtraction = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Transcription = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NewImage = 6,
    }
}
