/*
 * Declares the contract for a catalog store: connection and maintenance, logging, and create,
 * read, update and delete operations over videos, thumbnails, tags and tag groups, actors and
 * their face embeddings, scene classifications, trained-tag exemplars, companion images, archives,
 * bins, clips, playlists and subtitles. Most add and create methods return a numeric ID that
 * callers pass back into the matching setters, getters, link and delete methods, so an entity is
 * usually created first and then given properties, tags or links. Embeddings, previews and
 * statistics cross the boundary as raw byte arrays, so this contract fixes no encoding for them.
 */
using Microsoft.Data.Sqlite;
using System.Collections.Generic;
using System.IO.Compression;
using System.Drawing.Imaging;
using System.Linq;

namespace VideoCatalogService
{
    public interface VideoCatalog
    {
        /// <summary>
        /// Success comes back as a bool; GetLastError is the member this contract offers for a
        /// textual reason.
        /// </summary>
        bool Connect(string arg, string catalog_file);
        bool IsConnected { get; }
        bool Vacuum();
        /// <summary>
        /// This overload returns a string directly and takes no cancellation token or progress
        /// callback, unlike the job form below.
        /// </summary>
        string RecoverCatalog(string target_path);
        /// <summary>Recovery as a job: cancellable, with status snapshots; null on failure.</summary>
        string RecoverCatalog(string target_path, CancellationToken token, Action<RecoverStatus> progress);
        void ChangePassword(string new_password);
        void Disconnect();
        string GetServerVersion();
        ConnectionStatus GetConnectionStatus();
        string GetLastError();
        bool CanWrite();
        bool IsCatalogWritable();
        void LogString(string message);
        void SetLogToConsole(bool enable);
        void SetLogFile(string log_file_path);
        void CloseLogFile();
        /// <summary>
        /// Returns the new video's long ID, which the setters such as SetVideoProperty,
        /// SetVideoFileImage and TagVideo take. The encryption state is passed as a string
        /// alongside a separate IV byte array.
        /// </summary>
        long AddVideo(string path, string title, double video_length, string description, int genre, int rating, string link, byte[] preview, long file_size, string encrypted, byte[] IV);
        void RemoveVideoByID(long video_id);
        void DeleteVideoFile(string file_path);
        /// <summary>
        /// Argument order matters: the first ID is the video that goes away and the second is the
        /// one kept.
        /// </summary>
        void MergeVideo(long video_id_to_remove, long keep_video_file_id);

        /// <summary>
        /// The structured VideoQuery form and the free-text form below both yield VideoFileEntry
        /// arrays, so callers can switch between them without changing result handling.
        /// </summary>
        VideoFileEntry[] SearchVideos(VideoQuery video_query);
        VideoFileEntry[] SearchVideosFromString(string search_string);
        /// <summary>
        /// Metadata is keyed by a property name plus an aspect. The setter and remover act on a
        /// single aspect, while the ForAspects getter narrows the result to a given list.
        /// </summary>
        PropertyMeta[] GetPropertyMeta(string property);
        PropertyMeta[] GetPropertyMetaForAspects(string property, string[] aspects);
        void SetPropertyMeta(string property, string aspect, string value);
        void RemovePropertyMeta(string property, string aspect);
        ExtendedPropertyVideoValue[] GetAllExtendedPropertyValues(string property_name);

        /// <summary>
        /// Video files and thumbnails each get their own string name/value extended properties
        /// through parallel getter and setter pairs.
        /// </summary>
        ExtendedProperty[] GetVideoFileExtendedProperty(long video_file_id);
        void SetVideoFileExtendedProperty(long video_file_id, string property, string value);

        ExtendedProperty[] GetThumbnailExtendedProperty(long thumbnail_id);
        void SetThumbnailExtendedProperty(long thumbnail_id, string property, string value);

