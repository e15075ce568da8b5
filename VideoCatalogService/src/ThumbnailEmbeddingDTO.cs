/*
 * Data contract pairing a thumbnail ID with embedding bytes and the model identifier.
 */
using System.Runtime.Serialization;

namespace VideoCatalogService
{
	[DataContract]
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
