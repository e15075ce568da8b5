using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using FFMpegCore;

namespace ImgCapService
{
    /// <summary>
    /// The indexer hosted by ImgCapHost (one DI singleton, so the settings below persist between
    /// calls until the host is restarted). Frames, audio and metadata are read through FFMpegCore
    /// with the system's ffmpeg/ffprobe; the DirectShow filter and merit settings of the Windows
    /// build are kept as given but have nothing to drive here.
    /// </summary>
    public class VideoIndexer : IVideoIndexer
    {
        private readonly object m_UpdateLock = new object();
        private readonly List<IndexerUpdate> m_PendingUpdates = new List<IndexerUpdate>();

        private double m_SampleStart = 0.0;
        private double m_SamplePeriod = 30.0;
        private int m_Least = 5;
        private int m_Most = 30;
        private int m_OutputWidth = 320;
        private int m_OutputHeight = -1;
        private string m_OutputFormat = "jpg";
        private string m_DebugFolder;
        private bool m_UseDirectshowMerit;
        private string m_SplitterPath;
        private string m_DecoderPath;
        private string m_BrawSourcePath;
        private double m_Length;
        private volatile bool m_Abort;

        public string GetVersion()
        {
            return "1.00";
        }

        #region Settings

        public void SetDebugFolder(string path)
        {
            m_DebugFolder = path;
        }

        public void SetDirectshowMerit(bool enable)
        {
            m_UseDirectshowMerit = enable;
        }

        public void SetFilterPaths(string splitter, string decoder)
        {
            m_SplitterPath = splitter;
            m_DecoderPath = decoder;
        }

        public void SetBrawSourcePath(string brawSourcePath)
        {
            m_BrawSourcePath = brawSourcePath;
        }

        public void SetSamplePeriod(double start, double period)
        {
            m_SampleStart = start;
            m_SamplePeriod = period;
        }

        public void SetSampleLimits(int least, int most)
        {
            m_Least = least;
            m_Most = most;
        }

        /// <summary>
        /// A width or height of zero or below keeps the aspect ratio (no scaling when both are).
        /// "png" gives PNG images; anything else JPEG.
        /// </summary>
        public void SetOutputFormat(int width, int height, string format)
        {
            m_OutputWidth = width;
            m_OutputHeight = height;
            m_OutputFormat = string.IsNullOrEmpty(format) ? "jpg" : format.TrimStart('.').ToLowerInvariant();
        }

        #endregion

        #region Capture

