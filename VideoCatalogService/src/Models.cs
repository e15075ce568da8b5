/*
 * Declares the CoreWCF service contracts and wire enums for a video catalog server. There are five
 * contracts: an admin contract for catalog instances, connection, logging, path mappings and
 * maintenance jobs; an upload contract; a large catalog contract covering videos, tags, actors,
 * thumbnails, images, bins, playlists and subtitles; and contracts for authentication and user
 * management. The admin, upload and catalog contracts each declare their own
 * SetActiveCatalogInstance and GetActiveCatalogInstance pair, using the same long handle type that
 * NewCatalogInstance returns. The user-management operations all take a session token as their
 * first argument. Operations marked IsOneWay return void and give the caller neither a result nor
 * a fault, so state they change can only be confirmed by calling a request-reply getter
 * afterwards.
 */
using CoreWCF;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VideoCatalogService
{
    // -------------------------------------------------------
    // Connection
    // -------------------------------------------------------
    [CoreWCF.ServiceContract(Namespace = "http://media-catalog.example/admin/2015")]
    public interface IVideoCatalogAdminService
    {
        /// <summary>
        /// NewCatalogInstance returns a long, which is the same type that SetActiveCatalogInstance
        /// accepts on this contract and on the upload and catalog contracts.
        /// </summary>
        [CoreWCF.OperationContract]
        long NewCatalogInstance();

        /// <summary>
        /// This call is one-way, so it returns without waiting for the service and gives the caller
        /// no confirmation or fault. GetActiveCatalogInstance below reads the current handle back.
        /// </summary>
        [CoreWCF.OperationContract(IsOneWay = true)]
        void SetActiveCatalogInstance(long handle);

        [CoreWCF.OperationContract]
        long GetActiveCatalogInstance();

        /// <summary>
        /// Ping is request-reply and takes no arguments, so a returned string shows the service
        /// answered. None of the one-way calls on this contract can show that.
        /// </summary>
        [CoreWCF.OperationContract]
        string Ping();

        /// <summary>
        /// Connect reports its outcome only as a bool. ConnectionStatus, which GetConnectionStatus
        /// returns, has separate values for a missing catalog, a connection error and a wrong
        /// password.
        /// </summary>
        [CoreWCF.OperationContract]
        bool Connect(string catalog_file, string password);

        [CoreWCF.OperationContract]
        bool IsCatalogWritable();

        [CoreWCF.OperationContract]
        void Vacuum();

        /// <summary>
        /// This ChangePassword takes only the new password and returns nothing. The session-based
        /// ChangePassword on IUserAuthService also takes the old password and returns a bool.
        /// </summary>
        [CoreWCF.OperationContract]
        void ChangePassword(string new_password);

        /// <summary>
        /// Disconnect is one-way, so the call alone does not show when it has taken effect.
        /// GetConnectionStatus is the request-reply way to read the resulting state.
        /// </summary>
        [CoreWCF.OperationContract(IsOneWay = true)]
        void Disconnect();

        [CoreWCF.OperationContract]
        ConnectionStatus GetConnectionStatus();

        /// <summary>
        /// The three logging operations are all one-way, so any error raised inside the service
        /// while handling them is not returned to the caller.
        /// </summary>
        [CoreWCF.OperationContract(IsOneWay = true)]
        void SetLogFile(string log_file_path);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void CloseLogFile();

        [CoreWCF.OperationContract(IsOneWay = true)]
        void SetLogToConsole(bool enable);

        [CoreWCF.OperationContract]
        string GetServerVersion();

        /// <summary>
        /// These three mapping operations share one signature of three path strings and differ only
        /// in media kind: videos, photos and actor photos. All three are one-way.
        /// </summary>
        [CoreWCF.OperationContract(IsOneWay = true)]
        void AddVideoServerMapping(string local_file_root, string local_file_root_no_cloud, string shared_root);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void AddPhotoServerMapping(string local_file_root, string local_file_root_no_cloud, string shared_root);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void AddActorPhotoServerMapping(string local_file_root, string local_file_root_no_cloud, string shared_root);

        /// <summary>
        /// Backup, Restore and RecoverCatalog are request-reply and return a string, so the caller
        /// waits for each reply. The Start, Get and Cancel trios below are the polled alternatives.
        /// </summary>
        [CoreWCF.OperationContract]
        string Backup();

        [CoreWCF.OperationContract]
        string Restore(string catalog_path);

        [CoreWCF.OperationContract]
        string RecoverCatalog(string target_path);

        /// <summary>
        /// Background jobs: Start returns false while one of the same kind runs; clients poll the
        /// status and may cancel.
        /// </summary>
        [CoreWCF.OperationContract]
        bool StartBackup();

        /// <summary>
        /// The backup and optimize status calls both return BackupStatus, so one status type serves
        /// both jobs. Recovery has its own RecoverStatus.
        /// </summary>
        [CoreWCF.OperationContract]
        BackupStatus GetBackupStatus();

        /// <summary>
        /// CancelBackup returns void but is request-reply, so the caller gets a reply or a fault.
        /// The job's end is still observed by polling GetBackupStatus.
        /// </summary>
        [CoreWCF.OperationContract]
        void CancelBackup();

        [CoreWCF.OperationContract]
        bool StartOptimize(bool indexes_only);

        [CoreWCF.OperationContract]
        BackupStatus GetOptimizeStatus();

        [CoreWCF.OperationContract]
        void CancelOptimize();

        /// <summary>
        /// StartRecover takes the same kind of target_path argument as the blocking RecoverCatalog
        /// above.
        /// </summary>
        [CoreWCF.OperationContract]
        bool StartRecover(string target_path);

        [CoreWCF.OperationContract]
        RecoverStatus GetRecoverStatus();

        [CoreWCF.OperationContract]
        void CancelRecover();
    }

    /// <summary>
    /// Each member carries EnumMember with no Value, so the DataContract serializer sends the
    /// member name. Renaming a member changes the wire form, while the numbers 0 to 5 only matter
    /// inside .NET code.
    /// </summary>
    [DataContract]
    public enum ConnectionStatus
    {
        [EnumMember]
        DISCONNECTED = 0,
        [EnumMember]
        CONNECTING = 1,
        [EnumMember]
        CONNECTED = 2,
        /// <summary>
        /// Values 3 to 5 are error states. Values 0 to 2 run from disconnected through connecting
        /// to connected.
        /// </summary>
        [EnumMember]
        ERROR_CATALOG_MISSING = 3,
        [EnumMember]
        ERROR_CONNECTION = 4,
        [EnumMember]
        ERROR_PASSWORD_WRONG = 5
    }

    // -------------------------------------------------------
    // Upload
    // -------------------------------------------------------
    [CoreWCF.ServiceContract(Namespace = "http://media-catalog.example/upload/2015")]
    public interface IVideoCatalogUploadService
    {
        [CoreWCF.OperationContract(IsOneWay = true)]
        void SetActiveCatalogInstance(long handle);

        [CoreWCF.OperationContract]
        long GetActiveCatalogInstance();

        /// <summary>
        /// UploadFile is request-reply and returns a ResponseStatus for the ResponseFile it was
        /// sent.
        /// </summary>
        [CoreWCF.OperationContract]
        ResponseStatus UploadFile(ResponseFile response);

        /// <summary>
        /// AcceptUploadedVideo is one-way and returns no id. The image and actor-image variants
        /// below are request-reply and return a long.
        /// </summary>
        [CoreWCF.OperationContract(IsOneWay = true)]
        void AcceptUploadedVideo(long upload_id, long video_id, string video_file_path);

        /// <summary>
        /// Both image variants take the same arguments, an upload id, an owner video id and a file
        /// path, and differ only in which kind of image the upload becomes.
        /// </summary>
        [CoreWCF.OperationContract]
        long AcceptUploadedImage(long upload_id, long owner_video_id, string video_file_path);

        [CoreWCF.OperationContract]
        long AcceptUploadedActorImage(long upload_id, long owner_video_id, string video_file_path);
    }

    // -------------------------------------------------------
    // Video catalog service (IVideoCatalogService)
    // -------------------------------------------------------
    [CoreWCF.ServiceContract(Namespace = "http://media-catalog.example/2015")]
    public interface IVideoCatalogService
    {
        /// <summary>
        /// This is the same one-way handle setter as on the admin and upload contracts. Because
        /// each contract declares it separately, each contract's proxy has its own operation to
        /// call.
        /// </summary>
        [CoreWCF.OperationContract(IsOneWay = true)]
        void SetActiveCatalogInstance(long handle);

        [CoreWCF.OperationContract]
        long GetActiveCatalogInstance();

        [CoreWCF.OperationContract]
        SharedRoots GetSharedRoots();

        [CoreWCF.OperationContract]
        HostingInfo GetHostingInfo();

        [CoreWCF.OperationContract]
        string GetLastError();

        // Video file management
        [CoreWCF.OperationContract]
        long AddVideo(string path, string title, double video_length, string description, int genre, int rating, string link, byte[] preview, long file_size, string encrypted, byte[] IV);

        /// <summary>
        /// RemoveVideoByID is request-reply and takes an id. DeleteVideoFile below is one-way and
        /// takes a path instead.
        /// </summary>
        [CoreWCF.OperationContract]
        void RemoveVideoByID(long video_file_id);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void DeleteVideoFile(string file_path);

        /// <summary>
        /// The parameter order is the id to remove first, then the id to keep. Both are long, so
        /// swapped arguments still compile.
        /// </summary>
        [CoreWCF.OperationContract(IsOneWay = true)]
        void MergeVideo(long video_id_to_remove, long keep_video_file_id);

        /// <summary>
        /// SearchVideos and SearchVideosFromString return the same VideoFileEntry array. One takes
        /// a structured VideoQuery and the other a free-text string.
        /// </summary>
        [CoreWCF.OperationContract]
        VideoFileEntry[] SearchVideos(VideoQuery video_query);

        [CoreWCF.OperationContract]
        VideoFileEntry[] SearchVideosFromString(string search_string);

        // Property metadata
        [CoreWCF.OperationContract]
        PropertyMeta[] GetPropertyMeta(string property);

        /// <summary>
        /// This variant of GetPropertyMeta adds an array of aspect names. SetPropertyMeta and
        /// RemovePropertyMeta each address a single property and aspect pair.
        /// </summary>
        [CoreWCF.OperationContract]
        PropertyMeta[] GetPropertyMetaForAspects(string property, string[] aspects);

        [CoreWCF.OperationContract]
        void SetPropertyMeta(string property, string aspect, string value);

        [CoreWCF.OperationContract]
        void RemovePropertyMeta(string property, string aspect);

        // Extended properties
        [CoreWCF.OperationContract]
        ExtendedPropertyVideoValue[] GetAllExtendedPropertyValues(string property_name);

        [CoreWCF.OperationContract]
        ExtendedProperty[] GetVideoFileExtendedProperty(long video_file_id);

        /// <summary>
        /// The extended-property setters for videos and thumbnails are one-way, while their getters
        /// are request-reply and return ExtendedProperty arrays.
        /// </summary>
        [CoreWCF.OperationContract(IsOneWay = true)]
        void SetVideoFileExtendedProperty(long video_file_id, string property, string value);

        [CoreWCF.OperationContract]
        ExtendedProperty[] GetThumbnailExtendedProperty(long thumbnail_id);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void SetThumbnailExtendedProperty(long thumbnail_id, string property, string value);

        // Scenes
        [CoreWCF.OperationContract]
        SceneQueryResult SearchThumbnails(VideoQuery video_query, SceneQuery scene_search);

        // Images
        [CoreWCF.OperationContract]
        long GetVideoFileID(string path);

        [CoreWCF.OperationContract]
        VideoFileEntry GetVideoFileEntry(long video_file_id);

        [CoreWCF.OperationContract]
        byte[] GetVideoFileImage(long video_file_id);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void SetVideoFileImage(long video_file_id, byte[] image_data);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void SetVideoGenre(long video_file_id, string genre_title);

        [CoreWCF.OperationContract]
        void SetVideoProperty(long video_file_id, string property_name, string value);

        /// <summary>
        /// UpdateVideoFilePath is keyed by source and destination path strings rather than by an
        /// id, and it returns a bool. UpdateCompanionImagePath has the same shape.
        /// </summary>
        [CoreWCF.OperationContract]
        bool UpdateVideoFilePath(string Source, string Destination);

        // Video tags
        [CoreWCF.OperationContract]
        TagInstance[] GetTagsForVideos(long[] selected_videos);

        [CoreWCF.OperationContract]
        bool RemoveTagsFromVideo(long TagInstanceID);

        /// <summary>
        /// TagVideo takes one video id and a keyword string and returns an int. TagThumbs takes an
        /// array of thumbnail ids with the same kind of keyword string.
        /// </summary>
        [CoreWCF.OperationContract]
        int TagVideo(long video_file_id, string entered_keyword_string);

        [CoreWCF.OperationContract]
        Tag CreateVideoTag(Tag tag);

        /// <summary>
        /// These four operations take tag ids as int, while SetVideoTagProperty and the tag-group
        /// calls take long. Only ids up to int.MaxValue (2,147,483,647) can be passed here.
        /// </summary>
        [CoreWCF.OperationContract]
        void DeleteVideoTagFromCatalog(int tag_id);

        [CoreWCF.OperationContract]
        void DeleteThumbTagFromCatalog(int tag_id);

        [CoreWCF.OperationContract]
        void RemoveTagFromAllVideos(int tag_id);

        [CoreWCF.OperationContract]
        void RemoveTagFromAllThumbnails(int tag_id);

        [CoreWCF.OperationContract]
        void SetVideoTagProperty(long tag_id, string property_name, string value);

        [CoreWCF.OperationContract]
        Tag[] GetAllVideoTags();

        /// <summary>
        /// The DataContract serializer sends a Dictionary as a list of key/value pairs. Here each
        /// key is a long and each value is a VideoFileEntry.
        /// </summary>
        [CoreWCF.OperationContract]
        Dictionary<long, VideoFileEntry> GetRandomVideoFileEntries(int max_nof_items);

        // Tag groups
        [CoreWCF.OperationContract]
        long CreateTagGroup(string name);

        /// <summary>
        /// DeleteTagGroup is one-way, while CreateTagGroup and RenameTagGroup are request-reply.
        /// </summary>
        [CoreWCF.OperationContract(IsOneWay = true)]
        void DeleteTagGroup(long group_id);

        [CoreWCF.OperationContract]
        void RenameTagGroup(long group_id, string new_name);

        /// <summary>
        /// Group membership is set by a tag id and a group id. GetGroupsForVideoTag gives the
        /// reverse lookup, from a tag to the groups that contain it.
        /// </summary>
        [CoreWCF.OperationContract]
        void AddVideoTagToGroup(long video_tag_id, long group_id);

        [CoreWCF.OperationContract]
        void RemoveVideoTagFromGroup(long video_tag_id, long group_id);

        [CoreWCF.OperationContract]
        TagGroup[] GetAllTagGroups();

        [CoreWCF.OperationContract]
        Tag[] GetVideoTagsInGroup(long group_id);

        /// <summary>
        /// The same long group id is passed to both GetVideoTagsInGroup and
        /// GetThumbnailTagsInGroup.
        /// </summary>
        [CoreWCF.OperationContract]
        Tag[] GetThumbnailTagsInGroup(long group_id);

        [CoreWCF.OperationContract]
        TagGroup[] GetGroupsForVideoTag(long video_tag_id);

        // Actors
        [CoreWCF.OperationContract(IsOneWay = true)]
        void ImportActors(VideoCatalog source, long[] actor_ids);

        [CoreWCF.OperationContract]
        Tag[] GetAllActorTags();

        [CoreWCF.OperationContract]
        TagInstance[] GetActorTags(long actor_id);

        [CoreWCF.OperationContract]
        void SetActorTagProperty(long tag_id, string property_name, string value);

        /// <summary>
        /// GetActorTagID returns an int for a tag text, while CreateActorTag takes a whole Tag and
        /// returns one.
        /// </summary>
        [CoreWCF.OperationContract]
        int GetActorTagID(string tag_text);

        [CoreWCF.OperationContract]
        Tag CreateActorTag(Tag tag);

        [CoreWCF.OperationContract]
        Actor[] GetActors(string[] tag_filter, string surename_filter, string lastname_filter, bool skip_image_data);

        [CoreWCF.OperationContract]
        Actor[] SearchActorsFromString(string search_string);

        [CoreWCF.OperationContract]
        Actor[] SearchActors(ActorQuery actor_query, bool skip_image_data);

        [CoreWCF.OperationContract]
        Actor[] GetActorsForVideo(long video_file_id, bool skip_image_data);

        /// <summary>
        /// AddActorToDB returns an int, and GetActor, IsActorUsed and DeleteActor take int actor
        /// ids. Most other actor operations take long ids, so values above int.MaxValue fit only
        /// those.
        /// </summary>
        [CoreWCF.OperationContract]
        int AddActorToDB(Actor actor);

        [CoreWCF.OperationContract]
        void UpdateActor(Actor actor);

        /// <summary>
        /// AddActorTag links an actor id to a tag id and is one-way. TagActor is request-reply and
        /// takes tag text instead of a tag id.
        /// </summary>
        [CoreWCF.OperationContract(IsOneWay = true)]
        void AddActorTag(long actor_id, long tag_id);

        [CoreWCF.OperationContract]
        void TagActor(long actor_id, string tag_text);

        [CoreWCF.OperationContract]
        void RemoveActorCompanionImage(long companion_image_id);

        [CoreWCF.OperationContract]
        void DeleteActorTag(long actor_tag_instance_id);

        /// <summary>
        /// AddActorCompanionImage takes both a path and a server path and returns a long id.
        /// RemoveActorCompanionImage takes that same kind of long id.
        /// </summary>
        [CoreWCF.OperationContract]
        long AddActorCompanionImage(long actor_id, string path, string server_path);

        [CoreWCF.OperationContract]
        byte[] GetActorPortrait(long actor_id);

        [CoreWCF.OperationContract]
        Actor GetActor(int actor_id);

        [CoreWCF.OperationContract]
        bool IsActorUsed(int actor_id);

        [CoreWCF.OperationContract]
        void DeleteActor(int actor_id);

        [CoreWCF.OperationContract]
        void AddActorToVideo(long video_file_id, long actor_id);

        [CoreWCF.OperationContract]
        void RemoveActorFromVideo(long video_file_id, long actor_id);

        /// <summary>
        /// Face embeddings travel as raw byte arrays whose layout this contract does not describe.
        /// Saving and deleting are one-way, while reads are request-reply; GetActorEmbeddingsPage
        /// takes int skip and take arguments.
        /// </summary>
        [CoreWCF.OperationContract(IsOneWay = true)]
        void SaveActorFaceEmbedding(long actorId, byte[] embeddingData, string sourceType);

        [CoreWCF.OperationContract]
        byte[] GetActorFaceEmbedding(long actorId);

        [CoreWCF.OperationContract]
        ActorFaceEmbeddingEntry[] GetAllActorEmbeddings();

        [CoreWCF.OperationContract]
        ActorFaceEmbeddingEntry[] GetActorEmbeddingsPage(int skip, int take);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void DeleteActorFaceEmbedding(long actorId);

        /// <summary>
        /// Each detection is sent one-way with a face index, a bounding-box string, an embedding, a
        /// matched actor id and a confidence, and no id comes back. GetFaceDetectionsForThumbnail
        /// reads detections by thumbnail id.
        /// </summary>
        [CoreWCF.OperationContract(IsOneWay = true)]
        void AddVideoFaceDetection(long thumbnailId, int faceIndex, string boundingBox, byte[] embedding, long matchedActorId, double confidence);

        [CoreWCF.OperationContract]
        VideoFaceDetectionDTO[] GetFaceDetectionsForThumbnail(long thumbnailId);

        // Scenes classification
        [CoreWCF.OperationContract(IsOneWay = true)]
        void SaveSceneClassification(long thumbnailId, string label, double confidence, string modelName, string classificationType, string boundingBox);

        // Tag Statistics
        [CoreWCF.OperationContract]
        byte[]? GetTagStatistics(string vocabularyHash);

        /// <summary>
        /// SaveTagStatistics is keyed by a vocabulary hash string, which GetTagStatistics also
        /// takes. GetTagStatistics is declared byte[]?, so a null result is allowed.
        /// </summary>
        [CoreWCF.OperationContract]
        bool SaveTagStatistics(string modelName, string vocabularyHash, int tagCount, int frameCount, byte[] stats);

        [CoreWCF.OperationContract]
        SceneClassificationEntryDTO[] GetSceneClassifications(long thumbnailId);

        [CoreWCF.OperationContract]
        SceneClassificationEntryDTO[] GetSceneClassificationsForVideo(long videoId);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void DeleteSceneClassifications(long thumbnailId);

        [CoreWCF.OperationContract]
        bool HasSceneClassifications(long thumbnailId);

        [CoreWCF.OperationContract]
        string[] GetDistinctSceneLabels();

        /// <summary>
        /// The minimum confidence is a double, and confidences are doubles in all the scene and
        /// confidence-tagging operations on this contract.
        /// </summary>
        [CoreWCF.OperationContract]
        long[] SearchThumbnailIdsBySceneLabel(string label, double minConfidence);

        /// <summary>
        /// GetOrCreateSceneTag returns a long tag id, the same type that TagVideoWithConfidence and
        /// TagThumbnailWithConfidence take. Those two are one-way.
        /// </summary>
        [CoreWCF.OperationContract]
        long GetOrCreateSceneTag(string label, int keywordType);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void TagVideoWithConfidence(long videoId, long tagId, double confidence);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void TagThumbnailWithConfidence(long thumbnailId, long tagId, double confidence);

        // Trained tags
        [CoreWCF.OperationContract]
        long CreateTrainedTag(string name, string parentLabel, string modelId);

        [CoreWCF.OperationContract]
        TrainedTagDTO[] GetTrainedTags();

        /// <summary>
        /// UpdateTrainedTag sends the name, parent label, enabled flag and two double thresholds
        /// together in one call and returns a bool.
        /// </summary>
        [CoreWCF.OperationContract]
        bool UpdateTrainedTag(long trainedTagId, string name, string parentLabel, bool enabled, double cosineThreshold, double marginThreshold);

        /// <summary>
        /// Each example carries an embedding, a source thumbnail id, a rect string and a
        /// description, and the call returns a long id. DeleteTrainedTagExample takes that kind of
        /// id.
        /// </summary>
        [CoreWCF.OperationContract]
        long AddTrainedTagExample(long trainedTagId, byte[] embedding, long sourceThumbnailId, string sourceRect, string sourceDescription);

        [CoreWCF.OperationContract]
        TrainedTagExampleDTO[] GetTrainedTagExamples(long trainedTagId);

        [CoreWCF.OperationContract]
        bool DeleteTrainedTagExample(long exampleId);

        [CoreWCF.OperationContract]
        bool DeleteTrainedTag(long trainedTagId);

        // Cast
        [CoreWCF.OperationContract]
        Actor[] GetCast(long[] video_list);

        [CoreWCF.OperationContract]
        ActorCompanionImage[] GetActorCompanionImages(long actor_id);

        [CoreWCF.OperationContract]
        void DeleteTaggedActors(long tagged_actor_id);

        // Thumbnail tags
        [CoreWCF.OperationContract]
        TagInstance[] GetTagsForThumbs(long[] selected_thumbs);

        [CoreWCF.OperationContract]
        bool RemoveTagsFromThumbnails(long TagInstanceID);

        // Thumbnails
        [CoreWCF.OperationContract(IsOneWay = true)]
        void AddVideoThumbnail(ThumbnailEntry thumb_entry);

        /// <summary>
        /// AddVideoThumbnail above is one-way and returns nothing. AddGetVideoThumbnail is
        /// request-reply and returns a long, for callers that need an id for the new thumbnail.
        /// </summary>
        [CoreWCF.OperationContract]
        long AddGetVideoThumbnail(ThumbnailEntry thumb_entry);

        [CoreWCF.OperationContract]
        int TagThumbs(long[] thumb_list, string entered_keyword_string);

        [CoreWCF.OperationContract]
        byte[] GetThumbnailImageFromID(long thumbnail_id);

        [CoreWCF.OperationContract]
        ThumbnailEntry GetThumbnail(long thumbnail_id);

        [CoreWCF.OperationContract]
        Tag[] GetAllThumbnailTags();

        [CoreWCF.OperationContract(IsOneWay = true)]
        void DeleteThumbnail(long thumbnail_id);

        [CoreWCF.OperationContract]
        Dictionary<long, ThumbnailEntry> GetThumbnailsForVideo(long video_file_id, bool include_image_data);

        /// <summary>
        /// GetThumbnailsIDsForVideo returns only the long ids, whereas GetThumbnailsForVideo
        /// returns a dictionary of entries and takes an include_image_data flag.
        /// </summary>
        [CoreWCF.OperationContract]
        long[] GetThumbnailsIDsForVideo(long video_file_id);

        // Cover images
        [CoreWCF.OperationContract]
        CoverImage[] GetAllCoverImages();

        [CoreWCF.OperationContract]
        CoverImage GetCoverImagesForVideo(long video_file_id);

        // Companion images
        [CoreWCF.OperationContract]
        void AddCompanionImages(long video_file_id, string[] image_paths);

        [CoreWCF.OperationContract]
        long AddCompanionImage(long video_file_id, string image_path, string server_path);

        [CoreWCF.OperationContract]
        void RemoveVideoCompanionImage(long companion_image_id);

        [CoreWCF.OperationContract]
        long GetCompanionImageID(long video_file_id, string escaped_path);

        [CoreWCF.OperationContract]
        long GetVideoFileIDForCompanionImage(string path);

        /// <summary>
        /// The arguments are the video id, then the front cover id, then the back cover id. All
        /// three are long, so swapped arguments still compile.
        /// </summary>
        [CoreWCF.OperationContract]
        void SetCoverImages(long video_file_id, long front_cover_id, long back_cover_id);

        [CoreWCF.OperationContract]
        bool UpdateCompanionImagePath(string Source_path, string Destination_path);

        [CoreWCF.OperationContract]
        void SetCompanionImagePath(long image_id, string new_path);

        [CoreWCF.OperationContract]
        VideoCompanionImage GetVideoCompanionImage(long companion_id);

        [CoreWCF.OperationContract]
        VideoCompanionImage[] GetVideoCompanionImages(long video_file_id);

        [CoreWCF.OperationContract]
        VideoCompanionImage[] GetAllVideoCompanionImages(int limit, bool random);

        [CoreWCF.OperationContract]
        void DeleteImageCompanionFile(string file_path);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void RemoveImageFile(long video_file_id, long image_id);

        // Archive media
        [CoreWCF.OperationContract]
        int CreateArchiveMedia(string title, string description, string device_identifier, string device_root);

        /// <summary>
        /// Archive ids are int throughout, unlike the long video ids. DeleteArchive and
        /// UpdateArchiveMedia are one-way, while CreateArchiveMedia returns the int id.
        /// </summary>
        [CoreWCF.OperationContract(IsOneWay = true)]
        void DeleteArchive(int archive_id);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void UpdateArchiveMedia(int archive_id, string title, string description, string device_identifier, string device_root);

        [CoreWCF.OperationContract]
        Archive GetArchive(int archive_id);

        [CoreWCF.OperationContract]
        Archive[] GetArchives();

        [CoreWCF.OperationContract]
        int[] GetArchivesForVideo(long video_file_id);

        /// <summary>
        /// ArchiveVideo pairs one long video id with one int archive id and is one-way.
        /// GetArchivesForVideo returns the int archive ids for a video.
        /// </summary>
        [CoreWCF.OperationContract(IsOneWay = true)]
        void ArchiveVideo(long video_file_id, int archive_id);

        // Query helpers
        [CoreWCF.OperationContract]
        string[] GetAllTagNames();

        [CoreWCF.OperationContract]
        VideoGenre[] GetGenres();

        /// <summary>
        /// RenameGenre identifies genres by title strings, and SetVideoGenre also takes a genre
        /// title rather than an id.
        /// </summary>
        [CoreWCF.OperationContract]
        void RenameGenre(string from, string to);

        [CoreWCF.OperationContract]
        long GetNofVideos();

        [CoreWCF.OperationContract]
        long GetNofActors();

        [CoreWCF.OperationContract]
        long GetNofCompanionImages();

        /// <summary>
        /// The three use counts take int tag ids and return long counts, one for each tag kind:
        /// video, thumbnail and actor.
        /// </summary>
        [CoreWCF.OperationContract]
        long GetVideoTagUse(int tag_id);

        [CoreWCF.OperationContract]
        long GetThumbTagUse(int tag_id);

        [CoreWCF.OperationContract]
        long GetActorTagUse(int tag_id);

        // Settings
        [CoreWCF.OperationContract]
        string GetSetting(string key);

        /// <summary>
        /// SetSetting is one-way. GetSetting reads a value back by the same key string.
        /// </summary>
        [CoreWCF.OperationContract(IsOneWay = true)]
        void SetSetting(string key, string value);

        // Bins
        [CoreWCF.OperationContract]
        VideoFileEntry[] GetVideosInBin(long bin_id);

        [CoreWCF.OperationContract]
        Bin[] GetBinsInBin(long bin_id);

        /// <summary>
        /// AddVideoToBin takes the video id then the bin id, but RemoveVideoFromBin takes the bin
        /// id then the video id. Both are long, so swapped arguments still compile.
        /// </summary>
        [CoreWCF.OperationContract]
        void AddVideoToBin(long video_file_id, long bin_id);

        [CoreWCF.OperationContract]
        void RemoveVideoFromBin(long bin_to_remove_from, long video_to_remove);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void RemoveBin(long bin_to_remove);

        /// <summary>
        /// CreateBin takes a parent bin id, a uint color and a VideoQuery. SetBinQuery and
        /// GetBinQuery replace and read that query by bin id.
        /// </summary>
        [CoreWCF.OperationContract]
        Bin CreateBin(string label, long parent, uint color, VideoQuery smart_bin_query);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void SetBinProperty(long bin_id, string property_name, string value);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void SetBinQuery(long bin_id, VideoQuery smart_bin_query);

        [CoreWCF.OperationContract]
        VideoQuery GetBinQuery(long bin_id);

        [CoreWCF.OperationContract]
        Bin[] GetAllBins();

        // Clips & playlists
        [CoreWCF.OperationContract]
        int SetVideoClip(VideoClip clip);

        [CoreWCF.OperationContract]
        VideoClip GetVideoClip(int clip_id);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void DeleteVideoClip(int clip_id);

        [CoreWCF.OperationContract]
        long CreateVideoPlaylist(string name);

        [CoreWCF.OperationContract]
        VideoPlaylist[] GetAllVideoPlaylists();

        [CoreWCF.OperationContract]
        void DeletePlaylist(long playlist_id);

        /// <summary>
        /// Clip ids are int while playlist ids are long. A clip is placed at an int index, and
        /// GetPlaylistClip reads by index, but RemovePlaylistClip takes a clip id rather than an
        /// index.
        /// </summary>
        [CoreWCF.OperationContract(IsOneWay = true)]
        void SetClipToPlaylist(long playlist_id, int index, int clip_id);

        [CoreWCF.OperationContract]
        VideoClip GetPlaylistClip(long playlist_id, int index);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void RemovePlaylistClip(long playlist_id, int clip_id);

        [CoreWCF.OperationContract]
        int[] GetPlaylistClipIDs(long playlist_id);

        // Subtitles
        [CoreWCF.OperationContract]
        long SetSubtitle(Subtitle subtitle);

        /// <summary>
        /// GetSubtitle and RemoveSubtitle take a long subtitle id, the same type that SetSubtitle
        /// returns.
        /// </summary>
        [CoreWCF.OperationContract]
        Subtitle GetSubtitle(long subtitle_id);

        [CoreWCF.OperationContract]
        Subtitle[] GetAllSubtitles(long video_id);

        [CoreWCF.OperationContract(IsOneWay = true)]
        void RemoveSubtitle(long subtitle_id);

        [CoreWCF.OperationContract]
        void RemoveSubtitlesFromVideo(long video_id);

        /// <summary>
        /// SearchSubtitlesFromString takes a video id along with the search string and returns long
        /// subtitle ids rather than Subtitle objects.
        /// </summary>
        [CoreWCF.OperationContract]
        long[] SearchSubtitlesFromString(string search_string, long video_id);
    }

    // -------------------------------------------------------
    // Users
    // -------------------------------------------------------
    [CoreWCF.ServiceContract(Namespace = "http://media-catalog.example/auth/2015")]
    public interface IUserAuthService
    {
        [CoreWCF.OperationContract]
        AuthResult Authenticate(string username, string password);

        /// <summary>
        /// Logout is one-way, so the caller gets no confirmation that the token was ended.
        /// ValidateSession returns a bool for a given token.
        /// </summary>
        [CoreWCF.OperationContract(IsOneWay = true)]
        void Logout(string sessionToken);

        [CoreWCF.OperationContract]
        bool ValidateSession(string sessionToken);

        [CoreWCF.OperationContract]
        UserSession GetCurrentSession(string sessionToken);

        [CoreWCF.OperationContract]
        bool ChangePassword(string sessionToken, string oldPassword, string newPassword);

        /// <summary>
        /// IsAuthenticationRequired takes no session token, so it can be called before Authenticate
        /// has produced one.
        /// </summary>
        [CoreWCF.OperationContract]
        bool IsAuthenticationRequired();
    }

    [CoreWCF.ServiceContract(Namespace = "http://media-catalog.example/usermgmt/2015")]
    public interface IUserManagementService
    {
        [CoreWCF.OperationContract]
        UserAllowance GetUserAllowance(string sessionToken);

        [CoreWCF.OperationContract]
        CatalogUser[] GetAllUsers(string sessionToken);

        [CoreWCF.OperationContract]
        CatalogUser GetUser(string sessionToken, long userId);

        [CoreWCF.OperationContract]
        long CreateUser(string sessionToken, string username, string password, UserRole role);

        /// <summary>
        /// newRole is int? rather than UserRole?, so a role travels as its number; for example,
        /// Editor is sent as 1. newRole and isActive are nullable, so null is a valid wire value
        /// for each.
        /// </summary>
        [CoreWCF.OperationContract]
        bool UpdateUser(string sessionToken, long userId, string newPassword, int? newRole, bool? isActive);

        [CoreWCF.OperationContract]
        bool DeleteUser(string sessionToken, long userId);

        /// <summary>
        /// This call is one-way, so the caller receives no result. IsAuthenticationRequired on
        /// IUserAuthService returns the current bool and can be called afterwards to check it.
        /// </summary>
        [CoreWCF.OperationContract(IsOneWay = true)]
        void SetAuthenticationRequired(string sessionToken, bool required);

        [CoreWCF.OperationContract]
        ApiKeyInfo[] GetApiKeys(string sessionToken);

        /// <summary>
        /// CreateApiKey takes a role and an int number of days and returns an ApiKeyInfo.
        /// RevokeApiKey takes a long key id and returns a bool.
        /// </summary>
        [CoreWCF.OperationContract]
        ApiKeyInfo CreateApiKey(string sessionToken, string name, UserRole role, int expiresInDays);

        [CoreWCF.OperationContract]
        bool RevokeApiKey(string sessionToken, long keyId);
    }

    /// <summary>
    /// UserRole is serialized by member name. The numbers 0 to 2 still matter because UpdateUser
    /// takes a role as a plain int.
    /// </summary>
    [DataContract]
    public enum UserRole
    {
        [EnumMember]
        Admin = 0,
        [EnumMember]
        Editor = 1,
        [EnumMember]
        Viewer = 2
    }

    /// <summary>
    /// Both codes are negative long constants. Because they are const, their values are copied into
    /// calling code at compile time, so changing them requires rebuilding those callers.
    /// </summary>
    public static class CreateUserResult
    {
        public const long Failed = -1;
        public const long LicenseLimitReached = -2;
    }

    /// <summary>
    /// A plain delegate that takes a ThumbnailEntry. No operation in these contracts takes it, and
    /// delegates are not data-contract types.
    /// </summary>
    public delegate void ThumbnailCallback(ThumbnailEntry entry);

    /// <summary>
    /// QueryType is serialized by member name and defines four comparison kinds, numbered 0 to 3.
    /// </summary>
    [DataContract]
    public enum QueryType
    {
        [EnumMember]
        LIKE = 0,
        [EnumMember]
        BETWEEN = 1,
        [EnumMember]
        EQUAL = 2,
        [EnumMember]
        NOT_EQUAL = 3
    }
}