        /// <summary>
        /// Applies a video-level filter and a scene-level filter together and returns one
        /// SceneQueryResult.
        /// </summary>
        SceneQueryResult SearchThumbnails(VideoQuery video_query, SceneQuery scene_query);
        long GetVideoFileID(string path);
        VideoFileEntry GetVideoFileEntry(long video_id);
        byte[] GetVideoFileImage(long video_id);
        void SetVideoFileImage(long video_file_id, byte[] image_data);
        void SetVideoGenre(long video_file_id, string genre_title);
        void SetVideoProperty(long video_id, string property_name, string value);
        bool UpdateVideoFilePath(string Source, string Destination);
        /// <summary>
        /// Video tag removal works on tag instances, using the TagInstanceID from this result,
        /// while the DeleteVideoTagFromCatalog and RemoveTagFromAll members below take the
        /// catalog-wide int tag ID.
        /// </summary>
        TagInstance[] GetTagsForVideos(long[] selected_videos);
        bool RemoveTagsFromVideo(long TagInstanceID);
        int CreateVideoTag(Tag tag);
        void DeleteVideoTagFromCatalog(int TagID);
        void DeleteThumbTagFromCatalog(int TagID);
        void RemoveTagFromAllVideos(int TagID);
        void RemoveTagFromAllThumbnails(int TagID);
        /// <summary>
        /// Unlike the int tag IDs used by the delete methods above, this setter takes the tag ID as
        /// a long; an int from CreateVideoTag widens implicitly.
        /// </summary>
        void SetVideoTagProperty(long TagID, string property_name, string property_value);
        int TagVideo(long video_id, string entered_keyword_string);
        Tag[] GetAllVideoTags();
        /// <summary>
        /// At most max_nof_items entries are requested, keyed by their long video ID.
        /// </summary>
        Dictionary<long, VideoFileEntry> GetRandomVideoFileEntries(int max_nof_items);

        //======== Tag Groups ========
        long CreateTagGroup(string name);
        void DeleteTagGroup(long group_id);
        void RenameTagGroup(long group_id, string new_name);
        /// <summary>
        /// GetGroupsForVideoTag returns an array, so a single video tag can belong to several
        /// groups.
        /// </summary>
        long AddVideoTagToGroup(long video_tag_id, long group_id);
        void RemoveVideoTagFromGroup(long video_tag_id, long group_id);
        TagGroup[] GetAllTagGroups();
        Tag[] GetVideoTagsInGroup(long group_id);
        Tag[] GetThumbnailTagsInGroup(long group_id);
        TagGroup[] GetGroupsForVideoTag(long video_tag_id);

        /// <summary>
        /// Takes a second catalog as the source, so the actor_ids refer to that source catalog.
        /// </summary>
        void ImportActors(VideoCatalog source, long[] actor_ids);
        Tag[] GetAllActorTags();
        TagInstance[] GetActorTags(long actor_id);
        void SetActorTagProperty(long TagID, string property_name, string property_value);
        int GetActorTagID(string tag_text);
        int CreateActorTag(Tag tag);

        /// <summary>
        /// The skip_image_data flag, here and in SearchActors and GetActorsForVideo, lets callers
        /// fetch actor records without their image bytes.
        /// </summary>
        Actor[] GetActors(string[] tag_filter, string surename_filter, string lastname_filter, bool skip_image_data);
        Actor[] SearchActors(ActorQuery actor_query, bool skip_image_data);
        Actor[] SearchActorsFromString(string search_string);
        Actor[] GetActorsForVideo(long VideoID, bool skip_image_data);
        /// <summary>
        /// Actor IDs come back as int and are taken as int by GetActor, IsActorUsed and
        /// DeleteActor, but as long by the video-link and embedding members; an int widens
        /// implicitly into those.
        /// </summary>
        int AddActorToDB(Actor actor);
        void UpdateActor(Actor actor);
        void AddActorTag(long actor_id, long tag_id);
        void TagActor(long actor_id, string tag_text);
        void RemoveActorCompanionImage(long actor_companion_image_id);
        void DeleteActorTag(long actor_tag_id);
        long AddActorCompanionImage(long actor_id, string path, string server_path);
        void SetActorCompanionImageProperty(long image_id, string property, string value);
        Actor GetActor(int actor_id);
        bool IsActorUsed(int actor_id);
        void DeleteActor(int actor_id);
        void AddActorToVideo(long video_id, long actor_id);
        void RemoveActorFromVideo(long video_id, long actor_id);

        // Face embeddings for recognition
        void SaveActorFaceEmbedding(long actorId, byte[] embeddingData, string sourceType, double confidence = 1.0);
        /// <summary>
        /// Embeddings are read and written as opaque bytes tagged with a source type string; the
        /// save call defaults confidence to 1.0.
        /// </summary>
        byte[] GetActorFaceEmbedding(long actorId);
        // Returns actor_id, embedding bytes and source type
        (long ActorID, byte[] Embedding, string SourceType)[] GetAllActorEmbeddings();
        // Paginated version - loads a page of embeddings at a time
        (long ActorID, byte[] Embedding, string SourceType)[] GetActorEmbeddingsPage(int skip, int take);
        void DeleteActorFaceEmbedding(long actorId);

