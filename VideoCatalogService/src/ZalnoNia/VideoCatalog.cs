/*
 * Declares the serializable data contracts and the VideoCatalog interface for a catalog of video
 * files, actors, tags, archives, thumbnails and companion images. The contracts refer to each
 * other through numeric IDs instead of object references: ActorCompanionImage carries an ActorID,
 * VideoCompanionImage a VideoID, ThumbnailEntry a VideoFileID, and CoverImage two companion image
 * IDs. Searches nest VideoQueryProperties inside a VideoQuery, and SearchThumbnails takes a
 * VideoQuery together with a SceneQuery and answers with a SceneQueryResult holding thumbnails and
 * video files side by side. The IDs mix int and long widths, so values moving from int to long
 * widen implicitly while the reverse needs an explicit cast.
 */
using System;
using System.Data.SQLite;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.ServiceModel.Web;
using System.ServiceModel;

namespace ZalnoNia
{
    /// <summary>
    /// With DataContractSerializer only [DataMember] properties travel, each under its own property
    /// name unless a Name is set. Renaming one of these properties therefore changes its serialized
    /// name, and a peer still using the old name loses the value.
    /// </summary>
    [DataContract]
    public class Actor {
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
        [DataMember]
        public byte[] Image { get; set; }
        [DataMember]
        public string GUID { get; set; }
    };

    /// <summary>
    /// ActorID and ImageID are long, while Actor.ID is int, so an Actor's ID widens into ActorID
    /// without a cast. Path and ServerPath are separate strings, and the interface's
    /// AddActorCompanionImage takes both.
    /// </summary>
    [DataContract]
    public class ActorCompanionImage {
        [DataMember]
        public long ActorID { get; set; }
        [DataMember]
        public long ImageID { get; set; }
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

    /// <summary>
    /// ID is long here, while VideoFileEntry.Genre and VideoQueryProperties.Genre are int.
    /// SetVideoGenre takes a title string rather than either ID.
    /// </summary>
    [DataContract]
    public class VideoGenre {
        [ DataMember]
        public long ID { get; set; }
        [DataMember]
        public string Title { get; set; }
    };

    /// <summary>
    /// Both IDs are long, but SetCoverImages accepts them as int, so passing values read from this
    /// type back in needs an explicit narrowing cast.
    /// </summary>
    [DataContract]
	public class CoverImage
	{
        [DataMember]
        public long FrontCoverCompanionID { get; set; }
        [DataMember]
        public long BackCoverCompanionID { get; set; }
    };

    /// <summary>
    /// The interface uses this one type for video, actor and thumbnail tags alike, so a TagID only
    /// has meaning together with the call that produced it.
    /// </summary>
    [DataContract]
	public class Tag
	{
        [DataMember]
        public int TagID { get; set; }

        [DataMember]
        public string Name{ get; set; }
    };

    /// <summary>
    /// ID is int, while GetArchive, DeleteArchive and ArchiveVideo take long archive IDs and
    /// UpdateArchiveMedia takes an int.
    /// </summary>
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

    /// <summary>
    /// Image and IV are byte arrays that serialize inline with the entry. The GetVideoFileEntry
    /// call has an exclude_image flag, and GetVideoFileImage returns the image on its own.
    /// </summary>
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
        [DataMember]
        public string SHA256 { get; set; }
        [DataMember]
        public long FileSize { get; set; }
        [DataMember]
        public string Encrypted { get; set; }
        [DataMember]
        public byte[] IV { get; set; }
    };

    /// <summary>
    /// VideoFileID is long, the same width as VideoFileEntry.ID. A frame position can be given both
    /// as FrameTimeMS (double) and as FrameNo (long), and the two fields are independent.
    /// </summary>
    [DataContract]
    public class ThumbnailEntry
    {
        [DataMember]
        public long ID { get; set; }
        [DataMember]
        public long VideoFileID { get; set; }
        [DataMember]
        public double FrameTimeMS { get; set; }
        [DataMember]
        public string Keyword { get; set; }
        /// <summary>
        /// The serializer does not run constructors, so when IsVisible is missing from a message it
        /// arrives as false.
        /// </summary>
        [DataMember]
        public bool IsVisible { get; set; }
        [DataMember]
        public byte[] Image { get; set; }
        [DataMember]
        public long Width { get; set; }
        [DataMember]
        public long Height { get; set; }
        [DataMember]
        public long FrameNo { get; set; }
    };
    
    /// <summary>
    /// All numeric and DateTime members are value types, so unset fields read as 0, 0.0 or
    /// DateTime.MinValue. A query built from this type cannot tell "not given" apart from an actual
    /// zero by the types alone.
    /// </summary>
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
        /// <summary>
        /// RatingCompare is a free string carried next to Rating, and its accepted values are not
        /// constrained by this type.
        /// </summary>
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
    
