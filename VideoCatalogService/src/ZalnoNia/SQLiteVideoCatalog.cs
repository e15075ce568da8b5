/*
 * Stores a video catalog in one SQLite file: video files with preview images and thumbnails,
 * companion images, actors and cast lists, tags for videos, thumbnails and actors, archive media,
 * genres and key/value settings. Connect opens the file, creating it if needed, then runs
 * CreateDatabase to create or migrate the schema and InitDefaultSettings to seed settings. The
 * query and update methods, apart from GetServerVersion, call CreateCommand on the shared m_SqlCon
 * without a null check, so they need a successful Connect first. Most of them catch exceptions and
 * leave the message in m_LastError for GetLastError, but several let exceptions reach the caller.
 * Video searches are built by GetSearchString from per-criterion sub-queries joined with INTERSECT
 * and EXCEPT and run by SearchVideos; SearchThumbnails reuses that result to keep only tagged
 * thumbnails that belong to matching videos.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;



namespace ZalnoNia
{
    /// <summary>
    /// Implements VideoCatalog with one SQLiteConnection that is held from Connect until
    /// Disconnect. Its state is that connection, the connection status and the last error text. Log
    /// output can go to a file, to the console, to both or to neither.
    /// </summary>
    public class SQLiteVideoCatalog : VideoCatalog
    {
        /// <summary>
        /// Message from the last failed operation. Many methods set it to "" on entry, so after
        /// those calls an empty value means success; methods that do not reset it can leave an
        /// older message in place.
        /// </summary>
        private string m_LastError;
        /// <summary>
        /// Null until Connect opens the file, and null again after Disconnect or a failed open.
        /// Methods that call CreateCommand on it while it is null throw a NullReferenceException.
        /// </summary>
        private SQLiteConnection m_SqlCon;
        /// <summary>
        /// Progresses from DISCONNECTED to CONNECTING to CONNECTED or one of the ERROR_ values
        /// inside Connect. Disconnect does not change it.
        /// </summary>
        private ConnectionStatus m_ConnectionStatus;
        /// <summary>
        /// Writer opened by SetLogFile and closed by CloseLogFile. While it is null, LogString does
        /// not write to any file.
        /// </summary>
        private System.IO.StreamWriter m_LogFile;
        /// <summary>
        /// Off by default, because the constructor does not set it. SetLogToConsole switches it on
        /// or off.
        /// </summary>
        private bool m_LogToConsole;
        private const string s_filter_key_string = "[__FILTER__]";
        private const string s_and_filter_key_string = "[__AND_FILTER__]";
        private const string s_and_thumb_filter_key_string = "[__AND_THUMB_FILTER__]";

        /// <summary>
        /// Starts with no connection, no error and DISCONNECTED status. File and console logging
        /// stay off until SetLogFile or SetLogToConsole is called.
        /// </summary>
        public SQLiteVideoCatalog()
        {
            this.m_LastError = "";
            this.m_SqlCon = null;
            this.m_ConnectionStatus = ConnectionStatus.DISCONNECTED;
        }

        /// <summary>
        /// Builds the System.Data.SQLite connection string. For example, path "movies.vcat" with no
        /// password gives "Data
        /// Source=movies.vcat;New=True;Version=3;Compress=True;Synchronous=Off;". A non-empty
        /// password adds a Password= entry, and read-only mode appends "Read Only=True;".
        /// </summary>
        private static string CreateSQLiteConnectionString(string sqlitePath, string password, bool is_read_only)
        {
            string connectionString = "";
            // A null password and an empty password are treated the same way: no Password entry is
            // added, so the file is opened without encryption.
            if (password == null || password == "")
                connectionString = string.Format("Data Source={0};New=True;Version=3;Compress=True;Synchronous=Off;", sqlitePath);
            else
                connectionString = string.Format("Data Source={0};Password={1};New=True;Version=3;Compress=True;Synchronous=Off;", sqlitePath, password);

            // Read Only goes at the end, so it is added to both the plain form and the password
            // form of the string.
            if (is_read_only)
            {
                connectionString += "Read Only=True;";
            }
            return connectionString;
        }
        /// <summary>
        /// Opens the catalog in two phases. The file phase decides read-only mode and creates a
        /// missing writable file. The open phase builds the connection string and opens it. Schema
        /// creation and default settings follow only after a good open. Returns true only in that
        /// case. A missing read-only file, a file-system exception or a SQLiteException from Open
        /// returns false. The cause is recorded in m_ConnectionStatus, and also in m_LastError for
        /// the two exception cases.
        /// </summary>
        public bool Connect(String catalog_file, String password)
        {
            bool b_ret = false;
            LogString("Connecting...");
            this.m_LastError = "";
            this.m_ConnectionStatus = ConnectionStatus.CONNECTING;
            bool b_read_only = false;

            //Check that catalog file exists.
            try
            {
                // Only the text after the last dot counts, and the comparison ignores case.
                // "x.VCATP" opens read-only, while "x.vcatp.bak" and a name whose only dot is its
                // first character do not.
                int idx_suffix = catalog_file.LastIndexOf('.');
                if (idx_suffix > 0 && catalog_file.Substring(idx_suffix).ToLower() == ".vcatp")
                {
                    b_read_only = true;
                }
                // A missing file is an error only in read-only mode. In writable mode an empty
                // SQLite file is created here, and CreateDatabase fills it with tables later.
                if (System.IO.File.Exists(catalog_file) == false)
                {
                    if (b_read_only == true)
                    {
                        this.m_ConnectionStatus = ConnectionStatus.ERROR_CATALOG_MISSING;
                        LogString("Connection failed:" + this.m_LastError);
                        return false;
                    }
                    else
                    {
                        //create new empty catalog file
                        System.Data.SQLite.SQLiteConnection.CreateFile(catalog_file);
                    }
                }

            }
            catch (Exception e)
            {
                // Any exception in the file phase ends up here. A null catalog_file throws at
                // LastIndexOf, for example. Every such case is reported as ERROR_CATALOG_MISSING.
                this.m_LastError = e.Message;
                this.m_ConnectionStatus = ConnectionStatus.ERROR_CATALOG_MISSING;
                LogString("Connection failed:" + this.m_LastError);

                return false;
            }

            // Only SQLiteException is caught in this phase. Any other exception from Open reaches
            // the caller, with the status left at CONNECTING.
            try
            {
                String connectionString = CreateSQLiteConnectionString(catalog_file, password, b_read_only);
                this.m_SqlCon = new SQLiteConnection();
                this.m_SqlCon.ConnectionString = connectionString;
                this.m_SqlCon.Open();
                this.m_ConnectionStatus = ConnectionStatus.CONNECTED;
            }
            catch (SQLiteException e)
            {
                // The connection is dropped so that later null checks see no catalog. The status
                // starts as ERROR_CONNECTION, and error code 26 changes it to ERROR_PASSWORD_WRONG
                // just below.
                this.m_LastError = "Error Loading catalog : " + e.Message + "error code:" + e.ErrorCode;
                this.m_ConnectionStatus = ConnectionStatus.ERROR_CONNECTION;
                this.m_SqlCon = null;

                // http://www.sqlite.org/c3ref/c_abort_rollback.html
                if (e.ErrorCode == 26)
                    this.m_ConnectionStatus = ConnectionStatus.ERROR_PASSWORD_WRONG;
                LogString("Connection failed:" + this.m_LastError);
                
            }

            // Schema setup and default settings run only when Open succeeded. They must run in
            // this order, because InitDefaultSettings reads the Settings table that CreateDatabase
            // creates.
            if (this.m_SqlCon!=null && this.m_ConnectionStatus != ConnectionStatus.ERROR_PASSWORD_WRONG)
            {
                this.CreateDatabase();
                this.InitDefaultSettings();
                LogString("Connected:" + catalog_file);
                b_ret = true;
            }
            return b_ret;
        }
 
        /// <summary>
        /// Re-keys the open database through SQLiteConnection.ChangePassword. When there is no
        /// connection it does nothing.
        /// </summary>
        public void ChangePassword(string new_password)
        {
            if (m_SqlCon != null)
                m_SqlCon.ChangePassword(new_password);
        }

 
        public void CreateDatabase()
        {
            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();


            sqlCmd.CommandText = "PRAGMA page_size = 32768;";
            sqlCmd.ExecuteNonQuery();

            // A negative cache_size is a size in KiB, not in pages, so -2000 asks for about 2000
            // KiB of page cache.
            sqlCmd.CommandText = "PRAGMA cache_size=-2000;";
            sqlCmd.ExecuteNonQuery();

            // In exclusive locking mode, once this connection has taken a lock it keeps it. Other
            // processes cannot open the catalog until this connection closes.
            sqlCmd.CommandText = "PRAGMA locking_mode=EXCLUSIVE;";
            sqlCmd.ExecuteNonQuery();

            // This runs after the connection string's Synchronous=Off and replaces it, so the
            // session uses NORMAL.
            sqlCmd.CommandText = "PRAGMA synchronous = NORMAL;";
            sqlCmd.ExecuteNonQuery();

            // Write-ahead logging keeps changes in a separate -wal file next to the catalog until
            // a checkpoint copies them in.
            sqlCmd.CommandText = "PRAGMA journal_mode=WAL;";
            sqlCmd.ExecuteNonQuery();

            // A value of 2 keeps SQLite temporary tables and indices in memory instead of
            // temporary files.
            sqlCmd.CommandText = "PRAGMA temp_store=2;";
            sqlCmd.ExecuteNonQuery();

            // Becomes true once Settings, ActorCompanionImage, CoverImages and CompanionImage have
            // been created, and returns to false only if every later CREATE and the genre seeding
            // also succeed. It therefore stays true for a file that lacked those four tables but
            // already had Archive or a later table, and only such a file gets the Thumbnail
            // Width/Height columns added below.
            bool b_convert = false;
            try
            {
                // On an existing catalog this first CREATE fails because Settings exists. Control
                // jumps to the catch, so none of the later CREATEs and none of the genre inserts
                // run.
                sqlCmd.CommandText = "CREATE TABLE Settings( Key varchar (256) primary key, Value varchar (256) )";
                sqlCmd.ExecuteNonQuery();
                
                // ON CONFLICT REPLACE on the (ActorID, Path, ServerPath) triple makes a second
                // insert of the same triple delete the old row and insert a new one, which gets a
                // new ID.
                sqlCmd.CommandText = "CREATE TABLE ActorCompanionImage(ID integer primary key autoincrement, ActorID integer, Path varchar (256), ServerPath varchar (1024), UNIQUE(ActorID, Path, ServerPath) ON CONFLICT REPLACE  )";
                sqlCmd.ExecuteNonQuery();
                
                // VideoFileID is the primary key, so each video has at most one cover row.
                // SetCoverImages and MergeVideo depend on this when they use INSERT OR REPLACE or
                // UPDATE OR REPLACE.
                sqlCmd.CommandText = "CREATE TABLE CoverImages( VideoFileID integer primary key, FrontCoverID integer, BackCoverID integer,  UNIQUE (VideoFileID) ON CONFLICT REPLACE  )";
                sqlCmd.ExecuteNonQuery();
                
                // Same replace rule as ActorCompanionImage, keyed by (VideoFileID, Path,
                // ServerPath). The same path may appear once per video.
                sqlCmd.CommandText = "CREATE TABLE CompanionImage(ID integer primary key autoincrement, VideoFileID integer, Path varchar (256), ServerPath varchar (256), SHA256 varchar (1024), UNIQUE(VideoFileID, Path, ServerPath) ON CONFLICT REPLACE  )";
                sqlCmd.ExecuteNonQuery();
                
                b_convert = true;
                
                sqlCmd.CommandText = "CREATE TABLE Archive(ID integer primary key autoincrement, Title varchar (150), Description varchar (500), DeviceID varchar (128), DeviceRoot varchar (1024)  )";
                sqlCmd.ExecuteNonQuery();
                
                // This table has no unique constraint, so archiving the same video in the same
                // archive twice stores two rows.
                sqlCmd.CommandText = "CREATE TABLE ArchivedVideo(ID integer primary key autoincrement, ArchiveID integer, VideoFileID integer, ArchiveTime datetime)";
                sqlCmd.ExecuteNonQuery();
                
                // The unique (ThumbnailID, TagID) pair with REPLACE means that tagging a thumbnail
                // again with the same tag swaps in a fresh row instead of failing.
                sqlCmd.CommandText = "CREATE TABLE TaggedThumbnails ( ID integer primary key autoincrement, ThumbnailID integer, TagID integer, UNIQUE(ThumbnailID, TagID) ON CONFLICT REPLACE )";
                sqlCmd.ExecuteNonQuery();

                // FilePath and ServerPath are each unique across the table, so inserting a second
                // video with the same path fails. IV holds text: AddVideo stores the IV bytes
                // Base64-encoded, and readers decode them with Convert.FromBase64String.
                sqlCmd.CommandText = "CREATE TABLE VideoFile(ID integer primary key autoincrement , VideoID integer, FilePath varchar (1024) unique, ServerPath varchar (1024) unique, LengthSeconds real , Title varchar (150) , Description varchar (500), IndexTime datetime, Rating integer, Genre integer, Link varchar (128), Image blob, SHA256 varchar (256), FileSize integer, Encrypted varchar (1024), IV varchar (16) )";
                sqlCmd.ExecuteNonQuery();
                
                // (VideoFileID, FrameNo) is unique with REPLACE, so re-adding the same frame of a
                // video deletes the old row, and its thumbnail ID, and inserts a new one.
                sqlCmd.CommandText = "CREATE TABLE Thumbnail (ID integer primary key autoincrement, VideoFileID integer , Image blob , Width integer, Height integer, FrameTimeMS real, FrameNo integer, UNIQUE(VideoFileID,FrameNo) ON CONFLICT REPLACE  )";
                sqlCmd.ExecuteNonQuery();
                
                // The Genre attribute should either be an ID or a Title, not both...

                sqlCmd.CommandText = "CREATE TABLE Genre (ID integer primary key autoincrement , Title varchar (128) unique )";
                sqlCmd.ExecuteNonQuery();
                
                // GUID is unique with REPLACE: inserting an actor whose GUID matches an existing
                // row deletes that row and inserts the new one with a new ID.
                sqlCmd.CommandText = "CREATE TABLE Actor (ID integer primary key autoincrement, FirstName varchar (128), LastName varchar (128), Image blob, Bio varchar(256), Link varchar(256), GUID varchar(64), UNIQUE(GUID) ON CONFLICT REPLACE )";
                sqlCmd.ExecuteNonQuery();

                // Unlike the other link tables, ID here is a plain integer primary key without
                // AUTOINCREMENT, so SQLite may reuse the IDs of deleted rows.
                sqlCmd.CommandText = "CREATE TABLE Cast (ID integer primary key, VideoFileID integer, ActorID integer, UNIQUE(VideoFileID, ActorID) ON CONFLICT REPLACE )";
                sqlCmd.ExecuteNonQuery();


                // Video tags and thumbnail tags share this table. RemoveTagsFromVideo and
                // RemoveTagsFromThumbnails check both link tables before they delete a row here.
                sqlCmd.CommandText = "CREATE TABLE Tags (ID integer primary key autoincrement, Name varchar (128) unique)";
                sqlCmd.ExecuteNonQuery();

                //videofileid and ID is uniqe to enable re-tagging without uniqueness errors.
                //This Table ensures Keyword Uniquness
                sqlCmd.CommandText = "CREATE TABLE TaggedVideos ( ID integer primary key autoincrement, VideoFileID integer, TagID integer, UNIQUE(VideoFileID, TagID) ON CONFLICT REPLACE )";
                // Re-tagging a video with a tag it already has replaces the link row instead of
                // raising a unique-constraint error.
                sqlCmd.ExecuteNonQuery();
                
                // Actor tags have their own name table, separate from the Tags table used for
                // videos and thumbnails.
                sqlCmd.CommandText = "CREATE TABLE ActorTags (ID integer primary key autoincrement, Name varchar (128) unique)";
                sqlCmd.ExecuteNonQuery();

                //videofileid and ID is uniqe to enable re-tagging without uniqueness errors.
                //This Table ensures Keyword Uniquness
                sqlCmd.CommandText = "CREATE TABLE TaggedActors ( ID integer primary key autoincrement, ActorID integer, ActorTagID integer, UNIQUE(ActorID, ActorTagID) ON CONFLICT REPLACE )";
                sqlCmd.ExecuteNonQuery();
                
                // The genres are inserted in this order into a freshly created table, so
                // AUTOINCREMENT gives them IDs 1 to 28: "Not set" is 1, "Action" is 2 and "xxx" is
                // 28. MakePropertySearchString adds one to a query's genre value before comparing,
                // so a query genre of 1 matches ID 2.
                string[] genres = new string[] { "Not set",
                    "Action" , "Adventure","Animation","Biography","Comedy","Crime","Documentary","Drama","Family","Fantasy","Film-Noir",
    "Game-Show","History","Horror","Music","Musical","Mystery","News","Reality-TV","Romance","Sci-Fi","Sport","Talk-Show","Thriller","War","Western","xxx"
                } ;
                // All 28 inserts share one transaction and one commit instead of 28 separate
                // writes. The transaction is disposed when the using block ends.
                using (SQLiteTransaction sqlTrans = this.m_SqlCon.BeginTransaction())
                {
                    foreach (string s in genres)
                    {
                        sqlCmd.CommandText = "INSERT into Genre (Title) VALUES ('" + s + "')";
                        sqlCmd.ExecuteNonQuery();

                    }
                    sqlTrans.Commit();
                }
                // Reached only when every CREATE and the genre seeding succeeded, which means the
                // file was new. A new file already has Width and Height on Thumbnail, so no
                // conversion is needed.
                b_convert = false;

            }
            catch (Exception e)
            {
                // The usual outcome on an existing catalog. The message is only logged, and the
                // ALTER steps below still run.
                LogString("Error creating databasetable " + e.Message);

            }

            //Add Link attribute to actor...
            try
            {
                // Both ALTERs share one try. If the Link column already exists, the first ALTER
                // throws and GUID is not attempted either. A newly created catalog already has
                // both columns, so this step fails and is logged on every connect.
                sqlCmd.CommandText = "ALTER TABLE Actor ADD Link varchar(256)";
                sqlCmd.ExecuteNonQuery();
                sqlCmd.CommandText = "ALTER TABLE Actor ADD GUID varchar(64)";
                sqlCmd.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                LogString("Probably already up to date: " + e.Message);

            }

            try
            {
                // Each of the following column additions has its own try, so one column that
                // already exists does not block the others.
                sqlCmd.CommandText = "ALTER TABLE CompanionImage ADD ServerPath varchar(1024)";
                sqlCmd.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                LogString("CompanionImage probably already up to date: " + e.Message);

            }
            try
            {
                sqlCmd.CommandText = "ALTER TABLE ActorCompanionImage ADD ServerPath varchar(1024)";
                sqlCmd.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                LogString("ActorCompanionImage probably already up to date: " + e.Message);
            }
            try
            {
                // The three VideoFile columns share a try: once IV exists, the Encrypted and
                // ServerPath additions after it are skipped.
                sqlCmd.CommandText = "ALTER TABLE VideoFile ADD IV varchar(16)";
                sqlCmd.ExecuteNonQuery();
                sqlCmd.CommandText = "ALTER TABLE VideoFile ADD Encrypted varchar(1024)";
                sqlCmd.ExecuteNonQuery();
                sqlCmd.CommandText = "ALTER TABLE VideoFile ADD ServerPath varchar(1024)";
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                LogString("VideoFile probably already up to date: " + e.Message);
            }

            if (b_convert == true)
            {
                // Runs only for a file that needed the first four tables but already had later
                // ones. See b_convert above.
                try
                {
                    sqlCmd.CommandText = "ALTER TABLE Thumbnail ADD Width integer";
                    sqlCmd.ExecuteNonQuery();
                    sqlCmd.CommandText = "ALTER TABLE Thumbnail ADD Height integer";
                    sqlCmd.ExecuteNonQuery();
                    
                }
                catch (Exception e)
                {
                    LogString("Error converting databasetable " + e.Message);
                
                }

            }

            try
            {
                // Chained the same way: when VideoFile.FileSize already exists, the SHA256
                // additions to VideoFile and to CompanionImage are not attempted.
                sqlCmd.CommandText = "ALTER TABLE VideoFile ADD FileSize integer";
                sqlCmd.ExecuteNonQuery();
                sqlCmd.CommandText = "ALTER TABLE VideoFile ADD SHA256 varchar (256)";
                sqlCmd.ExecuteNonQuery();
                sqlCmd.CommandText = "ALTER TABLE CompanionImage ADD SHA256 varchar (256)";
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                LogString("Error converting databasetable " + e.Message);
            }

            try
            {
                // Speeds up the per-video thumbnail lookups that GetThumbnailsForVideo,
                // GetThumbnailsIDsForVideo and RemoveVideoByID run. On later connects the index
                // exists, the statement fails, and the failure is only logged.
                sqlCmd.CommandText = "CREATE INDEX 'thumbnail_videofileid_idx' on 'Thumbnail' ('VideoFileID' ASC)";
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                LogString("Adding indexes "+e.Message);
                
            }
            sqlCmd.Dispose();    


        }

        /// <summary>
        /// Makes sure a "pw" setting exists. GetSetting returns "" when the key has no row, because
        /// its lookup fails and is caught there. In that case, and also when the stored value is
        /// the empty string, the fixed default value is written.
        /// </summary>
        private void InitDefaultSettings()
        {
            try
            {
                string pw = GetSetting("pw");
                if (pw == "")
                    SetSetting("pw", "<DEFAULT_PASSWORD>");
            }
            catch (Exception e)
            {
                // Failures here go to the console only, not through LogString, so they never reach
                // the log file.
                Console.WriteLine(e.Message);
            }


        }

        /// <summary>
        /// Returns a message string when no catalog is connected. Otherwise it opens a closed
        /// connection for the query and afterwards closes it again only if it was Closed when the
        /// method began. An open connection stays open, and one that was in another state is left
        /// open after the call.
        /// </summary>
        public String GetServerVersion()
        {
            IDbConnection dbConn = this.m_SqlCon;
            if (dbConn == null)
                return "No connected catalog";

            ConnectionState connState = dbConn.State;

            // Open connection if it is closed
            if (connState != ConnectionState.Open)
            {
                dbConn.Open();
            }
            try
            {
                IDbCommand command = dbConn.CreateCommand();
                command.CommandText = "SELECT @@version";
                // ExecuteScalar returns the first column of the first row. The string cast assumes
                // that value is text or null.
                return (string)command.ExecuteScalar();
            }
            finally
            {
                // Close connection if it was closed
                // before we started using it
                if (connState == ConnectionState.Closed)
                {
                    dbConn.Close();
                }
            }
        }

        /// <summary>
        /// The file and the console are independent outputs: a message goes to each one that is
        /// enabled, so it can appear in both, in one or in neither.
        /// </summary>
        public void LogString(String message)
        {
            if (this.m_LogFile != null)
                this.m_LogFile.WriteLine(message);

            if (this.m_LogToConsole == true)
                Console.WriteLine(message);
        }
        public void SetLogToConsole(bool enable)
        {
            this.m_LogToConsole = enable;
        }

        /// <summary>
        /// Replaces any current log file. File.CreateText creates the file or truncates an existing
        /// one, so earlier content at that path is lost. The writer buffers output, and
        /// CloseLogFile flushes it by closing.
        /// </summary>
        public void SetLogFile(string log_file_path)
        {
            try
            {
                if (this.m_LogFile != null)
                    this.m_LogFile.Close();

                this.m_LogFile = System.IO.File.CreateText(log_file_path);
                this.LogString("FileLogging started");

            }
            catch (Exception e)
            {
                // The failure message goes through LogString, so it appears only where the console
                // output or an earlier file is still active.
                this.LogString("Failed to open log file\n" + e.Message);

            }

        }
        /// <summary>
        /// Closes the writer and clears the field. Calling it again, or before any SetLogFile, does
        /// nothing.
        /// </summary>
        public void CloseLogFile()
        {
            if (this.m_LogFile != null)
                this.m_LogFile.Close();
            this.m_LogFile = null;
        }

        public ConnectionStatus GetConnectionStatus()
        {
            return this.m_ConnectionStatus;
        }

        public String GetLastError()
        {
            return this.m_LastError;
        }

        /// <summary>
        /// Closes and drops the connection. m_ConnectionStatus keeps its last value, so
        /// GetConnectionStatus can still report CONNECTED after this call.
        /// </summary>
        public void Disconnect()
        {
            if (this.m_SqlCon != null)
                this.m_SqlCon.Close();
            this.m_SqlCon = null;
        }


        /// <summary>
        /// Keeps in dst_b only the rows whose col_name value also occurs in src_a. Example: dst_b
        /// keys {1,2,3} and src_a keys {2,5} remove rows 1 and 3 from dst_b and leave row 2. src_a
        /// itself is not changed.
        /// </summary>
        private void JoinDataTable(DataTable src_a, DataTable dst_b, String col_name)
        {
            Hashtable removed_items = new Hashtable();

            //Add all items form destination into the table
            foreach (DataRow row_b in dst_b.Rows)
            {
                // Hashtable.Add throws ArgumentException when two dst_b rows share a key, so dst_b
                // must hold unique values in col_name.
                removed_items.Add(row_b[col_name], row_b);
            }

            //try to find src in the dest table...
            foreach (DataRow row_a in src_a.Rows)
            {
                if (removed_items.Contains(row_a[col_name]) == true)
                    removed_items.Remove(row_a[col_name]);
            }

            //remove the items that where not found in the table a
            foreach (DataRow row_to_remove in removed_items.Values)
            {

                dst_b.Rows.Remove(row_to_remove);
            }
        }

        /// <summary>
        /// Rebuilds the whole database file to reclaim free pages. A failure is stored in
        /// m_LastError, and an empty m_LastError after the call means the VACUUM succeeded.
        /// </summary>
        public void Vacuum()
        {
            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";
            try
            {
sqlCmd.CommandText = "VACUUM;";
sqlCmd.ExecuteNonQuery();
}
catch (Exception e)
{
    this.m_LastError = e.Message;

}

sqlCmd.Dispose();
        }

        /// <summary>
        /// Collects the tag links of several thumbnails by running one query per thumbnail. No
        /// de-duplication is done, so a tag attached to two of the given thumbnails appears twice,
        /// once per link.
        /// </summary>
        public Tag[] GetTagsForThumbs(long[] selected_thumbs)
        {
            System.Collections.ObjectModel.Collection<Tag> tag_list = new System.Collections.ObjectModel.Collection<Tag>();
            DataSet ds = new DataSet();

            // A null or empty list skips the database entirely and returns an empty array.
            if (selected_thumbs != null && selected_thumbs.Length > 0)
            {
                SQLiteCommand sqlCmd = new SQLiteCommand();

                sqlCmd = this.m_SqlCon.CreateCommand();

                //build the query
                foreach (int selected_thumb in selected_thumbs)
                {
                    int t = (int)selected_thumb;

                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                    DataSet tempDs = new DataSet();
                    // IDs are written as quoted text such as '5'. SQLite applies the integer
                    // column's affinity to that text, so the comparison still matches the stored
                    // integer 5. row["ID"] below reads the first ID column of SELECT *, which is
                    // TaggedThumbnails.ID, the link row, because the data adapter renames the
                    // later Tags.ID column to ID1.
                    sqlCmd.CommandText = "SELECT * FROM TaggedThumbnails JOIN Tags ON TaggedThumbnails.TagID = Tags.ID WHERE TaggedThumbnails.ThumbnailID ='" + t + "'";
                    adapter.Fill(tempDs);

                    //loop thrue the result
                    foreach (DataRow tempRow in tempDs.Tables[0].Rows)
                    {
                        String name = (String)tempRow["Name"];
                        Tag tag = new Tag();
                        tag.Name = name;
                        // This TagID is the TaggedThumbnails link ID, which is the value
                        // RemoveTagsFromThumbnails takes.
                        tag.TagID = Convert.ToInt32(tempRow["ID"]);

                        tag_list.Add(tag);
                    }
                }
              
            }
            return tag_list.ToArray();
        }

        /// <summary>
        /// Deletes one thumbnail tag link and, if that was the last use of the tag, deletes the tag
        /// itself. Returns true only when the Tags row was removed. Example: a tag on one thumbnail
        /// and one video keeps its Tags row here (thumbnail count 0, video count 1) and the method
        /// returns false. The method has no catch, so an unknown link ID throws at Rows[0] and the
        /// exception reaches the caller.
        /// </summary>
        public bool RemoveTagsFromThumbnails(long TagInstanceID)
        {
            bool b_tag_removed = false;
            SQLiteCommand sqlCmd = new SQLiteCommand();
            sqlCmd = this.m_SqlCon.CreateCommand();

            sqlCmd.CommandText = "SELECT * FROM TaggedThumbnails WHERE ID = '" + TagInstanceID + "'";
            SQLiteDataAdapter adapter_t = new SQLiteDataAdapter(sqlCmd);
            DataSet tempDs_t = new DataSet();
            adapter_t.Fill(tempDs_t);
            // The tag ID must be read before the link row is deleted, because after the deletion
            // it cannot be found any more.
            int tag_id = Convert.ToInt32(tempDs_t.Tables[0].Rows[0]["TagID"]);

            //Remove tag by TaggedThumbnails instance
            sqlCmd.CommandText = "DELETE from TaggedThumbnails WHERE ID = '" + TagInstanceID + "'";
            sqlCmd.ExecuteNonQuery();

            //see if the tag is used by other thumbs
            sqlCmd.CommandText = "SELECT COUNT(*) AS NofTags FROM TaggedThumbnails WHERE TagID = '" + tag_id + "'";
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
            DataSet tempDs = new DataSet();
            adapter.Fill(tempDs);
            int nof_tags = Convert.ToInt32(tempDs.Tables[0].Rows[0]["NofTags"]);

            //See if it is used by videos as well
            sqlCmd.CommandText = "SELECT COUNT(*) AS NofTags FROM TaggedVideos WHERE TagID = '" + tag_id + "'";
            SQLiteDataAdapter adapter2 = new SQLiteDataAdapter(sqlCmd);
            DataSet tempDsVideos = new DataSet();
            adapter2.Fill(tempDsVideos);
            int nof_video_tags = Convert.ToInt32(tempDsVideos.Tables[0].Rows[0]["NofTags"]);

            // Tags are shared between videos and thumbnails, so a tag is dropped only when neither
            // link table still refers to it.
            if (nof_tags == 0 && nof_video_tags==0)
            {
                sqlCmd.CommandText = "DELETE from Tags WHERE ID = '" + tag_id+ "'";
                sqlCmd.ExecuteNonQuery();

                b_tag_removed = true;
            }
            sqlCmd.Dispose();    

            return b_tag_removed;
        }

        /// <summary>
        /// Mirror of RemoveTagsFromThumbnails for video tag links. It takes a TaggedVideos ID, such
        /// as the TagID values returned by GetTagsForVideos, removes that link, and deletes the tag
        /// when no video or thumbnail uses it any more. Returns true only in that case. An unknown
        /// ID throws at Rows[0], and the exception is not caught.
        /// </summary>
        public bool RemoveTagsFromVideo(long TagInstanceID)
        {

            bool b_tag_removed = false;

            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            //fetch  tagid
            int tag_id;

            sqlCmd.CommandText = "SELECT * FROM TaggedVideos WHERE ID = '" + TagInstanceID + "'";
            SQLiteDataAdapter adapter_t = new SQLiteDataAdapter(sqlCmd);
            DataSet tempDs_t = new DataSet();
            adapter_t.Fill(tempDs_t);
            // Read before the delete below, for the same reason as in RemoveTagsFromThumbnails.
            tag_id = Convert.ToInt32(tempDs_t.Tables[0].Rows[0]["TagID"]);

            //Remove tag bu TaggedVideos instance
            sqlCmd.CommandText = "DELETE from TaggedVideos WHERE ID = '" + TagInstanceID + "'";
            sqlCmd.ExecuteNonQuery();

            //See if it is used by Thumbnails
            sqlCmd.CommandText = "SELECT COUNT(*) AS NofTags FROM TaggedThumbnails WHERE TagID = '" + tag_id + "'";
            SQLiteDataAdapter adapter_th = new SQLiteDataAdapter(sqlCmd);
            DataSet tempDs_th = new DataSet();
            adapter_th.Fill(tempDs_th);
            int nof_tags = Convert.ToInt32(tempDs_th.Tables[0].Rows[0]["NofTags"]);

            //See if it is used by videos as well
            sqlCmd.CommandText = "SELECT COUNT(*) AS NofTags FROM TaggedVideos WHERE TagID = '" + tag_id + "'";
            SQLiteDataAdapter adapter_v = new SQLiteDataAdapter(sqlCmd);
            DataSet tempDs_v = new DataSet();
            adapter_v.Fill(tempDs_v);
            int nof_video_tags = Convert.ToInt32(tempDs_v.Tables[0].Rows[0]["NofTags"]);

            if (nof_tags == 0 && nof_video_tags == 0)
            {
                sqlCmd.CommandText = "DELETE from Tags WHERE ID = '" + tag_id + "'";
                sqlCmd.ExecuteNonQuery();

                b_tag_removed = true;
            }

            sqlCmd.Dispose();        
            return b_tag_removed;
        }

        /// <summary>
        /// Returns one Tag per TaggedVideos link for any of the given videos. TagID holds the link
        /// ID, TaggedVideos.ID, which RemoveTagsFromVideo expects. DISTINCT cannot merge anything
        /// because link IDs are unique, so a tag shared by two selected videos appears twice. An
        /// empty array leaves the WHERE clause with no condition, and the resulting SQL error is
        /// not caught here.
        /// </summary>
        public Tag[] GetTagsForVideos(long[] selected_videos)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            System.Collections.ObjectModel.Collection<Tag> tag_list = new System.Collections.ObjectModel.Collection<Tag>();

            SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
            DataSet ds = new DataSet();
            sqlCmd.CommandText = "SELECT DISTINCT ";
            sqlCmd.CommandText += "TaggedVideos.ID,";
            sqlCmd.CommandText += " Name FROM TaggedVideos JOIN Tags ON TaggedVideos.TagID = Tags.ID WHERE ";

            {
                String sep = "";
                // Builds an OR chain. For videos [4, 9] the clause becomes
                // TaggedVideos.VideoFileID ='4' OR TaggedVideos.VideoFileID ='9'.
                foreach (long video_id in selected_videos)
                {
                    sqlCmd.CommandText += sep;
                    sqlCmd.CommandText += " TaggedVideos.VideoFileID ='" + video_id + "'";
                    sep = " OR ";
                }
            }
            adapter.Fill(ds);

            //loop thrue the result
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                Tag tag = new Tag();
                tag.Name = (String)row["Name"];
                tag.TagID = Convert.ToInt32(row["ID"]);
                tag_list.Add(tag);
            }
            sqlCmd.Dispose();        
            return tag_list.ToArray();
        }

        //Returns -1 on failure
        public int GetVideoFileIDForCompanionImage(String path)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();


            int video_file_id = -1;

            SQLiteDataAdapter adapter;
            DataSet ds = new DataSet();
            sqlCmd.CommandText = "SELECT VideoFileID FROM CompanionImage WHERE Path = @path";
            sqlCmd.Parameters.AddWithValue("@path", path);

            adapter = new SQLiteDataAdapter(sqlCmd);
            adapter.Fill(ds);

            if (ds.Tables[0].Rows.Count > 0)
                video_file_id = Convert.ToInt32(ds.Tables[0].Rows[0]["VideoFileID"]);
            sqlCmd.Dispose();    

            return video_file_id;
        }

        /// <summary>
        /// Sets one column of a CompanionImage row. The column name is inserted into the SQL text
        /// as given, so it must be a real column name. The value is written as a quoted text
        /// literal with its quotes doubled, and SQLite converts it according to the column's type
        /// affinity. Errors go to m_LastError.
        /// </summary>
        public void SetCompanionImageProperty(long image_id, string property_name, string value)
        {

            SQLiteCommand sqlCmd = new SQLiteCommand();
            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";

            try
            {
                String escaped_value = EscapeQuotes(value);
                String escaped_property_name = EscapeQuotes(property_name);

                // Example: property "Path" with value "O'Neil.jpg" for image 3 produces UPDATE
                // CompanionImage SET Path = 'O''Neil.jpg' WHERE ID ='3'.
                sqlCmd.CommandText = "UPDATE CompanionImage SET " + escaped_property_name + " = '" + escaped_value + "' WHERE ID ='" + image_id + "'";
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }
            sqlCmd.Dispose();
        }

        /// <summary>
        /// Returns the front and back cover companion IDs of every CoverImages row. The VideoFileID
        /// of each row is not copied into the result. A NULL cover ID makes Convert.ToInt32 throw;
        /// the catch then keeps only the rows converted before it. m_LastError is not reset at the
        /// start.
        /// </summary>
        public CoverImage[] GetAllCoverImages()
        {
            System.Collections.ObjectModel.Collection<CoverImage> cover_images = new System.Collections.ObjectModel.Collection<CoverImage>();

            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            
            try
            {
                SQLiteDataAdapter adapter;
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT * FROM CoverImages";

                adapter = new SQLiteDataAdapter(sqlCmd);
                adapter.Fill(ds);

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    CoverImage cm = new CoverImage();

                    cm.FrontCoverCompanionID = Convert.ToInt32(row["FrontCoverID"]);
                    cm.BackCoverCompanionID = Convert.ToInt32(row["BackCoverID"]);

                    cover_images.Add(cm);
                }
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;
            }
            sqlCmd.Dispose();    

            return cover_images.ToArray();
        
        }

        /// <summary>
        /// Lists only tags that are linked to at least one video, ordered by name without regard to
        /// case. Here TagID is the Tags.ID of the tag itself, not a link ID as in GetTagsForVideos.
        /// </summary>
        public Tag[] GetAllVideoTags()
        {
            System.Collections.ObjectModel.Collection<Tag> tag_list = new System.Collections.ObjectModel.Collection<Tag>();

            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";

            try
            {
                SQLiteDataAdapter adapter;
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT DISTINCT Tags.ID, Name FROM Tags INNER JOIN TaggedVideos ON taggedvideos.TagID = Tags.ID Order by Name COLLATE NOCASE";

                adapter = new SQLiteDataAdapter(sqlCmd);
                
                adapter.Fill(ds);

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    Tag tag = new Tag();

                    tag.Name = row["Name"] as String;
                    tag.TagID = Convert.ToInt32(row["ID"]);
                    tag_list.Add(tag);
                }
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;
            }
            sqlCmd.Dispose();    
            return tag_list.ToArray();
        }


        /// <summary>
        /// Returns every tag name, including tags that are not linked to anything, ordered without
        /// regard to case. Unlike the Tag-array methods, it returns null rather than an empty array
        /// when the query fails.
        /// </summary>
        public String[] GetAllTagNames()
        {
            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();
            sqlCmd = this.m_SqlCon.CreateCommand();
            String[] result = null;

            this.m_LastError = "";

            try
            {
                SQLiteDataAdapter adapter;
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT DISTINCT Name FROM Tags Order by Name COLLATE NOCASE";

                adapter = new SQLiteDataAdapter(sqlCmd);
                adapter.Fill(ds);

                result = new string[ds.Tables[0].Rows.Count];

                int cnt = 0;
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    String tag = row["Name"] as String;
                    // A NULL name becomes a null element, because as String yields null for
                    // DBNull.
                    result[cnt++] = tag;
                }
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            sqlCmd.Dispose();        


            return result;
            }

        /// <summary>
        /// Lists every actor tag with its ActorTags ID, ordered without regard to case. There is no
        /// try block, so database errors reach the caller and m_LastError is left unchanged.
        /// </summary>
        public Tag[] GetAllActorTags()
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            System.Collections.Generic.List<Tag> tag_list = new System.Collections.Generic.List<Tag>();

            SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
            DataSet ds = new DataSet();
            sqlCmd.CommandText = "SELECT ID, Name FROM ActorTags order by Name COLLATE NOCASE";
            adapter.Fill(ds);
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                Tag tag = new Tag();
                tag.Name = (String)row["Name"];
                tag.TagID = Convert.ToInt32(row["ID"]);
                tag_list.Add(tag);
            }
            sqlCmd.Dispose();    

            return tag_list.ToArray();
        }

        /// <summary>
        /// Returns the actor's tag links ordered by tag name. Because SELECT * starts with
        /// TaggedActors, row["ID"] is the TaggedActors link ID, the value DeleteTaggedActors and
        /// GetActorTagIDFromTaggedActorID take. This ORDER BY has no COLLATE NOCASE, so it compares
        /// case-sensitively, unlike GetAllActorTags.
        /// </summary>
        public Tag[] GetActorTags(long actor_id)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            this.m_LastError = "";

            System.Collections.Generic.List<Tag> tag_list = new System.Collections.Generic.List<Tag>();
            try
            {
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();
                sqlCmd.CommandText = "SELECT * FROM TaggedActors JOIN ActorTags ON TaggedActors.ActorTagID = ActorTags.ID WHERE TaggedActors.ActorID ='" + actor_id + "' ORDER by ActorTags.Name";
                adapter.Fill(ds);
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    Tag tag = new Tag();
                    tag.Name = (String)row["Name"];
                    tag.TagID = Convert.ToInt32(row["ID"]);
                    tag_list.Add(tag);
                }
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            sqlCmd.Dispose();    

            return tag_list.ToArray();
        }

        /// <summary>
        /// Loads one actor by ID. There is no catch: an unknown ID throws at Rows[0], and a NULL
        /// FirstName, LastName or Bio throws at the string cast. NULL Link and GUID become "", and
        /// a missing image becomes null.
        /// </summary>
        public Actor GetActor(int actor_id)
        {
            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();
            sqlCmd = this.m_SqlCon.CreateCommand();

            Actor actor = new Actor();
            SQLiteDataAdapter adapter;
            DataSet ds = new DataSet();
            sqlCmd.CommandText = "SELECT * FROM Actor WHERE ID = '" + actor_id + "'";
            adapter = new SQLiteDataAdapter(sqlCmd);
            adapter.Fill(ds);

            DataRow row = ds.Tables[0].Rows[0];

            actor.ID = Convert.ToInt32(row["ID"]);
            actor.FirstName = (String)row["FirstName"];
            actor.LastName = (String)row["LastName"];
            actor.Bio = (string)row["Bio"];
            if (row["Link"] is DBNull)
                actor.Link = "";
            else
                actor.Link = (string) row["Link"];

            if (row["GUID"] is DBNull)
                actor.GUID = "";
            else
                actor.GUID = (string)row["GUID"];
            
            // as byte[] turns a DBNull image into null instead of throwing, so callers must handle
            // Image == null.
            actor.Image = row["Image"] as byte[];


            adapter.Dispose();
            ds.Dispose();

            sqlCmd.Dispose();           
            return actor;
        }

        /// <summary>
        /// Doubles single quotes so that a value can sit inside a '...' SQL literal, for example
        /// "O'Brien" becomes "O''Brien". Null becomes "", so the fields it feeds are stored as
        /// empty text rather than NULL.
        /// </summary>
        public static string EscapeQuotes( string str)
        {
            if(str==null)
                return "";

            return str.Replace("'", "''");
        }

        /// <summary>
        /// Inverse of EscapeQuotes for read-back values: "O''Brien" becomes "O'Brien". A null
        /// argument throws a NullReferenceException.
        /// </summary>
        public static string UnescapeQuotes(string str)
        {

            return str.Replace("''", "'");
        }

        /// <summary>
        /// Deletes an actor tag only when no TaggedActors row still refers to it. While the tag is
        /// in use, nothing happens and no error is set, so callers cannot tell the two outcomes
        /// apart from m_LastError.
        /// </summary>
        public void DeleteActorTag(long actor_tag_id)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";
                
            try
            {
                //see if the tag is used by other actors
                sqlCmd.CommandText = "SELECT COUNT(*) AS NofTags FROM TaggedActors WHERE ActorTagID = '" + actor_tag_id + "'";
                SQLiteDataAdapter adapter_v = new SQLiteDataAdapter(sqlCmd);
                DataSet tempDs_v = new DataSet();
                adapter_v.Fill(tempDs_v);
                int nof_video_tags = Convert.ToInt32(tempDs_v.Tables[0].Rows[0]["NofTags"]);

                if (nof_video_tags == 0)
                {
                    sqlCmd.CommandText = "DELETE from ActorTags WHERE ID = '" + actor_tag_id + "'";
                    sqlCmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            sqlCmd.Dispose();        

        }

        /// <summary>
        /// Links an actor to an existing actor tag by ID, without checking that either exists.
        /// Because of the table's REPLACE rule, linking the same pair again replaces the old link
        /// row, which gets a new ID.
        /// </summary>
        public void AddActorTag(long actor_id, long tag_id)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";
                

            try
            {
                String query = "INSERT into TaggedActors (ActorID, ActorTagID) VALUES ('" + actor_id + "','" + tag_id + "')";
                sqlCmd.CommandText = query;
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }
            sqlCmd.Dispose();        
        }

        public void RemoveActorCompanionImage(long image_id)
        {

            SQLiteCommand sqlCmd = new SQLiteCommand();
            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";

            try
            {
                sqlCmd.CommandText = "DELETE From ActorCompanionImage WHERE ID = '" + image_id + "'";
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }
            sqlCmd.Dispose();        
        
        }
        /// <summary>
        /// Finds the actor tag by name, creating it if missing, and then adds the actor link unless
        /// that exact link already exists. The lookup and the creation are outside the try, so
        /// errors there reach the caller. Only errors in the link step are recorded in m_LastError.
        /// </summary>
        public void TagActor(long actor_id, String tag_text)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            // The adapter keeps a reference to sqlCmd as its select command. The later Fill(ds2)
            // therefore runs whatever CommandText sqlCmd holds at that moment, which is the
            // TaggedActors check.
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
            DataSet ds = new DataSet();
            sqlCmd.CommandText = "SELECT ID FROM ActorTags WHERE Name = @tag_text";
            sqlCmd.Parameters.AddWithValue("@tag_text", tag_text);
            adapter.Fill(ds);

            int tag_id;

            if (ds.Tables[0].Rows.Count == 0) //Add a new tag...
            {
                // Reuses the @tag_text parameter that was bound for the lookup. The parameters are
                // cleared only after this insert.
                sqlCmd.CommandText = "INSERT into ActorTags (Name) VALUES (@tag_text)";
                sqlCmd.ExecuteNonQuery();
                // The statements that follow have no parameters, so the bound @tag_text is removed
                // before they run. The else branch clears it for the same reason.
                sqlCmd.Parameters.Clear();

                sqlCmd.CommandText = "select last_insert_rowid()";
                // last_insert_rowid() returns the ID of the ActorTags row just inserted on this
                // connection.
                tag_id = Convert.ToInt32(sqlCmd.ExecuteScalar());
            }
            else//Reuse the exisiting tag
            {
                sqlCmd.Parameters.Clear();
                tag_id = Convert.ToInt32( ds.Tables[0].Rows[0]["ID"]);
            }


           try
            {

            //check tag does not already exist for this actor
            DataSet ds2 = new DataSet();
            sqlCmd.CommandText = "SELECT * FROM TaggedActors WHERE ActorTagID ='" + tag_id + "' AND ActorID = '"+actor_id+"'";
            adapter.Fill(ds2);

            // Checked explicitly, so an existing link keeps its ID. Without this check the table's
            // REPLACE rule would swap in a new row with a new ID.
            if (ds2.Tables[0].Rows.Count == 0)
            {
                    String query = "INSERT into TaggedActors (ActorID, ActorTagID) VALUES ('" + actor_id + "','" + tag_id + "')";
                    sqlCmd.CommandText = query;
                    sqlCmd.ExecuteNonQuery();
                }
            }
           catch (Exception e)
           {
               this.m_LastError = "Error adding tag " + e.Message;

           }
            sqlCmd.Dispose();        

        }

        /// <summary>
        /// Removes one actor-tag link by its TaggedActors ID. The ActorTags row stays;
        /// DeleteActorTag removes it once nothing refers to it.
        /// </summary>
        public void DeleteTaggedActors(long tagged_actor_id)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";

            try
            {
                sqlCmd.CommandText = "DELETE From TaggedActors WHERE ID = '" + tagged_actor_id + "'";
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            sqlCmd.Dispose();        


        }

        /// <summary>
        /// Maps a TaggedActors link ID to its ActorTags ID. An unknown link throws at Rows[0], and
        /// nothing catches it.
        /// </summary>
        public int GetActorTagIDFromTaggedActorID(long tag_id)
        {

            SQLiteCommand sqlCmd = new SQLiteCommand();
            sqlCmd = this.m_SqlCon.CreateCommand();


            sqlCmd.CommandText = "SELECT * FROM TaggedActors WHERE ID = '" + tag_id+ "'";
            SQLiteDataAdapter adapter_t = new SQLiteDataAdapter(sqlCmd);
            DataSet tempDs_t = new DataSet();
            adapter_t.Fill(tempDs_t);
            int actor_tag_id = Convert.ToInt32(tempDs_t.Tables[0].Rows[0]["ActorTagID"]);
            sqlCmd.Dispose();        

            return actor_tag_id;
        }
        /// <summary>
        /// Returns -1 on failure
        /// </summary>
        /// <param name="tag_text"></param>
        /// <returns></returns>
        public int GetActorTagID(String tag_text)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();
            sqlCmd = this.m_SqlCon.CreateCommand();
            int tag_id = -1;
            this.m_LastError = "";

            try
            {

                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();
                sqlCmd.CommandText = "SELECT ID FROM ActorTags WHERE Name = @tag_text";
                sqlCmd.Parameters.AddWithValue("@tag_text", tag_text);
                adapter.Fill(ds);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    tag_id = Convert.ToInt32(ds.Tables[0].Rows[0]["ID"]);
                }
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }
            sqlCmd.Dispose();        
            return tag_id;
        }


        /// <summary>
        /// Inserts a new actor tag and returns its ID. Name is unique, so an existing name makes
        /// the insert fail. The method then returns -1 and puts the constraint message in
        /// m_LastError.
        /// </summary>
        public int CreateActorTag(String tag_text)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            int tag_id = -1;
            this.m_LastError = "";

            try
            {
                sqlCmd.CommandText = "INSERT into ActorTags (Name) VALUES (@tag_text)";
                sqlCmd.Parameters.AddWithValue("@tag_text", tag_text);
                sqlCmd.ExecuteNonQuery();
                sqlCmd.Parameters.Clear();

                sqlCmd.CommandText = "select last_insert_rowid()";
                tag_id = Convert.ToInt32(sqlCmd.ExecuteScalar());
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            sqlCmd.Dispose();        
            return tag_id;
        }


        /// <summary>
        /// Adds or replaces an actor companion image and returns its row ID, or -1 on failure. If
        /// the same (actor, path, server path) triple already exists, REPLACE deletes the old row,
        /// so the returned ID is a new one and the old ID is no longer valid.
        /// </summary>
        public long AddActorCompanionImage(long actor_id, string path, string server_path)
        {
            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";
            long image_id = -1;


            try
            {
                // The actor ID is written into the SQL text, while the two paths are bound as
                // parameters and need no quote escaping.
                sqlCmd.CommandText = "INSERT OR REPLACE into ActorCompanionImage (ActorID,Path,ServerPath ) VALUES ('" + actor_id + "', @path, @server_path)";
                sqlCmd.Parameters.AddWithValue("@path", path);
                sqlCmd.Parameters.AddWithValue("@server_path", server_path);
                sqlCmd.ExecuteNonQuery();
                sqlCmd.Parameters.Clear();

                sqlCmd.CommandText = "select last_insert_rowid()";
                image_id = Convert.ToInt32(sqlCmd.ExecuteScalar());
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            sqlCmd.Dispose();        
            return image_id;
        }

        /// <summary>
        /// Same as SetCompanionImageProperty but for ActorCompanionImage rows: the column name is
        /// inserted as given, and the value is written as a quote-escaped text literal.
        /// </summary>
        public void SetActorCompanionImageProperty(long image_id, string property_name, string value)
        {
            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";

            try
            {
                String escaped_value = EscapeQuotes(value);
                String escaped_property_name = EscapeQuotes(property_name);

                sqlCmd.CommandText = "UPDATE ActorCompanionImage SET " + escaped_property_name + " = '" + escaped_value + "' WHERE ID ='" + image_id + "'";
                sqlCmd.ExecuteNonQuery();

            }

            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }
            sqlCmd.Dispose();        
        }


        /// <summary>
        /// Writes every text field of the actor, with null fields stored as "". The image column
        /// changes only when actor.Image is set; a null Image leaves the stored portrait unchanged
        /// instead of clearing it. Errors go to m_LastError, which is not reset first.
        /// </summary>
        public void UpdateActor(Actor actor)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            try
            {
                string bio = EscapeQuotes (actor.Bio);
                string f = EscapeQuotes (actor.FirstName);
                string l = EscapeQuotes (actor.LastName);
                string guid = EscapeQuotes(actor.GUID);
                string link = EscapeQuotes(actor.Link);
                if (actor.Image == null)
                {
                    sqlCmd.CommandText = "UPDATE Actor SET FirstName = '" + f + "', LastName = '" + l + "', Bio='" + bio + "', Link='"+link+"', GUID='"+guid+"' WHERE id='" + actor.ID + "'";
                }
                else
                {
                    sqlCmd.CommandText = "UPDATE Actor SET FirstName = '" + f + "', LastName = '" + l + "', Image = @photo, Bio='" + bio + "', Link='" + link + "', GUID='"+guid+"' WHERE id='" + actor.ID + "'";                
                    // The portrait is bound as a binary parameter with its exact length, so blob
                    // bytes never pass through the SQL text.
                    sqlCmd.Parameters.Add("@photo", DbType.Binary, actor.Image.Length).Value = actor.Image;
                }

                sqlCmd.ExecuteNonQuery();

                sqlCmd.Parameters.Clear();
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            sqlCmd.Dispose();        

        }


       

        //Returns -1 on failure
        public int AddActorToDB(Actor actor)
        {

            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            // Inserts the actor and returns the new row ID, or -1 on failure with the message in
            // m_LastError. Image is bound as a blob only when present. The REPLACE rule on GUID
            // means an existing actor with the same GUID is deleted and replaced by this row,
            // under a new ID.
            sqlCmd = this.m_SqlCon.CreateCommand();

            int actor_id = -1;
            this.m_LastError = "";

            try
            {
                string bio = EscapeQuotes(actor.Bio);
                string f = EscapeQuotes(actor.FirstName);
                string l = EscapeQuotes(actor.LastName);
                string guid = EscapeQuotes(actor.GUID);
                String link = EscapeQuotes(actor.Link);
                if (actor.Image != null)
                {
                    int Size = actor.Image.Length;
                    sqlCmd.CommandText = "INSERT into Actor (FirstName, LastName, Image, Bio, Link, GUID) VALUES ('" + f + "','" + l + "',@photo,'" + bio + "','"+link+"','"+guid+"')";
                    sqlCmd.Parameters.Add("@photo", DbType.Binary, Size).Value = actor.Image;
                }
                else
                {
                    sqlCmd.CommandText = "INSERT into Actor (FirstName, LastName, Bio, Link, GUID) VALUES ('" + f + "','" + l +  "','" + bio + "','"+link+"','"+guid+"')";

                }
                sqlCmd.ExecuteNonQuery();
                sqlCmd.Parameters.Clear();

                sqlCmd.CommandText = "select last_insert_rowid()";
                // Read right after the insert on the same connection, so it is this actor's row
                // ID.
                actor_id = Convert.ToInt32(sqlCmd.ExecuteScalar());
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            sqlCmd.Dispose();        
            return actor_id;

        }


        /// <summary>
        /// Lists the actor's companion images with their row IDs. Any doubled quotes found in
        /// stored paths are collapsed back to single quotes. On a failure, the images collected so
        /// far are returned and the message goes to m_LastError.
        /// </summary>
        public ActorCompanionImage[] GetActorCompanionImages(long actor_id)
        {

            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            System.Collections.ObjectModel.Collection<ActorCompanionImage> actor_images = new System.Collections.ObjectModel.Collection<ActorCompanionImage>();

            try
            {

                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT ID,Path,ServerPath FROM ActorCompanionImage WHERE ActorID = '" + actor_id + "'";

                adapter.Fill(ds);

                foreach (DataRowView row in ds.Tables[0].DefaultView)
                {
                    ActorCompanionImage image = new ActorCompanionImage();
                    image.ImageID = Convert.ToInt32(row["ID"]);
                    image.Path = row["Path"] as String;
                    if (image.Path != null)
                        image.Path = image.Path.Replace("''", "'");

                     image.ServerPath = row["ServerPath"] as String;
                    if (image.ServerPath != null)
                        image.ServerPath = image.ServerPath.Replace("''", "'");
                    actor_images.Add(image);

                }
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            sqlCmd.Dispose();        

            return actor_images.ToArray();
        }


        /// <summary>
        /// Returns the actor's portrait bytes. It returns null when the portrait is NULL, and also
        /// when the actor does not exist, in which case Rows[0] throws and the message is put in
        /// m_LastError.
        /// </summary>
        public byte[] GetActorPortrait(long actor_id)
        {
            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";
            byte[] portrait = null;

            try
            {
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT Image FROM Actor WHERE ID ='" + actor_id + "'";


                adapter.Fill(ds);
                portrait = ds.Tables[0].Rows[0]["Image"] as byte[];
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }
            sqlCmd.Dispose();        
            return portrait;
        }


        /// <summary>
        /// Returns the cast of one video. With exclude_portrait set, the Image column is left out
        /// of the SELECT, so no portrait blobs are loaded and every Image is null. NULL Link and
        /// GUID become "".
        /// </summary>
        public Actor[] GetActorsForVideo(Int64 VideoID, bool exclude_portrait)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            System.Collections.ObjectModel.Collection<Actor> list = new System.Collections.ObjectModel.Collection<Actor>();

            try
            {
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT DISTINCT Actor.ID, FirstName, LastName, Bio, Link, GUID";
                if(!exclude_portrait)
                    sqlCmd.CommandText +=", Image";
                // The join matches Actor.ID against Cast.ActorID, and VideoFileID below refers to
                // Cast.VideoFileID, the only table with that column.
                sqlCmd.CommandText += " FROM Actor JOIN Cast ON Actor.ID = ActorID ";
                sqlCmd.CommandText += "WHERE ";
                sqlCmd.CommandText += "VideoFileID ='" + VideoID + "' ";
                adapter.Fill(ds);

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    Actor actor = new Actor();
                    actor.ID = Convert.ToInt32(row["ID"]);
                    actor.FirstName = row["FirstName"] as String;
                    actor.LastName = row["LastName"] as String;
                    actor.Bio = row["Bio"] as String;
                    if (row["Link"] is DBNull)
                        actor.Link = "";
                    else
                        actor.Link = (String)row["Link"];

                    if (row["GUID"] is DBNull)
                        actor.GUID = "";
                    else
                        actor.GUID = (String)row["GUID"];

                    actor.Image = null;
                    if (!exclude_portrait)
                        actor.Image = row["Image"] as byte[];
                    list.Add(actor);
                }

            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;
            }
           
            sqlCmd.Dispose();        

            return list.ToArray();

        }
        /// <summary>
        /// Builds one of three queries. With no filters it selects every actor. With name filters
        /// only, it uses FirstName/LastName prefix matches joined with AND. With tags, it joins
        /// actor tags and keeps actors having all the given tags. Results are sorted by first and
        /// then last name. Errors are logged, not put in m_LastError, so m_LastError stays "" after
        /// this call.
        /// </summary>
        public Actor[] GetActors(String[] tag_filter, String surename_filter, string lastname_filter, bool skip_image_data)
        {
            System.Collections.ObjectModel.Collection<Actor> list = new System.Collections.ObjectModel.Collection<Actor>();

            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";
            try
            {
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();

                bool use_actor_tag_search = true;
                
                // A null or empty tag array turns off tag filtering. A null name filter is not
                // equal to "", so it counts as set and becomes LIKE '%', which matches every actor
                // whose name is not NULL.
                if (tag_filter == null || tag_filter.Length == 0)
                    use_actor_tag_search = false;

                if (!use_actor_tag_search && surename_filter == "" && lastname_filter == "")
                {
                    sqlCmd.CommandText = "SELECT * FROM Actor";
                }
                else
                {
                    String combined_flter_string = "";
                  
                    if (surename_filter != "")
                    {
                        // Prefix match: filter "Jo" gives FirstName LIKE 'Jo%'. SQLite's LIKE
                        // ignores case for ASCII letters.
                        combined_flter_string = combined_flter_string + " FirstName LIKE '" + EscapeQuotes(surename_filter) + "%'";
                    }
                    if (lastname_filter != "")
                    {
                       if (combined_flter_string != "")
                            combined_flter_string = combined_flter_string + " AND ";

                       combined_flter_string = combined_flter_string + "LastName LIKE '" + EscapeQuotes(lastname_filter) + "%'";
                    }

                    if (!use_actor_tag_search)
                    {
                        sqlCmd.CommandText = "SELECT * FROM Actor";
                        if (combined_flter_string != "")
                            sqlCmd.CommandText = sqlCmd.CommandText + " WHERE " + combined_flter_string;
                    }
                    else
                    {
                        // Example: tags ["a","b"] with first-name filter "Jo" produce ... WHERE
                        // FirstName LIKE 'Jo%' AND ActorTags.Name IN ('a' ,'b' ) GROUP BY Actor.ID
                        // HAVING Count(*) = 2, which keeps actors that carry both tags.
                        sqlCmd.CommandText = "SELECT * FROM Actor JOIN TaggedActors ON Actor.ID = TaggedActors.ActorID JOIN ActorTags ON TaggedActors.ActorTagID = ActorTags.ID WHERE ";

                        if(combined_flter_string != "")
                            sqlCmd.CommandText = sqlCmd.CommandText + combined_flter_string+ " AND ";

                        String comma = "";
                        String tag_list = "";
                        foreach (string tmp in tag_filter)
                        {
                            tag_list += comma;
                            tag_list = tag_list + "'" + EscapeQuotes(tmp) + "' ";
                            comma = ",";
                        }

                        sqlCmd.CommandText += " ActorTags.Name ";
                        sqlCmd.CommandText += "IN (";
                        sqlCmd.CommandText += tag_list;
                        sqlCmd.CommandText += ") ";
                        // Count(*) counts the matched link rows per actor and is compared with the
                        // number of array entries. A duplicate entry such as ["a","a"] requires 2
                        // while at most 1 row can match, so no actor is returned.
                        sqlCmd.CommandText += "GROUP BY Actor.ID HAVING Count(*) = " + tag_filter.Count();
                    }
                }
                //Sort after results
                sqlCmd.CommandText += " ORDER by Actor.FirstName, Actor.LastName ";

                // SELECT * is rewritten to a fixed column list so that the positional reads dr[0]
                // to dr[6] below line up whichever query shape was built. The Image column is only
                // added when image data is wanted.
                if (skip_image_data)
                    sqlCmd.CommandText = sqlCmd.CommandText.Replace("SELECT *", "SELECT Actor.ID, Actor.FirstName, Actor.LastName, Actor.Bio, Actor.Link, Actor.GUID");
                else
                    sqlCmd.CommandText = sqlCmd.CommandText.Replace("SELECT *", "SELECT Actor.ID, Actor.FirstName, Actor.LastName, Actor.Bio, Actor.Link, Actor.GUID, Actor.Image");
                adapter.Fill(ds);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    Actor actor = new Actor();
                    actor.ID = System.Convert.ToInt32(dr[0]);
                    actor.FirstName = dr[1] as String;
                    actor.LastName = dr[2] as String;
                    actor.Bio = dr[3] as String;
                    // Unlike GetActor, a NULL Link or GUID is not turned into "" here; the field
                    // keeps the Actor object's default value.
                    if(!(dr[4] is System.DBNull))
                        actor.Link = dr[4] as String;
                    if (!(dr[5] is System.DBNull))
                        actor.GUID = dr[5] as String;

                    actor.Image = null;
                    if (!skip_image_data)
                    {
                        try
                        {
                            // Column 6 exists only when image data was selected. as byte[] gives
                            // null for a NULL portrait.
                            actor.Image = dr[6] as byte[];
                        }
                        catch(Exception) 
                        { 
                        }
                    }
                 
                   
                    list.Add(actor);
                }


            }
            catch (Exception e)
            {
                this.LogString("Error loading actors from database " + e.Message);
            }
            
            sqlCmd.Dispose();             
           
            return list.ToArray();

        }

        /// <summary>
        /// Returns true when at least one Cast row joins this actor to an existing video. LIMIT 1
        /// stops after the first match. A query failure is logged and reported as false.
        /// </summary>
        public bool IsActorUsed(Int32 actor_id)
        {

            bool b_is_used = false;

            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            String s_search = "SELECT VideoFile.* FROM VideoFile JOIN Cast ON videofile.id = VideoFileID JOIN Actor ON ActorID = Actor.ID WHERE ";
            s_search = s_search + "Actor.ID = '" + actor_id + "' ";
            s_search += "Order by VideoFile.Title LIMIT 1";
            sqlCmd.CommandText = s_search;
            try
            {
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();


                adapter.Fill(ds);

                if (ds.Tables[0].Rows.Count > 0)
                {
                    b_is_used = true;
                }
            }
            catch (Exception e)
            {
                LogString(e.Message);
            }
            sqlCmd.Dispose();        
            return b_is_used;

        }

        /// <summary>
        /// Deletes the actor's cast links and then the actor row. TaggedActors and
        /// ActorCompanionImage rows for the actor are not touched. The two deletes do not share a
        /// transaction, so if the second fails, the cast links are already gone.
        /// </summary>
        public void DeleteActor(Int32 actor_id)
        {

            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            try
            {
                sqlCmd.CommandText = "DELETE FROM Cast WHERE ActorID = '" + actor_id + "'";
                sqlCmd.ExecuteNonQuery();

                sqlCmd.CommandText = "DELETE FROM Actor WHERE ID = '" + actor_id + "'";
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            sqlCmd.Dispose();        

        }



        /// <summary>
        /// Adds a cast link. Because of the table's REPLACE rule, adding the same pair again swaps
        /// in a new row instead of failing.
        /// </summary>
        public void AddActorToVideo(Int64 video_id, Int64 actor_id)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            try
            {
                this.m_LastError = "";
                sqlCmd.CommandText = "INSERT into Cast (VideoFileID, ActorID) VALUES ('" + video_id + "','" + actor_id + "')";
                sqlCmd.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            sqlCmd.Dispose();        
        }

        /// <summary>
        /// Removes exactly the link between this actor and this video; other videos' cast links
        /// stay.
        /// </summary>
        public void RemoveActorFromVideo(Int64 video_id, Int64 actor_id)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();
            sqlCmd = this.m_SqlCon.CreateCommand();

            try
            {
                this.m_LastError = "";
                sqlCmd.CommandText = "DELETE FROM Cast WHERE ActorID ='" + actor_id + "' AND VideoFileID='" + video_id + "'";
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;
            }
            sqlCmd.Dispose();    
        }


        /// <summary>
        /// Returns the union of the casts of several videos, sorted by name. DISTINCT collapses an
        /// actor who appears in more than one of them. Portraits are always loaded. An empty list
        /// leaves WHERE with no condition; that failure is caught, and the result is empty with the
        /// message in m_LastError.
        /// </summary>
        public Actor[] GetCast(long[] video_list)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            Collection<Actor> list = new Collection<Actor>();
            try
            {
                this.m_LastError = "";
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT DISTINCT Actor.ID, FirstName, LastName, Image, Bio, Link, GUID FROM Actor JOIN Cast ON Actor.ID = ActorID ";
                String seq = "";

                sqlCmd.CommandText += "WHERE ";
                // OR chain: videos [3, 8] give VideoFileID ='3' OR VideoFileID ='8'.
                foreach (long v in video_list)
                {
                    int  i = (int)v;
                    sqlCmd.CommandText += seq;
                    sqlCmd.CommandText += "VideoFileID ='" + i + "' ";
                    seq = "OR ";
                }
                sqlCmd.CommandText += " ORDER BY FirstName, LastName";
                adapter.Fill(ds);


                list = new System.Collections.ObjectModel.Collection<Actor>();

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    Actor actor = new Actor();
                    actor.ID = Convert.ToInt32(row["ID"]);
                    actor.FirstName = row["FirstName"] as String;
                    actor.LastName = row["LastName"] as String;
                    actor.Bio = row["Bio"] as String;
                    if (row["Link"] is DBNull)
                        actor.Link = "";
                    else
                        actor.Link = row["Link"] as String;
                    if (row["GUID"] is DBNull)
                        actor.GUID = "";
                    else
                        actor.GUID = row["GUID"] as String;
                    actor.Image = row["Image"] as byte[];
                    list.Add(actor);
                }

            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }
            sqlCmd.Dispose();        

            return list.ToArray();
        }

        /// <summary>
        /// Splits the comma-separated keywords, trims each one, finds or creates a tag for it, and
        /// links that tag to every listed thumbnail. Returns the tag ID of the last keyword, or -1
        /// if none was processed. Example: "red, blue" creates or reuses "red" and "blue" and
        /// returns the ID of "blue". An empty piece, as in "red,", becomes a tag named "".
        /// </summary>
        public int TagThumbs(long[] thumb_list, String entered_keyword_string)
        {

            SQLiteCommand sqlCmd = new SQLiteCommand();
            sqlCmd = this.m_SqlCon.CreateCommand();
            int tag_id = -1;

            try
            {
                String[] key_words = entered_keyword_string.Split(',');
                foreach (String keyword in key_words)
                {
                    String trimmed_key_word = EscapeQuotes(keyword.Trim());

                    //Ensure keyword does not exist already...
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                    DataSet ds = new DataSet();
                    // This lookup compares exactly, with the default BINARY collation, so "Red"
                    // and "red" become separate tags.
                    sqlCmd.CommandText = "SELECT ID FROM Tags WHERE Name ='" + trimmed_key_word + "'";
                    adapter.Fill(ds);

                    if (ds.Tables[0].Rows.Count == 0)//Add a new tag...
                    {
                        sqlCmd.CommandText = "INSERT into Tags (Name) VALUES ('" + trimmed_key_word + "')";
                        sqlCmd.ExecuteNonQuery();

                        sqlCmd.CommandText = "select last_insert_rowid()";
                        // Taken from last_insert_rowid() on the same connection, so it is the row
                        // just inserted into Tags.
                        tag_id = Convert.ToInt32(sqlCmd.ExecuteScalar());
                    }
                    else//Reuse the exisiting tag
                    {
                        tag_id = Convert.ToInt32(ds.Tables[0].Rows[0]["ID"]);
                    }

                    try
                    {

                        // The table's REPLACE rule means a thumbnail that already has this tag
                        // gets a new link row instead of raising an error.
                        foreach (long t in thumb_list)
                        {
                            int video_id = (int)t;
                            sqlCmd.CommandText = "INSERT into TaggedThumbnails (ThumbnailID, TagID) VALUES ('" + video_id + "','" + tag_id + "')";
                            sqlCmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception e)
                    {
                        // A link failure is recorded, and the loop still moves on to the next
                        // keyword.
                        this.m_LastError = "Error adding tag " + e.Message;
                    }
                }


            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;
            }
            sqlCmd.Dispose();        
            return tag_id;
        }

        /// <summary>
        /// Per-keyword find-or-create of video tags, followed by one link insert for the video; the
        /// same split and trim rules as TagThumbs apply. Returns the tag ID of the last keyword, or
        /// -1. m_LastError is cleared first, so a non-empty value afterwards reports the last
        /// failure.
        /// </summary>
        public int TagVideo(Int64 video_id, String entered_keyword_string)
        {

            SQLiteCommand sqlCmd = new SQLiteCommand();
            sqlCmd = this.m_SqlCon.CreateCommand();

            int tag_id = -1;

            this.m_LastError = "";
            try
            {
                String[] key_words = entered_keyword_string.Split(',');
                foreach (String keyword in key_words)
                {
                    String trimmed_key_word = EscapeQuotes(keyword.Trim());

                    trimmed_key_word = EscapeQuotes(trimmed_key_word);
                    //Ensure keyword does not exist already...
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                    DataSet ds = new DataSet();
                    sqlCmd.CommandText = "SELECT ID FROM Tags WHERE Name ='" + trimmed_key_word + "'";
                    adapter.Fill(ds);

                    if (ds.Tables[0].Rows.Count == 0 ) //Add a new tag...
                    {
                        sqlCmd.CommandText = "INSERT into Tags (Name) VALUES ('" + trimmed_key_word + "')";
                            sqlCmd.ExecuteNonQuery();

                        sqlCmd.CommandText = "select last_insert_rowid()";
                        tag_id = Convert.ToInt32(sqlCmd.ExecuteScalar());
                    }
                    else//Reuse the exisiting tag
                    {
                        tag_id = Convert.ToInt32(ds.Tables[0].Rows[0]["ID"]);
                    }

                    try
                    {
                        // Re-tagging with a tag the video already has replaces the link row
                        // because of the table's REPLACE rule.
                        sqlCmd.CommandText = "INSERT into TaggedVideos (VideoFileID, TagID) VALUES ('" + video_id + "','" + tag_id + "')";
                        sqlCmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        this.m_LastError = "Error adding tag " + e.Message;
                    }
                }


            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;
            }
            sqlCmd.Dispose();        
            return tag_id;
        }


        /// <summary>
        /// Deletes the file stored at the image's ServerPath and then the CompanionImage row. A
        /// file failure is only logged and does not stop the row deletion. A NULL ServerPath throws
        /// at the string cast and counts as such a failure. CoverImages entries that point at this
        /// image are not changed here.
        /// </summary>
        public void RemoveVideoCompanionImage(long companion_image_id)
        {
            try
            {
                //Delete file on server 
                SQLiteCommand sqlCmd = new SQLiteCommand();
                sqlCmd = this.m_SqlCon.CreateCommand();
                this.m_LastError = "";
                try
                {
                    String server_path = null;
                    sqlCmd.CommandText = "SELECT ServerPath FROM CompanionImage WHERE ID = '" + companion_image_id + "'";
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                    DataSet ds = new DataSet();
                    adapter.Fill(ds);
                    if (ds.Tables[0].Rows.Count > 0)
                        server_path = (String)ds.Tables[0].Rows[0]["ServerPath"];

                    if(server_path!=null)
                        System.IO.File.Delete(server_path);
                }
                catch (Exception e)
                {
                    LogString("RemoveVideoCompanionImage - failed to remove server file - " + e.Message);
                }


                sqlCmd.CommandText = "DELETE FROM CompanionImage WHERE ID = '" + companion_image_id + "'";
                sqlCmd.ExecuteNonQuery();
                sqlCmd.Dispose();
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }
        }

        /// <summary>
        /// Returns the first set cover image for a video.
        /// </summary>
        /// <param name="video_id"></param>
        /// <returns></returns>
        public CoverImage GetCoverImagesForVideo(long video_id)
        {
            // Both IDs start at -1, the value returned when the video has no cover row or the
            // query fails.
            CoverImage cover_image = new CoverImage();

            cover_image.FrontCoverCompanionID = -1;
            cover_image.BackCoverCompanionID = -1;

            try
            {
                // Create a SQLiteCommand to communicate with the database
                SQLiteCommand sqlCmd = new SQLiteCommand();

                sqlCmd = this.m_SqlCon.CreateCommand();
                this.m_LastError = "";


                SQLiteDataAdapter adapter;
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT * FROM CoverImages WHERE VideoFileID = '" + video_id + "'";


                adapter = new SQLiteDataAdapter(sqlCmd);
                adapter.Fill(ds);

                //Sanity check...
                if (ds.Tables[0].Rows.Count == 1)
                {
                    cover_image.FrontCoverCompanionID = Convert.ToInt32(ds.Tables[0].Rows[0]["FrontCoverID"]);
                    cover_image.BackCoverCompanionID = Convert.ToInt32(ds.Tables[0].Rows[0]["BackCoverID"]);
                }
                sqlCmd.Dispose();        
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;
            }
            return cover_image;
        }

        /// <summary>
        /// Sets both cover IDs for a video in one statement. INSERT OR REPLACE on the VideoFileID
        /// primary key overwrites any earlier cover row for the video.
        /// </summary>
        public void SetCoverImages(long video_file_id, int front_cover_id, int back_cover_id)
        {
            try
            {
                SQLiteCommand sqlCmd = new SQLiteCommand();
                sqlCmd = this.m_SqlCon.CreateCommand();
                this.m_LastError = "";

                sqlCmd.CommandText = "INSERT OR REPLACE into CoverImages ( VideoFileID, FrontCoverID, BackCoverID) VALUES ( '" + video_file_id + "','" + front_cover_id + "','" + back_cover_id + "')";
                sqlCmd.ExecuteNonQuery();
                sqlCmd.Dispose();
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }


        }

        /// <summary>
        /// Loads one video row. With exclude_image, a column list without the preview blob is used
        /// and Image stays null. An unknown ID returns an entry that only has default values. A
        /// NULL in Title, Description, Link, FilePath, Genre, Rating, LengthSeconds or IndexTime
        /// throws during conversion; the catch then returns the fields filled so far and sets
        /// m_LastError.
        /// </summary>
        public VideoFileEntry GetVideoFileEntry(long video_id, bool exclude_image)
        {
            this.m_LastError = "";
            VideoFileEntry entry = new VideoFileEntry();
            try
            {
                SQLiteCommand sqlCmd = new SQLiteCommand();

                sqlCmd = this.m_SqlCon.CreateCommand();

                SQLiteDataAdapter adapter;
                DataSet ds = new DataSet();

                if (exclude_image == true)
                    sqlCmd.CommandText = "SELECT VideoFile.Title, VideoFile.ID, VideoFile.FilePath, VideoFile.FileSize, VideoFile.Rating, VideoFile.Genre, VideoFile.LengthSeconds, VideoFile.Link, VideoFile.IndexTime, VideoFile.Description, VideoFile.SHA256, VideoFile.ServerPath, VideoFile.Encrypted, VideoFile.IV  FROM VideoFile WHERE ID ='" + video_id + "'";
                else
                    sqlCmd.CommandText = "SELECT VideoFile.* FROM VideoFile WHERE ID ='" + video_id + "'";


                adapter = new SQLiteDataAdapter(sqlCmd);
                adapter.Fill(ds);

                if (ds.Tables[0].Rows.Count > 0)
                {

                    if (exclude_image == true)
                        entry.Image = null;
                    else
                        entry.Image = (byte[])ds.Tables[0].Rows[0]["Image"];
                    entry.ID = video_id;
                    entry.LengthSeconds = Convert.ToDouble(ds.Tables[0].Rows[0]["LengthSeconds"]);
                    // UnescapeQuotes collapses any doubled quotes in these text fields. A value
                    // that really contains two quotes in a row is read back with one.
                    entry.Title = UnescapeQuotes((String)ds.Tables[0].Rows[0]["Title"]);
                    entry.Description = UnescapeQuotes((String)ds.Tables[0].Rows[0]["Description"]);
                    entry.Link = UnescapeQuotes((String)ds.Tables[0].Rows[0]["Link"]);
                    entry.FilePath = UnescapeQuotes((String)ds.Tables[0].Rows[0]["FilePath"]);
                    if (ds.Tables[0].Rows[0]["FileSize"] is DBNull)
                        entry.FileSize = 0;
                    else
                        entry.FileSize = (long)Convert.ToUInt64(ds.Tables[0].Rows[0]["FileSize"]);
                    entry.Genre = Convert.ToInt32(ds.Tables[0].Rows[0]["Genre"]);
                    entry.Rating = Convert.ToInt32(ds.Tables[0].Rows[0]["Rating"]);
                    entry.IndexTime = Convert.ToDateTime(ds.Tables[0].Rows[0]["IndexTime"]);
                    if (ds.Tables[0].Rows[0]["SHA256"] is System.DBNull)
                        entry.SHA256 = "";
                    else
                        entry.SHA256 = ds.Tables[0].Rows[0]["SHA256"] as string;
                    if(ds.Tables[0].Rows[0]["ServerPath"] is System.DBNull)
                        entry.ServerPath = "";
                    else
                        entry.ServerPath = ds.Tables[0].Rows[0]["ServerPath"] as string;
                    if(ds.Tables[0].Rows[0]["Encrypted"] is System.DBNull)
                        entry.Encrypted = "";
                    else
                        entry.Encrypted = ds.Tables[0].Rows[0]["Encrypted"] as string;

                    if (ds.Tables[0].Rows[0]["IV"] is System.DBNull)
                        entry.IV = null;
                    else
                        entry.IV = Convert.FromBase64String(ds.Tables[0].Rows[0]["IV"] as string);
                }
                sqlCmd.Dispose();

            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }


            return entry;
        }


        /// <summary>
        /// Returns the genres ordered by ID. On a catalog seeded by CreateDatabase, array index i
        /// holds ID i+1, with "Not set" at index 0.
        /// </summary>
        public VideoGenre[] GetGenres()
        {
            System.Collections.ObjectModel.Collection<VideoGenre> genres = new System.Collections.ObjectModel.Collection<VideoGenre>();

            try
            {
                SQLiteCommand sqlCmd = new SQLiteCommand();

                sqlCmd = this.m_SqlCon.CreateCommand();



                SQLiteDataAdapter adapter;
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT * FROM Genre Order By ID";

                adapter = new SQLiteDataAdapter(sqlCmd);
                adapter.Fill(ds);

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    VideoGenre new_genre = new VideoGenre();

                    new_genre.ID = Convert.ToInt32(row["ID"]);
                    new_genre.Title = (String)row["Title"];

                    genres.Add(new_genre);
                }
                sqlCmd.Dispose();

            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            return genres.ToArray();
        }

        /// <summary>
        /// Picks up to max_visible_wall_items random videos and returns them keyed by ID. A limit
        /// of 0 returns nothing, and in SQLite a negative LIMIT means no limit, so -1 returns every
        /// video. The preview blob is not selected. A failure is logged and an empty or partly
        /// filled dictionary is returned.
        /// </summary>
        public Dictionary<long,VideoFileEntry> GetRandomVideoFileEntries(int max_visible_wall_items)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();
            sqlCmd = this.m_SqlCon.CreateCommand();

            Dictionary<long, VideoFileEntry> indexed_entries = new Dictionary<long,VideoFileEntry>();

            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand new_command = this.m_SqlCon.CreateCommand();

                // ORDER BY RANDOM() sorts the whole VideoFile table by a random key before LIMIT,
                // so the cost grows with the catalog size, not with the number requested.
                new_command.CommandText = "SELECT VideoFile.Title, VideoFile.ID, VideoFile.FilePath, VideoFile.FileSize, VideoFile.Rating, VideoFile.Genre, VideoFile.LengthSeconds, VideoFile.IndexTime, VideoFile.Link FROM VideoFile ORDER BY RANDOM() LIMIT " + max_visible_wall_items;

                try
            {
                SQLiteDataReader reader = new_command.ExecuteReader();

                    indexed_entries = ReadVideoEntryRows(reader);
            }
            catch (Exception e)
            {
                this.LogString("fill failed:" + e.Message);
            }
            sqlCmd.Dispose();    

            return indexed_entries;

        }
        /// <summary>
        /// Reads the reader to its end and builds one entry per row. The reader must expose ID,
        /// FilePath, Title, FileSize, LengthSeconds, Link, IndexTime and Rating columns.
        /// Dictionary.Add would throw on a repeated ID, so the rows must have distinct IDs.
        /// </summary>
        private Dictionary<long, VideoFileEntry> ReadVideoEntryRows(SQLiteDataReader reader)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();
            sqlCmd = this.m_SqlCon.CreateCommand();

            Dictionary<long, VideoFileEntry> dict = new Dictionary<long, VideoFileEntry>();
            while (reader.Read())
            {
                VideoFileEntry entry = new VideoFileEntry();
                entry.ID = Convert.ToInt64(reader["ID"]);
                entry.FilePath = reader["FilePath"] as String;
                entry.Title = reader["Title"] as String;
                // A NULL FileSize leaves the entry's default value. A NULL in the other converted
                // columns throws out to the caller.
                if (!(reader["FileSize"] is System.DBNull))
                    entry.FileSize = Convert.ToInt64(reader["FileSize"]);
                entry.LengthSeconds = Convert.ToDouble(reader["LengthSeconds"]);


                entry.Link = reader["Link"] as String;

                entry.IndexTime = Convert.ToDateTime(reader["IndexTime"]);
                entry.Rating = Convert.ToInt32(reader["Rating"]);
                dict.Add(entry.ID, entry);
            }
            sqlCmd.Dispose();        
            return dict;
        }

       
        /// <summary>
        /// Deletes the archive and then its ArchivedVideo links. The videos themselves stay in the
        /// catalog.
        /// </summary>
        public void DeleteArchive(long archive_id)
        {


            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            try
            {
                sqlCmd.CommandText = "DELETE from Archive WHERE ID = '" + archive_id + "'";
                sqlCmd.ExecuteNonQuery();

                sqlCmd.CommandText = "DELETE FROM ArchivedVideo WHERE ArchiveID ='" + archive_id + "'";
                sqlCmd.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            sqlCmd.Dispose(); 
                

        }

        /// <summary>
        /// Records that a video is on an archive. datetime() with no arguments gives the current
        /// UTC time, while AddVideo stores IndexTime in local time.
        /// </summary>
        public void ArchiveVideo(Int64 video_id, Int64 archive_id)
        {
            this.m_LastError = "";
            try
            {

                // Create a SQLiteCommand to communicate with the database
                SQLiteCommand sqlCmd = new SQLiteCommand();

                sqlCmd = this.m_SqlCon.CreateCommand();
                sqlCmd.CommandText = "INSERT into ArchivedVideo(ArchiveID, VideoFileID, ArchiveTime) VALUES ('" + archive_id + "','" + video_id + "',datetime())";
                sqlCmd.ExecuteNonQuery();

                sqlCmd.Dispose();
            }


            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }
        }

        /// <summary>
        /// Returns the IDs of the archives that hold the video, one per ArchivedVideo row, so
        /// archiving a video twice in one archive lists that ID twice. The join to Archive drops
        /// links whose archive row no longer exists.
        /// </summary>
        public Int64[] GetArchivesForVideo(Int64 video_id)
        {
            this.m_LastError = "";
            System.Collections.ObjectModel.Collection<Int64> archive_ids = new System.Collections.ObjectModel.Collection<Int64>();
            
            try
            {
                // Create a SQLiteCommand to communicate with the database
                SQLiteCommand sqlCmd = new SQLiteCommand();

                sqlCmd = this.m_SqlCon.CreateCommand();

                String s_search = "SELECT VideoFile.*, ArchivedVideo.ArchiveID FROM VideoFile JOIN ArchivedVideo ON videofile.id = VideoFileID JOIN Archive ON ArchiveID = Archive.ID WHERE ";
                s_search = s_search + "VideoFile.ID = '" + video_id + "' ";
                sqlCmd.CommandText = s_search;

                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();


                adapter.Fill(ds);


                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    Int64 archive_id = Convert.ToInt32(row["ArchiveID"]);
                    if (archive_id >= 0)
                        archive_ids.Add(archive_id);
                }
                sqlCmd.Dispose();        
            }

            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            return archive_ids.ToArray();
        }

        /// <summary>
        /// Builds the property part of a search. Text filters are combined with OR inside
        /// parentheses, and genre and rating are then added with AND. Example: Title "cat", Rating
        /// 3, RatingCompare "&gt;=" and nothing else gives SELECT VideoFile.* FROM VideoFile WHERE
        /// (VideoFile.Title LIKE '%cat%' ) AND VideoFile.Rating &gt;='3'. Returns "" when no
        /// property filter applies.
        /// </summary>
        private String MakePropertySearchString(VideoQuery video_query)
        {
            String search_string = "";

            if (video_query.Properties != null)
            {
                String s_filter = "";
                // Title, Description and Link are only compared with "". A null value therefore
                // counts as set and becomes LIKE '%%', which matches every row where that column
                // is not NULL.
                if (video_query.Properties.Title != "")
                    s_filter = s_filter + "VideoFile.Title LIKE '%" + EscapeQuotes(video_query.Properties.Title) + "%' ";
                if (video_query.Properties.Description != "")
                {
                    if (s_filter != "")
                        s_filter = s_filter + "OR ";

                    s_filter = s_filter + "VideoFile.Description LIKE '%" + EscapeQuotes(video_query.Properties.Description) + "%' ";
                }
                
                if (video_query.Properties.Link != "")
                {
                    if (s_filter != "")
                        s_filter = s_filter + "OR ";

                    s_filter = s_filter + "VideoFile.Link LIKE '%" + EscapeQuotes(video_query.Properties.Link) + "%' ";
                }

                if (video_query.Properties.FilePath != null && video_query.Properties.FilePath != "")
                {
                    if (s_filter != "")
                        s_filter = s_filter + "OR ";

                    s_filter = s_filter + "VideoFile.FilePath LIKE '%" + EscapeQuotes(video_query.Properties.FilePath) + "%' ";
                }

                if (s_filter != "")
                    s_filter = "(" + s_filter + ") ";

                // 0 means no genre filter. The value is shifted by one before comparing, so query
                // genre 1 matches stored Genre 2, "Action" in the seeded list.
                if (video_query.Properties.Genre > 0)
                {
                    if (s_filter != "")
                        s_filter = s_filter + "AND ";

                    s_filter = s_filter + "VideoFile.Genre = '" + (video_query.Properties.Genre+1) + "' ";
                }

                if (video_query.Properties.Rating > 0)
                {
                    if (s_filter != "")
                        s_filter = s_filter + "AND ";

                    // RatingCompare is inserted verbatim as the comparison operator, so it must
                    // hold SQL such as "=", "<=" or ">=".
                    s_filter = s_filter + "VideoFile.Rating " + video_query.Properties.RatingCompare + "'" + video_query.Properties.Rating + "' ";
                }

                if (s_filter != "")
                {
                    search_string = "SELECT VideoFile.* FROM VideoFile ";
                    search_string += " WHERE ";
                    search_string += s_filter;
                }
            }


            return search_string;
        }


        /// <summary>
        /// Builds the sub-query for videos carrying the included tags. In AND mode a video must
        /// match as many tag rows as there are keywords; otherwise any one tag is enough. An empty
        /// or null list gives "", meaning no tag restriction.
        /// </summary>
        private String MakeIncludeTagString(VideoQuery video_query)
        {
            String search_string = "";

            if (video_query.IncludeKeywords != null)
            {
                String s_filter = "";
                String separation = "";
                foreach (String p in video_query.IncludeKeywords)
                {
                    s_filter += separation;
                    s_filter = s_filter + "'" + EscapeQuotes(p) + "' ";
                    separation = ",";

                }

                if (s_filter != "")
                {
                    search_string = "SELECT VideoFile.* FROM VideoFile JOIN TaggedVideos ON VideoFile.ID = taggedvideos.VideoFileID JOIN Tags ON taggedvideos.TagID = Tags.ID ";
                    search_string += "WHERE Tags.Name IN (";
                    search_string += s_filter;
                    search_string += ")";

                    if (video_query.IsIncludeKeywordsAND)
                    {
                        // Example: ["beach","night"] in AND mode gives Tags.Name IN ('beach'
                        // ,'night' ) GROUP BY VideoFile.ID HAVING Count(*) = 2, which keeps videos
                        // having both tags.
                        search_string = search_string + " GROUP BY VideoFile.ID HAVING Count(*) = " + (video_query.IncludeKeywords).Count();
                    }
                    else
                    {
                        search_string += " GROUP BY VideoFile.ID";
                    }
                }
            }

            return search_string;
        }

        /// <summary>
        /// Builds the sub-query for videos that have at least one thumbnail tagged with any of the
        /// names. A non-null but empty list still returns the join without a WHERE clause, which
        /// selects every video having some tagged thumbnail. Null gives "".
        /// </summary>
        private String MakeIncludeThumbTagString(VideoQuery video_query)
        {
            String search_string = "";

            if (video_query.IncludeThumbnailKeywords != null)
            {
                String s_filter = "";
                String separation = "";
                foreach (String p in video_query.IncludeThumbnailKeywords)
                {
                    s_filter += separation;
                    s_filter = s_filter + "'" + EscapeQuotes(p) + "' ";
                    separation = ",";

                }

                search_string = "SELECT VideoFile.* FROM VideoFile JOIN Thumbnail ON VideoFile.ID = thumbnail.videofileid JOIN TaggedThumbnails ON thumbnail.id = taggedthumbnails.ThumbnailID JOIN Tags ON taggedthumbnails.TagID = Tags.ID ";
                
                if (s_filter != "")
                {
                    search_string += "WHERE Tags.Name ";
                    search_string += "IN (";
                    search_string += s_filter;
                    search_string += ") ";
                }
            }

            return search_string;
        }

        
        /// <summary>
        /// Builds the sub-query for videos carrying any of the excluded tags. GetSearchString
        /// subtracts this set with EXCEPT.
        /// </summary>
        private String MakeExcludeTagString(VideoQuery video_query)
        {
            String search_string = "";

            if (video_query.ExcludeKeywords != null)
            {
                String s_filter = "";
                String separation = "";
                foreach (String p in video_query.ExcludeKeywords)
                {
                    s_filter += separation;
                    s_filter = s_filter + "'" + EscapeQuotes(p) + "' ";
                    separation = ",";

                }

                if (s_filter != "")
                {
                    search_string = "SELECT VideoFile.* FROM VideoFile JOIN TaggedVideos ON VideoFile.ID = taggedvideos.VideoFileID JOIN Tags ON taggedvideos.TagID = Tags.ID ";
                    search_string += "WHERE Tags.Name IN (";
                    search_string += s_filter;
                    search_string += ") ";
                }
            }

            return search_string;
        }

        /// <summary>
        /// Builds the sub-query for videos with any thumbnail tagged with an excluded name, which
        /// GetSearchString also subtracts with EXCEPT.
        /// </summary>
        private String MakeExcludeThumbTagString(VideoQuery video_query)
        {
            String search_string = "";
            if (video_query.ExcludeThumbnailKeywords != null)
            {

                String s_filter = "";
                String separation = "";
                foreach (String p in video_query.ExcludeThumbnailKeywords)
                {
                    s_filter += separation;
                    s_filter = s_filter + "'" + EscapeQuotes(p) + "' ";
                    separation = ",";

                }
                if (s_filter != "")
                {
                    search_string = "SELECT VideoFile.* FROM VideoFile JOIN Thumbnail ON VideoFile.ID = thumbnail.videofileid JOIN TaggedThumbnails ON thumbnail.id = taggedthumbnails.ThumbnailID JOIN Tags ON taggedthumbnails.TagID = Tags.ID ";
                    search_string += "WHERE Tags.Name ";
                    search_string += "IN (";
                    search_string += s_filter;
                    search_string += ") ";
                }
            }

            return search_string;
        }

        /// <summary>
        /// Builds the sub-query for videos featuring the included actors. A single actor uses
        /// equality; several use IN, so a video featuring any one of them qualifies, not only
        /// videos featuring all of them.
        /// </summary>
        private String MakeIncludeActor(VideoQuery video_query)
        {
            String search_string = "";

            if (video_query.IncludeActors != null)
            {

                if (video_query.IncludeActors.Length == 1)
                {
                    long actor_id = video_query.IncludeActors[0];
                    search_string = "SELECT VideoFile.* FROM VideoFile JOIN Cast ON videofile.id = VideoFileID JOIN Actor ON ActorID = Actor.ID WHERE ";
                    search_string = search_string + "Actor.ID = '" + actor_id + "' ";
                    search_string += " GROUP BY VideoFile.ID";
                }
                else
                {
                    String separation = "";

                    search_string += "SELECT VideoFile.* FROM VideoFile JOIN Cast ON VideoFile.id = VideoFileID JOIN Actor ON ActorID = Actor.ID WHERE Actor.ID IN (";
                    foreach (long actor_id in video_query.IncludeActors)
                    {
                        search_string += separation;
                        search_string += "'" + actor_id + "'";
                        separation = ", ";
                    }
                    search_string += ") ";
                    search_string += " GROUP BY VideoFile.ID";
                }
            }
            return search_string;
        }

        /// <summary>
        /// Builds the sub-query for an archive restriction. Only an array with exactly one archive
        /// ID produces a query; any other length gives "", so no archive restriction is applied.
        /// </summary>
        private String MakeIncludeArchive(VideoQuery video_query)
        {
            String search_string = "";

            if (video_query.IncludeArchives != null)
            {
                if (video_query.IncludeArchives.Length == 1)
                {
                    search_string = "SELECT VideoFile.* FROM VideoFile JOIN ArchivedVideo ON VideoFile.id = VideoFileID JOIN Archive ON ArchiveID = Archive.ID WHERE ";
                    search_string = search_string + "Archive.ID = '" + video_query.IncludeArchives[0] + "' ";
                    search_string += "GROUP BY VideoFile.ID";
                }
            }

            return search_string;
        }

        /// <summary>
        /// Returns true when the query has no tag, actor or archive list and no property filter.
        /// The two thumbnail keyword lists are not checked.
        /// </summary>
        private bool IsGetAllVideosSearch(VideoQuery video_query)
        {
            if (video_query.IncludeKeywords != null)
                return false;

            if (video_query.ExcludeKeywords != null)
                return false;

            if (video_query.IncludeActors != null)
                return false;


            if (video_query.IncludeArchives != null)
                return false;    

            if (this.MakePropertySearchString(video_query) != "")
                return false;

            return true;
        }
        /// <summary>
        /// Combines the sub-queries in a fixed order: property, included thumbnail tags and
        /// included video tags joined by INTERSECT, or all videos when none apply; then EXCEPT for
        /// excluded video tags and excluded thumbnail tags; then INTERSECT with actors and archive.
        /// SQLite evaluates compound operators left to right with equal precedence, so P INTERSECT
        /// T EXCEPT X INTERSECT A means ((P ∩ T) − X) ∩ A.
        /// </summary>
        private String GetSearchString(VideoQuery video_query)
        {
            String property_search_string = MakePropertySearchString(video_query);

            //special search is built fromm the results of 'prop' and 'include' and 'exclude'
            String include_tag_search_string = MakeIncludeTagString(video_query);
            String include_thumb_tag_search_string = MakeIncludeThumbTagString(video_query);
            String exclude_tag_search_string = MakeExcludeTagString(video_query);
            String exclude_thumb_tag_search_string = MakeExcludeThumbTagString(video_query);

            String include_actor_search_string = MakeIncludeActor(video_query);
            String archive_search_string = MakeIncludeArchive(video_query);

            String final_search = "";

            //Normal search is built using only 'prop'....
            if (property_search_string != "")
            {
                final_search = property_search_string;

            }

            if (include_thumb_tag_search_string != "")
            {
                if (final_search != "")
                    final_search += " INTERSECT ";
                final_search += include_thumb_tag_search_string;
            }




            if (include_tag_search_string != "")
            {
                if (final_search != "")
                    final_search += " INTERSECT ";

                final_search += include_tag_search_string;
            }

            //No sql queries generated - return everything...
            if (final_search == "")
            {
                final_search = "SELECT VideoFile.* FROM VideoFile";
            }


            //Exclude keywords has higer precedence than incude and prop...

            if (exclude_tag_search_string != "")
            {
                final_search = final_search + " EXCEPT " + exclude_tag_search_string;
                // This GROUP BY attaches to the last simple SELECT of the compound, the exclusion
                // sub-query. It does not apply to the result as a whole.
                final_search += " GROUP BY VideoFile.ID";                
            }

            if (exclude_thumb_tag_search_string != "")
            {
                final_search = final_search + " EXCEPT " + exclude_thumb_tag_search_string;
                final_search += " GROUP BY VideoFile.ID";

            }

            
            if (include_actor_search_string != "")
            {
                if(final_search !="")
                    final_search += " INTERSECT ";
                final_search += include_actor_search_string;
                
            }

            if (archive_search_string != "")
            {

                if (final_search != "")
                    final_search += " INTERSECT ";
                final_search += archive_search_string;
            }

            // Logged before the column rewrite below, so the log shows the shorter VideoFile.*
            // form.
            this.LogString("Search;"+final_search);
            //Always return vid-file entries    
            final_search = final_search.Replace("SELECT *", "SELECT VideoFile.*");
            // Every compound member must return the same columns. Rewriting each SELECT
            // VideoFile.* to this fixed list of 14 columns gives them all the same shape and lets
            // SearchVideos read positions 0 to 13: 0 ID, 1 LengthSeconds, 2 Title and so on up to
            // 13 IV.
            final_search = final_search.Replace("SELECT VideoFile.*", "SELECT VideoFile.ID, VideoFile.LengthSeconds, VideoFile.Title, VideoFile.FilePath, VideoFile.IndexTime, VideoFile.Link, VideoFile.Description, VideoFile.Genre, VideoFile.Rating, VideoFile.SHA256, VideoFile.ServerPath, VideoFile.FileSize, VideoFile.Encrypted, VideoFile.IV");

            return final_search;
        }

        /// <summary>
        /// Runs the combined search and maps each row to a VideoFileEntry. It returns null, not an
        /// empty array, when nothing matches or the query fails; SearchThumbnails checks for that
        /// null. A failure on one row is logged and leaves that entry partly filled while the
        /// remaining rows are still read.
        /// </summary>
        public VideoFileEntry[] SearchVideos(VideoQuery video_query)
        {
            this.m_LastError = "";

            VideoFileEntry[] video_file_entries = null;

            try
            {
                string sql_query = GetSearchString(video_query);


                // Create a SQLiteCommand to communicate with the database
                SQLiteCommand sqlCmd = new SQLiteCommand();

                sqlCmd = this.m_SqlCon.CreateCommand();

                sqlCmd.CommandText = sql_query;


                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();


                adapter.Fill(ds);
                int nof_videos = ds.Tables[0].Rows.Count;
                if (nof_videos > 0)
                {

                    video_file_entries = new VideoFileEntry[nof_videos];

                    int cnt = 0;
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        VideoFileEntry entry = new VideoFileEntry();
                        video_file_entries[cnt++] = entry;

                        // Read outside the per-row try: an ID conversion failure ends the whole
                        // search in the outer catch.
                        entry.ID = Convert.ToInt32(row.ItemArray[0]);
                        try
                        {
                            entry.LengthSeconds = Convert.ToDouble(row.ItemArray[1]);
                            entry.Title = row.ItemArray[2] as String;
                            entry.FilePath = row.ItemArray[3] as String;
                            entry.IndexTime = Convert.ToDateTime(row.ItemArray[4]);

                            // Here Link uses a direct cast, so a NULL Link throws and the entry
                            // keeps only the fields read before it.
                            entry.Link = (String)row.ItemArray[5];
                            entry.Description = row.ItemArray[6] as String;


                            entry.Genre = Convert.ToInt32(row.ItemArray[7]);
                            entry.Rating = Convert.ToInt32(row.ItemArray[8]);
                            if (row.ItemArray[9] is System.DBNull)
                                entry.SHA256 = "";
                            else
                                entry.SHA256 = (String)row.ItemArray[9];

                            if (row.ItemArray[10] is System.DBNull)
                                entry.ServerPath = "";
                            else
                                entry.ServerPath = (String)row.ItemArray[10];

                            if (row.ItemArray[11] is System.DBNull)
                                entry.FileSize = 0;
                            else
                                entry.FileSize = (long)Convert.ToUInt64(row.ItemArray[11]);

                            if (row.ItemArray[12] is System.DBNull)
                                entry.Encrypted = "";
                            else
                                entry.Encrypted = (String)row.ItemArray[12];
                            if (row.ItemArray[13] is System.DBNull)
                                entry.IV = null;
                            else
                                entry.IV = System.Convert.FromBase64String((string)row.ItemArray[13]);
                        

                        }
                        catch (Exception e)
                        {
                            LogString("Search video failed: " + e.Message);
                        }
                    }
                }
                sqlCmd.Dispose();

            }
            catch (Exception e)
            {
                LogString("Search video failed: " + e.Message);
                this.m_LastError = e.Message;
            }

            return video_file_entries;
        }

        /// <summary>
        /// Finds thumbnails tagged with the scene keywords and, when a video query is given, keeps
        /// only thumbnails of videos that query matches. Returned thumbnails have no image and
        /// IsVisible false; GetThumbnailImageFromID can load the image. With no keywords, no
        /// matches, or a video query that matches nothing, the result keeps SceneQueryResult's
        /// defaults.
        /// </summary>
        public SceneQueryResult SearchThumbnails(VideoQuery video_query, SceneQuery scene_query)
        {
            SceneQueryResult result = new SceneQueryResult();

            this.m_LastError = "";
            
            try
            {
                // An empty keyword list returns at once. A null list throws here, and the outer
                // catch records the message in m_LastError.
                if(scene_query.IncludeKeywords.Length==0)
                    return result;

                VideoFileEntry[] video_file_entries = null;

                //if we have a video-query the video restiction need to be applied to the scene search as well...
                if (video_query != null)
                {
                    video_file_entries = this.SearchVideos(video_query);
                    
                    if (video_file_entries == null)
                        return result;

                    // The binary search below only works on an array ordered by ID, so the search
                    // result is sorted here first.
                    System.Array.Sort(video_file_entries, delegate(VideoFileEntry x, VideoFileEntry y) { return x.ID.CompareTo(y.ID); });
                }

                string sql_query = "SELECT Thumbnail.ID, Thumbnail.FrameTimeMS, Thumbnail.VideoFileID FROM TaggedThumbnails JOIN Tags ON TaggedThumbnails.TagID = Tags.ID JOIN Thumbnail ON TaggedThumbnails.ThumbnailID = Thumbnail.ID WHERE ";

                String sep = "";

                //Add a new keyword filter for each search words
                foreach (String p in scene_query.IncludeKeywords)
                {
                    sql_query += sep;
                    sql_query = sql_query + "Tags.Name = '" + EscapeQuotes(p.Trim()) + "' ";
                    sep = " OR ";
                }

                // AND mode keeps only thumbnails matched by as many tag rows as there are
                // keywords. Example: ["beach","sunset"] requires Count(*) = 2, so both tags must
                // be present.
                if (scene_query.IsIncludeKeywordsAND )
                {
                    sql_query = sql_query + " GROUP BY TaggedThumbnails.ThumbnailID HAVING Count(*) = " + (scene_query.IncludeKeywords).Length;
                }
                else
                {
                    sql_query += " GROUP BY TaggedThumbnails.ThumbnailID";
                }

                sql_query += " ORDER BY TaggedThumbnails.ThumbnailID";




                // Create a SQLiteCommand to communicate with the database
                SQLiteCommand sqlCmd = new SQLiteCommand();

                sqlCmd = this.m_SqlCon.CreateCommand();

                sqlCmd.CommandText = sql_query;

                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
              Collection<VideoFileEntry> matched_video_file_entries = new Collection<VideoFileEntry>();

                Collection<ThumbnailEntry> matched_thumbnails = new Collection<ThumbnailEntry>();

                SQLiteDataReader reader = sqlCmd.ExecuteReader();


                while (reader.Read())
                {
                    long video_id = Convert.ToInt32(reader["VideoFileID"]);

                    if (video_file_entries != null)
                    {
                        VideoFileEntry found = null;

                        // The probe carries only the wanted ID. Its CompareTo orders it against
                        // the entries by ID, which is what lets BinarySearch find the matching
                        // VideoFileEntry.
                        SQLiteVideoCatalog.CompareToVideoIndex video_id_compare = new SQLiteVideoCatalog.CompareToVideoIndex();
                        video_id_compare.VideoIndex = video_id;

                        int res = System.Array.BinarySearch(video_file_entries, video_id_compare);

                        if (res >= 0)
                            found = video_file_entries[res];

                        // Thumbnails whose video is not in the video-query result are skipped, so
                        // the video restriction also applies to scenes.
                        if (found == null)
                            continue;
                        // Each matching video is added once, however many of its thumbnails match.
                        if (!matched_video_file_entries.Contains(found))
                            matched_video_file_entries.Add(found);
                    }

                        ThumbnailEntry entry = new ThumbnailEntry();

                        long thumbnail_id = Convert.ToInt32(reader["ID"]);
                        entry.ID = thumbnail_id;
                        entry.VideoFileID = video_id;

                        entry.IsVisible = false;//Default value = thumbnails are hidden

                        entry.FrameTimeMS = Convert.ToDouble(reader["FrameTimeMS"]);

                        entry.Image = null;
                        matched_thumbnails.Add(entry);
                }
                sqlCmd.Dispose();

                // VideoFiles holds only the videos that actually contributed thumbnails. Without a
                // video query it stays an empty array.
                if (matched_thumbnails.Count > 0)
                {

                    result.SceneThumbnails = matched_thumbnails.ToArray();
                    result.VideoFiles = matched_video_file_entries.ToArray();
                }

            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;
            }

            return result;
        }


        /// <summary>
        /// Returns the ID of the companion image with the given path for a video, -1 if not found.
        /// </summary>
        /// <param name="VideoFileID"></param>
        /// <param name="escaped_path"></param>
        public int GetCompanionImageID(int VideoFileID, string escaped_path)
        {
            // The path goes into the SQL literal unchanged, so the caller must already have
            // doubled any single quotes, for example with EscapeQuotes. Returns the first matching
            // row ID or -1. Query errors are not caught.
            int id = -1;
            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            sqlCmd.CommandText = "SELECT ID FROM CompanionImage WHERE Path = '"+escaped_path+"' AND VideoFileID = '" + VideoFileID + "'";
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
            DataSet ds = new DataSet();

            adapter.Fill(ds);
            if (ds.Tables[0].Rows.Count >0)
                id = Convert.ToInt32(ds.Tables[0].Rows[0]["ID"]);
            sqlCmd.Dispose();    

            return id;
        }

        /// <summary>
        /// Escapes both paths, inserts or replaces the companion image, and returns the new row ID.
        /// A row with the same video and both paths is replaced, which gives it a new ID. Null
        /// paths and database errors throw out of this method.
        /// </summary>
        public long AddCompanionImage(long video_file_id, string image_path, string server_path)
        {
            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            String escaped_path = image_path.Replace("'", "''");
            String escaped_server_path = server_path.Replace("'","''");

            sqlCmd.CommandText = "INSERT OR REPLACE into CompanionImage (VideoFileID, Path, ServerPath) VALUES ('" + video_file_id + "','" + escaped_path + "','"+escaped_server_path+"' )";
            sqlCmd.ExecuteNonQuery();

            sqlCmd.CommandText = "select last_insert_rowid()";
            long id = Convert.ToInt32(sqlCmd.ExecuteScalar());

            sqlCmd.Dispose();
            
            return id;
        }

        /// <summary>
        /// Adds several local companion images for a video, each with an empty ServerPath. Each
        /// path is tried on its own, so one failing insert is logged and the rest still go in. A
        /// null array is caught by the outer handler and logged.
        /// </summary>
        public void AddCompanionImages(long video_file_id, string[] image_paths)
        {
            try
            {
                SQLiteCommand sqlCmd = new SQLiteCommand();

                sqlCmd = this.m_SqlCon.CreateCommand();


                if (image_paths.Length > 0)
                {
                    foreach (String p in image_paths)
                    {
                        try
                        {
                            String escaped_path = p.Replace("'", "''");

                            sqlCmd.CommandText = "INSERT OR REPLACE into CompanionImage (VideoFileID, Path, ServerPath) VALUES ('" + video_file_id + "','" + escaped_path + "', '' )";
                            sqlCmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            this.LogString("Failed to insert companion image:"+p + "\n" + e.Message);
                        }

                    }
                }
                sqlCmd.Dispose();

            }
            catch (Exception e)
            {
                this.LogString("Failed to add companion image" + e.Message);
            }
        }

        /// <summary>
        /// Lists one video's companion images with their IDs. A NULL ServerPath becomes "". On a
        /// failure, the images collected so far are returned and the message goes to m_LastError.
        /// </summary>
        public VideoCompanionImage[] GetVideoCompanionImages(long video_id)
        {
            this.m_LastError = "";
            System.Collections.ObjectModel.Collection<VideoCompanionImage> companion_images = new Collection<VideoCompanionImage>();

            try
            {
                // Create a SQLiteCommand to communicate with the database
                SQLiteCommand sqlCmd = new SQLiteCommand();

                sqlCmd = this.m_SqlCon.CreateCommand();


                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT ID,Path,ServerPath FROM CompanionImage WHERE VideoFileID = '" + video_id + "'";

                adapter.Fill(ds);

                foreach (DataRowView row in ds.Tables[0].DefaultView)
                {
                    VideoCompanionImage image = new VideoCompanionImage();
                    image.VideoID = video_id;
                    image.ImageID = Convert.ToInt32(row["ID"]);
                    image.Path = row["Path"] as String;
                    image.Path = image.Path.Replace("'", "''");

                    if (row["ServerPath"] is System.DBNull)
                        image.ServerPath = "";
                    else
                        image.ServerPath = row["ServerPath"] as String;

                    image.ServerPath = image.ServerPath.Replace("'", "''");
                    companion_images.Add(image);

                }
                sqlCmd.Dispose();        
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            return companion_images.ToArray();
        }

        /// <summary>
        /// Streams every companion image through a data reader. The video ID is not selected, so
        /// VideoID is 0 on every returned item. A NULL ServerPath becomes "".
        /// </summary>
        public VideoCompanionImage[] GetAllVideoCompanionImages()
        {
            this.m_LastError = "";
            System.Collections.Generic.List<VideoCompanionImage> companion_images = new System.Collections.Generic.List<VideoCompanionImage>();

            try
            {
                // Create a SQLiteCommand to communicate with the database
                SQLiteCommand sqlCmd = new SQLiteCommand();

                sqlCmd = this.m_SqlCon.CreateCommand();


                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);

                sqlCmd.CommandText = "SELECT ID,Path,ServerPath FROM CompanionImage";

                SQLiteDataReader reader = sqlCmd.ExecuteReader();

                while (reader.Read())
                {
                    VideoCompanionImage image = new VideoCompanionImage();
                    image.VideoID = 0;
                    image.ImageID = Convert.ToInt32(reader["ID"]);
                    image.Path = reader["Path"] as String;
                    if (reader["ServerPath"] is System.DBNull)
                        image.ServerPath = "";
                    else
                        image.ServerPath = reader["ServerPath"] as String;

                    companion_images.Add(image);

                }
                sqlCmd.Dispose();        
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            return companion_images.ToArray();

        }

        /// <summary>
        /// Retrieves the video file id from a filepath
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public int GetVideoFileID(string path)
        {
            this.m_LastError = "";
            int video_id = -1;
            try
            {
                // Create a SQLiteCommand to communicate with the database
                SQLiteCommand sqlCmd = new SQLiteCommand();

                sqlCmd = this.m_SqlCon.CreateCommand();

                string escaped_path = path.Replace("'","''");

                // COLLATE NOCASE makes the match ignore case for ASCII letters, so "A.mp4" finds
                // "a.mp4". DeleteVideoFile and UpdateVideoFilePath compare with case. Returns -1
                // when no row matches or on error.
                sqlCmd.CommandText = "SELECT VideoFile.* FROM VideoFile WHERE FilePath = '" + escaped_path + "' COLLATE NOCASE";

                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();

                adapter.Fill(ds);
                // Column 0 of VideoFile.* is ID.
                if (ds.Tables[0].Rows.Count > 0)
                    video_id = Convert.ToInt32(ds.Tables[0].Rows[0][0]);
                sqlCmd.Dispose();        
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }
            return video_id;
        }

        /// <summary>
        /// Inserts a video with its preview blob and returns its new row ID. IndexTime is the local
        /// time at insert. Null title, description, path or link throw before the insert. A
        /// FilePath already in the catalog breaks the unique constraint. Neither case is caught.
        /// </summary>
        public int AddVideo(string path, string title, double video_length, string description, int genre, int rating, string link, byte[] preview, long file_size, string encrypted, byte[] IV)
        {

            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";

            string descriptiion = description.Replace("'", "''");
            string file_path = path.Replace("'", "''");
            string encrypted_path = "";

            if (encrypted != null)
                encrypted_path = encrypted.Replace("'", "''");

            string title2 = title.Replace("'", "''");
            string link2 = link.Replace("'", "''");;

            string iv = "";
            // A null IV is stored as empty text instead of NULL, while a given IV is stored
            // Base64-encoded.
            if(IV != null)
                iv = Convert.ToBase64String(IV);

            // The length is formatted with the invariant culture so the decimal separator is
            // always a dot. 12.5 is written as '12.5' and never '12,5', which SQLite would not
            // read back as that number.
            sqlCmd.CommandText = "INSERT into VideoFile (FilePath, Title, LengthSeconds, Description, Genre, Rating, Link, Image, IndexTime, FileSize, Encrypted, IV) VALUES ('" + file_path + "','" + title2 + "','" + video_length.ToString(CultureInfo.InvariantCulture) + "','" + descriptiion + "','" + genre + "', '" + rating + "', '" + link2 + "', @photo, datetime('now','localtime'), '" + file_size+"', '"+encrypted_path+"', '"+iv+"')";

            int Size = 0;
            if (preview != null)
                Size = preview.GetLength(0);

            sqlCmd.Parameters.Add("@photo", DbType.Binary, Size).Value = preview;

            sqlCmd.ExecuteNonQuery();

            sqlCmd.Parameters.Clear();

            sqlCmd.CommandText = "select last_insert_rowid()";
            int id = Convert.ToInt32(sqlCmd.ExecuteScalar());

            sqlCmd.Dispose();

            return id;

        }


        /// <summary>
        /// Adds thumbnail to database - the ThumbnailEntry will be updated with database-ID assigned for the object.
        /// </summary>
        /// <param name="thumbnail_entry"></param>
        public void AddVideoThumbnail(ThumbnailEntry thumbnail_entry)
        {
            // Inserts or replaces the thumbnail for its (video, frame number) pair. If the entry
            // has a keyword, TagThumbs then tags the new row. Errors, including a null image, end
            // up in m_LastError.
            this.m_LastError = "";
            try
            {
                // Create a SQLiteCommand to communicate with the database
                SQLiteCommand sqlCmd = new SQLiteCommand();

                sqlCmd = this.m_SqlCon.CreateCommand();

                long video_id = thumbnail_entry.VideoFileID;
                Byte[] img = thumbnail_entry.Image;
                long width = thumbnail_entry.Width;
                long height = thumbnail_entry.Height;

                // Frame time uses six decimals with the invariant culture: 1234.5 ms becomes
                // "1234.500000", always with a dot.
                string frame_time = String.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "{0:f6}", thumbnail_entry.FrameTimeMS);
                long frame_no = thumbnail_entry.FrameNo;

                sqlCmd.CommandText = "INSERT OR REPLACE into Thumbnail (VideoFileID, Image, Width, Height, FrameTimeMS, FrameNo) VALUES ('" + video_id + "',@photo,'" + width + "','" + height + "','" + frame_time + "','" + frame_no + "')";

                sqlCmd.Parameters.Add("@photo", DbType.Binary, img.Count()).Value = img;

                sqlCmd.ExecuteNonQuery();

                sqlCmd.Parameters.Clear();

                if (thumbnail_entry.Keyword != "" && thumbnail_entry.Keyword != null)
                {
                    // Read right after the insert, so it is the new thumbnail's row ID, which
                    // TagThumbs then tags. TagThumbs uses its own command and can overwrite
                    // m_LastError.
                    sqlCmd.CommandText = "select last_insert_rowid()";

                    Object retval = sqlCmd.ExecuteScalar();

                    long[] thumb_ids = new long[1];
                    thumb_ids[0] = Convert.ToInt32(retval);

                    TagThumbs(thumb_ids, thumbnail_entry.Keyword);

                }
                sqlCmd.Dispose();
            }
            catch (Exception e)
            {
                //Thumbaniler might be added multiple times - e.g. crash during indexing, or rerun indexing
                this.m_LastError = "Error adding thumbnail to database : " + e.Message;

            }
        }

        /// <summary>
        /// Finds videos by exact, case-sensitive FilePath and removes each one with
        /// RemoveVideoByID. FilePath is unique, so at most one video matches.
        /// </summary>
        public void DeleteVideoFile(string file_path)
        {
            this.m_LastError = "";
            try
            {
                // Create a SQLiteCommand to communicate with the database
                SQLiteCommand sqlCmd = new SQLiteCommand();

                sqlCmd = this.m_SqlCon.CreateCommand();

                SQLiteDataAdapter adapter;
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT ID FROM VideoFile WHERE FilePath='" + EscapeQuotes(file_path) + "'";
                adapter = new SQLiteDataAdapter(sqlCmd);
                adapter.Fill(ds);

                foreach (DataRowView row in ds.Tables[0].DefaultView)
                {
                    int id = Convert.ToInt32(row["ID"]);
                    RemoveVideoByID(id);
                }
                sqlCmd.Dispose();        
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message; ;
            }
        }

        /// <summary>
        /// Removes every companion row with this exact path, for videos and for actors. Cover
        /// references to removed video companions are set to -1, the same value
        /// GetCoverImagesForVideo returns for "no cover". The ID list is loaded into the DataSet
        /// first, so the same command can run the deletes while the rows are walked.
        /// </summary>
        public void DeleteImageCompanionFile(string file_path)
        {
            this.m_LastError = "";
            try
            {
                // Create a SQLiteCommand to communicate with the database
                SQLiteCommand sqlCmd = new SQLiteCommand();

                sqlCmd = this.m_SqlCon.CreateCommand();

                SQLiteDataAdapter adapter;
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT ID FROM CompanionImage WHERE Path='" + EscapeQuotes(file_path) + "'";
                adapter = new SQLiteDataAdapter(sqlCmd);
                adapter.Fill(ds);


                foreach (DataRowView row in ds.Tables[0].DefaultView)
                {
                    int id = Convert.ToInt32(row["ID"]);

                    sqlCmd.CommandText = "DELETE FROM CompanionImage WHERE ID = '" + id + "'";
                    sqlCmd.ExecuteNonQuery();

                    sqlCmd.CommandText = "UPDATE CoverImages SET FrontCoverID=-1 WHERE FrontCoverID='" + id + "'";
                    sqlCmd.ExecuteNonQuery();

                    sqlCmd.CommandText = "UPDATE CoverImages SET BackCoverID=-1 WHERE BackCoverID='" + id + "'";
                    sqlCmd.ExecuteNonQuery();
                }

                ds = new DataSet();
                sqlCmd.CommandText = "SELECT ID FROM ActorCompanionImage WHERE Path='" + EscapeQuotes(file_path) + "'";
                adapter = new SQLiteDataAdapter(sqlCmd);
                adapter.Fill(ds);


                foreach (DataRowView row in ds.Tables[0].DefaultView)
                {
                    int id = Convert.ToInt32(row["ID"]);

                    sqlCmd.CommandText = "DELETE FROM ActorCompanionImage WHERE ID = '" + id + "'";
                    sqlCmd.ExecuteNonQuery();
                }





                sqlCmd.Dispose();
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message; ;
            }

        
        }

        /// <summary>
        /// Counts the rows of the named table. The name is inserted into the SQL as given, and the
        /// three callers below pass fixed table names. Returns 0 when the query fails.
        /// </summary>
        private long GetCountForTable(string table)
        {
            this.m_LastError = "";
            long count = 0;
            try
            {
                // Create a SQLiteCommand to communicate with the database
                SQLiteCommand sqlCmd = new SQLiteCommand();

                sqlCmd = this.m_SqlCon.CreateCommand();

                SQLiteDataAdapter adapter;
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT Count(*) FROM " + table;





                adapter = new SQLiteDataAdapter(sqlCmd);
                adapter.Fill(ds);

                if (ds.Tables[0].Rows.Count > 0)
                    count = Convert.ToInt32(ds.Tables[0].Rows[0][0]);
                sqlCmd.Dispose();        
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }
            return count;
        
        }
        /// <summary>
        /// The next three counters differ only in the table passed to GetCountForTable.
        /// </summary>
        public long GetNofVideos()
        {
            return GetCountForTable("VideoFile");        
        }
        public long GetNofActors()
        {
            return GetCountForTable("Actor");
        }
        public long GetNofCompanionImages()
        {
            return GetCountForTable("CompanionImage");
        
        }

        /// <summary>
        /// Creates a video tag and returns its ID. An existing name breaks the unique constraint,
        /// so the method returns -1 with the message in m_LastError.
        /// </summary>
        public int CreateVideoTag(String tag_text)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            int tag_id = -1;
            this.m_LastError = "";

            try
            {
                sqlCmd.CommandText = "INSERT into Tags (Name) VALUES (@tag_text)";
                sqlCmd.Parameters.AddWithValue("@tag_text", tag_text);
                sqlCmd.ExecuteNonQuery();
                sqlCmd.Parameters.Clear();

                sqlCmd.CommandText = "select last_insert_rowid()";
                tag_id = Convert.ToInt32(sqlCmd.ExecuteScalar());
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            sqlCmd.Dispose();           
            return tag_id;
        }
        /// <summary>
        /// Returns tags linked to at least one video, ordered by name without regard to case. Each
        /// TagID is the Tags.ID of the tag itself.
        /// </summary>
        public Tag[] GetVideoTags()
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            this.m_LastError = "";
            System.Collections.ObjectModel.Collection<Tag> tag_list = new System.Collections.ObjectModel.Collection<Tag>();

            try
            {
                SQLiteDataAdapter adapter;
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT DISTINCT Tags.ID, Name FROM Tags INNER JOIN TaggedVideos ON taggedvideos.TagID = Tags.ID Order by Name COLLATE NOCASE";

                adapter = new SQLiteDataAdapter(sqlCmd);
                adapter.Fill(ds);

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    Tag tag = new Tag();
                    tag.TagID = Convert.ToInt32(row["ID"]);
                    tag.Name = row["Name"] as String;
                    tag_list.Add(tag);
                }

            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }
            sqlCmd.Dispose();        

            return tag_list.ToArray();
        }
        /// <summary>
        /// Returns tags linked to at least one thumbnail. The ORDER BY has no NOCASE, so SQLite's
        /// BINARY order puts upper case before lower case: "Zoo" comes before "apple".
        /// </summary>
        public Tag[] GetThumbnailTags()
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            this.m_LastError = "";
            System.Collections.ObjectModel.Collection<Tag> tag_list = new System.Collections.ObjectModel.Collection<Tag>();

            try
            {
                SQLiteDataAdapter adapter;
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT DISTINCT Tags.ID, Name FROM Tags INNER JOIN TaggedThumbnails ON TaggedThumbnails.TagID = Tags.ID Order by Name";

                adapter = new SQLiteDataAdapter(sqlCmd);
                adapter.Fill(ds);

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    Tag tag = new Tag();
                    tag.Name = row["Name"] as String;
                    tag.TagID = Convert.ToInt32(row["ID"]);
                    tag_list.Add(tag);
                }
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            sqlCmd.Dispose();        
            return tag_list.ToArray();
        }
        /// <summary>
        /// Lists the thumbnail IDs of one video. Without an ORDER BY, their order is whatever
        /// SQLite returns.
        /// </summary>
        public long[] GetThumbnailsIDsForVideo(long video_id)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";


            System.Collections.ObjectModel.Collection<long> thumb_ids = new Collection<long>();
            try
            {
                SQLiteDataAdapter adapter;
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT ID FROM Thumbnail WHERE VideoFileID ='" + video_id + "'";


                adapter = new SQLiteDataAdapter(sqlCmd);

                adapter.Fill(ds);

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    int thumb_id = Convert.ToInt32(row["ID"]);
                    thumb_ids.Add(thumb_id);
                }




            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }
            sqlCmd.Dispose();        
            return thumb_ids.ToArray();
        }
        /// <summary>
        /// Loads one thumbnail with its image. An unknown ID returns an entry with default values.
        /// A NULL Width, Height or FrameNo makes Convert.ToInt32 throw; the catch keeps the fields
        /// read so far and sets m_LastError.
        /// </summary>
        public ThumbnailEntry GetThumbnail(long thumbnail_id)
        {

            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();


            ThumbnailEntry thumb_entry = new ThumbnailEntry();

            try
            {
                SQLiteDataAdapter adapter;
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT * FROM Thumbnail WHERE id = '" + thumbnail_id + "'";

                adapter = new SQLiteDataAdapter(sqlCmd);
                adapter.Fill(ds);

                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataRow row = ds.Tables[0].Rows[0];
                    long thumb_id = Convert.ToInt32(row["ID"]);
                    thumb_entry.ID = thumb_id;
                    thumb_entry.VideoFileID = Convert.ToInt32(row["VideoFileID"]);
                    thumb_entry.IsVisible = false;//Default value = thumbnails are hidden
                    thumb_entry.FrameTimeMS = Convert.ToDouble(row["FrameTimeMS"]);

                    thumb_entry.Image = (Byte[])row["Image"];
                    thumb_entry.Width  = Convert.ToInt32(row["Width"]);
                    thumb_entry.Height  = Convert.ToInt32(row["Height"]);
                    thumb_entry.FrameNo = Convert.ToInt32(row["FrameNo"]);
                }
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;
            }
            sqlCmd.Dispose();        
            return thumb_entry;
        }

        

        /// <summary>
        /// Returns a video's thumbnails keyed by ID, each with its tag names joined by ", ". The
        /// tags for all the video's thumbnails are loaded into memory first, and the thumbnails are
        /// then streamed; for each thumbnail every tag row is scanned, so the work is thumbnails ×
        /// tag rows. Example: thumbnail 7 tagged "a" and "b" gets Keyword "a, b". Images are read
        /// only when include_image_data is set.
        /// </summary>
        public Dictionary<long, ThumbnailEntry> GetThumbnailsForVideo(long video_id, bool include_image_data)
        {
            this.m_LastError = "";

            Dictionary<long, ThumbnailEntry> dict = new Dictionary<long, ThumbnailEntry>();
            try
            {
                //Consider querying data in one go instead but beware of "out of memory" exceptions...
                // Create a SQLiteCommand to communicate with the database
                SQLiteCommand reader_command = new SQLiteCommand(this.m_SqlCon);

                SQLiteDataAdapter adapter = new SQLiteDataAdapter(reader_command);

                string columns = "ID, VideoFileID, Width, Height, FrameTimeMS, FrameNo";
                if (include_image_data)
                    columns += ", Image";

                reader_command.CommandText = "SELECT " + columns + " FROM thumbnail WHERE VideoFileID='" + video_id + "' ORDER by FrameNo";
            

                SQLiteCommand tag_query= new SQLiteCommand(this.m_SqlCon);
                SQLiteDataAdapter adapter_tag_query = new SQLiteDataAdapter(tag_query);
                DataSet tagDs = new DataSet();
                tag_query.CommandText = "SELECT Thumbnail.ID, Tags.Name FROM Thumbnail JOIN TaggedThumbnails ON Thumbnail.ID = TaggedThumbnails.ThumbnailID JOIN Tags ON TaggedThumbnails.TagID = Tags.ID WHERE VideoFileID='" + video_id + "' ORDER by FrameNo";
                
                adapter_tag_query.Fill(tagDs);


                SQLiteDataReader thumb_reader = reader_command.ExecuteReader();

                while (thumb_reader.Read())
                {
                    String keyword = "";
                    long thumb_id = Convert.ToInt32(thumb_reader["ID"]);
                    foreach (DataRow row in tagDs.Tables[0].Rows)
                    {
                        // This ID is Thumbnail.ID from the tag query, so each tag row is compared
                        // with the current thumbnail.
                        if (Convert.ToInt32(row["ID"]) == thumb_id)
                        {
                            if(keyword!="")
                                keyword +=", ";
                                
                            keyword += row["Name"] as String;
                        }
                    }

                    ThumbnailEntry entry = new ThumbnailEntry();
                    entry.ID = thumb_id;
                    entry.VideoFileID = Convert.ToInt32( thumb_reader["VideoFileID"]);
                    // Thumbnails without tags keep the entry's default Keyword instead of "".
                    if(keyword !="")

                        entry.Keyword = keyword;

                    entry.FrameTimeMS =  Convert.ToDouble(thumb_reader["FrameTimeMS"]);

                    if (include_image_data)
                    {
                        entry.Image = (Byte[])thumb_reader["Image"];
                    }


                    dict.Add(thumb_id, entry);
                }

                thumb_reader.Close();

                reader_command.Dispose();
                tag_query.Dispose();
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }
            return dict;
        }
        /// <summary>
        /// Moves the first CompanionImage row whose path equals Source, matched exactly, to
        /// Destination. Returns true only when a row was found and updated. When several videos
        /// hold the same path, only one row changes.
        /// </summary>
        public bool UpdateCompanionImagePath(string Source, string Destination)
        {
            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            bool res = false;
            this.m_LastError = "";


            try
            {
                int id = -1;

                sqlCmd.CommandText = "SELECT ID FROM CompanionImage WHERE Path='" + EscapeQuotes(Source) + "'";
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();

                adapter.Fill(ds);
                if (ds.Tables[0].Rows.Count > 0)
                    id = Convert.ToInt32(ds.Tables[0].Rows[0]["ID"]);

                if (id >= 0)
                {

                    sqlCmd.CommandText = "UPDATE CompanionImage SET Path='" + EscapeQuotes(Destination) + "' WHERE ID ='" + id + "'";


                    sqlCmd.ExecuteNonQuery();


                    res = true;
                }
            }
            catch (Exception e)
            {

                this.m_LastError = e.Message;
            }
            sqlCmd.Dispose();        
            return res;
        }

        /// <summary>
        /// UPDATE OR REPLACE means that if the new path makes this row collide with another row's
        /// (VideoFileID, Path, ServerPath) triple, that other row is deleted and this one keeps its
        /// ID.
        /// </summary>
        public void SetCompanionImagePath(long companion_image_id, string new_path)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";


            try
            {

                sqlCmd.CommandText = "UPDATE or REPLACE CompanionImage SET Path='" + EscapeQuotes(new_path) + "' WHERE ID ='" + companion_image_id + "'";
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {

                this.m_LastError = e.Message;
            }
            sqlCmd.Dispose();        
        }

        /// <summary>
        /// Moves a video's FilePath from Source to Destination, matching Source exactly. If
        /// Destination already belongs to another video, the unique constraint makes the update
        /// fail, and the method returns false with the message in m_LastError.
        /// </summary>
        public bool UpdateVideoFilePath(string Source, string Destination)
        {
            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            bool res = false;
            this.m_LastError = "";


            try
            {
                int id = -1;

                sqlCmd.CommandText = "SELECT ID FROM VideoFile WHERE FilePath='" + EscapeQuotes(Source) + "'";
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();

                adapter.Fill(ds);
                if (ds.Tables[0].Rows.Count > 0)
                    id = Convert.ToInt32(ds.Tables[0].Rows[0]["ID"]);

                if (id >= 0)
                {

                    sqlCmd.CommandText = "UPDATE VideoFile SET FilePath='" + EscapeQuotes(Destination) + "' WHERE ID ='" + id + "'";


                    sqlCmd.ExecuteNonQuery();


                    res = true;
                }
            }
            catch (Exception e)
            {

                this.m_LastError = e.Message;
            }
            sqlCmd.Dispose();        
            return res;
        }

        /// <summary>
        /// Returns one thumbnail's image bytes. It returns null when the image is NULL or the ID
        /// does not exist; in the latter case the message is put in m_LastError.
        /// </summary>
        public byte[] GetThumbnailImageFromID(long thumb_id)
        {

            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";
            byte[] MyData = null;

            try
            {
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT Image FROM Thumbnail WHERE ID ='" + thumb_id + "'";


                adapter.Fill(ds);
                MyData = ds.Tables[0].Rows[0]["Image"] as byte[];
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;
            }
            sqlCmd.Dispose();        
            return MyData;
        }

        /// <summary>
        /// Looks up the genre ID by exact title and stores it on the video. An unknown title throws
        /// at Rows[0]; the catch leaves the video unchanged and sets m_LastError.
        /// </summary>
        public void SetVideoGenre(long video_file_id, string title)
        {

            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";

            try
            {

                sqlCmd.CommandText = "Select ID from Genre WHERE Title = '"+EscapeQuotes(title)+"'";
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();

                adapter.Fill(ds);

                int genre_id = Convert.ToInt32(ds.Tables[0].Rows[0]["ID"]);


                // The ID is written as text such as '5'. The column's integer affinity stores it
                // as the number 5.
                sqlCmd.CommandText = "UPDATE VideoFile SET Genre = '" + genre_id + "' WHERE ID ='" + video_file_id + "'";
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }
            sqlCmd.Dispose();        



        }

        /// <summary>
        /// Key is the table's primary key, so INSERT OR REPLACE acts as an upsert: a new key adds a
        /// row, and an existing key gets its value overwritten.
        /// </summary>
        public void SetSetting(String key, String value)
        {
            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";

            try
            {

                sqlCmd.CommandText = "INSERT OR REPLACE into Settings (Key,Value) VALUES ('" + EscapeQuotes(key) + "','" + EscapeQuotes(value) + "')";
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {

                this.m_LastError = e.Message;

            }

            sqlCmd.Dispose();        

        }

        /// <summary>
        /// Returns "" when the key has no row: Rows[0] throws, and the catch also sets m_LastError.
        /// It returns null when the stored value is NULL. InitDefaultSettings relies on the ""
        /// case.
        /// </summary>
        public String GetSetting(String key)
        {
            String setting = "";
            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";
            try
            {
                sqlCmd.CommandText = "SELECT Value FROM Settings WHERE Key = '" + EscapeQuotes(key)+"'";

                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);

                DataSet ds = new DataSet();
                adapter.Fill(ds);

                setting = ds.Tables[0].Rows[0]["Value"] as String;


            }
            catch (Exception e)
            {

                this.m_LastError = e.Message;
            }
            sqlCmd.Dispose();           
            return setting;
        
        }
        /// <summary>
        /// Replaces a video's preview blob, bound as a binary parameter. A null array throws at
        /// Length, and the message goes to m_LastError.
        /// </summary>
        public void SetVideoFileImage(long video_file_id, byte[] image_data)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";

            try
            {
                int Size = image_data.Length;
                sqlCmd.CommandText = "UPDATE VideoFile SET Image = @photo WHERE ID = '" + video_file_id + "'";

                sqlCmd.Parameters.Add("@photo", DbType.Binary, Size).Value = image_data;

                sqlCmd.ExecuteNonQuery();

                sqlCmd.Parameters.Clear();
            }
            catch (Exception e)
            {

                this.m_LastError = e.Message;

            }
            sqlCmd.Dispose();        
        }

        /// <summary>
        /// Returns a video's preview bytes. It returns null when the image is NULL or the video
        /// does not exist; for a missing video the message is put in m_LastError.
        /// </summary>
        public byte[] GetVideoFileImage(Int64 video_id)
        {
            this.m_LastError = "";

            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();
            byte[] MyData = null;
            sqlCmd = this.m_SqlCon.CreateCommand();

            try
            {
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT Image FROM VideoFile WHERE ID ='" + video_id + "'";


                adapter.Fill(ds);
                MyData = ds.Tables[0].Rows[0]["Image"] as byte[];
                sqlCmd.Dispose();        
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }
            return MyData;
        }



        /// <summary>
        /// Clears the front and back cover references of this video that point at the image, then
        /// deletes the companion row. The row is deleted only when it belongs to the given video.
        /// </summary>
        public void RemoveImageFile(long video_id, long image_id)
        {

            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            this.m_LastError = "";
            try
            {
                sqlCmd.CommandText = "UPDATE OR REPLACE CoverImages SET FrontCoverID='-1' WHERE VideoFileID ='" + video_id + "' AND FrontCoverID='" + image_id +  "'";
                sqlCmd.ExecuteNonQuery();

                sqlCmd.CommandText = "UPDATE OR REPLACE CoverImages SET BackCoverID='-1' WHERE VideoFileID ='" + video_id + "' AND BackCoverID='" + image_id  + "'";
                sqlCmd.ExecuteNonQuery();

                sqlCmd.CommandText = "DELETE FROM CompanionImage WHERE VideoFileID ='" + video_id + "' AND ID='" + image_id + "'";
                sqlCmd.ExecuteNonQuery();

            }

            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }
            sqlCmd.Dispose();           
        }

        /// <summary>
        /// Sets one VideoFile column. The name is inserted as given, and the value becomes a
        /// quote-escaped text literal that the column's type affinity converts. Example: ("Title",
        /// "It's", 7) gives UPDATE VideoFile SET Title = 'It''s' WHERE ID ='7'.
        /// </summary>
        public void SetVideoProperty(long video_id, string property_name, string value)
        {
            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";

            try
            {
                String escaped_value = EscapeQuotes(value);
                String escaped_property_name = EscapeQuotes(property_name);

                sqlCmd.CommandText = "UPDATE VideoFile SET " + escaped_property_name + " = '" + escaped_value + "' WHERE ID ='" + video_id + "'";
                sqlCmd.ExecuteNonQuery();

            }

            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }
            sqlCmd.Dispose();        
        }


        /// <summary>
        /// Moves the tag links, cast links, companion images, archive links and cover row of one
        /// video onto another, then deletes the first video with RemoveVideoByID. Thumbnails are
        /// not moved, so they are deleted with it, and the file at its ServerPath is removed too.
        /// Only the individual updates are caught; a failing SELECT throws out of the method before
        /// RemoveVideoByID runs.
        /// </summary>
        public void MergeVideo(long video_id_to_remove, long keep_video_file_id)
        {


            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            sqlCmd.CommandText = "SELECT * FROM TaggedVideos WHERE VideoFileID = '" + video_id_to_remove + "'";
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
            DataSet ds = new DataSet();

            adapter.Fill(ds);

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                try
                {
                    int tagged_video_id = Convert.ToInt32(row["ID"]);


                    // UPDATE OR REPLACE: when the kept video already has the same tag, the unique
                    // pair would clash, so the kept video's existing link row is deleted and the
                    // moved row takes its place.
                    sqlCmd.CommandText = "UPDATE or REPLACE TaggedVideos SET VideoFileID='" + keep_video_file_id + "' WHERE ID ='" + tagged_video_id + "'";
                    sqlCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    LogString(e.Message);
                }

            }
            sqlCmd.CommandText = "SELECT * FROM Cast WHERE VideoFileID = '" + video_id_to_remove + "'";
            SQLiteDataAdapter adapter2 = new SQLiteDataAdapter(sqlCmd);
            DataSet ds2 = new DataSet();

            adapter2.Fill(ds2);

            foreach (DataRow row in ds2.Tables[0].Rows)
            {
                try
                {
                    int tagged_video_id = Convert.ToInt32(row["ID"]);


                    // Same replace rule for cast: a duplicate (video, actor) pair ends up as a
                    // single row.
                    sqlCmd.CommandText = "UPDATE or REPLACE Cast SET VideoFileID='" + keep_video_file_id + "' WHERE ID ='" + tagged_video_id + "'";
                    sqlCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    LogString(e.Message);
                }

            }

            sqlCmd.CommandText = "SELECT * FROM CompanionImage WHERE VideoFileID = '" + video_id_to_remove + "'";
            SQLiteDataAdapter adapter3 = new SQLiteDataAdapter(sqlCmd);
            DataSet ds3 = new DataSet();

            adapter3.Fill(ds3);

            foreach (DataRow row in ds3.Tables[0].Rows)
            {
                try
                {
                    int tagged_video_id = Convert.ToInt32(row["ID"]);


                    sqlCmd.CommandText = "UPDATE or REPLACE CompanionImage SET VideoFileID='" + keep_video_file_id + "' WHERE ID ='" + tagged_video_id + "'";
                    sqlCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    LogString(e.Message);
                }

            }

            sqlCmd.CommandText = "SELECT * FROM ArchivedVideo WHERE VideoFileID = '" + video_id_to_remove + "'";
            SQLiteDataAdapter adapter4 = new SQLiteDataAdapter(sqlCmd);
            DataSet ds4 = new DataSet();

            adapter4.Fill(ds4);

            foreach (DataRow row in ds4.Tables[0].Rows)
            {
                try
                {
                    int tagged_video_id = Convert.ToInt32(row["ID"]);


                    sqlCmd.CommandText = "UPDATE or REPLACE ArchivedVideo SET VideoFileID='" + keep_video_file_id + "' WHERE ID ='" + tagged_video_id + "'";
                    sqlCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    LogString(e.Message);
                }

            }

            sqlCmd.CommandText = "SELECT * FROM CoverImages WHERE VideoFileID = '" + video_id_to_remove + "'";
            SQLiteDataAdapter adapter5 = new SQLiteDataAdapter(sqlCmd);
            DataSet ds5 = new DataSet();

            adapter5.Fill(ds5);

            foreach (DataRow row in ds5.Tables[0].Rows)
            {
                try
                {
                    int tagged_video_id = Convert.ToInt32(row["VideoFileID"]);


                    // VideoFileID is this table's primary key, so if both videos have a cover row,
                    // the moved row replaces the kept video's cover choice.
                    sqlCmd.CommandText = "UPDATE or REPLACE CoverImages SET VideoFileID='" + keep_video_file_id + "' WHERE VideoFileID ='" + tagged_video_id + "'";
                    sqlCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    LogString(e.Message);
                }

            }

            RemoveVideoByID(video_id_to_remove);




            sqlCmd.Dispose();        
        }


        /// <summary>
        /// Deletes the file named by the video's ServerPath, then the video row and its tag links,
        /// cast, thumbnails, cover row and companion images. TaggedThumbnails and ArchivedVideo
        /// rows are not touched here. A failure deleting the file, including a NULL or empty
        /// ServerPath, is only written to the console, and the rows are still deleted.
        /// </summary>
        public void RemoveVideoByID(long video_id)
        {



            // Create a SQLiteCommand to communicate with the database
            try
            {
                SQLiteCommand sqlCmd = new SQLiteCommand();

                sqlCmd = this.m_SqlCon.CreateCommand();

                String server_path = null;
                sqlCmd.CommandText = "SELECT ServerPath FROM VideoFile WHERE ID ='" + video_id + "'";
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                if (ds.Tables[0].Rows.Count > 0)
                    server_path = (String)ds.Tables[0].Rows[0]["ServerPath"];

                if (server_path != null)
                    System.IO.File.Delete(server_path);
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to remove file from server" + e.Message);
            }


            // A separate command is used because the first one was created and scoped inside the
            // try above.
            SQLiteCommand sqlCmd2 = new SQLiteCommand();
            sqlCmd2 = this.m_SqlCon.CreateCommand();
            
            try
            {
                sqlCmd2.CommandText = "DELETE FROM VideoFile WHERE ID ='" + video_id + "'";
                sqlCmd2.ExecuteNonQuery();

                sqlCmd2.CommandText = "DELETE FROM TaggedVideos WHERE VideoFileID ='" + video_id + "'";
                sqlCmd2.ExecuteNonQuery();

                sqlCmd2.CommandText = "DELETE FROM Cast WHERE VideoFileID ='" + video_id + "'";
                sqlCmd2.ExecuteNonQuery();

                sqlCmd2.CommandText = "DELETE FROM Thumbnail WHERE VideoFileID ='" + video_id + "'";
                sqlCmd2.ExecuteNonQuery();

                sqlCmd2.CommandText = "DELETE FROM CoverImages WHERE VideoFileID ='" + video_id + "'";
                sqlCmd2.ExecuteNonQuery();

                sqlCmd2.CommandText = "DELETE FROM CompanionImage WHERE VideoFileID ='" + video_id + "'";
                sqlCmd2.ExecuteNonQuery();
            }
            catch (Exception e)
            {

                m_LastError = "Failed to remove video ("+video_id+") from catalog."+e.Message;
            }
            sqlCmd2.Dispose();        
        
        }

        /// <summary>
        /// Deletes the thumbnail and then its tag links. Tags rows stay even when this was their
        /// last use.
        /// </summary>
        public void DeleteThumbnail(long thumb_id)
        {
            SQLiteCommand sqlCmd2 = new SQLiteCommand();
            sqlCmd2 = this.m_SqlCon.CreateCommand();

            try
            {
                sqlCmd2.CommandText = "DELETE FROM Thumbnail WHERE ID ='" + thumb_id + "'";
                sqlCmd2.ExecuteNonQuery();


                sqlCmd2.CommandText = "DELETE FROM TaggedThumbnails  WHERE ThumbnailID ='" + thumb_id + "'";
                sqlCmd2.ExecuteNonQuery();


            }
            catch (Exception e)
            {

                this.m_LastError = "Failed to remove thumbnail from Catalog" + e.Message;
            }
            sqlCmd2.Dispose();        

        }
        /// <summary>
        /// Returns every archive ordered by title. A NULL in Title, DeviceID, Description or
        /// DeviceRoot throws at the cast; the catch keeps the archives read before it and sets
        /// m_LastError.
        /// </summary>
        public Archive[] GetArchives()
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            System.Collections.ObjectModel.Collection<Archive> archives = new System.Collections.ObjectModel.Collection<Archive>();
            this.m_LastError = "";

            try
            {
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();

                sqlCmd.CommandText = "SELECT * FROM Archive ORDER BY Title";

                adapter.Fill(ds);

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    Archive archive = new Archive();
                    archive.ID = Convert.ToInt32(row["ID"]);
                    archive.Title = (String)row["Title"];
                    archive.DeviceID = (String)row["DeviceID"];
                    archive.Description = (String)row["Description"];
                    archive.DeviceRoot = (String)row["DeviceRoot"];
                    archives.Add(archive);
                }
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }


            sqlCmd.Dispose();        
            return archives.ToArray();
        }

        /// <summary>
        /// Overwrites all four text fields of one archive, with null values stored as "".
        /// m_LastError is not reset first.
        /// </summary>
        public void UpdateArchiveMedia(int m_SelectedArchiveID, String title, String description, String device_identifier, String device_root)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();

            try
            {

                sqlCmd.CommandText = "UPDATE Archive SET Title = '" + EscapeQuotes(title) + "', DeviceID='" + EscapeQuotes(device_identifier) + "', Description='" + EscapeQuotes(description) + "', DeviceRoot='" + EscapeQuotes(device_root) + "' WHERE ID = '" + m_SelectedArchiveID + "'";
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            sqlCmd.Dispose();        
        }

        /// <summary>
        /// Inserts an archive with quote-escaped fields and returns its new ID, or -1 with the
        /// message in m_LastError.
        /// </summary>
        public int CreateArchiveMedia(String title, String description, String device_identifier, String device_root)
        {

            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";

            int archive_id = -1;

            try
            {

                title = EscapeQuotes(title);
                description = EscapeQuotes(description);
                device_identifier = EscapeQuotes(device_identifier);
                device_root = EscapeQuotes(device_root);

                sqlCmd.CommandText = "INSERT into Archive (Title, Description, DeviceID, DeviceRoot) VALUES ('" + title + "','" + description + "','" + device_identifier + "','"+device_root+"')";
                sqlCmd.ExecuteNonQuery();

                sqlCmd.CommandText = "select last_insert_rowid()";
                archive_id = Convert.ToInt32(sqlCmd.ExecuteScalar());
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            sqlCmd.Dispose();        
            return archive_id;

        }

        /// <summary>
        /// Loads one archive, or returns null when the ID does not exist or a field is NULL. In
        /// both cases the message goes to m_LastError.
        /// </summary>
        public Archive GetArchive(long edit_archive_id)
        {
            // Create a SQLiteCommand to communicate with the database
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            this.m_LastError = "";
            Archive archive = null;
            try
            {
                sqlCmd.CommandText = "SELECT * FROM Archive WHERE ID = '" + edit_archive_id + "'";
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();


                adapter.Fill(ds);


                DataRow row = ds.Tables[0].Rows[0];
                archive = new Archive();

                archive.Title = (String)row["Title"];
                archive.DeviceID = (String)row["DeviceID"];
                archive.Description = (String)row["Description"];
                archive.DeviceRoot = (String)row["DeviceRoot"];
            }
            catch (Exception e)
            {
                this.m_LastError = e.Message;

            }

            sqlCmd.Dispose();        
            return archive;
        }

        /// <summary>
        /// Escape hatch to extenal queries with out putting SQLITESupprt classes in HLAPI....
        /// </summary>
        /// <returns></returns>
        public SQLiteCommand GetSQLiteCommand()
        {
            // Returns a new command on this catalog's connection, to be disposed by the caller.
            // ImportActors uses it to read another catalog's tables.
            SQLiteCommand sqlCmd = new SQLiteCommand();

            return this.m_SqlCon.CreateCommand();
        }

        /// <summary>
        /// Overload of TagActor for int actor IDs. A call with an int argument picks this version,
        /// and one with a long picks the version above. This one escapes the name into a literal,
        /// always inserts the link and relies on the REPLACE rule for duplicates, and returns the
        /// tag ID, or -1 if creating the tag or the link fails.
        /// </summary>
        public int TagActor(int actor_id, String tag_text)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();

            sqlCmd = this.m_SqlCon.CreateCommand();
            
            tag_text = SQLiteVideoCatalog.EscapeQuotes(tag_text);
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
            DataSet ds = new DataSet();
            sqlCmd.CommandText = "SELECT ID FROM ActorTags WHERE Name ='" + tag_text + "'";
            adapter.Fill(ds);

            int tag_id;

            if (ds.Tables[0].Rows.Count == 0) //Add a new tag...
            {
                try
                {

                    sqlCmd.CommandText = "INSERT into ActorTags (Name) VALUES ('" + tag_text + "')";
                    sqlCmd.ExecuteNonQuery();

                    sqlCmd.CommandText = "select last_insert_rowid()";
                    tag_id = Convert.ToInt32(sqlCmd.ExecuteScalar());
                }
                catch (Exception e)
                {
                    LogString("Failed to add tag to Catalog:"+e.Message);
                    return -1;
                }
            }
            else//Reuse the exisiting tag
            {
                tag_id = Convert.ToInt32(ds.Tables[0].Rows[0]["ID"]);
            }


            try
            {

                // No existence check here: an existing (actor, tag) pair is replaced by a new link
                // row with a new ID.
                sqlCmd.CommandText = "INSERT into TaggedActors (ActorID, ActorTagID) VALUES ('" + actor_id + "','" + tag_id + "')";

                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                System.Console.Write( "Error adding actor tag "+e.Message);
                return -1;
            }
            sqlCmd.Dispose();        

            //Return the tag_id
            return tag_id;
        }

        /// <summary>
        /// Imports actors from external database. will copy all actor tags as well. Actors are identified by their actor_ids in this databse, actor_query will be optimized by reference comparison....
        /// </summary>
        /// <param name="source">Source Actor database...</param>
        /// <param name="actor_ids">The selected set of actors to be imported</param>
        public void ImportActors(VideoCatalog source, long[] actor_ids)
        {

            // The cast requires the source to be a SQLiteVideoCatalog; any other VideoCatalog
            // throws an InvalidCastException here. sqlCmd reads from the source catalog and
            // sqlCmd2 writes to this one.
            SQLiteCommand sqlCmd = ((SQLiteVideoCatalog)source).GetSQLiteCommand();

            SQLiteCommand sqlCmd2 = new SQLiteCommand();

            sqlCmd2 = this.m_SqlCon.CreateCommand();


            // Each actor is copied through GetActor and AddActorToDB, so it gets a new ID in this
            // catalog. Its tags are copied by name, and its companion image paths are copied
            // without their ServerPath.
            foreach (long actor_id in actor_ids)
            {
                Actor actor_res = source.GetActor((int)actor_id);

                //Add a new db actor
                int new_actor_id = this.AddActorToDB(actor_res); 

                //fetch and add tagss
                sqlCmd.CommandText = "SELECT * FROM TaggedActors WHERE ActorID = '" + actor_id + "'";
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCmd);
                DataSet ds = new DataSet();
                adapter.Fill(ds);


                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    int tag_id = Convert.ToInt32(row["ActorTagID"]);
                    sqlCmd.CommandText = "SELECT * FROM ActorTags WHERE ID = '" + tag_id + "'";
                    SQLiteDataAdapter adapter3 = new SQLiteDataAdapter(sqlCmd);
                    DataSet ds3 = new DataSet();
                    adapter3.Fill(ds3);

                    String tag_name = EscapeQuotes((String) ds3.Tables[0].Rows[0]["Name"]);
               
                    // new_actor_id is an int, so this calls the int overload of TagActor, which
                    // creates missing tag names in this catalog.
                    this.TagActor(new_actor_id, tag_name);
                }

                //Fetch and add companion images... - only store path... same as videos?
                sqlCmd.CommandText = "SELECT * FROM ActorCompanionImage WHERE ActorID = '" + actor_id + "'";
                SQLiteDataAdapter adapter2 = new SQLiteDataAdapter(sqlCmd);
                DataSet ds2 = new DataSet();
                adapter2.Fill(ds2);

                foreach (DataRow row in ds2.Tables[0].Rows)
                {
                    // A new ActorCompanionImage row is inserted for each source path under the new
                    // actor ID. ServerPath is left out, so it is NULL in the copy.
                    sqlCmd2.CommandText = "INSERT into ActorCompanionImage ( ActorID, Path) VALUES ('" + new_actor_id + "','" + EscapeQuotes((String)row["Path"]) + "')";
                    sqlCmd2.ExecuteScalar();
                }

            }

            sqlCmd2.Dispose();

        }
        /// <summary>
        /// Probe object for Array.BinarySearch over VideoFileEntry arrays sorted by ID. It holds
        /// the wanted ID and compares it with an entry's ID.
        /// </summary>
        public class CompareToVideoIndex : IComparable
        {
            public long VideoIndex { get; set; }
            public int CompareTo(object obj)
            {

                // Anything that is not a VideoFileEntry compares as greater than the probe, so the
                // result is -1.
                VideoFileEntry ent2 = obj as VideoFileEntry;
                if (ent2 == null)
                    return -1;

                return this.VideoIndex.CompareTo(ent2.ID);


            }
        }

    }
}
