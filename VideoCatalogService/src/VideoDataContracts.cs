/*
 * Declares the serializable shapes that the catalog service sends and receives, along with a
 * static registry of catalog instances. The shapes cover face and scene detections, tag training
 * examples, thumbnails, subtitles, user and API-key records, and the queries used to filter
 * videos, scenes and actors. Most types are marked [DataContract] and their members [DataMember],
 * so a DataContractSerializer-based layer writes only the marked members.
 * VideoCatalogInstanceManager keeps every created catalog in a static dictionary keyed by an
 * increasing number. Callers create a catalog or fetch the default one to get an ID, then pass
 * that ID to GetVideoCatalog to obtain the catalog itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VideoCatalogService;

// Face detection result with bounding box, embedding, and optional actor match.
// BoundingBox is JSON-encoded [x, y, width, height] (0-1 normalized).
// Embedding is raw 512x float32 bytes (2048 bytes).
[DataContract]
public class VideoFaceDetectionDTO
{
    [DataMember]
    public long ID { get; set; }

    [DataMember]
    public long ThumbnailID { get; set; }

    [DataMember]
    public int FaceIndex { get; set; }

    [DataMember]
    public string BoundingBox { get; set; }       // JSON: [x,y,w,h]

    [DataMember]
    public byte[] Embedding { get; set; }

    [DataMember]
    public long MatchedActorID { get; set; }

    [DataMember]
    public double Confidence { get; set; }
};

// A single scene classification label with optional bounding box.
// Multiple entries per thumbnail supported (from NSFW tags, object detection, etc.).
[DataContract]
public class SceneClassificationEntryDTO
{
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
    public string ClassificationType { get; set; }  // "NSFW", "TimeOfDay"

    [DataMember]
    public string BoundingBox { get; set; }         // JSON: [x,y,w,h] or null for whole-frame
};

// DTO for a single tag training example (CLIP or face embedding + source).
[DataContract]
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

[DataContract]
public class VideoGenre
{
    [DataMember]
    public long ID { get; set; }

    [DataMember]
    public string Title { get; set; }
};

[DataContract]
public class CoverImage
{
    [DataMember]
    public long VideoID { get; set; }

    [DataMember]
    public long FrontCoverCompanionID { get; set; }

    [DataMember]
    public long BackCoverCompanionID { get; set; }
};

[DataContract]
public class ExtendedProperty
{
    [DataMember]
    public string Property { get; set; }

    [DataMember]
    public string Value { get; set; }
};

[DataContract]
public class ExtendedPropertyVideoValue
{
    [DataMember]
    public long VideoID { get; set; }

    [DataMember]
    public string Value { get; set; }
};

[DataContract]
public class PropertyMeta
{
    /// <summary>
    /// The parameterless constructor is for serializers that need one to build an instance;
    /// DataContractSerializer does not run constructors when it deserializes.
    /// </summary>
    public PropertyMeta() { }

    /// <summary>
    /// Convenience constructor that fills both members in one call; the result is the same as
    /// setting Aspect and Value through the properties.
    /// </summary>
    public PropertyMeta(string aspect, string value)
    {
        this.Aspect = aspect;
        this.Value = value;
    }

    [DataMember]
    public string Aspect { get; set; }

    [DataMember]
    public string Value { get; set; }
};

[DataContract]
public class TagGroup
{
    [DataMember]
    public long GroupID { get; set; }

    [DataMember]
    public string Name { get; set; }
};

[DataContract]
public class SharedRoots
{
    [DataMember]
    public string VideoRoot  { get; set; }

    [DataMember]
    public string PhotoRoot { get; set; }

    [DataMember]
    public string ActorRoot { get; set; }

    /// <summary>
    /// The false initializer only runs for objects built with new. DataContractSerializer skips
    /// initializers, so a payload without this member still yields false, the bool default.
    /// </summary>
    [DataMember]
    public bool UseIdBasedStreaming { get; set; } = false;
}

[DataContract]
public class HostingInfo
{
    [DataMember]
    public bool BuiltInHostingEnabled { get; set; }

    [DataMember]
    public bool AuthenticationRequired { get; set; }

    [DataMember]
    public string VideoFilesUrl  { get; set; }

    [DataMember]
    public string PhotoFilesUrl { get; set; }

    [DataMember]
    public string ActorFilesUrl { get; set; }

    /// <summary>
    /// Has the same name and default as SharedRoots.UseIdBasedStreaming, and the same initializer
    /// rule applies here.
    /// </summary>
    [DataMember]
    public bool UseIdBasedStreaming { get; set; } = false;
}

[DataContract]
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
    /// A bin carries a whole VideoQuery, which is serialized as a nested object with its own
    /// null-means-no-filter members.
    /// </summary>
    [DataMember]
    public VideoQuery Query { get; set; }
};

[DataContract]
public class VideoCollection
{
    [DataMember]
    public int CollectionID { get; set; }

    [DataMember]
    public int ParentCollectionID { get; set; }

    [DataMember]
    public string Label { get; set; }

    [DataMember]
    public string Color { get; set; }
};


[DataContract]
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
    /// The raw image bytes. ThumbnailRestEntry mirrors this type member for member but carries the
    /// image as a string instead.
    /// </summary>
    [DataMember]
    public byte[] Image { get; set; }

    [DataMember]
    public long Width { get; set; }
    [DataMember]
    public long Height { get; set; }
    [DataMember]
    public long FrameNo { get; set; }
};

[DataContract]
public class ThumbnailRestEntry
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
    /// The same image as ThumbnailEntry.Image, but held in a string; the encoding used to fill it
    /// is not set in this type.
    /// </summary>
    [DataMember]
    public string Image { get; set; }

    [DataMember]
    public long Width { get; set; }
    [DataMember]
    public long Height { get; set; }
    [DataMember]
    public long FrameNo { get; set; }
};

[DataContract]
public class VideoClip
{
    [DataMember]
    public int ID { get; set; }

    [DataMember]
    public long VideoFileID { get; set; }
    [DataMember]
    public double StartTime { get; set; }

    [DataMember]
    public double EndTime { get; set; }

};

[DataContract]
public class Subtitle
{
    /// <summary>
    /// Backing field that starts at -1, so a Subtitle created with new reports ID -1 until an ID is
    /// assigned. Deserialization skips field initializers, so a payload that lacks ID leaves it at
    /// 0.
    /// </summary>
    long _ID = -1;
    [DataMember]
    public long ID { get
        {
            return _ID;
        }set
        {
            _ID = value;
        } }
    [DataMember]
    public long VideoFileID { get; set; }
    [DataMember]
    public double StartTime { get; set; }

    [DataMember]
    public double EndTime { get; set; }

    [DataMember]
    public string Text { get; set; }
};

[DataContract]
public class VideoPlaylist
{
    [DataMember]
    public long ID { get; set; }

    [DataMember]
    public string Name { get; set; }
};

[DataContract]
public class VideoQuery
{
    [DataMember]
    public string[] IncludeKeywords { get; set; } = null; // null = no filter

    [DataMember]
    public bool IsIncludeKeywordsAND { get; set; } = true; // true = AND, false = OR

    [DataMember]
    public string[] ExcludeKeywords { get; set; } = null; // null = no filter

    [DataMember]
    public long[] IncludeActors { get; set; } = null; // null = no filter

    [DataMember]
    public long[] IncludeArchives { get; set; } = null; // null = no filter

    [DataMember]
    public string IncludeSubtitle { get; set; } = null; // find keyword within subtitles

    /// <summary>
    /// Unlike its neighbours, this is a public field rather than a property; [DataMember]
    /// serializes it just the same, and null means no filter.
    /// </summary>
    [DataMember]
    public ExtendedVideoQuery[] IncludeExtendedProperties = null; // null = no filter

    [DataMember]
    public VideoQueryProperties Properties { get; set; } = null; // null = no filter

    [DataMember]
    public bool IsIncludeExtendedPropertiesAND { get; set; } = true;

    /// <summary>
    /// Like the other AND flags, it defaults to true, so a query built with new and left untouched
    /// takes the AND path.
    /// </summary>
    [DataMember]
    public bool IsIncludeCategoriesAND { get; set; } = true;

};

[DataContract]
public class SceneQuery
{
    [DataMember]
    public string[] IncludeKeywords { get; set; } = null; // null = no filter

    [DataMember]
    public bool IsIncludeKeywordsAND { get; set; } = true; // true = AND, false = OR

    /// <summary>
    /// A public field rather than a property, as in VideoQuery; it is still serialized through
    /// [DataMember].
    /// </summary>
    [DataMember]
    public ExtendedVideoQuery[] IncludeExtendedProperties = null; // null = no filter

    [DataMember]
    public bool IsIncludeExtendedPropertiesAND { get; set; } = true;

    [DataMember]
    public string[] IncludeSceneLabels { get; set; } = null;

    /// <summary>
    /// Defaults to 0.0, so a query that only fills IncludeSceneLabels sets no higher confidence
    /// cut-off.
    /// </summary>
    [DataMember]
    public double SceneLabelMinConfidence { get; set; } = 0.0;

    [DataMember]
    public bool IsIncludeSceneLabelsAND { get; set; } = true;
};

public class SceneQueryResult
{
    [DataMember]
    public ThumbnailEntry[] SceneThumbnails { get; set; }

    [DataMember]
    public VideoFileEntry[] VideoFiles { get; set; }
};

[DataContract]
public class ActorQuery
{
    [DataMember]
    public string[] IncludeKeywords { get; set; } = null; // null = no filter

    [DataMember]
    public bool IsIncludeKeywordsAND { get; set; } = true; // true = AND, false = OR

    [DataMember]
    public string[] ExcludeKeywords { get; set; } = null; // null = no filter

    [DataMember]
    public ActorQueryProperties Properties { get; set; } = null; // null = no filter

    [DataMember]
    public bool IsIncludeCategoriesAND { get; set; } = true;

};

[DataContract]
public class AuthResult
{
    [DataMember]
    public bool    Success { get; set; }
    [DataMember]
    public string  SessionToken { get; set; }
    /// <summary>
    /// Not nullable, so a failed AuthResult still carries a DateTime, DateTime.MinValue unless
    /// something sets it.
    /// </summary>
    [DataMember]
    public DateTime ExpiresAt { get; set; }
    [DataMember]
    public UserRole Role { get; set; }
    [DataMember]
    public string  ErrorMessage { get; set; }
    [DataMember]
    public long UserID { get; set; }
    [DataMember]
    public string Username { get; set; }
};

[DataContract]
public class CatalogUser
{
    [DataMember]
    public long     ID { get; set; }
    [DataMember]
    public string   Username { get; set; }
    [DataMember]
    public UserRole Role { get; set; }
    [DataMember]
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Nullable, unlike CreatedAt, so this member can be left empty.
    /// </summary>
    [DataMember]
    public DateTime? LastLogin { get; set; }
    [DataMember]
    public bool     IsActive { get; set; }
};

[DataContract]
public class ApiKeyInfo
{
    [DataMember]
    public long     ID { get; set; }
    [DataMember]
    public long     UserID { get; set; }
    [DataMember]
    public string   Name { get; set; }
    [DataMember]
    public UserRole Role { get; set; }
    [DataMember]
    public DateTime CreatedAt { get; set; }
    [DataMember]
    public DateTime? LastUsedAt { get; set; }
    /// <summary>
    /// Nullable, so a key record can carry no expiry value at all.
    /// </summary>
    [DataMember]
    public DateTime? ExpiresAt { get; set; }
    [DataMember]
    public bool     IsActive { get; set; }
    [DataMember]
    public string   Key { get; set; }
};

public class VideoCatalogInstanceManager
{
    /// <summary>
    /// Shared counter for new catalog IDs. Because it is post-incremented, the first catalog gets
    /// 0, the next gets 1, and so on. Nothing in this class removes entries or resets the counter,
    /// so an ID is never handed out twice while the process runs.
    /// </summary>
    static long m_NextServiceID = 0;
    /// <summary>
    /// Holds every catalog created through CreateVideoCatalog, keyed by its ID; the instances stay
    /// here for the life of the process.
    /// </summary>
    static Dictionary<long, VideoCatalog> m_ServiceCollection = new Dictionary<long, VideoCatalog>();

    // Persistent default instance — created on first use, stays alive
    static long m_DefaultInstanceID = -1;
#pragma warning disable IDE1006
    /// <summary>
    /// Within this class it is only read or written through CatalogFilePath; CreateVideoCatalog
    /// does not pass it to the catalogs it builds.
    /// </summary>
    static string m_CatalogFilePath = null;
#pragma warning restore IDE1006

    public static string CatalogFilePath { get { return m_CatalogFilePath; } set { m_CatalogFilePath = value; } }

    public static long CreateVideoCatalog()
    {
        // Post-increment returns the current value and then advances it. With the counter at 3,
        // this catalog gets ID 3 and the counter becomes 4.
        long newID = m_NextServiceID++;

        // Every catalog made here is a SQLiteVideoCatalog, handed out as the VideoCatalog base
        // type.
        m_ServiceCollection[newID] = new SQLiteVideoCatalog();

        return newID;
    }

    /// <summary>
    /// Returns the ID of the persistent default instance, creating it on first call.
    /// The default instance stays alive so in-memory state (temp actors, tags) survives across requests.
    /// </summary>
    public static long GetOrCreateDefaultInstance()
    {
        // -1 marks the default as not yet created, and it can never clash with a real ID because
        // IDs start at 0. The default takes whatever ID the counter holds at that moment: if two
        // catalogs were created before the first call, the default gets ID 2.
        if (m_DefaultInstanceID == -1)
        {
            m_DefaultInstanceID = CreateVideoCatalog();
            Console.WriteLine($"Created default VideoCatalog instance: {m_DefaultInstanceID}");
        }
        return m_DefaultInstanceID;
    }

    /*************************************************************************
       Retrieves a catalog interface from a service ID.
       Returns:  VideoCatalog or null (on failure)
   *************************************************************************/
    public static VideoCatalog GetVideoCatalog(long service_id)
    {
        // Stays null unless the lookup succeeds, and null is what callers receive for an unknown
        // ID.
        VideoCatalog service = null;

        try
        {
            // The dictionary indexer throws KeyNotFoundException for an ID that was never created.
            // The catch below turns that into a console line and a null return, so callers must
            // check for null rather than catch an exception.
            service = m_ServiceCollection[service_id];
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to GetVideoCatalog from id:" + ex.Message);
        }

        return service;
    }
}
