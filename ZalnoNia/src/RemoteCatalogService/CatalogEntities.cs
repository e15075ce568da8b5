// Client copies of the catalog service's data contracts (VideoCatalogService/src/CatalogEntities.cs): the
// contract Name, Namespace and member names match the server's, so its replies bind.
using System.Runtime.Serialization;

namespace ZalnoNia.RemoteCatalogService
{
	/// <summary>
	/// DataContractSerializer matches this type by the Name and Namespace pair in the attribute,
	/// not by the CLR class name. Renaming or moving the class is harmless, but changing either
	/// attribute value stops replies from binding.
	/// </summary>
	[DataContract(Name = "Actor", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class Actor
	{
		/// <summary>
		/// A DataMember with no explicit Name uses the property name as its element name, so
		/// renaming a property changes what is sent and read. An element missing from a reply
		/// leaves the property at its default, such as 0 or null.
		/// </summary>
		[DataMember]
		public int ID { get; set; }

		[DataMember]
		public string FirstName { get; set; }

		[DataMember]
		public string LastName { get; set; }

		[DataMember]
		public string Bio { get; set; }

		[DataMember]
		public string Link { get; set; }

		[DataMember]
		public double DesiredPortraitSize { get; set; }

		/// <summary>
		/// byte[] members travel as base64 text, so a 300 KB image takes about 400 KB in the
		/// message.
		/// </summary>
		[DataMember]
		public byte[] Image { get; set; }

		[DataMember]
		public string GUID { get; set; }
	}

	/// <summary>
	/// Carries the actor as a long ActorID, while Actor.ID is an int, so values read here must fit
	/// in an int before they are compared with or passed as an Actor's ID.
	/// </summary>
	[DataContract(Name = "ActorCompanionImage", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class ActorCompanionImage
	{
		[DataMember]
		public long ActorID { get; set; }

		[DataMember]
		public long ImageID { get; set; }

		[DataMember]
		public string Path { get; set; }

		[DataMember]
		public string ServerPath { get; set; }
	}

	[DataContract(Name = "VideoCompanionImage", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class VideoCompanionImage
	{
		[DataMember]
		public long VideoID { get; set; }

		[DataMember]
		public long ImageID { get; set; }

		[DataMember]
		public string Path { get; set; }

		[DataMember]
		public string ServerPath { get; set; }
	}

	[DataContract(Name = "Tag", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class Tag
	{
		[DataMember]
		public int TagID { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public int TagParentID { get; set; }

		/// <summary>
		/// Color is unsigned, so all 32 bits are carried as one value without a sign.
		/// </summary>
		[DataMember]
		public uint Color { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public byte[] Image { get; set; }

		[DataMember]
		public int KeywordType { get; set; }

		[DataMember]
		public string Link { get; set; }
	}

	/// <summary>
	/// TagInstance inherits every Tag member, and the serializer writes the base Tag members before
	/// ID and Confidence. Both classes must keep the same base and derived split as the server's
	/// contracts.
	/// </summary>
	[DataContract(Name = "TagInstance", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class TagInstance : Tag
	{
		[DataMember]
		public long ID { get; set; }

		[DataMember]
		public double Confidence { get; set; }
	}

	[DataContract(Name = "Archive", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class Archive
	{
		[DataMember]
		public int ID { get; set; }

		[DataMember]
		public string Title { get; set; }

		[DataMember]
		public string DeviceID { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public string DeviceRoot { get; set; }
	}

	[DataContract(Name = "VideoFileEntry", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class VideoFileEntry
	{
		[DataMember]
		public long ID { get; set; }

		[DataMember]
		public string FilePath { get; set; }

		[DataMember]
		public string ServerPath { get; set; }

		[DataMember]
		public double LengthSeconds { get; set; }

		[DataMember]
		public string Title { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public System.DateTime IndexTime { get; set; }

		[DataMember]
		public int Rating { get; set; }

		[DataMember]
		public int Genre { get; set; }

		[DataMember]
		public string Link { get; set; }

		[DataMember]
		public byte[] Image { get; set; }

		[DataMember]
		public string SHA256 { get; set; }

		[DataMember]
		public long FileSize { get; set; }

		/// <summary>
		/// Encrypted is a string, not a bool, so its text is passed through as given and not parsed
		/// here.
		/// </summary>
		[DataMember]
		public string Encrypted { get; set; }

		/// <summary>
		/// IV is sent beside Encrypted as raw bytes, and its length is not checked on this side.
		/// </summary>
		[DataMember]
		public byte[] IV { get; set; }

		[DataMember]
		public uint Color { get; set; }
	}

	[DataContract(Name = "ActorQueryProperties", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class ActorQueryProperties
	{
		[DataMember]
		public string FirstName { get; set; }

		[DataMember]
		public string LastName { get; set; }

		[DataMember]
		public string Bio { get; set; }

		[DataMember]
		public string Link { get; set; }
	}

	[DataContract(Name = "ExtendedVideoQuery", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class ExtendedVideoQuery
	{
		[DataMember]
		public string Property { get; set; }

		[DataMember]
		public string Value { get; set; }

		[DataMember]
		public string Value2 { get; set; }

		/// <summary>
		/// The enum in QueryOperator is serialized by member name, not by number, so renaming one
		/// of its members breaks queries as surely as renaming this property.
		/// </summary>
		[DataMember]
		public QueryType QueryOperator { get; set; }
	}

	[DataContract(Name = "ActorFaceEmbeddingEntry", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class ActorFaceEmbeddingEntry
	{
		[DataMember]
		public long ActorID { get; set; }

		/// <summary>
		/// The embedding is opaque bytes with no element count or type in the contract. The code
		/// that writes it and the code that reads it must agree on the layout.
		/// </summary>
		[DataMember]
		public byte[] Embedding { get; set; }

		[DataMember]
		public string SourceType { get; set; }
	}

	[DataContract(Name = "TrainedTagDTO", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class TrainedTagDTO
	{
		[DataMember]
		public long ID { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string ParentLabel { get; set; }

		[DataMember]
		public bool Enabled { get; set; }

		/// <summary>
		/// The two thresholds are plain doubles with no range checks in this class, so whatever the
		/// caller sets is sent unchanged.
		/// </summary>
		[DataMember]
		public double CosineThreshold { get; set; }

		[DataMember]
		public double MarginThreshold { get; set; }

		[DataMember]
		public string ModelId { get; set; }

		/// <summary>
		/// ExampleCount is filled in by the reply. Setting it on the client only changes the local
		/// copy.
		/// </summary>
		[DataMember]
		public int ExampleCount { get; set; }
	}
}
