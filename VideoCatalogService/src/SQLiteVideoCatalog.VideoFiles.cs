/*
 * Reads and changes per-video rows in the SQLite catalog: thumbnails with their tag names, stored
 * paths of video files and companion images, settings, cover and companion images, archive records
 * and actor tags, plus merging one video into another and removing a video with its dependent
 * rows. Each public method opens a DbScope from BeginDbScope for the length of its work and builds
 * commands from Db. Errors are caught and their message is stored in m_LastError, and the method
 * returns a fallback such as an empty or partial collection, false, null, "" or -1. Callers must
 * read m_LastError to tell a failure from an empty result. RemoveVideoByID, DeleteThumbnail and
 * UpdateArchiveMedia do not clear m_LastError at entry, so a message left by an earlier call can
 * remain after they succeed. MergeVideo ends by calling RemoveVideoByID, which opens its own scope
 * while the outer one is still open.
 */
using System.Collections.ObjectModel;
using Microsoft.Data.Sqlite;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System;
using System.Linq;

namespace VideoCatalogService
{
    public partial class SQLiteVideoCatalog : VideoCatalog
    {
        /// <summary>
        /// Builds thumbnail entries for one video in two passes. The first pass gathers tag names
        /// per thumbnail ID. The second reads the thumbnail rows and attaches the gathered names.
        /// For example, thumbnail 7 tagged "beach" and "sunset" gets Keyword "beach, sunset". Image
        /// bytes are read only when include_image_data is true. Entries are added as rows are read,
        /// so an exception part way through returns the entries read before it.
        /// </summary>
        public Dictionary<long, ThumbnailEntry> GetThumbnailsForVideo(long video_id, bool include_image_data)
        {
            m_LastError = "";
            Dictionary<long, ThumbnailEntry> thumbs = new Dictionary<long, ThumbnailEntry>();
            try
            {
                using(DbScope scope = BeginDbScope())
                {
                    // Maps a thumbnail ID to a comma-separated list of its tag names, filled by
                    // the first query and read by the second.
                    Dictionary<long, string> tags = new Dictionary<long, string>();
                    using (var tagcmd = Db.CreateCommand())
                    {
                        // The inner joins return only thumbnails that have at least one tag, so
                        // untagged thumbnails get no entry here and keep a default Keyword.
                        // FrameNo orders rows across frames; within one thumbnail, the names
                        // appear in the order SQLite returns them.
                        tagcmd.CommandText = "SELECT Thumbnail.ID, Tags.Name FROM Thumbnail JOIN TaggedThumbnails ON Thumbnail.ID = TaggedThumbnails.ThumbnailID JOIN Tags ON TaggedThumbnails.TagID = Tags.ID WHERE VideoFileID='" + video_id.ToString() + "' ORDER by FrameNo";
                        using (var reader = tagcmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                long ThumbID = reader.GetInt64(0);
                                string keyword = reader.GetValue(1) as string;
                                string existing_keyword;
                                // A second row for the same thumbnail appends its name after ", "
                                // instead of replacing the earlier one.
                                if (tags.TryGetValue(ThumbID, out existing_keyword))
                                    tags[ThumbID] = existing_keyword + ", " + keyword;
                                else
                                    tags[ThumbID] = keyword;
                            }
                        }
                    }
                    using (var cmd2 = Db.CreateCommand())
                    {
                        // This column order fixes the indexes used below: 0 ID, 1 VideoFileID, 2
                        // Width, 3 Height, 4 FrameTimeMS, 5 FrameNo, and 6 Image only when image
                        // data was requested.
                        string fields = "ID, VideoFileID, Width, Height, FrameTimeMS, FrameNo";
                        if (include_image_data)
                            fields += ", Image";
                        cmd2.CommandText = "SELECT " + fields + " FROM thumbnail WHERE VideoFileID='" + video_id.ToString() + "' ORDER by FrameNo";
                        using (var reader = cmd2.ExecuteReader())
                        {
                            // The buffer is sized from the reader, so it has 6 or 7 slots
                            // depending on include_image_data, and is reused for every row.
                            object[] values = new object[reader.FieldCount];
                            while (reader.Read())
                            {
                                reader.GetValues(values);
                                long thumb_id = Convert.ToInt64(values[0]);
                                var thumb = new ThumbnailEntry();
                                thumb.ID = thumb_id;
                                thumb.VideoFileID = Convert.ToInt64(values[1]);
                                string keywords;
                                // A thumbnail missing from the tag map, or whose joined names are
                                // empty, keeps the default Keyword.
                                if (tags.TryGetValue(thumb_id, out keywords))
                                    if (keywords != "")
                                        thumb.Keyword = keywords;

                                // The FrameTimeMS column value is copied as is into FrameTimeS.
                                thumb.FrameTimeS = Convert.ToDouble(values[4]);
                                thumb.FrameNo = Convert.ToInt64(values[5]);
                                thumb.Width = Convert.ToInt64(values[2]);
                                thumb.Height = Convert.ToInt64(values[3]);
                                if (include_image_data)
                                    thumb.Image = (byte[])values[6];
                                thumbs.Add(thumb_id, thumb);
                            }
                        }
                    }
                }
            }

