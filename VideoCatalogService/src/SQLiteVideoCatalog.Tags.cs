/*
 * Provides logging, connection status and teardown, catalog compaction, and read, write and delete
 * operations on the tag, actor, companion-image and cover-image tables of a SQLite video catalog.
 * Most database methods clear m_LastError on entry and, on failure, store the exception message
 * there and return an empty, partial, null or default result instead of throwing. The tag and
 * actor methods open BeginDbScope and issue SQL through Db, while Vacuum and GetServerVersion use
 * m_SqlCon directly. Text written with EscapeQuotes is read back through UnescapeQuotes, and tag
 * edits and deletions clear the m_AllVideoTags cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Net.Mail;
using System.IO;
using Microsoft.Data.Sqlite;
using System.Data;
using System.Linq;
using System.Diagnostics;

namespace VideoCatalogService
{
  public partial class SQLiteVideoCatalog : VideoCatalog
  {
    /// <summary>
    /// Seeds the "pw" setting with a fresh random value when the stored value is the empty string;
    /// a non-empty stored value is left unchanged.
    /// </summary>
    void InitDefaultSettings()
    {
      try
      {
        String pw = GetSetting("pw");
        // The "N" format gives 32 hex digits with no hyphens or braces.
        if (pw == "") SetSetting("pw", Guid.NewGuid().ToString("N"));
      }
      catch (Exception ex)
      {
        // A failure is only printed to the console, so the catalog keeps running without a seeded
        // value.
        System.Console.WriteLine(ex.Message);
      }
    }

    /// <summary>
    /// Reports the SQLite library version through the live connection, opening it just for this
    /// query if needed.
    /// </summary>
    public string GetServerVersion()
    {
      IDbConnection sqlCon = m_SqlCon;
      if (sqlCon == null) return "No connected catalog";
      ConnectionState state = sqlCon.State;
      // If the connection is already open on entry, it stays open after the call.
      if (state != ConnectionState.Open) sqlCon.Open();
      try
      {
        IDbCommand cmd = sqlCon.CreateCommand();
        cmd.CommandText = "SELECT sqlite_version()";
        return (string)cmd.ExecuteScalar();
      }
      finally
      {
        // Closes only when the connection was Closed on entry, which returns it to the state the
        // caller left it in.
        if (state == ConnectionState.Closed) sqlCon.Close();
      }
    }

    //<summary>logging ( logs to file, if open and console if set true)</summary>
    public void LogString(string message)
    {
      // Logging never throws: the empty catch swallows any write or format failure so that logging
      // cannot break the operation that called it.
      try
      {
        // m_LogLock guards m_LogFile, Watch and LastElapsed together, so concurrent callers cannot
        // interleave the elapsed-time bookkeeping or write to a file that SetLogFile or
        // CloseLogFile is swapping out.
        lock (m_LogLock)
        {
          if (m_LogFile != null)
          {
            // The stopwatch starts lazily at the first line written to a file, so the timings
            // count from that moment.
            if (Watch == null)
            {
              Watch = Stopwatch.StartNew();
            }
            // diff is the milliseconds since the previous file line; for example, lines written at
            // 120 ms and then 450 ms end with "(450, 330)".
            long diff = Watch.ElapsedMilliseconds - LastElapsed;
            LastElapsed = Watch.ElapsedMilliseconds;

            m_LogFile.WriteLine(message + "(" + Watch.ElapsedMilliseconds.ToString() + ", " + diff.ToString() + ")");
          }
        }
        // Console output happens outside the lock and whether or not a file is open.
        if (m_LogToConsole) System.Console.WriteLine(message);
      }
      catch (Exception) { }
    }

    //<summary>Sets console logging (independently of file logging state) to true or false</summary>
    public void SetLogToConsole(bool enable)
    {
      m_LogToConsole = enable;
    }

    //<summary>Sets file logging state to provided path</summary>
    public void SetLogFile(string log_file_path)
    {
      // Replaces any open log file with a new one at the given path; File.CreateText overwrites an
      // existing file.
      try
      {
        lock (m_LogLock)
        {
          // The previous writer is closed inside the lock, so no other thread can write to it
          // during the swap.
          if (m_LogFile != null) m_LogFile.Close();
          m_LogFile = File.CreateText(log_file_path);
        }
        // Called after the lock is released, because LogString takes m_LogLock itself.
        LogString("FileLogging started");
      }
      catch (Exception ex)
      {
        // A failed open is reported through LogString, so it shows on the console when console
        // logging is on.
        LogString("Failed to open log file\n" + ex.Message);
      }
    }

    /// <summary>
    /// Closes and forgets the log file under the lock; later LogString calls then write only to the
    /// console, if enabled.
    /// </summary>
    public void CloseLogFile()
    {
      lock (m_LogLock)
      {
        if (m_LogFile != null) m_LogFile.Close();
        m_LogFile = null;
      }
    }


    //<summary>Gets the last connection status ( DISCONNECTED, CONNECTING, CONNECTED, CONNECTED_V3)</summary>
    public ConnectionStatus GetConnectionStatus()
    {
      // Returns the stored status without touching the connection, so it reflects the last
      // recorded state and not a live check.
      return m_ConnectionStatus;
    }


    /// <summary>
    /// True only when a connection object exists and the status is exactly CONNECTED; any other
    /// status value reads as not connected.
    /// </summary>
    public bool IsConnected { get { return m_SqlCon != null && m_ConnectionStatus == ConnectionStatus.CONNECTED; } }


    //<summary>Gets the last error string.  "" for no error</summary>
    public string GetLastError()
    {
      return m_LastError;
    }


    //<summary> Disconnects from current VideoCatalog </summary>
    public void Disconnect()
    {
      // Calling this again after a disconnect does nothing, because m_SqlCon is already null.
      if (m_SqlCon != null)
      {
        SqliteConnection connection = m_SqlCon;
        // The field and the status are cleared before the close, so IsConnected reads false while
        // the connection is being torn down.
        m_SqlCon = null;
        m_ConnectionStatus = ConnectionStatus.DISCONNECTED;
        connection.Close();
        connection.Dispose();
        // Clearing the pools releases pooled connections that still hold the database file open.
        SqliteConnection.ClearAllPools();
      }
    }



    //<summary> Joins thumb nail lists </summary>
    void JoinDataTable(DataTable src_a, DataTable dst_b, string col_name)
    {
      // Keeps in dst_b only the rows whose col_name value also appears in src_a. For example, dst
      // ids {1,2,3} against src ids {2,5} leave dst with {2}.
      Hashtable ht_a = new Hashtable();
      // load a with ids in b.
      foreach (DataRow row_b in dst_b.Rows)
      {
        // Hashtable.Add throws ArgumentException if dst_b has two rows with the same key value.
        // Keys compare by boxed Equals, so an Int32 1 and an Int64 1 do not match.
        ht_a.Add(row_b[col_name], row_b);
      }

      // remove ids from a in src.
      foreach (DataRow row_src in src_a.Rows)
      {
        // Source values that are not in dst_b are ignored; they are never added to it.
        if (ht_a.Contains(row_src[col_name]))
        {
          ht_a.Remove(row_src[col_name]);
        }
      }
      //now remove remaining row in a from b
      foreach (DataRow row_rem in ht_a.Values)
      {
        // Rows are removed only after the scan of src_a finishes, so no collection is modified
        // while it is being enumerated.
        dst_b.Rows.Remove(row_rem);
      }

    }

    /// <summary>
    /// Compacts the catalog by running <c>VACUUM</c>, after a fail-closed
    /// integrity gate. Returns false (and records a diagnostic) if any stage
    /// fails, so the caller never trusts an un-vacuumed/corrupt state.
    /// </summary>
    public bool Vacuum()
    {
      // m_LastError stays empty on success; on any failure it receives the whole diagnostic built
      // so far, not just the last message.
      m_LastError = "";
      StringBuilder diag = new StringBuilder();
      // Each stage line goes both to the log, with a "VACUUM " prefix, and into diag for
      // m_LastError.
      void Log(string line) { LogString("VACUUM " + line); diag.AppendLine(line); }
      try
      {
        Log(DescribeBackupSource());

        // Gate: refuse to compact a corrupt catalog -- VACUUM only compacts,
        // it never repairs, so vacuuming a bad file would pave it.
        Stopwatch q = Stopwatch.StartNew();
        // Any exception thrown by the description or the check falls through to the outer catch
        // blocks and also returns false.
        if (!BackupSourceQuickCheck(out string qcReason))
        {
          Log($"[source_check] FAILED after {q.ElapsedMilliseconds}ms - {qcReason}");
          Log("[abort] refusing to VACUUM a corrupt catalog — restore from a backup instead of optimizing");
          m_LastError = diag.ToString();
          return false;
        }
        Log($"[source_check] OK ({q.ElapsedMilliseconds}ms)");

        // Checkpoint a WAL catalog before compacting, best-effort.
        Stopwatch sw;
        try
        {
          using (SqliteCommand cmd = m_SqlCon.CreateCommand())
          {
            cmd.CommandText = "PRAGMA wal_checkpoint(TRUNCATE);";
            cmd.ExecuteNonQuery();
          }
          Log("[checkpoint] OK");
        }
        catch (SqliteException sx) { Log($"[checkpoint] FAILED code={sx.SqliteErrorCode} msg={sx.Message}"); }
        catch (Exception ex) { Log("[checkpoint] FAILED msg=" + ex.Message); }

        // sw times only the VACUUM statement, separately from the quick-check timer q.
        sw = Stopwatch.StartNew();
        try
        {
          using (SqliteCommand cmd = m_SqlCon.CreateCommand())
          {
            cmd.CommandText = "VACUUM;";
            cmd.ExecuteNonQuery();
          }
          Log($"[vacuum] OK ({sw.ElapsedMilliseconds}ms)");
        }
        catch (SqliteException sx)
        {
          Log($"[vacuum] FAILED after {sw.ElapsedMilliseconds}ms code={sx.SqliteErrorCode} msg={sx.Message}");
          m_LastError = diag.ToString();
          return false;
        }
        catch (Exception ex)
        {
          Log($"[vacuum] FAILED after {sw.ElapsedMilliseconds}ms msg={ex.Message}");
          m_LastError = diag.ToString();
          return false;
        }

        // Reached only after the integrity check and the VACUUM both succeeded.
        return true;
      }
      catch (SqliteException sx)
      {
        Log($"[exception] code={sx.SqliteErrorCode} msg={sx.Message}");
        m_LastError = diag.ToString();
        return false;
      }
      catch (Exception ex)
      {
        Log("[exception] msg=" + ex.Message);
        m_LastError = diag.ToString();
        return false;
      }
    }


    //<summary> Returns list of tags for selected thumbs </summary>
    public TagInstance[] GetTagsForThumbs(long[] selected_thumbs)
    {
      // Results are collected as rows are read, so an exception part-way through still returns the
      // tags read before it.
      Collection<TagInstance> list = new Collection<TagInstance>();
      m_LastError = "";
      try
      {
        DataSet dataSet = new DataSet();
        // A null or empty selection skips the database entirely and returns an empty array.
        if (selected_thumbs != null && selected_thumbs.Length > 0)
        {
          using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
          using (SqliteCommand cmd = Db.CreateCommand())
          {
            // One query runs per thumbnail, and the results are appended in input order, each
            // group sorted by Name. A thumbnail listed twice returns its tags twice.
            foreach (long videoFileID in selected_thumbs)
            {
              // The id is cast to int before it is placed in the query text.
              int ivideoFileID = (int)videoFileID;

              // A new adapter and DataSet are created for each thumbnail so that the tables of one
              // query do not pile up in the next.
              SqliteDataAdapter dataAdapter = new SqliteDataAdapter(cmd);

              DataSet tempSet = new DataSet();
              cmd.CommandText = "SELECT * FROM TaggedThumbnails JOIN Tags ON " +
                                "TaggedThumbnails.TagID = Tags.ID WHERE TaggedThumbnails.ThumbnailID ='" +
                                ivideoFileID.ToString() + "' ORDER BY Name";
              dataAdapter.Fill(tempSet);

              foreach (DataRow row2 in tempSet.Tables[0].Rows)
              {
                string name = (string)row2["Name"];
                TagInstance tag = new TagInstance();
                tag.Name = UnescapeQuotes(name);
                tag.ID = Convert.ToInt32(row2["ID"]);
                tag.TagID = Convert.ToInt32(row2["TagID"]);
                // A NULL parent becomes -1, the same root marker the other readers in this class
                // use.
                if (row2["TagParentID"] is System.DBNull)
                  tag.TagParentID = -1;
                else
                  tag.TagParentID = Convert.ToInt32(row2["TagParentID"]);

                // uint.MaxValue stands for "no color stored" here and in every other tag reader in
                // this class.
                if (row2["Color"] is System.DBNull)
                  tag.Color = uint.MaxValue;
                else
                  tag.Color = System.Convert.ToUInt32(row2["Color"]);

                if (row2["Description"] is System.DBNull)
                  tag.Description = "";
                else
                  tag.Description = UnescapeQuotes((string)row2["Description"]);

                if (row2["Link"] is System.DBNull)
                  tag.Link = "";
                else
                  tag.Link = UnescapeQuotes((string)row2["Link"]);

                // The column-existence checks let this reader work on catalogs whose tables lack
                // KeywordType or Confidence.
                if (row2.Table.Columns.Contains("KeywordType") && !(row2["KeywordType"] is System.DBNull))
                  tag.KeywordType = Convert.ToInt32(row2["KeywordType"]);
                else
                  tag.KeywordType = 0;  // classical default for NULL / legacy rows

                if (row2.Table.Columns.Contains("Confidence") && !(row2["Confidence"] is System.DBNull))
                  tag.Confidence = Convert.ToDouble(row2["Confidence"]);
                else
                  tag.Confidence = 0.0; // manual default for NULL / legacy rows

                list.Add(tag);
              }
              dataAdapter.Dispose();
              tempSet.Dispose();
            }
          }
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }

      return list.ToArray();
    }


    /// <summary>
    /// Removes one thumbnail-tag link by its row ID. The return value is DeleteVideoTag's result,
    /// true only when the Tags row itself was also deleted, not merely when the link was removed.
    /// </summary>
    public bool RemoveTagsFromThumbnails(long TagInstanceID)
    {
      bool FoundRef = false;
      m_LastError = "";
      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {
          // get tag ref before deleting
          cmd.CommandText = "SELECT TagID FROM TaggedThumbnails WHERE ID = '" + TagInstanceID.ToString() + "'";
          // The TagID has to be read before the DELETE, because the link row holding it is gone
          // afterwards.
          object result = cmd.ExecuteScalar();
          // Returns false without deleting anything when no link row has this ID.
          if (result == null || result == System.DBNull.Value) return false;
          int TagID = System.Convert.ToInt32(result);

          cmd.CommandText = "DELETE from TaggedThumbnails WHERE ID = '" + TagInstanceID.ToString() + "'";
          cmd.ExecuteNonQuery();
          // DeleteVideoTag resets m_LastError and records its own errors, so a failure there shows
          // up in m_LastError even though this method's catch never runs.
          FoundRef = DeleteVideoTag(TagID);
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }

      return FoundRef;
    }


    /// <summary>
    /// Deletes a Tags row only if no thumbnail or video links it and HasChilds reports no children.
    /// For example, a tag on 0 thumbnails and 1 video is kept and false is returned.
    /// </summary>
    bool DeleteVideoTag(int TagID)
    {
      bool FoundRef = false;
      m_LastError = "";
      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {
          cmd.CommandText = "SELECT COUNT(DISTINCT ThumbnailID) FROM TaggedThumbnails WHERE TagID = '" + TagID.ToString() + "'";
          // DISTINCT ThumbnailID counts thumbnails, not link rows; only the zero test matters
          // here.
          int thumCount = System.Convert.ToInt32(cmd.ExecuteScalar());

          cmd.CommandText = "SELECT COUNT(*) FROM TaggedVideos WHERE TagID = '" + TagID.ToString() + "'";
          int videoCount = System.Convert.ToInt32(cmd.ExecuteScalar());
          // if this tag has any children we don't delete it
          if (thumCount == 0 && videoCount == 0)
          {
            if (HasChilds(TagID) == false)
            {
              cmd.CommandText = "DELETE from Tags WHERE ID = '" + TagID.ToString() + "'";
              cmd.ExecuteNonQuery();
              // Clearing the cache makes the next reader of m_AllVideoTags rebuild it without the
              // deleted tag.
              m_AllVideoTags = null;
              FoundRef = true;
            }
          }
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return FoundRef;
    }

    //<sumary> removes the tag "TagID" from catalog( removes from any thumbs and videos which have it ) </sumary>
    public void DeleteVideoTagFromCatalog(int TagID)
    {
      m_LastError = "";
      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {
          // The links are deleted first, so that DeleteVideoTag's video count can reach zero.
          cmd.CommandText = "DELETE from TaggedVideos WHERE TagID = '" + TagID.ToString() + "'";
          cmd.ExecuteNonQuery();
          DeleteVideoTag(TagID);
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
    }


    /// <summary>
    /// Removes all video links for the tag but keeps the Tags row and the m_AllVideoTags cache
    /// unchanged.
    /// </summary>
    public void RemoveTagFromAllVideos(int TagID)
    {
      m_LastError = "";
      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {
          cmd.CommandText = "DELETE from TaggedVideos WHERE TagID = '" + TagID.ToString() + "'";
          cmd.ExecuteNonQuery();
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }

    }

    /// <summary>
    /// Removes all thumbnail links for the tag but keeps the Tags row and the m_AllVideoTags cache
    /// unchanged.
    /// </summary>
    public void RemoveTagFromAllThumbnails(int TagID)
    {
      m_LastError = "";
      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {
          cmd.CommandText = "DELETE from TaggedThumbnails WHERE TagID = '" + TagID.ToString() + "'";
          cmd.ExecuteNonQuery();
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }

    }


    //<sumary> removes the tag "TagID" from catalog( removes from any thumbs and videos which have it ) </sumary>
    public void DeleteThumbTagFromCatalog(int TagID)
    {
      m_LastError = "";
      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {
          cmd.CommandText = "DELETE from TaggedThumbnails WHERE TagID = '" + TagID.ToString() + "'";
          cmd.ExecuteNonQuery();
          DeleteVideoTag(TagID);
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }

    }


    //<summary> removes the tag with the given id from the video</summary>
    public bool RemoveTagsFromVideo(long TagInstanceID)
    {
      bool FoundRef = false;
      m_LastError = "";
      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {
          // get tag ref before deleting
          cmd.CommandText = "SELECT TagID FROM TaggedVideos WHERE ID = '" + TagInstanceID.ToString() + "'";
          // TagID is read first so that the tag can still be checked for deletion once its link
          // row is gone.
          object result = cmd.ExecuteScalar();
          if (result == null || result == System.DBNull.Value) return false;
          int TagID = System.Convert.ToInt32(result);

          cmd.CommandText = "DELETE from TaggedVideos WHERE ID = '" + TagInstanceID.ToString() + "'";
          cmd.ExecuteNonQuery();
          FoundRef = DeleteVideoTag(TagID);
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }

      return FoundRef;
    }
  
  
  
  
    //<summary> sets named property in the given tag instance to the provide value</summary>
    public void SetVideoTagProperty(long TagID, string property_name, string value)
    {
      m_LastError = "";
      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {
          // The value is escaped so that its quotes become '' inside the '...' literal. It is
          // always written as text, whatever type the column has.
          string mod_val = SQLiteVideoCatalog.EscapeQuotes(value);
          string mod_prop = SQLiteVideoCatalog.EscapeQuotes(property_name);
          // The property name is placed in the SQL as a column identifier, so only a plain
          // identifier is accepted. For example, "Color" passes, while "Color = 1" or anything
          // containing a quote fails, since escaping only doubles quotes.
          if (!Regex.IsMatch(mod_prop, "^[A-Za-z_][A-Za-z0-9_]*$"))
          {
            // Invalid names return before any SQL runs, and this message is the only signal to the
            // caller.
            m_LastError = "Invalid property name";
            return;
          }
          cmd.CommandText = "UPDATE Tags SET " + mod_prop + " = '" + mod_val + "' WHERE ID ='" + TagID.ToString() + "'";
          cmd.ExecuteNonQuery();
          m_AllVideoTags = null; // invalidate cache so edits (color, link, image, confidence) are served fresh
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
    }


    //<summary> Returns list of tags for selected videos </summary>
    public TagInstance[] GetTagsForVideos(long[] selected_videos)
    {
      // Stays null if the query fails before the array is allocated, so callers must expect null
      // as well as an empty array.
      TagInstance[] tag_list = null;
      m_LastError = "";

      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {

          SqliteDataAdapter dataAdapter = new SqliteDataAdapter(cmd);

          DataSet dataSet = new DataSet();

          cmd.CommandText = "SELECT DISTINCT ";
          cmd.CommandText += "TaggedVideos.ID,";
          // TaggedVideos.ID is selected as ID, so each TagInstance.ID is the link row's ID, which
          // RemoveTagsFromVideo expects.
          cmd.CommandText += " TagID, TagParentID, Name, Color, Link, Description, KeywordType, TaggedVideos.Confidence FROM TaggedVideos JOIN Tags ON " + "TaggedVideos.TagID = Tags.ID WHERE ";
          string joiner = "";
          string videoset = "";
          // Builds a comma list of ids: {3, 8} gives "3,8" and the clause "IN (3,8)". The ids are
          // longs, so the text holds only digits and minus signs. A null array throws here and the
          // method returns null.
          foreach (long video_id in selected_videos)
          {
            videoset += joiner;
            videoset += video_id.ToString();
            joiner = ",";
          }
          cmd.CommandText += " TaggedVideos.VideoFileID ";
          cmd.CommandText += "IN (";
          cmd.CommandText += videoset;
          cmd.CommandText += ")";
          // SQLite accepts an empty "IN ()", so an empty selection yields zero rows and an empty
          // array.
          cmd.CommandText += "  ORDER BY Name";
          dataAdapter.Fill(dataSet);
          // The array is sized to the exact row count before filling, so tag_list_index ends equal
          // to its length.
          tag_list = new TagInstance[dataSet.Tables[0].Rows.Count];
          int tag_list_index = 0;

          foreach (DataRow row in dataSet.Tables[0].Rows)
          {
            TagInstance tag = new TagInstance();

            tag.Name = UnescapeQuotes((string)row["Name"]);
            tag.ID = Convert.ToInt32(row["ID"]);
            tag.TagID = Convert.ToInt32(row["TagID"]);
            if (row["TagParentID"] is System.DBNull)
              tag.TagParentID = -1;
            else
              tag.TagParentID = Convert.ToInt32(row["TagParentID"]);

            if (row["Color"] is System.DBNull)
              tag.Color = uint.MaxValue;
            else
              tag.Color = System.Convert.ToUInt32(row["Color"]);

            if (row["Link"] is System.DBNull)
              tag.Link = "";
            else
              tag.Link = UnescapeQuotes((string)row["Link"]);

            if (row["Description"] is System.DBNull)
              tag.Description = "";
            else
              tag.Description = UnescapeQuotes((string)row["Description"]);

            // Unlike GetTagsForThumbs, KeywordType is read without a column-existence check,
            // because it is named explicitly in the SELECT.
            if (row["KeywordType"] is System.DBNull)
              tag.KeywordType = 0;
            else
              tag.KeywordType = Convert.ToInt32(row["KeywordType"]);

            if (row.Table.Columns.Contains("Confidence") && !(row["Confidence"] is System.DBNull))
              tag.Confidence = Convert.ToDouble(row["Confidence"]);
            else
              tag.Confidence = 0.0; // manual default for NULL / legacy rows

            tag_list[tag_list_index++] = tag;
          }
          dataAdapter.Dispose();
          dataSet.Dispose();
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }

      return tag_list;
    }




    //<summary> Returns the video fileid given the companion image path</summary>
    public long GetVideoFileIDForCompanionImage(String path)
    {
      // -1 means no match or an error; check m_LastError to tell the two apart.
      long ret = -1;
      m_LastError = "";
      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {

          SqliteDataAdapter dataAdapter = new SqliteDataAdapter(cmd);

          DataSet dataSet = new DataSet();

          // The path is bound as a parameter, not concatenated. WINPATH is not a built-in SQLite
          // collation, so it must be registered on the connection or the query fails.
          cmd.CommandText = "SELECT VideoFileID FROM CompanionImage WHERE Path = @path COLLATE WINPATH";
          cmd.Parameters.AddWithValue("@path", path);
          dataAdapter.Fill(dataSet);

          // When several rows match, only the first one returned is used.
          if (dataSet.Tables[0].Rows.Count > 0)
          {
            DataRow row = dataSet.Tables[0].Rows[0];
            ret = System.Convert.ToInt64(row["VideoFileID"]);
          }
          dataAdapter.Dispose();
          dataSet.Dispose();
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }

      return ret;
    }


    //<summary> sets named property in the given companion image to the provide value</summary>
    public void SetCompanionImageProperty(long image_id, string property_name, string value)
    {
      m_LastError = "";
      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {
          // Same escape-then-validate pattern as SetVideoTagProperty, applied to CompanionImage.
          // No cache is involved.
          string mod_val = SQLiteVideoCatalog.EscapeQuotes(value);
          string mod_prop = SQLiteVideoCatalog.EscapeQuotes(property_name);
          if (!Regex.IsMatch(mod_prop, "^[A-Za-z_][A-Za-z0-9_]*$"))
          {
            m_LastError = "Invalid property name";
            return;
          }
          cmd.CommandText = "UPDATE CompanionImage SET " + mod_prop + " = '" + mod_val + "' WHERE ID ='" + image_id.ToString() + "'";
          cmd.ExecuteNonQuery();
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
    }


    /// <summary>
    /// Reads every cover-image row by column position. A NULL in any of the three columns makes
    /// Convert.ToInt64 throw, and only the rows read before it are returned.
    /// </summary>
    public CoverImage[] GetAllCoverImages()
    {
      Collection<CoverImage> list = new Collection<CoverImage>();
      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand command = Db.CreateCommand())
        {
          command.CommandText = "SELECT VideoFileID, FrontCoverID, BackCoverID FROM CoverImages";
          using (SqliteDataReader reader = command.ExecuteReader())
          {
            // The values buffer is allocated once and reused for every row that GetValues fills.
            object[] values = new object[reader.FieldCount];
            while (reader.Read())
            {
              reader.GetValues(values);

              CoverImage curImage = new CoverImage();
              curImage.VideoID = Convert.ToInt64(values[0]);
              curImage.FrontCoverCompanionID = Convert.ToInt64(values[1]);
              curImage.BackCoverCompanionID = Convert.ToInt64(values[2]);
              list.Add(curImage);
            }
          }
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return list.ToArray();
    }


    //<summary> Returns list of tags in video catalog</summary>
    public Tag[] GetAllVideoTags()
    {
      // Returns null on failure, otherwise one Tag per Tags row sorted case-insensitively by name.
      Tag[] tag_list = null;
      m_LastError = "";

      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {
          // The values indexes below follow this column order: 0 ID, 1 Name, 2 Color, 3
          // TagParentID, 4 Link, 5 Description, 6 Image, 7 KeywordType. Changing the SELECT list
          // means changing every index.
          cmd.CommandText = "SELECT DISTINCT Tags.ID, Name, Color, TagParentID, Link, Description, Image, KeywordType FROM Tags Order by Name COLLATE NOCASE";
          List<Tag> list = new List<Tag>();

          using (SqliteDataReader reader = cmd.ExecuteReader())
          {
            object[] values = new object[reader.FieldCount];

            while (reader.Read())
            {
              reader.GetValues(values);

              Tag tag = new Tag();
              // Name, Link and Description are returned as stored, without UnescapeQuotes, unlike
              // the TagInstance readers.
              tag.Name = values[1] as string;
              tag.TagID = Convert.ToInt32(values[0]);

              if (values[2] is System.DBNull)
                tag.Color = uint.MaxValue;
              else
                tag.Color = System.Convert.ToUInt32(values[2]);

              if (values[3] is System.DBNull)
                tag.TagParentID = -1;
              else
                tag.TagParentID = Convert.ToInt32(values[3]);

              if (values[4] is System.DBNull)
                tag.Link = "";
              else
                tag.Link = values[4] as string;

              if (values[5] is System.DBNull)
                tag.Description = "";
              else
                tag.Description = values[5] as string;
              // Image is a byte array for BLOB data and null when the column is NULL.
              if (values[6] is System.DBNull)
                tag.Image = null;
              else
                tag.Image = values[6] as byte[];

              if (values[7] is System.DBNull)
                tag.KeywordType = 0;   // classical default for NULL / legacy rows
              else
                tag.KeywordType = Convert.ToInt32(values[7]);

              list.Add(tag);
            }
          }

          tag_list = list.ToArray();

        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return tag_list;
    }



    //<summary> Returns list of tags in video catalog</summary>
    public string[] GetAllTagNames()
    {
      // Returns null on failure, otherwise distinct tag names sorted case-insensitively.
      string[] tag_list = null;
      m_LastError = "";

      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {
          SqliteDataAdapter dataAdapter = new SqliteDataAdapter(cmd);

          DataSet dataSet = new DataSet();

          // DISTINCT uses the column's own collation, not the NOCASE in ORDER BY, so names
          // differing only in case, such as "Rock" and "rock", both appear.
          cmd.CommandText = "SELECT DISTINCT Name FROM Tags Order by Name COLLATE NOCASE";
          dataAdapter.Fill(dataSet);
          int name_count = dataSet.Tables[0].Rows.Count;
          tag_list = new string[name_count];
          int tag_list_index = 0;
          foreach (DataRow row in dataSet.Tables[0].Rows)
          {
            tag_list[tag_list_index++] = row["Name"] as string;
          }
          dataAdapter.Dispose();
          dataSet.Dispose();
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return tag_list;
    }

    //<summary> Returns list of tags in video catalog</summary>
    public Tag[] GetAllActorTags()
    {
      // Returns the actor tags collected so far, sorted case-insensitively by name, even when a
      // later row fails.
      List<Tag> list = new List<Tag>();
      m_LastError = "";

      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {
          SqliteDataAdapter dataAdapter = new SqliteDataAdapter(cmd);

          DataSet dataSet = new DataSet();

          // get all actor tags
          cmd.CommandText = "SELECT * FROM ActorTags order by Name COLLATE NOCASE";
          dataAdapter.Fill(dataSet);
          foreach (DataRow row in dataSet.Tables[0].Rows)
          {
            Tag tag = new Tag();
            tag.Name = UnescapeQuotes((string)row["Name"]);
            tag.TagID = Convert.ToInt32(row["ID"]);
            if (row["Color"] is System.DBNull)
              tag.Color = uint.MaxValue;
            else
              tag.Color = System.Convert.ToUInt32(row["Color"]);

            if (row["TagParentID"] is System.DBNull)
              tag.TagParentID = -1;
            else
              tag.TagParentID = Convert.ToInt32(row["TagParentID"]);

            if (row["Link"] is System.DBNull)
              tag.Link = "";
            else
              tag.Link = UnescapeQuotes((string)row["Link"]);

            if (row["Description"] is System.DBNull)
              tag.Description = "";
            else
              tag.Description = UnescapeQuotes((string)row["Description"]);

            list.Add(tag);
          }

          dataAdapter.Dispose();
          dataSet.Dispose();
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }

      return list.ToArray();
    }

    //<summary> Returns list of tags for given actor </summary>
    public TagInstance[] GetActorTags(long actor_id)
    {
      // Lists the actor tags linked to one actor, ordered by tag name.
      m_LastError = "";
      List<TagInstance> list = new List<TagInstance>();
      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {
          SqliteDataAdapter dataAdapter = new SqliteDataAdapter(cmd);
          DataSet dataSet = new DataSet();

          cmd.CommandText = "SELECT * FROM TaggedActors JOIN ActorTags ON " +
                            "TaggedActors.ActorTagID = ActorTags.ID " +
                            "WHERE TaggedActors.ActorID ='" +
                            actor_id.ToString() + "' ORDER by ActorTags.Name";
          dataAdapter.Fill(dataSet);
          foreach (DataRow row in dataSet.Tables[0].Rows)
          {
            TagInstance tag = new TagInstance();

            tag.Name = UnescapeQuotes((string)row["Name"]);
            tag.ID = Convert.ToInt32(row["ID"]);
            // TagID comes from the link's ActorTagID, which is the ID of the ActorTags row.
            tag.TagID = Convert.ToInt32(row["ActorTagID"]);

            if (row["TagParentID"] is System.DBNull)
              tag.TagParentID = -1;
            else
              tag.TagParentID = Convert.ToInt32(row["TagParentID"]);

            if (row["Color"] is System.DBNull)
              tag.Color = uint.MaxValue;
            else
              tag.Color = System.Convert.ToUInt32(row["Color"]);

            if (row["Link"] is System.DBNull)
              tag.Link = "";
            else
              tag.Link = UnescapeQuotes((string)row["Link"]);

            if (row["Description"] is System.DBNull)
              tag.Description = "";
            else
              tag.Description = UnescapeQuotes((string)row["Description"]);

            list.Add(tag);
          }

          dataAdapter.Dispose();
          dataSet.Dispose();

        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return list.ToArray();
    }


    //<summary> sets named property in the given actor tag to the provide value</summary>
    public void SetActorTagProperty(long TagID, string property_name, string value)
    {
      // Same escape-then-validate update as SetVideoTagProperty, against ActorTags and without any
      // cache to clear.
      m_LastError = "";
      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {
          string mod_val = SQLiteVideoCatalog.EscapeQuotes(value);
          string mod_prop = SQLiteVideoCatalog.EscapeQuotes(property_name);
          if (!Regex.IsMatch(mod_prop, "^[A-Za-z_][A-Za-z0-9_]*$"))
          {
            m_LastError = "Invalid property name";
            return;
          }
          cmd.CommandText = "UPDATE ActorTags SET " + mod_prop + " = '" + mod_val + "' WHERE ID ='" + TagID.ToString() + "'";
          cmd.ExecuteNonQuery();
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
    }


    //<summary> Returns Actor</summary>
    public Actor GetActor(int actor_id)
    {
      // The Actor is created up front, so a missing or unreadable row still returns an object:
      // default when no row exists, partly filled when a later field fails.
      Actor actor = new Actor();
      m_LastError = "";
      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {
          cmd.CommandText = "SELECT * FROM Actor WHERE ID = '" + actor_id.ToString() + "'";
          
          SqliteDataAdapter dataAdapter = new SqliteDataAdapter(cmd);
          DataSet dataSet = new DataSet();
          dataAdapter.Fill(dataSet);
          
          // With no matching actor, Rows[0] throws IndexOutOfRangeException, which is recorded in
          // m_LastError.
          DataRow row = dataSet.Tables[0].Rows[0];
          actor.ID = Convert.ToInt32(row["ID"]);
          actor.FirstName = UnescapeQuotes((string)row["FirstName"]);
          actor.LastName = UnescapeQuotes((string)row["LastName"]);
          // FirstName, LastName and Bio are cast directly, so a NULL in any of them throws
          // InvalidCastException and leaves the actor partly filled.
          actor.Bio = UnescapeQuotes((string)row["Bio"]);

          if (row["Link"] is System.DBNull)
            actor.Link = "";
          else
            actor.Link = UnescapeQuotes((string)row["Link"]);

          if (row["GUID"] is System.DBNull)
            actor.GUID = "";
          else
            actor.GUID = (string)row["GUID"];

          // The "as" cast yields null for DBNull or any non-BLOB value instead of throwing.
          actor.Image = row["Image"] as byte[];

          dataAdapter.Dispose();
          dataSet.Dispose();
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return actor;
    }


    /// <summary>   Escapes quotes in string. ()
    /// Also removes double quote within string. Usefull before INSERT to SQLite </summary>
    /// <param name="str">  The string. </param>
    /// <returns>   A SQLite safe string. </returns>
    public static string EscapeQuotes(string str)
    {
      // Null becomes the empty string, so the result can always be concatenated into SQL.
      if (str == null) return "";
      // Doubling a single quote keeps it inside a '...' literal: O'Neil becomes O''Neil.
      string ret_str = str.Replace("'", "''");
      // Double quotes also become '' and read back through UnescapeQuotes as one single quote, so
      // He said "hi" returns as He said 'hi'.
      ret_str = ret_str.Replace("\"", "''");
      return ret_str;
    }

    /// <summary>   Unescape quotes in string.
    /// Opposite of EscapeQuotes. Usefull after SELECT from SQLite</summary>
    /// <param name="str">  The string. </param>
    /// <returns>   A string with quotes in it.</returns>
    public static string UnescapeQuotes(string str)
    {
      // Collapses each '' to '. A null argument throws NullReferenceException, so callers first
      // check the column for DBNull.
      string ret_str = str.Replace("''", "'");
      return ret_str;
    }


    //<summary> deletes the actor tag with given ID</summary>
    public void DeleteActorTag(long actor_tag_id)
    {
      m_LastError = "";
      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {
          //<summary>don't delete if in use by any actors</summary>
          if (GetActorTagUse((int)actor_tag_id) == 0)
          {
            cmd.CommandText = "DELETE from ActorTags WHERE ID = '" + actor_tag_id.ToString() + "'";
            cmd.ExecuteNonQuery();
          }
        }

      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }

    }



    //<summary> adds the given tag to the given actor.</summary>
    public void AddActorTag(long actor_id, long tag_id)
    {
      // Inserts one actor-tag link; no check is made here for an existing link with the same pair.
      m_LastError = "";
      try
      {
        using (global::VideoCatalogService.SQLiteVideoCatalog.DbScope _ = this.BeginDbScope())
        using (SqliteCommand cmd = Db.CreateCommand())
        {
          cmd.CommandText = "INSERT into TaggedActors (ActorID, ActorTagID) VALUES ('" +
                            actor_id.ToString() + "','" +
                            tag_id.ToString() + "')";
          cmd.ExecuteNonQuery();
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
    }



  }

}