        // VideoFaceDetection for detected faces in video thumbnails
        void AddVideoFaceDetection(long thumbnailId, int faceIndex, string boundingBox, byte[] embedding, long? matchedActorId, double confidence);
        VideoFaceDetectionDTO[] GetFaceDetectionsForThumbnail(long thumbnailId);

        // Scene classification for video thumbnails
        void SaveSceneClassification(long thumbnailId, string label, double confidence, string modelName, string classificationType, string boundingBox = null);
        (long ID, string Label, double Confidence, string? ClassificationType, string? BoundingBox)[] GetSceneClassifications(long thumbnailId);
        /// <summary>
        /// Statistics are keyed by vocabulary hash, and the save call also records the model name,
        /// tag count and frame count alongside the blob.
        /// </summary>
        byte[] GetTagStatistics(string vocabularyHash);
        void SaveTagStatistics(string modelName, string vocabularyHash, int tagCount, int frameCount, byte[] stats);

        // Bulk query for smart bins: all classifications for a video (across all its thumbnails)
        (long ThumbnailID, string Label, double Confidence)[] GetSceneClassificationsForVideo(long videoId);
        void DeleteSceneClassifications(long thumbnailId);
        void DeleteSceneClassificationsForVideo(long videoId);

        // Smart bin search by scene label
        long[] SearchThumbnailIdsBySceneLabel(string label, double minConfidence = 0.5);
        string[] GetDistinctSceneLabels();
        bool HasSceneClassifications(long thumbnailId);

        // Scene tagging (one-click tag from scene results)
        long GetOrCreateSceneTag(string label, int keywordType);
        void TagVideoWithConfidence(long videoId, long tagId, double confidence);
        void TagThumbnailWithConfidence(long thumbnailId, long tagId, double confidence);

        // Trained / user-defined tags (embedding-exemplar classifier)
        long CreateTrainedTag(string name, string parentLabel, string modelId);
        (long TrainedTagID, string Name, string? ParentLabel, bool Enabled, double? CosineThreshold, double? MarginThreshold, string? ModelID, int NumSamples)[] GetTrainedTags();
        void UpdateTrainedTag(long trainedTagId, string name, string parentLabel, bool enabled, double? cosineThreshold, double? marginThreshold);
        /// <summary>
        /// Each example stores an embedding as bytes; the source thumbnail is nullable, and the
        /// rect and description are free strings.
        /// </summary>
        long AddTrainedTagExample(long trainedTagId, byte[] embedding, long? sourceThumbnailId, string sourceRect, string sourceDescription);
        (long ID, byte[] Embedding, long SourceThumbnailID, string? SourceRect, string? SourceDescription)[] GetTrainedTagExamples(long trainedTagId);
        void DeleteTrainedTagExample(long exampleId);
        void DeleteTrainedTag(long trainedTagId);

        
        Actor[] GetCast(long[] video_list);
        ActorCompanionImage[] GetActorCompanionImages(long actor_id);

        
        void DeleteTaggedActors(long tagged_actor_id);
        byte[] GetActorPortrait(long actor_id);

        TagInstance[] GetTagsForThumbs(long[] selected_thumbs);
        bool RemoveTagsFromThumbnails(long TagInstanceID);
        /// <summary>
        /// Returns the new thumbnail's long ID, used by GetThumbnail, the thumbnail property
        /// setters and TagThumbs.
        /// </summary>
        long AddVideoThumbnail(ThumbnailEntry thumbnail_entry);
        int TagThumbs(long[] thumb_list, string entered_keyword_string);
        byte[] GetThumbnailImageFromID(long thumb_id);
        ThumbnailEntry GetThumbnail(long thumbnail_id);
        Tag[] GetAllThumbnailTags();
        void DeleteThumbnail(long thumb_id);
        /// <summary>
        /// include_image_data lets callers list a video's thumbnails without loading their image
        /// bytes.
        /// </summary>
        Dictionary<long, ThumbnailEntry> GetThumbnailsForVideo(long video_id, bool include_image_data);
        long[] GetThumbnailsIDsForVideo(long video_id);

        CoverImage[] GetAllCoverImages();
        CoverImage GetCoverImagesForVideo(long video_id);
        /// <summary>
        /// The batch form returns no IDs, whereas AddCompanionImage returns one and also takes a
        /// server path.
        /// </summary>
        void AddCompanionImages(long video_file_id, string[] image_paths);
        long AddCompanionImage(long video_file_id, string image_path, string server_path);
        void RemoveVideoCompanionImage(long companion_image_id);
        long GetCompanionImageID(long VideoFileID, string escaped_path);
        long GetVideoFileIDForCompanionImage(string path);

