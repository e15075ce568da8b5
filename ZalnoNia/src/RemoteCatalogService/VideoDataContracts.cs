// Client copies of the catalog service's data contracts (VideoCatalogService/src/VideoDataContracts.cs): the
// contract Name, Namespace and member names match the server's, so its replies bind.
using System.Runtime.Serialization;

namespace ZalnoNia.RemoteCatalogService
{
	[DataContract(Name = "VideoFaceDetectionDTO", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class VideoFaceDetectionDTO
	{
		/// <summary>
		/// Members carry no Name, so each is sent under its C# name. Renaming a property breaks
		/// binding with the server unless Name is set to the old one.
		/// </summary>
		[DataMember]
		public long ID { get; set; }

		[DataMember]
		public long ThumbnailID { get; set; }

		[DataMember]
		public int FaceIndex { get; set; }

		[DataMember]
		public string BoundingBox { get; set; }

		/// <summary>
		/// Under the MTOM bindings, byte arrays such as this can travel as binary parts instead of
		/// base64 text.
		/// </summary>
		[DataMember]
		public byte[] Embedding { get; set; }

		[DataMember]
		public long MatchedActorID { get; set; }

		[DataMember]
		public double Confidence { get; set; }
	}

	[DataContract(Name = "SceneClassificationEntryDTO", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class SceneClassificationEntryDTO
	{
		/// <summary>
		/// No member sets Order, so members are written alphabetically by name. Reordering
		/// declarations here does not change the wire format.
		/// </summary>
		[DataMember]
		public long ID { get; set; }

		[DataMember]
		public long ThumbnailID { get; set; }

		[DataMember]
		public string Label { get; set; }

		[DataMember]
		public double Confidence { get; set; }

		[DataMember]
		public string ModelName { get; set; }

		[DataMember]
		public string ClassificationType { get; set; }

		[DataMember]
		public string BoundingBox { get; set; }
	}

	[DataContract(Name = "TrainedTagExampleDTO", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class TrainedTagExampleDTO
	{
		[DataMember]
		public long ID { get; set; }

		[DataMember]
		public long TrainedTagID { get; set; }

		[DataMember]
		public byte[] Embedding { get; set; }

		[DataMember]
		public long SourceThumbnailID { get; set; }

		[DataMember]
		public string SourceRect { get; set; }

		[DataMember]
		public string SourceDescription { get; set; }
	}

	[DataContract(Name = "VideoGenre", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class VideoGenre
	{
		[DataMember]
		public long ID { get; set; }

		[DataMember]
		public string Title { get; set; }
	}

	[DataContract(Name = "CoverImage", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class CoverImage
	{
		[DataMember]
		public long VideoID { get; set; }

		[DataMember]
		public long FrontCoverCompanionID { get; set; }

		[DataMember]
		public long BackCoverCompanionID { get; set; }
	}

	[DataContract(Name = "ExtendedProperty", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class ExtendedProperty
	{
		[DataMember]
		public string Property { get; set; }

		[DataMember]
		public string Value { get; set; }
	}

	[DataContract(Name = "ExtendedPropertyVideoValue", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class ExtendedPropertyVideoValue
	{
		[DataMember]
		public long VideoID { get; set; }

		[DataMember]
		public string Value { get; set; }
	}

	[DataContract(Name = "PropertyMeta", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class PropertyMeta
	{
		[DataMember]
		public string Aspect { get; set; }

		[DataMember]
		public string Value { get; set; }
	}

	[DataContract(Name = "TagGroup", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class TagGroup
	{
		[DataMember]
		public long GroupID { get; set; }

		[DataMember]
		public string Name { get; set; }
	}

	[DataContract(Name = "SharedRoots", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class SharedRoots
	{
		[DataMember]
		public string VideoRoot { get; set; }

		[DataMember]
		public string PhotoRoot { get; set; }

		[DataMember]
		public string ActorRoot { get; set; }

		[DataMember]
		public bool UseIdBasedStreaming { get; set; }
	}

	[DataContract(Name = "Bin", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class Bin
	{
		[DataMember]
		public int BinID { get; set; }

		[DataMember]
		public int ParentID { get; set; }

		[DataMember]
		public string Label { get; set; }

		[DataMember]
		public uint Color { get; set; }

		/// <summary>
		/// The query is serialized inside the bin, so VideoQuery must also be a data contract that
		/// matches the server's.
		/// </summary>
		[DataMember]
		public VideoQuery Query { get; set; }
	}

	[DataContract(Name = "ThumbnailEntry", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class ThumbnailEntry
	{
		[DataMember]
		public long ID { get; set; }

		[DataMember]
		public long VideoFileID { get; set; }

		[DataMember]
		public double FrameTimeS { get; set; }

		[DataMember]
		public string Keyword { get; set; }

		[DataMember]
		public bool IsVisible { get; set; }

		/// <summary>
		/// With the buffered binding, a reply holding many preview images is held in memory whole,
		/// all images included.
		/// </summary>
		[DataMember]
		public byte[] Image { get; set; }

		[DataMember]
		public long Width { get; set; }

		[DataMember]
		public long Height { get; set; }

		[DataMember]
		public long FrameNo { get; set; }
	}

	[DataContract(Name = "Subtitle", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class Subtitle : System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// The event is not a data member and is never serialized. Handlers attached on the client
		/// stay local.
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// The -1 applies only to subtitles built on the client. The serializer creates received
		/// objects without running initializers, so their ID comes from the message, or is 0 if
		/// absent.
		/// </summary>
		[DataMember]
		public long ID { get; set; } = -1;

		[DataMember]
		public long VideoFileID { get; set; }

		[DataMember]
		public double StartTime { get; set; }

		[DataMember]
		public double EndTime { get; set; }

		[DataMember]
		public string Text { get; set; }
	}

	[DataContract(Name = "VideoPlaylist", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class VideoPlaylist
	{
		[DataMember]
		public long ID { get; set; }

		[DataMember]
		public string Name { get; set; }
	}

	[DataContract(Name = "SceneQuery", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class SceneQuery
	{
		[DataMember]
		public string[] IncludeKeywords { get; set; }

		/// <summary>
		/// These true defaults apply to queries built here and are sent unless the caller clears
		/// them. A received query lacking the member gets false.
		/// </summary>
		[DataMember]
		public bool IsIncludeKeywordsAND { get; set; } = true;

		/// <summary>
		/// This is a field, not a property, but it is serialized the same way under its own name.
		/// </summary>
		[DataMember]
		public ExtendedVideoQuery[] IncludeExtendedProperties;

		[DataMember]
		public bool IsIncludeExtendedPropertiesAND { get; set; } = true;

		[DataMember]
		public string[] IncludeSceneLabels { get; set; }

		[DataMember]
		public double SceneLabelMinConfidence { get; set; }

		[DataMember]
		public bool IsIncludeSceneLabelsAND { get; set; } = true;
	}

	[DataContract(Name = "SceneQueryResult", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class SceneQueryResult
	{
		[DataMember]
		public ThumbnailEntry[] SceneThumbnails { get; set; }

		[DataMember]
		public VideoFileEntry[] VideoFiles { get; set; }
	}

	[DataContract(Name = "ActorQuery", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class ActorQuery
	{
		[DataMember]
		public string[] IncludeKeywords { get; set; }

		[DataMember]
		public bool IsIncludeKeywordsAND { get; set; } = true;

		[DataMember]
		public string[] ExcludeKeywords { get; set; }

		[DataMember]
		public ActorQueryProperties Properties { get; set; }

		[DataMember]
		public bool IsIncludeCategoriesAND { get; set; } = true;
	}
}
