/*
 * Exposes each operation of the remote video catalog contract as a pair of local methods, one
 * blocking and one returning a Task, covering videos, tags, actors, thumbnails, companion images,
 * bins, archives, playlists, subtitles, settings, face embeddings, scene classifications and
 * trained tags. No method does any work of its own: each passes its arguments, in the same order,
 * to the channel that ClientBase<IVideoCatalogService> builds from the binding and address given
 * to the constructor, and returns whatever that channel returns. All calls on one instance share
 * that single channel, which ClientBase opens on first use. Service faults, timeouts and transport
 * failures reach the caller as exceptions, thrown by the blocking methods and carried in the
 * returned Task by the async ones. Once the channel has faulted it cannot be reused, so a caller
 * recovers by aborting this client and constructing a new one.
 */
namespace ZalnoNia.RemoteCatalogService {
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these one-line bodies. The class both
    /// derives from ClientBase and implements the contract interface, so code typed against
    /// IVideoCatalogService can receive this client or any other implementation. The class declares
    /// no fields, so any state it keeps is ClientBase's channel.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class VideoCatalogServiceClient : System.ServiceModel.ClientBase<IVideoCatalogService>, IVideoCatalogService {
        
        /// <summary>
        /// This is the only constructor, so every client needs an explicit binding and endpoint
        /// address. The binding fixes the transport, timeouts and message size quotas that every
        /// later call obeys. ClientBase does not create the channel here; it creates it when the
        /// first operation is invoked.
        /// </summary>
        public VideoCatalogServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Blocks the calling thread until the reply arrives or the binding's send timeout expires,
        /// which raises a TimeoutException. The array is returned exactly as deserialized, and no
        /// null or empty check is added before the caller gets it.
        /// </summary>
        public VideoPlaylist[] GetAllVideoPlaylists() {
            return base.Channel.GetAllVideoPlaylists();
        }
        
        /// <summary>
        /// Returns the channel's Task without awaiting it. A fault in the reply is therefore
        /// observed when the caller awaits the Task or reads its result, not at this call.
        /// </summary>
        public System.Threading.Tasks.Task<VideoPlaylist[]> GetAllVideoPlaylistsAsync() {
            return base.Channel.GetAllVideoPlaylistsAsync();
        }
        
        /// <summary>
        /// The result is void, so the only signal of success is the absence of an exception.
        /// Nothing here confirms that the playlist_id existed.
        /// </summary>
        public void DeletePlaylist(long playlist_id) {
            base.Channel.DeletePlaylist(playlist_id);
        }
        
        /// <summary>
        /// The Task carries no value. Awaiting it is still required to observe a fault, because an
        /// unobserved faulted Task hides the failure from the caller.
        /// </summary>
        public System.Threading.Tasks.Task DeletePlaylistAsync(long playlist_id) {
            return base.Channel.DeletePlaylistAsync(playlist_id);
        }

        /// <summary>
        /// Arguments keep their order: playlist_id as a long, then index and clip_id, both int.
        /// Swapping index and clip_id compiles and sends the wrong values without any warning.
        /// </summary>
        public void SetClipToPlaylist(long playlist_id, int index, int clip_id) {
            base.Channel.SetClipToPlaylist(playlist_id, index, clip_id);
        }
        
        /// <summary>
        /// The same three arguments in the same order as the blocking form. The returned Task
        /// completes only when the service has replied.
        /// </summary>
        public System.Threading.Tasks.Task SetClipToPlaylistAsync(long playlist_id, int index, int clip_id) {
            return base.Channel.SetClipToPlaylistAsync(playlist_id, index, clip_id);
        }
        
        /// <summary>
        /// Takes the same playlist_id and index pair that SetClipToPlaylist takes, and returns one
        /// deserialized VideoClip.
        /// </summary>
        public VideoClip GetPlaylistClip(long playlist_id, int index) {
            return base.Channel.GetPlaylistClip(playlist_id, index);
        }
        
        public System.Threading.Tasks.Task<VideoClip> GetPlaylistClipAsync(long playlist_id, int index) {
            return base.Channel.GetPlaylistClipAsync(playlist_id, index);
        }
        
        /// <summary>
        /// Unlike GetPlaylistClip, the second argument here is a clip_id rather than an index.
        /// Passing a position at this spot sends it as a clip identifier.
        /// </summary>
        public void RemovePlaylistClip(long playlist_id, int clip_id) {
            base.Channel.RemovePlaylistClip(playlist_id, clip_id);
        }
        
        public System.Threading.Tasks.Task RemovePlaylistClipAsync(long playlist_id, int clip_id) {
            return base.Channel.RemovePlaylistClipAsync(playlist_id, clip_id);
        }
        
        /// <summary>
        /// Clip IDs come back as int, matching the int clip_id used by SetClipToPlaylist,
        /// GetVideoClip and DeleteVideoClip, while playlist IDs stay long.
        /// </summary>
        public int[] GetPlaylistClipIDs(long playlist_id) {
            return base.Channel.GetPlaylistClipIDs(playlist_id);
        }
        
        public System.Threading.Tasks.Task<int[]> GetPlaylistClipIDsAsync(long playlist_id) {
            return base.Channel.GetPlaylistClipIDsAsync(playlist_id);
        }
        
        /// <summary>
        /// Returns a long, the same type that GetSubtitle and RemoveSubtitle accept as subtitle_id.
        /// The Subtitle object is serialized as it stands at the moment of the call.
        /// </summary>
        public long SetSubtitle(Subtitle subtitle) {
            return base.Channel.SetSubtitle(subtitle);
        }
        
        public System.Threading.Tasks.Task<long> SetSubtitleAsync(Subtitle subtitle) {
            return base.Channel.SetSubtitleAsync(subtitle);
        }
        
        /// <summary>
        /// The Subtitle comes back as a fresh deserialized instance. Editing it changes nothing on
        /// the service until it is sent again through SetSubtitle.
        /// </summary>
        public Subtitle GetSubtitle(long subtitle_id) {
            return base.Channel.GetSubtitle(subtitle_id);
        }
        
        public System.Threading.Tasks.Task<Subtitle> GetSubtitleAsync(long subtitle_id) {
            return base.Channel.GetSubtitleAsync(subtitle_id);
        }
        
        /// <summary>
        /// Keyed by video_id, like RemoveSubtitlesFromVideo and SearchSubtitlesFromString, whereas
        /// GetSubtitle and RemoveSubtitle take a single subtitle_id.
        /// </summary>
        public Subtitle[] GetAllSubtitles(long video_id) {
            return base.Channel.GetAllSubtitles(video_id);
        }
        
        public System.Threading.Tasks.Task<Subtitle[]> GetAllSubtitlesAsync(long video_id) {
            return base.Channel.GetAllSubtitlesAsync(video_id);
        }
        
        /// <summary>
        /// Removes by subtitle_id. RemoveSubtitlesFromVideo below is a separate operation that
        /// takes a video_id instead.
        /// </summary>
        public void RemoveSubtitle(long subtitle_id) {
            base.Channel.RemoveSubtitle(subtitle_id);
        }
        
        public System.Threading.Tasks.Task RemoveSubtitleAsync(long subtitle_id) {
            return base.Channel.RemoveSubtitleAsync(subtitle_id);
        }
        
        public void RemoveSubtitlesFromVideo(long video_id) {
            base.Channel.RemoveSubtitlesFromVideo(video_id);
        }
        
        public System.Threading.Tasks.Task RemoveSubtitlesFromVideoAsync(long video_id) {
            return base.Channel.RemoveSubtitlesFromVideoAsync(video_id);
        }
        
        /// <summary>
        /// The search string goes first and video_id second. The string is forwarded with no
        /// trimming or escaping, and the reply is bare long values rather than Subtitle objects.
        /// </summary>
        public long[] SearchSubtitlesFromString(string search_string, long video_id) {
            return base.Channel.SearchSubtitlesFromString(search_string, video_id);
        }
        
        public System.Threading.Tasks.Task<long[]> SearchSubtitlesFromStringAsync(string search_string, long video_id) {
            return base.Channel.SearchSubtitlesFromStringAsync(search_string, video_id);
        }
        
        /// <summary>
        /// The handle is a long passed straight through. Whatever it selects is held by the
        /// service, because this client stores nothing between calls apart from its channel.
        /// </summary>
        public void SetActiveCatalogInstance(long handle) {
            base.Channel.SetActiveCatalogInstance(handle);
        }
        
        public System.Threading.Tasks.Task SetActiveCatalogInstanceAsync(long handle) {
            return base.Channel.SetActiveCatalogInstanceAsync(handle);
        }
        
        /// <summary>
        /// Nothing is cached here, so each call is a full round trip, even directly after
        /// SetActiveCatalogInstance.
        /// </summary>
        public long GetActiveCatalogInstance() {
            return base.Channel.GetActiveCatalogInstance();
        }
        
        public System.Threading.Tasks.Task<long> GetActiveCatalogInstanceAsync() {
            return base.Channel.GetActiveCatalogInstanceAsync();
        }
        
        /// <summary>
        /// SharedRoots arrives as one deserialized object. Changes the caller makes to it stay
        /// local, because no operation in this client takes a SharedRoots argument.
        /// </summary>
        public SharedRoots GetSharedRoots() {
            return base.Channel.GetSharedRoots();
        }
        
        public System.Threading.Tasks.Task<SharedRoots> GetSharedRootsAsync() {
            return base.Channel.GetSharedRootsAsync();
        }
        
        /// <summary>
        /// Uses the same channel as every other call and makes its own round trip. The string is
        /// whatever the service holds at that moment, not something this client recorded from an
        /// earlier call.
        /// </summary>
        public string GetLastError() {
            return base.Channel.GetLastError();
        }
        
        public System.Threading.Tasks.Task<string> GetLastErrorAsync() {
            return base.Channel.GetLastErrorAsync();
        }
        
        /// <summary>
        /// All eleven arguments are forwarded by position. Five are strings (path, title,
        /// description, link, encrypted) and two are ints (genre, rating), so a reordering at the
        /// call site compiles and goes unnoticed. The preview and IV arrays travel in the same
        /// request, so a large preview counts against the binding's message size limit.
        /// </summary>
        public long AddVideo(string path, string title, double video_length, string description, int genre, int rating, string link, byte[] preview, long file_size, string encrypted, byte[] IV) {
            return base.Channel.AddVideo(path, title, video_length, description, genre, rating, link, preview, file_size, encrypted, IV);
        }
        