    /// <summary>
    /// Array members that are absent from a message stay null rather than empty, because the
    /// serializer skips constructors. Code reading IncludeKeywords, ExcludeKeywords, IncludeActors
    /// and the others has to handle null as well as a zero-length array.
    /// </summary>
    [DataContract]
    public class VideoQuery
    {
        [DataMember]
        public string[] IncludeKeywords { get; set; }
        [DataMember]
        public bool IsIncludeKeywordsAND { get; set; }
        [DataMember]
        public string[] IncludeThumbnailKeywords { get; set; }
        [DataMember]
        public string[] ExcludeKeywords { get; set; }
        [DataMember]
        public string[] ExcludeThumbnailKeywords { get; set; }
        [DataMember]
        public long[] IncludeActors { get; set; }
        [DataMember]
        public long[] IncludeArchives { get; set; }
        [DataMember]
        public VideoQueryProperties Properties { get; set; }
    }

    /// <summary>
    /// This type holds only keyword inclusion and the AND flag. SearchThumbnails pairs it with a
    /// full VideoQuery, which supplies the video-level filters.
    /// </summary>
    public class SceneQuery
    {
        [DataMember]
        public string[] IncludeKeywords { get; set; }
        [DataMember]
        public bool IsIncludeKeywordsAND { get; set; }
    }

    /// <summary>
    /// Thumbnails and video files come back as two separate arrays. Each thumbnail's VideoFileID
    /// can be matched against the ID of an entry in VideoFiles.
    /// </summary>
    public class SceneQueryResult
    {
        [DataMember]
        public ThumbnailEntry[] SceneThumbnails { get; set; }
        [DataMember]
        public VideoFileEntry[] VideoFiles { get; set; }
    }

    /// <summary>
    /// No explicit values are assigned, so the members count up from DISCONNECTED = 0 to
    /// ERROR_PASSWORD_WRONG = 5. Inserting a member in the middle shifts the numeric value of every
    /// later one, though serialization itself goes by member name.
    /// </summary>
    [DataContract]
    public enum ConnectionStatus
    {
        [EnumMember]
        DISCONNECTED,
        [EnumMember]
        CONNECTING,
        [EnumMember]
        CONNECTED,
        [EnumMember]
        ERROR_CATALOG_MISSING,
        [EnumMember]
        ERROR_CONNECTION,
        [EnumMember]
        ERROR_PASSWORD_WRONG
    };
    public delegate void ThumbnailCallback(ThumbnailEntry entry);

    /// <summary>
    /// Operations are grouped under the ACTORS, THUMBNAILS, COMPANION IMAGES, ARCHIVES and
    /// UTILITIES headers. Creation methods return int IDs, while most lookups and updates take
    /// long.
    /// </summary>
    public interface VideoCatalog
    {
        /// <summary>
        /// The bool result has only two values, whereas ConnectionStatus has three distinct ERROR_
        /// members that GetConnectionStatus can report.
        /// </summary>
        bool Connect(string arg, string catalog_file);

        void Vacuum();


        void ChangePassword(string new_password);

        void Disconnect();

        string GetServerVersion();

        ConnectionStatus GetConnectionStatus();

        void LogString(string message);

        void SetLogToConsole(bool enable);

        void SetLogFile(string log_file_path);

        void CloseLogFile();

        /// <summary>
        /// The result is int, while VideoFileEntry.ID is long, so the returned value widens into
        /// that field implicitly.
        /// </summary>
        int AddVideo(string path, string title, double video_length, string description, int genre, int rating, string link, byte[] preview, long file_size, string encrypted, byte[] IV);

        void RemoveVideoByID(long video_id);

        void DeleteVideoFile(string file_path);

        void MergeVideo(long video_id_to_remove, long keep_video_file_id);

        VideoFileEntry[] SearchVideos(VideoQuery video_query);

        /// <summary>
        /// This is the only search that takes two query objects. Its result type keeps scene
        /// thumbnails and video files in separate arrays.
        /// </summary>
        SceneQueryResult SearchThumbnails(VideoQuery video_query, SceneQuery scene_query);

        int GetVideoFileID(string path);

        VideoFileEntry GetVideoFileEntry(long video_id, bool exclude_image);

        byte[] GetVideoFileImage(long video_id);

        void SetVideoFileImage(long video_file_id, byte[] image_data);

        void SetVideoGenre(long video_file_id, string genre_title);

        void SetVideoProperty(long video_id, string property_name, string value);

        bool UpdateVideoFilePath(string Source, string Destination);

        Tag[] GetTagsForVideos(long[] selected_videos);

        bool RemoveTagsFromVideo(long TagInstanceID);

        int CreateVideoTag(string tag_text);

        int TagVideo(long video_id, string entered_keyword_string);

        Tag[] GetAllVideoTags();

        /// <summary>
        /// The dictionary keys are long, and max_nof_items is an int cap on how many entries the
        /// call requests.
        /// </summary>
        Dictionary<long, VideoFileEntry> GetRandomVideoFileEntries(int max_nof_items);

