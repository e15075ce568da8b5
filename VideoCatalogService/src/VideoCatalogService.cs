/*
 * Exposes a video catalog as a CoreWCF service. Most operations take one of two static
 * reader-writer locks, forward the call to the session's VideoCatalog, and log through that
 * catalog. Modifying operations first call CheckWritePermission, and they do so outside any lock.
 * Most operations catch catalog exceptions, log them and return a default such as -1, null, false,
 * 0 or an empty array. The static server mappings, set by the Add*ServerMapping methods, let
 * result paths be rewritten from local file roots to a shared root once the lock has been
 * released. The constructor binds a default catalog instance, and SetActiveCatalogInstance rebinds
 * the session to another one.
 */
using CoreWCF;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Linq;
using System.Threading;
using System.Globalization;
using System.Web;

namespace VideoCatalogService
{
    /// <summary>
    /// PerSession gives each client session its own service object, so m_ServiceID and
    /// m_VideoCatalog are per session. ConcurrencyMode.Multiple lets calls of one session run at
    /// the same time, so catalog access relies on the static locks below rather than on
    /// one-call-at-a-time dispatch.
    /// </summary>
    [GlobalErrorBehavior(typeof(GlobalErrorHandler))]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class VideoCatalogService : IVideoCatalogService
    {
        // Shared instance identifier (new multi-catalog architecture)
        private long m_ServiceID = 0;

        /// <summary>
        /// This is the catalog that every forwarding method calls; it is set by the constructor and
        /// by SetActiveCatalogInstance. LogString, CheckWritePermission and GetLastError test it
        /// for null. The forwarding methods use it directly inside their try blocks, so a null
        /// catalog shows up as each method's default return, and LogString then writes nothing.
        /// </summary>
        [ContextStatic]
        private VideoCatalog m_VideoCatalog = null;
        /// <summary>
        /// The lock is static, so one lock covers every session and every catalog instance in the
        /// process: a write on any catalog blocks readers of all the others. It guards videos,
        /// tags, actors, images, bins, playlists, settings, embeddings and classifications. It uses
        /// the default no-recursion policy, so code holding it must not call another method of this
        /// class that enters it again, because that throws LockRecursionException.
        /// </summary>
        public static ReaderWriterLockSlim m_Lock = new ReaderWriterLockSlim();
        /// <summary>
        /// A separate static lock for thumbnail rows and images (SearchThumbnails, the thumbnail
        /// add, get and delete methods, and GetThumbnailsForVideo), so thumbnail traffic does not
        /// queue behind m_Lock. TagThumbs is the one method that holds both locks, taking m_Lock
        /// first; any new method that needs both must use the same order, or two such calls can
        /// deadlock.
        /// </summary>
        public static ReaderWriterLockSlim m_ThumbnailLock = new ReaderWriterLockSlim();

        // each thread must have its own serve mapping
        [ContextStatic]
        static ServerMapping m_VideoServerMapping = new ServerMapping();
        /// <summary>
        /// The photo mapping used by MakePhotoServerPath for video companion images;
        /// AddPhotoServerMapping fills it.
        /// </summary>
        [ContextStatic]
        static ServerMapping m_PhotoServerMapping = new ServerMapping();
        /// <summary>
        /// The actor photo mapping, filled by AddActorPhotoServerMapping and read by
        /// MakeActorPhotoServerPath when GetActorCompanionImages returns images.
        /// </summary>
        [ContextStatic]
        static ServerMapping m_ActorPhotoServerMapping = new ServerMapping();

        /// <summary>
        /// Filled by SetHostingInfo. GetHostingInfo returns this object itself, and GetSharedRoots
        /// copies its UseIdBasedStreaming flag. Until SetHostingInfo runs, it holds whatever a new
        /// HostingInfo starts with.
        /// </summary>
        [ContextStatic]
        static HostingInfo m_HostingInfo = new HostingInfo();

        /// <summary>
        /// Holds three roots for one kind of media: two local prefixes that MakeServerPath strips,
        /// and the shared root that replaces them. All three start null. MakeServerPath returns
        /// null while m_SharedRoot is null, and IsServerMapped treats a null video m_ServerFileRoot
        /// as unmapped.
        /// </summary>
        private class ServerMapping
        {
            /// <summary>
            /// The prefix tried first, and only when use_cloud_path is true, which is the case when
            /// an entry has an empty ServerPath and its local file path is mapped instead.
            /// </summary>
            public string? m_ServerFileRoot;
            /// <summary>
            /// The fallback prefix. It is the only one tried when use_cloud_path is false, which is
            /// how an entry's already stored ServerPath gets mapped again.
            /// </summary>
            public string? m_ServerFileRootNoCloud;
            public string? m_SharedRoot;

            public ServerMapping()
            {

            }
        }


        /// <summary>
        /// Gives a new session a working catalog before the client says anything. The instance ID
        /// is resolved first because the catalog is looked up by that ID.
        /// </summary>
        public VideoCatalogService()
        {
            // The client will call SetActiveCatalogInstance after creating the proxy.
            // This default instance is a fallback for legacy callers.
            m_ServiceID = VideoCatalogInstanceManager.GetOrCreateDefaultInstance();
            // m_ServiceID and m_VideoCatalog have to describe the same instance:
            // GetActiveCatalogInstance reports the ID, while every operation uses the catalog.
            m_VideoCatalog = VideoCatalogInstanceManager.GetVideoCatalog(m_ServiceID);
            // This goes to the console, not through LogString, so it does not land in the
            // catalog's own log.
            Console.WriteLine($"VideoCatalogService using shared instance: {m_ServiceID}");
        }

        // Wire the service to the client-specified catalog instance
        public void SetActiveCatalogInstance(long handle)
        {
            // The handle is not checked here, and neither lock is taken. Whatever catalog
            // GetVideoCatalog returns for this handle becomes the target of all later calls in
            // this session.
            m_ServiceID = handle;
            // CheckWritePermission asks this catalog's CanWrite, so switching instances also
            // switches what this session is allowed to modify.
            m_VideoCatalog = VideoCatalogInstanceManager.GetVideoCatalog(m_ServiceID);
        }

        /// <summary>
        /// Returns the handle last set by the constructor or SetActiveCatalogInstance, without
        /// touching the catalog or any lock.
        /// </summary>
        public long GetActiveCatalogInstance()
        {
            return m_ServiceID;
        }


        /// <summary>
        /// These static getters read the mapping roots directly. Each returns null until the
        /// matching Add*ServerMapping setter has run.
        /// </summary>
        static public string? GetVideoRootFolder()
        {
            return m_VideoServerMapping.m_ServerFileRoot;
        }

        static public string? GetVideoRootFolderNoCloud()
        {
            return m_VideoServerMapping.m_ServerFileRootNoCloud;
        }

        /// <summary>
        /// The photo roots apply to video companion images; see MakePhotoServerPath and the
        /// GetVideoCompanionImage methods.
        /// </summary>
        static public string? GetPhotoRootFolder()
        {
            return m_PhotoServerMapping.m_ServerFileRoot;
        }
        static public string? GetPhotoRootFolderNoCloud()
        {
            return m_PhotoServerMapping.m_ServerFileRootNoCloud;
        }
        /// <summary>
        /// The actor photo roots apply to the ActorCompanionImage paths rewritten in
        /// GetActorCompanionImages.
        /// </summary>
        static public string? GetActorPhotoRootFolder()
        {
            return m_ActorPhotoServerMapping.m_ServerFileRoot;
        }
        static public string? GetActorPhotoRootFolderNoCloud()
        {
            return m_ActorPhotoServerMapping.m_ServerFileRootNoCloud;
        }

        /// <summary>
        /// Assigns all three roots without taking a lock, and each call replaces the previous
        /// mapping rather than adding a second one. Setting a non-null video m_ServerFileRoot is
        /// what makes IsServerMapped true and turns on path rewriting in the video search and
        /// lookup methods.
        /// </summary>
        static public void AddVideoServerMapping(string local_file_root, string local_file_root_no_cloud, string shared_root)
        {
            m_VideoServerMapping.m_ServerFileRoot = local_file_root;
            m_VideoServerMapping.m_ServerFileRootNoCloud = local_file_root_no_cloud;
            m_VideoServerMapping.m_SharedRoot = shared_root;
        }

        /// <summary>
        /// Works like the video setter, but for photos. GetVideoCompanionImages and
        /// GetAllVideoCompanionImages rewrite paths only once this has set a non-null shared root.
        /// </summary>
        static public void AddPhotoServerMapping(string local_file_root, string local_file_root_no_cloud, string shared_root)
        {
            m_PhotoServerMapping.m_ServerFileRoot = local_file_root;
            m_PhotoServerMapping.m_ServerFileRootNoCloud = local_file_root_no_cloud;
            m_PhotoServerMapping.m_SharedRoot = shared_root;
        }
        /// <summary>
        /// Works like the video setter, but for actor photos. GetActorCompanionImages rewrites
        /// through this mapping without checking it first, so before this runs, MakeServerPath
        /// returns null and that null is stored in each image's ServerPath.
        /// </summary>
        static public void AddActorPhotoServerMapping(string local_file_root, string local_file_root_no_cloud, string shared_root)
        {
            m_ActorPhotoServerMapping.m_ServerFileRoot = local_file_root;
            m_ActorPhotoServerMapping.m_ServerFileRootNoCloud = local_file_root_no_cloud;
            m_ActorPhotoServerMapping.m_SharedRoot = shared_root;
        }


        /// <summary>
        /// Forwards to the current catalog's logger. With no catalog bound the message is dropped,
        /// and that includes the failure message in each catch block.
        /// </summary>
        void LogString(string msg)
        {
            if (m_VideoCatalog != null)
            {
                m_VideoCatalog.LogString(msg);
            }
        }

        /// <summary>
        /// Throws UnauthorizedAccessException when the bound catalog reports that it cannot write.
        /// Callers run it before entering a lock and outside their try blocks, so the exception is
        /// not swallowed by their catch-and-log pattern, and a denied caller never waits on the
        /// lock.
        /// </summary>
        private void CheckWritePermission(string operationName)
        {
            // Instance may be absent; nothing to check if no catalog instance
            if (m_VideoCatalog != null && !m_VideoCatalog.CanWrite())
            {
                LogString($"{operationName}: Write access denied for viewer role");
                throw new UnauthorizedAccessException("Write access denied. Viewer role cannot modify data.");
            }
        }

        /// <summary>
        /// Reads the catalog's last error without a lock, and returns an empty string when no
        /// catalog is bound.
        /// </summary>
        public string GetLastError()
        {
            if (m_VideoCatalog != null)
            {
                return m_VideoCatalog.GetLastError();
            }
            return "";
        }

        /// <summary>
        /// Stores destFileName as the video's ServerPath property through the same catalog call
        /// that SetVideoProperty uses. Unlike most writers, this method has no catch, so a catalog
        /// exception reaches the caller after finally has released the write lock.
        /// MakeVideoServerPath later maps a non-empty stored value through the no-cloud root only.
        /// </summary>
        public void SetVideoFileServerPath(long video_id, string destFileName)
        {
            CheckWritePermission("SetVideoFileServerPath");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetVideoFileServerPath");
                m_VideoCatalog.SetVideoProperty(video_id, "ServerPath", destFileName);
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Stores the companion image's ServerPath. As in SetVideoFileServerPath there is no catch,
        /// so catalog exceptions propagate. MakePhotoServerPath later maps a stored non-empty value
        /// through the no-cloud photo root only.
        /// </summary>
        public void SetImageFileServerPath(long image_id, string destFileName)
        {
            CheckWritePermission("SetImageFileServerPath");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetImageFileServerPath");
                m_VideoCatalog.SetCompanionImageProperty(image_id, "ServerPath", destFileName);
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Rewrites entry.ServerPath in place. An empty ServerPath is derived from the local Path
        /// with the cloud root allowed; otherwise the stored ServerPath is mapped again using only
        /// the no-cloud root. A path that matches neither root leaves ServerPath null.
        /// </summary>
        void MakePhotoServerPath(VideoCompanionImage entry)
        {
            if (entry.ServerPath == "")
                entry.ServerPath = MakeServerPath(entry.Path, true, m_PhotoServerMapping);
            else
                entry.ServerPath = MakeServerPath(entry.ServerPath, false, m_PhotoServerMapping);
        }

        /// <summary>
        /// Applies the same rule as MakePhotoServerPath to actor images, using the actor photo
        /// mapping; a path outside both roots becomes a null ServerPath.
        /// </summary>
        void MakeActorPhotoServerPath(ActorCompanionImage entry)
        {
            if (entry.ServerPath == "")
                entry.ServerPath = MakeServerPath(entry.Path, true, m_ActorPhotoServerMapping);
            else
                entry.ServerPath = MakeServerPath(entry.ServerPath, false, m_ActorPhotoServerMapping);
        }


        /// <summary>
        /// Applies the same empty-or-stored rule to a video entry, reading FilePath when ServerPath
        /// is empty. GetVideoFileEntry and GetRandomVideoFileEntries call it, and the two search
        /// methods repeat the same choice inline through the string overload.
        /// </summary>
        void MakeVideoServerPath(VideoFileEntry entry)
        {
            if (entry.ServerPath == "")
                entry.ServerPath = MakeServerPath(entry.FilePath, true, m_VideoServerMapping);
            else
                entry.ServerPath = MakeServerPath(entry.ServerPath, false, m_VideoServerMapping);
        }

        /// <summary>
        /// Maps one raw path against the video mapping and returns the result instead of storing
        /// it. use_cloud_path decides whether m_ServerFileRoot may be tried before the no-cloud
        /// root.
        /// </summary>
        string? MakeVideoServerPath(string local_path, bool use_cloud_path)
        {
            return MakeServerPath(local_path, use_cloud_path, m_VideoServerMapping);
        }

        /// <summary>
        /// Replaces a known local root prefix with the mapping's shared root. Returns null when the
        /// path or the shared root is null, or when the path starts with neither permitted root.
        /// The prefix tests ignore case and use the invariant culture.
        /// </summary>
        string? MakeServerPath(string? local_path, bool use_cloud_path, ServerMapping server_mapping)
        {
            if (local_path == null || server_mapping.m_SharedRoot == null)
            {
                // The log text says MakeVideoServerPath for every kind of mapping, photos and
                // actors included, so search the logs for that name.
                LogString("Failed to MakeVideoServerPath");
                if (server_mapping.m_SharedRoot == null)
                    LogString("SharedRoot not set");
                return null;
            }

            string? root;
            // When both roots could match, the cloud root wins. With use_cloud_path false the
            // cloud root is skipped entirely, so a stored path under the cloud root maps only if
            // it also starts with the no-cloud root.
            if (use_cloud_path && local_path.StartsWith(server_mapping.m_ServerFileRoot, true, CultureInfo.InvariantCulture))
            {
                root = server_mapping.m_ServerFileRoot;
            }
            else if (local_path.StartsWith(server_mapping.m_ServerFileRootNoCloud, true, CultureInfo.InvariantCulture))
            {
                root = server_mapping.m_ServerFileRootNoCloud;
            }
            else
            {
                return null; // could not map the file
            }

            // The prefix is cut by length from local_path itself, so the rest keeps its original
            // casing. For example, root C:\Media (8 characters) and local_path c:\media\A\b.mkv
            // give rest \A\b.mkv.
            int len = root.Length;
            var shortPath = local_path.Substring(0, len);
            var sLow = shortPath.ToLower();
            // Compares the lowercased prefix with the lowercased root; a mismatch returns null,
            // the same as an unmapped path.
            if (sLow != root.ToLower())
                return null;
            var rest = local_path.Substring(shortPath.Length);

            string server_path;
            // An http or https shared root produces a web path. Backslashes become slashes, the
            // rest is appended, and UrlPathEncode escapes the whole string, for example \A b\c.mkv
            // becomes /A b/c.mkv and then /A%20b/c.mkv after the root.
            if (server_mapping.m_SharedRoot.StartsWith("http://", true, CultureInfo.InvariantCulture) || server_mapping.m_SharedRoot.StartsWith("https://", true, CultureInfo.InvariantCulture))
            {
                rest = rest.Replace('\\', '/');
                server_path = server_mapping.m_SharedRoot + rest;

                // This is still a deprecated method, but no compatability problems
                server_path = HttpUtility.UrlPathEncode(server_path);
            }
            else
            {
                // Any other shared root is joined as plain text, keeping the original separators
                // and applying no encoding. The rest keeps whatever separator followed the local
                // root, so a local root without a trailing separator gives a rest that starts with
                // one.
                server_path = server_mapping.m_SharedRoot + rest;
            }

            return server_path;
        }

        /// <summary>
        /// Reports the three shared roots and the streaming flag without taking a lock. Roots not
        /// yet set by the mapping setters come back null, and UseIdBasedStreaming reflects the last
        /// SetHostingInfo call.
        /// </summary>
        public SharedRoots GetSharedRoots()
        {
            var roots = new SharedRoots();
            roots.VideoRoot = m_VideoServerMapping.m_SharedRoot;
            roots.PhotoRoot = m_PhotoServerMapping.m_SharedRoot;
            roots.ActorRoot = m_ActorPhotoServerMapping.m_SharedRoot;
            roots.UseIdBasedStreaming = m_HostingInfo.UseIdBasedStreaming;
            return roots;
        }

        /// <summary>
        /// Returns built-in web hosting configuration.
        /// </summary>
        public HostingInfo GetHostingInfo()
        {
            // Hands out the static HostingInfo object itself, the same one SetHostingInfo changes,
            // so an in-process caller that modifies it changes what later calls see.
            return m_HostingInfo;
        }

        /// <summary>
        /// Sets the built-in web hosting information (called at server startup).
        /// </summary>
        static public void SetHostingInfo(bool enabled, bool authRequired, string videoUrl, string photoUrl, string actorUrl, bool useIdBasedStreaming = false)
        {
            // useIdBasedStreaming is false when it is left out, so a call that omits it turns
            // id-based streaming off, not just leaves it unchanged.
            m_HostingInfo.BuiltInHostingEnabled = enabled;
            m_HostingInfo.AuthenticationRequired = authRequired;
            m_HostingInfo.VideoFilesUrl = videoUrl;
            m_HostingInfo.PhotoFilesUrl = photoUrl;
            m_HostingInfo.ActorFilesUrl = actorUrl;
            m_HostingInfo.UseIdBasedStreaming = useIdBasedStreaming;
        }

        /// <summary>
        /// Returns the catalog's new video ID, or -1 when the catalog throws; the exception is only
        /// logged. The permission check runs before the write lock, so a viewer is turned away
        /// without blocking readers. preview, encrypted and IV are passed through without changes.
        /// </summary>
        public long AddVideo(string path, string title, double video_length, string description, int genre, int rating, string link, byte[] preview, long file_size, string encrypted, byte[] IV)
        {
            CheckWritePermission("AddVideo");
            long res = -1;
            m_Lock.EnterWriteLock();
            try
            {
                LogString("AddVideo" + path);
                res = m_VideoCatalog.AddVideo(path, title, video_length, description, genre, rating, link, preview, file_size, encrypted, IV);
            }
            catch (Exception ex)
            {
                LogString("AddVideo failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
            return res;
        }

        /// <summary>
        /// Catalog failures are logged and swallowed, so the void return gives the caller no sign
        /// that nothing was removed; query the video again to confirm.
        /// </summary>
        public void RemoveVideoByID(long video_id)
        {
            CheckWritePermission("RemoveVideoByID");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("RemoveVideoByID " + video_id.ToString());
                m_VideoCatalog.RemoveVideoByID(video_id);
            }
            catch (Exception ex)
            {
                LogString("RemoveVideoByID failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }
        /// <summary>
        /// Identifies the video by file path rather than by ID. All readers of m_Lock are excluded
        /// for the whole catalog call.
        /// </summary>
        public void DeleteVideoFile(string file_path)
        {
            CheckWritePermission("DeleteVideoFile");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("DeleteVideoFile " + file_path);
                m_VideoCatalog.DeleteVideoFile(file_path);
            }
            catch (Exception ex)
            {
                LogString("DeleteVideoFile failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// The whole merge runs inside one hold of the write lock, so readers on m_Lock see the
        /// catalog either before the merge or after it.
        /// </summary>
        public void MergeVideo(long video_id_to_remove, long keep_video_file_id)
        {
            CheckWritePermission("MergeVideo");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("MergeVideo");
                m_VideoCatalog.MergeVideo(video_id_to_remove, keep_video_file_id);
            }
            catch (Exception ex)
            {
                LogString("MergeVideo failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// The query runs under the read lock. Server-path rewriting happens after the lock is
        /// released and outside the try, so an exception while mapping reaches the caller instead
        /// of being logged.
        /// </summary>
        public VideoFileEntry[]? SearchVideos(VideoQuery video_query)
        {
            VideoFileEntry[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("SearchVideos");

                ret = m_VideoCatalog.SearchVideos(video_query);
            }
            catch (Exception ex)
            {
                LogString("SearchVideo failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }

            if (ret != null)
            {
                if (IsServerMapped())
                {
                    foreach (var item in ret)
                    {
                        // This is the same choice MakeVideoServerPath(VideoFileEntry) makes. For
                        // example, with cloud root D:\Vid (6 characters) and shared root M:, an
                        // entry with empty ServerPath and FilePath D:\Vid\a.mkv gets ServerPath
                        // M:\a.mkv.
                        if (item.ServerPath == "")
                            item.ServerPath = MakeVideoServerPath(item.FilePath, true);
                        else
                            item.ServerPath = MakeVideoServerPath(item.ServerPath, false);
                    }
                }
                // The logged count is the full result length, whether or not each entry could be
                // mapped.
                LogString("SearchVideos returned " + ret.Length.ToString());
            }
            return ret;
        }

        /// <summary>
        /// The free-text version of SearchVideos, with the same lock, mapping and error behaviour.
        /// Its catch logs "SearchVideo failed", the same text SearchVideos uses.
        /// </summary>
        public VideoFileEntry[]? SearchVideosFromString(string search_string)
        {
            VideoFileEntry[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("SearchVideosFromString");

                ret = m_VideoCatalog.SearchVideosFromString(search_string);
            }
            catch (Exception ex)
            {
                LogString("SearchVideo failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }

            if (ret != null)
            {
                if (IsServerMapped())
                {
                    foreach (var item in ret)
                    {
                        if (item.ServerPath == "")
                            item.ServerPath = MakeVideoServerPath(item.FilePath, true);
                        else
                            item.ServerPath = MakeVideoServerPath(item.ServerPath, false);
                    }
                }
                LogString("returned " + ret.Length.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Returns from inside the try, and the finally still releases the read lock before the
        /// value leaves. The trailing null is reached only after a caught exception.
        /// </summary>
        public PropertyMeta[]? GetPropertyMeta(string property)
        {
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetPropertyMeta " + property);
                return m_VideoCatalog.GetPropertyMeta(property);
            }
            catch (Exception ex)
            {
                LogString("GetPropertyMeta failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return null;
        }

        /// <summary>
        /// aspects is forwarded as given. Null means the catalog threw; any array returned normally
        /// passes straight through.
        /// </summary>
        public PropertyMeta[]? GetPropertyMetaForAspects(string property, string[] aspects)
        {
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetPropertyMetaForAspects " + property);
                return m_VideoCatalog.GetPropertyMetaForAspects(property, aspects);
            }
            catch (Exception ex)
            {
                LogString("GetPropertyMetaForAspects failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return null;
        }

        /// <summary>
        /// A write under m_Lock, guarded by the permission check; failures are logged, and the void
        /// return does not report them.
        /// </summary>
        public void SetPropertyMeta(string property, string aspect, string value)
        {
            CheckWritePermission("SetPropertyMeta");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetPropertyMeta " + property);
                m_VideoCatalog.SetPropertyMeta(property, aspect, value);
            }
            catch (Exception ex)
            {
                LogString("SetPropertyMeta failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Removes one property and aspect pair under the write lock; failures are logged only.
        /// </summary>
        public void RemovePropertyMeta(string property, string aspect)
        {
            CheckWritePermission("RemovePropertyMeta");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("RemovePropertyMeta " + property);
                m_VideoCatalog.RemovePropertyMeta(property, aspect);
            }
            catch (Exception ex)
            {
                LogString("RemovePropertyMeta failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Returns the catalog's values for one extended property name, or null if the catalog
        /// threw.
        /// </summary>
        public ExtendedPropertyVideoValue[]? GetAllExtendedPropertyValues(string property_name)
        {
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetAllExtendedPropertyValues " + property_name);
                return m_VideoCatalog.GetAllExtendedPropertyValues(property_name);
            }
            catch (Exception ex)
            {
                LogString("GetAllExtendedPropertyValues failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return null;
        }


        /// <summary>
        /// Read-only, so no permission check is made. Returns null when the catalog throws.
        /// </summary>
        public ExtendedProperty[]? GetVideoFileExtendedProperty(long video_file_id)
        {
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetVideoFileExtendedProperty " + video_file_id.ToString());
                return m_VideoCatalog.GetVideoFileExtendedProperty(video_file_id);
            }
            catch (Exception ex)
            {
                LogString("GetVideoFileExtendedProperty failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return null;
        }

        /// <summary>
        /// Sets one extended property on a video under m_Lock. The entry log has no space between
        /// the name and the ID.
        /// </summary>
        public void SetVideoFileExtendedProperty(long video_file_id, string property, string value)
        {
            CheckWritePermission("SetVideoFileExtendedProperty");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetVideoFileExtendedProperty" + video_file_id.ToString());
                m_VideoCatalog.SetVideoFileExtendedProperty(video_file_id, property, value);
            }
            catch (Exception ex)
            {
                LogString("SetVideoFileExtendedProperty failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Thumbnail extended properties are guarded by m_Lock, not m_ThumbnailLock, so this read
        /// waits behind video writers and not behind thumbnail inserts.
        /// </summary>
        public ExtendedProperty[]? GetThumbnailExtendedProperty(long thumbnail_id)
        {
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetThumbnailExtendedProperty");
                return m_VideoCatalog.GetThumbnailExtendedProperty(thumbnail_id);
            }
            catch (Exception ex)
            {
                LogString("GetThumbnailExtendedProperty failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return null;
        }

        /// <summary>
        /// A write under m_Lock even though it concerns a thumbnail, so it does not exclude
        /// thumbnail work under m_ThumbnailLock.
        /// </summary>
        public void SetThumbnailExtendedProperty(long thumbnail_id, string property, string value)
        {
            CheckWritePermission("SetThumbnailExtendedProperty");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetThumbnailExtendedProperty");
                m_VideoCatalog.SetThumbnailExtendedProperty(thumbnail_id, property, value);
            }
            catch (Exception ex)
            {
                LogString("SetThumbnailExtendedProperty failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }



        /// <summary>
        /// Holds only m_ThumbnailLock even though a VideoQuery is involved, so it can run while a
        /// writer holds m_Lock, for example during AddVideo.
        /// </summary>
        public SceneQueryResult? SearchThumbnails(VideoQuery video_query, SceneQuery scene_query)
        {
            m_ThumbnailLock.EnterReadLock();
            try
            {
                LogString("SearchThumbnails");
                return m_VideoCatalog.SearchThumbnails(video_query, scene_query);
            }
            catch (Exception ex)
            {
                LogString("SearchThumbnails failed:" + ex.Message);
            }
            finally { m_ThumbnailLock.ExitReadLock(); }
            return null;
        }

        /// <summary>
        /// Returns -1 if the catalog throws; any value the catalog returns, including its own
        /// not-found value, is passed through unchanged.
        /// </summary>
        public long GetVideoFileID(string path)
        {
            long vid = -1;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetVideoFileID");
                vid = m_VideoCatalog.GetVideoFileID(path);
            }
            catch (Exception ex)
            {
                LogString("GetVideoFileID failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return vid;
        }

        /// <summary>
        /// Rewrites ServerPath only when IsServerMapped is true, then logs the result, which is
        /// null when the entry's path matched neither video root.
        /// </summary>
        public VideoFileEntry? GetVideoFileEntry(long video_id)
        {
            VideoFileEntry? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetVideoFileEntry");
                ret = m_VideoCatalog.GetVideoFileEntry(video_id);
            }
            catch (Exception ex)
            {
                LogString("GetVideoFileEntry failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            if (ret != null && IsServerMapped())
            {
                MakeVideoServerPath(ret);
                LogString("VideoServerPath=" + ret.ServerPath);
            }
            return ret;
        }

        /// <summary>
        /// Tests only the video cloud root. A video mapping with just the no-cloud root set still
        /// counts as unmapped, and the photo and actor mappings are not looked at here.
        /// </summary>
        private bool IsServerMapped()
        {
            return m_VideoServerMapping.m_ServerFileRoot != null;
        }

        /// <summary>
        /// Returns the stored image bytes, or null when the catalog throws; no path mapping applies
        /// to image data.
        /// </summary>
        public byte[]? GetVideoFileImage(long video_id)
        {
            byte[]? data = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetVideoFileImage");
                data = m_VideoCatalog.GetVideoFileImage(video_id);
            }
            catch (Exception ex)
            {
                LogString("GetVideoFileImage failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }

            return data;
        }

        /// <summary>
        /// Replaces the video's image bytes under the write lock; errors are logged and not
        /// reported.
        /// </summary>
        public void SetVideoFileImage(long video_file_id, byte[] image_data)
        {
            CheckWritePermission("SetVideoFileImage");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetVideoFileImage");
                m_VideoCatalog.SetVideoFileImage(video_file_id, image_data);
            }
            catch (Exception ex)
            {
                LogString("SetVideoFileImage failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Takes the genre by title, not by ID; how the title is matched or created is decided by
        /// the catalog.
        /// </summary>
        public void SetVideoGenre(long video_file_id, string genre_title)
        {
            CheckWritePermission("SetVideoGenre");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetVideoGenre");
                m_VideoCatalog.SetVideoGenre(video_file_id, genre_title);
            }
            catch (Exception ex)
            {
                LogString("SetVideoGenre failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// A generic property setter; SetVideoFileServerPath uses the same catalog call with the
        /// name ServerPath but without this catch.
        /// </summary>
        public void SetVideoProperty(long video_id, string property_name, string value)
        {
            CheckWritePermission("SetVideoProperty");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetVideoProperty");
                m_VideoCatalog.SetVideoProperty(video_id, property_name, value);
            }
            catch (Exception ex)
            {
                LogString("SetVideoProperty failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }
        /// <summary>
        /// false covers both a catalog that reports no update and a catalog exception.
        /// </summary>
        public bool UpdateVideoFilePath(string Source, string Destination)
        {
            CheckWritePermission("UpdateVideoFilePath");
            bool ret = false;
            m_Lock.EnterWriteLock();
            try
            {
                LogString("UpdateVideoFilePath");
                ret = m_VideoCatalog.UpdateVideoFilePath(Source, Destination);
            }
            catch (Exception ex)
            {
                LogString("UpdateVideoFilePath failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
            return ret;
        }

        /// <summary>
        /// Returns the tag instances for the listed videos under the read lock, or null if the
        /// catalog threw.
        /// </summary>
        public TagInstance[]? GetTagsForVideos(long[] selected_videos)
        {
            TagInstance[]? res = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetTagsForVideos");
                res = m_VideoCatalog.GetTagsForVideos(selected_videos);
            }
            catch (Exception ex)
            {
                LogString("GetTagsForVideos failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return res;
        }

        /// <summary>
        /// Takes a tag-instance ID, not a tag ID. Its failure log reads "RemoveKeywordsFromVideo
        /// failed", and false is returned in that case.
        /// </summary>
        public bool RemoveTagsFromVideo(long TagInstanceID)
        {
            CheckWritePermission("RemoveTagsFromVideo");
            bool ret = false;
            m_Lock.EnterWriteLock();
            try
            {
                LogString("RemoveTagsFromVideo");
                ret = m_VideoCatalog.RemoveTagsFromVideo(TagInstanceID);
            }
            catch (Exception ex)
            {
                LogString("RemoveKeywordsFromVideo failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
            return ret;
        }

        /// <summary>
        /// The keyword string goes to the catalog unparsed; -1 is returned only when the catalog
        /// throws, and otherwise the catalog's own count or code comes back.
        /// </summary>
        public int TagVideo(long video_id, string entered_keyword_string)
        {
            CheckWritePermission("TagVideo");
            int ret = -1;
            m_Lock.EnterWriteLock();
            try
            {
                LogString("TagVideo");
                ret = m_VideoCatalog.TagVideo(video_id, entered_keyword_string);
            }
            catch (Exception ex)
            {
                LogString("TagVideo failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
            return ret;
        }

        /// <summary>
        /// A read under m_Lock; null means the catalog threw.
        /// </summary>
        public Tag[]? GetAllVideoTags()
        {
            Tag[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetAllVideoTags");
                ret = m_VideoCatalog.GetAllVideoTags();
            }
            catch (Exception ex)
            {
                LogString("GetAllVideoTags failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// Returns the new group ID, or -1 when the catalog throws.
        /// </summary>
        public long CreateTagGroup(string name)
        {
            CheckWritePermission("CreateTagGroup");
            long ret = -1;
            m_Lock.EnterWriteLock();
            try
            {
                LogString("CreateTagGroup");
                ret = m_VideoCatalog.CreateTagGroup(name);
            }
            catch (Exception ex)
            {
                LogString("CreateTagGroup failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }

            return ret;
        }

        /// <summary>
        /// Renames a group by ID under the write lock; failures are logged only.
        /// </summary>
        public void RenameTagGroup(long group_id, string new_name)
        {
            CheckWritePermission("RenameTagGroup");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("RenameTagGroup");
                m_VideoCatalog.RenameTagGroup(group_id,  new_name);
            }
            catch (Exception ex)
            {
                LogString("RenameTagGroup failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }
        /// <summary>
        /// Deletes a group by ID under the write lock; any effect on tags in the group is left to
        /// the catalog.
        /// </summary>
        public void DeleteTagGroup(long group_id)
        {
            CheckWritePermission("DeleteTagGroup");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("DeleteTagGroup");
                m_VideoCatalog.DeleteTagGroup(group_id);
            }
            catch (Exception ex)
            {
                LogString("DeleteTagGroup failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Links a video tag to a group under the write lock.
        /// </summary>
        public void AddVideoTagToGroup(long video_tag_id, long group_id)
        {
            CheckWritePermission("AddVideoTagToGroup");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("AddVideoTagToGroup");
                m_VideoCatalog.AddVideoTagToGroup(video_tag_id, group_id);
            }
            catch (Exception ex)
            {
                LogString("AddVideoTagToGroup failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// The log lines for this method read "RemoveTagFromVideoTag", not its own name.
        /// </summary>
        public void RemoveVideoTagFromGroup(long video_tag_id, long group_id)
        {
            CheckWritePermission("RemoveVideoTagFromGroup");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("RemoveTagFromVideoTag");
                m_VideoCatalog.RemoveVideoTagFromGroup(video_tag_id, group_id);
            }
            catch (Exception ex)
            {
                LogString("RemoveTagFromVideoTag failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Returns the video tags of one group, or null on a caught failure.
        /// </summary>
        public Tag[]? GetVideoTagsInGroup(long group)
        {
            Tag[]? tags = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetVideoTagsInGroup");
                tags = m_VideoCatalog.GetVideoTagsInGroup(group);
            }
            catch (Exception ex)
            {
                LogString("GetVideoTagsInGroup failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return tags;
        }

        /// <summary>
        /// Thumbnail tags in a group are read under m_Lock, not m_ThumbnailLock.
        /// </summary>
        public Tag[]? GetThumbnailTagsInGroup(long group)
        {
            Tag[]? tags = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetThumbnailTagsInGroup");
                tags = m_VideoCatalog.GetThumbnailTagsInGroup(group);
            }
            catch (Exception ex)
            {
                LogString("GetThumbnailTagsInGroup failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return tags;
        }
        /// <summary>
        /// Reverse lookup of GetVideoTagsInGroup: the groups that contain one tag.
        /// </summary>
        public TagGroup[]? GetGroupsForVideoTag(long tag_id)
        {
            TagGroup[]? groups = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetGroupsForVideoTag");
                groups = m_VideoCatalog.GetGroupsForVideoTag(tag_id);
            }
            catch (Exception ex)
            {
                LogString("GetGroupsForVideoTag failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return groups;
        }

        /// <summary>
        /// A read under m_Lock; null means the catalog threw.
        /// </summary>
        public TagGroup[]? GetAllTagGroups()
        {
            TagGroup[]? groups = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetAllTagGroups");
                groups = m_VideoCatalog.GetAllTagGroups();
            }
            catch (Exception ex)
            {
                LogString("GetAllTagGroups failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return groups;
        }
        /// <summary>
        /// Builds the result as a copy of src_tag's Name, Color and TagParentID with TagID -1
        /// before the permission check, then fills TagID from the catalog. A caught failure returns
        /// a tag with ID -1, while a permission failure throws instead. src_tag itself, not the
        /// copy, goes to the catalog.
        /// </summary>
        public Tag CreateVideoTag(Tag src_tag)
        {
            var ret = new Tag();
            ret.TagID = -1;
            ret.Name = src_tag.Name;
            ret.Color = src_tag.Color;
            ret.TagParentID = src_tag.TagParentID;

            CheckWritePermission("CreateVideoTag");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("CreateVideoTag");
                ret.TagID = m_VideoCatalog.CreateVideoTag(src_tag);
            }
            catch (Exception ex)
            {
                LogString("CreateVideoTag failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }

            return ret;
        }

        /// <summary>
        /// Takes an int tag ID, while the tag group and property methods use long.
        /// </summary>
        public void DeleteVideoTagFromCatalog(int TagID)
        {
            CheckWritePermission("DeleteVideoTagFromCatalog");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("DeleteVideoTagFromCatalog");
                m_VideoCatalog.DeleteVideoTagFromCatalog(TagID);
            }
            catch (Exception ex)
            {
                LogString("DeleteVideoTagFromCatalog failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// This is a separate call and lock hold from DeleteVideoTagFromCatalog, so running both in
        /// a row is not one atomic step.
        /// </summary>
        public void RemoveTagFromAllVideos(int TagID)
        {
            CheckWritePermission("RemoveTagFromAllVideos");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("RemoveTagFromAllVideos");
                m_VideoCatalog.RemoveTagFromAllVideos(TagID);
            }
            catch (Exception ex)
            {
                LogString("RemoveTagFromAllVideos failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }
        /// <summary>
        /// Works on thumbnail tags but holds m_Lock only, not m_ThumbnailLock.
        /// </summary>
        public void RemoveTagFromAllThumbnails(int TagID)
        {
            CheckWritePermission("RemoveTagFromAllThumbnails");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("RemoveTagFromAllThumbnails");
                m_VideoCatalog.RemoveTagFromAllThumbnails(TagID);
            }
            catch (Exception ex)
            {
                LogString("RemoveTagFromAllThumbnails failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Deletes a thumbnail tag under m_Lock; this is the one place in this group where finally
        /// is written out in block form.
        /// </summary>
        public void DeleteThumbTagFromCatalog(int TagID)
        {
            CheckWritePermission("DeleteThumbTagFromCatalog");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("DeleteThumbTagFromCatalog");
                m_VideoCatalog.DeleteThumbTagFromCatalog(TagID);
            }
            catch (Exception ex)
            {
                LogString("DeleteThumbTagFromCatalog failed:" + ex.Message);
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// A generic tag property setter; the property name is passed through unchecked.
        /// </summary>
        public void SetVideoTagProperty(long tag_id, string property_name, string value)
        {
            CheckWritePermission("SetVideoTagProperty");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetVideoTagProperty");
                m_VideoCatalog.SetVideoTagProperty(tag_id, property_name, value);
            }
            catch (Exception ex)
            {
                LogString("SetVideoTagProperty failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Mapping runs in its own try, unlike in SearchVideos, so a mapping failure is logged and
        /// the dictionary is still returned, possibly with only some entries rewritten.
        /// max_nof_items is passed through unchecked.
        /// </summary>
        public Dictionary<long, VideoFileEntry>? GetRandomVideoFileEntries(int max_nof_items)
        {
            Dictionary<long, VideoFileEntry>? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetRandomVideoFileEntries");
                ret = m_VideoCatalog.GetRandomVideoFileEntries(max_nof_items);
            }
            catch (Exception ex)
            {
                LogString("GetRandomVideoFileEntries failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }

            try
            {
                if (ret != null)
                {
                    if (IsServerMapped())
                    {
                        foreach (var item in ret)
                        {
                            MakeVideoServerPath(item.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogString("GetRandomVideoFileEntries failed server mapping:" + ex.Message);
            }


            return ret;
        }

        /// <summary>
        /// Takes a second VideoCatalog as the source. Because m_Lock is static, holding the write
        /// lock also excludes every other session's readers and writers while the source is being
        /// read.
        /// </summary>
        public void ImportActors(VideoCatalog source, long[] actor_ids)
        {
            CheckWritePermission("ImportActors");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("ImportActors");
                m_VideoCatalog.ImportActors(source, actor_ids);
            }
            catch (Exception ex)
            {
                LogString("ImportActors failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Returns from inside the try; null only after a caught exception.
        /// </summary>
        public Tag[]? GetAllActorTags()
        {
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetAllActorTags");
                Tag[] res = m_VideoCatalog.GetAllActorTags();
                return res;
            }
            catch (Exception ex)
            {
                LogString("GetAllActorTags failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return null;
        }

        /// <summary>
        /// Returns the tag instances attached to one actor, or null on failure.
        /// </summary>
        public TagInstance[]? GetActorTags(long actor_id)
        {
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetActorTags");
                return m_VideoCatalog.GetActorTags(actor_id);
            }
            catch (Exception ex)
            {
                LogString("GetActorTags failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return null;
        }
        /// <summary>
        /// A generic actor-tag property setter under the write lock.
        /// </summary>
        public void SetActorTagProperty(long tag_id, string property_name, string value)
        {
            CheckWritePermission("SetActorTagProperty");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetActorTagProperty");
                m_VideoCatalog.SetActorTagProperty(tag_id, property_name, value);
            }
            catch (Exception ex)
            {
                LogString("SetActorTagProperty failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Looks a tag up by text; -1 is returned when the catalog throws, and otherwise the
        /// catalog's value is returned.
        /// </summary>
        public int GetActorTagID(string tag_text)
        {
            int tag_id = -1;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetActorTagID");
                tag_id = m_VideoCatalog.GetActorTagID(tag_text);
            }
            catch (Exception ex)
            {
                LogString("GetActorTagID failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }

            return tag_id;
        }
        /// <summary>
        /// Follows the same pattern as CreateVideoTag: a copy with TagID -1 is prepared first and
        /// receives the catalog's ID, so -1 signals a caught failure.
        /// </summary>
        public Tag CreateActorTag(Tag src_tag)
        {
            var ret = new Tag();
            ret.TagID = -1;
            ret.Name = src_tag.Name;
            ret.Color = src_tag.Color;
            ret.TagParentID = src_tag.TagParentID;

            CheckWritePermission("CreateActorTag");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("CreateActorTag");
                ret.TagID = m_VideoCatalog.CreateActorTag(src_tag);
            }
            catch (Exception ex)
            {
                LogString("CreateActorTag failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }

            return ret;
        }

        /// <summary>
        /// skip_image_data is forwarded so that callers listing many actors can avoid image
        /// payloads; both name filters are passed through as given.
        /// </summary>
        public Actor[]? GetActors(string[] tag_filter, string surename_filter, string lastname_filter, bool skip_image_data)
        {
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetActors");
                Actor[]? ret = m_VideoCatalog.GetActors(tag_filter, surename_filter, lastname_filter, skip_image_data);
                return ret;

            }
            catch (Exception ex)
            {
                LogString("GetActors failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return null;
        }

        /// <summary>
        /// Free-text actor search under the read lock, with no image or path mapping afterwards.
        /// </summary>
        public Actor[]? SearchActorsFromString(string search_string)
        {
            Actor[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("SearchActorsFromString");
                ret = m_VideoCatalog.SearchActorsFromString(search_string);
            }
            catch (Exception ex)
            {
                LogString("SearchActorsFromString failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// Returns from inside the try; the trailing return runs only after a caught exception,
        /// when ret is still null.
        /// </summary>
        public Actor[]? SearchActors(ActorQuery actor_query, bool skip_image_data)
        {
            Actor[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("SearchActors");
                ret = m_VideoCatalog.SearchActors(actor_query, skip_image_data);
                return ret;

            }
            catch (Exception ex)
            {
                LogString("SearchActors failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }
        /// <summary>
        /// Returns the actors linked to one video, or null on failure.
        /// </summary>
        public Actor[]? GetActorsForVideo(long VideoID, bool skip_image_data)
        {
            Actor[]? actors = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetActorsForVideo");
                actors = m_VideoCatalog.GetActorsForVideo(VideoID, skip_image_data);
            }
            catch (Exception ex)
            {
                LogString("GetActorsForVideo failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return actors;
        }

        /// <summary>
        /// Returns the new actor ID as an int, or -1 when the catalog throws.
        /// </summary>
        public int AddActorToDB(Actor actor)
        {
            CheckWritePermission("AddActorToDB");
            int ret = -1;
            m_Lock.EnterWriteLock();
            try
            {
                LogString("AddActorToDB");
                ret = m_VideoCatalog.AddActorToDB(actor);
            }
            catch (Exception ex)
            {
                LogString("AddActorToDB failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
            return ret;
        }

        /// <summary>
        /// Saves the whole Actor object under the write lock; failures are logged only.
        /// </summary>
        public void UpdateActor(Actor actor)
        {
            CheckWritePermission("UpdateActor");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("UpdateActor");
                m_VideoCatalog.UpdateActor(actor);
            }
            catch (Exception ex)
            {
                LogString("UpdateActor failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Links an existing tag by ID; TagActor does the same from tag text.
        /// </summary>
        public void AddActorTag(long actor_id, long tag_id)
        {
            CheckWritePermission("AddActorTag");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("AddActorTag");
                m_VideoCatalog.AddActorTag(actor_id, tag_id);
            }
            catch (Exception ex)
            {
                LogString("AddActorTag failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Tags an actor from free text, and the catalog resolves the text.
        /// </summary>
        public void TagActor(long actor_id, string tag_text)
        {
            CheckWritePermission("TagActor");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("TagActor");
                m_VideoCatalog.TagActor(actor_id, tag_text);
            }
            catch (Exception ex)
            {
                LogString("TagActor failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Removes one actor image record by its ID under the write lock.
        /// </summary>
        public void RemoveActorCompanionImage(long companion_image_id)
        {
            CheckWritePermission("RemoveActorCompanionImage");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("RemoveActorCompanionImage");
                m_VideoCatalog.RemoveActorCompanionImage(companion_image_id);
            }
            catch (Exception ex)
            {
                LogString("RemoveActorCompanionImage failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Deletes an actor tag by ID; compare DeleteTaggedActors, which takes a tagged-actor ID.
        /// </summary>
        public void DeleteActorTag(long actor_tag_id)
        {
            CheckWritePermission("DeleteActorTag");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("DeleteActorTag");
                m_VideoCatalog.DeleteActorTag(actor_tag_id);
            }
            catch (Exception ex)
            {
                LogString("DeleteActorTag failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// The caller supplies server_path here; reads derive ServerPath through the actor mapping
        /// instead. Returns the new ID, or -1 on failure.
        /// </summary>
        public long AddActorCompanionImage(long actor_id, string path, string server_path)
        {
            CheckWritePermission("AddActorCompanionImage");
            long res = -1;
            m_Lock.EnterWriteLock();
            try
            {
                LogString("AddActorCompanionImage");
                res = m_VideoCatalog.AddActorCompanionImage(actor_id, path, server_path);
            }
            catch (Exception ex)
            {
                LogString("AddActorCompanionImage failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
            return res;
        }

        /// <summary>
        /// Takes an int ID while most actor operations take long; null on failure.
        /// </summary>
        public Actor? GetActor(int actor_id)
        {
            Actor? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetActor");
                ret = m_VideoCatalog.GetActor(actor_id);
            }
            catch (Exception ex)
            {
                LogString("GetActor failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// A caught failure also yields false, which looks the same as an actor that is not used.
        /// </summary>
        public bool IsActorUsed(int actor_id)
        {
            bool ret = false;
            m_Lock.EnterReadLock();
            try
            {
                LogString("IsActorUsed");
                ret = m_VideoCatalog.IsActorUsed(actor_id);
            }
            catch (Exception ex)
            {
                LogString("IsActorUsed failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }

            return ret;
        }

        /// <summary>
        /// Deletes by int ID; no IsActorUsed check is made here, and that is left to callers or the
        /// catalog.
        /// </summary>
        public void DeleteActor(int actor_id)
        {
            CheckWritePermission("DeleteActor");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("DeleteActor");
                m_VideoCatalog.DeleteActor(actor_id);
            }
            catch (Exception ex)
            {
                LogString("DeleteActor failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }
        /// <summary>
        /// Links an actor to a video under the write lock.
        /// </summary>
        public void AddActorToVideo(long video_id, long actor_id)
        {
            CheckWritePermission("AddActorToVideo");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("AddActorToVideo");
                m_VideoCatalog.AddActorToVideo(video_id, actor_id);
            }
            catch (Exception ex)
            {
                LogString("AddActorToVideo failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Unlinks an actor from a video under the write lock; failures are logged only.
        /// </summary>
        public void RemoveActorFromVideo(long video_id, long actor_id)
        {
            CheckWritePermission("RemoveActorFromVideo");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("RemoveActorFromVideo");
                m_VideoCatalog.RemoveActorFromVideo(video_id, actor_id);
            }
            catch (Exception ex)
            {
                LogString("RemoveActorFromVideo failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        #region Actor Face Recognition

        /// <summary>
        /// Always passes the constant 1.0 as the catalog call's fourth argument, which callers of
        /// this contract cannot set.
        /// </summary>
        public void SaveActorFaceEmbedding(long actorId, byte[] embeddingData, string sourceType)
        {
            CheckWritePermission("SaveActorFaceEmbedding");
            m_Lock.EnterWriteLock();
            try
            {
                LogString($"SaveActorFaceEmbedding for actor {actorId}");
                m_VideoCatalog.SaveActorFaceEmbedding(actorId, embeddingData, sourceType, 1.0);
            }
            catch (Exception ex)
            {
                LogString("SaveActorFaceEmbedding failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Returns the stored embedding bytes for one actor, or null on failure.
        /// </summary>
        public byte[]? GetActorFaceEmbedding(long actorId)
        {
            byte[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString($"GetActorFaceEmbedding for actor {actorId}");
                ret = m_VideoCatalog.GetActorFaceEmbedding(actorId);
            }
            catch (Exception ex)
            {
                LogString("GetActorFaceEmbedding failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// Copies ActorID, Embedding and SourceType into contract entries while still under the
        /// read lock. A failure gives an empty array, so this method never returns null despite its
        /// nullable type.
        /// </summary>
        public ActorFaceEmbeddingEntry[]? GetAllActorEmbeddings()
        {
            ActorFaceEmbeddingEntry[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetAllActorEmbeddings");
                var embeddings = m_VideoCatalog.GetAllActorEmbeddings();
                ret = embeddings.Select(e => new ActorFaceEmbeddingEntry
                {
                    ActorID = e.ActorID,
                    Embedding = e.Embedding,
                    SourceType = e.SourceType
                }).ToArray();
            }
            catch (Exception ex)
            {
                LogString("GetAllActorEmbeddings failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret ?? Array.Empty<ActorFaceEmbeddingEntry>();
        }

        /// <summary>
        /// skip and take go to the catalog unchecked; the result gets the same projection and
        /// empty-array fallback as GetAllActorEmbeddings.
        /// </summary>
        public ActorFaceEmbeddingEntry[]? GetActorEmbeddingsPage(int skip, int take)
        {
            ActorFaceEmbeddingEntry[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString($"GetActorEmbeddingsPage skip={skip} take={take}");
                var page = m_VideoCatalog.GetActorEmbeddingsPage(skip, take);
                ret = page.Select(e => new ActorFaceEmbeddingEntry
                {
                    ActorID = e.ActorID,
                    Embedding = e.Embedding,
                    SourceType = e.SourceType
                }).ToArray();
            }
            catch (Exception ex)
            {
                LogString("GetActorEmbeddingsPage failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret ?? Array.Empty<ActorFaceEmbeddingEntry>();
        }

        /// <summary>
        /// Removes an actor's embedding under the write lock.
        /// </summary>
        public void DeleteActorFaceEmbedding(long actorId)
        {
            CheckWritePermission("DeleteActorFaceEmbedding");
            m_Lock.EnterWriteLock();
            try
            {
                LogString($"DeleteActorFaceEmbedding for actor {actorId}");
                m_VideoCatalog.DeleteActorFaceEmbedding(actorId);
            }
            catch (Exception ex)
            {
                LogString("DeleteActorFaceEmbedding failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        public void AddVideoFaceDetection(long thumbnailId, int faceIndex, string boundingBox, byte[] embedding, long matchedActorId, double confidence)
        {
            CheckWritePermission("AddVideoFaceDetection");
            m_Lock.EnterWriteLock();
            try
            {
                LogString($"AddVideoFaceDetection thumbnail {thumbnailId} face {faceIndex}");
                // -1 is the contract's way to say no matched actor and becomes null for the
                // catalog; any other value, including 0, is passed on as an actor ID.
                long? actorId = matchedActorId != -1 ? matchedActorId : (long?)null;
                m_VideoCatalog.AddVideoFaceDetection(thumbnailId, faceIndex, boundingBox, embedding, actorId, confidence);
            }
            catch (Exception ex)
            {
                LogString("AddVideoFaceDetection failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Logs only on failure, and returns an empty array rather than null then.
        /// </summary>
        public VideoFaceDetectionDTO[]? GetFaceDetectionsForThumbnail(long thumbnailId)
        {
            VideoFaceDetectionDTO[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                ret = m_VideoCatalog.GetFaceDetectionsForThumbnail(thumbnailId);
            }
            catch (Exception ex)
            {
                LogString("GetFaceDetectionsForThumbnail failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret ?? Array.Empty<VideoFaceDetectionDTO>();
        }

        #endregion

        #region Scene Classification

        /// <summary>
        /// Writes one label row for a thumbnail under m_Lock, not m_ThumbnailLock; there is no
        /// entry log.
        /// </summary>
        public void SaveSceneClassification(long thumbnailId, string label, double confidence, string modelName, string classificationType, string boundingBox)
        {
            CheckWritePermission("SaveSceneClassification");
            m_Lock.EnterWriteLock();
            try
            {
                m_VideoCatalog.SaveSceneClassification(thumbnailId, label, confidence, modelName, classificationType, boundingBox);
            }
            catch (Exception ex)
            {
                LogString("SaveSceneClassification failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Keyed by vocabularyHash. The catch returns null itself, and finally releases the lock
        /// after the return value is fixed.
        /// </summary>
        public byte[]? GetTagStatistics(string vocabularyHash)
        {
            m_Lock.EnterReadLock();
            try
            {
                return m_VideoCatalog.GetTagStatistics(vocabularyHash);
            }
            catch (Exception ex)
            {
                LogString("GetTagStatistics failed:" + ex.Message);
                return null;
            }
            finally { m_Lock.ExitReadLock(); }
        }

        /// <summary>
        /// Reports success as true, and false when the catalog throws.
        /// </summary>
        public bool SaveTagStatistics(string modelName, string vocabularyHash, int tagCount, int frameCount, byte[] stats)
        {
            CheckWritePermission("SaveTagStatistics");
            m_Lock.EnterWriteLock();
            try
            {
                m_VideoCatalog.SaveTagStatistics(modelName, vocabularyHash, tagCount, frameCount, stats);
                return true;
            }
            catch (Exception ex)
            {
                LogString("SaveTagStatistics failed:" + ex.Message);
                return false;
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Each DTO's ThumbnailID comes from the argument; ID, Label, Confidence,
        /// ClassificationType and BoundingBox come from the row.
        /// </summary>
        public SceneClassificationEntryDTO[]? GetSceneClassifications(long thumbnailId)
        {
            SceneClassificationEntryDTO[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                var rows = m_VideoCatalog.GetSceneClassifications(thumbnailId);
                ret = rows.Select(r => new SceneClassificationEntryDTO
                {
                    ID = r.ID,
                    ThumbnailID = thumbnailId,
                    Label = r.Label,
                    Confidence = r.Confidence,
                    ClassificationType = r.ClassificationType,
                    BoundingBox = r.BoundingBox
                }).ToArray();
            }
            catch (Exception ex)
            {
                LogString("GetSceneClassifications failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret ?? Array.Empty<SceneClassificationEntryDTO>();
        }

        /// <summary>
        /// Only ThumbnailID, Label and Confidence are copied; ID, ClassificationType and
        /// BoundingBox keep their DTO defaults. Returns an empty array on failure.
        /// </summary>
        public SceneClassificationEntryDTO[]? GetSceneClassificationsForVideo(long videoId)
        {
            SceneClassificationEntryDTO[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                var rows = m_VideoCatalog.GetSceneClassificationsForVideo(videoId);
                ret = rows.Select(r => new SceneClassificationEntryDTO
                {
                    ThumbnailID = r.ThumbnailID,
                    Label = r.Label,
                    Confidence = r.Confidence
                }).ToArray();
            }
            catch (Exception ex)
            {
                LogString("GetSceneClassificationsForVideo failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret ?? Array.Empty<SceneClassificationEntryDTO>();
        }

        /// <summary>
        /// Clears all classification rows of one thumbnail under the write lock.
        /// </summary>
        public void DeleteSceneClassifications(long thumbnailId)
        {
            CheckWritePermission("DeleteSceneClassifications");
            m_Lock.EnterWriteLock();
            try
            {
                m_VideoCatalog.DeleteSceneClassifications(thumbnailId);
            }
            catch (Exception ex)
            {
                LogString("DeleteSceneClassifications failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// A caught failure returns false, the same as having no classifications.
        /// </summary>
        public bool HasSceneClassifications(long thumbnailId)
        {
            bool ret = false;
            m_Lock.EnterReadLock();
            try
            {
                ret = m_VideoCatalog.HasSceneClassifications(thumbnailId);
            }
            catch (Exception ex)
            {
                LogString("HasSceneClassifications failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        // ========== Trained (user-defined) scene tags ==========

        public long CreateTrainedTag(string name, string? parentLabel, string? modelId)
        {
            // Returns the new trained tag ID, or -1 when the catalog throws; parentLabel and
            // modelId may be null.
            CheckWritePermission("CreateTrainedTag");
            m_Lock.EnterWriteLock();
            try
            {
                return m_VideoCatalog.CreateTrainedTag(name, parentLabel, modelId);
            }
            catch (Exception ex)
            {
                LogString("CreateTrainedTag failed:" + ex.Message);
                return -1;
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        public TrainedTagDTO[]? GetTrainedTags()
        {
            m_Lock.EnterReadLock();
            try
            {
                var rows = m_VideoCatalog.GetTrainedTags();
                // Null thresholds are sent as -1, mirroring UpdateTrainedTag, which turns negative
                // values back into null. For example, a tag with no cosine threshold reads -1, and
                // writing that -1 back keeps it unset. NumSamples is exposed as ExampleCount.
                return rows.Select(t => new TrainedTagDTO
                {
                    ID = t.TrainedTagID,
                    Name = t.Name,
                    ParentLabel = t.ParentLabel,
                    Enabled = t.Enabled,
                    CosineThreshold = t.CosineThreshold ?? -1,
                    MarginThreshold = t.MarginThreshold ?? -1,
                    ModelId = t.ModelID,
                    ExampleCount = t.NumSamples
                }).ToArray();
            }
            catch (Exception ex)
            {
                LogString("GetTrainedTags failed:" + ex.Message);
                return Array.Empty<TrainedTagDTO>();
            }
            finally { m_Lock.ExitReadLock(); }
        }

        public bool UpdateTrainedTag(long trainedTagId, string name, string parentLabel, bool enabled, double cosineThreshold, double marginThreshold)
        {
            CheckWritePermission("UpdateTrainedTag");
            m_Lock.EnterWriteLock();
            try
            {
                // Any negative threshold, not only -1, becomes null; 0 is kept as a real
                // threshold.
                m_VideoCatalog.UpdateTrainedTag(trainedTagId, name, parentLabel, enabled,
                    cosineThreshold < 0 ? null : cosineThreshold,
                    marginThreshold < 0 ? null : marginThreshold);
                return true;
            }
            catch (Exception ex)
            {
                LogString("UpdateTrainedTag failed:" + ex.Message);
                return false;
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        public long AddTrainedTagExample(long trainedTagId, byte[] embedding, long sourceThumbnailId, string? sourceRect, string? sourceDescription)
        {
            CheckWritePermission("AddTrainedTagExample");
            m_Lock.EnterWriteLock();
            try
            {
                // A sourceThumbnailId below 0 becomes null, so 0 counts as a real thumbnail ID.
                // Returns the new example ID, or -1 when the catalog throws.
                return m_VideoCatalog.AddTrainedTagExample(trainedTagId, embedding,
                    sourceThumbnailId >= 0 ? sourceThumbnailId : null,
                    sourceRect, sourceDescription);
            }
            catch (Exception ex)
            {
                LogString("AddTrainedTagExample failed:" + ex.Message);
                return -1;
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        public TrainedTagExampleDTO[]? GetTrainedTagExamples(long trainedTagId)
        {
            m_Lock.EnterReadLock();
            try
            {
                var rows = m_VideoCatalog.GetTrainedTagExamples(trainedTagId);
                // Each DTO's TrainedTagID is the argument, not a row value; an empty array is
                // returned on failure.
                return rows.Select(e => new TrainedTagExampleDTO
                {
                    ID = e.ID,
                    TrainedTagID = trainedTagId,
                    Embedding = e.Embedding,
                    SourceThumbnailID = e.SourceThumbnailID,
                    SourceRect = e.SourceRect,
                    SourceDescription = e.SourceDescription
                }).ToArray();
            }
            catch (Exception ex)
            {
                LogString("GetTrainedTagExamples failed:" + ex.Message);
                return Array.Empty<TrainedTagExampleDTO>();
            }
            finally { m_Lock.ExitReadLock(); }
        }

        /// <summary>
        /// true means the catalog call returned without throwing, not that a row existed.
        /// </summary>
        public bool DeleteTrainedTagExample(long exampleId)
        {
            CheckWritePermission("DeleteTrainedTagExample");
            m_Lock.EnterWriteLock();
            try
            {
                m_VideoCatalog.DeleteTrainedTagExample(exampleId);
                return true;
            }
            catch (Exception ex)
            {
                LogString("DeleteTrainedTagExample failed:" + ex.Message);
                return false;
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Same convention as DeleteTrainedTagExample: false only when the catalog throws.
        /// </summary>
        public bool DeleteTrainedTag(long trainedTagId)
        {
            CheckWritePermission("DeleteTrainedTag");
            m_Lock.EnterWriteLock();
            try
            {
                m_VideoCatalog.DeleteTrainedTag(trainedTagId);
                return true;
            }
            catch (Exception ex)
            {
                LogString("DeleteTrainedTag failed:" + ex.Message);
                return false;
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Returns an empty array rather than null on failure.
        /// </summary>
        public string[]? GetDistinctSceneLabels()
        {
            string[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                ret = m_VideoCatalog.GetDistinctSceneLabels();
            }
            catch (Exception ex)
            {
                LogString("GetDistinctSceneLabels failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret ?? Array.Empty<string>();
        }

        /// <summary>
        /// label and minConfidence go to the catalog unchanged; an empty array is returned on
        /// failure.
        /// </summary>
        public long[]? SearchThumbnailIdsBySceneLabel(string label, double minConfidence)
        {
            long[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                ret = m_VideoCatalog.SearchThumbnailIdsBySceneLabel(label, minConfidence);
            }
            catch (Exception ex)
            {
                LogString("SearchThumbnailIdsBySceneLabel failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret ?? Array.Empty<long>();
        }

        /// <summary>
        /// Takes the permission check and the write lock even when the label already has a tag,
        /// because whether to create one is decided inside the catalog call. Returns -1 on failure.
        /// </summary>
        public long GetOrCreateSceneTag(string label, int keywordType)
        {
            CheckWritePermission("GetOrCreateSceneTag");
            long ret = -1;
            m_Lock.EnterWriteLock();
            try
            {
                ret = m_VideoCatalog.GetOrCreateSceneTag(label, keywordType);
            }
            catch (Exception ex)
            {
                LogString("GetOrCreateSceneTag failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
            return ret;
        }

        /// <summary>
        /// Stores a confidence with the video-tag link under m_Lock.
        /// </summary>
        public void TagVideoWithConfidence(long videoId, long tagId, double confidence)
        {
            CheckWritePermission("TagVideoWithConfidence");
            m_Lock.EnterWriteLock();
            try
            {
                m_VideoCatalog.TagVideoWithConfidence(videoId, tagId, confidence);
            }
            catch (Exception ex)
            {
                LogString("TagVideoWithConfidence failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Tags a thumbnail but holds only m_Lock, not m_ThumbnailLock.
        /// </summary>
        public void TagThumbnailWithConfidence(long thumbnailId, long tagId, double confidence)
        {
            CheckWritePermission("TagThumbnailWithConfidence");
            m_Lock.EnterWriteLock();
            try
            {
                m_VideoCatalog.TagThumbnailWithConfidence(thumbnailId, tagId, confidence);
            }
            catch (Exception ex)
            {
                LogString("TagThumbnailWithConfidence failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        #endregion


        /// <summary>
        /// Returns portrait bytes, or null on failure; no path mapping is applied.
        /// </summary>
        public byte[]? GetActorPortrait(long actor_id)
        {
            byte[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetActorPortrait");
                ret = m_VideoCatalog.GetActorPortrait(actor_id);
            }
            catch (Exception ex)
            {
                LogString("GetActorPortrait failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// Returns the actors that appear in any of the given videos, as decided by the catalog;
        /// null on failure.
        /// </summary>
        public Actor[]? GetCast(long[] video_list)
        {
            Actor[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetCast");
                ret = m_VideoCatalog.GetCast(video_list);
            }
            catch (Exception ex)
            {
                LogString("GetCast failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// Logs before taking the lock. Every returned image goes through MakeActorPhotoServerPath
        /// after the lock, with no IsServerMapped-style test, so ServerPath becomes null wherever
        /// the actor mapping cannot map it.
        /// </summary>
        public ActorCompanionImage[]? GetActorCompanionImages(long actor_id)
        {
            ActorCompanionImage[]? ret = null;
            LogString("GetActorCompanionImages");
            m_Lock.EnterReadLock();
            try
            {
                ret = m_VideoCatalog.GetActorCompanionImages(actor_id);
            }
            catch (Exception ex)
            {
                LogString("GetActorCompanionImage failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }

            if (ret != null)
            {
                foreach (var item in ret)
                {
                    MakeActorPhotoServerPath(item);
                }
            }
            return ret;
        }

        /// <summary>
        /// Takes a tagged-actor ID, unlike DeleteActorTag.
        /// </summary>
        public void DeleteTaggedActors(long tagged_actor_id)
        {
            CheckWritePermission("DeleteTaggedActors");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("DeleteTaggedActors");
                m_VideoCatalog.DeleteTaggedActors(tagged_actor_id);
            }
            catch (Exception ex)
            {
                LogString("DeleteTaggedActors failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Its log lines read "GetKeywordsForThumbs"; the read runs under m_Lock.
        /// </summary>
        public TagInstance[]? GetTagsForThumbs(long[] selected_thumbs)
        {

            TagInstance[]? res = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetKeywordsForThumbs");
                res = m_VideoCatalog.GetTagsForThumbs(selected_thumbs);
            }
            catch (Exception ex)
            {
                LogString("GetKeywordsForThumbs failed:" + ex.Message);
            }
            finally
            {
                m_Lock.ExitReadLock();
            }

            return res;
        }

        /// <summary>
        /// Takes a tag-instance ID; the entry log reads "RemoveKeywordFromThumbnails".
        /// </summary>
        public bool RemoveTagsFromThumbnails(long TagInstanceID)
        {
            CheckWritePermission("RemoveTagsFromThumbnails");
            bool ret = false;

            m_Lock.EnterWriteLock();
            try
            {
                LogString("RemoveKeywordFromThumbnails");
                ret = m_VideoCatalog.RemoveTagsFromThumbnails(TagInstanceID);
            }
            catch (Exception ex)
            {
                LogString("RemoveTagsFromThumbnails failed:" + ex.Message);
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }

            return ret;
        }

        /// <summary>
        /// Both this method and AddVideoThumbnail call the catalog's AddVideoThumbnail under
        /// m_ThumbnailLock; this one returns the row ID, or -1 on failure, and the other discards
        /// it.
        /// </summary>
        public long AddGetVideoThumbnail(ThumbnailEntry thumb_entry)
        {
            CheckWritePermission("AddGetVideoThumbnail");
            long row_id = -1;
            m_ThumbnailLock.EnterWriteLock();
            try
            {
                LogString("AddGetVideoThumbnail");
                row_id = m_VideoCatalog.AddVideoThumbnail(thumb_entry);
            }
            catch (Exception ex)
            {
                LogString("AddGetVideoThumbnail failed:" + ex.Message);
            }
            finally
            {
                m_ThumbnailLock.ExitWriteLock();
            }

            return row_id;
        }

        /// <summary>
        /// Same insert as AddGetVideoThumbnail with the row ID dropped.
        /// </summary>
        public void AddVideoThumbnail(ThumbnailEntry thumb_entry)
        {
            CheckWritePermission("AddVideoThumbnail");
            m_ThumbnailLock.EnterWriteLock();
            try
            {
                LogString("AddVideoThumbnail");
                m_VideoCatalog.AddVideoThumbnail(thumb_entry);
            }
            catch (Exception ex)
            {
                LogString("AddVideoThumbnail failed:" + ex.Message);
            }
            finally
            {
                m_ThumbnailLock.ExitWriteLock();
            }
        }

        public int TagThumbs(long[] thumb_list, string entered_keyword_string)
        {
            CheckWritePermission("TagThumbs");
            int ret = -1;
            // Takes m_Lock before m_ThumbnailLock and releases them in reverse order, because tags
            // live under m_Lock and thumbnails under m_ThumbnailLock. Code holding both must keep
            // this order.
            m_Lock.EnterWriteLock();
            m_ThumbnailLock.EnterWriteLock();
            try
            {
                LogString("TagThumbs");
                ret = m_VideoCatalog.TagThumbs(thumb_list, entered_keyword_string);
            }
            catch (Exception ex)
            {
                LogString("TagThumbs failed:" + ex.Message);
            }
            finally
            {
                m_ThumbnailLock.ExitWriteLock();
                m_Lock.ExitWriteLock();
            }

            return ret;
        }

        /// <summary>
        /// Reads image bytes under the thumbnail read lock; null on failure.
        /// </summary>
        public byte[]? GetThumbnailImageFromID(long thumb_id)
        {
            byte[]? ret = null;
            m_ThumbnailLock.EnterReadLock();
            try
            {
                LogString("GetThumbnailImageFromID");
                ret = m_VideoCatalog.GetThumbnailImageFromID(thumb_id);
            }
            catch (Exception ex)
            {
                LogString("GetThumbnailImageFromID failed:" + ex.Message);
            }
            finally
            {
                m_ThumbnailLock.ExitReadLock();
            }

            return ret;
        }

        /// <summary>
        /// Returns one thumbnail entry, or null if the catalog threw.
        /// </summary>
        public ThumbnailEntry? GetThumbnail(long thumbnail_id)
        {
            ThumbnailEntry? ret = null;
            m_ThumbnailLock.EnterReadLock();
            try
            {
                LogString("GetThumbnail");
                ret = m_VideoCatalog.GetThumbnail(thumbnail_id);
            }
            catch (Exception ex)
            {
                LogString("GetThumbnail failed:" + ex.Message);
            }
            finally
            {
                m_ThumbnailLock.ExitReadLock();
            }
            return ret;
        }

        /// <summary>
        /// Reads thumbnail tags under m_Lock, so it does not wait on thumbnail inserts.
        /// </summary>
        public Tag[]? GetAllThumbnailTags()
        {
            Tag[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetAllThumbnailTags");
                ret = m_VideoCatalog.GetAllThumbnailTags();
            }
            catch (Exception ex)
            {
                LogString("GetAllThumbnailTags failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// Holds only m_ThumbnailLock, so m_Lock readers, including thumbnail tag queries, can run
        /// during the delete.
        /// </summary>
        public void DeleteThumbnail(long thumb_id)
        {
            CheckWritePermission("DeleteThumbnail");
            m_ThumbnailLock.EnterWriteLock();
            try
            {
                LogString("DeleteThumbnail");
                m_VideoCatalog.DeleteThumbnail(thumb_id);
            }
            catch (Exception ex)
            {
                LogString("DeleteThumbnail failed:" + ex.Message);
            }
            finally
            {
                m_ThumbnailLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// include_image_data controls whether image bytes come back with the entries; returns null
        /// on failure.
        /// </summary>
        public Dictionary<long, ThumbnailEntry>? GetThumbnailsForVideo(long video_id, bool include_image_data)
        {
            Dictionary<long, ThumbnailEntry>? ret = null;
            m_ThumbnailLock.EnterReadLock();
            try
            {
                LogString("GetThumbnailsForVideo");
                ret = m_VideoCatalog.GetThumbnailsForVideo(video_id, include_image_data);
            }
            catch (Exception ex)
            {
                LogString("GetThumbnailsForVideo failed:" + ex.Message);
            }
            finally
            {
                m_ThumbnailLock.ExitReadLock();
            }
            return ret;
        }

        /// <summary>
        /// Returns IDs only, a lighter alternative to GetThumbnailsForVideo.
        /// </summary>
        public long[]? GetThumbnailsIDsForVideo(long video_id)
        {
            long[]? ret = null;
            m_ThumbnailLock.EnterReadLock();
            try
            {
                LogString("GetThumbnailsIDsForVideo");
                ret = m_VideoCatalog.GetThumbnailsIDsForVideo(video_id);
            }
            catch (Exception ex)
            {
                LogString("GetThumbnailsIDsForVideo failed:" + ex.Message);
            }
            finally
            {
                m_ThumbnailLock.ExitReadLock();
            }
            return ret;
        }

        /// <summary>
        /// Cover images are read under m_Lock, not the thumbnail lock.
        /// </summary>
        public CoverImage[]? GetAllCoverImages()
        {
            CoverImage[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetAllCoverImages");
                ret = m_VideoCatalog.GetAllCoverImages();
            }
            catch (Exception ex)
            {
                LogString("GetAllCoverImages failed:" + ex.Message);
            }
            finally
            {
                m_Lock.ExitReadLock();
            }
            return ret;
        }

        /// <summary>
        /// Despite the plural name it returns a single CoverImage, or null on failure; the failure
        /// log uses the singular name.
        /// </summary>
        public CoverImage? GetCoverImagesForVideo(long video_id)
        {
            CoverImage? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetCoverImagesForVideo");
                ret = m_VideoCatalog.GetCoverImagesForVideo(video_id);
            }
            catch (Exception ex)
            {
                LogString("GetCoverImageForVideo failed:" + ex.Message);
            }
            finally
            {
                m_Lock.ExitReadLock();
            }
            return ret;
        }

        /// <summary>
        /// The caller supplies the server path. Returns the new ID, or -1; the failure log reads
        /// "AdCompanionImage failed".
        /// </summary>
        public long AddCompanionImage(long video_file_id, string image_path, string image_server_path)
        {
            CheckWritePermission("AddCompanionImage");
            long ret = -1;
            m_Lock.EnterWriteLock();
            try
            {
                LogString("AddCompanionImage");
                ret = m_VideoCatalog.AddCompanionImage(video_file_id, image_path, image_server_path);
            }
            catch (Exception ex)
            {
                LogString("AdCompanionImage failed:" + ex.Message);
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
            return ret;
        }

        /// <summary>
        /// Adds several image paths at once with no server paths and no returned IDs.
        /// </summary>
        public void AddCompanionImages(long video_file_id, string[] image_paths)
        {
            CheckWritePermission("AddCompanionImages");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("AddCompanionImages");
                m_VideoCatalog.AddCompanionImages(video_file_id, image_paths);
            }
            catch (Exception ex)
            {
                LogString("AdCompanionImages failed:" + ex.Message);
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes one video companion image record by ID under the write lock.
        /// </summary>
        public void RemoveVideoCompanionImage(long companion_image_id)
        {
            CheckWritePermission("RemoveVideoCompanionImage");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("RemoveVideoCompanionImage");
                m_VideoCatalog.RemoveVideoCompanionImage(companion_image_id);
            }
            catch (Exception ex)
            {
                LogString("RemoveVideoCompanionImage failed:" + ex.Message);
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// escaped_path is passed through as given, so the caller must supply whatever escaping the
        /// catalog's lookup expects. Returns -1 on failure.
        /// </summary>
        public long GetCompanionImageID(long VideoFileID, string escaped_path)
        {
            long ret = -1;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetCompanionImageID");
                ret = m_VideoCatalog.GetCompanionImageID(VideoFileID, escaped_path);
            }
            catch (Exception ex)
            {
                LogString("GetCompanionImageID failed:" + ex.Message);
            }
            finally
            {
                m_Lock.ExitReadLock();
            }
            return ret;
        }
        /// <summary>
        /// A generic property setter that also catches and logs, unlike SetImageFileServerPath,
        /// which calls the same catalog method with the name ServerPath.
        /// </summary>
        public void SetCompanionImageProperty(long image_id, string property_name, string value)
        {
            CheckWritePermission("SetCompanionImageProperty");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetCompanionImageProperty");
                m_VideoCatalog.SetCompanionImageProperty(image_id, property_name, value);
            }
            catch (Exception ex)
            {
                LogString("SetCompanionImageProperty failed:" + ex.Message);
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Reverse lookup from an image path to its video; -1 on failure.
        /// </summary>
        public long GetVideoFileIDForCompanionImage(string path)
        {
            long ret = -1;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetVideoFileIDForCompanionImage");
                ret = m_VideoCatalog.GetVideoFileIDForCompanionImage(path);
            }
            catch (Exception ex)
            {
                LogString("GetVideoFileIDForCompanionImage failed:" + ex.Message);
            }
            finally
            {
                m_Lock.ExitReadLock();
            }
            return ret;
        }

        /// <summary>
        /// Front and back covers are set together in one write-lock hold.
        /// </summary>
        public void SetCoverImages(long video_file_id, long front_cover_id, long back_cover_id)
        {
            CheckWritePermission("SetCoverImages");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetCoverImages");
                m_VideoCatalog.SetCoverImages(video_file_id, front_cover_id, back_cover_id);
            }
            catch (Exception ex)
            {
                LogString("SetCoverImages failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// false covers both a catalog that reports no update and an exception.
        /// </summary>
        public bool UpdateCompanionImagePath(string Source_path, string Destination_path)
        {
            CheckWritePermission("UpdateCompanionImagePath");
            bool ret = false;
            m_Lock.EnterWriteLock();
            try
            {
                LogString("UpdateCompanionImagePath");
                ret = m_VideoCatalog.UpdateCompanionImagePath(Source_path, Destination_path);
            }
            catch (Exception ex)
            {
                LogString("UpdateCompanionImagePath failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }

            return ret;
        }

        /// <summary>
        /// Sets the local path by image ID; a stored ServerPath is not changed here.
        /// </summary>
        public void SetCompanionImagePath(long image_id, string new_path)
        {
            CheckWritePermission("SetCompanionImagePath");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetCompanionImagePath");
                m_VideoCatalog.SetCompanionImagePath(image_id, new_path);
            }
            catch (Exception ex)
            {
                LogString("SetCompanionImagePath failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Maps through the photo mapping with no shared-root test, unlike GetVideoCompanionImages;
        /// with no photo mapping, ServerPath becomes null.
        /// </summary>
        public VideoCompanionImage? GetVideoCompanionImage(long image_id)
        {
            VideoCompanionImage? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetVideoCompanionImage");
                ret = m_VideoCatalog.GetVideoCompanionImage(image_id);
            }
            catch (Exception ex)
            {
                LogString("GetVideoCompanionImage failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }

            if (ret != null)
                MakePhotoServerPath(ret);
            return ret;
        }

        /// <summary>
        /// Rewrites paths only when a photo shared root is set, and otherwise returns the stored
        /// ServerPath values unchanged. A mapping exception is not caught here.
        /// </summary>
        public VideoCompanionImage[]? GetVideoCompanionImages(long video_id)
        {
            VideoCompanionImage[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetVideoCompanionImages");
                ret = m_VideoCatalog.GetVideoCompanionImages(video_id);
            }
            catch (Exception ex)
            {
                LogString("GetVideoCompanionImages failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }

            if (ret != null && m_PhotoServerMapping.m_SharedRoot != null)
            {
                foreach (var item in ret)
                {
                    MakePhotoServerPath(item);
                }
            }
            return ret;
        }

        /// <summary>
        /// limit and random are passed through. Mapping runs in its own try, so a failure partway
        /// leaves some entries rewritten and the rest as stored.
        /// </summary>
        public VideoCompanionImage[]? GetAllVideoCompanionImages(int limit, bool random)
        {
            VideoCompanionImage[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetAllVideoCompanionImages");
                ret = m_VideoCatalog.GetAllVideoCompanionImages(limit, random);
            }
            catch (Exception ex)
            {
                LogString("GetAllVideoCompanionImages failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }

            try
            {
                if (ret != null && m_PhotoServerMapping.m_SharedRoot != null)
                {
                    foreach (var item in ret)
                    {
                        MakePhotoServerPath(item);
                    }
                }
            }
            catch (Exception ex)
            {
                LogString("GetAllVideoCompanionImages path mapping failed:" + ex.Message);
            }

            return ret;
        }
        /// <summary>
        /// Identifies the image by file path; compare RemoveImageFile, which takes IDs.
        /// </summary>
        public void DeleteImageCompanionFile(string file_path)
        {
            CheckWritePermission("DeleteImageCompanionFile");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("DeleteImageCompanionFile");
                m_VideoCatalog.DeleteImageCompanionFile(file_path);
            }
            catch (Exception ex)
            {
                LogString("DeleteImageCompanionFile failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }
        /// <summary>
        /// Takes both the video ID and the image ID, so the catalog knows which video link to drop.
        /// </summary>
        public void RemoveImageFile(long video_id, long image_id)
        {
            CheckWritePermission("RemoveImageFile");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("RemoveImageFile");
                m_VideoCatalog.RemoveImageFile(video_id, image_id);
            }
            catch (Exception ex)
            {
                LogString("RemoveImageFile failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Returns the new archive ID as an int, or -1 on failure.
        /// </summary>
        public int CreateArchiveMedia(string title, string description, string device_identifier, string device_root)
        {
            CheckWritePermission("CreateArchiveMedia");
            int ret = -1;
            m_Lock.EnterWriteLock();
            try
            {
                LogString("CreateArchiveMedia");
                ret = m_VideoCatalog.CreateArchiveMedia(title, description, device_identifier, device_root);
            }
            catch (Exception ex)
            {
                LogString("CreateArchiveMedia failed:" + ex.Message);
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
            return ret;
        }

        /// <summary>
        /// Its log lines read "DeleteArchiveMedia".
        /// </summary>
        public void DeleteArchive(int archive_id)
        {
            CheckWritePermission("DeleteArchive");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("DeleteArchiveMedia");
                m_VideoCatalog.DeleteArchive(archive_id);
            }
            catch (Exception ex)
            {
                LogString("DeleteArchiveMedia failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// The first parameter, despite its m_ prefix, is the archive ID to update.
        /// </summary>
        public void UpdateArchiveMedia(int m_SelectedArchiveID, string title, string description, string device_identifier, string device_root)
        {
            CheckWritePermission("UpdateArchiveMedia");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("UpdateArchiveMedia");
                m_VideoCatalog.UpdateArchiveMedia(m_SelectedArchiveID, title, description, device_identifier, device_root);
            }
            catch (Exception ex)
            {
                LogString("UpdateArchiveMedia failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Returns one archive, or null if the catalog threw.
        /// </summary>
        public Archive? GetArchive(int archive_id)
        {
            Archive? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetArchive");
                ret = m_VideoCatalog.GetArchive(archive_id);
            }
            catch (Exception ex)
            {
                LogString("GetArchive failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// Returns all archives under the read lock; null on failure.
        /// </summary>
        public Archive[]? GetArchives()
        {
            Archive[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetArchives");
                ret = m_VideoCatalog.GetArchives();
            }
            catch (Exception ex)
            {
                LogString("GetArchives failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// Returns the int IDs of the archives holding a video; null on failure.
        /// </summary>
        public int[]? GetArchivesForVideo(long video_id)
        {
            int[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetArchivesForVideo");
                ret = m_VideoCatalog.GetArchivesForVideo(video_id);
            }
            catch (Exception ex)
            {
                LogString("GetArchivesForVideo failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// Records that a video is on an archive under the write lock.
        /// </summary>
        public void ArchiveVideo(long video_id, int archive_id)
        {
            CheckWritePermission("ArchiveVideo");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("ArchiveVideo");
                m_VideoCatalog.ArchiveVideo(video_id, archive_id);
            }
            catch (Exception ex)
            {
                LogString("ArchiveVideo failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Returns tag names as plain strings; null on failure.
        /// </summary>
        public string[]? GetAllTagNames()
        {
            string[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetAllTagNames");
                ret = m_VideoCatalog.GetAllTagNames();
            }
            catch (Exception ex)
            {
                LogString("GetAllTagNames failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// Returns the genre list, or null if the catalog threw.
        /// </summary>
        public VideoGenre[]? GetGenres()
        {
            VideoGenre[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetGenres");
                ret = m_VideoCatalog.GetGenres();
            }
            catch (Exception ex)
            {
                LogString("GetGenres failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// Renames by title from one value to another; failures are logged only.
        /// </summary>
        public void RenameGenre(string from, string to)
        {
            CheckWritePermission("RenameGenre");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("RenameGenre");
                m_VideoCatalog.RenameGenre(from, to);
            }
            catch (Exception ex)
            {
                LogString("RenameGenre failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }
        /// <summary>
        /// 0 is returned on failure, which cannot be told apart from an empty catalog.
        /// </summary>
        public long GetNofVideos()
        {
            long ret = 0;

            m_Lock.EnterReadLock();
            try
            {
                LogString("GetNofVideos");
                ret = m_VideoCatalog.GetNofVideos();
            }
            catch (Exception ex)
            {
                LogString("GetNofVideos() : " + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }

            return ret;
        }

        /// <summary>
        /// Like GetNofVideos, this yields 0 on failure.
        /// </summary>
        public long GetNofActors()
        {
            long n_actors = 0;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetNofActors");
                n_actors = m_VideoCatalog.GetNofActors();
            }
            catch (Exception ex)
            {
                LogString("GetNofActors failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return n_actors;
        }
        /// <summary>
        /// 0 on failure, the same value as having no companion images.
        /// </summary>
        public long GetNofCompanionImages()
        {
            long n_images = 0;
            try
            {
                m_Lock.EnterReadLock();
                LogString("GetNofCompanionImages");
                n_images = m_VideoCatalog.GetNofCompanionImages();
            }
            catch (Exception ex)
            {
                LogString("GetNofCompanionImages failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return n_images;
        }
        /// <summary>
        /// Counts the uses of one video tag; 0 both for unused tags and on failure.
        /// </summary>
        public long GetVideoTagUse(int tag_id)
        {
            long n = 0;
            try
            {
                m_Lock.EnterReadLock();
                LogString("GetVideoTagUse");
                n = m_VideoCatalog.GetVideoTagUse(tag_id);
            }
            catch (Exception ex)
            {
                LogString("GetVideoTagUse failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }

            return n;
        }

        /// <summary>
        /// Counts the uses of one actor tag; 0 on failure.
        /// </summary>
        public long GetActorTagUse(int tag_id)
        {
            long n = 0;
            try
            {
                m_Lock.EnterReadLock();
                LogString("GetActorTagUse");
                n = m_VideoCatalog.GetActorTagUse(tag_id);
            }
            catch (Exception ex)
            {
                LogString("GetActorTagUse failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }

            return n;
        }

        /// <summary>
        /// Counts thumbnail tag uses under m_Lock; 0 on failure.
        /// </summary>
        public long GetThumbTagUse(int tag_id)
        {
            long n = 0;
            try
            {
                m_Lock.EnterReadLock();
                LogString("GetThumbTagUse");
                n = m_VideoCatalog.GetThumbTagUse(tag_id);
            }
            catch (Exception ex)
            {
                LogString("GetThumbTagUse failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }

            return n;
        }

        /// <summary>
        /// Returns an empty string when the catalog throws; for a missing key, the catalog's own
        /// value passes through.
        /// </summary>
        public string GetSetting(string key)
        {
            string val = "";

            m_Lock.EnterReadLock();
            try
            {
                LogString("GetSetting");
                val = m_VideoCatalog.GetSetting(key);
            }
            catch (Exception ex)
            {
                LogString("GetSetting:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }

            return val;
        }

        /// <summary>
        /// Settings are written under the same write lock as all catalog data.
        /// </summary>
        public void SetSetting(string key, string value)
        {
            CheckWritePermission("SetSetting");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetSetting");
                m_VideoCatalog.SetSetting(key, value);
            }
            catch (Exception ex)
            {
                LogString("SetSetting failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Returns the videos in a bin without any server-path rewriting, unlike SearchVideos.
        /// </summary>
        public VideoFileEntry[]? GetVideosInBin(long bin_id)
        {
            VideoFileEntry[]? ret = null;

            m_Lock.EnterReadLock();
            try
            {
                LogString("GetVideosInBin");
                ret = m_VideoCatalog.GetVideosInBin(bin_id);
            }
            catch (Exception ex)
            {
                LogString("GetVideosInBin failed:" + ex.Message);
            }
            finally
            {
                m_Lock.ExitReadLock();
            }

            return ret;
        }

        /// <summary>
        /// Returns the child bins of a bin; null on failure.
        /// </summary>
        public Bin[]? GetBinsInBin(long bin_id)
        {
            Bin[]? ret = null;

            m_Lock.EnterReadLock();
            try
            {
                LogString("GetBinsInBin");
                ret = m_VideoCatalog.GetBinsInBin(bin_id);
            }
            catch (Exception ex)
            {
                LogString("GetBinInBin failed:" + ex.Message);
            }
            finally
            {
                m_Lock.ExitReadLock();
            }

            return ret;
        }
        /// <summary>
        /// The argument order is video first, then bin; RemoveVideoFromBin takes the bin first.
        /// </summary>
        public void AddVideoToBin(long video_id, long bin_to_add_to)
        {
            CheckWritePermission("AddVideoToBin");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("AddVideoToBin");
                m_VideoCatalog.AddVideoToBin(video_id, bin_to_add_to);
            }
            catch (Exception ex)
            {
                LogString("AddVideoToBin failed:" + ex.Message);
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// The bin comes first here, the reverse of AddVideoToBin; the failure log reads
        /// "RemoveVideosFromBin".
        /// </summary>
        public void RemoveVideoFromBin(long bin_to_remove_from, long video_to_remove)
        {
            CheckWritePermission("RemoveVideoFromBin");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("RemoveVideoFromBin");
                m_VideoCatalog.RemoveVideoFromBin(bin_to_remove_from, video_to_remove);
            }
            catch (Exception ex)
            {
                LogString("RemoveVideosFromBin failed:" + ex.Message);
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes a bin by ID; what happens to its videos and child bins is left to the catalog.
        /// </summary>
        public void RemoveBin(long bin_to_remove)
        {
            CheckWritePermission("RemoveBin");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("RemoveBin");
                m_VideoCatalog.RemoveBin(bin_to_remove);
            }
            catch (Exception ex)
            {
                LogString("RemoveBin failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }

        }

        /// <summary>
        /// query is stored with the bin for smart bins and color is a packed uint. Returns the
        /// created Bin, or null on failure.
        /// </summary>
        public Bin? CreateBin(string label, long parent_bin, uint color, VideoQuery query)
        {
            CheckWritePermission("CreateBin");
            Bin? res = null;
            m_Lock.EnterWriteLock();
            try
            {
                LogString("CreateBin");
                res = m_VideoCatalog.CreateBin(label, parent_bin, color, query);
            }
            catch (Exception ex)
            {
                LogString("CreateBin failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
            return res;
        }
        /// <summary>
        /// A generic bin property setter under the write lock.
        /// </summary>
        public void SetBinProperty(long bin_id, string property_name, string value)
        {
            CheckWritePermission("SetBinProperty");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetBinProperty");
                m_VideoCatalog.SetBinProperty(bin_id, property_name, value);
            }
            catch (Exception ex)
            {
                LogString("SetBinProperty failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }
        /// <summary>
        /// Replaces a bin's stored query under the write lock.
        /// </summary>
        public void SetBinQuery(long bin_id, VideoQuery smart_bin_query)
        {
            CheckWritePermission("SetBinQuery");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetBinQuery");
                m_VideoCatalog.SetBinQuery(bin_id, smart_bin_query);
            }
            catch (Exception ex)
            {
                LogString("SetBinQuery failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Returns the stored query, or null on failure.
        /// </summary>
        public VideoQuery? GetBinQuery(long bin_id)
        {
            VideoQuery? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetBinQuery");
                ret = m_VideoCatalog.GetBinQuery(bin_id);
            }
            catch (Exception ex)
            {
                LogString("GetBinQuery failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// Returns every bin under the read lock; null on failure.
        /// </summary>
        public Bin[]? GetAllBins()
        {
            Bin[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetAllBins");
                ret = m_VideoCatalog.GetAllBins();
            }
            catch (Exception ex)
            {
                LogString("GetAllBins failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// Accepts a null clip and passes it on. Returns the catalog's int, or -1 on failure.
        /// </summary>
        public int SetVideoClip(VideoClip? clip)
        {
            CheckWritePermission("SetVideoClip");
            int ret = -1;
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetVideoClip");
                ret = m_VideoCatalog.SetVideoClip(clip);
            }
            catch (Exception ex)
            {
                LogString("SetVideoClip:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }

            return ret;
        }

        /// <summary>
        /// Returns null when the catalog throws, even though the declared return type is not
        /// nullable.
        /// </summary>
        public VideoClip GetVideoClip(int clip_id)
        {
            VideoClip? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetVideoClip");
                ret = m_VideoCatalog.GetVideoClip(clip_id);
            }
            catch (Exception ex)
            {
                LogString("GetVideoClip failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// Deletes a clip by ID; playlist slots that refer to it are left to the catalog.
        /// </summary>
        public void DeleteVideoClip(int clip_id)
        {
            CheckWritePermission("DeleteVideoClip");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("DeleteVideoClip");
                m_VideoCatalog.DeleteVideoClip(clip_id);
            }
            catch (Exception ex)
            {
                LogString("DeleteVideoClip failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Returns the new playlist ID, or -1 on failure.
        /// </summary>
        public long CreateVideoPlaylist(string name)
        {
            CheckWritePermission("CreateVideoPlaylist");
            long ret = -1;
            m_Lock.EnterWriteLock();
            try
            {
                LogString("CreateVideoPlaylist");
                ret = m_VideoCatalog.CreateVideoPlaylist(name);
            }
            catch (Exception ex)
            {
                LogString("CreateVideoPlaylist failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }

            return ret;
        }

        /// <summary>
        /// Returns all playlists under the read lock; null on failure.
        /// </summary>
        public VideoPlaylist[]? GetAllVideoPlaylists()
        {
            VideoPlaylist[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetAllVideoPlaylists");
                ret = m_VideoCatalog.GetAllVideoPlaylists();
            }
            catch (Exception ex)
            {
                LogString("GetAllVideoPlaylists failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// Deletes a playlist by ID under the write lock.
        /// </summary>
        public void DeletePlaylist(long playlist_id)
        {
            CheckWritePermission("DeletePlaylist");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("DeletePlaylist");
                m_VideoCatalog.DeletePlaylist(playlist_id);
            }
            catch (Exception ex)
            {
                LogString("DeletePlaylist failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Places a clip at a numbered slot; index is passed through unchecked.
        /// </summary>
        public void SetClipToPlaylist(long playlist_id, int index, int clip_id)
        {
            CheckWritePermission("SetClipToPlaylist");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetClipToPlaylist");
                m_VideoCatalog.SetClipToPlaylist(playlist_id, index, clip_id);
            }
            catch (Exception ex)
            {
                LogString("SetClipToPlaylist failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Returns the clip at a slot, or null on failure.
        /// </summary>
        public VideoClip? GetPlaylistClip(long playlist_id, int index)
        {
            VideoClip? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetPlaylistClip");
                ret = m_VideoCatalog.GetPlaylistClip(playlist_id, index);
            }
            catch (Exception ex)
            {
                LogString("GetPlaylistClip failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }

            return ret;
        }

        /// <summary>
        /// Clears a numbered slot under the write lock.
        /// </summary>
        public void RemovePlaylistClip(long playlist_id, int index)
        {
            CheckWritePermission("RemovePlaylistClip");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("RemovePlaylistClip");
                m_VideoCatalog.RemovePlaylistClip(playlist_id, index);
            }
            catch (Exception ex)
            {
                LogString("RemovePlaylistClip failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Returns the clip IDs of a playlist; the failure log reads "GetPlaylistClips failed".
        /// </summary>
        public int[]? GetPlaylistClipIDs(long playlist_id)
        {
            int[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetPlaylistClipIDs");
                ret = m_VideoCatalog.GetPlaylistClipIDs(playlist_id);
            }
            catch (Exception ex)
            {
                LogString("GetPlaylistClips failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// Returns the catalog's subtitle ID, or -1 on failure. The failure log reads
        /// "SetVideoClip:", not this method's name.
        /// </summary>
        public long SetSubtitle(Subtitle subtitle)
        {
            CheckWritePermission("SetSubtitle");
            long ret = -1;
            m_Lock.EnterWriteLock();
            try
            {
                LogString("SetSubtitle");
                ret = m_VideoCatalog.SetSubtitle(subtitle);
            }
            catch (Exception ex)
            {
                LogString("SetVideoClip:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }

            return ret;
        }

        /// <summary>
        /// Returns null when the catalog throws, even though the declared return type is not
        /// nullable.
        /// </summary>
        public Subtitle GetSubtitle(long subtitle_id)
        {
            Subtitle? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetSubtitle");
                ret = m_VideoCatalog.GetSubtitle(subtitle_id);
            }
            catch (Exception ex)
            {
                LogString("GetSubtitle failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// Returns every subtitle of a video, or null on failure.
        /// </summary>
        public Subtitle[]? GetAllSubtitles(long video_id)
        {
            Subtitle[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("GetAllSubtitles");
                ret = m_VideoCatalog.GetAllSubtitles(video_id);
            }
            catch (Exception ex)
            {
                LogString("GetAllSubtitles failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }

        /// <summary>
        /// Removes one subtitle by ID under the write lock.
        /// </summary>
        public void RemoveSubtitle(long subtitle_id)
        {
            CheckWritePermission("RemoveSubtitle");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("RemoveSubtitle");
                m_VideoCatalog.RemoveSubtitle(subtitle_id);
            }
            catch (Exception ex)
            {
                LogString("RemoveSubtitle failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Removes all subtitles of one video in a single write-lock hold; the log lines read
        /// "RemoveSubtitleFromVideo".
        /// </summary>
        public void RemoveSubtitlesFromVideo(long video_id)
        {
            CheckWritePermission("RemoveSubtitlesFromVideo");
            m_Lock.EnterWriteLock();
            try
            {
                LogString("RemoveSubtitleFromVideo");
                m_VideoCatalog.RemoveSubtitlesFromVideo(video_id);
            }
            catch (Exception ex)
            {
                LogString("RemoveSubtitleFromVideo failed:" + ex.Message);
            }
            finally { m_Lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Searches subtitle text within one video; returns null rather than an empty array on
        /// failure.
        /// </summary>
        public long[]? SearchSubtitlesFromString(string search_string, long video_id)
        {
            long[]? ret = null;
            m_Lock.EnterReadLock();
            try
            {
                LogString("SearchSubtitlesFromString");
                ret = m_VideoCatalog.SearchSubtitlesFromString(search_string, video_id);
            }
            catch (Exception ex)
            {
                LogString("SearchSubtitlesFromString failed:" + ex.Message);
            }
            finally { m_Lock.ExitReadLock(); }
            return ret;
        }
    }
}