        /// <summary>
        /// Same argument order and message size concern as AddVideo. The long result can be read
        /// only after the Task completes.
        /// </summary>
        public System.Threading.Tasks.Task<long> AddVideoAsync(string path, string title, double video_length, string description, int genre, int rating, string link, byte[] preview, long file_size, string encrypted, byte[] IV) {
            return base.Channel.AddVideoAsync(path, title, video_length, description, genre, rating, link, preview, file_size, encrypted, IV);
        }
        
        /// <summary>
        /// Identifies the video by a long ID, whereas DeleteVideoFile identifies it by a path
        /// string. They are separate operations, and neither calls the other here.
        /// </summary>
        public void RemoveVideoByID(long video_file_id) {
            base.Channel.RemoveVideoByID(video_file_id);
        }
        
        public System.Threading.Tasks.Task RemoveVideoByIDAsync(long video_file_id) {
            return base.Channel.RemoveVideoByIDAsync(video_file_id);
        }
        
        /// <summary>
        /// The path is sent verbatim. Any difference in separators or case is left for the service
        /// to resolve.
        /// </summary>
        public void DeleteVideoFile(string file_path) {
            base.Channel.DeleteVideoFile(file_path);
        }
        
        public System.Threading.Tasks.Task DeleteVideoFileAsync(string file_path) {
            return base.Channel.DeleteVideoFileAsync(file_path);
        }
        
        /// <summary>
        /// The first argument is the one named for removal and the second the one to keep. Both are
        /// long, so swapping them compiles and asks the service to keep the wrong record.
        /// </summary>
        public void MergeVideo(long video_id_to_remove, long keep_video_file_id) {
            base.Channel.MergeVideo(video_id_to_remove, keep_video_file_id);
        }
        
        public System.Threading.Tasks.Task MergeVideoAsync(long video_id_to_remove, long keep_video_file_id) {
            return base.Channel.MergeVideoAsync(video_id_to_remove, keep_video_file_id);
        }
        
        /// <summary>
        /// The VideoQuery is serialized as it is at call time. It is not validated or copied first,
        /// so mutating it from another thread during the call is unsafe to rely on.
        /// </summary>
        public VideoFileEntry[] SearchVideos(VideoQuery video_query) {
            return base.Channel.SearchVideos(video_query);
        }
        
        public System.Threading.Tasks.Task<VideoFileEntry[]> SearchVideosAsync(VideoQuery video_query) {
            return base.Channel.SearchVideosAsync(video_query);
        }
        
        /// <summary>
        /// Takes free text instead of a VideoQuery. The string is forwarded unchanged, so any
        /// parsing of it happens on the service.
        /// </summary>
        public VideoFileEntry[] SearchVideosFromString(string search_string) {
            return base.Channel.SearchVideosFromString(search_string);
        }
        
        public System.Threading.Tasks.Task<VideoFileEntry[]> SearchVideosFromStringAsync(string search_string) {
            return base.Channel.SearchVideosFromStringAsync(search_string);
        }
        
        /// <summary>
        /// Takes only the property name. GetPropertyMetaForAspects sends the same name plus an
        /// aspects array, while SetPropertyMeta and RemovePropertyMeta each address one property
        /// and aspect pair.
        /// </summary>
        public PropertyMeta[] GetPropertyMeta(string property) {
            return base.Channel.GetPropertyMeta(property);
        }
        
        public System.Threading.Tasks.Task<PropertyMeta[]> GetPropertyMetaAsync(string property) {
            return base.Channel.GetPropertyMetaAsync(property);
        }
        
        /// <summary>
        /// The aspects array is sent whole in the request. A null array is forwarded as null,
        /// because nothing here substitutes an empty one.
        /// </summary>
        public PropertyMeta[] GetPropertyMetaForAspects(string property, string[] aspects) {
            return base.Channel.GetPropertyMetaForAspects(property, aspects);
        }
        
        public System.Threading.Tasks.Task<PropertyMeta[]> GetPropertyMetaForAspectsAsync(string property, string[] aspects) {
            return base.Channel.GetPropertyMetaForAspectsAsync(property, aspects);
        }
        
        /// <summary>
        /// Takes property, aspect and value, all strings, in that order. RemovePropertyMeta takes
        /// the same first two, so a swapped property and aspect compiles in both.
        /// </summary>
        public void SetPropertyMeta(string property, string aspect, string value) {
            base.Channel.SetPropertyMeta(property, aspect, value);
        }
        
        public System.Threading.Tasks.Task SetPropertyMetaAsync(string property, string aspect, string value) {
            return base.Channel.SetPropertyMetaAsync(property, aspect, value);
        }
        
        /// <summary>
        /// Addresses the same property and aspect pair as SetPropertyMeta. The void result gives no
        /// indication of whether a matching entry existed.
        /// </summary>
        public void RemovePropertyMeta(string property, string aspect) {
            base.Channel.RemovePropertyMeta(property, aspect);
        }
        
        public System.Threading.Tasks.Task RemovePropertyMetaAsync(string property, string aspect) {
            return base.Channel.RemovePropertyMetaAsync(property, aspect);
        }
        
        /// <summary>
        /// Takes no video ID, unlike GetVideoFileExtendedProperty, which is scoped to one
        /// video_file_id.
        /// </summary>
        public ExtendedPropertyVideoValue[] GetAllExtendedPropertyValues(string property_name) {
            return base.Channel.GetAllExtendedPropertyValues(property_name);
        }
        
        public System.Threading.Tasks.Task<ExtendedPropertyVideoValue[]> GetAllExtendedPropertyValuesAsync(string property_name) {
            return base.Channel.GetAllExtendedPropertyValuesAsync(property_name);
        }
        
        /// <summary>
        /// Returns an ExtendedProperty array for one video_file_id. SetVideoFileExtendedProperty
        /// writes one property and value under the same kind of ID.
        /// </summary>
        public ExtendedProperty[] GetVideoFileExtendedProperty(long video_file_id) {
            return base.Channel.GetVideoFileExtendedProperty(video_file_id);
        }
        
        public System.Threading.Tasks.Task<ExtendedProperty[]> GetVideoFileExtendedPropertyAsync(long video_file_id) {
            return base.Channel.GetVideoFileExtendedPropertyAsync(video_file_id);
        }
        
        /// <summary>
        /// The value is a string, so a typed value such as a number must be formatted by the caller
        /// before the call.
        /// </summary>
        public void SetVideoFileExtendedProperty(long video_file_id, string property, string value) {
            base.Channel.SetVideoFileExtendedProperty(video_file_id, property, value);
        }
        
        public System.Threading.Tasks.Task SetVideoFileExtendedPropertyAsync(long video_file_id, string property, string value) {
            return base.Channel.SetVideoFileExtendedPropertyAsync(video_file_id, property, value);
        }
        
        /// <summary>
        /// Mirrors the video extended-property pair but is keyed by thumbnail_id. Both kinds of ID
        /// are long and both return ExtendedProperty, so the compiler cannot catch a video ID
        /// passed here.
        /// </summary>
        public ExtendedProperty[] GetThumbnailExtendedProperty(long thumbnail_id) {
            return base.Channel.GetThumbnailExtendedProperty(thumbnail_id);
        }
        
        public System.Threading.Tasks.Task<ExtendedProperty[]> GetThumbnailExtendedPropertyAsync(long thumbnail_id) {
            return base.Channel.GetThumbnailExtendedPropertyAsync(thumbnail_id);
        }
        
        /// <summary>
        /// Same argument order as SetVideoFileExtendedProperty: the ID, then property, then value.
        /// </summary>
        public void SetThumbnailExtendedProperty(long thumbnail_id, string property, string value) {
            base.Channel.SetThumbnailExtendedProperty(thumbnail_id, property, value);
        }
        
        public System.Threading.Tasks.Task SetThumbnailExtendedPropertyAsync(long thumbnail_id, string property, string value) {
            return base.Channel.SetThumbnailExtendedPropertyAsync(thumbnail_id, property, value);
        }
        
        /// <summary>
        /// Sends a VideoQuery and a SceneQuery together in one request and returns a single
        /// SceneQueryResult rather than an array.
        /// </summary>
        public SceneQueryResult SearchThumbnails(VideoQuery video_query, SceneQuery scene_search) {
            return base.Channel.SearchThumbnails(video_query, scene_search);
        }
        
        public System.Threading.Tasks.Task<SceneQueryResult> SearchThumbnailsAsync(VideoQuery video_query, SceneQuery scene_search) {
            return base.Channel.SearchThumbnailsAsync(video_query, scene_search);
        }
        
        /// <summary>
        /// Maps a path string to a long. The path is sent verbatim, so any normalisation of case,
        /// separators or escaping is up to the service.
        /// </summary>
        public long GetVideoFileID(string path) {
            return base.Channel.GetVideoFileID(path);
        }
        
        public System.Threading.Tasks.Task<long> GetVideoFileIDAsync(string path) {
            return base.Channel.GetVideoFileIDAsync(path);
        }
        
        /// <summary>
        /// Returns one VideoFileEntry. SearchVideos and GetVideosInBin return arrays of the same
        /// type, and GetRandomVideoFileEntries returns a dictionary of them.
        /// </summary>
        public VideoFileEntry GetVideoFileEntry(long video_file_id) {
            return base.Channel.GetVideoFileEntry(video_file_id);
        }
        
        public System.Threading.Tasks.Task<VideoFileEntry> GetVideoFileEntryAsync(long video_file_id) {
            return base.Channel.GetVideoFileEntryAsync(video_file_id);
        }
        
        /// <summary>
        /// The image comes back as a raw byte array with no decoding. It travels in one reply, so
        /// the binding's received-message limit caps how large it can be.
        /// </summary>
        public byte[] GetVideoFileImage(long video_file_id) {
            return base.Channel.GetVideoFileImage(video_file_id);
        }
        
        public System.Threading.Tasks.Task<byte[]> GetVideoFileImageAsync(long video_file_id) {
            return base.Channel.GetVideoFileImageAsync(video_file_id);
        }
        
