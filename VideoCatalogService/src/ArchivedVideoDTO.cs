/*
 * Data contract carrying an archive ID and its time as text.
 */
using System.Runtime.Serialization;

namespace VideoCatalogService
{
	[DataContract]
	public class ArchivedVideoDTO
	{
		[DataMember]
		public int ArchiveID { get; set; }

		[DataMember]
		public string ArchiveTime { get; set; }
	}
}