        //ACTORS
        void ImportActors(VideoCatalog source, long[] actor_ids);

        Tag[] GetAllActorTags();

        Tag[] GetActorTags(long actor_id);

        int GetActorTagID(string tag_text);

        int CreateActorTag(string tag_text);

        /// <summary>
        /// Like GetActorsForVideo, this takes a skip_image_data flag next to the filters, while
        /// GetActorPortrait returns a portrait as a separate byte array.
        /// </summary>
        Actor[] GetActors(string[] tag_filter, string surename_filter, string lastname_filter, bool skip_image_data);

        Actor[] GetActorsForVideo(long VideoID, bool skip_image_data);

        int AddActorToDB(Actor actor);

        void UpdateActor(Actor actor);

        void AddActorTag(long actor_id, long tag_id);

        void TagActor(long actor_id, string tag_text);

        void RemoveActorCompanionImage(long actor_companion_image_id);

        void DeleteActorTag(long actor_tag_id);

        long AddActorCompanionImage(long actor_id, string path, string server_path);

        void SetActorCompanionImageProperty(long image_id, string property, string value);

        /// <summary>
        /// This takes an int actor ID, as do IsActorUsed and DeleteActor, while the companion image
        /// and tag calls take long.
        /// </summary>
        Actor GetActor(int actor_id);

        bool IsActorUsed(int actor_id);

        void DeleteActor(int actor_id);

        void AddActorToVideo(long video_id, long actor_id);

        void RemoveActorFromVideo(long video_id, long actor_id);

        Actor[] GetCast(long[] video_list);

        ActorCompanionImage[] GetActorCompanionImages(long actor_id);

        int GetActorTagIDFromTaggedActorID(long tag_id);

        void DeleteTaggedActors(long tagged_actor_id);

        byte[] GetActorPortrait(long actor_id);

        //THUMBNAILS
        Tag[] GetTagsForThumbs(long[] selected_thumbs);

        bool RemoveTagsFromThumbnails(long TagInstanceID);

        void AddVideoThumbnail(ThumbnailEntry thumbnail_entry);

        int TagThumbs(long[] thumb_list, string entered_keyword_string);

        byte[] GetThumbnailImageFromID(long thumb_id);

        ThumbnailEntry GetThumbnail(long thumbnail_id);

        Tag[] GetThumbnailTags();

        void DeleteThumbnail(long thumb_id);

        /// <summary>
        /// The include_image_data flag mirrors the thumbnail Image field. GetThumbnailsIDsForVideo
        /// returns only the long IDs.
        /// </summary>
        Dictionary<long, ThumbnailEntry> GetThumbnailsForVideo(long video_id, bool include_image_data);

        long[] GetThumbnailsIDsForVideo(long video_id);

        CoverImage[] GetAllCoverImages();

        CoverImage GetCoverImagesForVideo(long video_id);

        //COMPANION IMAGES
    
        void AddCompanionImages(long video_file_id, string[] image_paths);

        long AddCompanionImage(long video_file_id, string image_path, string server_path);

        void RemoveVideoCompanionImage(long companion_image_id);

        int GetCompanionImageID(int VideoFileID, string escaped_path);

        int GetVideoFileIDForCompanionImage(string path);

        void SetCompanionImageProperty(long image_id, string property, string value);

        /// <summary>
        /// The cover IDs are int here but long in CoverImage, the type returned by
        /// GetCoverImagesForVideo.
        /// </summary>
        void SetCoverImages(long video_file_id, int front_cover_id, int back_cover_id);

        bool UpdateCompanionImagePath(string Source_path, string Destination_path);

        void SetCompanionImagePath(long image_id, string new_path);

        VideoCompanionImage[] GetVideoCompanionImages(long video_id);

        VideoCompanionImage[] GetAllVideoCompanionImages();

        void DeleteImageCompanionFile(string file_path);

        void RemoveImageFile(long video_id, long image_id);

        //ARCHIVES

        int CreateArchiveMedia(string title, string description, string device_identifier, string device_root);

        void DeleteArchive(long archive_id);

        /// <summary>
        /// The archive is identified by the int m_SelectedArchiveID, unlike DeleteArchive and
        /// GetArchive, which take long.
        /// </summary>
        void UpdateArchiveMedia(int m_SelectedArchiveID, string title, string description, string device_identifier, string device_root);

        Archive GetArchive(long archive_id);

        Archive[] GetArchives();

        long[] GetArchivesForVideo(long video_id);

        void ArchiveVideo(long video_id, long archive_id);

        //UTILITIES
        String[] GetAllTagNames();

        Tag[] GetVideoTags();

        VideoGenre[] GetGenres();

        long GetNofVideos();

        long GetNofActors();

        long GetNofCompanionImages();

        /// <summary>
        /// Settings are plain string key/value pairs, so callers convert any typed value to and
        /// from text themselves.
        /// </summary>
        string GetSetting(string key);

        void SetSetting(string key, string value);
    }
}
