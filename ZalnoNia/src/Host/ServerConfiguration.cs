/*
 * Holds the server settings, saves them to an XML file and loads them back with XmlSerializer, and
 * reports every property assignment through INotifyPropertyChanged. GetConfigPath puts the file in
 * a FastZalnoNia folder under the machine-wide application data folder, and GetAppDataFolder
 * creates that folder on demand. The constructor supplies the defaults. XmlSerializer builds the
 * object through that constructor and then sets only the properties found in the XML. Settings
 * missing from an older file therefore keep their defaults. SaveConfig writes out all public
 * read-write properties.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;
using System.IO;


namespace Host
{
	public class ServerConfiguration : INotifyPropertyChanged
    {
		public static string GetConfigPath()
        {
			var appData = GetAppDataFolder();
			// If GetAppDataFolder returns "", Path.Combine yields the bare relative name
			// "ServerConfig.xml", which resolves against the current working directory.
			var configPath = System.IO.Path.Combine(appData, "ServerConfig.xml");

			return configPath;
		}

		/// <summary>
		/// Returns the full path of the FastZalnoNia folder and creates it if it is missing.
		/// Returns "" when the special folder is unavailable or creation throws, so callers must
		/// handle an empty result.
		/// </summary>
		public static string GetAppDataFolder()
        {
			try
			{
				string appData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
				// GetFolderPath returns "" when the special folder does not exist on this system,
				// and that case falls through to the empty return.
				if (appData != "")
				{
					// Adds a trailing backslash before joining. For example, C:\ProgramData
					// becomes C:\ProgramData\, and the combined result is
					// C:\ProgramData\FastZalnoNia.
					if (appData[appData.Length - 1] != '\\')
						appData += "\\";

					string path = System.IO.Path.Combine(appData, "FastZalnoNia");
					// CreateDirectory does nothing when the folder already exists, so this is
					// harmless on every call after the first.
					System.IO.Directory.CreateDirectory(path);

					return path;
				}
			}
			catch (Exception e)
			{
				// The error is only printed, and execution continues to the empty-string return.
				Console.WriteLine(e.Message);
			}
			return "";
		}
		
		/// <summary>
		/// These defaults apply to a new configuration and also to any property missing from a
		/// loaded XML file, because XmlSerializer calls this constructor before reading elements.
		/// LicenseKey is not assigned here, so it starts as null.
		/// </summary>
		public ServerConfiguration()
        {
			CatalogFile = "";
			CatalogPassword = "";
			VideoFileLocalRoot = "";
			VideoFileLocalRootNoCloud = "";
			VideoFileShareRoot = "";
			PhotoFileLocalRoot = "";
			PhotoFileLocalRootNoCloud = "";
			PhotoFileShareRoot = "";
			ActorPhotoFileLocalRoot = "";
			ActorPhotoFileLocalRootNoCloud = "";
			ActorPhotoFileShareRoot = "";
			ServerUploadFolder = "";
			VideoUploadDestination = "";
			// The default port applies until a saved file overrides it.
			NetworkPort = 8754;
			AllowRemoteConnections = false;
			EnableBuiltInFileHosting = false;
			RequireAuthForFileHosting = true;
			UseIdBasedStreaming = false;
			ThumbnailWidth = 320;
			SampleStart = 0.0;
			SampleTime = 30.0;
			MinThumbnails = 5;
			MaxThumbnails = 30;
			UseDirectshowMerit = false;
			// These are relative paths, so they resolve against the process's current working
			// directory unless a caller makes them absolute.
			LAVSplitterPath = @"LAVFilters\LAVSplitter.ax";
			LAVDecoderPath = @"LAVFilters\LAVVideo.ax";
			ExtractMetaShellInfo = true;
			ExtractMetaXMPInfo = true;
			ExtractMetaMediaInfo = true;
			
			EnableFaceRecognition = false;
			FaceRecognitionConfidenceThreshold = 0.9;
			FaceRecognitionFrameSkip = 1;
			// Model locations below are folder or file names relative to the working directory,
			// like the LAV paths above.
			FaceRecognitionModelPath = "FaceModels";
			FaceRecognitionUseCnn = false;

			EnableSceneClassification = false;
			EnableObjectDetection = false;
			SceneClassificationMinConfidence = 0.6;
			SceneClassificationFrameSkip = 1;
			SceneClassificationModelPath = "SceneModels";
			ObjectDetectionModel = "yolox_l.onnx";

			EnableImageTagging = false;
			ImageTaggingSensitivity = 3.0;
			ImageTaggingModelPath = "TagModels";
			TagPacks = "";

			EnableTrainedTags = false;
			TrainedTagModelPath = "TrainedTagModels";

			EnableTranscription = false;
			// The file name part "ggml-base.en" ends in ".en".
			// WhisperModelInfo.GetModelKindFromFilename classes such a name as English-only when
			// the file header does not decide.
			TranscriptionModelPath = @"WhisperModels\ggml-base.en.bin";
			// "auto" is stored as an ordinary string, and this class attaches no special handling
			// to it.
			TranscriptionLanguage = "auto";

			RemoveSimilarThumbnails = false;
			RemoveSimilarThreshold = 0.9;
			RemoveFacelessThumbnails = false;
		}

		/// <summary>
		/// Raised by every property setter, with the property name as the argument.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string info)
		{
			// Copying the delegate into a local means the null check and the call see the same
			// handler, even if another thread unsubscribes in between.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(info));
		}

		/// <summary>
		/// Backing fields for the properties below. XmlSerializer reads and writes the public
		/// properties, not these fields, so renaming a property changes the XML element name and
		/// breaks loading of files saved earlier.
		/// </summary>
		private string m_CatalogFile;
		private string m_CatalogPassword;
		private string m_LicenseKey;
		private string m_VideoFileLocalRootNoCloud;
		private string m_VideoFileLocalRoot;
		private string m_PhotoFileLocalRoot;
		private string m_PhotoFileLocalRootNoCloud;
		private string m_ActorPhotoFileLocalRoot;
		private string m_ActorPhotoFileLocalRootNoCloud;
		private string m_VideoFileShareRoot;
		private string m_PhotoFileShareRoot;
		private string m_ActorPhotoFileShareRoot;
		private int m_NetworkPort;
		private string m_ServerUploadFolder;
		private string m_VideoUploadDestination;
		private bool m_AllowRemoteConnections;
		private bool m_EnableBuiltInFileHosting;
		private bool m_RequireAuthForFileHosting;
		private bool m_UseIdBasedStreaming;
		private int m_ThumbnailWidth;
		private double m_SampleStart;
		private double m_SampleTime;
		private int m_MinThumbnails;
		private int m_MaxThumbnails;
		private bool m_UseDirectshowMerit;
		private string m_LAVSplitterPath;
		private string m_LAVDecoderPath;
		private bool m_ExtractMetaShellInfo;
		private bool m_ExtractMetaXMPInfo;
		private bool m_ExtractMetaMediaInfo;
		private bool m_EnableFaceRecognition;
		private double m_FaceRecognitionConfidenceThreshold;
		private int m_FaceRecognitionFrameSkip;
		private string m_FaceRecognitionModelPath;
		private bool m_FaceRecognitionUseCnn;
		private bool m_EnableSceneClassification;
		private bool m_EnableObjectDetection;
		private double m_SceneClassificationMinConfidence;
		private int m_SceneClassificationFrameSkip;
		private string m_ObjectDetectionModel;
		private bool m_EnableImageTagging;
		private double m_ImageTaggingSensitivity;
		private string m_ImageTaggingModelPath;
		private string m_TagPacks;
		private bool m_EnableTrainedTags;
		private string m_TrainedTagModelPath;
		private string m_SceneClassificationModelPath;
		private bool m_EnableTranscription;
		private string m_TranscriptionModelPath;
		private string m_TranscriptionLanguage;
		private bool m_RemoveSimilarThumbnails;
		private double m_RemoveSimilarThreshold;
		private bool m_RemoveFacelessThumbnails;

		/// <summary>
		/// Every setter stores the value and then raises PropertyChanged with the property's name,
		/// even when the value is unchanged. The string must match the property name exactly, or
		/// bound views will not refresh.
		/// </summary>
		public string CatalogFile
		{
			get { return m_CatalogFile; }
			set { m_CatalogFile=value; OnPropertyChanged("CatalogFile"); }
		}

		public string CatalogPassword
		{
			get { return m_CatalogPassword; }
			set { m_CatalogPassword=value; OnPropertyChanged("CatalogPassword"); }
		}

		/// <summary>
		/// It is serialized to the XML file like the other properties.
		/// </summary>
		public string LicenseKey
		{
			get { return m_LicenseKey; }
			set { m_LicenseKey=value; OnPropertyChanged("LicenseKey"); }
		}

		public string VideoFileLocalRootNoCloud
		{
			get { return m_VideoFileLocalRootNoCloud; }
			set { m_VideoFileLocalRootNoCloud=value; OnPropertyChanged("VideoFileLocalRootNoCloud"); }
		}

		public string VideoFileLocalRoot
		{
			get { return m_VideoFileLocalRoot; }
			set { m_VideoFileLocalRoot=value; OnPropertyChanged("VideoFileLocalRoot"); }
		}

		public string PhotoFileLocalRoot
		{
			get { return m_PhotoFileLocalRoot; }
			set { m_PhotoFileLocalRoot=value; OnPropertyChanged("PhotoFileLocalRoot"); }
		}

		public string PhotoFileLocalRootNoCloud
		{
			get { return m_PhotoFileLocalRootNoCloud; }
			set { m_PhotoFileLocalRootNoCloud=value; OnPropertyChanged("PhotoFileLocalRootNoCloud"); }
		}

		public string ActorPhotoFileLocalRoot
		{
			get { return m_ActorPhotoFileLocalRoot; }
			set { m_ActorPhotoFileLocalRoot=value; OnPropertyChanged("ActorPhotoFileLocalRoot"); }
		}

		public string ActorPhotoFileLocalRootNoCloud
		{
			get { return m_ActorPhotoFileLocalRootNoCloud; }
			set { m_ActorPhotoFileLocalRootNoCloud=value; OnPropertyChanged("ActorPhotoFileLocalRootNoCloud"); }
		}

		public string VideoFileShareRoot
		{
			get { return m_VideoFileShareRoot; }
			set { m_VideoFileShareRoot=value; OnPropertyChanged("VideoFileShareRoot"); }
		}

		public string PhotoFileShareRoot
		{
			get { return m_PhotoFileShareRoot; }
			set { m_PhotoFileShareRoot=value; OnPropertyChanged("PhotoFileShareRoot"); }
		}

		public string ActorPhotoFileShareRoot
		{
			get { return m_ActorPhotoFileShareRoot; }
			set { m_ActorPhotoFileShareRoot=value; OnPropertyChanged("ActorPhotoFileShareRoot"); }
		}

		/// <summary>
		/// The setter accepts any int and does not check the range.
		/// </summary>
		public int NetworkPort
		{
			get { return m_NetworkPort; }
			set { m_NetworkPort=value; OnPropertyChanged("NetworkPort"); }
		}

		public string ServerUploadFolder
		{
			get { return m_ServerUploadFolder; }
			set { m_ServerUploadFolder=value; OnPropertyChanged("ServerUploadFolder"); }
		}

		public string VideoUploadDestination
		{
			get { return m_VideoUploadDestination; }
			set { m_VideoUploadDestination=value; OnPropertyChanged("VideoUploadDestination"); }
		}

		public bool AllowRemoteConnections
		{
			get { return m_AllowRemoteConnections; }
			set { m_AllowRemoteConnections=value; OnPropertyChanged("AllowRemoteConnections"); }
		}

		public bool EnableBuiltInFileHosting
		{
			get { return m_EnableBuiltInFileHosting; }
			set { m_EnableBuiltInFileHosting=value; OnPropertyChanged("EnableBuiltInFileHosting"); }
		}

		public bool RequireAuthForFileHosting
		{
			get { return m_RequireAuthForFileHosting; }
			set { m_RequireAuthForFileHosting=value; OnPropertyChanged("RequireAuthForFileHosting"); }
		}

		public bool UseIdBasedStreaming
		{
			get { return m_UseIdBasedStreaming; }
			set { m_UseIdBasedStreaming=value; OnPropertyChanged("UseIdBasedStreaming"); }
		}

		public int ThumbnailWidth
		{
			get { return m_ThumbnailWidth; }
			set { m_ThumbnailWidth=value; OnPropertyChanged("ThumbnailWidth"); }
		}

		public double SampleStart
		{
			get { return m_SampleStart; }
			set { m_SampleStart=value; OnPropertyChanged("SampleStart"); }
		}

		public double SampleTime
		{
			get { return m_SampleTime; }
			set { m_SampleTime=value; OnPropertyChanged("SampleTime"); }
		}

		/// <summary>
		/// No setter checks relationships between values. For example, MinThumbnails larger than
		/// MaxThumbnails is stored as given.
		/// </summary>
		public int MinThumbnails
		{
			get { return m_MinThumbnails; }
			set { m_MinThumbnails=value; OnPropertyChanged("MinThumbnails"); }
		}

		public int MaxThumbnails
		{
			get { return m_MaxThumbnails; }
			set { m_MaxThumbnails=value; OnPropertyChanged("MaxThumbnails"); }
		}

		public bool UseDirectshowMerit
		{
			get { return m_UseDirectshowMerit; }
			set { m_UseDirectshowMerit=value; OnPropertyChanged("UseDirectshowMerit"); }
		}

		public string LAVSplitterPath
		{
			get { return m_LAVSplitterPath; }
			set { m_LAVSplitterPath=value; OnPropertyChanged("LAVSplitterPath"); }
		}

		public string LAVDecoderPath
		{
			get { return m_LAVDecoderPath; }
			set { m_LAVDecoderPath=value; OnPropertyChanged("LAVDecoderPath"); }
		}

		public bool ExtractMetaShellInfo
		{
			get { return m_ExtractMetaShellInfo; }
			set { m_ExtractMetaShellInfo=value; OnPropertyChanged("ExtractMetaShellInfo"); }
		}

		public bool ExtractMetaXMPInfo
		{
			get { return m_ExtractMetaXMPInfo; }
			set { m_ExtractMetaXMPInfo=value; OnPropertyChanged("ExtractMetaXMPInfo"); }
		}

		public bool ExtractMetaMediaInfo
		{
			get { return m_ExtractMetaMediaInfo; }
			set { m_ExtractMetaMediaInfo=value; OnPropertyChanged("ExtractMetaMediaInfo"); }
		}

		public bool EnableFaceRecognition
		{
			get { return m_EnableFaceRecognition; }
			set { m_EnableFaceRecognition=value; OnPropertyChanged("EnableFaceRecognition"); }
		}

		public double FaceRecognitionConfidenceThreshold
		{
			get { return m_FaceRecognitionConfidenceThreshold; }
			set { m_FaceRecognitionConfidenceThreshold=value; OnPropertyChanged("FaceRecognitionConfidenceThreshold"); }
		}

		public int FaceRecognitionFrameSkip
		{
			get { return m_FaceRecognitionFrameSkip; }
			set { m_FaceRecognitionFrameSkip=value; OnPropertyChanged("FaceRecognitionFrameSkip"); }
		}

		public string FaceRecognitionModelPath
		{
			get { return m_FaceRecognitionModelPath; }
			set { m_FaceRecognitionModelPath=value; OnPropertyChanged("FaceRecognitionModelPath"); }
		}

		public bool FaceRecognitionUseCnn
		{
			get { return m_FaceRecognitionUseCnn; }
			set { m_FaceRecognitionUseCnn=value; OnPropertyChanged("FaceRecognitionUseCnn"); }
		}

		public bool EnableSceneClassification
		{
			get { return m_EnableSceneClassification; }
			set { m_EnableSceneClassification=value; OnPropertyChanged("EnableSceneClassification"); }
		}

		public bool EnableObjectDetection
		{
			get { return m_EnableObjectDetection; }
			set { m_EnableObjectDetection=value; OnPropertyChanged("EnableObjectDetection"); }
		}

		public double SceneClassificationMinConfidence
		{
			get { return m_SceneClassificationMinConfidence; }
			set { m_SceneClassificationMinConfidence=value; OnPropertyChanged("SceneClassificationMinConfidence"); }
		}

		public int SceneClassificationFrameSkip
		{
			get { return m_SceneClassificationFrameSkip; }
			set { m_SceneClassificationFrameSkip=value; OnPropertyChanged("SceneClassificationFrameSkip"); }
		}

		public string ObjectDetectionModel
		{
			get { return m_ObjectDetectionModel; }
			set { m_ObjectDetectionModel=value; OnPropertyChanged("ObjectDetectionModel"); }
		}

		public bool EnableImageTagging
		{
			get { return m_EnableImageTagging; }
			set { m_EnableImageTagging=value; OnPropertyChanged("EnableImageTagging"); }
		}

		public double ImageTaggingSensitivity
		{
			get { return m_ImageTaggingSensitivity; }
			set { m_ImageTaggingSensitivity=value; OnPropertyChanged("ImageTaggingSensitivity"); }
		}

		public string ImageTaggingModelPath
		{
			get { return m_ImageTaggingModelPath; }
			set { m_ImageTaggingModelPath=value; OnPropertyChanged("ImageTaggingModelPath"); }
		}

		public string TagPacks
		{
			get { return m_TagPacks; }
			set { m_TagPacks=value; OnPropertyChanged("TagPacks"); }
		}

		public bool EnableTrainedTags
		{
			get { return m_EnableTrainedTags; }
			set { m_EnableTrainedTags=value; OnPropertyChanged("EnableTrainedTags"); }
		}

		public string TrainedTagModelPath
		{
			get { return m_TrainedTagModelPath; }
			set { m_TrainedTagModelPath=value; OnPropertyChanged("TrainedTagModelPath"); }
		}

		public string SceneClassificationModelPath
		{
			get { return m_SceneClassificationModelPath; }
			set { m_SceneClassificationModelPath=value; OnPropertyChanged("SceneClassificationModelPath"); }
		}

		public bool EnableTranscription
		{
			get { return m_EnableTranscription; }
			set { m_EnableTranscription=value; OnPropertyChanged("EnableTranscription"); }
		}

		public string TranscriptionModelPath
		{
			get { return m_TranscriptionModelPath; }
			set { m_TranscriptionModelPath=value; OnPropertyChanged("TranscriptionModelPath"); }
		}

		public string TranscriptionLanguage
		{
			get { return m_TranscriptionLanguage; }
			set { m_TranscriptionLanguage=value; OnPropertyChanged("TranscriptionLanguage"); }
		}

		public bool RemoveSimilarThumbnails
		{
			get { return m_RemoveSimilarThumbnails; }
			set { m_RemoveSimilarThumbnails=value; OnPropertyChanged("RemoveSimilarThumbnails"); }
		}

		public double RemoveSimilarThreshold
		{
			get { return m_RemoveSimilarThreshold; }
			set { m_RemoveSimilarThreshold=value; OnPropertyChanged("RemoveSimilarThreshold"); }
		}

		public bool RemoveFacelessThumbnails
		{
			get { return m_RemoveFacelessThumbnails; }
			set { m_RemoveFacelessThumbnails=value; OnPropertyChanged("RemoveFacelessThumbnails"); }
		}


		/// <summary>
		/// Returns a fully populated instance, or null if the file cannot be opened or its XML
		/// cannot be deserialized. Callers need a null check and usually fall back to a new
		/// ServerConfiguration.
		/// </summary>
		public static ServerConfiguration LoadConfig(string config_path)
        {
			ServerConfiguration config = null;
			try
			{
				// A missing file makes this constructor throw, and control jumps straight to the
				// outer catch, leaving config null.
				FileStream loadStream = new FileStream(config_path, FileMode.Open, FileAccess.Read);
				Console.WriteLine("Loading Server config from :" + config_path);

				try
				{
					XmlSerializer s = new XmlSerializer(typeof(ServerConfiguration));
					// Elements absent from the file keep the constructor defaults. Unknown
					// elements are ignored by XmlSerializer rather than failing the load.
					config = (ServerConfiguration)s.Deserialize(loadStream);
				}
				catch (Exception ex)
				{
					// A malformed file is reported here and config stays null. Execution continues
					// so the stream is still closed below.
					Console.WriteLine(ex.Message);
				}

				loadStream.Close();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}

			return config;
		}

		/// <summary>
		/// Serializes this instance to config_path and returns true on success. On failure it
		/// returns false and puts a message in error. On success error is left untouched, so
		/// callers should read it only after a false result.
		/// </summary>
		public bool SaveConfig(string config_path, ref string error)
        {
			try
			{
				// FileMode.Create overwrites any existing file, truncating it to zero length
				// before serialization starts.
				using (FileStream saveStream = new(config_path, FileMode.Create))
				{
					try
					{
						// The empty array means no extra types are registered, because every
						// property is a primitive or a string.
						XmlSerializer s = new(typeof(ServerConfiguration), []);
						s.Serialize(saveStream, this);
					}
					catch (Exception ex)
					{
						// A serialization failure is reported only through error and is not
						// printed. The using block still disposes the stream on return.
						error = "Failed to write:" + config_path + "\n" + ex.Message;
						return false;
					}
				}

				// This is reached only after the stream has been disposed, so the file has been
				// flushed by the time the message appears.
				Console.WriteLine("Save configuration file:" + config_path);
			}
			catch (Exception ex)
			{
				// This catches failures to open or create the file, such as a missing directory or
				// denied access, as well as exceptions thrown while the stream is disposed.
				error = "Failed to write:" + config_path + "\n" + ex.Message;
				Console.WriteLine(error);
				return false;
			}

			return true;
		}
		
	}
}
