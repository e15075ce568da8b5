namespace ZalnoNia.RemoteVideoIndexer {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class VideoIndexerClient : System.ServiceModel.DuplexClientBase<ZalnoNia.RemoteVideoIndexer.IVideoIndexer>, ZalnoNia.RemoteVideoIndexer.IVideoIndexer {
        
        public VideoIndexerClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public void BeginCapture(string movie_file, double save_single_image_offset, string encrypted, byte[] IV, string pw) {
            base.Channel.BeginCapture(movie_file, save_single_image_offset, encrypted, IV, pw);
        }
        
        public System.Threading.Tasks.Task BeginCaptureAsync(string movie_file, double save_single_image_offset, string encrypted, byte[] IV, string pw) {
            return base.Channel.BeginCaptureAsync(movie_file, save_single_image_offset, encrypted, IV, pw);
        }
        
        public long ExtractAudio(string movie_file, string out_audio_file) {
            return base.Channel.ExtractAudio(movie_file, out_audio_file);
        }
        
        public System.Threading.Tasks.Task<long> ExtractAudioAsync(string movie_file, string out_audio_file) {
            return base.Channel.ExtractAudioAsync(movie_file, out_audio_file);
        }
        
        public void Abort() {
            base.Channel.Abort();
        }
        
        public System.Threading.Tasks.Task AbortAsync() {
            return base.Channel.AbortAsync();
        }
        
        public void SetDebugFolder(string path) {
            base.Channel.SetDebugFolder(path);
        }
        
        public System.Threading.Tasks.Task SetDebugFolderAsync(string path) {
            return base.Channel.SetDebugFolderAsync(path);
        }
        
        public void SetDirectshowMerit(bool enable) {
            base.Channel.SetDirectshowMerit(enable);
        }
        
        public System.Threading.Tasks.Task SetDirectshowMeritAsync(bool enable) {
            return base.Channel.SetDirectshowMeritAsync(enable);
        }
        
        public void SetSamplePeriod(double start, double period) {
            base.Channel.SetSamplePeriod(start, period);
        }
        
        public System.Threading.Tasks.Task SetSamplePeriodAsync(double start, double period) {
            return base.Channel.SetSamplePeriodAsync(start, period);
        }
        
        public void SetSampleLimits(int least, int most) {
            base.Channel.SetSampleLimits(least, most);
        }
        
        public System.Threading.Tasks.Task SetSampleLimitsAsync(int least, int most) {
            return base.Channel.SetSampleLimitsAsync(least, most);
        }
        
        public void SetFilterPaths(string splitter, string decoder) {
            base.Channel.SetFilterPaths(splitter, decoder);
        }
        
        public System.Threading.Tasks.Task SetFilterPathsAsync(string splitter, string decoder) {
            return base.Channel.SetFilterPathsAsync(splitter, decoder);
        }
        
        public void SetBrawSourcePath(string brawSourcePath) {
            base.Channel.SetBrawSourcePath(brawSourcePath);
        }
        
        public System.Threading.Tasks.Task SetBrawSourcePathAsync(string brawSourcePath) {
            return base.Channel.SetBrawSourcePathAsync(brawSourcePath);
        }
        
        public void SetOutputFormat(int width, int height, string format) {
            base.Channel.SetOutputFormat(width, height, format);
        }
        
        public System.Threading.Tasks.Task SetOutputFormatAsync(int width, int height, string format) {
            return base.Channel.SetOutputFormatAsync(width, height, format);
        }
        
        public double GetLength() {
            return base.Channel.GetLength();
        }
        
        public System.Threading.Tasks.Task<double> GetLengthAsync() {
            return base.Channel.GetLengthAsync();
        }
        
        public string GetVersion() {
            return base.Channel.GetVersion();
        }
        
        public System.Threading.Tasks.Task<string> GetVersionAsync() {
            return base.Channel.GetVersionAsync();
        }
        
        public ZalnoNia.RemoteVideoIndexer.IndexerUpdate[] GetUpdates() {
            return base.Channel.GetUpdates();
        }
        
        public System.Threading.Tasks.Task<ZalnoNia.RemoteVideoIndexer.IndexerUpdate[]> GetUpdatesAsync() {
            return base.Channel.GetUpdatesAsync();
        }
        
        public ZalnoNia.RemoteVideoIndexer.VideoMetadataResult ExtractShellMetadata(string videoPath) {
            return base.Channel.ExtractShellMetadata(videoPath);
        }
        
        public System.Threading.Tasks.Task<ZalnoNia.RemoteVideoIndexer.VideoMetadataResult> ExtractShellMetadataAsync(string videoPath) {
            return base.Channel.ExtractShellMetadataAsync(videoPath);
        }
        
        public ZalnoNia.RemoteVideoIndexer.VideoMetadataResult ExtractXmpMetadata(string videoPath) {
            return base.Channel.ExtractXmpMetadata(videoPath);
        }
        
        public System.Threading.Tasks.Task<ZalnoNia.RemoteVideoIndexer.VideoMetadataResult> ExtractXmpMetadataAsync(string videoPath) {
            return base.Channel.ExtractXmpMetadataAsync(videoPath);
        }
        
        public ZalnoNia.RemoteVideoIndexer.VideoMetadataResult ExtractMediaInfoMetadata(string videoPath) {
            return base.Channel.ExtractMediaInfoMetadata(videoPath);
        }
        
        public System.Threading.Tasks.Task<ZalnoNia.RemoteVideoIndexer.VideoMetadataResult> ExtractMediaInfoMetadataAsync(string videoPath) {
            return base.Channel.ExtractMediaInfoMetadataAsync(videoPath);
        }
        
        public ZalnoNia.RemoteVideoIndexer.VideoMetadataResult ExtractAllMetadata(string videoPath) {
            return base.Channel.ExtractAllMetadata(videoPath);
        }
        
        public System.Threading.Tasks.Task<ZalnoNia.RemoteVideoIndexer.VideoMetadataResult> ExtractAllMetadataAsync(string videoPath) {
            return base.Channel.ExtractAllMetadataAsync(videoPath);
        }
        
        public ZalnoNia.RemoteVideoIndexer.VideoMetadataResult ExtractBrawMetadata(string videoPath) {
            return base.Channel.ExtractBrawMetadata(videoPath);
        }
        
        public System.Threading.Tasks.Task<ZalnoNia.RemoteVideoIndexer.VideoMetadataResult> ExtractBrawMetadataAsync(string videoPath) {
            return base.Channel.ExtractBrawMetadataAsync(videoPath);
        }
        
        public ZalnoNia.RemoteVideoIndexer.TranscriptionSegment[] TranscribeVideo(string videoPath, string modelPath, string language) {
            return base.Channel.TranscribeVideo(videoPath, modelPath, language);
        }
        
        public System.Threading.Tasks.Task<ZalnoNia.RemoteVideoIndexer.TranscriptionSegment[]> TranscribeVideoAsync(string videoPath, string modelPath, string language) {
            return base.Channel.TranscribeVideoAsync(videoPath, modelPath, language);
        }
    }
}