        /// <summary>
        /// Sends image_data whole in one request. An image larger than the binding's message quota
        /// fails with an exception rather than being split.
        /// </summary>
        public void SetVideoFileImage(long video_file_id, byte[] image_data) {
            base.Channel.SetVideoFileImage(video_file_id, image_data);
        }
        
        public System.Threading.Tasks.Task SetVideoFileImageAsync(long video_file_id, byte[] image_data) {
            return base.Channel.SetVideoFileImageAsync(video_file_id, image_data);
        }
        
        /// <summary>
        /// The genre is given here as a title string, while AddVideo takes genre as an int, so the
        /// two operations identify a genre in different forms.
        /// </summary>
        public void SetVideoGenre(long video_file_id, string genre_title) {
            base.Channel.SetVideoGenre(video_file_id, genre_title);
        }
        
        public System.Threading.Tasks.Task SetVideoGenreAsync(long video_file_id, string genre_title) {
            return base.Channel.SetVideoGenreAsync(video_file_id, genre_title);
        }
        
        /// <summary>
        /// Both the property name and the value are strings, and nothing here checks that the
        /// property name is one the service accepts.
        /// </summary>
        public void SetVideoProperty(long video_file_id, string property_name, string value) {
            base.Channel.SetVideoProperty(video_file_id, property_name, value);
        }
        
        public System.Threading.Tasks.Task SetVideoPropertyAsync(long video_file_id, string property_name, string value) {
            return base.Channel.SetVideoPropertyAsync(video_file_id, property_name, value);
        }
        
        /// <summary>
        /// Returns the service's bool, so false is an ordinary reply to check, not an exception.
        /// Source and Destination share one type, so swapping them compiles and reverses the
        /// request.
        /// </summary>
        public bool UpdateVideoFilePath(string Source, string Destination) {
            return base.Channel.UpdateVideoFilePath(Source, Destination);
        }
        
        public System.Threading.Tasks.Task<bool> UpdateVideoFilePathAsync(string Source, string Destination) {
            return base.Channel.UpdateVideoFilePathAsync(Source, Destination);
        }
        
        /// <summary>
        /// Sends the whole selected_videos array in one request. An empty array still costs a round
        /// trip, because nothing here short-circuits it.
        /// </summary>
        public TagInstance[] GetTagsForVideos(long[] selected_videos) {
            return base.Channel.GetTagsForVideos(selected_videos);
        }
        
        public System.Threading.Tasks.Task<TagInstance[]> GetTagsForVideosAsync(long[] selected_videos) {
            return base.Channel.GetTagsForVideosAsync(selected_videos);
        }
        
        /// <summary>
        /// Takes one long and returns a bool. A false reply arrives as a normal value, so callers
        /// must test it.
        /// </summary>
        public bool RemoveTagsFromVideo(long TagInstanceID) {
            return base.Channel.RemoveTagsFromVideo(TagInstanceID);
        }
        
        public System.Threading.Tasks.Task<bool> RemoveTagsFromVideoAsync(long TagInstanceID) {
            return base.Channel.RemoveTagsFromVideoAsync(TagInstanceID);
        }
        
        /// <summary>
        /// The keyword text is sent as one string and the int result comes from the service.
        /// TagThumbs takes the same kind of string for an array of thumbnails.
        /// </summary>
        public int TagVideo(long video_file_id, string entered_keyword_string) {
            return base.Channel.TagVideo(video_file_id, entered_keyword_string);
        }
        
        public System.Threading.Tasks.Task<int> TagVideoAsync(long video_file_id, string entered_keyword_string) {
            return base.Channel.TagVideoAsync(video_file_id, entered_keyword_string);
        }
        
        /// <summary>
        /// Sends a Tag and receives a separate deserialized Tag. Fields the service fills in appear
        /// only on the returned object, never on the argument.
        /// </summary>
        public Tag CreateVideoTag(Tag tag) {
            return base.Channel.CreateVideoTag(tag);
        }
        
        public System.Threading.Tasks.Task<Tag> CreateVideoTagAsync(Tag tag) {
            return base.Channel.CreateVideoTagAsync(tag);
        }
        
        /// <summary>
        /// Takes an int tag_id, while SetVideoTagProperty takes a long tag_id. A caller holding a
        /// long must narrow it first, and values above int.MaxValue cannot be sent here.
        /// </summary>
        public void DeleteVideoTagFromCatalog(int tag_id) {
            base.Channel.DeleteVideoTagFromCatalog(tag_id);
        }
        
        public System.Threading.Tasks.Task DeleteVideoTagFromCatalogAsync(int tag_id) {
            return base.Channel.DeleteVideoTagFromCatalogAsync(tag_id);
        }
        
        /// <summary>
        /// Same int tag_id form as DeleteVideoTagFromCatalog but a separate operation, so video and
        /// thumbnail tags are deleted through different calls.
        /// </summary>
        public void DeleteThumbTagFromCatalog(int tag_id) {
            base.Channel.DeleteThumbTagFromCatalog(tag_id);
        }
        
        public System.Threading.Tasks.Task DeleteThumbTagFromCatalogAsync(int tag_id) {
            return base.Channel.DeleteThumbTagFromCatalogAsync(tag_id);
        }
        
        /// <summary>
        /// Paired with RemoveTagFromAllThumbnails. Each is a distinct operation taking an int
        /// tag_id, and neither is triggered by the other here.
        /// </summary>
        public void RemoveTagFromAllVideos(int tag_id) {
            base.Channel.RemoveTagFromAllVideos(tag_id);
        }
        
        public System.Threading.Tasks.Task RemoveTagFromAllVideosAsync(int tag_id) {
            return base.Channel.RemoveTagFromAllVideosAsync(tag_id);
        }
        
        public void RemoveTagFromAllThumbnails(int tag_id) {
            base.Channel.RemoveTagFromAllThumbnails(tag_id);
        }
        
        public System.Threading.Tasks.Task RemoveTagFromAllThumbnailsAsync(int tag_id) {
            return base.Channel.RemoveTagFromAllThumbnailsAsync(tag_id);
        }
        
        /// <summary>
        /// tag_id is long here, although the delete and removal operations for tags take int.
        /// </summary>
        public void SetVideoTagProperty(long tag_id, string property_name, string value) {
            base.Channel.SetVideoTagProperty(tag_id, property_name, value);
        }
        
        public System.Threading.Tasks.Task SetVideoTagPropertyAsync(long tag_id, string property_name, string value) {
            return base.Channel.SetVideoTagPropertyAsync(tag_id, property_name, value);
        }
        
        /// <summary>
        /// Takes no arguments. The complete array comes back in one reply, so its size is bounded
        /// by the binding's received-message limit.
        /// </summary>
        public Tag[] GetAllVideoTags() {
            return base.Channel.GetAllVideoTags();
        }
        
        public System.Threading.Tasks.Task<Tag[]> GetAllVideoTagsAsync() {
            return base.Channel.GetAllVideoTagsAsync();
        }
        
