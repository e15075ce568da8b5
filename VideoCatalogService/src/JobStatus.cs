using System;
using System.Runtime.Serialization;

namespace VideoCatalogService
{
	/// <summary>Progress snapshot for an in-service backup, polled by remote clients.</summary>
	[DataContract]
	public class BackupStatus
	{
		[DataMember]
		public string State { get; set; }

		[DataMember]
		public string Phase { get; set; }

		/// <summary>
		/// -1 means the percentage is not known yet.
		/// </summary>
		[DataMember]
		public int Percent { get; set; }

		/// <summary>
		/// -1 means no estimate is available.
		/// </summary>
		[DataMember]
		public int EtaSeconds { get; set; }

		/// <summary>
		/// On success this holds the backup path; on failure it holds the error text.
		/// </summary>
		[DataMember]
		public string Result { get; set; }

		/// <summary>
		/// Empty unless the backup succeeded with something worth reporting.
		/// </summary>
		[DataMember]
		public string Warning { get; set; }
	}

	/// <summary>Progress snapshot for an in-service recovery, polled by remote clients.</summary>
	[DataContract]
	public class RecoverStatus
	{
		[DataMember]
		public string State { get; set; }

		[DataMember]
		public string Phase { get; set; }

		[DataMember]
		public int Percent { get; set; }

		[DataMember]
		public int EtaSeconds { get; set; }

		/// <summary>
		/// Name of the table being copied at the moment.
		/// </summary>
		[DataMember]
		public string Table { get; set; }

		[DataMember]
		public int TablesDone { get; set; }

		[DataMember]
		public int TablesTotal { get; set; }

		[DataMember]
		public long RowsCopied { get; set; }

		/// <summary>Unreadable areas within copied tables — those tables are named in <see cref="Tables"/>.</summary>
		[DataMember]
		public long DamagedAreas { get; set; }

		/// <summary>Rows beyond a lost length found past an unreadable area.</summary>
		[DataMember]
		public long RowsReclaimed { get; set; }

		/// <summary>Rows that could not be read at all.</summary>
		[DataMember]
		public long RowsUnreadable { get; set; }

		/// <summary>Rows inside a region that is lost entirely — still discarded.</summary>
		[DataMember]
		public long RowsInLostAreas { get; set; }

		/// <summary>Tables that could not be read at all (permanent lost area, or never reached).</summary>
		[DataMember]
		public int TablesFailed { get; set; }

		[DataMember]
		public string Result { get; set; }

		[DataMember]
		public string Details { get; set; }

		/// <summary>
		/// Set by the recovery itself; the job code here never assigns it.
		/// </summary>
		[DataMember]
		public bool Verified { get; set; }

		/// <summary>The tables that were copied despite damage.</summary>
		[DataMember]
		public RecoverTableResult[] Tables { get; set; }

		[DataMember]
		public int TablesCreated { get; set; }

		[DataMember]
		public int TablesCreateFailed { get; set; }

		[DataMember]
		public int IndexesCreated { get; set; }

		[DataMember]
		public int IndexesFailed { get; set; }

		[DataMember]
		public long SourceBytes { get; set; }

		[DataMember]
		public long RecoveredBytes { get; set; }

		// Disk-full failures, so the client can show the drive and the sums rather than a bare code.
		// Empty code means the failure was not a space problem.
		[DataMember]
		public string ErrorCode { get; set; }

		[DataMember]
		public string ErrorDrive { get; set; }

		[DataMember]
		public long NeededBytes { get; set; }

		[DataMember]
		public long FreeBytes { get; set; }

		/// <summary>The raw error, for detail text on a disk failure.</summary>
		[DataMember]
		public string ErrorDetail { get; set; }

		/// <summary>Shallow copy, so polling getters can hand out consistent snapshots.</summary>
		public RecoverStatus Clone()
		{
			// Reference members such as Tables are shared with the original, not copied.
			return (RecoverStatus)MemberwiseClone();
		}
	}

	/// <summary>
	/// Copy-recovery outcome for one table.
	/// </summary>
	[DataContract]
	public class RecoverTableResult
	{
		[DataMember]
		public string Name { get; set; }

		/// <summary>True for tables inside the catalog's internal search index.</summary>
		[DataMember]
		public bool IsSearchIndex { get; set; }

		[DataMember]
		public long Copied { get; set; }

		/// <summary>Rows that could not be read at all.</summary>
		[DataMember]
		public long Unreadable { get; set; }

		/// <summary>Separate unreadable areas.</summary>
		[DataMember]
		public long DamagedAreas { get; set; }

		/// <summary>Rows beyond a lost length found and copied.</summary>
		[DataMember]
		public long Reclaimed { get; set; }

		/// <summary>Last row that may have existed beyond a lost region.</summary>
		[DataMember]
		public long LostUpTo { get; set; }

		/// <summary>Table or index could not be read at all.</summary>
		[DataMember]
		public bool Failed { get; set; }
	}
}