            catch (Exception err)
            {
                m_LastError = err.Message;
            }
            return thumbs;
        }

        /// <summary>
        /// Renames a companion image by its stored path. It first finds the row whose Path equals
        /// Source, then rewrites that row's Path to Destination. It returns true only when a row
        /// was found and the update ran. If several rows share the path, only the first row
        /// returned is changed. Null Source or Destination is treated as "".
        /// </summary>
        public bool UpdateCompanionImagePath(string Source, string Destination)
        {
            bool result = false;
            m_LastError = "";
            try
            {
                using(DbScope scope = BeginDbScope())
                {

                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        // -1 marks "no row found", which skips the update and leaves the result
                        // false.
                        long IDToUpdate = -1;
                        cmd.CommandText = "SELECT ID FROM CompanionImage WHERE Path=@source";
                        cmd.Parameters.AddWithValue("@source", Source ?? "");
                        SqliteDataAdapter adp = new SqliteDataAdapter(cmd);
                        DataSet ds = new DataSet();
                        adp.Fill(ds);
                        // Clears the @source binding so the reused command carries only
                        // @destination for the UPDATE.
                        cmd.Parameters.Clear();
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            IDToUpdate = Convert.ToInt64(ds.Tables[0].Rows[0]["ID"]);
                        }
                        if (IDToUpdate >= 0)
                        {
                            cmd.CommandText = "UPDATE CompanionImage SET Path=@destination WHERE ID ='" + IDToUpdate.ToString() + "'";
                            cmd.Parameters.AddWithValue("@destination", Destination ?? "");
                            cmd.ExecuteNonQuery();
                            result = true;
                        }
                        ds.Dispose();
                        adp.Dispose();
                    }
                }
            }
            catch (Exception err)
            {
                m_LastError = err.Message;
            }
            return result;
        }

        /// <summary>
        /// Sets the path of one companion image by ID. An ID with no row changes nothing and sets
        /// no error. With OR REPLACE, if the new path breaks a uniqueness constraint on the table,
        /// SQLite deletes the conflicting row instead of failing the update.
        /// </summary>
        public void SetCompanionImagePath(long companion_image_id, string new_path)
        {
            m_LastError = "";
            try
            {
                using (DbScope scope = BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        cmd.CommandText = "UPDATE or REPLACE CompanionImage SET Path=@path WHERE ID ='" + companion_image_id.ToString() + "'";
                        cmd.Parameters.AddWithValue("@path", new_path ?? "");
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception err)
            {
                m_LastError = err.Message;
            }
        }

        /// <summary>
        /// Same find-then-update sequence as UpdateCompanionImagePath, applied to
        /// VideoFile.FilePath. It returns true only when a row with the old path was found and
        /// rewritten.
        /// </summary>
        public bool UpdateVideoFilePath(string Source, string Destination)
        {
            bool result = false;
            m_LastError = "";
            try
            {
                using(DbScope scope = BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        long IDToUpdate = -1;
                        // WINPATH is a custom collation name. SQLite fails the query if the
                        // connection has no collation by that name, and then the method returns
                        // false with the message in m_LastError.
                        cmd.CommandText = "SELECT ID FROM VideoFile WHERE FilePath=@source COLLATE WINPATH";
                        cmd.Parameters.AddWithValue("@source", Source ?? "");
                        SqliteDataAdapter adp = new SqliteDataAdapter(cmd);
                        DataSet ds = new DataSet();
                        adp.Fill(ds);
                        // Leaves only @destination bound for the UPDATE that reuses this command.
                        cmd.Parameters.Clear();
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            IDToUpdate = Convert.ToInt64(ds.Tables[0].Rows[0]["ID"]);
                        }
                        if (IDToUpdate >= 0)
                        {
                            cmd.CommandText = "UPDATE VideoFile SET FilePath=@destination WHERE ID ='" + IDToUpdate.ToString() + "'";
                            cmd.Parameters.AddWithValue("@destination", Destination ?? "");
                            cmd.ExecuteNonQuery();
                            result = true;
                        }
                        ds.Dispose();
                        adp.Dispose();
                    }
                }
            }
            catch (Exception err)
            {
                m_LastError = err.Message;
            }
            return result;
        }



        /// <summary>
        /// Returns the stored image bytes of one thumbnail. It returns null when no row has that
        /// ID, when the column is NULL or not a blob (the as cast), or when an error occurs.
        /// </summary>
        public byte[] GetThumbnailImageFromID(long thumb_id)
        {
            m_LastError = "";
            byte[] buf = null;
            try
            {
                using(DbScope scope = BeginDbScope())
                {
                    using (var cmd2 = Db.CreateCommand())
                    {
                        cmd2.CommandText = "SELECT Image FROM Thumbnail WHERE ID = @thumb_id";
                        cmd2.Parameters.AddWithValue("@thumb_id", thumb_id);
                        using (var reader = cmd2.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                buf = reader["Image"] as byte[];
                            }
                        }
                    }
                }
            }


            catch (Exception err)
            {
                m_LastError = err.Message;
            }
            return buf;
        }
        /**
         * @brief Set the genre for a video based on its title
         * @param video_file_id The ID of the video file to update
         * @param title The title of the genre to set
         */
        public void SetVideoGenre(long video_file_id, string title)
        {
            // If no genre has this title, Rows[0] throws, the catch records the message and the
            // video row is left unchanged. The video stores the genre's ID, not its title.
            m_LastError = "";
            {
                try
                {
                    using(DbScope scope = BeginDbScope())
                    {
                        using (SqliteCommand cmd = Db.CreateCommand())
                        {
                            cmd.CommandText = "Select ID from Genre WHERE Title = @title";
                            cmd.Parameters.AddWithValue("@title", title ?? "");
                            SqliteDataAdapter adp = new SqliteDataAdapter(cmd);
                            DataSet ds = new DataSet();
                            adp.Fill(ds);
                            cmd.Parameters.Clear();
                            // Only the first matching genre is used, and its ID is narrowed to
                            // int.
                            int genre_id = Convert.ToInt32(ds.Tables[0].Rows[0]["ID"]);
                            cmd.CommandText = "UPDATE VideoFile SET Genre = '" + genre_id.ToString() + "' WHERE ID ='" + video_file_id.ToString() + "'";
                            cmd.ExecuteNonQuery();
                            ds.Dispose();
                            adp.Dispose();
                        }
                    }
                }
                catch (Exception err)
                {
                    m_LastError = err.Message;
                }
            }
        }

        /// <summary>
        /// Stores a setting, with null key or value saved as "". INSERT OR REPLACE overwrites an
        /// existing row only where the Settings schema makes Key unique; otherwise a second row is
        /// added, and GetSetting reads only the first.
        /// </summary>
        public void SetSetting(string key, string value)
        {
            m_LastError = "";
            try
            {
                using(DbScope scope = BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        cmd.CommandText = "INSERT OR REPLACE into Settings (Key,Value) VALUES (@key,@value)";
                        cmd.Parameters.AddWithValue("@key", key ?? "");
                        cmd.Parameters.AddWithValue("@value", value ?? "");
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception err)
            {
                m_LastError = err.Message;
            }
        }

        /// <summary>
        /// Returns the value for a key, or "" when the key is absent or an error occurs. A stored
        /// NULL or non-text value yields null through the as cast. SetSetting saves a null value as
        /// "", so a missing key and an empty value cannot be told apart here.
        /// </summary>
        public string GetSetting(string key)
        {
            string value = "";
            m_LastError = "";
            try
            {
                using(DbScope scope = BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        cmd.CommandText = "SELECT Value FROM Settings WHERE Key = @key";
                        cmd.Parameters.AddWithValue("@key", key ?? "");
                        SqliteDataAdapter adp = new SqliteDataAdapter(cmd);
                        DataSet ds = new DataSet();
                        adp.Fill(ds);
                        if (ds.Tables[0].Rows.Count > 0)
                            value = ds.Tables[0].Rows[0]["Value"] as string;
                        ds.Dispose();
                        adp.Dispose();
                    }
                }
            }
            catch (Exception err)
            {
                m_LastError = err.Message;
            }
            return value;
        }

        /// <summary>
        /// Stores the picture for a video in VideoFileMeta. It keeps one row per video only where
        /// VideoFileID is unique, in which case INSERT OR REPLACE overwrites the earlier image.
        /// </summary>
        public void SetVideoFileImage(long video_file_id, byte[] image_data)
        {
            m_LastError = "";
            try
            {
                using(DbScope scope = BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        int nBytes = 0;
                        if (image_data != null)
                            nBytes = image_data.Length;

                        cmd.CommandText = "INSERT OR REPLACE into VideoFileMeta (VideoFileID, VideoImage) VALUES('" + video_file_id.ToString() + "',@photo)";
                        cmd.Parameters.AddWithValue("@photo", image_data);
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                    }
                }
            }
            catch (Exception err)
            {
                m_LastError = err.Message;
            }
        }

        /// <summary>
        /// Returns the stored picture for a video, or null when there is no VideoFileMeta row, the
        /// column is not a blob, or an error occurs.
        /// </summary>
        public byte[] GetVideoFileImage(long video_id)
        {
            m_LastError = "";
            byte[] buf = null;
            try
            {
                using(DbScope scope = BeginDbScope())
                {
                    using (var cmd2 = Db.CreateCommand())
                    {
                        cmd2.CommandText = "SELECT VideoImage FROM VideoFileMeta WHERE VideoFileID ='" + video_id.ToString() + "'";
                        using (var reader = cmd2.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                buf = reader["VideoImage"] as byte[];
                            }
                        }
                    }
                }
            }


            catch (Exception err)
            {
                m_LastError = err.Message;
            }
            return buf;
        }

        /// <summary>
        /// Detaches and deletes one companion image of a video. Cover slots that point at the image
        /// are reset to -1 before the image row is deleted, so no cover entry is left pointing at a
        /// removed ID. Each statement is limited to rows of video_id, so an image ID belonging to
        /// another video changes nothing.
        /// </summary>
        public void RemoveImageFile(long video_id, long image_id)
        {
            m_LastError = "";
            try
            {
                using(DbScope scope = BeginDbScope())
                {
                    using (var cmd2 = Db.CreateCommand())
                    {
                        // Only the front-cover slot holding this image is reset. The next
                        // statement handles the back cover, because the same image can occupy
                        // either slot.
                        cmd2.CommandText = "UPDATE OR REPLACE CoverImages SET FrontCoverID='-1' WHERE VideoFileID ='"
                            + video_id.ToString() + "' AND FrontCoverID='" + image_id.ToString() + "'";
                        cmd2.ExecuteNonQuery();

                        cmd2.CommandText = "UPDATE OR REPLACE CoverImages SET BackCoverID='-1' WHERE VideoFileID ='"
                            + video_id.ToString() + "' AND BackCoverID='" + image_id.ToString() + "'";
                        cmd2.ExecuteNonQuery();

                        // Deleted last, after both cover references have been cleared.
                        cmd2.CommandText = "DELETE FROM CompanionImage WHERE VideoFileID ='" + video_id.ToString() + "' AND ID='" + image_id.ToString() + "'";
                        cmd2.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception err)
            {
                m_LastError = err.Message;
            }
        }

        public void SetVideoProperty(long video_id, string property_name, string value)
        {
            m_LastError = "";
            try
            {
                using(DbScope scope = BeginDbScope())
                {
                    using (var cmd2 = Db.CreateCommand())
                    {
                        // the property name is quoted as an identifier, the value is bound
                        string quoted_property_name = QuoteIdentifier(property_name);
                        cmd2.CommandText = "UPDATE VideoFile SET " + quoted_property_name + " = @value WHERE ID ='" + video_id.ToString() + "'";
                        cmd2.Parameters.AddWithValue("@value", value ?? "");
                        cmd2.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception err)
            {
                m_LastError = err.Message;
            }
        }

        /// <summary>
        /// Wraps a name in double quotes and doubles any embedded quote, so it reads as one SQL
        /// identifier. For example, my"col becomes "my""col", and null becomes "".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? "").Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Moves every tag, cast, companion image, archive and cover row from one video to another,
        /// then deletes the emptied video. Each table is read into a DataSet first, then updated
        /// row by row. Each update sits in its own try, so a failing row is logged and the rest
        /// continue. The re-pointing must come before RemoveVideoByID, because that call deletes
        /// the TaggedVideos, Cast, CompanionImage and CoverImages rows still tied to the removed
        /// ID.
        /// </summary>
        public void MergeVideo(long video_id_to_remove, long keep_video_file_id)
        {
            m_LastError = "";
            try
            {
                using(DbScope scope = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
                    {
                        // First merge the tags
                        cmd.CommandText = "SELECT * FROM TaggedVideos WHERE VideoFileID = '" + video_id_to_remove.ToString() + "'";
                        // The adapter wraps cmd and runs whatever CommandText holds when Fill is
                        // called. The loops below change that text, so a new adapter is built
                        // after each new SELECT is set.
                        SqliteDataAdapter adp = new SqliteDataAdapter(cmd);
                        DataSet tagset = new DataSet();
                        adp.Fill(tagset);
                        foreach (DataRow row in tagset.Tables[0].Rows)
                        {
                            try
                            {
                                long id = Convert.ToInt64(row["ID"]);
                                // With OR REPLACE, if the kept video already has a row this update
                                // would duplicate under a unique constraint, SQLite deletes that
                                // existing row and the moved row takes its place.
                                cmd.CommandText = "UPDATE or REPLACE TaggedVideos SET VideoFileID='" + keep_video_file_id.ToString() + "' WHERE ID ='" + id.ToString() + "'";
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception err)
                            {
                                LogString(err.Message);
                            }
                        }
                        cmd.CommandText = "SELECT * FROM Cast WHERE VideoFileID = '" + video_id_to_remove.ToString() + "'";
                        adp.Dispose();
                        adp = new SqliteDataAdapter(cmd);
                        DataSet castSet = new DataSet();
                        adp.Fill(castSet);
                        foreach (DataRow row in castSet.Tables[0].Rows)
                        {
                            try
                            {
                                long id = Convert.ToInt64(row["ID"]);
                                cmd.CommandText = "UPDATE or REPLACE Cast SET VideoFileID='" + keep_video_file_id.ToString() + "' WHERE ID ='" + id.ToString() + "'";
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception err)
                            {
                                LogString(err.Message);
                            }
                        }
                        cmd.CommandText = "SELECT * FROM CompanionImage WHERE VideoFileID = '" + video_id_to_remove.ToString() + "'";
                        adp.Dispose();
                        adp = new SqliteDataAdapter(cmd);
                        DataSet imageSet = new DataSet();
                        adp.Fill(imageSet);
                        foreach (DataRow row in imageSet.Tables[0].Rows)
                        {
                            try
                            {
                                long id = Convert.ToInt64(row["ID"]);
                                cmd.CommandText = "UPDATE or REPLACE CompanionImage SET VideoFileID='" + keep_video_file_id.ToString() + "' WHERE ID ='" + id.ToString() + "'";
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception err)
                            {
                                LogString(err.Message);
                            }
                        }
                        cmd.CommandText = "SELECT * FROM ArchivedVideo WHERE VideoFileID = '" + video_id_to_remove.ToString() + "'";
                        adp.Dispose();
                        adp = new SqliteDataAdapter(cmd);
                        DataSet archiveSet = new DataSet();
                        adp.Fill(archiveSet);
                        foreach (DataRow row in archiveSet.Tables[0].Rows)
                        {
                            try
                            {
                                // This table's IDs are narrowed to int, while the other loops use
                                // long.
                                int id = Convert.ToInt32(row["ID"]);
                                cmd.CommandText = "UPDATE or REPLACE ArchivedVideo SET VideoFileID='" + keep_video_file_id.ToString() + "' WHERE ID ='" + id.ToString() + "'";
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception err)
                            {
                                LogString(err.Message);
                            }
                        }
                        cmd.CommandText = "SELECT * FROM CoverImages WHERE VideoFileID = '" + video_id_to_remove.ToString() + "'";
                        adp.Dispose();
                        adp = new SqliteDataAdapter(cmd);
                        DataSet coverset = new DataSet();
                        adp.Fill(coverset);
                        foreach (DataRow row in coverset.Tables[0].Rows)
                        {
                            try
                            {
                                // CoverImages rows are matched by VideoFileID rather than by a row
                                // ID. Every row found here carries video_id_to_remove, so the
                                // first update moves them all and later iterations match nothing.
                                long id = Convert.ToInt64(row["VideoFileID"]);
                                cmd.CommandText = "UPDATE or REPLACE CoverImages SET VideoFileID='" + keep_video_file_id.ToString() + "' WHERE VideoFileID ='" + id.ToString() + "'";
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception err)
                            {
                                LogString(err.Message);
                            }
                        }

                        tagset.Dispose();
                        castSet.Dispose();
                        imageSet.Dispose();
                        archiveSet.Dispose();
                        coverset.Dispose();
                        adp.Dispose();
                        // Runs inside this method's scope and try. RemoveVideoByID catches its own
                        // errors per stage and writes them to m_LastError.
                        RemoveVideoByID(video_id_to_remove);
                    }
                }
            }
            catch (Exception err)
            {
                m_LastError = err.Message;
            }
        }

        /// <summary>
        /// Deletes a video and its dependent rows in three stages, each with its own catch, so a
        /// failure in one stage does not stop the next. The stages are: reading the stored paths,
        /// deleting clips through DeleteVideoClip, then deleting thumbnail children and the video's
        /// own rows. m_LastError is not cleared at entry. An exception from BeginDbScope itself is
        /// not caught here.
        /// </summary>
        public void RemoveVideoByID(long video_id)
        {
            using(DbScope scope = BeginDbScope())
            {
                try
                {
                    using (var cmd2 = Db.CreateCommand())
                    {
                        cmd2.CommandText = "SELECT FilePath,ServerPath FROM VideoFile WHERE ID ='" + video_id.ToString() + "'";
                        string server_path = null;
                        SqliteDataAdapter adp = new SqliteDataAdapter(cmd2);
                        DataSet ds = new DataSet();
                        adp.Fill(ds);
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            // if the video doesn't have a server path (i.e. it's a master archive file) then just use the path
                            if (ds.Tables[0].Rows[0]["ServerPath"] is System.DBNull)
                            {
                                server_path = (string)ds.Tables[0].Rows[0]["FilePath"];
                            }
                            else
                            {
                                server_path = (string)ds.Tables[0].Rows[0]["ServerPath"];
                            }
                        }
                        ds.Dispose();
                        adp.Dispose();
                    }
                }
                catch (Exception err)
                {
                    Console.WriteLine("Failed to remove file from server" + err.Message);
                }
                // remove any clips that the video may have
                try {
                    using (var cmd = Db.CreateCommand())
                    {
                        // Clip IDs are read into a DataSet first and then deleted one by one, so
                        // no reader is open while DeleteVideoClip runs its own commands.
                        cmd.CommandText = "SELECT ID FROM VideoClip WHERE VideoFileID ='" + video_id.ToString() + "'";
                        SqliteDataAdapter adp = new SqliteDataAdapter(cmd);
                        DataSet ds = new DataSet();
                        adp.Fill(ds);
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow row in ds.Tables[0].Rows)
                            {
                                // Clip IDs are narrowed to int for DeleteVideoClip.
                                int id = Convert.ToInt32(row["ID"]);
                                DeleteVideoClip(id);
                            }
                        }
                        ds.Dispose();
                        adp.Dispose();
                    }
                }
                catch (Exception err)
                {
                    m_LastError = "Failed to remove clip (" + video_id.ToString() + ") from catalog." + err.Message;
                }
                // delete all the child entries
                using (var cmd2 = Db.CreateCommand())
                {

                    try
                    {
                        // Thumbnail IDs must be fetched before the Thumbnail rows are deleted
                        // below, because the tag and property rows are found only through those
                        // IDs.
                        long[] thumbs = GetThumbnailsIDsForVideo(video_id);
                        foreach (long id in thumbs)
                        {
                            cmd2.CommandText = "DELETE FROM TaggedThumbnails  WHERE ThumbnailID ='" + id.ToString() + "'";
                            cmd2.ExecuteNonQuery();
                            cmd2.CommandText = "DELETE from ThumbnailProperty WHERE ThumbnailID = '" + id.ToString() + "'";
                            cmd2.ExecuteNonQuery();
                        }
                    }
                    catch (Exception err)
                    {
                        m_LastError = "Failed to remove thumbnails for video (" + video_id.ToString() + ") from catalog." + err.Message;
                    }
                    try
                    {
                        // These deletes run in order inside one try. If one throws, the statements
                        // after it are skipped and the message names the video ID.
                        cmd2.CommandText = "DELETE FROM VideoFileProperty WHERE VideoFileID = '" + video_id.ToString() + "'";
                        cmd2.ExecuteNonQuery();
                        cmd2.CommandText = "DELETE FROM VideoFile WHERE ID ='" + video_id.ToString() + "'";
                        cmd2.ExecuteNonQuery();
                        cmd2.CommandText = "DELETE FROM TaggedVideos WHERE VideoFileID ='" + video_id.ToString() + "'";
                        cmd2.ExecuteNonQuery();
                        cmd2.CommandText = "DELETE FROM Cast WHERE VideoFileID ='" + video_id.ToString() + "'";
                        cmd2.ExecuteNonQuery();
                        cmd2.CommandText = "DELETE FROM Thumbnail WHERE VideoFileID ='" + video_id.ToString() + "'";
                        cmd2.ExecuteNonQuery();
                        cmd2.CommandText = "DELETE FROM CoverImages WHERE VideoFileID ='" + video_id.ToString() + "'";
                        cmd2.ExecuteNonQuery();
                        cmd2.CommandText = "DELETE FROM CompanionImage WHERE VideoFileID ='" + video_id.ToString() + "'";
                        cmd2.ExecuteNonQuery();
                    }
                    catch (Exception err)
                    {
                        m_LastError = "Failed to remove video (" + video_id.ToString() + ") from catalog." + err.Message;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes one thumbnail together with its tag links and properties. m_LastError is set on
        /// failure but not cleared at entry.
        /// </summary>
        public void DeleteThumbnail(long thumb_id)
        {
            try
            {
                using(DbScope scope = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM Thumbnail WHERE ID ='" + thumb_id.ToString() + "'";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "DELETE FROM TaggedThumbnails  WHERE ThumbnailID ='" + thumb_id.ToString() + "'";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "DELETE from ThumbnailProperty WHERE ThumbnailID = '" + thumb_id.ToString() + "'";
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception err)
            {
                m_LastError = "Failed to remove thumbnail from Catalog" + err.Message;
            }
        }

        /// <summary>
        /// Returns all archives sorted by title, or an empty array on error. The string columns are
        /// cast directly, so a NULL in Title, DeviceID, Description or DeviceRoot throws, and only
        /// the archives read before that row are returned.
        /// </summary>
        public Archive[] GetArchives()
        {
            Collection<Archive> Results = new Collection<Archive>();
            m_LastError = "";
            try
            {

                using(DbScope scope = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
                    {
                        // The adapter is created before CommandText is set, which works because
                        // Fill reads the command text when it runs.
                        SqliteDataAdapter adp = new SqliteDataAdapter(cmd);
                        DataSet ds = new DataSet();
                        cmd.CommandText = "SELECT * FROM Archive ORDER BY Title";
                        adp.Fill(ds);
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            Archive archive = new Archive();
                            archive.ID = Convert.ToInt32(row["ID"]);
                            archive.Title = (string)row["Title"];
                            archive.DeviceID = (string)row["DeviceID"];
                            archive.Description = (string)row["Description"];
                            archive.DeviceRoot = (string)row["DeviceRoot"];
                            Results.Add(archive);
                        }
                        ds.Dispose();
                        adp.Dispose();
                    }
                }
            }
            catch (Exception err)
            {
                m_LastError = err.Message;
            }
            return Results.ToArray();
        }

        /// <summary>
        /// Overwrites all four text fields of one archive by ID, storing null arguments as "". A
        /// missing ID changes nothing. m_LastError is set on failure but not cleared first.
        /// </summary>
        public void UpdateArchiveMedia(int m_SelectedArchiveID, string title, string description, string device_identifier, string device_root)
        {
            try
            {
                using (DbScope scope = BeginDbScope())
                {
                    using (SqliteCommand sql_command = Db.CreateCommand())
                    {
                        sql_command.CommandText = "UPDATE Archive SET Title = @title, DeviceID=@device_id, Description=@description, DeviceRoot=@device_root WHERE ID = '" + m_SelectedArchiveID.ToString() + "'";
                        sql_command.Parameters.AddWithValue("@title", title ?? "");
                        sql_command.Parameters.AddWithValue("@device_id", device_identifier ?? "");
                        sql_command.Parameters.AddWithValue("@description", description ?? "");
                        sql_command.Parameters.AddWithValue("@device_root", device_root ?? "");
                        sql_command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception err)
            {
                m_LastError = err.Message;
            }
        }
        /// <summary>
        /// Inserts an archive and returns its new row ID, or -1 on failure. last_insert_rowid is
        /// tracked per connection, so it is read right after the insert on the same command, within
        /// one scope.
        /// </summary>
        public int CreateArchiveMedia(string title, string description, string device_identifier, string device_root)
        {
            m_LastError = "";
            int archive_id = -1;
            try
            {
                using (DbScope scope = BeginDbScope())
                {
                    using (SqliteCommand sql_command = Db.CreateCommand())
                    {
                        sql_command.CommandText = "INSERT into Archive (Title, Description, DeviceID, DeviceRoot) VALUES (@title,@description,@device_id,@device_root)";
                        sql_command.Parameters.AddWithValue("@title", title ?? "");
                        sql_command.Parameters.AddWithValue("@description", description ?? "");
                        sql_command.Parameters.AddWithValue("@device_id", device_identifier ?? "");
                        sql_command.Parameters.AddWithValue("@device_root", device_root ?? "");
                        sql_command.ExecuteNonQuery();
                        // The new ID query takes no parameters, so the insert's bindings are
                        // cleared before it runs.
                        sql_command.Parameters.Clear();
                        sql_command.CommandText = "select last_insert_rowid()";
                        Object o = sql_command.ExecuteScalar();
                        archive_id = Convert.ToInt32(o);
                    }
                }
            }
            catch (Exception err)
            {
                m_LastError = err.Message;
            }
            return archive_id;
        }

    /// <summary>
    /// Loads one archive by ID. If no row matches, Rows[0] throws before the object is created, and
    /// null is returned with m_LastError set. A NULL string column throws after creation, so a
    /// partly filled archive is returned instead.
    /// </summary>
    public Archive GetArchive(int edit_archive_id)
        {
            m_LastError = "";
            Archive archive = null;
            try
            {
                using(DbScope scope = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
                    {
                        cmd.CommandText = "SELECT * FROM Archive WHERE ID = '" + edit_archive_id.ToString() + "'";
                        SqliteDataAdapter adp = new SqliteDataAdapter(cmd);
                        DataSet ds = new DataSet();
                        adp.Fill(ds);
                        DataRow row = ds.Tables[0].Rows[0];
                        archive = new Archive();
                        archive.ID = Convert.ToInt32(row["ID"]);
                        archive.Title = (string)row["Title"];
                        archive.DeviceID = (string)row["DeviceID"];
                        archive.Description = (string)row["Description"];
                        archive.DeviceRoot = (string)row["DeviceRoot"];
                        ds.Dispose();
                        adp.Dispose();
                    }
                }
            }
            catch (Exception err)
            {
                m_LastError = err.Message;
            }
            return archive;
        }

        /// <summary>
        /// Hands out a command on m_SqlCon with no DbScope. The caller owns the command and must
        /// dispose it.
        /// </summary>
        public SqliteCommand GetSqliteCommand()
        {
            return m_SqlCon.CreateCommand();
        }

        /// <summary>
        /// Finds or creates an actor tag by name, then links it to the actor in TaggedActors. It
        /// returns the tag ID, or -1 when creating the tag or inserting the link fails. A failed
        /// link insert also returns -1 even when the tag row exists or was just created. A null
        /// tag_text is used as "".
        /// </summary>
        public int TagActor(int actor_id, string tag_text)
        {
            int actor_tag_id = -1;
            m_LastError = "";
            using(DbScope scope = BeginDbScope())
            {
                using (var cmd = Db.CreateCommand())
                {
                    try
                    {
                        // @name is bound once and serves both the SELECT and the INSERT that may
                        // follow it.
                        cmd.Parameters.AddWithValue("@name", tag_text ?? "");

                        SqliteDataAdapter adp = new SqliteDataAdapter(cmd);
                        DataSet ds = new DataSet();
                        cmd.CommandText = "SELECT ID FROM ActorTags WHERE Name =@name";
                        adp.Fill(ds);
                        // No tag by this name exists yet, so one is added and its new ID is read
                        // back.
                        if (ds.Tables[0].Rows.Count == 0)
                        {
                            // add it
                            try {
                                cmd.CommandText = "INSERT into ActorTags (Name) VALUES (@name)";
                                cmd.ExecuteNonQuery();
                                // Clears @name before the ID query on this shared command.
                                cmd.Parameters.Clear();
                                cmd.CommandText = "select last_insert_rowid()";
                                Object o = cmd.ExecuteScalar();
                                actor_tag_id = Convert.ToInt32(o);
                            }
                            catch (Exception err)
                            {
                                LogString("Failed to add tag to Catalog:" + err.Message);
                                return -1;
                            }
                        }
                        else
                        {
                            // Only the first matching tag is used when several share the name.
                            actor_tag_id = Convert.ToInt32(ds.Tables[0].Rows[0]["ID"]);
                        }
                        ds.Dispose();
                        adp.Dispose();
                    }
                    catch (Exception err)
                    {
                        m_LastError = err.Message;
                    }

                    try
                    {
                        // Clears bindings left from the lookup, since the link insert writes both
                        // IDs into the text.
                        cmd.Parameters.Clear();
                        cmd.CommandText = "INSERT into TaggedActors (ActorID, ActorTagID) VALUES ('" + actor_id.ToString() + "','" + actor_tag_id.ToString() + "')";
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception err)
                    {
                        Console.Write("Error adding actor tag " + err.Message);
                        return -1;
                    }
                    return actor_tag_id;
                }
            }
        }
    }
}
