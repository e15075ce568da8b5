namespace VideoCatalogService
{
    using System;
    using Microsoft.Data.Sqlite;
	using System.IO;
	using System.Diagnostics;
	using System.Threading;
    using System.Security.Cryptography;
    using System.Drawing.Imaging;

    public partial class SQLiteVideoCatalog : VideoCatalog
	{
        string m_LastError;

        SqliteConnection m_SqlCon = null;
        ConnectionStatus m_ConnectionStatus = ConnectionStatus.DISCONNECTED;
        string m_CatalogPassword = null;
        string m_CatalogFilePath = null;
        bool m_IsReadOnly = false;
        bool m_IsWriteBlocked = false;

        System.IO.StreamWriter m_LogFile = null;
        bool m_LogToConsole = false;
        Stopwatch Watch = null;
        long LastElapsed = 0;
        readonly Object m_LogLock = new Object();
        volatile Tag[] m_AllVideoTags = null;
        readonly System.Collections.Concurrent.ConcurrentDictionary<string, PropertyMeta[]> m_PropertyMetaCache
            = new System.Collections.Concurrent.ConcurrentDictionary<string, PropertyMeta[]>();

        string m_CurrentSessionToken = null;
        UserRole? m_CurrentSessionRole = null;

        // Page size used for new catalogs.
        const int CatalogPageSize = 32768;

        // Connection of the operation running on this thread, if any.
        [System.ThreadStatic]
        static Microsoft.Data.Sqlite.SqliteConnection t_opConnection;

        const string s_filter_key_string = "[__FILTER__]";
        const string s_and_filter_key_string = "[__AND_FILTER__]";
        const string s_and_thumb_filter_key_string = "[__AND_THUMB_FILTER__]";

        /// <summary>
        /// Probe order when opening an existing catalog: the first size that opens wins, so the
        /// common sizes come first and CatalogPageSize is tried second.
        /// </summary>
        static readonly int[] CandidatePageSizes = { 4096, CatalogPageSize, 8192, 16384, 65536 };


        const int COPY_MAX_RESUMES = 65536;
        const long COPY_MAX_SKIP = 1L << 24;
        const int COPY_MAX_NO_PROGRESS_RESUMES = 1000;


        public SQLiteVideoCatalog()
		{
			m_LastError = "";
			m_SqlCon = null;
			m_ConnectionStatus = ConnectionStatus.DISCONNECTED;
		}



        public string GetCatalogFilePath()
        {
            return m_CatalogFilePath;
        }

        private static string CreateSqliteConnectionString(string sqlitePath, bool is_read_only)
        {
            var builder = new SqliteConnectionStringBuilder()
            {
                DataSource = sqlitePath,
                Mode = is_read_only ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWriteCreate
            };
            return builder.ConnectionString;
        }

        // Connection string for the current catalog, including its password.
        private string CreateKeyedConnectionString(bool readOnly)
        {
            var builder = new SqliteConnectionStringBuilder()
            {
                DataSource = m_CatalogFilePath,
                Mode = (readOnly || m_IsReadOnly) ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWriteCreate,
                Password = m_CatalogPassword ?? ""
            };
            return builder.ConnectionString;
        }



        // WINPATH collation: ordinal, case-insensitive comparison of paths.
        // Every connection registers it, since queries sorting with WINPATH
        // fail on a connection that lacks it.
        private static void RegisterPathCollation(SqliteConnection con)
        {
            con.CreateCollation("WINPATH",
                (a, b) => string.Compare(a, b, StringComparison.OrdinalIgnoreCase));
        }

        // Opens a new keyed connection to the catalog and tunes it.
        private SqliteConnection OpenConnection(bool readOnly = false)
        {
            var con = new SqliteConnection(CreateKeyedConnectionString(readOnly));
            con.Open();
            RegisterPathCollation(con);
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText = "PRAGMA cache_size=-65536;"          // 64 MB per-connection page cache
                    + "PRAGMA mmap_size=1073741824;"                   // 1 GB memory-mapped I/O
                    + "PRAGMA temp_store=MEMORY;"                      // temp tables and sorts in RAM
                    + "PRAGMA synchronous=NORMAL;"                     // no fsync per transaction
                    + "PRAGMA busy_timeout=30000;";                    // wait for a lock holder instead of failing fast
                cmd.ExecuteNonQuery();
            }
            return con;
        }

        private void ConfigureCipherForCatalog(string path, string password, bool readOnly)
        {
            // Pooled connections keep the cipher settings they were opened with; clearing the
            // pools makes the next open pick up the default page size set below.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();

            // A missing file will be created, so there is nothing to probe and the new catalog
            // gets CatalogPageSize.
            if (!System.IO.File.Exists(path))
            {
                SetCipherDefaultPageSize(CatalogPageSize);
                return;
            }

            // If no candidate opens, the last one tried stays the default and the real open in
            // Connect reports the error.
            foreach (int candidate in CandidatePageSizes)
            {
                SetCipherDefaultPageSize(candidate);
                // Cleared again after each change so a pooled connection from the previous
                // candidate is not reused for the test.
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();

                if (CanOpenCatalog(path, password, readOnly))
                    return;
            }
        }

        private static void SetCipherDefaultPageSize(int size)
        {
            // cipher_default_page_size is process-wide for SQLCipher, so setting it on a throwaway
            // in-memory connection affects every later connection in the process.
            using (var setupConnection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=:memory:"))
            {
                setupConnection.Open();
                using (var cmd = setupConnection.CreateCommand())
                {
                    cmd.CommandText = $"PRAGMA cipher_default_page_size={size};";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Opening alone does not read the encrypted pages; the query on sqlite_master forces a
        /// page read, so a wrong key or wrong page size fails here. Any exception means "cannot
        /// open with these settings".
        /// </summary>
        private static bool CanOpenCatalog(string path, string password, bool readOnly)
        {
            try
            {
                // Pooling is off so a failed probe leaves no pooled connection holding the file or
                // the trial settings.
                var builder = new SqliteConnectionStringBuilder()
                {
                    DataSource = path,
                    Mode = readOnly ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWrite,
                    Pooling = false,
                    Password = password ?? ""
                };

                using (var con = new Microsoft.Data.Sqlite.SqliteConnection(builder.ConnectionString))
                {
                    con.Open();
                    using (var cmd = con.CreateCommand())
                    {
                        cmd.CommandText = "SELECT count(*) FROM sqlite_master;";
                        cmd.ExecuteScalar();
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// An operation running on this thread uses its own connection; otherwise calls fall back
        /// to the shared connection.
        /// </summary>
        Microsoft.Data.Sqlite.SqliteConnection Db =>
            t_opConnection ?? m_SqlCon;

        DbScope BeginDbScope() => new DbScope(this);


        public bool Connect(string catalog_file, string password)
		{
			// Returns false if database does not exists.
			bool success = false;

			LogString("Connecting...");
				// Caches from a previous catalog are dropped before anything else so they cannot
				// leak into the new one, even if this connect fails.
				m_AllVideoTags = null;
                m_PropertyMetaCache.Clear();
				m_LastError = "";
			m_ConnectionStatus = ConnectionStatus.CONNECTING;
            // Cleared so a block found on a previous catalog does not carry over; only the probe
            // below sets it again.
            m_IsWriteBlocked = false;

			bool catalog_is_readonly = false;
			try
			{
				// a ".vcatp" catalog is opened read only
				int i = catalog_file.LastIndexOf('.');
				// A dot at index 0 is a file name without a base name and is not treated as an
				// extension.
				if (i > 0)
				{
					var ss = catalog_file.Substring(i).ToLower();
					if (ss == ".vcatp") catalog_is_readonly = true;
				}


				// Only a missing read-only catalog is an error here; a missing writable catalog is
				// created by the ReadWriteCreate open below.
				if ((!System.IO.File.Exists (catalog_file)) & catalog_is_readonly) 
				{
					m_ConnectionStatus = ConnectionStatus.ERROR_CATALOG_MISSING;
					LogString ("Connection failed:" + m_LastError);
					return false;
				}
			}
			catch(Exception x) 
			{
				m_LastError = x.Message;
				m_ConnectionStatus = ConnectionStatus.ERROR_CATALOG_MISSING;
				LogString("Connection failed:"+m_LastError);
				return false;
			}

			try
			{
				// Initialize SQLitePCL
				SQLitePCL.Batteries_V2.Init();

				// Handle UNC paths
				if (catalog_file.Length >= 2)
				{
					// A path starting with two backslashes gets a third one prepended before it is
					// used as the data source.
					if (catalog_file[0] == '\\' && catalog_file[1] == '\\')
						catalog_file = "\\" + catalog_file;
				}

				// Store connection details
				m_CatalogPassword = password;
				m_CatalogFilePath = catalog_file;
				m_IsReadOnly = catalog_is_readonly;
				// Must run before the connection below is created, since it picks the cipher page
				// size that the open relies on.
				ConfigureCipherForCatalog(catalog_file, password, catalog_is_readonly);

				// Create connection string with password
				var connectionstring = CreateKeyedConnectionString(catalog_is_readonly);
				m_SqlCon = new Microsoft.Data.Sqlite.SqliteConnection(connectionstring);
				m_SqlCon.Open();
				RegisterPathCollation(m_SqlCon);

				LogString("Using Microsoft.Data.Sqlite with SQLCipher encryption");

				// Test connection works
				if (m_SqlCon != null && m_ConnectionStatus != ConnectionStatus.ERROR_PASSWORD_WRONG)
				{
					CreateDatabase();
					InitDefaultSettings();
					LogString("Connected:"+catalog_file);
					success = true;
                    // Live writability probe (writable catalogs only: a read-only
                    // .vcatp connection cannot write by design and needs none).
                    if (!catalog_is_readonly)
                        ProbeCatalogWritable(catalog_file);
				}
                // Also reached when the password check above is skipped, so the status becomes
                // CONNECTED in every path that does not throw.
                m_ConnectionStatus = ConnectionStatus.CONNECTED;
			}
			catch (Microsoft.Data.Sqlite.SqliteException x)
			{
				var message = "Error Loading catalog : " + x.Message + " error code:" + x.SqliteErrorCode.ToString();
				m_LastError = message;
				m_ConnectionStatus = ConnectionStatus.ERROR_CONNECTION;
				// Dropped so no later call uses a connection that failed to open or initialise.
				m_SqlCon = null;
				// Check if this is a password error
				// SQLITE_NOTADB (ErrorCode 26: 'file is not a database') is returned when
				// the database is encrypted but the wrong password is provided.
				if (x.SqliteErrorCode == 26)  
				{
					m_ConnectionStatus = ConnectionStatus.ERROR_PASSWORD_WRONG;
				}
				LogString("Connection failed:" + m_LastError);
			}
			return success;
		}

        // Live writability probe: open and roll back a write transaction; a
        // SQLite error marks the catalog as not writable.
        private void ProbeCatalogWritable(string catalog_file)
        {
            try
            {
                using (var scope = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
                    {
                        // BEGIN IMMEDIATE takes the write lock at once, so a read-only file or
                        // lock failure shows up here without changing any data.
                        cmd.CommandText = "BEGIN IMMEDIATE";
                        cmd.ExecuteNonQuery();
                        try
                        {
                            // Rollback errors are only logged: the lock was already obtained,
                            // which is what proves writability.
                            cmd.CommandText = "ROLLBACK";
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception rbx)
                        {
                            LogString("Writability probe rollback failed: " + rbx.Message);
                        }
                    }
                    System.Console.WriteLine("Writability probe: catalog is writable");
                }
            }
            catch (Microsoft.Data.Sqlite.SqliteException sx)
            {
                m_IsWriteBlocked = true;
                m_LastError = "Catalog is not writable: " + sx.Message;
                LogString("Connect: catalog is NOT writable (" + sx.Message + "): " + catalog_file);
                System.Console.WriteLine("Writability probe: NOT writable: " + sx.Message);
            }
            catch (Exception x)
            {
                // Failures other than SQLite errors leave m_IsWriteBlocked false, so the catalog
                // is treated as writable.
                LogString("Connect: writability probe inconclusive: " + x.Message);
                System.Console.WriteLine("Writability probe inconclusive: " + x.Message);
            }
        }

        // True unless the catalog proved read-only: allow on unknown / transient failure.
        public bool IsCatalogWritable()
        {
            return !m_IsWriteBlocked;
        }

		public void ChangePassword(string new_password)
		{
			LogString("ChangePassword called");

			if (m_SqlCon == null)
			{
				LogString("ChangePassword: connection is null");
				return;
			}

			try
			{
				// First, verify cipher_version is available (required for sqlcipher_export)
				using (var cmd = m_SqlCon.CreateCommand())
				{
					cmd.CommandText = "PRAGMA cipher_version;";
					var result = cmd.ExecuteScalar();
					if (result == null || result == DBNull.Value)
					{
						LogString("WARNING: SQLCipher not available - cipher_version returned null");
						m_LastError = "SQLCipher encryption not available";
						return;
					}
					LogString("SQLCipher version: " + result.ToString());
				}

				// Encryption/Decryption modes - use ATTACH + sqlcipher_export for reliable operation
				var currentDataSource = m_SqlCon.DataSource;
				// The new file is built next to the original so the later File.Move stays on the
				// same volume.
				var tempFilePath = currentDataSource + ".encrypted_temp";

				// Which case runs depends only on whether the stored and the new password are
				// empty; null and "" count the same.
				if (string.IsNullOrEmpty(m_CatalogPassword) && !string.IsNullOrEmpty(new_password))
				{
					// Case 1: Database is plaintext, encrypt it
					LogString("Encrypting plaintext database...");

					// Create encrypted copy using ATTACH + sqlcipher_export
					if (System.IO.File.Exists(tempFilePath))
						System.IO.File.Delete(tempFilePath);

					using (var cmd = m_SqlCon.CreateCommand())
					{
						// Attach new encrypted database (escape quotes for SQLite)
						cmd.CommandText = $"ATTACH DATABASE '{tempFilePath.Replace("'", "''")}' AS encrypted KEY '{new_password.Replace("'", "''")}';";
						cmd.ExecuteNonQuery();

						// Export plaintext to encrypted
						cmd.CommandText = "SELECT sqlcipher_export('encrypted');";
						cmd.ExecuteNonQuery();

						// Detach encrypted database
						cmd.CommandText = "DETACH DATABASE encrypted;";
						cmd.ExecuteNonQuery();

						// Checkpoint to ensure all data is written
						cmd.CommandText = "PRAGMA wal_checkpoint(TRUNCATE);";
						cmd.ExecuteNonQuery();
					}

					// Close and reopen with new encrypted database
					m_SqlCon.Close();
					m_SqlCon.Dispose();
					m_SqlCon = null;

					// Give Windows time to release file handles
					Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
					// A short pause after closing, since the file is renamed right away and
					// Windows may still hold a handle.
					System.Threading.Thread.Sleep(100);

					// Remove WAL/SHM files from old database so they don't confuse the new encrypted db
					var originalWalPath = currentDataSource + "-wal";
					var originalShmPath = currentDataSource + "-shm";
					if (System.IO.File.Exists(originalWalPath))
						System.IO.File.Delete(originalWalPath);
					if (System.IO.File.Exists(originalShmPath))
						System.IO.File.Delete(originalShmPath);

					// Move encrypted file to replace original
					var backupPath = currentDataSource + ".backup";
					if (System.IO.File.Exists(backupPath))
						System.IO.File.Delete(backupPath);

					// The original is renamed aside first, so if moving the new file in fails, the
					// catalog data is still on disk under the .backup name.
					System.IO.File.Move(currentDataSource, backupPath);
					System.IO.File.Move(tempFilePath, currentDataSource);

					// Delete backup after successful move
					System.IO.File.Delete(backupPath);

					// Reopen with new password
					var connectionString = CreateSqliteConnectionString(currentDataSource, false);
					m_SqlCon = new Microsoft.Data.Sqlite.SqliteConnection(connectionString);
					m_SqlCon.Open();
					RegisterPathCollation(m_SqlCon);

					// Set the new password
					using (var cmd = m_SqlCon.CreateCommand())
					{
						// The stored password is replaced only after the reopened connection
						// accepted the new key, so a failure leaves the old value in place.
						cmd.CommandText = "PRAGMA key = '" + new_password.Replace("'", "''") + "';";
						cmd.ExecuteNonQuery();
					}

					m_CatalogPassword = new_password;
					LogString("Database encrypted successfully");
				}
				else if (!string.IsNullOrEmpty(m_CatalogPassword) && string.IsNullOrEmpty(new_password))
				{
					// Case 2: Database is encrypted, decrypt it
					LogString("Decrypting database...");

					// Create plaintext copy using ATTACH + sqlcipher_export
					if (System.IO.File.Exists(tempFilePath))
						System.IO.File.Delete(tempFilePath);

					using (var cmd = m_SqlCon.CreateCommand())
					{
						// Attach new plaintext database (escape quotes)
						cmd.CommandText = "ATTACH DATABASE '" + tempFilePath.Replace("'", "''") + "' AS plaintext KEY '';";
						cmd.ExecuteNonQuery();

						// Export encrypted to plaintext
						cmd.CommandText = "SELECT sqlcipher_export('plaintext');";
						cmd.ExecuteNonQuery();

						// Detach plaintext database
						cmd.CommandText = "DETACH DATABASE plaintext;";
						cmd.ExecuteNonQuery();

						// Checkpoint to ensure all data is written
						cmd.CommandText = "PRAGMA wal_checkpoint(TRUNCATE);";
						cmd.ExecuteNonQuery();
					}

					// Close and reopen with new plaintext database
					m_SqlCon.Close();
					m_SqlCon.Dispose();
					m_SqlCon = null;

					// Give Windows time to release file handles
					Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
					System.Threading.Thread.Sleep(100);

					// Remove WAL/SHM files from old database so they don't confuse the new plaintext db
					var originalWalPath = currentDataSource + "-wal";
					var originalShmPath = currentDataSource + "-shm";
					if (System.IO.File.Exists(originalWalPath))
						System.IO.File.Delete(originalWalPath);
					if (System.IO.File.Exists(originalShmPath))
						System.IO.File.Delete(originalShmPath);

					// Move plaintext file to replace original
					var backupPath = currentDataSource + ".backup";
					if (System.IO.File.Exists(backupPath))
						System.IO.File.Delete(backupPath);

					System.IO.File.Move(currentDataSource, backupPath);
					System.IO.File.Move(tempFilePath, currentDataSource);

					// Delete backup after successful move
					System.IO.File.Delete(backupPath);

					// Reopen without password
					var connectionString = CreateSqliteConnectionString(currentDataSource, false);
					m_SqlCon = new Microsoft.Data.Sqlite.SqliteConnection(connectionString);
					m_SqlCon.Open();
					RegisterPathCollation(m_SqlCon);

					// Explicitly set empty key for plaintext database
					using (var cmd = m_SqlCon.CreateCommand())
					{
						cmd.CommandText = "PRAGMA key = '';";
						cmd.ExecuteNonQuery();
					}

					// Set to null, not "", so the next call sees an unencrypted catalog through
					// the IsNullOrEmpty checks.
					m_CatalogPassword = null;
					LogString("Database decrypted successfully");
				}
				else if (!string.IsNullOrEmpty(m_CatalogPassword) && !string.IsNullOrEmpty(new_password))
				{
					// Case 3: Change password on already encrypted database
					LogString("Changing encryption password...");

					using (var cmd = m_SqlCon.CreateCommand())
					{
						// rekey re-encrypts the open database in place, so no temporary file or
						// reopen is needed in this case.
						cmd.CommandText = "PRAGMA rekey = '" + new_password.Replace("'", "''") + "';";
						cmd.ExecuteNonQuery();
					}

					m_CatalogPassword = new_password;
					LogString("Password changed successfully");
				}
				else
				{
					// Case 4: No change needed (both are empty)
					LogString("No password change needed");
				}
			}
			catch (Exception x)
			{
				m_LastError = "Failed to change password: " + x.Message;
				LogString(m_LastError);
				// Rethrown after recording the error, so callers see the failure and m_LastError
				// holds the same message.
				throw;
			}
		}
	}
}
