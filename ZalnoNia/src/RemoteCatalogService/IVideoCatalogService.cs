namespace ZalnoNia.RemoteCatalogService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://catalog-service.example/2015", ConfigurationName="RemoteCatalogService.IVideoCatalogService")]
    public interface IVideoCatalogService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllVideoPlaylists", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllVideoPlaylistsResponse")]
        VideoPlaylist[] GetAllVideoPlaylists();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllVideoPlaylists", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllVideoPlaylistsResponse")]
        System.Threading.Tasks.Task<VideoPlaylist[]> GetAllVideoPlaylistsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/DeletePlaylist", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/DeletePlaylistResponse")]
        void DeletePlaylist(long playlist_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/DeletePlaylist", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/DeletePlaylistResponse")]
        System.Threading.Tasks.Task DeletePlaylistAsync(long playlist_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SetClipToPlaylist")]
        void SetClipToPlaylist(long playlist_id, int index, int clip_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SetClipToPlaylist")]
        System.Threading.Tasks.Task SetClipToPlaylistAsync(long playlist_id, int index, int clip_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetPlaylistClip", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetPlaylistClipResponse")]
        VideoClip GetPlaylistClip(long playlist_id, int index);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetPlaylistClip", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetPlaylistClipResponse")]
        System.Threading.Tasks.Task<VideoClip> GetPlaylistClipAsync(long playlist_id, int index);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/RemovePlaylistClip")]
        void RemovePlaylistClip(long playlist_id, int clip_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/RemovePlaylistClip")]
        System.Threading.Tasks.Task RemovePlaylistClipAsync(long playlist_id, int clip_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetPlaylistClipIDs", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetPlaylistClipIDsResponse")]
        int[] GetPlaylistClipIDs(long playlist_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetPlaylistClipIDs", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetPlaylistClipIDsResponse")]
        System.Threading.Tasks.Task<int[]> GetPlaylistClipIDsAsync(long playlist_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SetSubtitle", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SetSubtitleResponse")]
        long SetSubtitle(Subtitle subtitle);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SetSubtitle", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SetSubtitleResponse")]
        System.Threading.Tasks.Task<long> SetSubtitleAsync(Subtitle subtitle);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetSubtitle", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetSubtitleResponse")]
        Subtitle GetSubtitle(long subtitle_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetSubtitle", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetSubtitleResponse")]
        System.Threading.Tasks.Task<Subtitle> GetSubtitleAsync(long subtitle_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllSubtitles", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllSubtitlesResponse")]
        Subtitle[] GetAllSubtitles(long video_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllSubtitles", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllSubtitlesResponse")]
        System.Threading.Tasks.Task<Subtitle[]> GetAllSubtitlesAsync(long video_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveSubtitle")]
        void RemoveSubtitle(long subtitle_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveSubtitle")]
        System.Threading.Tasks.Task RemoveSubtitleAsync(long subtitle_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveSubtitlesFromVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveSubtitlesFromVideoResponse")]
        void RemoveSubtitlesFromVideo(long video_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveSubtitlesFromVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveSubtitlesFromVideoResponse")]
        System.Threading.Tasks.Task RemoveSubtitlesFromVideoAsync(long video_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SearchSubtitlesFromString", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SearchSubtitlesFromStringResponse")]
        long[] SearchSubtitlesFromString(string search_string, long video_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SearchSubtitlesFromString", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SearchSubtitlesFromStringResponse")]
        System.Threading.Tasks.Task<long[]> SearchSubtitlesFromStringAsync(string search_string, long video_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SetActiveCatalogInstance")]
        void SetActiveCatalogInstance(long handle);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SetActiveCatalogInstance")]
        System.Threading.Tasks.Task SetActiveCatalogInstanceAsync(long handle);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActiveCatalogInstance", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActiveCatalogInstanceResponse")]
        long GetActiveCatalogInstance();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActiveCatalogInstance", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActiveCatalogInstanceResponse")]
        System.Threading.Tasks.Task<long> GetActiveCatalogInstanceAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetSharedRoots", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetSharedRootsResponse")]
        SharedRoots GetSharedRoots();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetSharedRoots", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetSharedRootsResponse")]
        System.Threading.Tasks.Task<SharedRoots> GetSharedRootsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetLastError", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetLastErrorResponse")]
        string GetLastError();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetLastError", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetLastErrorResponse")]
        System.Threading.Tasks.Task<string> GetLastErrorAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddVideoResponse")]
        long AddVideo(string path, string title, double video_length, string description, int genre, int rating, string link, byte[] preview, long file_size, string encrypted, byte[] IV);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddVideoResponse")]
        System.Threading.Tasks.Task<long> AddVideoAsync(string path, string title, double video_length, string description, int genre, int rating, string link, byte[] preview, long file_size, string encrypted, byte[] IV);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveVideoByID", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveVideoByIDResponse")]
        void RemoveVideoByID(long video_file_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveVideoByID", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveVideoByIDResponse")]
        System.Threading.Tasks.Task RemoveVideoByIDAsync(long video_file_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteVideoFile")]
        void DeleteVideoFile(string file_path);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteVideoFile")]
        System.Threading.Tasks.Task DeleteVideoFileAsync(string file_path);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/MergeVideo")]
        void MergeVideo(long video_id_to_remove, long keep_video_file_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/MergeVideo")]
        System.Threading.Tasks.Task MergeVideoAsync(long video_id_to_remove, long keep_video_file_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SearchVideos", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SearchVideosResponse")]
        VideoFileEntry[] SearchVideos(VideoQuery video_query);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SearchVideos", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SearchVideosResponse")]
        System.Threading.Tasks.Task<VideoFileEntry[]> SearchVideosAsync(VideoQuery video_query);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SearchVideosFromString", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SearchVideosFromStringResponse")]
        VideoFileEntry[] SearchVideosFromString(string search_string);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SearchVideosFromString", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SearchVideosFromStringResponse")]
        System.Threading.Tasks.Task<VideoFileEntry[]> SearchVideosFromStringAsync(string search_string);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetPropertyMeta", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetPropertyMetaResponse")]
        PropertyMeta[] GetPropertyMeta(string property);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetPropertyMeta", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetPropertyMetaResponse")]
        System.Threading.Tasks.Task<PropertyMeta[]> GetPropertyMetaAsync(string property);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetPropertyMetaForAspects", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetPropertyMetaForAspectsResponse")]
        PropertyMeta[] GetPropertyMetaForAspects(string property, string[] aspects);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetPropertyMetaForAspects", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetPropertyMetaForAspectsResponse")]
        System.Threading.Tasks.Task<PropertyMeta[]> GetPropertyMetaForAspectsAsync(string property, string[] aspects);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SetPropertyMeta", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SetPropertyMetaResponse")]
        void SetPropertyMeta(string property, string aspect, string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SetPropertyMeta", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SetPropertyMetaResponse")]
        System.Threading.Tasks.Task SetPropertyMetaAsync(string property, string aspect, string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemovePropertyMeta", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemovePropertyMetaResponse")]
        void RemovePropertyMeta(string property, string aspect);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemovePropertyMeta", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemovePropertyMetaResponse")]
        System.Threading.Tasks.Task RemovePropertyMetaAsync(string property, string aspect);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllExtendedPropertyValues", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllExtendedPropertyValuesResponse")]
        ExtendedPropertyVideoValue[] GetAllExtendedPropertyValues(string property_name);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllExtendedPropertyValues", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllExtendedPropertyValuesResponse")]
        System.Threading.Tasks.Task<ExtendedPropertyVideoValue[]> GetAllExtendedPropertyValuesAsync(string property_name);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileExtendedProperty", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileExtendedPropertyResponse")]
        ExtendedProperty[] GetVideoFileExtendedProperty(long video_file_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileExtendedProperty", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileExtendedPropertyResponse")]
        System.Threading.Tasks.Task<ExtendedProperty[]> GetVideoFileExtendedPropertyAsync(long video_file_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SetVideoFileExtendedProperty")]
        void SetVideoFileExtendedProperty(long video_file_id, string property, string value);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SetVideoFileExtendedProperty")]
        System.Threading.Tasks.Task SetVideoFileExtendedPropertyAsync(long video_file_id, string property, string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailExtendedProperty", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailExtendedPropertyResponse")]
        ExtendedProperty[] GetThumbnailExtendedProperty(long thumbnail_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailExtendedProperty", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailExtendedPropertyResponse")]
        System.Threading.Tasks.Task<ExtendedProperty[]> GetThumbnailExtendedPropertyAsync(long thumbnail_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SetThumbnailExtendedProperty")]
        void SetThumbnailExtendedProperty(long thumbnail_id, string property, string value);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SetThumbnailExtendedProperty")]
        System.Threading.Tasks.Task SetThumbnailExtendedPropertyAsync(long thumbnail_id, string property, string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SearchThumbnails", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SearchThumbnailsResponse")]
        SceneQueryResult SearchThumbnails(VideoQuery video_query, SceneQuery scene_search);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SearchThumbnails", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SearchThumbnailsResponse")]
        System.Threading.Tasks.Task<SceneQueryResult> SearchThumbnailsAsync(VideoQuery video_query, SceneQuery scene_search);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileID", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileIDResponse")]
        long GetVideoFileID(string path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileID", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileIDResponse")]
        System.Threading.Tasks.Task<long> GetVideoFileIDAsync(string path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileEntry", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileEntryResponse")]
        VideoFileEntry GetVideoFileEntry(long video_file_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileEntry", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileEntryResponse")]
        System.Threading.Tasks.Task<VideoFileEntry> GetVideoFileEntryAsync(long video_file_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileImage", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileImageResponse")]
        byte[] GetVideoFileImage(long video_file_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileImage", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileImageResponse")]
        System.Threading.Tasks.Task<byte[]> GetVideoFileImageAsync(long video_file_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SetVideoFileImage")]
        void SetVideoFileImage(long video_file_id, byte[] image_data);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SetVideoFileImage")]
        System.Threading.Tasks.Task SetVideoFileImageAsync(long video_file_id, byte[] image_data);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SetVideoGenre")]
        void SetVideoGenre(long video_file_id, string genre_title);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SetVideoGenre")]
        System.Threading.Tasks.Task SetVideoGenreAsync(long video_file_id, string genre_title);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SetVideoProperty", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SetVideoPropertyResponse")]
        void SetVideoProperty(long video_file_id, string property_name, string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SetVideoProperty", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SetVideoPropertyResponse")]
        System.Threading.Tasks.Task SetVideoPropertyAsync(long video_file_id, string property_name, string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/UpdateVideoFilePath", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/UpdateVideoFilePathResponse")]
        bool UpdateVideoFilePath(string Source, string Destination);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/UpdateVideoFilePath", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/UpdateVideoFilePathResponse")]
        System.Threading.Tasks.Task<bool> UpdateVideoFilePathAsync(string Source, string Destination);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetTagsForVideos", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetTagsForVideosResponse")]
        TagInstance[] GetTagsForVideos(long[] selected_videos);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetTagsForVideos", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetTagsForVideosResponse")]
        System.Threading.Tasks.Task<TagInstance[]> GetTagsForVideosAsync(long[] selected_videos);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveTagsFromVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveTagsFromVideoResponse")]
        bool RemoveTagsFromVideo(long TagInstanceID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveTagsFromVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveTagsFromVideoResponse")]
        System.Threading.Tasks.Task<bool> RemoveTagsFromVideoAsync(long TagInstanceID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/TagVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/TagVideoResponse")]
        int TagVideo(long video_file_id, string entered_keyword_string);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/TagVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/TagVideoResponse")]
        System.Threading.Tasks.Task<int> TagVideoAsync(long video_file_id, string entered_keyword_string);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/CreateVideoTag", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/CreateVideoTagResponse")]
        Tag CreateVideoTag(Tag tag);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/CreateVideoTag", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/CreateVideoTagResponse")]
        System.Threading.Tasks.Task<Tag> CreateVideoTagAsync(Tag tag);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteVideoTagFromCatalog", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/DeleteVideoTagFromCatalogResponse")]
        void DeleteVideoTagFromCatalog(int tag_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteVideoTagFromCatalog", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/DeleteVideoTagFromCatalogResponse")]
        System.Threading.Tasks.Task DeleteVideoTagFromCatalogAsync(int tag_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteThumbTagFromCatalog", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/DeleteThumbTagFromCatalogResponse")]
        void DeleteThumbTagFromCatalog(int tag_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteThumbTagFromCatalog", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/DeleteThumbTagFromCatalogResponse")]
        System.Threading.Tasks.Task DeleteThumbTagFromCatalogAsync(int tag_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveTagFromAllVideos", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveTagFromAllVideosResponse")]
        void RemoveTagFromAllVideos(int tag_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveTagFromAllVideos", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveTagFromAllVideosResponse")]
        System.Threading.Tasks.Task RemoveTagFromAllVideosAsync(int tag_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveTagFromAllThumbnails", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveTagFromAllThumbnailsResponse")]
        void RemoveTagFromAllThumbnails(int tag_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveTagFromAllThumbnails", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveTagFromAllThumbnailsResponse")]
        System.Threading.Tasks.Task RemoveTagFromAllThumbnailsAsync(int tag_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SetVideoTagProperty", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SetVideoTagPropertyResponse")]
        void SetVideoTagProperty(long tag_id, string property_name, string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SetVideoTagProperty", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SetVideoTagPropertyResponse")]
        System.Threading.Tasks.Task SetVideoTagPropertyAsync(long tag_id, string property_name, string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllVideoTags", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllVideoTagsResponse")]
        Tag[] GetAllVideoTags();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllVideoTags", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllVideoTagsResponse")]
        System.Threading.Tasks.Task<Tag[]> GetAllVideoTagsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetRandomVideoFileEntries", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetRandomVideoFileEntriesResponse")]
        System.Collections.Generic.Dictionary<long, VideoFileEntry> GetRandomVideoFileEntries(int max_nof_items);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetRandomVideoFileEntries", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetRandomVideoFileEntriesResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<long, VideoFileEntry>> GetRandomVideoFileEntriesAsync(int max_nof_items);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/CreateTagGroup", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/CreateTagGroupResponse")]
        long CreateTagGroup(string name);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/CreateTagGroup", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/CreateTagGroupResponse")]
        System.Threading.Tasks.Task<long> CreateTagGroupAsync(string name);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteTagGroup")]
        void DeleteTagGroup(long group_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteTagGroup")]
        System.Threading.Tasks.Task DeleteTagGroupAsync(long group_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RenameTagGroup", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RenameTagGroupResponse")]
        void RenameTagGroup(long group_id, string new_name);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RenameTagGroup", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RenameTagGroupResponse")]
        System.Threading.Tasks.Task RenameTagGroupAsync(long group_id, string new_name);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddVideoTagToGroup", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddVideoTagToGroupResponse")]
        void AddVideoTagToGroup(long video_tag_id, long group_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddVideoTagToGroup", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddVideoTagToGroupResponse")]
        System.Threading.Tasks.Task AddVideoTagToGroupAsync(long video_tag_id, long group_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveVideoTagFromGroup", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveVideoTagFromGroupResponse")]
        void RemoveVideoTagFromGroup(long video_tag_id, long group_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveVideoTagFromGroup", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveVideoTagFromGroupResponse")]
        System.Threading.Tasks.Task RemoveVideoTagFromGroupAsync(long video_tag_id, long group_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllTagGroups", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllTagGroupsResponse")]
        TagGroup[] GetAllTagGroups();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllTagGroups", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllTagGroupsResponse")]
        System.Threading.Tasks.Task<TagGroup[]> GetAllTagGroupsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoTagsInGroup", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoTagsInGroupResponse")]
        Tag[] GetVideoTagsInGroup(long group_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoTagsInGroup", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoTagsInGroupResponse")]
        System.Threading.Tasks.Task<Tag[]> GetVideoTagsInGroupAsync(long group_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailTagsInGroup", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailTagsInGroupResponse")]
        Tag[] GetThumbnailTagsInGroup(long group_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailTagsInGroup", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailTagsInGroupResponse")]
        System.Threading.Tasks.Task<Tag[]> GetThumbnailTagsInGroupAsync(long group_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetGroupsForVideoTag", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetGroupsForVideoTagResponse")]
        TagGroup[] GetGroupsForVideoTag(long video_tag_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetGroupsForVideoTag", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetGroupsForVideoTagResponse")]
        System.Threading.Tasks.Task<TagGroup[]> GetGroupsForVideoTagAsync(long video_tag_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/ImportActors")]
        void ImportActors(object source, long[] actor_ids);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/ImportActors")]
        System.Threading.Tasks.Task ImportActorsAsync(object source, long[] actor_ids);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllActorTags", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllActorTagsResponse")]
        Tag[] GetAllActorTags();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllActorTags", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllActorTagsResponse")]
        System.Threading.Tasks.Task<Tag[]> GetAllActorTagsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActorTags", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorTagsResponse")]
        TagInstance[] GetActorTags(long actor_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActorTags", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorTagsResponse")]
        System.Threading.Tasks.Task<TagInstance[]> GetActorTagsAsync(long actor_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SetActorTagProperty", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SetActorTagPropertyResponse")]
        void SetActorTagProperty(long tag_id, string property_name, string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SetActorTagProperty", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SetActorTagPropertyResponse")]
        System.Threading.Tasks.Task SetActorTagPropertyAsync(long tag_id, string property_name, string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActorTagID", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorTagIDResponse")]
        int GetActorTagID(string tag_text);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActorTagID", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorTagIDResponse")]
        System.Threading.Tasks.Task<int> GetActorTagIDAsync(string tag_text);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/CreateActorTag", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/CreateActorTagResponse")]
        Tag CreateActorTag(Tag tag);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/CreateActorTag", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/CreateActorTagResponse")]
        System.Threading.Tasks.Task<Tag> CreateActorTagAsync(Tag tag);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActors", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorsResponse")]
        Actor[] GetActors(string[] tag_filter, string surename_filter, string lastname_filter, bool skip_image_data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActors", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorsResponse")]
        System.Threading.Tasks.Task<Actor[]> GetActorsAsync(string[] tag_filter, string surename_filter, string lastname_filter, bool skip_image_data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SearchActorsFromString", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SearchActorsFromStringResponse")]
        Actor[] SearchActorsFromString(string search_string);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SearchActorsFromString", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SearchActorsFromStringResponse")]
        System.Threading.Tasks.Task<Actor[]> SearchActorsFromStringAsync(string search_string);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SearchActors", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SearchActorsResponse")]
        Actor[] SearchActors(ActorQuery actor_query, bool skip_image_data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SearchActors", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SearchActorsResponse")]
        System.Threading.Tasks.Task<Actor[]> SearchActorsAsync(ActorQuery actor_query, bool skip_image_data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActorsForVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorsForVideoResponse")]
        Actor[] GetActorsForVideo(long video_file_id, bool skip_image_data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActorsForVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorsForVideoResponse")]
        System.Threading.Tasks.Task<Actor[]> GetActorsForVideoAsync(long video_file_id, bool skip_image_data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddActorToDB", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddActorToDBResponse")]
        int AddActorToDB(Actor actor);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddActorToDB", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddActorToDBResponse")]
        System.Threading.Tasks.Task<int> AddActorToDBAsync(Actor actor);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/UpdateActor", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/UpdateActorResponse")]
        void UpdateActor(Actor actor);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/UpdateActor", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/UpdateActorResponse")]
        System.Threading.Tasks.Task UpdateActorAsync(Actor actor);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/AddActorTag")]
        void AddActorTag(long actor_id, long tag_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/AddActorTag")]
        System.Threading.Tasks.Task AddActorTagAsync(long actor_id, long tag_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/TagActor", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/TagActorResponse")]
        void TagActor(long actor_id, string tag_text);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/TagActor", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/TagActorResponse")]
        System.Threading.Tasks.Task TagActorAsync(long actor_id, string tag_text);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveActorCompanionImage", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveActorCompanionImageResponse")]
        void RemoveActorCompanionImage(long companion_image_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveActorCompanionImage", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveActorCompanionImageResponse")]
        System.Threading.Tasks.Task RemoveActorCompanionImageAsync(long companion_image_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteActorTag", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/DeleteActorTagResponse")]
        void DeleteActorTag(long actor_tag_instance_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteActorTag", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/DeleteActorTagResponse")]
        System.Threading.Tasks.Task DeleteActorTagAsync(long actor_tag_instance_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddActorCompanionImage", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddActorCompanionImageResponse")]
        long AddActorCompanionImage(long actor_id, string path, string server_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddActorCompanionImage", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddActorCompanionImageResponse")]
        System.Threading.Tasks.Task<long> AddActorCompanionImageAsync(long actor_id, string path, string server_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActorPortrait", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorPortraitResponse")]
        byte[] GetActorPortrait(long actor_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActorPortrait", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorPortraitResponse")]
        System.Threading.Tasks.Task<byte[]> GetActorPortraitAsync(long actor_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActor", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorResponse")]
        Actor GetActor(int actor_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActor", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorResponse")]
        System.Threading.Tasks.Task<Actor> GetActorAsync(int actor_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/IsActorUsed", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/IsActorUsedResponse")]
        bool IsActorUsed(int actor_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/IsActorUsed", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/IsActorUsedResponse")]
        System.Threading.Tasks.Task<bool> IsActorUsedAsync(int actor_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteActor", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/DeleteActorResponse")]
        void DeleteActor(int actor_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteActor", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/DeleteActorResponse")]
        System.Threading.Tasks.Task DeleteActorAsync(int actor_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddActorToVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddActorToVideoResponse")]
        void AddActorToVideo(long video_file_id, long actor_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddActorToVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddActorToVideoResponse")]
        System.Threading.Tasks.Task AddActorToVideoAsync(long video_file_id, long actor_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveActorFromVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveActorFromVideoResponse")]
        void RemoveActorFromVideo(long video_file_id, long actor_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveActorFromVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveActorFromVideoResponse")]
        System.Threading.Tasks.Task RemoveActorFromVideoAsync(long video_file_id, long actor_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetCast", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetCastResponse")]
        Actor[] GetCast(long[] video_list);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetCast", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetCastResponse")]
        System.Threading.Tasks.Task<Actor[]> GetCastAsync(long[] video_list);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActorCompanionImages", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorCompanionImagesResponse")]
        ActorCompanionImage[] GetActorCompanionImages(long actor_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActorCompanionImages", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorCompanionImagesResponse")]
        System.Threading.Tasks.Task<ActorCompanionImage[]> GetActorCompanionImagesAsync(long actor_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteTaggedActors", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/DeleteTaggedActorsResponse")]
        void DeleteTaggedActors(long tagged_actor_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteTaggedActors", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/DeleteTaggedActorsResponse")]
        System.Threading.Tasks.Task DeleteTaggedActorsAsync(long tagged_actor_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetTagsForThumbs", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetTagsForThumbsResponse")]
        TagInstance[] GetTagsForThumbs(long[] selected_thumbs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetTagsForThumbs", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetTagsForThumbsResponse")]
        System.Threading.Tasks.Task<TagInstance[]> GetTagsForThumbsAsync(long[] selected_thumbs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveTagsFromThumbnails", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveTagsFromThumbnailsResponse")]
        bool RemoveTagsFromThumbnails(long TagInstanceID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveTagsFromThumbnails", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveTagsFromThumbnailsResponse")]
        System.Threading.Tasks.Task<bool> RemoveTagsFromThumbnailsAsync(long TagInstanceID);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/AddVideoThumbnail")]
        void AddVideoThumbnail(ThumbnailEntry thumb_entry);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/AddVideoThumbnail")]
        System.Threading.Tasks.Task AddVideoThumbnailAsync(ThumbnailEntry thumb_entry);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddGetVideoThumbnail", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddGetVideoThumbnailResponse")]
        long AddGetVideoThumbnail(ThumbnailEntry thumb_entry);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddGetVideoThumbnail", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddGetVideoThumbnailResponse")]
        System.Threading.Tasks.Task<long> AddGetVideoThumbnailAsync(ThumbnailEntry thumb_entry);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/TagThumbs", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/TagThumbsResponse")]
        int TagThumbs(long[] thumb_list, string entered_keyword_string);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/TagThumbs", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/TagThumbsResponse")]
        System.Threading.Tasks.Task<int> TagThumbsAsync(long[] thumb_list, string entered_keyword_string);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailImageFromID", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailImageFromIDResponse")]
        byte[] GetThumbnailImageFromID(long thumbnail_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailImageFromID", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailImageFromIDResponse")]
        System.Threading.Tasks.Task<byte[]> GetThumbnailImageFromIDAsync(long thumbnail_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnail", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailResponse")]
        ThumbnailEntry GetThumbnail(long thumbnail_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnail", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailResponse")]
        System.Threading.Tasks.Task<ThumbnailEntry> GetThumbnailAsync(long thumbnail_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllThumbnailTags", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllThumbnailTagsResponse")]
        Tag[] GetAllThumbnailTags();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllThumbnailTags", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllThumbnailTagsResponse")]
        System.Threading.Tasks.Task<Tag[]> GetAllThumbnailTagsAsync();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteThumbnail")]
        void DeleteThumbnail(long thumbnail_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteThumbnail")]
        System.Threading.Tasks.Task DeleteThumbnailAsync(long thumbnail_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailsForVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailsForVideoResponse")]
        System.Collections.Generic.Dictionary<long, ThumbnailEntry> GetThumbnailsForVideo(long video_file_id, bool include_image_data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailsForVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailsForVideoResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<long, ThumbnailEntry>> GetThumbnailsForVideoAsync(long video_file_id, bool include_image_data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailsIDsForVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailsIDsForVideoResponse")]
        long[] GetThumbnailsIDsForVideo(long video_file_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailsIDsForVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetThumbnailsIDsForVideoResponse")]
        System.Threading.Tasks.Task<long[]> GetThumbnailsIDsForVideoAsync(long video_file_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllCoverImages", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllCoverImagesResponse")]
        CoverImage[] GetAllCoverImages();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllCoverImages", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllCoverImagesResponse")]
        System.Threading.Tasks.Task<CoverImage[]> GetAllCoverImagesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetCoverImagesForVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetCoverImagesForVideoResponse")]
        CoverImage GetCoverImagesForVideo(long video_file_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetCoverImagesForVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetCoverImagesForVideoResponse")]
        System.Threading.Tasks.Task<CoverImage> GetCoverImagesForVideoAsync(long video_file_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddCompanionImages", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddCompanionImagesResponse")]
        void AddCompanionImages(long video_file_id, string[] image_paths);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddCompanionImages", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddCompanionImagesResponse")]
        System.Threading.Tasks.Task AddCompanionImagesAsync(long video_file_id, string[] image_paths);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddCompanionImage", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddCompanionImageResponse")]
        long AddCompanionImage(long video_file_id, string image_path, string server_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddCompanionImage", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddCompanionImageResponse")]
        System.Threading.Tasks.Task<long> AddCompanionImageAsync(long video_file_id, string image_path, string server_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveVideoCompanionImage", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveVideoCompanionImageResponse")]
        void RemoveVideoCompanionImage(long companion_image_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveVideoCompanionImage", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveVideoCompanionImageResponse")]
        System.Threading.Tasks.Task RemoveVideoCompanionImageAsync(long companion_image_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetCompanionImageID", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetCompanionImageIDResponse")]
        long GetCompanionImageID(long video_file_id, string escaped_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetCompanionImageID", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetCompanionImageIDResponse")]
        System.Threading.Tasks.Task<long> GetCompanionImageIDAsync(long video_file_id, string escaped_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileIDForCompanionImage", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileIDForCompanionImageResponse")]
        long GetVideoFileIDForCompanionImage(string path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileIDForCompanionImage", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoFileIDForCompanionImageResponse")]
        System.Threading.Tasks.Task<long> GetVideoFileIDForCompanionImageAsync(string path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SetCoverImages", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SetCoverImagesResponse")]
        void SetCoverImages(long video_file_id, long front_cover_id, long back_cover_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SetCoverImages", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SetCoverImagesResponse")]
        System.Threading.Tasks.Task SetCoverImagesAsync(long video_file_id, long front_cover_id, long back_cover_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/UpdateCompanionImagePath", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/UpdateCompanionImagePathResponse")]
        bool UpdateCompanionImagePath(string Source_path, string Destination_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/UpdateCompanionImagePath", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/UpdateCompanionImagePathResponse")]
        System.Threading.Tasks.Task<bool> UpdateCompanionImagePathAsync(string Source_path, string Destination_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SetCompanionImagePath", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SetCompanionImagePathResponse")]
        void SetCompanionImagePath(long image_id, string new_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SetCompanionImagePath", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SetCompanionImagePathResponse")]
        System.Threading.Tasks.Task SetCompanionImagePathAsync(long image_id, string new_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoCompanionImage", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoCompanionImageResponse")]
        VideoCompanionImage GetVideoCompanionImage(long companion_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoCompanionImage", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoCompanionImageResponse")]
        System.Threading.Tasks.Task<VideoCompanionImage> GetVideoCompanionImageAsync(long companion_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoCompanionImages", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoCompanionImagesResponse")]
        VideoCompanionImage[] GetVideoCompanionImages(long video_file_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoCompanionImages", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoCompanionImagesResponse")]
        System.Threading.Tasks.Task<VideoCompanionImage[]> GetVideoCompanionImagesAsync(long video_file_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllVideoCompanionImages", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllVideoCompanionImagesResponse")]
        VideoCompanionImage[] GetAllVideoCompanionImages(int limit, bool random);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllVideoCompanionImages", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllVideoCompanionImagesResponse")]
        System.Threading.Tasks.Task<VideoCompanionImage[]> GetAllVideoCompanionImagesAsync(int limit, bool random);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteImageCompanionFile", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/DeleteImageCompanionFileResponse")]
        void DeleteImageCompanionFile(string file_path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteImageCompanionFile", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/DeleteImageCompanionFileResponse")]
        System.Threading.Tasks.Task DeleteImageCompanionFileAsync(string file_path);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveImageFile")]
        void RemoveImageFile(long video_file_id, long image_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveImageFile")]
        System.Threading.Tasks.Task RemoveImageFileAsync(long video_file_id, long image_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/CreateArchiveMedia", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/CreateArchiveMediaResponse")]
        int CreateArchiveMedia(string title, string description, string device_identifier, string device_root);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/CreateArchiveMedia", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/CreateArchiveMediaResponse")]
        System.Threading.Tasks.Task<int> CreateArchiveMediaAsync(string title, string description, string device_identifier, string device_root);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteArchive")]
        void DeleteArchive(int archive_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteArchive")]
        System.Threading.Tasks.Task DeleteArchiveAsync(int archive_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/UpdateArchiveMedia")]
        void UpdateArchiveMedia(int archive_id, string title, string description, string device_identifier, string device_root);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/UpdateArchiveMedia")]
        System.Threading.Tasks.Task UpdateArchiveMediaAsync(int archive_id, string title, string description, string device_identifier, string device_root);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetArchive", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetArchiveResponse")]
        Archive GetArchive(int archive_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetArchive", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetArchiveResponse")]
        System.Threading.Tasks.Task<Archive> GetArchiveAsync(int archive_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetArchives", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetArchivesResponse")]
        Archive[] GetArchives();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetArchives", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetArchivesResponse")]
        System.Threading.Tasks.Task<Archive[]> GetArchivesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetArchivesForVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetArchivesForVideoResponse")]
        int[] GetArchivesForVideo(long video_file_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetArchivesForVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetArchivesForVideoResponse")]
        System.Threading.Tasks.Task<int[]> GetArchivesForVideoAsync(long video_file_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/ArchiveVideo")]
        void ArchiveVideo(long video_file_id, int archive_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/ArchiveVideo")]
        System.Threading.Tasks.Task ArchiveVideoAsync(long video_file_id, int archive_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllTagNames", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllTagNamesResponse")]
        string[] GetAllTagNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllTagNames", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllTagNamesResponse")]
        System.Threading.Tasks.Task<string[]> GetAllTagNamesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetGenres", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetGenresResponse")]
        VideoGenre[] GetGenres();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetGenres", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetGenresResponse")]
        System.Threading.Tasks.Task<VideoGenre[]> GetGenresAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RenameGenre", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RenameGenreResponse")]
        void RenameGenre(string from, string to);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RenameGenre", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RenameGenreResponse")]
        System.Threading.Tasks.Task RenameGenreAsync(string from, string to);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetNofVideos", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetNofVideosResponse")]
        long GetNofVideos();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetNofVideos", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetNofVideosResponse")]
        System.Threading.Tasks.Task<long> GetNofVideosAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetNofActors", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetNofActorsResponse")]
        long GetNofActors();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetNofActors", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetNofActorsResponse")]
        System.Threading.Tasks.Task<long> GetNofActorsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetNofCompanionImages", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetNofCompanionImagesResponse")]
        long GetNofCompanionImages();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetNofCompanionImages", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetNofCompanionImagesResponse")]
        System.Threading.Tasks.Task<long> GetNofCompanionImagesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoTagUse", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoTagUseResponse")]
        long GetVideoTagUse(int tag_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoTagUse", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoTagUseResponse")]
        System.Threading.Tasks.Task<long> GetVideoTagUseAsync(int tag_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetThumbTagUse", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetThumbTagUseResponse")]
        long GetThumbTagUse(int tag_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetThumbTagUse", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetThumbTagUseResponse")]
        System.Threading.Tasks.Task<long> GetThumbTagUseAsync(int tag_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActorTagUse", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorTagUseResponse")]
        long GetActorTagUse(int tag_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActorTagUse", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorTagUseResponse")]
        System.Threading.Tasks.Task<long> GetActorTagUseAsync(int tag_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetSetting", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetSettingResponse")]
        string GetSetting(string key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetSetting", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetSettingResponse")]
        System.Threading.Tasks.Task<string> GetSettingAsync(string key);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SetSetting")]
        void SetSetting(string key, string value);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SetSetting")]
        System.Threading.Tasks.Task SetSettingAsync(string key, string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideosInBin", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideosInBinResponse")]
        VideoFileEntry[] GetVideosInBin(long bin_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideosInBin", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideosInBinResponse")]
        System.Threading.Tasks.Task<VideoFileEntry[]> GetVideosInBinAsync(long bin_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetBinsInBin", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetBinsInBinResponse")]
        Bin[] GetBinsInBin(long bin_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetBinsInBin", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetBinsInBinResponse")]
        System.Threading.Tasks.Task<Bin[]> GetBinsInBinAsync(long bin_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddVideoToBin", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddVideoToBinResponse")]
        void AddVideoToBin(long video_file_id, long bin_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddVideoToBin", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddVideoToBinResponse")]
        System.Threading.Tasks.Task AddVideoToBinAsync(long video_file_id, long bin_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveVideoFromBin", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveVideoFromBinResponse")]
        void RemoveVideoFromBin(long bin_to_remove_from, long video_to_remove);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveVideoFromBin", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/RemoveVideoFromBinResponse")]
        System.Threading.Tasks.Task RemoveVideoFromBinAsync(long bin_to_remove_from, long video_to_remove);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveBin")]
        void RemoveBin(long bin_to_remove);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/RemoveBin")]
        System.Threading.Tasks.Task RemoveBinAsync(long bin_to_remove);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/CreateBin", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/CreateBinResponse")]
        Bin CreateBin(string label, long parent, uint color, VideoQuery smart_bin_query);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/CreateBin", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/CreateBinResponse")]
        System.Threading.Tasks.Task<Bin> CreateBinAsync(string label, long parent, uint color, VideoQuery smart_bin_query);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SetBinProperty")]
        void SetBinProperty(long bin_id, string property_name, string value);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SetBinProperty")]
        System.Threading.Tasks.Task SetBinPropertyAsync(long bin_id, string property_name, string value);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SetBinQuery")]
        void SetBinQuery(long bin_id, VideoQuery smart_bin_query);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SetBinQuery")]
        System.Threading.Tasks.Task SetBinQueryAsync(long bin_id, VideoQuery smart_bin_query);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetBinQuery", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetBinQueryResponse")]
        VideoQuery GetBinQuery(long bin_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetBinQuery", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetBinQueryResponse")]
        System.Threading.Tasks.Task<VideoQuery> GetBinQueryAsync(long bin_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllBins", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllBinsResponse")]
        Bin[] GetAllBins();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllBins", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllBinsResponse")]
        System.Threading.Tasks.Task<Bin[]> GetAllBinsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SetVideoClip", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SetVideoClipResponse")]
        int SetVideoClip(VideoClip clip);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SetVideoClip", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SetVideoClipResponse")]
        System.Threading.Tasks.Task<int> SetVideoClipAsync(VideoClip clip);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoClip", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoClipResponse")]
        VideoClip GetVideoClip(int clip_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetVideoClip", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetVideoClipResponse")]
        System.Threading.Tasks.Task<VideoClip> GetVideoClipAsync(int clip_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteVideoClip")]
        void DeleteVideoClip(int clip_id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteVideoClip")]
        System.Threading.Tasks.Task DeleteVideoClipAsync(int clip_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/CreateVideoPlaylist", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/CreateVideoPlaylistResponse")]
        long CreateVideoPlaylist(string name);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/CreateVideoPlaylist", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/CreateVideoPlaylistResponse")]
        System.Threading.Tasks.Task<long> CreateVideoPlaylistAsync(string name);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SaveActorFaceEmbedding")]
        void SaveActorFaceEmbedding(long actorId, byte[] embeddingData, string sourceType);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SaveActorFaceEmbedding")]
        System.Threading.Tasks.Task SaveActorFaceEmbeddingAsync(long actorId, byte[] embeddingData, string sourceType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActorFaceEmbedding", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorFaceEmbeddingResponse")]
        byte[] GetActorFaceEmbedding(long actorId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActorFaceEmbedding", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorFaceEmbeddingResponse")]
        System.Threading.Tasks.Task<byte[]> GetActorFaceEmbeddingAsync(long actorId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllActorEmbeddings", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllActorEmbeddingsResponse")]
        ActorFaceEmbeddingEntry[] GetAllActorEmbeddings();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetAllActorEmbeddings", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetAllActorEmbeddingsResponse")]
        System.Threading.Tasks.Task<ActorFaceEmbeddingEntry[]> GetAllActorEmbeddingsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActorEmbeddingsPage", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorEmbeddingsPageResponse")]
        ActorFaceEmbeddingEntry[] GetActorEmbeddingsPage(int skip, int take);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetActorEmbeddingsPage", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetActorEmbeddingsPageResponse")]
        System.Threading.Tasks.Task<ActorFaceEmbeddingEntry[]> GetActorEmbeddingsPageAsync(int skip, int take);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteActorFaceEmbedding")]
        void DeleteActorFaceEmbedding(long actorId);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteActorFaceEmbedding")]
        System.Threading.Tasks.Task DeleteActorFaceEmbeddingAsync(long actorId);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SaveSceneClassification")]
        void SaveSceneClassification(long thumbnailId, string label, double confidence, string modelName, string classificationType, string boundingBox);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/SaveSceneClassification")]
        System.Threading.Tasks.Task SaveSceneClassificationAsync(long thumbnailId, string label, double confidence, string modelName, string classificationType, string boundingBox = null);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetTagStatistics", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetTagStatisticsResponse")]
        byte[] GetTagStatistics(string vocabularyHash);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetTagStatistics", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetTagStatisticsResponse")]
        System.Threading.Tasks.Task<byte[]> GetTagStatisticsAsync(string vocabularyHash);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SaveTagStatistics", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SaveTagStatisticsResponse")]
        bool SaveTagStatistics(string modelName, string vocabularyHash, int tagCount, int frameCount, byte[] stats);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SaveTagStatistics", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SaveTagStatisticsResponse")]
        System.Threading.Tasks.Task<bool> SaveTagStatisticsAsync(string modelName, string vocabularyHash, int tagCount, int frameCount, byte[] stats);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/CreateTrainedTag", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/CreateTrainedTagResponse")]
        long CreateTrainedTag(string name, string parentLabel, string modelId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/CreateTrainedTag", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/CreateTrainedTagResponse")]
        System.Threading.Tasks.Task<long> CreateTrainedTagAsync(string name, string parentLabel, string modelId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetTrainedTags", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetTrainedTagsResponse")]
        TrainedTagDTO[] GetTrainedTags();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetTrainedTags", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetTrainedTagsResponse")]
        System.Threading.Tasks.Task<TrainedTagDTO[]> GetTrainedTagsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/UpdateTrainedTag", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/UpdateTrainedTagResponse")]
        bool UpdateTrainedTag(long trainedTagId, string name, string parentLabel, bool enabled, double cosineThreshold, double marginThreshold);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/UpdateTrainedTag", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/UpdateTrainedTagResponse")]
        System.Threading.Tasks.Task<bool> UpdateTrainedTagAsync(long trainedTagId, string name, string parentLabel, bool enabled, double cosineThreshold, double marginThreshold);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddTrainedTagExample", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddTrainedTagExampleResponse")]
        long AddTrainedTagExample(long trainedTagId, byte[] embedding, long sourceThumbnailId, string sourceRect, string sourceDescription);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/AddTrainedTagExample", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/AddTrainedTagExampleResponse")]
        System.Threading.Tasks.Task<long> AddTrainedTagExampleAsync(long trainedTagId, byte[] embedding, long sourceThumbnailId, string sourceRect, string sourceDescription);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetTrainedTagExamples", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetTrainedTagExamplesResponse")]
        TrainedTagExampleDTO[] GetTrainedTagExamples(long trainedTagId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetTrainedTagExamples", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetTrainedTagExamplesResponse")]
        System.Threading.Tasks.Task<TrainedTagExampleDTO[]> GetTrainedTagExamplesAsync(long trainedTagId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteTrainedTagExample", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/DeleteTrainedTagExampleResponse")]
        bool DeleteTrainedTagExample(long exampleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteTrainedTagExample", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/DeleteTrainedTagExampleResponse")]
        System.Threading.Tasks.Task<bool> DeleteTrainedTagExampleAsync(long exampleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteTrainedTag", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/DeleteTrainedTagResponse")]
        bool DeleteTrainedTag(long trainedTagId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteTrainedTag", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/DeleteTrainedTagResponse")]
        System.Threading.Tasks.Task<bool> DeleteTrainedTagAsync(long trainedTagId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetDistinctSceneLabels", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetDistinctSceneLabelsResponse")]
        string[] GetDistinctSceneLabels();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetDistinctSceneLabels", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetDistinctSceneLabelsResponse")]
        System.Threading.Tasks.Task<string[]> GetDistinctSceneLabelsAsync();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteSceneClassifications")]
        void DeleteSceneClassifications(long thumbnailId);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/DeleteSceneClassifications")]
        System.Threading.Tasks.Task DeleteSceneClassificationsAsync(long thumbnailId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/HasSceneClassifications", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/HasSceneClassificationsResponse")]
        bool HasSceneClassifications(long thumbnailId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/HasSceneClassifications", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/HasSceneClassificationsResponse")]
        System.Threading.Tasks.Task<bool> HasSceneClassificationsAsync(long thumbnailId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetOrCreateSceneTag", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetOrCreateSceneTagResponse")]
        long GetOrCreateSceneTag(string label, int keywordType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetOrCreateSceneTag", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetOrCreateSceneTagResponse")]
        System.Threading.Tasks.Task<long> GetOrCreateSceneTagAsync(string label, int keywordType);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/TagVideoWithConfidence")]
        void TagVideoWithConfidence(long videoId, long tagId, double confidence);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/TagVideoWithConfidence")]
        System.Threading.Tasks.Task TagVideoWithConfidenceAsync(long videoId, long tagId, double confidence);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/TagThumbnailWithConfidence")]
        void TagThumbnailWithConfidence(long thumbnailId, long tagId, double confidence);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/TagThumbnailWithConfidence")]
        System.Threading.Tasks.Task TagThumbnailWithConfidenceAsync(long thumbnailId, long tagId, double confidence);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/AddVideoFaceDetection")]
        void AddVideoFaceDetection(long thumbnailId, int faceIndex, string boundingBox, byte[] embedding, long matchedActorId, double confidence);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://catalog-service.example/2015/IVideoCatalogService/AddVideoFaceDetection")]
        System.Threading.Tasks.Task AddVideoFaceDetectionAsync(long thumbnailId, int faceIndex, string boundingBox, byte[] embedding, long matchedActorId, double confidence);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetFaceDetectionsForThumbnail", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetFaceDetectionsForThumbnailResponse")]
        VideoFaceDetectionDTO[] GetFaceDetectionsForThumbnail(long thumbnailId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetFaceDetectionsForThumbnail", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetFaceDetectionsForThumbnailResponse")]
        System.Threading.Tasks.Task<VideoFaceDetectionDTO[]> GetFaceDetectionsForThumbnailAsync(long thumbnailId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetSceneClassifications", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetSceneClassificationsResponse")]
        SceneClassificationEntryDTO[] GetSceneClassifications(long thumbnailId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetSceneClassifications", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetSceneClassificationsResponse")]
        System.Threading.Tasks.Task<SceneClassificationEntryDTO[]> GetSceneClassificationsAsync(long thumbnailId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetSceneClassificationsForVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetSceneClassificationsForVideoResponse")]
        SceneClassificationEntryDTO[] GetSceneClassificationsForVideo(long videoId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/GetSceneClassificationsForVideo", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/GetSceneClassificationsForVideoResponse")]
        System.Threading.Tasks.Task<SceneClassificationEntryDTO[]> GetSceneClassificationsForVideoAsync(long videoId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SearchThumbnailIdsBySceneLabel", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SearchThumbnailIdsBySceneLabelResponse")]
        long[] SearchThumbnailIdsBySceneLabel(string label, double minConfidence);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://catalog-service.example/2015/IVideoCatalogService/SearchThumbnailIdsBySceneLabel", ReplyAction="http://catalog-service.example/2015/IVideoCatalogService/SearchThumbnailIdsBySceneLabelResponse")]
        System.Threading.Tasks.Task<long[]> SearchThumbnailIdsBySceneLabelAsync(string label, double minConfidence);
    }
}
