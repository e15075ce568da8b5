/*
 * Manages bins, which are labelled and coloured groups of videos that can nest under a parent bin
 * and can hold a saved VideoQuery; it also copies actors between catalogs and makes verified
 * backups of the open catalog. The bin methods open a BeginDbScope and a command from Db, build
 * SQL, and on an exception store the message in m_LastError and return an empty array, null or
 * nothing instead of throwing. A bin's query is XML-serialized with s_VideoQuerySerializer into
 * the Bin table's Query column. GetVideosInBin reads that query back through GetBinQuery and, when
 * one exists, runs it through SearchVideos instead of reading VideoInBin rows. Backup flushes the
 * WAL, tries VACUUM INTO, falls back to the online backup API, and verifies the copy, logging
 * every step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Drawing;
using System.Globalization;
using Microsoft.Data.Sqlite;
using System.Data;
using VideoCatalogService;
using System.Dynamic;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace VideoCatalogService
{
    public partial class SQLiteVideoCatalog : VideoCatalog
    {
        /// <summary>
        /// Copies the listed actors from source into this catalog, together with their tags and
        /// companion images. The cast assumes source is an SQLiteVideoCatalog; any other type
        /// throws InvalidCastException before anything is copied, and the catch only records the
        /// message. A failure part way through leaves the actors already added in place.
        /// </summary>
        public void ImportActors(VideoCatalog source, long[] actor_ids)
        {
            m_LastError = "";

            try
            {
                SQLiteVideoCatalog source_to_import_from = (SQLiteVideoCatalog)source;

                // ConfigureCipherForCatalog is called with the source's path, password and
                // read-only flag before reading from source. It is called with this catalog's own
                // values again before any write, and the finally repeats that call, so this
                // catalog's values are applied last on success and on failure.
                ConfigureCipherForCatalog(source_to_import_from.m_CatalogFilePath,
                    source_to_import_from.m_CatalogPassword, source_to_import_from.m_IsReadOnly);

                // All actors are read from source before the switch back, and in id order, so
                // actors[i] belongs to actor_ids[i] in the loop below. GetActor takes an int, so
                // each long id is cast down.
                List<Actor> actors = new List<Actor>(actor_ids.Length);

                foreach (var id in actor_ids)
                    actors.Add(source.GetActor((int)id));

                ConfigureCipherForCatalog(m_CatalogFilePath, m_CatalogPassword, m_IsReadOnly);

                // comm reads rows from the source catalog's tables and comm2 writes rows into this
                // catalog's m_SqlCon, because the data moves from one database to the other.
                SqliteCommand comm = source_to_import_from.GetSqliteCommand();
                SqliteCommand comm2 = new SqliteCommand();

                comm2 = m_SqlCon.CreateCommand();

                for (int i = 0; i < actor_ids.Length; i++)
                {
                    long actor_id = actor_ids[i];
                    Actor actor = actors[i];

                    // new_id is the actor's id in this catalog. Tags and images are looked up with
                    // the source's actor_id but written against new_id.
                    int new_id = AddActorToDB(actor);

                    // Add tags
                    comm.CommandText = "SELECT * FROM TaggedActors WHERE ActorID = '" + actor_id.ToString() + "'";

                    SqliteDataAdapter da = new SqliteDataAdapter(comm);
                    DataSet ds = new DataSet();

                    da.Fill(ds);

                    // A TaggedActors row holds only a tag id. The tag's Name is therefore fetched
                    // from the source's ActorTags, and the tag is applied here by name through
                    // TagActor, not by the source id. Rows[0] expects the tag row to exist; if it
                    // is missing, the resulting exception ends the import.
                    foreach (System.Data.DataRow row in ds.Tables[0].Rows)
                    {
                        int tag_id = Convert.ToInt32(row["ActorTagID"]);
                        comm.CommandText = "SELECT * FROM ActorTags WHERE ID = '" + tag_id.ToString() + "'";

                        SqliteDataAdapter da1 = new SqliteDataAdapter(comm);
                        DataSet ds1 = new DataSet();

                        da1.Fill(ds1);

                        // The name read from the source is passed through EscapeQuotes before
                        // TagActor receives it.
                        string tag = EscapeQuotes((string)(ds1.Tables[0].Rows[0]["Name"]));

                        TagActor(new_id, tag);
                    }

                    // Add companion images.
                    comm.CommandText = "SELECT * FROM ActorCompanionImage WHERE ActorID = '" + actor_id.ToString() + "'";

                    SqliteDataAdapter da2 = new SqliteDataAdapter(comm);
                    DataSet ds2 = new DataSet();

                    da2.Fill(ds2);

                    // Inserts one ActorCompanionImage row per source path, pointing at new_id.
                    // comm2 is reused for every row and actor, so its parameters are cleared
                    // first; otherwise a second @path parameter would pile up on each pass.
                    foreach (System.Data.DataRow row in ds2.Tables[0].Rows)
                    {
                        comm2.CommandText = "INSERT into ActorCompanionImage ( ActorID, Path) VALUES ('"
                                        + new_id.ToString() + "',@path)";
                        comm2.Parameters.Clear();
                        comm2.Parameters.AddWithValue("@path", (string)row["Path"]);
                        comm2.ExecuteScalar();
                    }

                    ds.Dispose();
                    ds2.Dispose();

                    da.Dispose();
                    da2.Dispose();
                }

                comm2.Dispose();
            } catch (System.Exception e)
            {
                m_LastError = e.Message;
            } finally
            {
                ConfigureCipherForCatalog(m_CatalogFilePath, m_CatalogPassword, m_IsReadOnly);
            }
        }

        /// <summary>
        /// Returns the videos of a bin. When GetBinQuery returns a query, the result comes from
        /// SearchVideos, so the bin's contents follow the query and VideoInBin rows are ignored.
        /// Otherwise the videos linked through VideoInBin are read. On an error the entries read so
        /// far are returned and m_LastError holds the message.
        /// </summary>
        public VideoFileEntry[] GetVideosInBin(long bin_id)
        {
            VideoQuery query = GetBinQuery(bin_id);

            if (query != null)
            {
                return this.SearchVideos(query);
            }
            else
            {
                Collection<VideoFileEntry> vlist = new Collection<VideoFileEntry>();

                m_LastError = "";

                try
                {
                    using (var scope = BeginDbScope())
                    {
                        using (SqliteCommand comm = this.Db.CreateCommand())
                        {
                            // The adapter is built around comm before CommandText is set; Fill
                            // uses whatever text the command holds when it runs.
                            SqliteDataAdapter da = new SqliteDataAdapter(comm);
                            DataSet ds = new DataSet();

                            comm.CommandText = "SELECT VideoFile.ID, VideoFile.LengthSeconds, VideoFile.Title, VideoFile.FilePath, VideoFile.IndexTime, VideoFile.Link, VideoFile.Description, VideoFile.Genre, VideoFile.Rating, VideoFile.SHA256, VideoFile.ServerPath, VideoFile.FileSize, VideoFile.Encrypted, VideoFile.IV, VideoFile.Color "
                                + " FROM VideoFile JOIN VideoInBin ON VideoFile.ID = VideoInBin.VideoFileID WHERE VideoInBin.BinID = '" + bin_id.ToString() + "'";

                            da.Fill(ds);

                            // Each joined row becomes one VideoFileEntry. Title, Description, Link
                            // and FilePath are cast straight to string, so a NULL in any of them
                            // throws, and the loop stops with the entries gathered so far.
                            foreach (System.Data.DataRow row in ds.Tables[0].Rows)
                            {
                                VideoFileEntry vc = new VideoFileEntry();

                                vc.ID = Convert.ToInt64(row["ID"]);
                                vc.LengthSeconds = Convert.ToDouble(row["LengthSeconds"]);

                                // Unescape single quotes
                                vc.Title = UnescapeQuotes((string)row["Title"]);
                                vc.Description = UnescapeQuotes((string)row["Description"]);
                                vc.Link = UnescapeQuotes((string)row["Link"]);

                                vc.FilePath = UnescapeQuotes((string)row["FilePath"]);
                                // NULL columns get these defaults: FileSize 0; SHA256, ServerPath
                                // and Encrypted an empty string; IV null; Color UInt32.MaxValue.
                                if (row["FileSize"] is System.DBNull)
                                    vc.FileSize = 0;
                                else
                                    vc.FileSize = (Int64)Convert.ToUInt64(row["FileSize"]);

                                vc.Genre = Convert.ToInt32(row["Genre"]);
                                vc.Rating = Convert.ToInt32(row["Rating"]);
                                vc.IndexTime = Convert.ToDateTime(row["IndexTime"]);

                                if (row["SHA256"] is System.DBNull)
                                    vc.SHA256 = "";
                                else
                                    vc.SHA256 = (String)row["SHA256"];

                                if (row["ServerPath"] is System.DBNull)
                                    vc.ServerPath = "";
                                else
                                    vc.ServerPath = (String)row["ServerPath"];

                                if (row["Encrypted"] is System.DBNull)
                                    vc.Encrypted = "";
                                else
                                    vc.Encrypted = (String)row["Encrypted"];

                                // IV is stored as Base64 text and decoded into bytes; text that is
                                // not valid Base64 throws FormatException and ends the read.
                                if (row["IV"] is System.DBNull)
                                    vc.IV = null;
                                else
                                    vc.IV = Convert.FromBase64String((String)row["IV"]);

                                // UInt32.MaxValue stands in for a missing colour here, and the bin
                                // readers below use the same value.
                                if (row["Color"] is System.DBNull)
                                    vc.Color = System.UInt32.MaxValue;
                                else
                                    vc.Color = Convert.ToUInt32(row["Color"]);

                                vlist.Add(vc);
                            }

                            ds.Dispose();
                            da.Dispose();
                        }
                    }
                }
                catch (System.Exception e)
                {
                    m_LastError = e.Message;
                }

                return vlist.ToArray();
            }
        }

        /// <summary>
        /// Lists only the direct children of bin_id, meaning bins whose Parent column equals it;
        /// grandchildren are not included. ParentID is taken from the argument rather than the row,
        /// and Query is not read or set here.
        /// </summary>
        public Bin[] GetBinsInBin(long bin_id)
        {
            Collection<Bin> blist = new Collection<Bin>();

            m_LastError = "";

            try
            {
                using (var scope = BeginDbScope())
                {
                    using (SqliteCommand comm = this.Db.CreateCommand())
                    {
                        SqliteDataAdapter da = new SqliteDataAdapter(comm);
                        DataSet ds = new DataSet();

                        comm.CommandText = "SELECT Bin.* FROM Bin WHERE Bin.Parent = '" + bin_id.ToString() + "'";

                        da.Fill(ds);

                        foreach (System.Data.DataRow row in ds.Tables[0].Rows)
                        {
                            Bin bi = new Bin();

                            bi.BinID = Convert.ToInt32(row["ID"]);
                            if (row["Color"] is System.DBNull)
                                bi.Color = System.UInt32.MaxValue;
                            else
                                bi.Color = Convert.ToUInt32(row["Color"]);
                            // Labels are stored escaped (CreateBin runs EscapeQuotes), so
                            // UnescapeQuotes is applied when reading.
                            bi.Label = UnescapeQuotes((string)row["Label"]);
                            bi.ParentID = (int)bin_id;

                            blist.Add(bi);
                        }

                        ds.Dispose();
                        da.Dispose();
                    }
                }
            } catch (System.Exception e)
            {
                m_LastError = e.Message;
            }

            return blist.ToArray();
        }

        /// <summary>
        /// Adds a video to a bin. With INSERT OR REPLACE, a row that hits a unique constraint
        /// replaces the existing row instead of failing. This method does not clear m_LastError
        /// first; only a failure writes to it.
        /// </summary>
        public void AddVideoToBin(long video_id, long bin_to_add_to)
        {
            try
            {
                using (var scope = BeginDbScope())
                {
                    using (SqliteCommand comm = this.Db.CreateCommand())
                    {
                        comm.CommandText = "INSERT or REPLACE into VideoInBin (BinID, VideoFileID ) VALUES ('"
                                        + bin_to_add_to.ToString() + "','" + video_id.ToString() + "')";

                        comm.ExecuteNonQuery();
                    }
                }
            } catch (System.Exception e)
            {
                m_LastError = e.Message;
            }
        }

        /// <summary>
        /// Deletes just the one membership row; the video and the bin remain.
        /// </summary>
        public void RemoveVideoFromBin(long bin_to_remove_from, long video_to_remove)
        {
            try
            {
                using (var scope = BeginDbScope())
                {
                    using (SqliteCommand comm = this.Db.CreateCommand())
                    {
                        comm.CommandText = "DELETE FROM VideoInBin WHERE BinID = '" + bin_to_remove_from.ToString()
                                        + "' AND VideoFileID = '" + video_to_remove.ToString() + "'";

                        comm.ExecuteNonQuery();
                    }
                }
            } catch (System.Exception e)
            {
                m_LastError = e.Message;
            }
        }

        /// <summary>
        /// Deletes the Bin row with this ID. The statement itself names no child bins and no
        /// VideoInBin rows.
        /// </summary>
        public void RemoveBin(long bin_to_remove)
        {
            try
            {
                using (var scope = BeginDbScope())
                {
                    using (SqliteCommand comm = this.Db.CreateCommand())
                    {
                        comm.CommandText = "DELETE FROM Bin WHERE ID = '" + bin_to_remove.ToString() + "'";

                        comm.ExecuteNonQuery();
                    }
                }
            } catch (System.Exception e)
            {
                m_LastError = e.Message;
            }
        }

        /// <summary>
        /// Creates a bin and returns it with its new ID, or returns null on failure with
        /// m_LastError set. The label is escaped for the SQL literal, but the returned object keeps
        /// the label as given. The Query column is written only when SmartBinQuery is not null.
        /// </summary>
        public Bin CreateBin(string label, long parent, uint color, VideoQuery SmartBinQuery)
        {
            Bin bi = null;

            try
            {
                using (var scope = BeginDbScope())
                {
                    using (SqliteCommand comm = this.Db.CreateCommand())
                    {
                        MemoryStream ms = new MemoryStream();
                        byte[] data = null;
                        if (SmartBinQuery != null)
                        {
                            // The query is serialized into the memory stream, and its bytes are
                            // bound as the @query parameter.
                            s_VideoQuerySerializer.Serialize(ms, SmartBinQuery);

                            data = ms.ToArray();
                        }

                        string esc_label = EscapeQuotes(label);

                        if (data == null)
                        {
                            comm.CommandText = "INSERT into Bin (Parent, Label, Color) VALUES ('"
                                + parent.ToString() + "','" + esc_label + "','" + color.ToString() + "')";
                        } else
                        {
                            comm.CommandText = "INSERT into Bin (Parent, Label, Color, Query) VALUES ('"
                                + parent.ToString() + "','" + esc_label + "','" + color.ToString() + "',@query)";
                            comm.Parameters.AddWithValue("@query", data);
                        }

                        comm.ExecuteNonQuery();

                        // Get the sequence number.
                        comm.CommandText = "select last_insert_rowid()";

                        // last_insert_rowid() reports the rowid of the latest insert on this
                        // connection, so it must run right after the INSERT on the same command's
                        // connection. Its result becomes BinID, converted to int.
                        object id = comm.ExecuteScalar();

                        comm.Parameters.Clear();

                        bi = new Bin();

                        bi.BinID = Convert.ToInt32(id);
                        bi.ParentID = (int)parent;
                        bi.Label = label;
                        bi.Color = color;
                        bi.Query = SmartBinQuery;
                    }
                }
            }
            catch (System.Exception e)
            {
                m_LastError = e.Message;
            }

            return bi;
        }

        /// <summary>
        /// Writes one string value into one named column of a bin. A column name cannot be bound as
        /// a parameter, so it must match a plain identifier pattern before it is concatenated. For
        /// example, "Label" passes, while "1Label" or "Label Color" fails, and the method returns
        /// with "Invalid bin property name." without touching the database.
        /// </summary>
        public void SetBinProperty(long bin_id, string property_name, string value)
        {
            m_LastError = "";

            try
            {
                using (var scope = BeginDbScope())
                {
                    using (SqliteCommand comm = this.Db.CreateCommand())
                    {
                        // The value is passed through EscapeQuotes even though it is bound as a
                        // parameter, matching how CreateBin stores labels; a null result is stored
                        // as an empty string.
                        string esc_value = EscapeQuotes(value);
                        string esc_property = EscapeQuotes(property_name);

                        if (esc_property == null || !Regex.IsMatch(esc_property, "^[A-Za-z_][A-Za-z0-9_]*$"))
                        {
                            m_LastError = "Invalid bin property name.";
                            return;
                        }

                        comm.CommandText = "UPDATE Bin SET " + esc_property + " = @value WHERE ID ='" + bin_id.ToString() + "'";
                        comm.Parameters.AddWithValue("@value", esc_value ?? "");

                        comm.ExecuteNonQuery();
                    }
                }
            } catch (System.Exception e)
            {
                m_LastError = e.Message;
            }
        }

        /// <summary>
        /// Replaces a bin's saved query, or clears it when smart_bin_query is null. After clearing,
        /// GetVideosInBin goes back to reading VideoInBin rows for that bin.
        /// </summary>
        public void SetBinQuery(long bin_id, VideoQuery smart_bin_query)
        {
            m_LastError = "";

            try
            {
                using (var scope = BeginDbScope())
                {
                    using (SqliteCommand comm = this.Db.CreateCommand())
                    {
                        MemoryStream ms = new MemoryStream();
                        byte[] data = null;
                        if (smart_bin_query != null)
                        {
                            s_VideoQuerySerializer.Serialize(ms, smart_bin_query);

                            data = ms.ToArray();
                        }

                        comm.CommandText = "UPDATE Bin SET Query = @query WHERE ID ='" + bin_id.ToString() + "'";
                        // A null byte array is bound as DBNull.Value, so the column becomes SQL
                        // NULL.
                        comm.Parameters.AddWithValue("@query", (object)data ?? System.DBNull.Value);

                        comm.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception e)
            {
                m_LastError = e.Message;
            }
        }

        /// <summary>
        /// Reads a bin's saved query and deserializes it. Returns null when the column is NULL,
        /// when no bin has this ID, or when reading or deserializing throws; in the last case
        /// m_LastError holds the message.
        /// </summary>
        public VideoQuery GetBinQuery(long bin_id)
        {
            VideoQuery ret = null;

            m_LastError = "";

            try
            {
                using (var scope = BeginDbScope())
                {
                    using (SqliteCommand comm = this.Db.CreateCommand())
                    {
                        SqliteDataAdapter da = new SqliteDataAdapter(comm);
                        DataSet ds = new DataSet();

                        comm.CommandText = "SELECT Query FROM Bin WHERE ID ='" + bin_id.ToString() + "'";

                        da.Fill(ds);

                        foreach (System.Data.DataRow row in ds.Tables[0].Rows)
                        {
                            if (row["Query"] is System.DBNull)
                            {
                                ret = null;
                            }
                            else
                            {
                                byte[] data = (byte[])row["Query"];
                                // The stream wraps the stored bytes as read-only, and the
                                // XmlSerializer reads the query from it.
                                MemoryStream ms = new MemoryStream(data, 0, data.Length, false, false);
                                ret = (VideoQuery)s_VideoQuerySerializer.Deserialize(ms);
                            }
                        }

                        ds.Dispose();
                        da.Dispose();
                    }
                }
            }catch (System.Exception e)
            {
                m_LastError = e.Message;
            }

            return ret;
        }
        /// <summary>
        /// Returns every bin ordered by Label, each with its parent ID, colour and deserialized
        /// query. A query that fails to deserialize leaves only that bin's Query null and records
        /// the message in m_LastError. The rest of the bins are still returned, so a full array can
        /// come back with m_LastError set.
        /// </summary>
        public Bin[] GetAllBins()
        {
            Collection<Bin> bins = new Collection<Bin>();

            m_LastError = "";

            try
            {
                using (var scope = BeginDbScope())
                {
                    using (SqliteCommand comm = this.Db.CreateCommand())
                    {
                        SqliteDataAdapter da = new SqliteDataAdapter(comm);
                        DataSet ds = new DataSet();

                        comm.CommandText = "SELECT Bin.* FROM Bin ORDER by Label";

                        da.Fill(ds);

                        foreach (System.Data.DataRow row in ds.Tables[0].Rows)
                        {
                            Bin bi = new Bin();

                            bi.BinID = Convert.ToInt32(row["ID"]);
                            if (row["Color"] is System.DBNull)
                                bi.Color = System.UInt32.MaxValue;
                            else
                                bi.Color = Convert.ToUInt32(row["Color"]);
                            bi.Label = UnescapeQuotes((string)row["Label"]);
                            bi.ParentID = Convert.ToInt32(row["Parent"]);

                            if (row["Query"] is System.DBNull)
                            {
                                bi.Query = null;
                            }
                            else
                            {
                                // Query is set to null before the attempt, so it stays null if
                                // deserialization throws.
                                bi.Query = null;

                                try
                                {
                                    byte[] data = (byte[])row["Query"];
                                    MemoryStream ms = new MemoryStream(data, 0, data.Length, false, false);
                                    bi.Query = (VideoQuery)s_VideoQuerySerializer.Deserialize(ms);
                                }
                                catch (System.Exception e)
                                {
                                    m_LastError = e.Message;
                                }
                            }

                            bins.Add(bi);
                        }

                        ds.Dispose();
                        da.Dispose();
                    }
                }
            } catch (System.Exception e)
            {
                m_LastError = e.Message;
            }

            return bins.ToArray();
        }

        /// <summary>
        /// Returns true only when a copy was written and then passed verification. Every step is
        /// added to diag, and the finally block always writes diag to the log, whether the backup
        /// succeeds or fails. progress, when given, hears each phase as it starts: "copy",
        /// "copy_pages" (the page-by-page fallback) and "verify".
        /// </summary>
        private bool Backup(string target_path, Action<string, int, int> progress)
        {
            m_LastError = "";
            StringBuilder diag = new StringBuilder();
            // diagPath is fixed before the try, so the finally block can write the log however the
            // method exits.
            string diagPath = GetDiagLogPath(".backup.log");

            try
            {
                // 1. Make sure the destination directory exists.
                string destDir = Path.GetDirectoryName(target_path);
                if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir))
                {
                    Directory.CreateDirectory(destDir);
                }

                // 2. Remove a previous backup at the same path. VACUUM INTO won't overwrite.
                if (File.Exists(target_path))
                {
                    File.Delete(target_path);
                }

                // 3. Record source diagnostics.
                diag.AppendLine(DescribeBackupSource());

                // 3b. Quick integrity check on the source; a failure is logged and kept as the
                // backup's warning.
                string quickCheckErr;
                {
                    Stopwatch swQC = Stopwatch.StartNew();
                    // A failed quick check does not stop the backup; it only sets
                    // m_LastBackupWarning. This method never clears that field, so a passing check
                    // leaves any earlier warning in place.
                    if (!BackupSourceQuickCheck(out quickCheckErr))
                    {
                        diag.AppendLine($"[source_check] FAILED after {swQC.ElapsedMilliseconds}ms - {quickCheckErr}");
                        m_LastBackupWarning = "Source integrity check failed: " + quickCheckErr;
                    }
                    else
                    {
                        diag.AppendLine($"[source_check] OK ({swQC.ElapsedMilliseconds}ms)");
                    }
                }

                // 4. Ask the source to flush its WAL and truncate it.
                try
                {
                    using (SqliteCommand comm = m_SqlCon.CreateCommand())
                    {
                        // TRUNCATE copies the WAL's contents into the main database file and, when
                        // it can, empties the WAL file. A failure here is only logged.
                        comm.CommandText = "PRAGMA wal_checkpoint(TRUNCATE);";
                        comm.ExecuteNonQuery();
                    }
                    diag.AppendLine($"[checkpoint] OK");
                }
                catch (SqliteException ex)
                {
                    diag.AppendLine($"[checkpoint] FAILED code={ex.SqliteErrorCode} msg={ex.Message}");
                    // Not fatal - we continue to the backup itself.
                }
                catch (Exception ex)
                {
                    diag.AppendLine("[checkpoint] FAILED msg=" + ex.Message);
                }

                // 5. Primary path: VACUUM INTO.
                progress?.Invoke("copy", -1, -1);
                // vacuumOk alone decides whether the online-API fallback runs.
                bool vacuumOk = false;
                string vacuumErr = null;

                {
                    Stopwatch swV = Stopwatch.StartNew();

                    try
                    {
                        using (SqliteCommand comm = m_SqlCon.CreateCommand())
                        {
                            // VACUUM INTO expects a string literal; escape single quotes.
                            comm.CommandText = "VACUUM INTO '" + target_path.Replace("'", "''") + "';";
                            comm.ExecuteNonQuery();
                        }
                        vacuumOk = true;
                        diag.AppendLine($"[vacuum_into] OK ({swV.ElapsedMilliseconds}ms)");
                    }
                    catch (SqliteException ex)
                    {
                        vacuumErr = $"code={ex.SqliteErrorCode} msg={ex.Message}";
                        diag.AppendLine($"[vacuum_into] FAILED after {swV.ElapsedMilliseconds}ms {vacuumErr}");
                    }
                    catch (Exception ex)
                    {
                        vacuumErr = ex.Message;
                        diag.AppendLine($"[vacuum_into] FAILED after {swV.ElapsedMilliseconds}ms msg={vacuumErr}");
                    }
                }

                // 6. Fallback path: if VACUUM INTO failed, try the online backup API.
                if (!vacuumOk)
                {
                    // Any file VACUUM INTO left at target_path is removed, so the fallback starts
                    // from an empty target.
                    try { if (File.Exists(target_path)) File.Delete(target_path); } catch { /* best effort */ }

                    diag.AppendLine("[online_api] falling back to SQLite online backup API");
                    progress?.Invoke("copy_pages", -1, -1);
                    Stopwatch swB = Stopwatch.StartNew();

                    string stepErr;
                    // If the online API also fails, the partial target is deleted and the whole
                    // diag text becomes m_LastError, so the caller sees every step that ran.
                    if (!BackupUsingOnlineApi(target_path, out stepErr))
                    {
                        diag.AppendLine($"[online_api] FAILED after {swB.ElapsedMilliseconds}ms {stepErr}");
                        try { if (File.Exists(target_path)) File.Delete(target_path); } catch { /* best effort */ }
                        m_LastError = diag.ToString();
                        return false;
                    }
                    diag.AppendLine($"[online_api] OK ({swB.ElapsedMilliseconds}ms)");
                }

                // 7. Always verify the destination file - for both paths.
                progress?.Invoke("verify", -1, -1);
                {
                    Stopwatch swV = Stopwatch.StartNew();
                    string verifyErr;
                    // Both copy paths are checked with m_CatalogPassword, the same password
                    // BackupUsingOnlineApi uses to key its destination.
                    if (!VerifyDatabaseIntegrity(target_path, m_CatalogPassword, out verifyErr))
                    {
                        diag.AppendLine($"[verify_target] FAILED after {swV.ElapsedMilliseconds}ms - {verifyErr}");
                        // A copy that fails verification is deleted, so no unverified file is left
                        // at target_path.
                        try { if (File.Exists(target_path)) File.Delete(target_path); } catch { /* best effort */ }
                        m_LastError = diag.ToString();
                        return false;
                    }
                    diag.AppendLine($"[verify_target] OK ({swV.ElapsedMilliseconds}ms)");
                }

                diag.AppendLine("Backup created: " + target_path);
                // The path and time are saved only after verification passes. The time uses the
                // round-trip "o" format with the invariant culture, so it parses back the same way
                // in any culture.
                SetSetting("fvc_backup_path", target_path);
                SetSetting("fvc_backup_time", DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
                return true;
            }
            catch (SqliteException srx)
            {
                // Failures outside the guarded steps land here, for example creating the
                // directory, deleting the old file, or SetSetting. m_LastError receives the whole
                // diag text, not just this message.
                diag.AppendLine($"[exception] code={srx.SqliteErrorCode} msg={srx.Message}");
                m_LastError = diag.ToString();
                return false;
            }
            catch (Exception ex)
            {
                diag.AppendLine("[exception] msg=" + ex.Message);
                m_LastError = diag.ToString();
                return false;
            }
            finally
            {
                AppendDiagLog(diagPath, "Backup", diag);
            }
        }

        private string DescribeBackupSource()
        {
            try
            {
                string dataSource = (m_SqlCon != null) ? m_SqlCon.DataSource : "(null)";
                long dbBytes = -1;
                long walBytes = -1;
                try { if (File.Exists(dataSource)) dbBytes = new FileInfo(dataSource).Length; } catch { /* best effort */ }
                try
                {
                    // The WAL file is the database path with "-wal" appended, as SQLite names it.
                    string wal = dataSource + "-wal";
                    if (File.Exists(wal)) walBytes = new FileInfo(wal).Length;
                } catch { /* best effort */ }

                long pageCount = -1;
                long pageSize = -1;
                try
                {
                    using (SqliteCommand comm = m_SqlCon.CreateCommand())
                    {
                        comm.CommandText = "PRAGMA page_count;";
                        object pc = comm.ExecuteScalar();
                        if (pc != null && pc != System.DBNull.Value)
                            pageCount = Convert.ToInt64(pc, CultureInfo.InvariantCulture);

                        comm.CommandText = "PRAGMA page_size;";
                        object ps = comm.ExecuteScalar();
                        if (ps != null && ps != System.DBNull.Value)
                            pageSize = Convert.ToInt64(ps, CultureInfo.InvariantCulture);
                    }
                } catch { /* best effort */ }

                return $"[source] path={dataSource} db_bytes={dbBytes} wal_bytes={walBytes} page_count={pageCount} page_size={pageSize}";
            }
            catch (Exception ex)
            {
                return "[source] (failed to inspect: " + ex.Message + ")";
            }
        }

        private bool BackupSourceQuickCheck(out string error)
        {
            error = "";
            try
            {
                using (SqliteCommand comm = m_SqlCon.CreateCommand())
                {
                    comm.CommandText = "PRAGMA quick_check;";
                    using (SqliteDataReader rdr = comm.ExecuteReader())
                    {
                        if (!rdr.Read())
                        {
                            error = "quick_check returned no rows";
                            return false;
                        }
                        string result = rdr.GetString(0);
                        if (!string.Equals(result, "ok", StringComparison.OrdinalIgnoreCase))
                        {
                            error = "quick_check: " + result;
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

        // Copies the open catalog into a new database file that is keyed with the
        // same password as the source.
        private bool BackupUsingOnlineApi(string target_path, out string error)
        {
            error = "";
            try
            {
                // Pooling is off, so disposing destCon closes the file handle, letting Backup
                // delete the target if verification fails.
                SqliteConnectionStringBuilder destCsb = new SqliteConnectionStringBuilder
                {
                    DataSource = target_path,
                    Mode = SqliteOpenMode.ReadWriteCreate,
                    Pooling = false
                };

                using (SqliteConnection destCon = new SqliteConnection(destCsb.ConnectionString))
                {
                    destCon.Open();

                    // Apply the cipher key on the destination connection before the backup.
                    using (SqliteCommand comm = destCon.CreateCommand())
                    {
                        if (!string.IsNullOrEmpty(m_CatalogPassword))
                        {
                            comm.CommandText = "PRAGMA key = '" + m_CatalogPassword.Replace("'", "''") + "';";
                        }
                        else
                        {
                            comm.CommandText = "PRAGMA key = '';";
                        }

                        comm.ExecuteNonQuery();
                    }

                    m_SqlCon.BackupDatabase(destCon);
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
    }
}