        /// <summary>
        /// Blocks until every sample is taken or Abort is called. Nothing is thrown: images,
        /// progress and errors are queued for GetUpdates. A non-negative offset takes one image
        /// there; otherwise samples follow the period and limits. The encrypted/IV/pw source of the
        /// Windows build (a virtual file) is not read here.
        /// </summary>
        public void BeginCapture(string movie_file, double save_single_image_offset, string encrypted, byte[] IV, string pw)
        {
            lock (m_UpdateLock)
            {
                // A new capture discards anything not yet polled from the previous one.
                m_PendingUpdates.Clear();
            }
            m_Abort = false;
            m_Length = 0;
            Console.WriteLine("BeginCapture: " + movie_file);

            try
            {
                if (!File.Exists(movie_file))
                {
                    AddError("File not found: " + movie_file);
                    return;
                }

                IMediaAnalysis info = FFProbe.Analyse(movie_file);
                m_Length = info.Duration.TotalSeconds;
                VideoStream video = info.PrimaryVideoStream;
                if (video == null)
                {
                    AddError("No video stream in " + movie_file);
                    return;
                }

                double fps = video.AverageFrameRate > 0 ? video.AverageFrameRate : video.RealFrameRate;
                List<double> times = GetSampleTimes(m_Length, save_single_image_offset);
                for (int i = 0; i < times.Count && !m_Abort; i++)
                {
                    string error;
                    byte[] image = CaptureFrame(movie_file, times[i], out error);
                    if (image == null)
                    {
                        AddError($"Capture Error at {times[i].ToString("0.###", CultureInfo.InvariantCulture)}s: {error}");
                        continue;
                    }

                    int width, height;
                    GetImageSize(image, out width, out height);
                    AddUpdate(new IndexerUpdate
                    {
                        Type = UpdateType.NewImage,
                        FrameNo = fps > 0 && !double.IsInfinity(fps) ? (int)Math.Round(times[i] * fps) : i,
                        SampleTime = times[i],
                        ImageData = image,
                        Width = width,
                        Height = height,
                        Size = image.Length,
                        Bits = 24,
                        Progress = i + 1,
                        MaxProgress = times.Count
                    });
                    AddUpdate(new IndexerUpdate { Type = UpdateType.Progress, Progress = i + 1, MaxProgress = times.Count });
                }
                Console.WriteLine($"BeginCapture: done, {times.Count} samples, length {m_Length}s" + (m_Abort ? " (aborted)" : ""));
            }
            catch (Exception ex)
            {
                AddError("Capture Error " + ex.Message);
            }
        }

        /// <summary>
        /// Samples start at the sample start (0 when it lies past the end) and are one period
        /// apart; when that gives fewer than least or more than most (most of 0 or below: no
        /// limit), the count is clamped and the span shared out evenly.
        /// </summary>
        private List<double> GetSampleTimes(double length, double single_offset)
        {
            var times = new List<double>();
            if (single_offset >= 0)
            {
                times.Add(single_offset);
                return times;
            }

            double start = m_SampleStart > 0 && m_SampleStart < length ? m_SampleStart : 0;
            double span = length - start;
            if (span <= 0)
            {
                times.Add(start);
                return times;
            }

            double period = m_SamplePeriod;
            int count = period > 0 ? (int)Math.Ceiling(span / period) : 1;
            int wanted = Math.Max(count, m_Least);
            if (m_Most > 0 && wanted > m_Most) wanted = m_Most;
            if (wanted < 1) wanted = 1;
            if (wanted != count || period <= 0) period = span / wanted;

            for (int i = 0; i < wanted; i++)
            {
                times.Add(start + i * period);
            }
            return times;
        }

        /// <summary>
        /// One frame at the given time, scaled to the output size and encoded in the output format;
        /// null (with the reason) when ffmpeg gives no image.
        /// </summary>
        private byte[] CaptureFrame(string movie_file, double time, out string error)
        {
            error = null;
            string temp = Path.Combine(Path.GetTempPath(), "imgcap_" + Guid.NewGuid().ToString("N") + (m_OutputFormat == "png" ? ".png" : ".jpg"));
            try
            {
                FFMpegResult result = FFMpegArguments
                    .FromFileInput(movie_file, false, o => o.WithStartTime(TimeSpan.FromSeconds(time)))
                    .OutputToFile(temp, true, o =>
                    {
                        o.WithFrameCount(1).WithCustomArgument("-an -sn -update 1" + (m_OutputFormat == "png" ? "" : " -q:v 3"));
                        if (m_OutputWidth > 0 || m_OutputHeight > 0)
                            o.WithVideoFilters(f => f.Scale(m_OutputWidth > 0 ? m_OutputWidth : -2, m_OutputHeight > 0 ? m_OutputHeight : -2));
                    })
                    .ProcessSynchronously(false);

                if (File.Exists(temp) && new FileInfo(temp).Length > 0)
                    return File.ReadAllBytes(temp);

                error = result.Success ? "no frame at this time" : result.StandardError.LastOrDefault(l => !string.IsNullOrWhiteSpace(l)) ?? ("ffmpeg exit code " + result.ExitCode);
                return null;
            }
            finally
            {
                try { File.Delete(temp); } catch { }
            }
        }

        /// <summary>
        /// Reads the pixel size from a JPEG (first SOF marker) or PNG (IHDR) header.
        /// </summary>
        private static void GetImageSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data.Length > 24 && data[0] == 0x89 && data[1] == (byte)'P')
            {
                width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
                return;
            }

            int i = 2;
            while (i + 8 < data.Length)
            {
                if (data[i] != 0xFF) { i++; continue; }
                byte marker = data[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = data[i + 5] << 8 | data[i + 6];
                    width = data[i + 7] << 8 | data[i + 8];
                    return;
                }
                i += 2 + (data[i + 2] << 8 | data[i + 3]);
            }
        }

        public void Abort()
        {
            Console.WriteLine("Abort");
            m_Abort = true;
        }

        /// <summary>
        /// Length in seconds of the last video passed to BeginCapture (0 before one, or when it
        /// could not be read).
        /// </summary>
        public double GetLength()
        {
            return m_Length;
        }

        public IndexerUpdate[] GetUpdates()
        {
            lock (m_UpdateLock)
            {
                var updates = m_PendingUpdates.ToArray();
                m_PendingUpdates.Clear();
                return updates;
            }
        }

