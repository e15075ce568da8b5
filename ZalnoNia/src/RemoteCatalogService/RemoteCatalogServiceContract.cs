/*
 * Declares two data contracts for the DataContractSerializer, matched to a service schema by
 * contract name and namespace rather than by class name.
 */
using System.Runtime.Serialization;

namespace ZalnoNia.RemoteCatalogService
{
	/// <summary>
	/// Renaming the class is harmless, but changing Name or Namespace breaks matching with the
	/// other side's contract.
	/// </summary>
	[DataContract(Name = "ArchivedVideoDTO", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class ArchivedVideoDTO
	{
		[DataMember]
		public int ArchiveID { get; set; }

		/// <summary>
		/// The archive time stays a plain string, so no date parsing happens here.
		/// </summary>
		[DataMember]
		public string ArchiveTime { get; set; }
	}

	/// <summary>
	/// Stored thumbnail embedding, matching the server's ThumbnailEmbeddingDTO data contract.
	/// </summary>
	[DataContract(Name = "ThumbnailEmbeddingDTO", Namespace = "http://schemas.datacontract.org/2004/07/VideoCatalogService")]
	public class ThumbnailEmbeddingDTO
	{
		[DataMember]
		public long ThumbnailID { get; set; }

		[DataMember]
		public byte[] Embedding { get; set; }

		[DataMember]
		public string ModelId { get; set; }
	}
}
