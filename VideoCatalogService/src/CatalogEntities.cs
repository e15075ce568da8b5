/*
 * Declares the catalog's data contracts: property bags for actors, companion images, tags and tag
 * applications, archives, video files, query filters, face embeddings, trained tags and user
 * sessions. DataContractSerializer can read and write them because each class carries
 * [DataContract] and each property [DataMember]. The classes hold no logic and share no state, and
 * they refer to one another only through id values such as ActorID or VideoID. A comparer nested
 * in SQLiteVideoCatalog checks a bare video index against VideoFileEntry.ID.
 */
using System;
using System.Runtime.Serialization;

namespace VideoCatalogService
{
    // Data classes moved here from the older catalog (src/ZalnoNia/VideoCatalog.cs, namespace ZalnoNia),
    // with the members the current catalog reads and writes.

    [DataContract]
    public class Actor {
        /// <summary>
        /// Only properties marked [DataMember] are serialized, so a property added to any class
        /// here without that attribute is left out of the data without any error.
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
        /// The portrait bytes are carried inline, so every serialized Actor holds the whole image,
        /// and a null array is written as a nil element.
        /// </summary>
        [DataMember]
        public byte[] Image { get; set; }
        [DataMember]
        public string GUID { get; set; }
    };

    [DataContract]
    public class ActorCompanionImage {
        [DataMember]
        public long ActorID { get; set; }
        [DataMember]
        public long ImageID { get; set; }
        /// <summary>
        /// Path and ServerPath are independent strings, and nothing in this class keeps them
        /// consistent with each other.
        /// </summary>
        [DataMember]
        public string Path { get; set; }
        [DataMember]
        public string ServerPath { get; set; }
    };

    [DataContract]
    public class VideoCompanionImage {
        [DataMember]
        public long VideoID { get; set; }
        [DataMember]
        public long ImageID { get; set; }
        [DataMember]
        public string Path { get; set; }
        [DataMember]
        public string ServerPath { get; set; }
    };

    [DataContract]
	public class Tag
	{
        [DataMember]
        public int TagID { get; set; }

        [DataMember]
        public string Name{ get; set; }

        /// <summary>
        /// This refers to another tag by its TagID; an unset value reads as 0, and nothing here
        /// checks that the referenced tag exists.
        /// </summary>
        [DataMember]
        public int TagParentID { get; set; }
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
    };

    /// <summary>
    /// A tag as applied to one video, thumbnail or actor: ID is the row of that application.
    /// </summary>
    [DataContract]
    public class TagInstance : Tag
    {
        [DataMember]
        public long ID { get; set; }
        /// <summary>
        /// Confidence is a plain double, and no range is enforced on it here.
        /// </summary>
        [DataMember]
        public double Confidence { get; set; }
    };

    [DataContract]
	public class Archive
	{
        [DataMember]
		public int ID{ get; set; }

        [DataMember]
        public string Title{ get; set; }

        [DataMember]
        public string DeviceID{ get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string DeviceRoot { get; set; }
    };

    [DataContract]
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
        /// <summary>
        /// DateTime serializes together with its Kind, so code that compares IndexTime with the
        /// current time must use the same Kind.
        /// </summary>
        [DataMember]
        public DateTime IndexTime { get; set; }
        [DataMember]
        public int Rating { get; set; }
        [DataMember]
        public int Genre { get; set; }
        [DataMember]
        public string Link { get; set; }
        [DataMember]
        public byte[] Image { get; set; }
        /// <summary>
        /// The hash is kept as text, and this class does not fix its encoding or letter case.
        /// </summary>
        [DataMember]
        public string SHA256 { get; set; }
        [DataMember]
        public long FileSize { get; set; }
        [DataMember]
        public string Encrypted { get; set; }
        [DataMember]
        public byte[] IV { get; set; }
        [DataMember]
        public uint Color { get; set; }
    };

    [DataContract]
    public class VideoQueryProperties
    {
        [DataMember]
        public long ID { get; set; }
        [DataMember]
        public int VideoID { get; set; }
        [DataMember]
        public string FilePath { get; set; }
        [DataMember]
        public double LengthSeconds { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public DateTime IndexTime { get; set; }
        [DataMember]
        public int Rating { get; set; }
        [DataMember]
        public string RatingCompare { get; set; }
        [DataMember]
        public int Genre { get; set; }
        [DataMember]
        public string Link { get; set; }
        [DataMember]
        public string SHA256 { get; set; }
        [DataMember]
        public long FileSize { get; set; }
    }

    [DataContract]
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

    /// <summary>
    /// One extended-property condition of a query; a null Property matches the value against every
    /// property of the video.
    /// </summary>
    [DataContract]
    public class ExtendedVideoQuery
    {
        [DataMember]
        public string Property { get; set; }
        [DataMember]
        public string Value { get; set; }
        [DataMember]
        public string Value2 { get; set; }
        /// <summary>
        /// This class only carries one condition: the operator together with Value and, where it is
        /// used, Value2.
        /// </summary>
        [DataMember]
        public QueryType QueryOperator { get; set; }
    }

    [DataContract]
    public class ActorFaceEmbeddingEntry
    {
        [DataMember]
        public long ActorID { get; set; }
        [DataMember]
        public byte[] Embedding { get; set; }
        [DataMember]
        public string SourceType { get; set; }
    }

    [DataContract]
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
        /// Each trained tag carries its own cosine and margin limits, so no single shared constant
        /// applies to all tags.
        /// </summary>
        [DataMember]
        public double CosineThreshold { get; set; }
        [DataMember]
        public double MarginThreshold { get; set; }
        [DataMember]
        public string ModelId { get; set; }
        [DataMember]
        public int ExampleCount { get; set; }
    }

    [DataContract]
    public class UserSession
    {
        [DataMember]
        public long UserID { get; set; }
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public UserRole Role { get; set; }
        /// <summary>
        /// ExpiresAt carries its Kind as well, so a check against the current time must use the
        /// same Kind to avoid an offset error.
        /// </summary>
        [DataMember]
        public DateTime ExpiresAt { get; set; }
    }

    public partial class SQLiteVideoCatalog
    {
        /// <summary>
        /// CompareToVideoIndex lets a bare index be compared directly with a VideoFileEntry by its
        /// ID, without building a whole entry.
        /// </summary>
        public class CompareToVideoIndex : IComparable
        {
            public long VideoIndex { get; set; }
            public int CompareTo(object obj)
            {

                // Any object that is not a VideoFileEntry, including null, makes `as` return null,
                // and that object is then ranked after this index.
                VideoFileEntry ent2 = obj as VideoFileEntry;
                if (ent2 == null)
                    return -1;

                // With VideoIndex 5, an entry with ID 9 gives -1, ID 5 gives 0 and ID 2 gives 1.
                return this.VideoIndex.CompareTo(ent2.ID);


            }
        }
    }
}