        private void AddUpdate(IndexerUpdate update)
        {
            lock (m_UpdateLock)
            {
                m_PendingUpdates.Add(update);
            }
        }

        private void AddError(string message)
        {
            Console.WriteLine("ERROR: " + message);
            AddUpdate(new IndexerUpdate { Type = UpdateType.Error, ErrorMessage = message });
        }

        #endregion

        #region Audio and transcription

        /// <summary>
        /// Writes the sound track as a 16 kHz mono 16-bit PCM WAV, as Whisper takes it. Returns the
        /// size in bytes of the written file, or -1 (with an Error update) when there is none.
        /// </summary>
        public long ExtractAudio(string movie_file, string out_audio_file)
        {
            Console.WriteLine("ExtractAudio: " + movie_file + " -> " + out_audio_file);
            AddUpdate(new IndexerUpdate { Type = UpdateType.AudioExtraction, Progress = 0, MaxProgress = 100 });
            try
            {
                if (!File.Exists(movie_file))
                {
                    AddError("File not found: " + movie_file);
                    return -1;
                }

                FFMpegResult result = FFMpegArguments
                    .FromFileInput(movie_file)
                    .OutputToFile(out_audio_file, true, o => o
                        .DisableVideo()
                        .WithAudioSamplingRate(16000)
                        .WithAudioChannels(1)
                        .WithCustomArgument("-sn -dn -c:a pcm_s16le -f wav"))
                    .ProcessSynchronously(false);

                if (!result.Success || !File.Exists(out_audio_file))
                {
                    AddError("Audio extraction failed: " + (result.StandardError.LastOrDefault(l => !string.IsNullOrWhiteSpace(l)) ?? ("ffmpeg exit code " + result.ExitCode)));
                    return -1;
                }

                long size = new FileInfo(out_audio_file).Length;
                AddUpdate(new IndexerUpdate { Type = UpdateType.AudioExtraction, Progress = 100, MaxProgress = 100 });
                return size;
            }
            catch (Exception ex)
            {
                AddError("Audio extraction failed: " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Extracts the audio to a temporary WAV and runs the transcription host's Whisper service on
        /// it in this process. Failures give an empty result with the reason queued as an Error update.
        /// </summary>
        public TranscriptionSegment[] TranscribeVideo(string videoPath, string modelPath, string language)
        {
            Console.WriteLine("TranscribeVideo: " + videoPath + ", model=" + modelPath + ", language=" + language);
            AddUpdate(new IndexerUpdate { Type = UpdateType.Transcription, Progress = 0, MaxProgress = 100 });
            if (!File.Exists(videoPath))
                AddError("Video file not found: " + videoPath);
            else if (!File.Exists(modelPath))
                AddError("Whisper model file not found: " + modelPath);
            else
            {
                string wav = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
                try
                {
                    if (ExtractAudio(videoPath, wav) < 0)
                        return Array.Empty<TranscriptionSegment>();
                    var whisper = new TranscriptionHost.TranscriptionService();
                    var segments = whisper.TranscribeWav(wav, modelPath, language);
                    foreach (var update in whisper.GetUpdates())
                        if (update.Type == TranscriptionHost.TranscriptionUpdateType.Error)
                            AddError(update.ErrorMessage);
                    return segments.Select(s => new TranscriptionSegment { Start = s.Start, End = s.End, Text = s.Text }).ToArray();
                }
                finally
                {
                    try { File.Delete(wav); } catch { }
                }
            }
            return Array.Empty<TranscriptionSegment>();
        }

        #endregion

        #region Metadata

        /// <summary>
        /// Title, description, rating and keywords from the container's tags (what the shell shows
        /// for a file); the tags themselves as properties.
        /// </summary>
        public VideoMetadataResult ExtractShellMetadata(string videoPath)
        {
            return ReadMetadata(videoPath, info =>
            {
                var result = FromTags(info.Format.Tags);
                result.Properties = TagProperties(info.Format.Tags, "", "shell").ToArray();
                return result;
            });
        }

        /// <summary>
        /// The XMP packet the demuxer exports (dc:title, dc:description, dc:subject, xmp:Rating and
        /// every simple property, category "xmp"). A file without one gives an empty success.
        /// </summary>
        public VideoMetadataResult ExtractXmpMetadata(string videoPath)
        {
            return ReadMetadata(videoPath, XmpOf, "-export_xmp 1");
        }

        /// <summary>
        /// Container and stream details; video and audio properties take the "video_" and "audio_"
        /// prefixes the catalog files them under.
        /// </summary>
        public VideoMetadataResult ExtractMediaInfoMetadata(string videoPath)
        {
            return ReadMetadata(videoPath, info => new VideoMetadataResult { Properties = MediaProperties(info) });
        }

        /// <summary>
        /// Shell, XMP and stream metadata together; XMP values win over the container's tags.
        /// </summary>
        public VideoMetadataResult ExtractAllMetadata(string videoPath)
        {
            return ReadMetadata(videoPath, info =>
            {
                var result = FromTags(info.Format.Tags);
                var xmp = XmpOf(info);
                if (!string.IsNullOrEmpty(xmp.Title)) result.Title = xmp.Title;
                if (!string.IsNullOrEmpty(xmp.Description)) result.Description = xmp.Description;
                if (xmp.Rating > 0) result.Rating = xmp.Rating;
                if (xmp.Keywords != null && xmp.Keywords.Length > 0) result.Keywords = result.Keywords.Concat(xmp.Keywords).Distinct().ToArray();
                result.Properties = MediaProperties(info).Concat(xmp.Properties).ToArray();
                return result;
            }, "-export_xmp 1");
        }

        /// <summary>
        /// Blackmagic RAW clips are read for what ffprobe gives of their container (the BRAW SDK of
        /// the Windows build is not here).
        /// </summary>
        public VideoMetadataResult ExtractBrawMetadata(string videoPath)
        {
            return ExtractMediaInfoMetadata(videoPath);
        }

        private static VideoMetadataResult ReadMetadata(string videoPath, Func<IMediaAnalysis, VideoMetadataResult> read, string probeArguments = null)
        {
            try
            {
                if (!File.Exists(videoPath))
                    return new VideoMetadataResult { Success = false, ErrorMessage = "File not found: " + videoPath };

                VideoMetadataResult result = read(FFProbe.Analyse(videoPath, null, probeArguments));
                result.Success = true;
                return result;
            }
            catch (Exception ex)
            {
                return new VideoMetadataResult { Success = false, ErrorMessage = ex.Message };
            }
        }

        private static VideoMetadataResult XmpOf(IMediaAnalysis info)
        {
            string xmp = FindTag(info.Format.Tags, "xmp") ?? info.VideoStreams.Select(s => FindTag(s.Tags, "xmp")).FirstOrDefault(x => x != null);
            return xmp == null ? new VideoMetadataResult { Keywords = new string[0], Properties = new VideoMetadataProperty[0] } : FromXmp(xmp);
        }

        private static string FindTag(IReadOnlyDictionary<string, string> tags, params string[] names)
        {
            if (tags == null) return null;
            foreach (string name in names)
                foreach (var tag in tags)
                    if (string.Equals(tag.Key, name, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(tag.Value))
                        return tag.Value;
            return null;
        }

        private static VideoMetadataResult FromTags(IReadOnlyDictionary<string, string> tags)
        {
            int rating;
            int.TryParse(FindTag(tags, "rating"), NumberStyles.Integer, CultureInfo.InvariantCulture, out rating);
            string keywords = FindTag(tags, "keywords", "keyword");
            return new VideoMetadataResult
            {
                Title = FindTag(tags, "title"),
                Description = FindTag(tags, "description", "comment", "synopsis"),
                Rating = rating,
                Keywords = keywords == null ? new string[0] : keywords.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(k => k.Trim()).Where(k => k.Length > 0).ToArray()
            };
        }

        private static IEnumerable<VideoMetadataProperty> TagProperties(IReadOnlyDictionary<string, string> tags, string prefix, string category)
        {
            if (tags == null) yield break;
            foreach (var tag in tags)
            {
                // The XMP packet is read by ExtractXmpMetadata; it is no property of its own.
                if (string.Equals(tag.Key, "xmp", StringComparison.OrdinalIgnoreCase)) continue;
                yield return new VideoMetadataProperty { Name = prefix + tag.Key.ToLowerInvariant(), Value = tag.Value, Category = category };
            }
        }

        private static VideoMetadataProperty[] MediaProperties(IMediaAnalysis info)
        {
            var props = new List<VideoMetadataProperty>();
            void Add(string name, object value, string category)
            {
                string text = Convert.ToString(value, CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(text)) props.Add(new VideoMetadataProperty { Name = name, Value = text, Category = category });
            }

            Add("format", info.Format.FormatLongName ?? info.Format.FormatName, "general");
            Add("duration", info.Duration.TotalSeconds.ToString("0.###", CultureInfo.InvariantCulture), "general");
            Add("overall_bitrate", info.Format.BitRate, "general");
            props.AddRange(TagProperties(info.Format.Tags, "", "general"));

            VideoStream video = info.PrimaryVideoStream;
            if (video != null)
            {
                Add("video_codec", video.CodecName, "video");
                Add("video_width", video.Width, "video");
                Add("video_height", video.Height, "video");
                Add("video_framerate", video.AverageFrameRate > 0 ? video.AverageFrameRate.ToString("0.###", CultureInfo.InvariantCulture) : null, "video");
                Add("video_bitrate", video.BitRate, "video");
                Add("video_pixel_format", video.PixelFormat, "video");
                if (video.Rotation != 0) Add("video_rotation", video.Rotation, "video");
                props.AddRange(TagProperties(video.Tags, "video_", "video"));
            }

            AudioStream audio = info.PrimaryAudioStream;
            if (audio != null)
            {
                Add("audio_codec", audio.CodecName, "audio");
                Add("audio_samplerate", audio.SampleRateHz, "audio");
                Add("audio_channels", audio.Channels, "audio");
                Add("audio_channel_layout", audio.ChannelLayout, "audio");
                Add("audio_bitrate", audio.BitRate, "audio");
                Add("audio_language", audio.Language, "audio");
                props.AddRange(TagProperties(audio.Tags, "audio_", "audio").Where(p => p.Name != "audio_language"));
            }
            return props.ToArray();
        }

        /// <summary>
        /// Reads an XMP packet: dc:title and dc:description (first rdf:li), dc:subject (every
        /// rdf:li) and xmp:Rating, plus each simple property, as an element or an attribute of
        /// rdf:Description, under its local name.
        /// </summary>
        private static VideoMetadataResult FromXmp(string xmp)
        {
            XNamespace rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
            XNamespace dc = "http://purl.org/dc/elements/1.1/";
            XNamespace xmpNs = "http://ns.adobe.com/xap/1.0/";
            XDocument doc = XDocument.Parse(xmp.Trim('\0', ' ', '\r', '\n', '\t'));

            string Text(XElement e) => e == null ? null : (e.Descendants(rdf + "li").Select(li => li.Value).FirstOrDefault() ?? e.Value);
            var descriptions = doc.Descendants(rdf + "Description").ToList();
            var props = new List<VideoMetadataProperty>();
            foreach (XElement d in descriptions)
            {
                foreach (XAttribute a in d.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace != rdf && a.Name.Namespace != XNamespace.None))
                    props.Add(new VideoMetadataProperty { Name = a.Name.LocalName, Value = a.Value, Category = "xmp", Namespace = a.Name.NamespaceName });
                foreach (XElement e in d.Elements())
                {
                    var items = e.Descendants(rdf + "li").Select(li => li.Value).ToList();
                    string value = items.Count > 0 ? string.Join("; ", items) : (e.HasElements ? null : e.Value);
                    if (!string.IsNullOrEmpty(value))
                        props.Add(new VideoMetadataProperty { Name = e.Name.LocalName, Value = value, Category = "xmp", Namespace = e.Name.NamespaceName });
                }
            }

            int rating;
            string ratingText = descriptions.Select(d => (string)d.Attribute(xmpNs + "Rating") ?? (string)d.Element(xmpNs + "Rating")).FirstOrDefault(r => r != null);
            double ratingValue;
            rating = double.TryParse(ratingText, NumberStyles.Float, CultureInfo.InvariantCulture, out ratingValue) ? (int)ratingValue : 0;
            return new VideoMetadataResult
            {
                Title = Text(doc.Descendants(dc + "title").FirstOrDefault()),
                Description = Text(doc.Descendants(dc + "description").FirstOrDefault()),
                Rating = rating,
                Keywords = doc.Descendants(dc + "subject").SelectMany(s => s.Descendants(rdf + "li")).Select(li => li.Value.Trim()).Where(k => k.Length > 0).ToArray(),
                Properties = props.ToArray()
            };
        }

        #endregion
    }
}
