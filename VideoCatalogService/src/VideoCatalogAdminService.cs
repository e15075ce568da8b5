/*
 * Two CoreWCF services sit on top of catalog objects held by VideoCatalogInstanceManager. The
 * per-session admin service binds to the default catalog instance when it is created. It
 * serializes its calls by locking the catalog object and forwards connect, maintenance, backup,
 * recover and restore requests. Failures become FaultExceptions or sentinel return values. Connect
 * and Disconnect on the default instance set and clear the shared CatalogFilePath, which most
 * maintenance calls check first. The per-call upload service streams client chunks into files in a
 * static upload folder, keyed by upload id, and registers each file in a static list. The Accept
 * methods later claim an entry and move its file under the photo or video root, recording the
 * final path as ServerPath. SetUploadFolder must run, through the admin service, before UploadFile
 * accepts anything.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using CoreWCF;
using CoreWCF.Channels;

namespace VideoCatalogService
{
    /// <summary>
    /// PerSession keeps one instance, and so one active catalog handle, for each client session.
    /// Single concurrency serializes calls within that instance, while locking m_VideoCatalog
    /// serializes sessions that share the same catalog object.
    /// </summary>
    [GlobalErrorBehavior(typeof(GlobalErrorHandler))]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    public class VideoCatalogAdminService : IVideoCatalogAdminService
    {
        /// <summary>
        /// This is the catalog for the active instance handle. It is also the lock target in most
        /// methods, so any session bound to the same object waits on the same monitor.
        /// </summary>
        private VideoCatalog m_VideoCatalog = null;
        /// <summary>
        /// This handle comes from VideoCatalogInstanceManager. Comparing it with the default handle
        /// decides whether Connect and Disconnect touch the shared CatalogFilePath.
        /// </summary>
        private long m_InstanceID = 0;
  
        public VideoCatalogAdminService()
        {
            Console.WriteLine("VideoCatalogAdminService() constructor called");
            // GetOrCreateDefaultInstance returns the handle of the default instance, creating that
            // instance when none exists yet.
            m_InstanceID = VideoCatalogInstanceManager.GetOrCreateDefaultInstance();
            m_VideoCatalog = VideoCatalogInstanceManager.GetVideoCatalog(m_InstanceID);
            Console.WriteLine($"Using shared VideoCatalog instance: {m_InstanceID}");
            Console.WriteLine("VideoCatalogAdminService() constructor completed");
        }

        public string Ping()
        {
            Console.WriteLine("VideoCatalogAdminService.Ping() called");
            return "PONG from VideoCatalogAdminService";
        }

        /// <summary>
        /// Creates a new catalog instance and switches this session to it. Connect on the new
        /// instance will not record CatalogFilePath, because its handle differs from the default
        /// one.
        /// </summary>
        public long NewCatalogInstance()
        {
            m_InstanceID = VideoCatalogInstanceManager.CreateVideoCatalog();
            m_VideoCatalog = VideoCatalogInstanceManager.GetVideoCatalog(m_InstanceID);
            return m_InstanceID;
        }

        public long GetActiveCatalogInstance()
        {
            return m_InstanceID;
        }

        public void SetActiveCatalogInstance(long handle)
        {
            // The handle goes straight to GetVideoCatalog, and the object returned becomes the
            // lock target for every later call in this session.
            m_InstanceID = handle;
            m_VideoCatalog = VideoCatalogInstanceManager.GetVideoCatalog(m_InstanceID);
        }

        /// <summary>
        /// Returns false when this instance is already connected, when the catalog's Connect fails,
        /// or when an exception is caught and logged. After a successful connect on the default
        /// instance, the path is published for the guards in Vacuum, StartOptimize, StartRecover,
        /// RecoverCatalog and Restore.
        /// </summary>
        public bool Connect( string catalog_file, string password)
        {
            Console.WriteLine("VideoCatalogAdminService.Connect() called with: " + catalog_file);
            bool rc = false;
            
            try
            {
                Console.WriteLine("Attempting to lock m_VideoCatalog");
                lock( m_VideoCatalog )
                {
                    Console.WriteLine("Lock acquired");
                        //First test if database is connected on this instance
                        if( m_VideoCatalog.IsConnected )
                        {
                            LogString("Already connected on this instance, please disconnect before connecting to a new source");
                            return false;
                        }

                        Console.WriteLine("Calling m_VideoCatalog.Connect()");
                        rc = m_VideoCatalog.Connect(catalog_file, password);
                        Console.WriteLine($"m_VideoCatalog.Connect() returned: {rc}");
                        
                        // Only the default instance publishes its file path. Other instances
                        // expose theirs through CatalogFilePathOfInstance.
                        if (rc && m_InstanceID == VideoCatalogInstanceManager.GetOrCreateDefaultInstance())
                        {
                            VideoCatalogInstanceManager.CatalogFilePath = catalog_file;
                        }

                }
                Console.WriteLine("Lock released, returning from Connect()");
            }

            catch( Exception e)
            {
                // If we get an exception the current database connection may not be in the state we expect
                LogString("Connect failed:" + e.Message);
            }

            return rc;
        }

        /// <summary>
        /// Returns the catalog's answer under the lock. When that call throws, the error is logged
        /// and true is returned.
        /// </summary>
        public bool IsCatalogWritable()
        {
            try
            {
                lock (m_VideoCatalog)
                {
                    return m_VideoCatalog.IsCatalogWritable();
                }
            }
            catch (Exception e)
            {
                LogString("IsCatalogWritable failed:" + e.Message);
                return true;
            }
        }

        /// <summary>
        /// Returns normally only when the catalog's Vacuum succeeds. Otherwise it throws a
        /// FaultException carrying the catalog's last error, the caught exception's message, or a
        /// fixed fallback text. The guard checks the path published by the default instance,
        /// whatever instance this session is using.
        /// </summary>
        public void Vacuum()
        {
            string lastError = null;
            try
            {
                lock (m_VideoCatalog)
                {
                    if( String.IsNullOrEmpty(VideoCatalogInstanceManager.CatalogFilePath) )
                    {
                        LogString("No database connected");
                        throw new FaultException("No database connected");
                    }

                    if (m_VideoCatalog.Vacuum()) return;

                    lastError = m_VideoCatalog.GetLastError();
                }
            }

            catch (FaultException)
            {
                // Rethrowing here passes the "No database connected" fault out unchanged, instead
                // of letting the general handler below log it and rewrap it.
                throw;
            }

            catch (Exception e)
            {
                LogString("Vacuum failed:" + e.Message);
                lastError = e.Message;
            }

            // If the catalog reports failure without an error text, the client still gets a
            // non-empty fault message.
            if (String.IsNullOrEmpty(lastError)) lastError = "Unknown optimize failure";
            throw new FaultException(lastError);
        }

        /// <summary>
        /// The write locks on VideoCatalogService.m_Lock and m_ThumbnailLock wait until every
        /// current holder of those locks releases them, so the password change does not overlap
        /// their catalog access. Disconnect takes the same three locks in the same order: catalog,
        /// m_Lock, m_ThumbnailLock. The finally block releases them in reverse order.
        /// </summary>
        public void ChangePassword( string new_password)
        {
            try
            {
                lock( m_VideoCatalog )
                {
                    // Disconnect any other instances of this service
                    VideoCatalogService.m_Lock.EnterWriteLock();
                    VideoCatalogService.m_ThumbnailLock.EnterWriteLock();

                    try
                    {
                        if (m_VideoCatalog != null) m_VideoCatalog.ChangePassword(new_password);
                    }

                    finally
                    {
                        VideoCatalogService.m_ThumbnailLock.ExitWriteLock();
                        VideoCatalogService.m_Lock.ExitWriteLock();
                    }
                }
            }

            catch (Exception e)
            {
                LogString("Change password failed:" + e.Message);
                // Any failure, including one from acquiring the locks, reaches the client as a
                // fault carrying the exception text.
                throw new FaultException("Change password failed:" + e.Message);
            }
        }


        public ConnectionStatus GetConnectionStatus()
        {
            // DISCONNECTED is what the client receives if the status call throws.
            ConnectionStatus rc = ConnectionStatus.DISCONNECTED;

            try
            {
                lock( m_VideoCatalog )
                {
                    rc = m_VideoCatalog.GetConnectionStatus();
                }
            }

            catch (Exception e)
            {
                LogString("Get connectionn status failed:" + e.Message);
            }

            return rc;
        }

        /// <summary>
        /// Holds both service-wide write locks while the catalog disconnects, so no other holder of
        /// those locks is mid-operation. Afterwards it clears the published path for the default
        /// instance. Exceptions are only logged; the client sees a normal return.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                lock( m_VideoCatalog )
                {
                    LogString("Disconnect");
                    //Disconnect any other instances that are connected
                    VideoCatalogService.m_Lock.EnterWriteLock();
                    VideoCatalogService.m_ThumbnailLock.EnterWriteLock();

                    try
                    {
                        if (m_VideoCatalog != null) m_VideoCatalog.Disconnect();
                    }

                    finally
                    {
                        VideoCatalogService.m_ThumbnailLock.ExitWriteLock();
                        VideoCatalogService.m_Lock.ExitWriteLock();
                    }
                    // With CatalogFilePath null, the path guards in the maintenance methods report
                    // "No database connected" until the default instance connects again.
                    if (m_InstanceID == VideoCatalogInstanceManager.GetOrCreateDefaultInstance())
                    {
                        VideoCatalogInstanceManager.CatalogFilePath = null;
                    }
                }
            }

            catch (Exception e)
            {
                LogString("Disconnect failed:" + e.Message);
            }
        }

        public void SetLogFile( string log_file_path)
        {
            // The three logging calls each forward to the catalog's logger under the catalog lock.
            lock( m_VideoCatalog )
            {
                if (m_VideoCatalog != null) m_VideoCatalog.SetLogFile( log_file_path);
            }
        }

        public void CloseLogFile()
        {
            lock( m_VideoCatalog )
            {
                if (m_VideoCatalog != null) m_VideoCatalog.CloseLogFile();
            }
        }

        public void SetLogToConsole(bool enable)
        {
            lock( m_VideoCatalog )
            {
                if (m_VideoCatalog != null) m_VideoCatalog.SetLogToConsole(enable);
            }
        }

        /// <summary>
        /// Returns the catalog's version string, "Not connected" when the catalog reference is
        /// null, or "Unknown" when an exception is caught.
        /// </summary>
        public string GetServerVersion()
        {
            Console.WriteLine("VideoCatalogAdminService.GetServerVersion() called");
            try
            {
                Console.WriteLine("Attempting to lock m_VideoCatalog in GetServerVersion");
                lock( m_VideoCatalog )
                {
                    Console.WriteLine("Lock acquired in GetServerVersion");
                    LogString("GetServerVersion");
                    string version = "Not connected";
                    if (m_VideoCatalog != null) version = m_VideoCatalog.GetServerVersion();
                    return version;
                }
            }

            catch (Exception e)
            {
                LogString("GetServerVersion failed:" + e.Message);
            }

            return "Unknown";
        }

        /// <summary>
        /// All three paths are lowercased before registration. This method registers only when
        /// local_file_root and shared_root are both non-null.
        /// </summary>
        public void AddVideoServerMapping( string local_file_root, string local_file_root_no_cloud, string shared_root)
        {
            lock( m_VideoCatalog )
            {
                LogString("AddVideoServerMapping");

                if( local_file_root != null && shared_root != null )
                {
                    VideoCatalogService.AddVideoServerMapping(local_file_root.ToLower(), local_file_root_no_cloud.ToLower(), shared_root.ToLower());
                }
            }
        }

        public void AddPhotoServerMapping( string local_file_root, string local_file_root_no_cloud, string shared_root)
        {
            lock (m_VideoCatalog)
            {
                LogString("AddPhotoServerMapping");

                // The three paths are lowercased and passed on as in AddVideoServerMapping.
                VideoCatalogService.AddPhotoServerMapping(local_file_root.ToLower(), local_file_root_no_cloud.ToLower(), shared_root.ToLower());
            }
        }

        public void AddActorPhotoServerMapping( string local_file_root, string local_file_root_no_cloud, string shared_root)
        {
            lock (m_VideoCatalog)
            {
                LogString("AddActorPhotoServerMapping");

                // The three paths are lowercased and passed on as in the other mapping methods.
                VideoCatalogService.AddActorPhotoServerMapping(local_file_root.ToLower(), local_file_root_no_cloud.ToLower(), shared_root.ToLower());
            }
        }

        /// <summary>
        /// The admin endpoint exposes the upload folder setting by forwarding to the static method
        /// on VideoCatalogUploadService, under this session's catalog lock.
        /// </summary>
        public void SetUploadFolder( string server_folder)
        {
            lock (m_VideoCatalog)
            {
                LogString("SetUploadFolder");
                VideoCatalogUploadService.SetUploadFolder(server_folder);
            }
        }

        /// <summary>
        /// Backs up to the connected file's name plus ".bak"; for example, C:\cat\videos.db becomes
        /// C:\cat\videos.db.bak. This is the same name StartBackup writes and Restore reads. It
        /// returns that path on success and otherwise throws a fault with the catalog's last error
        /// or the exception text.
        /// </summary>
        public string Backup()
        {
            lock( m_VideoCatalog )
            {
                string connectedPath = CatalogFilePathOfInstance();
                if( String.IsNullOrEmpty(connectedPath) )
                {
                    LogString("No database connected");
                    // This fault is thrown outside the try block, so it reaches the client
                    // unchanged.
                    throw new FaultException("No database connected");
                }

                string path = connectedPath + ".bak";
                string lastError = null;

                try
                {
                    LogString("Backup");
                    if (m_VideoCatalog.Backup(path)) return path;

                    lastError = m_VideoCatalog.GetLastError();
                }

                catch (Exception e)
                {
                    LogString("Failed to backup catalog " + e.Message);
                    lastError = e.Message;
                }

                if (String.IsNullOrEmpty(lastError)) lastError = "Unknown backup failure";
                throw new FaultException(lastError);
            }
        }

        /// <summary>
        /// Returns the path the catalog reports for the recovered file. A null result, or an
        /// exception, becomes a fault carrying the catalog's last error, the exception text or a
        /// fallback message.
        /// </summary>
        public string RecoverCatalog( string target_path)
        {
            lock (m_VideoCatalog)
            {
                if (String.IsNullOrEmpty(VideoCatalogInstanceManager.CatalogFilePath))
                {
                    LogString("No database connected");
                    throw new FaultException("No database connected");
                }

                string lastError = null;

                try
                {
                    LogString("RecoverCatalog target=" + target_path);
                    string path = m_VideoCatalog.RecoverCatalog( target_path);
                    if (path != null) return path;

                    lastError = m_VideoCatalog.GetLastError();
                }

                catch( Exception e)
                {
                    LogString("Failed to recover catalog " + e.Message);
                    lastError = e.Message;
                }

                if (String.IsNullOrEmpty(lastError)) lastError = "Unknown recovery failure";
                throw new FaultException(lastError);
            }
        }

        // The jobs lock the catalog themselves while they run, so starting one takes no lock here.
        public bool StartBackup()
        {
            // The path is resolved before starting, so an unconnected instance gets a fault
            // instead of a job.
            string connectedPath = CatalogFilePathOfInstance();
            if( String.IsNullOrEmpty(connectedPath) )
            {
                LogString("No database connected");
                throw new FaultException("No database connected");
            }
            // The job gets this session's catalog and the ".bak" target; its return value reaches
            // the client unchanged.
            return BackupJob.Start(m_VideoCatalog, connectedPath + ".bak");
        }

        /// <summary>
        /// Status and cancel calls go to BackupJob without naming any catalog or session.
        /// </summary>
        public BackupStatus GetBackupStatus() { return BackupJob.Status(); }

        // The default instance's file is the one Connect recorded; another instance backs up its own file.
        private string CatalogFilePathOfInstance()
        {
            if (m_InstanceID == VideoCatalogInstanceManager.GetOrCreateDefaultInstance())
                return VideoCatalogInstanceManager.CatalogFilePath;
            // For a non-default instance, a path comes back only when the catalog is a
            // SQLiteVideoCatalog. Otherwise the result is null, which callers treat as "No
            // database connected".
            return (m_VideoCatalog as SQLiteVideoCatalog)?.GetCatalogFilePath();
        }

        public void CancelBackup() { BackupJob.Cancel(); }

        /// <summary>
        /// Guards on the default instance's published path, then hands this session's catalog and
        /// the indexes_only flag to OptimizeJob.
        /// </summary>
        public bool StartOptimize( bool indexes_only)
        {
            if( String.IsNullOrEmpty(VideoCatalogInstanceManager.CatalogFilePath) )
            {
                LogString("No database connected");
                throw new FaultException("No database connected");
            }
            return OptimizeJob.Start(m_VideoCatalog, indexes_only);
        }

        /// <summary>
        /// Optimize status is reported with the same BackupStatus type as backups.
        /// </summary>
        public BackupStatus GetOptimizeStatus() { return OptimizeJob.Status(); }

        public void CancelOptimize() { OptimizeJob.Cancel(); }

        /// <summary>
        /// Guards on the default instance's published path, logs the target, and starts RecoverJob
        /// on this session's catalog.
        /// </summary>
        public bool StartRecover( string target_path)
        {
            if( String.IsNullOrEmpty(VideoCatalogInstanceManager.CatalogFilePath) )
            {
                LogString("No database connected");
                throw new FaultException("No database connected");
            }
            LogString("StartRecover target=" + target_path);
            return RecoverJob.Start(m_VideoCatalog, target_path);
        }

        public RecoverStatus GetRecoverStatus() { return RecoverJob.Status(); }

        public void CancelRecover() { RecoverJob.Cancel(); }

        /// <summary>
        /// Overwrites the connected catalog file with its ".bak" copy. Three checks must pass
        /// first: path must resolve to the connected file, ignoring case; the backup file must
        /// exist; and VerifyBackupIntegrity must accept it. It returns the backup path on success
        /// and null on any failure, never a fault.
        /// </summary>
        public string Restore( string path)
        {
            lock( m_VideoCatalog )
            {
                if( String.IsNullOrEmpty(VideoCatalogInstanceManager.CatalogFilePath) )
                {
                    LogString("No database connected");
                    return null;
                }
            
                string connectedPath = VideoCatalogInstanceManager.CatalogFilePath;

                string backupPath = connectedPath + ".bak";
                try
                {
                    // GetFullPath resolves relative input against the process's current directory.
                    // So "videos.db", with a current directory of C:\cat, matches a connected path
                    // of C:\Cat\videos.db.
                    if( String.IsNullOrEmpty(path) ||
                        !String.Equals(Path.GetFullPath(path), Path.GetFullPath(connectedPath), StringComparison.OrdinalIgnoreCase) )
                    {
                        LogString("Restore failed: path does not match the connected catalog");
                        return null;
                    }

                    if( !File.Exists(backupPath) )
                    {
                        LogString("Restore failed: backup file not found at " + backupPath);
                        return null;
                    }

                    if (!m_VideoCatalog.VerifyBackupIntegrity(backupPath, out string integrityError))
                    {
                        LogString("Restore failed: backup integrity check failed: " + integrityError);
                        return null;
                    }
                    // Overwrite must be true because the connected catalog file already exists at
                    // the destination.
                    File.Copy( backupPath, connectedPath, true);
                    return backupPath;
                }

                catch( Exception e)
                {
                    LogString("Failed to restore catalog " + e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Messages go to the catalog's log; they are dropped when no catalog is bound.
        /// </summary>
        private void LogString( string msg)
        {
            if (m_VideoCatalog != null)
            {
                m_VideoCatalog.LogString(msg);
            }
        }
    }

    /// <summary>
    /// PerCall builds a new instance for every request, so the constructor rebinds to the default
    /// instance each time. A SetActiveCatalogInstance call affects only that one call. State that
    /// spans calls lives in the static fields.
    /// </summary>
    [GlobalErrorBehavior(typeof(GlobalErrorHandler))]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Single)]
    public class VideoCatalogUploadService : IVideoCatalogUploadService
    {
        private VideoCatalog m_VideoCatalog = null;
        private long m_ServiceID = 0;

        public VideoCatalogUploadService()
        {
            // Each call starts on the default catalog instance.
            m_ServiceID = VideoCatalogInstanceManager.GetOrCreateDefaultInstance();
            m_VideoCatalog = VideoCatalogInstanceManager.GetVideoCatalog(m_ServiceID);
        }

        public void SetActiveCatalogInstance(long handle)
        {
            m_ServiceID = handle;
            m_VideoCatalog = VideoCatalogInstanceManager.GetVideoCatalog(m_ServiceID);
        }

        public long GetActiveCatalogInstance()
        {
            return m_ServiceID;
        }
        public static void SetUploadFolder(string server_folder)
        {
            m_UploadFolder = server_folder;
            if (m_UploadFolder.Last() != Path.DirectorySeparatorChar) m_UploadFolder += Path.DirectorySeparatorChar;

            try
            {
                Directory.CreateDirectory(m_UploadFolder);


                string[] folders = Directory.GetDirectories(m_UploadFolder);
                foreach (string entry in folders)
                {
                    // A folder is deleted only when it has no files and no subfolders. The
                    // non-recursive Delete matches that condition.
                    if (Directory.GetFiles(entry).Length == 0 && Directory.GetDirectories(entry).Length == 0)
                    {
                        // Empty folder, delete it
                        Directory.Delete(entry, false);
                    }
                }
            }

            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            // generate a random name for this folder
            string temp_folder = System.Guid.NewGuid().ToString();
            // Each call picks a fresh subfolder. Uploads already registered keep their full paths
            // in m_AllUploadedFiles, so they can still be claimed.
            m_UploadFolder += temp_folder;
            m_UploadFolder += Path.DirectorySeparatorChar;

            try
            {
                Directory.CreateDirectory(m_UploadFolder);

            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to create upload folder for this session\n" + e.Message);
            }
        }


        /// <summary>
        /// Creates the companion image record first, because its id names the stored file. If the
        /// move succeeds, it sets ServerPath and returns the id. Otherwise it removes the record
        /// and returns -1. For example, upload 7 for video 42, with new image id 9, file "a.jpg"
        /// and root P:\photos\, lands at P:\photos\fvc_42\9.jpg.
        /// </summary>
        public long AcceptUploadedImage(long upload_id, long video_id, string video_file_path)
        {
            long actor_image_id = m_VideoCatalog.AddCompanionImage(video_id, video_file_path, "");

            // A negative id from AddCompanionImage means no record was created, so nothing needs
            // to be removed.
            if (actor_image_id >= 0)
            {
                LogString("AcceptUploadedImage:" + upload_id.ToString() + " for video_id:" + video_id.ToString() + " width imageid:" + actor_image_id.ToString());
                string dest_path = "";
                string folder = VideoCatalogService.GetPhotoRootFolderNoCloud();

                if (AcceptUploadedFile(upload_id, video_id, actor_image_id, video_file_path, folder, ref dest_path))
                {
                    m_VideoCatalog.SetCompanionImageProperty(actor_image_id, "ServerPath", dest_path);
                    LogString("Uploaded image (" + actor_image_id.ToString() + ") as " + dest_path);
                    return actor_image_id;
                }

                m_VideoCatalog.RemoveVideoCompanionImage(actor_image_id);
            }

            return -1;
        }

        /// <summary>
        /// Follows the same steps as AcceptUploadedImage against actor records and the actor photo
        /// root. For example, actor 5 with image id 3 and "b.png" gives &lt;root&gt;fvc_5\3.png.
        /// </summary>
        public long AcceptUploadedActorImage(long upload_id, long actor_id, string video_file_path)
        {
            long actor_image_id = m_VideoCatalog.AddActorCompanionImage(actor_id, video_file_path, "");

            // Only -1 is treated as failure here, where the video image path tests for any
            // negative id.
            if (actor_image_id != -1)
            {
                LogString("AcceptUploadedActorImage:" + upload_id.ToString() + " for actor_id:" + actor_id.ToString() + " width actorimageid:" + actor_image_id.ToString());
                string dest_path = "";
                string folder = VideoCatalogService.GetActorPhotoRootFolderNoCloud();

                if (AcceptUploadedFile(upload_id, actor_id, actor_image_id, video_file_path, folder, ref dest_path))
                {
                    m_VideoCatalog.SetActorCompanionImageProperty(actor_image_id, "ServerPath", dest_path);
                    LogString("Uploaded actor image (" + actor_image_id.ToString() + ") as " + dest_path);
                    return actor_image_id;
                }

                m_VideoCatalog.RemoveActorCompanionImage(actor_image_id);
            }

            return -1;
        }

        /// <summary>
        /// Passes -1 as folder_id, so the file lands directly in the video root, named by the video
        /// id; for example, V:\videos\42.mp4. A failed move only leaves ServerPath unset, and the
        /// caller gets no result.
        /// </summary>
        public void AcceptUploadedVideo(long upload_id, long video_id, string video_file_path)
        {
            LogString("AcceptUploadedVideo:" + upload_id.ToString() + " for video_id:" + video_id.ToString());
            string destPath = "";
            string folder = VideoCatalogService.GetVideoRootFolderNoCloud();

            if (AcceptUploadedFile(upload_id, -1, video_id, video_file_path, folder, ref destPath))
            {
                m_VideoCatalog.SetVideoProperty(video_id, "ServerPath", destPath);
                LogString("Uploaded video (" + video_id.ToString() + ") as " + destPath);
            }
        }



        /// <summary>
        /// Claims the upload under the list lock and removes its entry before any file work, so a
        /// second claim with the same id returns false. If directory creation or the move fails
        /// afterwards, the file stays on disk but is no longer registered. destFileName is written
        /// even when the method returns false.
        /// </summary>
        public bool AcceptUploadedFile(long upload_id, long folder_id, long file_id, string video_file_path, string upload_root_folder, ref string destFileName)
        {
            UploadedFile file_found = null;
            lock (m_AllUploadedFiles)
            {
                foreach (UploadedFile u in m_AllUploadedFiles)
                {
                    if (u.m_UploadHandle == upload_id)
                    {
                        file_found = u;
                        break;
                    }
                }
                if (file_found == null) return false;
                m_AllUploadedFiles.Remove(file_found);
            }

            // The root is used as a prefix, so it must end with a directory separator for the
            // names built below to fall inside it.
            destFileName = upload_root_folder;

            // -1 is a special case that means the file is stored at the photo / video root
            if (folder_id >= 0)
            {
                destFileName += "fvc_";
                destFileName += folder_id.ToString();
                destFileName += Path.DirectorySeparatorChar;
            }

            try
            {
                Directory.CreateDirectory(destFileName);
            }

            catch (Exception e)
            {
                LogString("Failed to create directory\n" + e.Message);
                return false;
            }


            destFileName += file_id.ToString();

            // The extension is taken from the last dot in the client-supplied path. Without a dot,
            // the stored file gets the bare id as its name.
            int extension_start = video_file_path.LastIndexOf(".");

            if (extension_start != -1)
            {
                destFileName += video_file_path.Substring(extension_start);
            }

            try
            {
                // File.Move throws when the destination already exists. A repeated file id
                // therefore ends in the logged failure and a false return.
                File.Move(file_found.m_FilePath, destFileName);
                return true;
            }

            catch (Exception e)
            {
                LogString("Failed to move file on server\n" + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Uploads arrive in chunks. UploadID 0 starts a new upload, allocates an id and creates
        /// the file. Any other id appends to the file with that name in the current upload folder.
        /// The response carries the id to send with the next chunk, or -1 on any failure. For
        /// example, with m_NextUploadFileID at 1, a first call gets id 1 and writes
        /// &lt;folder&gt;1. The next chunk, sent with UploadID 1, appends to it.
        /// </summary>
        public ResponseStatus UploadFile(ResponseFile response)
        {
            ResponseStatus rs = new ResponseStatus();
            rs.UploadID = -1;
            long file_id = -1;

            if (response.FileByteStream == null)
            {
                LogString("Missing file stream in UploadFile Begin");
                return rs;
            }


            // Until SetUploadFolder has run, every upload is rejected with UploadID -1.
            if (m_UploadFolder == null)
            {
                LogString("No upload server is set");
                return rs; // Error, no upload folder set by admin service
            }

            string dest_file_path = m_UploadFolder;

            FileStream targetStream = null;

            try
            {
                file_id = response.UploadID;
                // Append creates the file when it is missing, so a nonzero id with no earlier file
                // starts a new file under that id.
                FileMode mode = FileMode.Append;
                if (file_id == 0)
                {
                    LogString("UploadFile Begin");
                    // Increment returns the incremented value, so subtracting one yields the value
                    // before the increment. Concurrent per-call instances therefore each get a
                    // distinct id.
                    file_id = System.Threading.Interlocked.Increment(ref m_NextUploadFileID) - 1;
                    mode = FileMode.Create;
                }

                // add this upload to the folder, with a unified name
                dest_file_path += file_id.ToString();


                targetStream = new FileStream(dest_file_path, mode);

                // The stream is copied in chunks of up to 65000 bytes until Read returns 0.
                byte[] readBuf = new byte[65000];
                int bytes = 0;
                while ((bytes = response.FileByteStream.Read(readBuf, 0, 65000)) > 0)
                {
                    targetStream.Write(readBuf, 0, bytes);
                }
                targetStream.Close();

                lock (m_AllUploadedFiles)
                {
                    bool found = false;

                    // Every chunk reaches this check, but only the first one for an id adds an
                    // entry. Later chunks find the existing entry and add nothing.
                    foreach (UploadedFile u in m_AllUploadedFiles)
                    {
                        if (u.m_UploadHandle == file_id) found = true;
                    }

                    if (!found)
                    {
                        LogString("UploadVideo as uploadid:" + file_id.ToString() + "Path:" + dest_file_path);
                        m_AllUploadedFiles.Add(new UploadedFile(file_id, dest_file_path));
                    }
                }
            }

            catch (Exception e)
            {
                // On any failure the client receives -1 instead of the id, even if part of the
                // data was written.
                file_id = -1;
                Console.WriteLine(e.Message);
            }


            try
            {
                // The incoming stream is closed whether or not the copy succeeded.
                response.FileByteStream.Close();
            }

            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            rs.UploadID = file_id;
            return rs;
        }

        private void LogString( string msg)
        {
            if (m_VideoCatalog != null)
            {
                m_VideoCatalog.LogString(msg);
            }
        }

        /// <summary>
        /// This folder is shared by all calls and stays null until SetUploadFolder runs. It always
        /// ends with a separator once set.
        /// </summary>
        static private string m_UploadFolder = null;
        /// <summary>
        /// Starting at 1 makes the first allocated id 1, keeping 0 free to mean "begin a new
        /// upload".
        /// </summary>
        static private long m_NextUploadFileID = 1;
        /// <summary>
        /// The list is guarded by locking on itself. UploadFile adds entries, and
        /// AcceptUploadedFile removes the one it claims.
        /// </summary>
        static private List<UploadedFile> m_AllUploadedFiles = new List<UploadedFile>();
        /// <summary>
        /// Pairs an upload id with the full path of its temporary file in the upload folder.
        /// </summary>
        private class UploadedFile
        {
            public long m_UploadHandle;
            public string m_FilePath;
            public UploadedFile(long upload_handle, string path)
            {
                m_UploadHandle = upload_handle;
                m_FilePath = path;
            }
        };
    };
}
