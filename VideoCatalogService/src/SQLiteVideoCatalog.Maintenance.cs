using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Data.Sqlite;

namespace VideoCatalogService
{
    public partial class SQLiteVideoCatalog
    {
        // Smart-bin queries are stored as XML in Bin.Query.
        static readonly XmlSerializer s_VideoQuerySerializer = new XmlSerializer(typeof(VideoQuery));

        string m_LastBackupWarning = null;

        /// <summary>Viewers may read only; no session role (local use) may write.</summary>
        public bool CanWrite()
        {
            return m_CurrentSessionRole != UserRole.Viewer;
        }

        /// <summary>Diagnostic log beside the catalog file: "catalog.vcat" + suffix.</summary>
        private string GetDiagLogPath(string suffix)
        {
            return (m_CatalogFilePath ?? "catalog") + suffix;
        }

        /// <summary>Appends one timestamped block to a diagnostic log; never throws.</summary>
        private void AppendDiagLog(string path, string operation, StringBuilder diag)
        {
            try
            {
                File.AppendAllText(path, "==== " + operation + " " + DateTime.Now.ToString("o", CultureInfo.InvariantCulture)
                    + Environment.NewLine + diag.ToString() + Environment.NewLine);
            }
            catch (Exception ex)
            {
                LogString(operation + " diag log not written: " + ex.Message);
            }
        }

        /// <summary>
        /// Opens the file on its own unpooled connection with the given key and runs
        /// integrity_check; true only when it answers "ok".
        /// </summary>
        private static bool VerifyDatabaseIntegrity(string path, string password, out string error)
        {
            error = "";
            try
            {
                if (!File.Exists(path))
                {
                    error = "file not found: " + path;
                    return false;
                }
                var builder = new SqliteConnectionStringBuilder
                {
                    DataSource = path,
                    Mode = SqliteOpenMode.ReadOnly,
                    Pooling = false,
                    Password = password ?? ""
                };
                using (var con = new SqliteConnection(builder.ConnectionString))
                {
                    con.Open();
                    using (var cmd = con.CreateCommand())
                    {
                        cmd.CommandText = "PRAGMA integrity_check;";
                        string result = Convert.ToString(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
                        if (!string.Equals(result, "ok", StringComparison.OrdinalIgnoreCase))
                        {
                            error = "integrity_check: " + result;
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (SqliteException ex)
            {
                error = $"code={ex.SqliteErrorCode} msg={ex.Message}";
                return false;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        public bool VerifyBackupIntegrity(string backup_path, out string error)
        {
            return VerifyDatabaseIntegrity(backup_path, m_CatalogPassword, out error);
        }

        public string GetLastBackupWarning()
        {
            return m_LastBackupWarning;
        }

        public bool Backup(string target_path)
        {
            return Backup(target_path, null);
        }

        /// <summary>
        /// Backup with cancellation before the copy starts and phase progress (phase, percent,
        /// eta seconds; -1 = unknown).
        /// </summary>
        public bool Backup(string target_path, CancellationToken token, Action<string, int, int> progress)
        {
            m_LastBackupWarning = null;
            if (token.IsCancellationRequested)
            {
                m_LastError = "cancelled";
                return false;
            }
            return Backup(target_path, progress);
        }

        /// <summary>
        /// Optimize in the phases its progress window reads: "check" (the integrity gate), "index"
        /// (REINDEX, and the subtitle search index built again from the Subtitle rows, as
        /// SetSubtitle fills it) and "compact" (VACUUM). Index-only runs skip the check and the
        /// compaction.
        /// </summary>
        public bool Vacuum(bool indexes_only, CancellationToken token, Action<string, int, int> progress)
        {
            if (token.IsCancellationRequested)
            {
                m_LastError = "cancelled";
                return false;
            }
            m_LastError = "";
            if (!indexes_only)
            {
                progress?.Invoke("check", -1, -1);
                if (!BackupSourceQuickCheck(out string qcReason))
                {
                    m_LastError = "[source_check] FAILED - " + qcReason;
                    return false;
                }
            }
            try
            {
                progress?.Invoke("index", -1, -1);
                Stopwatch sw = Stopwatch.StartNew();
                using (SqliteCommand cmd = m_SqlCon.CreateCommand())
                {
                    cmd.CommandText = "REINDEX;";
                    cmd.ExecuteNonQuery();
                }
                try
                {
                    using (SqliteTransaction tx = m_SqlCon.BeginTransaction())
                    using (SqliteCommand cmd = m_SqlCon.CreateCommand())
                    {
                        cmd.Transaction = tx;
                        cmd.CommandText = "DELETE FROM SubtitleSearch; INSERT INTO SubtitleSearch(docid, text) SELECT ID, Text FROM Subtitle;";
                        cmd.ExecuteNonQuery();
                        tx.Commit();
                    }
                }
                catch (SqliteException ex)
                {
                    // A catalog made without full-text search has no SubtitleSearch; as when the
                    // schema is created, that is only logged.
                    LogString("Subtitle search index not rebuilt: " + ex.Message);
                }
                LogString($"REINDEX OK ({sw.ElapsedMilliseconds}ms)");
            }
            catch (Exception ex)
            {
                m_LastError = ex.Message;
                return false;
            }
            if (indexes_only)
                return true;
            if (token.IsCancellationRequested)
            {
                m_LastError = "cancelled";
                return false;
            }
            progress?.Invoke("compact", -1, -1);
            return Vacuum();
        }

        public string RecoverCatalog(string target_path)
        {
            return RecoverCatalog(target_path, CancellationToken.None, null);
        }
    }
}