        void SetCompanionImageProperty(long image_id, string property, string value);
        /// <summary>
        /// Takes two companion image IDs for the front and back cover of the given video.
        /// </summary>
        void SetCoverImages(long video_file_id, long front_cover_id, long back_cover_id);
        bool UpdateCompanionImagePath(string Source_path, string Destination_path);
        void SetCompanionImagePath(long image_id, string new_path);
        VideoCompanionImage GetVideoCompanionImage(long image_id);
        VideoCompanionImage[] GetVideoCompanionImages(long video_id);
        /// <summary>
        /// limit caps the count, and random selects a random sample rather than a fixed order.
        /// </summary>
        VideoCompanionImage[] GetAllVideoCompanionImages(int limit, bool random);
        void DeleteImageCompanionFile(string file_path);
        void RemoveImageFile(long video_id, long image_id); // remove from disk, but keep in db

        /// <summary>
        /// Archive IDs are int throughout, from creation to ArchiveVideo and GetArchivesForVideo.
        /// </summary>
        int CreateArchiveMedia(string title, string description, string device_identifier, string device_root);
        void DeleteArchive(int archive_id);
        void UpdateArchiveMedia(int m_SelectedArchiveID, string title, string description, string device_identifier, string device_root);
        Archive GetArchive(int archive_id);
        Archive[] GetArchives();
        int[] GetArchivesForVideo(long video_id);
        void ArchiveVideo(long video_id, int archive_id);

        string[] GetAllTagNames();
        VideoGenre[] GetGenres();
        void RenameGenre(string from, string to);
        long GetNofVideos();
        long GetNofActors();
        long GetNofCompanionImages();
        long GetVideoTagUse(int tag_id);
        long GetActorTagUse(int tag_id);
        long GetThumbTagUse(int tag_id);

        string GetSetting(string key);
        void SetSetting(string key, string value);

        VideoFileEntry[] GetVideosInBin(long bin_id);
        Bin[] GetBinsInBin(long bin_id);
        void RemoveVideoFromBin(long bin_to_remove_from, long video_to_remove);
        void AddVideoToBin(long video_id, long bin_to_add_to);
        void RemoveBin(long bin_to_remove);
        /// <summary>
        /// A bin sits under a parent bin ID and carries a uint color plus an optional VideoQuery
        /// for smart bins, which SetBinQuery and GetBinQuery replace and read later.
        /// </summary>
        Bin CreateBin(string label, long parent, uint color, VideoQuery smart_bin_query);
        void SetBinProperty(long bin_id, string property_name, string value);
        void SetBinQuery(long bin_id, VideoQuery smart_bin_query);
        VideoQuery GetBinQuery(long bin_id);
        Bin[] GetAllBins();

        bool Backup(string target_path);
        /// <summary>
        /// The progress callback takes a string and two ints, the same shape used by the
        /// cancellable Vacuum overload below.
        /// </summary>
        bool Backup(string target_path, CancellationToken token, Action<string, int, int> progress);
        /// <summary>
        /// Backup warnings have their own accessor, separate from GetLastError.
        /// </summary>
        string GetLastBackupWarning();
        bool Vacuum(bool indexes_only, CancellationToken token, Action<string, int, int> progress);

        /// <summary>
        /// Verify a backup SQLite file is readable and not obviously corrupt. On failure,
        /// error is populated with a reason (empty on success).
        /// </summary>
        bool VerifyBackupIntegrity(string backup_path, out string error);

        /// <summary>
        /// Returns the clip's int ID, which the playlist methods use to place clips at index
        /// positions.
        /// </summary>
        int SetVideoClip(VideoClip clip);
        VideoClip GetVideoClip(int clip_id);
        void DeleteVideoClip(int clip_id);

        long CreateVideoPlaylist(string name);
        VideoPlaylist[] GetAllVideoPlaylists();
        void DeletePlaylist(long playlist_id);
        void SetClipToPlaylist(long playlist_id, int index, int clip_id);
        VideoClip GetPlaylistClip(long playlist_id, int index);
        void RemovePlaylistClip(long playlist_id, int index);
        int[] GetPlaylistClipIDs(long playlist_id);

        /// <summary>
        /// Returns a long subtitle ID. SearchSubtitlesFromString limits its search to one video and
        /// returns matching subtitle IDs.
        /// </summary>
        long SetSubtitle(Subtitle subtitle);
        Subtitle GetSubtitle(long subtitle_id);
        Subtitle[] GetAllSubtitles(long video_id);
        void RemoveSubtitle(long subtitle_id);
        void RemoveSubtitlesFromVideo(long video_id);
        long[] SearchSubtitlesFromString(string search_string, long video_id);
    }
}