        /// <summary>
        /// The int is passed without any check, so zero or negative values reach the service as
        /// they are. The reply is deserialized into a new Dictionary keyed by long, which the
        /// caller owns.
        /// </summary>
        public System.Collections.Generic.Dictionary<long, VideoFileEntry> GetRandomVideoFileEntries(int max_nof_items) {
            return base.Channel.GetRandomVideoFileEntries(max_nof_items);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<long, VideoFileEntry>> GetRandomVideoFileEntriesAsync(int max_nof_items) {
            return base.Channel.GetRandomVideoFileEntriesAsync(max_nof_items);
        }
        
        /// <summary>
        /// Returns a long, the type that DeleteTagGroup, RenameTagGroup and the group membership
        /// operations take as group_id.
        /// </summary>
        public long CreateTagGroup(string name) {
            return base.Channel.CreateTagGroup(name);
        }
        
        public System.Threading.Tasks.Task<long> CreateTagGroupAsync(string name) {
            return base.Channel.CreateTagGroupAsync(name);
        }
        
        public void DeleteTagGroup(long group_id) {
            base.Channel.DeleteTagGroup(group_id);
        }
        
        public System.Threading.Tasks.Task DeleteTagGroupAsync(long group_id) {
            return base.Channel.DeleteTagGroupAsync(group_id);
        }
        
        /// <summary>
        /// The new name is forwarded unchanged. No check for an empty or duplicate name happens in
        /// this client.
        /// </summary>
        public void RenameTagGroup(long group_id, string new_name) {
            base.Channel.RenameTagGroup(group_id, new_name);
        }
        
        public System.Threading.Tasks.Task RenameTagGroupAsync(long group_id, string new_name) {
            return base.Channel.RenameTagGroupAsync(group_id, new_name);
        }
        
        /// <summary>
        /// Argument order is video_tag_id then group_id, for both AddVideoTagToGroup and
        /// RemoveVideoTagFromGroup. Both are long, so a swap compiles.
        /// </summary>
        public void AddVideoTagToGroup(long video_tag_id, long group_id) {
            base.Channel.AddVideoTagToGroup(video_tag_id, group_id);
        }
        
        public System.Threading.Tasks.Task AddVideoTagToGroupAsync(long video_tag_id, long group_id) {
            return base.Channel.AddVideoTagToGroupAsync(video_tag_id, group_id);
        }
        
        public void RemoveVideoTagFromGroup(long video_tag_id, long group_id) {
            base.Channel.RemoveVideoTagFromGroup(video_tag_id, group_id);
        }
        
        public System.Threading.Tasks.Task RemoveVideoTagFromGroupAsync(long video_tag_id, long group_id) {
            return base.Channel.RemoveVideoTagFromGroupAsync(video_tag_id, group_id);
        }
        
        public TagGroup[] GetAllTagGroups() {
            return base.Channel.GetAllTagGroups();
        }
        
        public System.Threading.Tasks.Task<TagGroup[]> GetAllTagGroupsAsync() {
            return base.Channel.GetAllTagGroupsAsync();
        }
        
        /// <summary>
        /// Group lookups work in both directions: by group_id for the tags here, and by
        /// video_tag_id for the groups through GetGroupsForVideoTag.
        /// </summary>
        public Tag[] GetVideoTagsInGroup(long group_id) {
            return base.Channel.GetVideoTagsInGroup(group_id);
        }
        
        public System.Threading.Tasks.Task<Tag[]> GetVideoTagsInGroupAsync(long group_id) {
            return base.Channel.GetVideoTagsInGroupAsync(group_id);
        }
        
        /// <summary>
        /// Takes the same long group_id as GetVideoTagsInGroup, but it is a separate operation with
        /// its own reply.
        /// </summary>
        public Tag[] GetThumbnailTagsInGroup(long group_id) {
            return base.Channel.GetThumbnailTagsInGroup(group_id);
        }
        
        public System.Threading.Tasks.Task<Tag[]> GetThumbnailTagsInGroupAsync(long group_id) {
            return base.Channel.GetThumbnailTagsInGroupAsync(group_id);
        }
        
        public TagGroup[] GetGroupsForVideoTag(long video_tag_id) {
            return base.Channel.GetGroupsForVideoTag(video_tag_id);
        }
        
        public System.Threading.Tasks.Task<TagGroup[]> GetGroupsForVideoTagAsync(long video_tag_id) {
            return base.Channel.GetGroupsForVideoTagAsync(video_tag_id);
        }
        
        /// <summary>
        /// source is typed object, so the runtime type passed must be one the channel's serializer
        /// knows. An unknown type fails during serialization with an exception before anything
        /// reaches the service.
        /// </summary>
        public void ImportActors(object source, long[] actor_ids) {
            base.Channel.ImportActors(source, actor_ids);
        }
        
        public System.Threading.Tasks.Task ImportActorsAsync(object source, long[] actor_ids) {
            return base.Channel.ImportActorsAsync(source, actor_ids);
        }
        
        /// <summary>
        /// Returns Tag records, while GetActorTags returns TagInstance records for one actor. The
        /// two types are not interchangeable.
        /// </summary>
        public Tag[] GetAllActorTags() {
            return base.Channel.GetAllActorTags();
        }
        
        public System.Threading.Tasks.Task<Tag[]> GetAllActorTagsAsync() {
            return base.Channel.GetAllActorTagsAsync();
        }
        
        public TagInstance[] GetActorTags(long actor_id) {
            return base.Channel.GetActorTags(actor_id);
        }
        
        public System.Threading.Tasks.Task<TagInstance[]> GetActorTagsAsync(long actor_id) {
            return base.Channel.GetActorTagsAsync(actor_id);
        }
        
        /// <summary>
        /// Same long tag_id, property_name and value shape as SetVideoTagProperty, but sent as a
        /// separate operation.
        /// </summary>
        public void SetActorTagProperty(long tag_id, string property_name, string value) {
            base.Channel.SetActorTagProperty(tag_id, property_name, value);
        }
        
        public System.Threading.Tasks.Task SetActorTagPropertyAsync(long tag_id, string property_name, string value) {
            return base.Channel.SetActorTagPropertyAsync(tag_id, property_name, value);
        }
        
        /// <summary>
        /// Returns an int for a piece of tag text. No lookup is cached here, so repeated calls for
        /// the same text each go to the service.
        /// </summary>
        public int GetActorTagID(string tag_text) {
            return base.Channel.GetActorTagID(tag_text);
        }
        
        public System.Threading.Tasks.Task<int> GetActorTagIDAsync(string tag_text) {
            return base.Channel.GetActorTagIDAsync(tag_text);
        }
        
        /// <summary>
        /// Like CreateVideoTag, this returns a new deserialized Tag, and only that returned object
        /// carries values set by the service.
        /// </summary>
        public Tag CreateActorTag(Tag tag) {
            return base.Channel.CreateActorTag(tag);
        }
        
        public System.Threading.Tasks.Task<Tag> CreateActorTagAsync(Tag tag) {
            return base.Channel.CreateActorTagAsync(tag);
        }
        
        /// <summary>
        /// Passes a string array, two string filters and a bool by position. surename_filter and
        /// lastname_filter are both strings, so swapping them compiles without warning.
        /// </summary>
        public Actor[] GetActors(string[] tag_filter, string surename_filter, string lastname_filter, bool skip_image_data) {
            return base.Channel.GetActors(tag_filter, surename_filter, lastname_filter, skip_image_data);
        }
        
        public System.Threading.Tasks.Task<Actor[]> GetActorsAsync(string[] tag_filter, string surename_filter, string lastname_filter, bool skip_image_data) {
            return base.Channel.GetActorsAsync(tag_filter, surename_filter, lastname_filter, skip_image_data);
        }
        
        public Actor[] SearchActorsFromString(string search_string) {
            return base.Channel.SearchActorsFromString(search_string);
        }
        
        public System.Threading.Tasks.Task<Actor[]> SearchActorsFromStringAsync(string search_string) {
            return base.Channel.SearchActorsFromStringAsync(search_string);
        }
        
        /// <summary>
        /// Takes a structured ActorQuery together with the same skip_image_data flag that GetActors
        /// and GetActorsForVideo accept.
        /// </summary>
        public Actor[] SearchActors(ActorQuery actor_query, bool skip_image_data) {
            return base.Channel.SearchActors(actor_query, skip_image_data);
        }
        
        public System.Threading.Tasks.Task<Actor[]> SearchActorsAsync(ActorQuery actor_query, bool skip_image_data) {
            return base.Channel.SearchActorsAsync(actor_query, skip_image_data);
        }
        
        public Actor[] GetActorsForVideo(long video_file_id, bool skip_image_data) {
            return base.Channel.GetActorsForVideo(video_file_id, skip_image_data);
        }
        
        public System.Threading.Tasks.Task<Actor[]> GetActorsForVideoAsync(long video_file_id, bool skip_image_data) {
            return base.Channel.GetActorsForVideoAsync(video_file_id, skip_image_data);
        }
        
        /// <summary>
        /// Returns an int, while most actor operations take a long actor_id. The result widens to
        /// long without loss, whereas passing a long into GetActor needs a narrowing cast.
        /// </summary>
        public int AddActorToDB(Actor actor) {
            return base.Channel.AddActorToDB(actor);
        }
        
        public System.Threading.Tasks.Task<int> AddActorToDBAsync(Actor actor) {
            return base.Channel.AddActorToDBAsync(actor);
        }
        
        /// <summary>
        /// Sends the whole Actor object and returns nothing, so the caller gets no updated copy and
        /// must call GetActor to see the service's version.
        /// </summary>
        public void UpdateActor(Actor actor) {
            base.Channel.UpdateActor(actor);
        }
        
        public System.Threading.Tasks.Task UpdateActorAsync(Actor actor) {
            return base.Channel.UpdateActorAsync(actor);
        }
        
        /// <summary>
        /// Links by a numeric tag_id, whereas TagActor sends tag text. Both take actor_id as a long
        /// in first position.
        /// </summary>
        public void AddActorTag(long actor_id, long tag_id) {
            base.Channel.AddActorTag(actor_id, tag_id);
        }
        
        public System.Threading.Tasks.Task AddActorTagAsync(long actor_id, long tag_id) {
            return base.Channel.AddActorTagAsync(actor_id, tag_id);
        }
        
        public void TagActor(long actor_id, string tag_text) {
            base.Channel.TagActor(actor_id, tag_text);
        }
        
        public System.Threading.Tasks.Task TagActorAsync(long actor_id, string tag_text) {
            return base.Channel.TagActorAsync(actor_id, tag_text);
        }
        
        public void RemoveActorCompanionImage(long companion_image_id) {
            base.Channel.RemoveActorCompanionImage(companion_image_id);
        }
        
        public System.Threading.Tasks.Task RemoveActorCompanionImageAsync(long companion_image_id) {
            return base.Channel.RemoveActorCompanionImageAsync(companion_image_id);
        }
        
        /// <summary>
        /// The parameter is actor_tag_instance_id. GetActorTags returns TagInstance records, while
        /// GetAllActorTags returns Tag records, so the two lists hold different kinds of entries.
        /// </summary>
        public void DeleteActorTag(long actor_tag_instance_id) {
            base.Channel.DeleteActorTag(actor_tag_instance_id);
        }
        
        public System.Threading.Tasks.Task DeleteActorTagAsync(long actor_tag_instance_id) {
            return base.Channel.DeleteActorTagAsync(actor_tag_instance_id);
        }
        
        /// <summary>
        /// Takes actor_id, a path and a server_path, and returns a long. AddCompanionImage has the
        /// same shape, with a video_file_id instead of actor_id.
        /// </summary>
        public long AddActorCompanionImage(long actor_id, string path, string server_path) {
            return base.Channel.AddActorCompanionImage(actor_id, path, server_path);
        }
        
        public System.Threading.Tasks.Task<long> AddActorCompanionImageAsync(long actor_id, string path, string server_path) {
            return base.Channel.AddActorCompanionImageAsync(actor_id, path, server_path);
        }
        
        /// <summary>
        /// Returns raw bytes with no image decoding in this client, and the whole portrait arrives
        /// in one reply.
        /// </summary>
        public byte[] GetActorPortrait(long actor_id) {
            return base.Channel.GetActorPortrait(actor_id);
        }
        
        public System.Threading.Tasks.Task<byte[]> GetActorPortraitAsync(long actor_id) {
            return base.Channel.GetActorPortraitAsync(actor_id);
        }
        
        /// <summary>
        /// actor_id is int here, though AddActorTag, AddActorToVideo and GetActorPortrait take a
        /// long. A long must be cast down to call this, and values outside int range cannot be
        /// represented.
        /// </summary>
        public Actor GetActor(int actor_id) {
            return base.Channel.GetActor(actor_id);
        }
        
        public System.Threading.Tasks.Task<Actor> GetActorAsync(int actor_id) {
            return base.Channel.GetActorAsync(actor_id);
        }
        
        /// <summary>
        /// Returns a bool. A check here followed by DeleteActor is two separate round trips, and
        /// nothing in this client holds them together.
        /// </summary>
        public bool IsActorUsed(int actor_id) {
            return base.Channel.IsActorUsed(actor_id);
        }
        
        public System.Threading.Tasks.Task<bool> IsActorUsedAsync(int actor_id) {
            return base.Channel.IsActorUsedAsync(actor_id);
        }
        
        public void DeleteActor(int actor_id) {
            base.Channel.DeleteActor(actor_id);
        }
        
        public System.Threading.Tasks.Task DeleteActorAsync(int actor_id) {
            return base.Channel.DeleteActorAsync(actor_id);
        }
        
        /// <summary>
        /// video_file_id comes first and actor_id second, both long. RemoveActorFromVideo uses the
        /// same order.
        /// </summary>
        public void AddActorToVideo(long video_file_id, long actor_id) {
            base.Channel.AddActorToVideo(video_file_id, actor_id);
        }
        
        public System.Threading.Tasks.Task AddActorToVideoAsync(long video_file_id, long actor_id) {
            return base.Channel.AddActorToVideoAsync(video_file_id, actor_id);
        }
        
        public void RemoveActorFromVideo(long video_file_id, long actor_id) {
            base.Channel.RemoveActorFromVideo(video_file_id, actor_id);
        }
        
        public System.Threading.Tasks.Task RemoveActorFromVideoAsync(long video_file_id, long actor_id) {
            return base.Channel.RemoveActorFromVideoAsync(video_file_id, actor_id);
        }
        
        /// <summary>
        /// Sends the whole list of video IDs in one request and returns a single Actor array, not
        /// one array per video.
        /// </summary>
        public Actor[] GetCast(long[] video_list) {
            return base.Channel.GetCast(video_list);
        }
        
        public System.Threading.Tasks.Task<Actor[]> GetCastAsync(long[] video_list) {
            return base.Channel.GetCastAsync(video_list);
        }
        
        public ActorCompanionImage[] GetActorCompanionImages(long actor_id) {
            return base.Channel.GetActorCompanionImages(actor_id);
        }
        
        public System.Threading.Tasks.Task<ActorCompanionImage[]> GetActorCompanionImagesAsync(long actor_id) {
            return base.Channel.GetActorCompanionImagesAsync(actor_id);
        }
        
        /// <summary>
        /// Takes one long named tagged_actor_id. It is not expanded or checked against other actor
        /// IDs before sending.
        /// </summary>
        public void DeleteTaggedActors(long tagged_actor_id) {
            base.Channel.DeleteTaggedActors(tagged_actor_id);
        }
        
        public System.Threading.Tasks.Task DeleteTaggedActorsAsync(long tagged_actor_id) {
            return base.Channel.DeleteTaggedActorsAsync(tagged_actor_id);
        }
        
        /// <summary>
        /// The thumbnail counterpart of GetTagsForVideos: a long array goes in and a TagInstance
        /// array comes out, in one request.
        /// </summary>
        public TagInstance[] GetTagsForThumbs(long[] selected_thumbs) {
            return base.Channel.GetTagsForThumbs(selected_thumbs);
        }
        
        public System.Threading.Tasks.Task<TagInstance[]> GetTagsForThumbsAsync(long[] selected_thumbs) {
            return base.Channel.GetTagsForThumbsAsync(selected_thumbs);
        }
        
        /// <summary>
        /// Same shape as RemoveTagsFromVideo: one long in and a bool out, where false is a reply to
        /// check rather than an exception.
        /// </summary>
        public bool RemoveTagsFromThumbnails(long TagInstanceID) {
            return base.Channel.RemoveTagsFromThumbnails(TagInstanceID);
        }
        
        public System.Threading.Tasks.Task<bool> RemoveTagsFromThumbnailsAsync(long TagInstanceID) {
            return base.Channel.RemoveTagsFromThumbnailsAsync(TagInstanceID);
        }
        
        /// <summary>
        /// Sends the same ThumbnailEntry as AddGetVideoThumbnail but returns nothing. A caller that
        /// needs the long result must use AddGetVideoThumbnail instead.
        /// </summary>
        public void AddVideoThumbnail(ThumbnailEntry thumb_entry) {
            base.Channel.AddVideoThumbnail(thumb_entry);
        }
        
        public System.Threading.Tasks.Task AddVideoThumbnailAsync(ThumbnailEntry thumb_entry) {
            return base.Channel.AddVideoThumbnailAsync(thumb_entry);
        }
        
        /// <summary>
        /// The ThumbnailEntry is serialized as it stands. Its image data, if any, counts toward the
        /// binding's message size limit.
        /// </summary>
        public long AddGetVideoThumbnail(ThumbnailEntry thumb_entry) {
            return base.Channel.AddGetVideoThumbnail(thumb_entry);
        }
        
        public System.Threading.Tasks.Task<long> AddGetVideoThumbnailAsync(ThumbnailEntry thumb_entry) {
            return base.Channel.AddGetVideoThumbnailAsync(thumb_entry);
        }
        
        /// <summary>
        /// Sends one keyword string together with a whole array of thumbnail IDs in a single
        /// request, and returns an int from the service.
        /// </summary>
        public int TagThumbs(long[] thumb_list, string entered_keyword_string) {
            return base.Channel.TagThumbs(thumb_list, entered_keyword_string);
        }
        
        public System.Threading.Tasks.Task<int> TagThumbsAsync(long[] thumb_list, string entered_keyword_string) {
            return base.Channel.TagThumbsAsync(thumb_list, entered_keyword_string);
        }
        
        /// <summary>
        /// Returns raw image bytes for one thumbnail, while GetThumbnail returns a ThumbnailEntry
        /// for the same long ID.
        /// </summary>
        public byte[] GetThumbnailImageFromID(long thumbnail_id) {
            return base.Channel.GetThumbnailImageFromID(thumbnail_id);
        }
        
        public System.Threading.Tasks.Task<byte[]> GetThumbnailImageFromIDAsync(long thumbnail_id) {
            return base.Channel.GetThumbnailImageFromIDAsync(thumbnail_id);
        }
        
        public ThumbnailEntry GetThumbnail(long thumbnail_id) {
            return base.Channel.GetThumbnail(thumbnail_id);
        }
        
        public System.Threading.Tasks.Task<ThumbnailEntry> GetThumbnailAsync(long thumbnail_id) {
            return base.Channel.GetThumbnailAsync(thumbnail_id);
        }
        
        public Tag[] GetAllThumbnailTags() {
            return base.Channel.GetAllThumbnailTags();
        }
        
        public System.Threading.Tasks.Task<Tag[]> GetAllThumbnailTagsAsync() {
            return base.Channel.GetAllThumbnailTagsAsync();
        }
        
        /// <summary>
        /// Void, so success is known only by the absence of an exception. No related tags or
        /// classifications are cleared from this side.
        /// </summary>
        public void DeleteThumbnail(long thumbnail_id) {
            base.Channel.DeleteThumbnail(thumbnail_id);
        }
        
        public System.Threading.Tasks.Task DeleteThumbnailAsync(long thumbnail_id) {
            return base.Channel.DeleteThumbnailAsync(thumbnail_id);
        }
        
        /// <summary>
        /// include_image_data is forwarded to the service, and the reply is a Dictionary keyed by
        /// long. GetThumbnailsIDsForVideo returns only a long array for the same video.
        /// </summary>
        public System.Collections.Generic.Dictionary<long, ThumbnailEntry> GetThumbnailsForVideo(long video_file_id, bool include_image_data) {
            return base.Channel.GetThumbnailsForVideo(video_file_id, include_image_data);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<long, ThumbnailEntry>> GetThumbnailsForVideoAsync(long video_file_id, bool include_image_data) {
            return base.Channel.GetThumbnailsForVideoAsync(video_file_id, include_image_data);
        }
        
        public long[] GetThumbnailsIDsForVideo(long video_file_id) {
            return base.Channel.GetThumbnailsIDsForVideo(video_file_id);
        }
        
        public System.Threading.Tasks.Task<long[]> GetThumbnailsIDsForVideoAsync(long video_file_id) {
            return base.Channel.GetThumbnailsIDsForVideoAsync(video_file_id);
        }
        
        /// <summary>
        /// Takes no filter and returns every CoverImage in one reply, while GetCoverImagesForVideo
        /// returns a single CoverImage for one video.
        /// </summary>
        public CoverImage[] GetAllCoverImages() {
            return base.Channel.GetAllCoverImages();
        }
        
        public System.Threading.Tasks.Task<CoverImage[]> GetAllCoverImagesAsync() {
            return base.Channel.GetAllCoverImagesAsync();
        }
        
        public CoverImage GetCoverImagesForVideo(long video_file_id) {
            return base.Channel.GetCoverImagesForVideo(video_file_id);
        }
        
        public System.Threading.Tasks.Task<CoverImage> GetCoverImagesForVideoAsync(long video_file_id) {
            return base.Channel.GetCoverImagesForVideoAsync(video_file_id);
        }
        
        /// <summary>
        /// Sends an array of path strings and returns nothing, whereas AddCompanionImage takes one
        /// path with a server_path and returns a long.
        /// </summary>
        public void AddCompanionImages(long video_file_id, string[] image_paths) {
            base.Channel.AddCompanionImages(video_file_id, image_paths);
        }
        
        public System.Threading.Tasks.Task AddCompanionImagesAsync(long video_file_id, string[] image_paths) {
            return base.Channel.AddCompanionImagesAsync(video_file_id, image_paths);
        }
        
        public long AddCompanionImage(long video_file_id, string image_path, string server_path) {
            return base.Channel.AddCompanionImage(video_file_id, image_path, server_path);
        }
        
        public System.Threading.Tasks.Task<long> AddCompanionImageAsync(long video_file_id, string image_path, string server_path) {
            return base.Channel.AddCompanionImageAsync(video_file_id, image_path, server_path);
        }
        
        /// <summary>
        /// Removes by companion_image_id alone. RemoveImageFile takes a video_file_id and an
        /// image_id, and DeleteImageCompanionFile takes a path, and all three are separate
        /// operations.
        /// </summary>
        public void RemoveVideoCompanionImage(long companion_image_id) {
            base.Channel.RemoveVideoCompanionImage(companion_image_id);
        }
        
        public System.Threading.Tasks.Task RemoveVideoCompanionImageAsync(long companion_image_id) {
            return base.Channel.RemoveVideoCompanionImageAsync(companion_image_id);
        }
        
        /// <summary>
        /// The string is passed unmodified. No escaping or unescaping happens in this client.
        /// </summary>
        public long GetCompanionImageID(long video_file_id, string escaped_path) {
            return base.Channel.GetCompanionImageID(video_file_id, escaped_path);
        }
        
        public System.Threading.Tasks.Task<long> GetCompanionImageIDAsync(long video_file_id, string escaped_path) {
            return base.Channel.GetCompanionImageIDAsync(video_file_id, escaped_path);
        }
        
        /// <summary>
        /// Takes a path, like GetVideoFileID, but it is a separate operation that returns its own
        /// long.
        /// </summary>
        public long GetVideoFileIDForCompanionImage(string path) {
            return base.Channel.GetVideoFileIDForCompanionImage(path);
        }
        
        public System.Threading.Tasks.Task<long> GetVideoFileIDForCompanionImageAsync(string path) {
            return base.Channel.GetVideoFileIDForCompanionImageAsync(path);
        }
        
        /// <summary>
        /// Order is video_file_id, front_cover_id, back_cover_id, all long, so reversing front and
        /// back compiles and sets them the wrong way round.
        /// </summary>
        public void SetCoverImages(long video_file_id, long front_cover_id, long back_cover_id) {
            base.Channel.SetCoverImages(video_file_id, front_cover_id, back_cover_id);
        }
        
        public System.Threading.Tasks.Task SetCoverImagesAsync(long video_file_id, long front_cover_id, long back_cover_id) {
            return base.Channel.SetCoverImagesAsync(video_file_id, front_cover_id, back_cover_id);
        }
        
        /// <summary>
        /// Uses the same source-then-destination string order as UpdateVideoFilePath and returns
        /// the service's bool.
        /// </summary>
        public bool UpdateCompanionImagePath(string Source_path, string Destination_path) {
            return base.Channel.UpdateCompanionImagePath(Source_path, Destination_path);
        }
        
        public System.Threading.Tasks.Task<bool> UpdateCompanionImagePathAsync(string Source_path, string Destination_path) {
            return base.Channel.UpdateCompanionImagePathAsync(Source_path, Destination_path);
        }
        
        /// <summary>
        /// Addresses an image by its long ID rather than by its old path, unlike
        /// UpdateCompanionImagePath.
        /// </summary>
        public void SetCompanionImagePath(long image_id, string new_path) {
            base.Channel.SetCompanionImagePath(image_id, new_path);
        }
        
        public System.Threading.Tasks.Task SetCompanionImagePathAsync(long image_id, string new_path) {
            return base.Channel.SetCompanionImagePathAsync(image_id, new_path);
        }
        
        /// <summary>
        /// Returns one VideoCompanionImage for a companion_id. GetVideoCompanionImages returns an
        /// array for a video_file_id.
        /// </summary>
        public VideoCompanionImage GetVideoCompanionImage(long companion_id) {
            return base.Channel.GetVideoCompanionImage(companion_id);
        }
        
        public System.Threading.Tasks.Task<VideoCompanionImage> GetVideoCompanionImageAsync(long companion_id) {
            return base.Channel.GetVideoCompanionImageAsync(companion_id);
        }
        
        public VideoCompanionImage[] GetVideoCompanionImages(long video_file_id) {
            return base.Channel.GetVideoCompanionImages(video_file_id);
        }
        
        public System.Threading.Tasks.Task<VideoCompanionImage[]> GetVideoCompanionImagesAsync(long video_file_id) {
            return base.Channel.GetVideoCompanionImagesAsync(video_file_id);
        }
        
        /// <summary>
        /// limit and random are forwarded without checks. The whole result arrives in one reply, so
        /// a large limit can hit the binding's message size limit.
        /// </summary>
        public VideoCompanionImage[] GetAllVideoCompanionImages(int limit, bool random) {
            return base.Channel.GetAllVideoCompanionImages(limit, random);
        }
        
        public System.Threading.Tasks.Task<VideoCompanionImage[]> GetAllVideoCompanionImagesAsync(int limit, bool random) {
            return base.Channel.GetAllVideoCompanionImagesAsync(limit, random);
        }
        
        /// <summary>
        /// Takes only a path string. The path is not resolved or checked here before it is sent.
        /// </summary>
        public void DeleteImageCompanionFile(string file_path) {
            base.Channel.DeleteImageCompanionFile(file_path);
        }
        
        public System.Threading.Tasks.Task DeleteImageCompanionFileAsync(string file_path) {
            return base.Channel.DeleteImageCompanionFileAsync(file_path);
        }
        
        public void RemoveImageFile(long video_file_id, long image_id) {
            base.Channel.RemoveImageFile(video_file_id, image_id);
        }
        
        public System.Threading.Tasks.Task RemoveImageFileAsync(long video_file_id, long image_id) {
            return base.Channel.RemoveImageFileAsync(video_file_id, image_id);
        }
        
        /// <summary>
        /// Four strings in title, description, device_identifier, device_root order. The int result
        /// matches the archive_id type taken by DeleteArchive, UpdateArchiveMedia, GetArchive and
        /// ArchiveVideo.
        /// </summary>
        public int CreateArchiveMedia(string title, string description, string device_identifier, string device_root) {
            return base.Channel.CreateArchiveMedia(title, description, device_identifier, device_root);
        }
        
        public System.Threading.Tasks.Task<int> CreateArchiveMediaAsync(string title, string description, string device_identifier, string device_root) {
            return base.Channel.CreateArchiveMediaAsync(title, description, device_identifier, device_root);
        }
        
        public void DeleteArchive(int archive_id) {
            base.Channel.DeleteArchive(archive_id);
        }
        
        public System.Threading.Tasks.Task DeleteArchiveAsync(int archive_id) {
            return base.Channel.DeleteArchiveAsync(archive_id);
        }
        
        /// <summary>
        /// Takes archive_id, then the same four strings in the same order as CreateArchiveMedia.
        /// Since all four are strings, a swap compiles silently.
        /// </summary>
        public void UpdateArchiveMedia(int archive_id, string title, string description, string device_identifier, string device_root) {
            base.Channel.UpdateArchiveMedia(archive_id, title, description, device_identifier, device_root);
        }
        
        public System.Threading.Tasks.Task UpdateArchiveMediaAsync(int archive_id, string title, string description, string device_identifier, string device_root) {
            return base.Channel.UpdateArchiveMediaAsync(archive_id, title, description, device_identifier, device_root);
        }
        
        public Archive GetArchive(int archive_id) {
            return base.Channel.GetArchive(archive_id);
        }
        
        public System.Threading.Tasks.Task<Archive> GetArchiveAsync(int archive_id) {
            return base.Channel.GetArchiveAsync(archive_id);
        }
        
        public Archive[] GetArchives() {
            return base.Channel.GetArchives();
        }
        
        public System.Threading.Tasks.Task<Archive[]> GetArchivesAsync() {
            return base.Channel.GetArchivesAsync();
        }
        
        /// <summary>
        /// Returns int values for one long video_file_id, matching the int archive_id used by the
        /// other archive operations.
        /// </summary>
        public int[] GetArchivesForVideo(long video_file_id) {
            return base.Channel.GetArchivesForVideo(video_file_id);
        }
        
        public System.Threading.Tasks.Task<int[]> GetArchivesForVideoAsync(long video_file_id) {
            return base.Channel.GetArchivesForVideoAsync(video_file_id);
        }
        
        /// <summary>
        /// video_file_id is a long in first position and archive_id an int in second.
        /// </summary>
        public void ArchiveVideo(long video_file_id, int archive_id) {
            base.Channel.ArchiveVideo(video_file_id, archive_id);
        }
        
        public System.Threading.Tasks.Task ArchiveVideoAsync(long video_file_id, int archive_id) {
            return base.Channel.ArchiveVideoAsync(video_file_id, archive_id);
        }
        
        public string[] GetAllTagNames() {
            return base.Channel.GetAllTagNames();
        }
        
        public System.Threading.Tasks.Task<string[]> GetAllTagNamesAsync() {
            return base.Channel.GetAllTagNamesAsync();
        }
        
        /// <summary>
        /// Returns every VideoGenre in one reply. No caching here means a rename done through
        /// RenameGenre shows up on the next call.
        /// </summary>
        public VideoGenre[] GetGenres() {
            return base.Channel.GetGenres();
        }
        
        public System.Threading.Tasks.Task<VideoGenre[]> GetGenresAsync() {
            return base.Channel.GetGenresAsync();
        }
        
        /// <summary>
        /// from and to are both strings, passed in that order. Reversing them compiles.
        /// </summary>
        public void RenameGenre(string from, string to) {
            base.Channel.RenameGenre(from, to);
        }
        
        public System.Threading.Tasks.Task RenameGenreAsync(string from, string to) {
            return base.Channel.RenameGenreAsync(from, to);
        }
        
        /// <summary>
        /// Each count is its own round trip with no caching. The catalog can change between calls,
        /// so counts read one after another do not form a single snapshot.
        /// </summary>
        public long GetNofVideos() {
            return base.Channel.GetNofVideos();
        }
        
        public System.Threading.Tasks.Task<long> GetNofVideosAsync() {
            return base.Channel.GetNofVideosAsync();
        }
        
        public long GetNofActors() {
            return base.Channel.GetNofActors();
        }
        
        public System.Threading.Tasks.Task<long> GetNofActorsAsync() {
            return base.Channel.GetNofActorsAsync();
        }
        
        public long GetNofCompanionImages() {
            return base.Channel.GetNofCompanionImages();
        }
        
        public System.Threading.Tasks.Task<long> GetNofCompanionImagesAsync() {
            return base.Channel.GetNofCompanionImagesAsync();
        }
        
        /// <summary>
        /// tag_id is int. The three usage-count operations share this shape but query video,
        /// thumbnail and actor tags separately.
        /// </summary>
        public long GetVideoTagUse(int tag_id) {
            return base.Channel.GetVideoTagUse(tag_id);
        }
        
        public System.Threading.Tasks.Task<long> GetVideoTagUseAsync(int tag_id) {
            return base.Channel.GetVideoTagUseAsync(tag_id);
        }
        
        public long GetThumbTagUse(int tag_id) {
            return base.Channel.GetThumbTagUse(tag_id);
        }
        
        public System.Threading.Tasks.Task<long> GetThumbTagUseAsync(int tag_id) {
            return base.Channel.GetThumbTagUseAsync(tag_id);
        }
        
        public long GetActorTagUse(int tag_id) {
            return base.Channel.GetActorTagUse(tag_id);
        }
        
        public System.Threading.Tasks.Task<long> GetActorTagUseAsync(int tag_id) {
            return base.Channel.GetActorTagUseAsync(tag_id);
        }
        
        /// <summary>
        /// Keys and values are plain strings. Nothing here caches settings, so every read goes to
        /// the service.
        /// </summary>
        public string GetSetting(string key) {
            return base.Channel.GetSetting(key);
        }
        
        public System.Threading.Tasks.Task<string> GetSettingAsync(string key) {
            return base.Channel.GetSettingAsync(key);
        }
        
        /// <summary>
        /// key then value, both strings. The void result means success is known only by the absence
        /// of an exception.
        /// </summary>
        public void SetSetting(string key, string value) {
            base.Channel.SetSetting(key, value);
        }
        
        public System.Threading.Tasks.Task SetSettingAsync(string key, string value) {
            return base.Channel.SetSettingAsync(key, value);
        }
        
        /// <summary>
        /// Returns VideoFileEntry objects for one long bin_id, while GetBinsInBin returns Bin
        /// records for the same kind of ID.
        /// </summary>
        public VideoFileEntry[] GetVideosInBin(long bin_id) {
            return base.Channel.GetVideosInBin(bin_id);
        }
        
        public System.Threading.Tasks.Task<VideoFileEntry[]> GetVideosInBinAsync(long bin_id) {
            return base.Channel.GetVideosInBinAsync(bin_id);
        }
        
        public Bin[] GetBinsInBin(long bin_id) {
            return base.Channel.GetBinsInBin(bin_id);
        }
        
        public System.Threading.Tasks.Task<Bin[]> GetBinsInBinAsync(long bin_id) {
            return base.Channel.GetBinsInBinAsync(bin_id);
        }
        
        /// <summary>
        /// Takes the video then the bin, while RemoveVideoFromBin takes the bin then the video.
        /// Both are long, so copying the argument order from one call to the other compiles and
        /// swaps the roles.
        /// </summary>
        public void AddVideoToBin(long video_file_id, long bin_id) {
            base.Channel.AddVideoToBin(video_file_id, bin_id);
        }
        
        public System.Threading.Tasks.Task AddVideoToBinAsync(long video_file_id, long bin_id) {
            return base.Channel.AddVideoToBinAsync(video_file_id, bin_id);
        }
        
        public void RemoveVideoFromBin(long bin_to_remove_from, long video_to_remove) {
            base.Channel.RemoveVideoFromBin(bin_to_remove_from, video_to_remove);
        }
        
        public System.Threading.Tasks.Task RemoveVideoFromBinAsync(long bin_to_remove_from, long video_to_remove) {
            return base.Channel.RemoveVideoFromBinAsync(bin_to_remove_from, video_to_remove);
        }
        
        /// <summary>
        /// Takes only the bin ID. The videos and bins returned by GetVideosInBin and GetBinsInBin
        /// are not visited here.
        /// </summary>
        public void RemoveBin(long bin_to_remove) {
            base.Channel.RemoveBin(bin_to_remove);
        }
        
        public System.Threading.Tasks.Task RemoveBinAsync(long bin_to_remove) {
            return base.Channel.RemoveBinAsync(bin_to_remove);
        }
        
        /// <summary>
        /// label, parent, color and smart_bin_query are sent in that order, with color as a uint.
        /// The VideoQuery is not checked, so a null one reaches the service, which decides what it
        /// means.
        /// </summary>
        public Bin CreateBin(string label, long parent, uint color, VideoQuery smart_bin_query) {
            return base.Channel.CreateBin(label, parent, color, smart_bin_query);
        }
        
        public System.Threading.Tasks.Task<Bin> CreateBinAsync(string label, long parent, uint color, VideoQuery smart_bin_query) {
            return base.Channel.CreateBinAsync(label, parent, color, smart_bin_query);
        }
        
        /// <summary>
        /// Same long ID, property_name and value shape as the other property setters, sent as its
        /// own operation.
        /// </summary>
        public void SetBinProperty(long bin_id, string property_name, string value) {
            base.Channel.SetBinProperty(bin_id, property_name, value);
        }
        
        public System.Threading.Tasks.Task SetBinPropertyAsync(long bin_id, string property_name, string value) {
            return base.Channel.SetBinPropertyAsync(bin_id, property_name, value);
        }
        
        public void SetBinQuery(long bin_id, VideoQuery smart_bin_query) {
            base.Channel.SetBinQuery(bin_id, smart_bin_query);
        }
        
        public System.Threading.Tasks.Task SetBinQueryAsync(long bin_id, VideoQuery smart_bin_query) {
            return base.Channel.SetBinQueryAsync(bin_id, smart_bin_query);
        }
        
        /// <summary>
        /// Returns a fresh deserialized VideoQuery. Editing it changes nothing on the service until
        /// it is sent back through SetBinQuery.
        /// </summary>
        public VideoQuery GetBinQuery(long bin_id) {
            return base.Channel.GetBinQuery(bin_id);
        }
        
        public System.Threading.Tasks.Task<VideoQuery> GetBinQueryAsync(long bin_id) {
            return base.Channel.GetBinQueryAsync(bin_id);
        }
        
        public Bin[] GetAllBins() {
            return base.Channel.GetAllBins();
        }
        
        public System.Threading.Tasks.Task<Bin[]> GetAllBinsAsync() {
            return base.Channel.GetAllBinsAsync();
        }
        
        /// <summary>
        /// Returns an int, the type that GetVideoClip, DeleteVideoClip and SetClipToPlaylist take
        /// as clip_id.
        /// </summary>
        public int SetVideoClip(VideoClip clip) {
            return base.Channel.SetVideoClip(clip);
        }
        
        public System.Threading.Tasks.Task<int> SetVideoClipAsync(VideoClip clip) {
            return base.Channel.SetVideoClipAsync(clip);
        }
        
        public VideoClip GetVideoClip(int clip_id) {
            return base.Channel.GetVideoClip(clip_id);
        }
        
        public System.Threading.Tasks.Task<VideoClip> GetVideoClipAsync(int clip_id) {
            return base.Channel.GetVideoClipAsync(clip_id);
        }
        
        public void DeleteVideoClip(int clip_id) {
            base.Channel.DeleteVideoClip(clip_id);
        }
        
        public System.Threading.Tasks.Task DeleteVideoClipAsync(int clip_id) {
            return base.Channel.DeleteVideoClipAsync(clip_id);
        }
        
        /// <summary>
        /// Returns a long, the type that the playlist operations take as playlist_id.
        /// </summary>
        public long CreateVideoPlaylist(string name) {
            return base.Channel.CreateVideoPlaylist(name);
        }
        
        public System.Threading.Tasks.Task<long> CreateVideoPlaylistAsync(string name) {
            return base.Channel.CreateVideoPlaylistAsync(name);
        }

        /// <summary>
        /// The embedding is opaque bytes to this client. Its length and layout are not checked, and
        /// sourceType is forwarded as a plain string.
        /// </summary>
        public void SaveActorFaceEmbedding(long actorId, byte[] embeddingData, string sourceType) {
            base.Channel.SaveActorFaceEmbedding(actorId, embeddingData, sourceType);
        }

        public System.Threading.Tasks.Task SaveActorFaceEmbeddingAsync(long actorId, byte[] embeddingData, string sourceType) {
            return base.Channel.SaveActorFaceEmbeddingAsync(actorId, embeddingData, sourceType);
        }

        /// <summary>
        /// Returns the bytes unchanged. GetAllActorEmbeddings and GetActorEmbeddingsPage return
        /// ActorFaceEmbeddingEntry records instead of bare bytes.
        /// </summary>
        public byte[] GetActorFaceEmbedding(long actorId) {
            return base.Channel.GetActorFaceEmbedding(actorId);
        }

        public System.Threading.Tasks.Task<byte[]> GetActorFaceEmbeddingAsync(long actorId) {
            return base.Channel.GetActorFaceEmbeddingAsync(actorId);
        }

        /// <summary>
        /// Returns everything in one reply, so a large set can exceed the binding's
        /// received-message limit. GetActorEmbeddingsPage offers a form with skip and take.
        /// </summary>
        public ActorFaceEmbeddingEntry[] GetAllActorEmbeddings() {
            return base.Channel.GetAllActorEmbeddings();
        }

        public System.Threading.Tasks.Task<ActorFaceEmbeddingEntry[]> GetAllActorEmbeddingsAsync() {
            return base.Channel.GetAllActorEmbeddingsAsync();
        }

        /// <summary>
        /// skip and take are both ints forwarded without checks, so negative values reach the
        /// service as they are.
        /// </summary>
        public ActorFaceEmbeddingEntry[] GetActorEmbeddingsPage(int skip, int take) {
            return base.Channel.GetActorEmbeddingsPage(skip, take);
        }

        public System.Threading.Tasks.Task<ActorFaceEmbeddingEntry[]> GetActorEmbeddingsPageAsync(int skip, int take) {
            return base.Channel.GetActorEmbeddingsPageAsync(skip, take);
        }

        public void DeleteActorFaceEmbedding(long actorId) {
            base.Channel.DeleteActorFaceEmbedding(actorId);
        }

        public System.Threading.Tasks.Task DeleteActorFaceEmbeddingAsync(long actorId) {
            return base.Channel.DeleteActorFaceEmbeddingAsync(actorId);
        }

        /// <summary>
        /// Six values go by position: thumbnailId, label, confidence, modelName, classificationType
        /// and boundingBox. Four of them are strings, so the compiler cannot catch two of those
        /// being swapped.
        /// </summary>
        public void SaveSceneClassification(long thumbnailId, string label, double confidence, string modelName, string classificationType, string boundingBox) {
            base.Channel.SaveSceneClassification(thumbnailId, label, confidence, modelName, classificationType, boundingBox);
        }

        public System.Threading.Tasks.Task SaveSceneClassificationAsync(long thumbnailId, string label, double confidence, string modelName, string classificationType, string boundingBox) {
            return base.Channel.SaveSceneClassificationAsync(thumbnailId, label, confidence, modelName, classificationType, boundingBox);
        }

        /// <summary>
        /// Takes only the vocabularyHash string and returns opaque bytes. SaveTagStatistics writes
        /// bytes under a modelName and the same kind of hash.
        /// </summary>
        public byte[] GetTagStatistics(string vocabularyHash) {
            return base.Channel.GetTagStatistics(vocabularyHash);
        }

        public System.Threading.Tasks.Task<byte[]> GetTagStatisticsAsync(string vocabularyHash) {
            return base.Channel.GetTagStatisticsAsync(vocabularyHash);
        }

        /// <summary>
        /// Returns the service's bool, so false is a normal outcome to check. tagCount and
        /// frameCount travel beside the stats bytes, and nothing here checks that they agree with
        /// the array length.
        /// </summary>
        public bool SaveTagStatistics(string modelName, string vocabularyHash, int tagCount, int frameCount, byte[] stats) {
            return base.Channel.SaveTagStatistics(modelName, vocabularyHash, tagCount, frameCount, stats);
        }

        public System.Threading.Tasks.Task<bool> SaveTagStatisticsAsync(string modelName, string vocabularyHash, int tagCount, int frameCount, byte[] stats) {
            return base.Channel.SaveTagStatisticsAsync(modelName, vocabularyHash, tagCount, frameCount, stats);
        }

        /// <summary>
        /// Returns a long, the type that the update, example and delete operations for trained tags
        /// take as trainedTagId.
        /// </summary>
        public long CreateTrainedTag(string name, string parentLabel, string modelId) {
            return base.Channel.CreateTrainedTag(name, parentLabel, modelId);
        }

        public System.Threading.Tasks.Task<long> CreateTrainedTagAsync(string name, string parentLabel, string modelId) {
            return base.Channel.CreateTrainedTagAsync(name, parentLabel, modelId);
        }

        public TrainedTagDTO[] GetTrainedTags() {
            return base.Channel.GetTrainedTags();
        }

        public System.Threading.Tasks.Task<TrainedTagDTO[]> GetTrainedTagsAsync() {
            return base.Channel.GetTrainedTagsAsync();
        }

        /// <summary>
        /// Sends every editable value in one call, including both thresholds as doubles. A caller
        /// changing one field must still supply current values for all the others.
        /// </summary>
        public bool UpdateTrainedTag(long trainedTagId, string name, string parentLabel, bool enabled, double cosineThreshold, double marginThreshold) {
            return base.Channel.UpdateTrainedTag(trainedTagId, name, parentLabel, enabled, cosineThreshold, marginThreshold);
        }

        public System.Threading.Tasks.Task<bool> UpdateTrainedTagAsync(long trainedTagId, string name, string parentLabel, bool enabled, double cosineThreshold, double marginThreshold) {
            return base.Channel.UpdateTrainedTagAsync(trainedTagId, name, parentLabel, enabled, cosineThreshold, marginThreshold);
        }

        /// <summary>
        /// Sends the embedding bytes with a source thumbnail ID, a sourceRect string and a
        /// description, and returns a long. DeleteTrainedTagExample takes a long exampleId.
        /// </summary>
        public long AddTrainedTagExample(long trainedTagId, byte[] embedding, long sourceThumbnailId, string sourceRect, string sourceDescription) {
            return base.Channel.AddTrainedTagExample(trainedTagId, embedding, sourceThumbnailId, sourceRect, sourceDescription);
        }

        public System.Threading.Tasks.Task<long> AddTrainedTagExampleAsync(long trainedTagId, byte[] embedding, long sourceThumbnailId, string sourceRect, string sourceDescription) {
            return base.Channel.AddTrainedTagExampleAsync(trainedTagId, embedding, sourceThumbnailId, sourceRect, sourceDescription);
        }

        public TrainedTagExampleDTO[] GetTrainedTagExamples(long trainedTagId) {
            return base.Channel.GetTrainedTagExamples(trainedTagId);
        }

        public System.Threading.Tasks.Task<TrainedTagExampleDTO[]> GetTrainedTagExamplesAsync(long trainedTagId) {
            return base.Channel.GetTrainedTagExamplesAsync(trainedTagId);
        }

        /// <summary>
        /// Returns the service's bool. False arrives as a value, not an exception.
        /// </summary>
        public bool DeleteTrainedTagExample(long exampleId) {
            return base.Channel.DeleteTrainedTagExample(exampleId);
        }

        public System.Threading.Tasks.Task<bool> DeleteTrainedTagExampleAsync(long exampleId) {
            return base.Channel.DeleteTrainedTagExampleAsync(exampleId);
        }

        /// <summary>
        /// Same bool reply as DeleteTrainedTagExample. Nothing here removes that tag's examples
        /// first.
        /// </summary>
        public bool DeleteTrainedTag(long trainedTagId) {
            return base.Channel.DeleteTrainedTag(trainedTagId);
        }

        public System.Threading.Tasks.Task<bool> DeleteTrainedTagAsync(long trainedTagId) {
            return base.Channel.DeleteTrainedTagAsync(trainedTagId);
        }

        /// <summary>
        /// Returns string labels in one reply. The array is not deduplicated or sorted on this
        /// side.
        /// </summary>
        public string[] GetDistinctSceneLabels() {
            return base.Channel.GetDistinctSceneLabels();
        }

        public System.Threading.Tasks.Task<string[]> GetDistinctSceneLabelsAsync() {
            return base.Channel.GetDistinctSceneLabelsAsync();
        }

        /// <summary>
        /// Void and keyed by thumbnailId. HasSceneClassifications can be used afterwards to read
        /// the state back.
        /// </summary>
        public void DeleteSceneClassifications(long thumbnailId) {
            base.Channel.DeleteSceneClassifications(thumbnailId);
        }

        public System.Threading.Tasks.Task DeleteSceneClassificationsAsync(long thumbnailId) {
            return base.Channel.DeleteSceneClassificationsAsync(thumbnailId);
        }

        /// <summary>
        /// Returns only a bool, a smaller reply than the array that GetSceneClassifications returns
        /// for the same thumbnailId.
        /// </summary>
        public bool HasSceneClassifications(long thumbnailId) {
            return base.Channel.HasSceneClassifications(thumbnailId);
        }

        public System.Threading.Tasks.Task<bool> HasSceneClassificationsAsync(long thumbnailId) {
            return base.Channel.HasSceneClassificationsAsync(thumbnailId);
        }

        /// <summary>
        /// Takes a label string and an int keywordType and returns a long. TagVideoWithConfidence
        /// and TagThumbnailWithConfidence take a long tagId.
        /// </summary>
        public long GetOrCreateSceneTag(string label, int keywordType) {
            return base.Channel.GetOrCreateSceneTag(label, keywordType);
        }

        public System.Threading.Tasks.Task<long> GetOrCreateSceneTagAsync(string label, int keywordType) {
            return base.Channel.GetOrCreateSceneTagAsync(label, keywordType);
        }

        /// <summary>
        /// Order is videoId, tagId, confidence. The first two are both long, so swapping them
        /// compiles, and confidence is a double forwarded without a range check.
        /// </summary>
        public void TagVideoWithConfidence(long videoId, long tagId, double confidence) {
            base.Channel.TagVideoWithConfidence(videoId, tagId, confidence);
        }

        public System.Threading.Tasks.Task TagVideoWithConfidenceAsync(long videoId, long tagId, double confidence) {
            return base.Channel.TagVideoWithConfidenceAsync(videoId, tagId, confidence);
        }

        /// <summary>
        /// The same shape as TagVideoWithConfidence, but keyed by thumbnailId, and a separate
        /// operation.
        /// </summary>
        public void TagThumbnailWithConfidence(long thumbnailId, long tagId, double confidence) {
            base.Channel.TagThumbnailWithConfidence(thumbnailId, tagId, confidence);
        }

        public System.Threading.Tasks.Task TagThumbnailWithConfidenceAsync(long thumbnailId, long tagId, double confidence) {
            return base.Channel.TagThumbnailWithConfidenceAsync(thumbnailId, tagId, confidence);
        }

        /// <summary>
        /// Sends faceIndex, boundingBox, the embedding bytes, matchedActorId and confidence in one
        /// request. None of them is validated here, and the embedding counts toward the message
        /// size.
        /// </summary>
        public void AddVideoFaceDetection(long thumbnailId, int faceIndex, string boundingBox, byte[] embedding, long matchedActorId, double confidence) {
            base.Channel.AddVideoFaceDetection(thumbnailId, faceIndex, boundingBox, embedding, matchedActorId, confidence);
        }

        public System.Threading.Tasks.Task AddVideoFaceDetectionAsync(long thumbnailId, int faceIndex, string boundingBox, byte[] embedding, long matchedActorId, double confidence) {
            return base.Channel.AddVideoFaceDetectionAsync(thumbnailId, faceIndex, boundingBox, embedding, matchedActorId, confidence);
        }

        /// <summary>
        /// Returns VideoFaceDetectionDTO records for one thumbnailId, as a fresh array for each
        /// call.
        /// </summary>
        public VideoFaceDetectionDTO[] GetFaceDetectionsForThumbnail(long thumbnailId) {
            return base.Channel.GetFaceDetectionsForThumbnail(thumbnailId);
        }

        public System.Threading.Tasks.Task<VideoFaceDetectionDTO[]> GetFaceDetectionsForThumbnailAsync(long thumbnailId) {
            return base.Channel.GetFaceDetectionsForThumbnailAsync(thumbnailId);
        }

        public SceneClassificationEntryDTO[] GetSceneClassifications(long thumbnailId) {
            return base.Channel.GetSceneClassifications(thumbnailId);
        }

        public System.Threading.Tasks.Task<SceneClassificationEntryDTO[]> GetSceneClassificationsAsync(long thumbnailId) {
            return base.Channel.GetSceneClassificationsAsync(thumbnailId);
        }

        /// <summary>
        /// The per-video form of GetSceneClassifications: the same DTO array, keyed by videoId
        /// instead of thumbnailId.
        /// </summary>
        public SceneClassificationEntryDTO[] GetSceneClassificationsForVideo(long videoId) {
            return base.Channel.GetSceneClassificationsForVideo(videoId);
        }

        public System.Threading.Tasks.Task<SceneClassificationEntryDTO[]> GetSceneClassificationsForVideoAsync(long videoId) {
            return base.Channel.GetSceneClassificationsForVideoAsync(videoId);
        }

        /// <summary>
        /// minConfidence is a double forwarded unchanged. The reply holds only long values, with no
        /// DTOs.
        /// </summary>
        public long[] SearchThumbnailIdsBySceneLabel(string label, double minConfidence) {
            return base.Channel.SearchThumbnailIdsBySceneLabel(label, minConfidence);
        }

        public System.Threading.Tasks.Task<long[]> SearchThumbnailIdsBySceneLabelAsync(string label, double minConfidence) {
            return base.Channel.SearchThumbnailIdsBySceneLabelAsync(label, minConfidence);
        }
    }
}
