/*
 * Holds the indexing options in one settings object with defaults, a copy constructor and WPF
 * validation, and builds the list of MediaInfo stream properties used for metadata.
 * GetMetaProperties fills that list once per instance. On that first call it hands the list to
 * RegisterVideoFileMeta, which asks the catalog service which properties it already lists and
 * registers the rest, tagging video and audio ones with a category. The validation indexer clamps
 * Width into 32..1920 while still reporting a message. The IgnoreKeywords and TagPacks setters
 * store copies of the collections they are given. CVideoXMPProperty is a plain holder for one XMP
 * namespace, property and value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Threading.Tasks;

namespace VideoScreen
{
    /// <summary>
    /// Carries one XMP value with its namespace and property name; FVC_Property starts equal to
    /// XMP_Property but is a separate property that callers may set to another name.
    /// </summary>
    public class CVideoXMPProperty
    {
        public CVideoXMPProperty(string xmp_namespace, string xmp_property, string xmp_value)
        {
            XMP_Namespace = xmp_namespace;
            XMP_Property = xmp_property;
            XMP_Value = xmp_value;
            // Starts FVC_Property as the same string as XMP_Property; since strings are immutable,
            // setting either one later leaves the other unchanged.
            FVC_Property = XMP_Property;
        }
        public string XMP_Namespace { get; set; }
        public string XMP_Property { get; set; }
        public string XMP_Value { get; set; }
        public string FVC_Property { get; set; }
    }

	/// <summary>
	/// Implements IDataErrorInfo so WPF bindings that validate call the indexer once per property
	/// name; only Width has a rule.
	/// </summary>
	public class IndexSettings : IDataErrorInfo
	{
		/// <summary>
		/// Gives the options their starting values; the two Default sample fields are read from
		/// SampleStart and SampleTime after those are set, so both pairs start at 60.
		/// </summary>
		public IndexSettings()
		{
			// 320 lies inside the 32..1920 range that the validation indexer enforces.
			Width = 320;
            Least = 2;
            Most = 0;
            SampleStart = 60;
            SampleTime = 60;
            DefaultSampleStart = SampleStart;
            DefaultSampleTime = SampleTime;
            BurstFrames = 10;
            BurstSampleTime = 1;
            IndexDebugFolder = "";
            UseDirectshowMerit = false;
            LAVSplitterPath = "LAVFilters\\LAVSplitter.ax";
            LAVDecoderPath = "LAVFilters\\LAVVideo.ax";
            EncryptFiles = false;
            DeleteEncrypedSourceFiles = false;
            AutoIndexFolder = "";
            AutoIndexEnabled = false;
            AutoIndexSubfolders = false;
            AutoIndexAutoStart= false;
            AutoIndexScanOnStartup = false;
            AutoRotateThumbnails = false;
            ExtractMetaNfo = true;
            ExtractMetaMediaInfo = true;
            ExtractMetaShellInfo = true;
            ExtractMetaXMPInfo = false;
            ExtractSRT = true;
            EnableFaceRecognition = false;
            FaceRecognitionConfidenceThreshold = 0.62;
            FaceRecognitionMinConfidence = 0.6;
            FaceRecognitionMinFrames = 2;
            FaceRecognitionFrameSkip = 1;
            FaceRecognitionUseCnn = false;
            FaceRecognitionPoolSize = 0;
            FaceRecognitionModelPath = "FaceModels";
            EnableSceneClassification = false;
            SceneClassificationMinConfidence = 0.7;
            EnableObjectDetection = false;
            SceneClassificationFrameSkip = 1;
            SceneClassificationPoolSize = 0;
            SceneClassificationModelPath = "SceneModels";
            ObjectDetectionModel = "yolox_l.onnx";
            EnableImageTagging = false;
            ImageTaggingSensitivity = 3;
            ImageTaggingModelPath = "TagModels";
            EnableTrainedTags = false;
            // TagPacks and IgnoreKeywords start as null, not as empty collections, so code reading
            // them must handle null until one is assigned or AddCommonIgnoreWords runs.
            TagPacks = null;
            RemoveFacelessThumbnails = false;
            RemoveFacelessKeepClassified = true;
            RemoveSimilarThumbnails = false;
            RemoveSimilarThreshold = 0.9;
            DvClipThumbnails = true;
            RefreshSearchAfterAdd = true;
            AddTagsFromPath = true;
            AutoTagAllowNew = false;
            AutoTagMinTagLength = 3;
            AutoTagAllowNumbers = false;
            AutoTagTrimStartNumbers = true;
            AutoTagTrimEndNumbers = true;
            AutoTagInBrackets = false;
            IgnoreKeywords = null;
            ForceFilenameTitle = true;
            EnableTranscription = false;
            TranscriptionOnly = false;
            TranscriptionModelPath = "WhisperModels\\ggml-base.en.bin";
            TranscriptionLanguage = "auto";
        }

		/// <summary>
		/// Copies the settings from rhs into a new instance. The cached m_AllProperties list is not
		/// copied, so the copy builds its own list and runs registration again on its first
		/// GetMetaProperties call.
		/// </summary>
		public IndexSettings(IndexSettings rhs)
		{
			Width = rhs.Width;
			DefaultSampleStart = rhs.DefaultSampleStart;
			SampleStart = rhs.SampleStart;
			SampleTime = rhs.SampleTime;
			DefaultSampleTime = rhs.DefaultSampleTime;
			Least = rhs.Least;
			Most = rhs.Most;
            BurstFrames = rhs.BurstFrames;
            BurstSampleTime = rhs.BurstSampleTime;
            IndexDebugFolder = rhs.IndexDebugFolder;
            UseDirectshowMerit = rhs.UseDirectshowMerit;
            LAVSplitterPath = rhs.LAVSplitterPath;
            LAVDecoderPath = rhs.LAVDecoderPath;
            EncryptFiles = rhs.EncryptFiles;
            DeleteEncrypedSourceFiles = rhs.DeleteEncrypedSourceFiles;
            AutoIndexFolder = rhs.AutoIndexFolder;
            AutoIndexEnabled = rhs.AutoIndexEnabled;
            AutoIndexSubfolders = rhs.AutoIndexSubfolders;
            AutoIndexAutoStart= rhs.AutoIndexAutoStart;
            AutoIndexScanOnStartup = rhs.AutoIndexScanOnStartup;
            AutoRotateThumbnails = rhs.AutoRotateThumbnails;
			ExtractMetaNfo = rhs.ExtractMetaNfo;
            ExtractMetaMediaInfo = rhs.ExtractMetaMediaInfo;
            ExtractMetaShellInfo = rhs.ExtractMetaShellInfo;
            ExtractMetaXMPInfo = rhs.ExtractMetaXMPInfo;
            ExtractSRT = rhs.ExtractSRT;
            EnableFaceRecognition = rhs.EnableFaceRecognition;
            FaceRecognitionConfidenceThreshold = rhs.FaceRecognitionConfidenceThreshold;
            FaceRecognitionMinConfidence = rhs.FaceRecognitionMinConfidence;
            FaceRecognitionMinFrames = rhs.FaceRecognitionMinFrames;
            FaceRecognitionFrameSkip = rhs.FaceRecognitionFrameSkip;
            FaceRecognitionUseCnn = rhs.FaceRecognitionUseCnn;
            FaceRecognitionPoolSize = rhs.FaceRecognitionPoolSize;
            FaceRecognitionModelPath = rhs.FaceRecognitionModelPath;
            EnableSceneClassification = rhs.EnableSceneClassification;
            SceneClassificationMinConfidence = rhs.SceneClassificationMinConfidence;
            EnableObjectDetection = rhs.EnableObjectDetection;
            SceneClassificationFrameSkip = rhs.SceneClassificationFrameSkip;
            SceneClassificationPoolSize = rhs.SceneClassificationPoolSize;
            SceneClassificationModelPath = rhs.SceneClassificationModelPath;
            ObjectDetectionModel = rhs.ObjectDetectionModel;
            EnableImageTagging = rhs.EnableImageTagging;
            ImageTaggingSensitivity = rhs.ImageTaggingSensitivity;
            ImageTaggingModelPath = rhs.ImageTaggingModelPath;
            EnableTrainedTags = rhs.EnableTrainedTags;
            RemoveFacelessThumbnails = rhs.RemoveFacelessThumbnails;
            RemoveFacelessKeepClassified = rhs.RemoveFacelessKeepClassified;
            RemoveSimilarThumbnails = rhs.RemoveSimilarThumbnails;
            RemoveSimilarThreshold = rhs.RemoveSimilarThreshold;
            DvClipThumbnails = rhs.DvClipThumbnails;
            RefreshSearchAfterAdd = rhs.RefreshSearchAfterAdd;
            AddTagsFromPath = rhs.AddTagsFromPath;
            AutoTagAllowNew = rhs.AutoTagAllowNew;
            AutoTagMinTagLength = rhs.AutoTagMinTagLength;
            AutoTagAllowNumbers = rhs.AutoTagAllowNumbers;
            AutoTagTrimStartNumbers = rhs.AutoTagTrimStartNumbers;
            AutoTagTrimEndNumbers = rhs.AutoTagTrimEndNumbers;
            AutoTagInBrackets = rhs.AutoTagInBrackets;
			ForceFilenameTitle = rhs.ForceFilenameTitle;

			// Builds a new collection from rhs's items so adding or removing keywords on the copy
			// leaves the source's list alone; the strings themselves are shared, and they are
			// immutable.
			if (rhs.m_IgnoreKeywords == null)
			{
				m_IgnoreKeywords = null;
			}
			else
			{
				m_IgnoreKeywords = new ObservableCollection<string>(rhs.m_IgnoreKeywords);
			}

			// TagPacks gets the same separate-collection copy, with null kept as null.
			if (rhs.m_TagPacks == null)
			{
				m_TagPacks = null;
			}
			else
			{
				m_TagPacks = new ObservableCollection<string>(rhs.m_TagPacks);
			}
            // None of these setters reads another property, so the order of the assignments in
            // this constructor does not change the result.
            EnableTranscription = rhs.EnableTranscription;
            TranscriptionOnly = rhs.TranscriptionOnly;
            TranscriptionModelPath = rhs.TranscriptionModelPath;
            TranscriptionLanguage = rhs.TranscriptionLanguage;
        }
		/// <summary>
		/// Cache of the metadata property list, built on the first GetMetaProperties call and kept
		/// for this instance's lifetime; null means it has not been built yet.
		/// </summary>
		private Collection<CVideoMetaProperty> m_AllProperties;
        /// <summary>
        /// Registers with the catalog service each property in all_properties that the service does
        /// not already list under the video_property key. Exceptions from the service calls are
        /// written to the console and not rethrown.
        /// </summary>
        private async Task RegisterVideoFileMeta(ZalnoNia.RemoteCatalogService.IVideoCatalogService video_catalog, Collection<CVideoMetaProperty> all_properties)
        {
            string sVideoPropertyName = "video_property";
            string sMetaCategoryName = "category";
            // Collects the Aspect values the service already reports, so that properties with
            // those names can be skipped below.
            var registered = new HashSet<string>();

            try
            {
                var existingMeta = await video_catalog.GetPropertyMetaAsync(sVideoPropertyName);
                // A null answer ends the method with nothing registered, as does a failing lookup.
                // Any actual list lets registration go on; with an empty list, for example, every
                // property in all_properties gets registered.
                if (existingMeta == null)
                {
                    return;
                }
                foreach (var meta in existingMeta)
                {
                    // Null entries and null aspects are skipped so no null key goes into the set.
                    if (meta != null && meta.Aspect != null)
                    {
                        registered.Add(meta.Aspect);
                    }
                }
            }
            catch (Exception e)
            {
                // A failed lookup aborts the whole registration, since without it the code cannot
                // tell which properties are new.
                System.Console.WriteLine(e.Message);
                return;
            }

            foreach (var sVideoProperty in all_properties)
            {
                // Each property has its own try, so one failed call is logged and the loop goes on
                // to the next property. If the edit call succeeds but a category call then fails,
                // the edit entry stays without a category.
                try
                {
                    // Properties whose name the service already reported cause no further service
                    // calls.
                    if (registered.Contains(sVideoProperty.PropertyName))
                    {
                        continue;
                    }

                    // Registers the property under the video_property key with the value edit
                    // before any category is set.
                    await video_catalog.SetPropertyMetaAsync(sVideoPropertyName, sVideoProperty.PropertyName, "edit");

                    // General-stream properties get no category entry; only Video and Audio stream
                    // properties are tagged video or audio.
                    if (sVideoProperty.stream_kind == MediaInfoLib.StreamKind.Video)
                    {
                        await video_catalog.SetPropertyMetaAsync(sMetaCategoryName, sVideoProperty.PropertyName, "video");
                    }
                    if (sVideoProperty.stream_kind == MediaInfoLib.StreamKind.Audio)
                    {
                        await video_catalog.SetPropertyMetaAsync(sMetaCategoryName, sVideoProperty.PropertyName, "audio");
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.Message);
                }
            }
        }
        /// <summary>
        /// Returns the cached property list, building it and awaiting registration only on the
        /// first call. The field is assigned and filled before the await, so a second call made
        /// while registration is still pending gets the full list at once. A failed registration is
        /// not retried by later calls on this instance.
        /// </summary>
        public async Task<Collection<CVideoMetaProperty>> GetMetaProperties(ZalnoNia.RemoteCatalogService.IVideoCatalogService video_catalog)
		{
			if (m_AllProperties == null)
			{
				m_AllProperties = new Collection<CVideoMetaProperty>();

                // General stream properties
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.General, "Title", "general_Title"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.General, "Description", "general_Description"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.General, "Keywords", "general_Keywords"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.General, "File_Created_Date", "general_CreationDate"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.General, "Format", "general_Format"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.General, "Encoded_Date", "general_EncodedDate"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.General, "Recorded_Date", "general_RecordedDate"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.General, "SUMMARY", "general_Summary"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.General, "SYNOPSIS", "general_Synopsis"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.General, "ACTOR", "general_Actor"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.General, "ARTIST", "general_Artist"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.General, "WRITTEN_BY", "general_Writer"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.General, "Director", "general_Director"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.General, "Genre", "general_Genre"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.General, "Released_Date", "general_ReleasesDate"));
                // The /String suffixes are MediaInfo parameter names that ask for its formatted
                // text form of a field rather than the raw value.
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.General, "Duration/String3", "general_Duration"));

                // Video stream properties
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Video, "Title", "video_Title"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Video, "Format", "video_Format"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Video, "Width", "video_Width"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Video, "Height", "video_Height"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Video, "BitRate/String", "video_Bitrate"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Video, "AspectRatio", "video_AspectRatio"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Video, "FrameRate", "video_FrameRate"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Video, "FrameRate_Mode", "video_FrameRate_Mode"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Video, "ScanType", "video_ScanType"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Video, "Duration/String5", "video_Duration"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Video, "Rotation", "video_Rotation"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Video, "Standard", "video_Standard"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Video, "BitDepth", "video_BitDepth"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Video, "HDR_Format/String", "video_HDRFormat"));

                // Audio stream properties
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Audio, "Format", "audio_Format"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Audio, "Duration", "audio_Duration"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Audio, "BitRate", "audio_BitRate"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Audio, "BitRate_Mode", "audio_BitRate_Mode"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Audio, "Compression_Mode", "audio_Compression_Mode"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Audio, "ChannelPositions", "audio_ChannelPositions"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Audio, "Channel(s)/String", "audio_Channels"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Audio, "SamplingRate", "audio_SamplingRate"));
                m_AllProperties.Add(new CVideoMetaProperty(MediaInfoLib.StreamKind.Audio, "Language/String", "audio_Language"));

                // Registration errors are logged inside the call and do not stop the list from
                // being returned to the caller.
                await RegisterVideoFileMeta(video_catalog, m_AllProperties);
			}

			return m_AllProperties;
		}

		/// <summary>
		/// The validation indexer holds this value to the range 32..1920.
		/// </summary>
		public int Width
		{
			get;
			set;
		}

		public float SampleStart
		{
			get;
			set;
		}

		/// <summary>
		/// Kept apart from SampleStart; both constructors set the two values separately, so
		/// changing SampleStart does not change this one.
		/// </summary>
		public float DefaultSampleStart
		{
			get;
			set;
		}

		public float SampleTime
		{
			get;
			set;
		}

        /// <summary>
        /// Kept apart from SampleTime in the same way as DefaultSampleStart is kept apart from
        /// SampleStart.
        /// </summary>
        public float DefaultSampleTime
        {
            get;
            set;
        }

		public int Least
		{
			get;
			set;
		}

		public int Most
		{
			get;
			set;
		}

		public int BurstFrames
		{
			get;
			set;
		}

		public float BurstSampleTime
		{
			get;
			set;
		}

		public string IndexDebugFolder
		{
			get;
			set;
		}

		public bool UseDirectshowMerit
		{
			get;
			set;
		}

		public string LAVSplitterPath
		{
			get;
			set;
		}

		public string LAVDecoderPath
		{
			get;
			set;
		}

		public string AutoIndexFolder
		{
			get;
			set;
		}

		public bool AutoIndexEnabled
		{
			get;
			set;
		}

		public bool AutoIndexSubfolders
		{
			get;
			set;
		}

		public bool AutoIndexAutoStart
		{
			get;
			set;
		}

		public bool AutoIndexScanOnStartup
		{
			get;
			set;
		}

		public bool AutoRotateThumbnails
		{
			get;
			set;
		}

		public bool ExtractMetaNfo
		{
			get;
			set;
		}

		public bool ExtractMetaMediaInfo
		{
			get;
			set;
		}

		public bool ExtractMetaShellInfo
		{
			get;
			set;
		}

		public bool ExtractMetaXMPInfo
		{
			get;
			set;
		}

		public bool ExtractSRT
		{
			get;
			set;
		}

		public bool EnableFaceRecognition
		{
			get;
			set;
		}

		public double FaceRecognitionConfidenceThreshold
		{
			get;
			set;
		}

		public double FaceRecognitionMinConfidence
		{
			get;
			set;
		}

		public int FaceRecognitionMinFrames
		{
			get;
			set;
		}

		public int FaceRecognitionFrameSkip
		{
			get;
			set;
		}

		public bool FaceRecognitionUseCnn
		{
			get;
			set;
		}

		public int FaceRecognitionPoolSize
		{
			get;
			set;
		}

		public string FaceRecognitionModelPath
		{
			get;
			set;
		}

		public bool EnableSceneClassification
		{
			get;
			set;
		}

		public double SceneClassificationMinConfidence
		{
			get;
			set;
		}

		public bool EnableObjectDetection
		{
			get;
			set;
		}

		public int SceneClassificationFrameSkip
		{
			get;
			set;
		}

		public int SceneClassificationPoolSize
		{
			get;
			set;
		}

		public string SceneClassificationModelPath
		{
			get;
			set;
		}

		public string ObjectDetectionModel
		{
			get;
			set;
		}

        public bool EnableImageTagging
        {
            get;
            set;
        }

        public double ImageTaggingSensitivity
        {
            get;
            set;
        }

        public string ImageTaggingModelPath
        {
            get;
            set;
        }

        public bool EnableTrainedTags
        {
            get;
            set;
        }

        public bool RemoveFacelessThumbnails
		{
			get;
			set;
		}

		public bool RemoveFacelessKeepClassified
		{
			get;
			set;
		}

		public bool RemoveSimilarThumbnails
		{
			get;
			set;
		}

		public double RemoveSimilarThreshold
		{
			get;
			set;
		}

		public bool DvClipThumbnails
		{
			get;
			set;
		}

		public bool ForceFilenameTitle
		{
			get;
			set;
		}

        public bool EnableTranscription
        {
            get;
            set;
        }

        public bool TranscriptionOnly
        {
            get;
            set;
        }

        public string TranscriptionModelPath
        {
            get;
            set;
        }

        public string TranscriptionLanguage
        {
            get;
            set;
        }

        #region IDataError Members

        /// <summary>
        /// Returns null, which IDataErrorInfo treats as no object-level error; all checking is done
        /// per property by the indexer below.
        /// </summary>
        public string Error { get { return null; } }

		#endregion

		#region Call Back Members

		/// <summary>
		/// Only Width is checked. An out-of-range Width is clamped in place and a message is still
		/// returned: 10 becomes 32 and 2500 becomes 1920, both with the same text. The text is
		/// looked up from application resources, with the built-in English string used when the
		/// resource is missing or is not a string. Any other name, or a Width already in range,
		/// gives null.
		/// </summary>
		public string this[string name]
		{
			get
			{
				string result = null;
				if (name == "Width")
				{
					if ((Width < 32) || (Width > 1920))
					{
						if (Width < 32)
						{
							Width = 32;
						}
						else if (Width > 1920)
						{
							Width = 1920;
						}
						result = Application.Current.TryFindResource("Validation_SizeAtLeast32Pixels") as string ?? "Size must be at least 32 pixels.";
					}
				}
				return result;
			}
		}
		#endregion

		private ObservableCollection<string> m_IgnoreKeywords;
		/// <summary>
		/// The setter stores a copy of the given collection, so later changes to the caller's
		/// collection are not seen here. The getter returns the stored collection itself, so
		/// changes made through it are kept.
		/// </summary>
		public ObservableCollection<string> IgnoreKeywords
		{
			get { return m_IgnoreKeywords; }
			set
			{
				if (value == null)
				{
					m_IgnoreKeywords = null;
				}
				else
				{
					m_IgnoreKeywords = new ObservableCollection<string>(value);
				}
			}
		}

		/// <summary>
		/// Shared by all instances and built lazily by AddCommonIgnoreWords; instances only receive
		/// copies of it.
		/// </summary>
		private static List<string> static_ignore_words = null;

		/// <summary>
		/// Replaces the whole ignore list with the common English words, dropping any keywords
		/// already set. The sorted base list is built once per process. Each call hands out a fresh
		/// ObservableCollection, so editing one instance's list affects neither the shared list nor
		/// other instances.
		/// </summary>
		public void AddCommonIgnoreWords()
		{                
			if (static_ignore_words == null)
			{
				var temp_words = new List<string>()
				{
					"the", "be", "to", "of", "and", "a", "in", "that", "have",
					"i", "it", "for", "not", "on", "with", "he", "as", "you",
					"do", "at", "this", "but", "his", "by", "from", "they",
					"we", "say", "her", "she", "or", "an", "my", "one", "all",
					"would", "there", "their", "so", "up", "out", "if", "about",
					"who", "get", "which", "go"
				};
				// Sorted with the default string comparer, so the keyword list starts in
				// alphabetical order, for example a, about, all, an, and.
				temp_words.Sort();
				static_ignore_words = temp_words;
			}
			m_IgnoreKeywords = new ObservableCollection<string>(static_ignore_words);
		}

		public bool EncryptFiles
		{
			get;
			set;
		}

		public bool DeleteEncrypedSourceFiles
		{
			get;
			set;
		}

		public bool RefreshSearchAfterAdd
		{
			get;
			set;
		}

		public bool AddTagsFromPath
		{
			get;
			set;
		}

		public bool AutoTagAllowNew
		{
			get;
			set;
		}

		public int AutoTagMinTagLength
		{
			get;
			set;
		}

		public bool AutoTagAllowNumbers
		{
			get;
			set;
		}

		public bool AutoTagTrimStartNumbers
		{
			get;
			set;
		}

		public bool AutoTagTrimEndNumbers
		{
			get;
			set;
		}

		public bool AutoTagInBrackets
		{
			get;
			set;
		}

		/// <summary>
		/// Same copy-on-set rule as IgnoreKeywords: assigning null clears it, and any other value
		/// is stored as a new collection built from its items.
		/// </summary>
		public ObservableCollection<string> TagPacks
		{
			get { return m_TagPacks; }
			set
			{
				if (value == null)
				{
					m_TagPacks = null;
				}
				else
				{
					m_TagPacks = new ObservableCollection<string>(value);
				}
			}
		}
		/// <summary>
		/// Backing store for TagPacks; the copy constructor writes it directly instead of through
		/// the setter, with the same result.
		/// </summary>
		private ObservableCollection<string> m_TagPacks;
	}
}
