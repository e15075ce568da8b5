/*
 * Reads and writes video catalog rows in a SQLite database through the shared Db connection and
 * assembles SQL SELECT text for video and scene searches. The data methods open a scope from
 * BeginDbScope and run one or a few commands. On failure most of them store the exception message
 * in the shared m_LastError field and return defaults or partial results instead of throwing. The
 * query builders each return a SELECT string, or an empty string when they have nothing to filter
 * on, and several of them combine sub-queries with INTERSECT. The tag builders share the
 * m_AllVideoTags cache. GetTag or HasChilds must fill that cache before any AddKeywordChilds
 * helper walks it.
 */
using System;
using System.IO;
using System.Data;
using Microsoft.Data.Sqlite;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using VideoCatalogService;

namespace VideoCatalogService
{
    public partial class SQLiteVideoCatalog : VideoCatalog
    {
        /// <summary>
        /// Looks up the front and back cover companion IDs for one video. The result always carries
        /// the requested VideoID. When no usable row is found, or the query fails, both companion
        /// IDs stay at -1.
        /// </summary>
        public CoverImage GetCoverImagesForVideo(long video_id)
        {
            CoverImage cover_image = new CoverImage();
            cover_image.VideoID = video_id;
            // -1 is the value a caller sees when there is no row, more than one row, or an error.
            cover_image.FrontCoverCompanionID = -1;
            cover_image.BackCoverCompanionID = -1;

            try
            {
                // The using declaration keeps this scope alive until the method returns, so it
                // covers the command and the data adapter below.
                using var scope = BeginDbScope();

                using (SqliteCommand cmd = Db.CreateCommand())
                {
                    // m_LastError is cleared only after the scope and command exist. An exception
                    // thrown earlier still reaches the catch below and overwrites the field.
                    m_LastError = "";
                    SqliteDataAdapter dataAdapter = new SqliteDataAdapter(cmd);
                    DataSet dataSet = new DataSet();
                    cmd.CommandText = "SELECT * FROM CoverImages WHERE VideoFileID = '" + video_id.ToString() + "'";
                    dataAdapter.Fill(dataSet);
                    // Exactly one row is required. Zero or duplicate rows for the video leave both
                    // IDs at -1.
                    if (dataSet.Tables[0].Rows.Count == 1)
                    {
                        cover_image.FrontCoverCompanionID = Convert.ToInt64(dataSet.Tables[0].Rows[0]["FrontCoverID"]);
                        // If FrontCoverID converts but this conversion throws, the caller gets the
                        // real front ID, a back ID of -1, and the message in m_LastError.
                        cover_image.BackCoverCompanionID = Convert.ToInt64(dataSet.Tables[0].Rows[0]["BackCoverID"]);

                    }
                    dataSet.Dispose();
                    dataAdapter.Dispose();
                }
            }
            catch (Exception Ex)
            {
                m_LastError = Ex.Message;
            }
            return (cover_image);
        }

        /// <summary>
        /// Stores the pair of cover companion IDs for a video. It returns nothing, so a caller must
        /// read m_LastError to detect a failure.
        /// </summary>
        public void SetCoverImages(long video_file_id, long front_cover_id, long back_cover_id)
        {
            try
            {
                using var scope = BeginDbScope();

                using (SqliteCommand cmd = Db.CreateCommand())
                {
                    m_LastError = "";
                    // With INSERT OR REPLACE, SQLite deletes any existing row that would break a
                    // uniqueness constraint and inserts this one in its place. Calling this again
                    // for the same key therefore overwrites the covers instead of failing.
                    cmd.CommandText = "INSERT OR REPLACE into CoverImages ( VideoFileID, FrontCoverID, BackCoverID)" +
                " VALUES ( '" + video_file_id.ToString() + "','" + front_cover_id.ToString() + "','" +
                back_cover_id.ToString() + "')";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception Ex)
            {
                m_LastError = Ex.Message;
            }
        }

        /// <summary>
        /// Runs MoveVideoImage for every entry that SearchVideos returns for a freshly constructed
        /// VideoQuery, one video at a time. A failure on one video is recorded in m_LastError and
        /// does not stop the loop. Because of that, m_LastError afterwards only reflects the last
        /// video that set it.
        /// </summary>
        public void ConvertMoveVideoData()
        {
            VideoQuery query = new VideoQuery();
            VideoFileEntry[] entries = SearchVideos(query);

            if (entries != null)
            {
                foreach (VideoFileEntry entry in entries)
                {
                    MoveVideoImage(entry.ID);
                }
            }

        }

        /// <summary>
        /// Copies the Image blob of one VideoFile row into SetVideoFileImage and then clears the
        /// column. m_LastError is not reset before the read, so an earlier message can survive if
        /// every step here succeeds.
        /// </summary>
        void MoveVideoImage(long video_id)
        {
            byte[] video_image_bytes = null;
            try
            {
                using var scope = BeginDbScope();

                using (SqliteCommand cmd = Db.CreateCommand())
                {
                    SqliteDataAdapter dataAdapter = new SqliteDataAdapter(cmd);
                    DataSet dataSet = new DataSet();
                    cmd.CommandText = "SELECT Image FROM VideoFile WHERE ID ='" + video_id.ToString() + "'";
                    dataAdapter.Fill(dataSet);
                    // A NULL Image column comes back as DBNull, and the byte[] cast then throws.
                    // The outer catch records that, and nothing is moved or cleared for this
                    // video.
                    if (dataSet.Tables[0].Rows.Count > 0)
                        video_image_bytes = (byte[])dataSet.Tables[0].Rows[0]["Image"];
                    dataSet.Dispose();
                    dataAdapter.Dispose();

                    // The image is handed to SetVideoFileImage before the column is cleared. If
                    // that call throws, the outer catch skips the UPDATE, so the blob stays in the
                    // database rather than being lost.
                    if (video_image_bytes != null)
                    {
                        SetVideoFileImage(video_id, video_image_bytes);

                        using (SqliteCommand cmd2 = Db.CreateCommand())
                        {
                            m_LastError = "";
                            // This inner try keeps a failed UPDATE from reaching the outer
                            // handler. The copy already made by SetVideoFileImage is left in place
                            // either way.
                            try
                            {
                                // Clear the image field in preperation for deletion
                                cmd2.CommandText = "UPDATE VideoFile SET Image = @photo WHERE ID = '" + video_id.ToString() + "'";
                                // Binding DBNull.Value through a parameter writes SQL NULL into
                                // the column rather than any text value.
                                cmd2.Parameters.AddWithValue("@photo", DBNull.Value);
                                cmd2.ExecuteNonQuery();
                                cmd2.Parameters.Clear();

                            }
                            catch (Exception Ex)
                            {
                                m_LastError = Ex.Message;
                            }

                        }
                    }
                }
                // If the image has been moved to cache then clean out the DB image
            }
            catch (Exception Ex)
            {
                m_LastError = Ex.Message;
            }
        }

        /// <summary>
        /// Returns the VideoImage blob from VideoFileMeta for the video. It returns null when there
        /// is no row. It also returns null when the value is NULL, because the cast throws and the
        /// message lands in m_LastError.
        /// </summary>
        public byte[] GetVideoImage(long video_id)
        {
            byte[] video_image_bytes = null;
            try
            {
                using var scope = BeginDbScope();

                using (SqliteCommand cmd = Db.CreateCommand())
                {
                    SqliteDataAdapter dataAdapter = new SqliteDataAdapter(cmd);
                    DataSet dataSet = new DataSet();
                    cmd.CommandText = "SELECT VideoImage FROM VideoFileMeta WHERE VideoFileID ='" + video_id.ToString() + "'";
                    dataAdapter.Fill(dataSet);
                    // Only the first row is read, even if several rows share the VideoFileID.
                    if (dataSet.Tables[0].Rows.Count > 0)
                        video_image_bytes = (byte[])dataSet.Tables[0].Rows[0]["VideoImage"];
                    dataSet.Dispose();
                    dataAdapter.Dispose();

                }
            }
            catch (Exception Ex)
            {
                m_LastError = Ex.Message;
            }
            return (video_image_bytes);
        }

        /// <summary>
        /// Get the data for a specific video entry
        /// </summary>
        /// <param name="video_id">Video File ID</param>
        /// <returns>VideoFileEntry</returns>
        public VideoFileEntry GetVideoFileEntry(long video_id)
        {
            // m_LastError is cleared before anything else, so after the call it reflects only this
            // lookup.
            m_LastError = "";
            // The returned entry is never null. When the ID is not found it is a default
            // VideoFileEntry, with ID left at its default instead of set to video_id.
            VideoFileEntry found_video = new VideoFileEntry();
            try
            {
                using var scope = BeginDbScope();

                using (SqliteCommand cmd = Db.CreateCommand())
                {
                    SqliteDataAdapter dataAdapter = new SqliteDataAdapter(cmd);
                    DataSet dataSet = new DataSet();
                    cmd.CommandText = "SELECT VideoFile.Title, VideoFile.ID, VideoFile.FilePath, VideoFile.FileSize, VideoFile.Rating, VideoFile.Genre, VideoFile.LengthSeconds, VideoFile.Link, VideoFile.IndexTime, VideoFile.Description, VideoFile.SHA256, VideoFile.ServerPath, VideoFile.Encrypted, VideoFile.IV, VideoFile.Color  FROM VideoFile WHERE ID ='" + video_id.ToString() + "'";
                    dataAdapter.Fill(dataSet);

                    if (dataSet.Tables[0].Rows.Count > 0)
                    {
                        // ID is filled in only inside this branch, so a caller can tell a miss by
                        // comparing the returned ID with the requested one.
                        found_video.ID = video_id;
                        found_video.LengthSeconds = Convert.ToDouble(dataSet.Tables[0].Rows[0]["LengthSeconds"]);
                        // These four text columns are cast directly to string, so a NULL in any of
                        // them throws. The fields assigned before the failing one stay set, and
                        // the message is stored in m_LastError.
                        found_video.Title = UnescapeQuotes((string)dataSet.Tables[0].Rows[0]["Title"]);
                        found_video.Description = UnescapeQuotes((string)dataSet.Tables[0].Rows[0]["Description"]);
                        found_video.Link = UnescapeQuotes((string)dataSet.Tables[0].Rows[0]["Link"]);
                        found_video.FilePath = UnescapeQuotes((string)dataSet.Tables[0].Rows[0]["FilePath"]);

                        // FileSize goes through ToUInt64 before the cast to long. A negative
                        // stored value therefore throws OverflowException instead of coming back
                        // negative. NULL maps to 0.
                        if (dataSet.Tables[0].Rows[0]["FileSize"] is DBNull)
                            found_video.FileSize = 0;
                        else
                            found_video.FileSize = (long)Convert.ToUInt64(dataSet.Tables[0].Rows[0]["FileSize"]);

                        found_video.Genre = Convert.ToInt32(dataSet.Tables[0].Rows[0]["Genre"]);
                        found_video.Rating = Convert.ToInt32(dataSet.Tables[0].Rows[0]["Rating"]);

                        // IndexTime has no DBNull check, and Convert.ToDateTime throws on DBNull.
                        // That ends the fill with the later fields left at their defaults.
                        found_video.IndexTime = Convert.ToDateTime(dataSet.Tables[0].Rows[0]["IndexTime"]);


                        if (dataSet.Tables[0].Rows[0]["SHA256"] is DBNull)
                            found_video.SHA256 = "";
                        else
                            found_video.SHA256 = (string)dataSet.Tables[0].Rows[0]["SHA256"];

                        if (dataSet.Tables[0].Rows[0]["ServerPath"] is DBNull)
                            found_video.ServerPath = "";
                        else
                            found_video.ServerPath = (string)dataSet.Tables[0].Rows[0]["ServerPath"];

                        if (dataSet.Tables[0].Rows[0]["Encrypted"] is DBNull)
                            found_video.Encrypted = "";
                        else
                            found_video.Encrypted = (string)dataSet.Tables[0].Rows[0]["Encrypted"];

                        // IV is stored as Base64 text and decoded to bytes here. NULL gives a null
                        // array, and malformed text throws FormatException into the catch.
                        if (dataSet.Tables[0].Rows[0]["IV"] is DBNull)
                            found_video.IV = null;
                        else
                            found_video.IV = Convert.FromBase64String((string)dataSet.Tables[0].Rows[0]["IV"]);

                        // A NULL Color maps to the fixed default 0xFFFFFF. ReadVideoEntryRows uses
                        // the same default.
                        if (dataSet.Tables[0].Rows[0]["Color"] is DBNull)
                            found_video.Color = 0xFFFFFF;
                        else
                            found_video.Color = Convert.ToUInt32(dataSet.Tables[0].Rows[0]["Color"]);

                    }
                    dataSet.Dispose();
                    dataAdapter.Dispose();
                }
            }
            catch (Exception Ex)
            {
                m_LastError = Ex.Message;
            }
            return (found_video);
        }
        /// <summary>
        /// Returns every Genre row ordered by ID as VideoGenre objects. On an error it returns the
        /// genres read so far, possibly none, and never null.
        /// </summary>
        public VideoGenre[] GetGenres()
        {
            Collection<VideoGenre> video_genres = new Collection<VideoGenre>();

            try
            {
                using var scope = BeginDbScope();
                using (SqliteCommand cmd = Db.CreateCommand())
                {
                    SqliteDataAdapter dataAdapter = new SqliteDataAdapter(cmd);
                    DataSet dataSet = new DataSet();
                    cmd.CommandText = "SELECT * FROM Genre Order By ID";
                    dataAdapter.Fill(dataSet);

                    foreach (DataRow row in dataSet.Tables[0].Rows)
                    {
                        VideoGenre genre = new VideoGenre();
                        genre.ID = Convert.ToInt32(row["ID"]);
                        // Title is cast directly, so a NULL title throws and stops the loop at
                        // that row.
                        genre.Title = (string)row["Title"];
                        video_genres.Add(genre);
                    }
                    dataSet.Dispose();
                    dataAdapter.Dispose();

                }
            }
            catch (Exception Ex)
            {
                m_LastError = Ex.Message;
            }
            return video_genres.ToArray();
        }

        /// <summary>
        /// Changes the title of every Genre row whose title equals from. No matching row is not an
        /// error, and m_LastError is not cleared first.
        /// </summary>
        public void RenameGenre(string from,string to)
        {
            try
            {
                using var scope = BeginDbScope();
                using (SqliteCommand cmd = Db.CreateCommand())
                {
                    // Both values are passed through EscapeQuotes because they are placed between
                    // single quotes in the SQL text.
                    cmd.CommandText = "UPDATE Genre SET Title='" + EscapeQuotes(to) + "' WHERE Title='" + EscapeQuotes(from) + "'";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception Ex)
            {
                m_LastError = Ex.Message;
            }
        }

        /// <summary>
        /// Picks up to max_visible_wall_items VideoFile rows in random order and returns them keyed
        /// by ID. Errors go to LogString, not m_LastError, and yield an empty dictionary or
        /// whatever was already returned.
        /// </summary>
        public Dictionary<Int64, VideoFileEntry> GetRandomVideoFileEntries(int max_visible_wall_items)
        {
            Dictionary<Int64, VideoFileEntry> found_videos = new Dictionary<Int64, VideoFileEntry>();
            try
            {
                using var scope = BeginDbScope();
                using (SqliteCommand cmd = Db.CreateCommand())
                {
                    // The column list must contain every column that ReadVideoEntryRows reads,
                    // because a missing column makes the reader indexer throw. With a limit of 5,
                    // at most five distinct random rows come back.
                    cmd.CommandText = "SELECT VideoFile.Title, VideoFile.ID, VideoFile.FilePath, VideoFile.FileSize, VideoFile.Rating, VideoFile.Genre, VideoFile.LengthSeconds, VideoFile.IndexTime, VideoFile.Link, VideoFile.Color FROM VideoFile ORDER BY RANDOM() LIMIT " + max_visible_wall_items.ToString();
                    var reader = cmd.ExecuteReader();
                    found_videos = ReadVideoEntryRows(reader);
                }
            }
            catch (Exception ex)
            {
                LogString("fill failed:" + ex.Message);
            }
            return found_videos;
        }

        /// <summary>
        /// Turns each reader row into a VideoFileEntry and keys it by ID. Only ID, FilePath, Title,
        /// FileSize, LengthSeconds, Link, IndexTime, Rating and Color are filled in. Description,
        /// SHA256 and the other fields keep their defaults.
        /// </summary>
        private Dictionary<Int64, VideoFileEntry> ReadVideoEntryRows(SqliteDataReader reader)
        {
            Dictionary<Int64, VideoFileEntry> videos = new Dictionary<Int64, VideoFileEntry>();

            while (reader.Read())
            {
                VideoFileEntry video_entry = new VideoFileEntry();
                video_entry.ID = Convert.ToInt64(reader["ID"]);
                // The as cast turns a NULL text column into a null string instead of throwing. The
                // numeric and date conversions below have no such guard.
                video_entry.FilePath = reader["FilePath"] as string;
                video_entry.Title = reader["Title"] as string;
                // A NULL FileSize leaves the property at its default rather than setting 0
                // explicitly.
                if (!(reader["FileSize"] is DBNull))
                    video_entry.FileSize = Convert.ToInt64(reader["FileSize"]);
                video_entry.LengthSeconds = Convert.ToDouble(reader["LengthSeconds"]);
                video_entry.Link = reader["Link"] as string;
                video_entry.IndexTime = Convert.ToDateTime(reader["IndexTime"]);
                video_entry.Rating = Convert.ToInt32(reader["Rating"]);

                if (reader["Color"] is DBNull) video_entry.Color = 0xFFFFFF; else video_entry.Color = Convert.ToUInt32(reader["Color"]);

                // Dictionary.Add throws on a repeated ID, so the query must not return the same
                // video twice.
                videos.Add(video_entry.ID, video_entry);
            }

            return(videos);

        }

        /// <summary>
        /// Removes an archive and then its video links, reusing one command with new text. If the
        /// first DELETE throws, the second never runs.
        /// </summary>
        public void DeleteArchive(int archive_id)
        {
            try
            {
                using var scope = BeginDbScope();
                using (SqliteCommand cmd = Db.CreateCommand())
                {
                    cmd.CommandText = "DELETE from Archive WHERE ID = '" + archive_id.ToString() + "'";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "DELETE FROM ArchivedVideo WHERE ArchiveID ='" + archive_id.ToString() + "'";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception Ex)
            {
                m_LastError = Ex.Message;
            }
        }

        /// <summary>
        /// Records that a video belongs to an archive and stamps it with the database's current
        /// time. m_LastError is cleared first, so it holds only this call's error.
        /// </summary>
        public void ArchiveVideo(long video_id, int archive_id)
        {
            m_LastError = "";
            try
            {
                using var scope = BeginDbScope();
                using (SqliteCommand cmd = Db.CreateCommand())
                {
                    cmd.CommandText = "INSERT into ArchivedVideo(ArchiveID, VideoFileID, ArchiveTime) " +
                        "VALUES ('" + archive_id.ToString() + "','" + video_id.ToString() + "',datetime())";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception Ex)
            {
                m_LastError = Ex.Message;
            }
        }
        /// <summary>
        /// Return a list of all archives a given video is in
        /// </summary>
        /// <param name="video_id"></param>
        /// <returns>list of archive IDs</returns>
        /// 
        public int[] GetArchivesForVideo(long video_id)
        {
            // m_LastError is cleared at the start, so a caller can check it after the call.
            m_LastError = "";
            Collection<int> archive_ids = new Collection<int>();
            try
            {
                using var scope = BeginDbScope();

                using (SqliteCommand cmd = Db.CreateCommand())
                {
                    // Because these are inner joins through Archive, a link whose archive row no
                    // longer exists drops out of the result.
                    string sub_query = "SELECT ArchiveID FROM VideoFile " +
                                       "JOIN ArchivedVideo ON videofile.id = VideoFileID " +
                                       "JOIN Archive ON ArchiveID = Archive.ID " +
                                       "WHERE ";

                    sub_query += "VideoFile.ID = '" + video_id.ToString() + "' ";

                    cmd.CommandText = sub_query;
                    SqliteDataAdapter dataAdapter = new SqliteDataAdapter(cmd);
                    DataSet dataSet = new DataSet();
                    dataAdapter.Fill(dataSet);

                    foreach (DataRow row in dataSet.Tables[0].Rows)
                    {
                        int archive_id = Convert.ToInt32(row["ArchiveID"]);

                        if (archive_id >= 0) // No 'virtual' archive is associated with files
                        {
                            archive_ids.Add(archive_id);
                        }
                    }
                    dataSet.Dispose();
                    dataAdapter.Dispose();

                }
            }
            catch (Exception Ex)
            {
                m_LastError = Ex.Message;
            }
            return archive_ids.ToArray();
        }

        /// <summary>
        /// Builds a LIKE clause with surrounding spaces. Text wrapped in square brackets is matched
        /// without added wildcards, so "[abc]" becomes LIKE 'abc'. Any other text is wrapped in
        /// percent signs, so "abc" becomes LIKE '%abc%'. The input "[]" gives LIKE ''.
        /// </summary>
        string MakeLikeSubstring(string in_string)
        {
            if (!string.IsNullOrEmpty(in_string))
            {
                // A single "[" is not treated as bracketed, because its first and last characters
                // are the same '[' and the ']' test fails.
                if (in_string[0] == '[' && in_string[in_string.Length-1] == ']')
                {
                    return (" LIKE '" + EscapeQuotes(in_string.Substring(1,in_string.Length-2)) + "' ");
                }
            }
            return (" LIKE '%" + EscapeQuotes(in_string) + "%' ");
        }
        /// <summary>
        /// HandlevideoProperty Search String
        /// </summary>
        /// <param name="video_property_name"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        string BuildVideoPropertySearchString(string video_property_name, string description)
        {
            // Builds the condition for one text column, with no leading keyword. For Title and
            // "red car" it yields Title LIKE '%red%' AND Title LIKE '%car%'. For "\"red car\"" it
            // yields Title LIKE '%red car%'.
            string query_string = "";
            // description must not be null, since Trim is called on it directly. Callers in this
            // class check IsNullOrEmpty first.
            description = description.Trim();

            if (description.Length > 0)
            {
                // Quoted input keeps its inner spaces and becomes one phrase match instead of
                // being split into words.
                if (description[0] == '"' && description[description.Length-1] == '"' && description.Length >= 2)
                {
                    // Strip off outer quotes
                    string search_string = description.Substring(1, description.Length-2);
                    query_string += "VideoFile." + video_property_name + MakeLikeSubstring(search_string);
                }
                else
                {
                    // Split(' ') keeps empty parts, so two spaces in a row add a LIKE '%%' term.
                    // That term matches any non-NULL value.
                    string[] sub_titles = description.Split(' ');

                    if (sub_titles.Length == 1)
                    {
                        // search for exact match
                        query_string += "VideoFile." + video_property_name + MakeLikeSubstring(description); ;
                    }
                    else
                    {
                        string and_string = "";

                        foreach (string sub_title in sub_titles)
                        {
                            query_string += and_string;
                            query_string += "VideoFile." + video_property_name + MakeLikeSubstring(sub_title); ;
                            and_string = " AND ";
                        }
                    }
                }
            }
            return query_string;
        }

        /// <summary>
        /// Property search
        /// </summary>
        /// <param name="video_query"></param>
        /// <returns></returns>
        string MakePropertySearchString(VideoQuery video_query)
        {
            // Combines the text, genre and rating filters into one SELECT over VideoFile, or
            // returns an empty string when none of them is set. Each multi-word text clause uses
            // AND inside an OR chain. Because SQL gives AND precedence over OR, Title a and b OR
            // Description c means (a and b) or c.
            string query_string = "";

            if (video_query != null)
            {
                if (video_query.Properties != null)
                {
                    string where_string = "";
                    if (!string.IsNullOrEmpty(video_query.Properties.Title))
                    {
                        where_string += BuildVideoPropertySearchString("Title", video_query.Properties.Title);
                    }
                    if (!string.IsNullOrEmpty(video_query.Properties.Description))
                    {
                        // The text fields are joined with OR while Genre and Rating are joined
                        // with AND; the text clauses are bracketed so the genre and rating tests
                        // apply to all of them.
                        if (where_string != "")
                            where_string += "OR ";
                        where_string += BuildVideoPropertySearchString("Description", video_query.Properties.Description);
                    }
                    if (!string.IsNullOrEmpty(video_query.Properties.Link))
                    {
                        if (where_string != "")
                            where_string += "OR ";
                        where_string += BuildVideoPropertySearchString("Link", video_query.Properties.Link);
                    }
                    if (!string.IsNullOrEmpty(video_query.Properties.FilePath))
                    {
                        if (where_string != "")
                            where_string += "OR ";
                        where_string += BuildVideoPropertySearchString("FilePath", video_query.Properties.FilePath);
                    }

                    if (where_string != "")
                        where_string = "(" + where_string + ") ";

                    if (video_query.Properties.Genre > 0)
                    {
                        if (where_string != "")
                            where_string += "AND ";
                        // The stored genre is one above the query's value, so Genre 3 filters on
                        // '4'. Genre 0 or below applies no genre filter.
                        where_string += "VideoFile.Genre = '" + (video_query.Properties.Genre + 1).ToString() + "' ";
                    }

                    // Rating 0 means no rating filter, and -1 is the way to ask for rating 0
                    // itself.
                    if (video_query.Properties.Rating != 0)
                    {
                        int rating = video_query.Properties.Rating;
                        if (rating == -1)
                            rating = 0;
                        if (where_string != "")
                            where_string += "AND ";
                        // With Rating 3 and RatingCompare ">=", this adds VideoFile.Rating >='3'.
                        where_string += "VideoFile.Rating " +
                            RatingCompareOperator(video_query.Properties.RatingCompare) +
                            "'" + rating.ToString() + "' ";
                    }

                    if (where_string != "")
                    {
                        query_string = "SELECT VideoFile.* FROM VideoFile ";
                        query_string += " WHERE ";
                        query_string += where_string;
                    }
                }
            }

            return query_string;
        }

        /// <summary>
        /// Allows only the listed comparison operators through, after trimming. Null, empty or any
        /// other text falls back to "=", so arbitrary text never reaches the SQL.
        /// </summary>
        private static string RatingCompareOperator(string compare)
        {
            string op = compare?.Trim();
            switch (op)
            {
                case "=":
                case "==":
                case "<":
                case "<=":
                case ">":
                case ">=":
                case "!=":
                case "<>":
                    return op;
                default:
                    return "=";
            }
        }

        /// <summary>
        ///  Return the loaded Tag for the given TagName;
        /// </summary>
        /// <param name="tag_name"></param>
        /// <returns></returns>
        /// 
        Tag GetTag(string tag_name)
        {
            // Loads the tag list on first use and caches it in m_AllVideoTags. If GetAllVideoTags
            // returns null, nothing is cached and the next call tries again.
            Tag[] all_video_tags = m_AllVideoTags;
            if (all_video_tags == null)
            {
                all_video_tags = GetAllVideoTags();
                m_AllVideoTags = all_video_tags;
                if (all_video_tags == null)
                {
                    return null;
                }
            }
            foreach (Tag tag in all_video_tags)
            {
                // Passing false to string.Compare makes this comparison case-sensitive, so
                // "Sports" does not find a tag named "sports". The first matching tag wins.
                if (string.Compare(tag.Name, tag_name, false) == 0)
                    return tag;
            }
            return null;
        }

        /// <summary>
        /// Return true if the specified tag has child tags
        /// </summary>
        /// <param name="TagID">Tag Primary Key</param>
        /// <returns></returns>

        bool HasChilds(Int32 TagID)
        {
            // Loads the tag cache in the same way as GetTag, then reports whether any tag names
            // TagID as its parent. It returns false when the cache cannot be loaded.
            Tag[] all_video_tags = m_AllVideoTags;
            if (all_video_tags == null)
            {
                all_video_tags = GetAllVideoTags();
                m_AllVideoTags = all_video_tags;
                if (all_video_tags == null)
                    return false;
            }

            foreach (Tag child_tag in all_video_tags)
            {
                if (TagID == child_tag.TagParentID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Appends the names of every descendant of parent_tag to new_query.IncludeKeywords, which
        /// changes the caller's query object. m_AllVideoTags must already be loaded, because the
        /// loop does not check it for null.
        /// </summary>
        void AddKeywordChildsToIncludeQuery(VideoQuery new_query, Tag parent_tag, int depth)
        {
            // The depth limit stops runaway recursion through a tag tree that loops back on
            // itself.
            if (depth > 100)
                return;
           
                foreach (Tag child_tag in m_AllVideoTags)
                {
                    // scoop up all the child tags and add to the include
                    if (child_tag.TagParentID == parent_tag.TagID)
                    {
                        // ++depth changes the local variable, so each further matching sibling is
                        // also visited at a higher depth. The limit of 100 therefore counts
                        // siblings as well as levels. Descendants are appended before the child
                        // itself, so for A, B, C nested in order, expanding A adds C and then B.
                        AddKeywordChildsToIncludeQuery(new_query, child_tag, ++depth);

                        //add the child tag
                        string[] include_array = new string[new_query.IncludeKeywords.Length + 1];
                        // The array is copied into one a slot larger for every name added, because
                        // string arrays cannot grow in place.
                        int ii = 0;
                        for (ii = 0; ii < new_query.IncludeKeywords.Length; ii++)
                            include_array[ii] = new_query.IncludeKeywords[ii];
                        include_array[ii] = child_tag.Name;
                        new_query.IncludeKeywords = include_array;

                    }

                }
 
        }


        /// <summary>
        /// Same descendant walk as AddKeywordChildsToIncludeQuery, appending to a SceneQuery's
        /// IncludeKeywords. It has the same requirement that m_AllVideoTags is already loaded.
        /// </summary>
        void AddKeywordChildsToSceneQuery(SceneQuery new_query, Tag parent_tag, int depth)
        {
            if (depth > 100)
                return;

            foreach (Tag child_tag in m_AllVideoTags)
            {
                // scoop up all the child tags and add to the include
                if (child_tag.TagParentID == parent_tag.TagID)
                {
                    AddKeywordChildsToSceneQuery(new_query, child_tag, ++depth);

                    //add the child tag
                    string[] include_array = new string[new_query.IncludeKeywords.Length + 1];
                    int ii = 0;
                    for (ii = 0; ii < new_query.IncludeKeywords.Length; ii++)
                        include_array[ii] = new_query.IncludeKeywords[ii];
                    include_array[ii] = child_tag.Name;
                    new_query.IncludeKeywords = include_array;
                }

            }
        }


        /// <summary>
        /// Adds every descendant Tag of parent_tag to TagList, with deeper tags first. The parent
        /// itself is not added. Callers add it themselves when it is wanted.
        /// </summary>
        void AddKeywordChildsToList(List<Tag> TagList, Tag parent_tag, int depth)
        {
            if(depth > 100)
                return;
                foreach (Tag child_tag in m_AllVideoTags)
                {
                    // scoop up all the child tags and add to the include
                    if (child_tag.TagParentID == parent_tag.TagID)
                    {
                        AddKeywordChildsToList(TagList, child_tag, ++depth);

                        TagList.Add(child_tag);
                    }
                }
     
        }

        /// <summary>
        /// Make the tag search of video that have the specified tags
        /// </summary>
        /// <param name="video_query"></param>
        /// <returns></returns>
        /// 

        string MakeIncludeTagString(VideoQuery video_query)
        {
            // Builds the include-tag query for a VideoQuery. A multi-keyword AND request is handed
            // to MakeIncludeTagAndString. Otherwise the result matches videos carrying any of the
            // keywords or any of their descendant tags. The caller's query object is changed along
            // the way.
            string query_string = "";

            if(video_query != null)
            {
                if (video_query.IncludeKeywords != null)
                {
                    if (video_query.IsIncludeKeywordsAND)
                    {
                        if (video_query.IncludeKeywords.Length == 1)
                        {
                            // An AND over one keyword is the same as an OR. The flag is cleared on
                            // the caller's object, and the code then takes the OR path.
                            video_query.IsIncludeKeywordsAND = false;
                        }
                        else
                        {
                            return (MakeIncludeTagAndString(video_query));
                        }
                    }

                    // foreach evaluates IncludeKeywords once, so this loop walks the original
                    // keywords even as the property is replaced with longer arrays. The names it
                    // appends are not walked again here, but the recursion inside the call already
                    // covers their descendants.
                    foreach(string include_keyword in video_query.IncludeKeywords)
                    {
                        Tag tag = GetTag(include_keyword);
                        if (tag != null)
                            AddKeywordChildsToIncludeQuery(video_query, tag, 1);
                    }
                    

                    string tag_names = "";
                    string comma = "";
                    foreach (string include_keyword in video_query.IncludeKeywords)
                    {
                        tag_names += comma;
                        // Keywords that match no tag are still listed. They simply match no rows.
                        tag_names += "'" + EscapeQuotes(include_keyword) + "' ";
                        comma = ",";
                    }
                    if (tag_names != "")
                    {
                        query_string = "SELECT VideoFile.* FROM VideoFile JOIN TaggedVideos ON VideoFile.ID = taggedvideos.VideoFileID JOIN Tags ON taggedvideos.TagID = Tags.ID ";
                        query_string += "WHERE Tags.Name IN (";
                        query_string += tag_names;
                        query_string += ")";
                        // GROUP BY VideoFile.ID collapses the one row per matching tag into one
                        // row per video.
                        if (video_query.IsIncludeKeywordsAND)
                            query_string += " GROUP BY VideoFile.ID HAVING Count(*) = " + video_query.IncludeKeywords.Count().ToString();
                        else
                            query_string += " GROUP BY VideoFile.ID";
                    }
                }
            }
            return query_string;
        }

        /// <param name="is_and_Search">
        /// true : 'AND' search where you Two and tags and it will return the intersection of videos that have the two tags
        /// false : 'OR' search wher you type in two tags and it will return the union of videos that have just one of the tags
        /// </param>
        /// <returns></returns>
        string MakeTagSearchString(List<Tag> Tags, bool is_and_search)
        {
            // Builds one tag query over VideoFile. For OR it returns videos with any of the listed
            // tags. For AND with tags x and y, a video tagged with both has two joined rows and
            // passes HAVING Count(*) = 2, while one tagged only x has one row and is dropped. An
            // empty list returns an empty string.
            string query_string = "";

            // Make a comma delimited string
            string tag_names = "";
            string comma = "";
            foreach (Tag tag in Tags)
            {
                tag_names += comma;
                tag_names += "'" + EscapeQuotes(tag.Name) + "' ";
                comma = ",";
            }
            if (tag_names != "")
            {
                query_string = "SELECT VideoFile.* FROM VideoFile JOIN TaggedVideos ON VideoFile.ID = taggedvideos.VideoFileID JOIN Tags ON taggedvideos.TagID = Tags.ID ";
                query_string += "WHERE Tags.Name IN (";
                query_string += tag_names;
                query_string += ")";
                // The count test assumes each video and tag pair appears only once in TaggedVideos
                // and that no tag is listed twice, since either would change the row count.
                if (is_and_search)
                    query_string += " GROUP BY VideoFile.ID HAVING Count(*) = " + Tags.Count().ToString();
                else
                    query_string += " GROUP BY VideoFile.ID";
            }
            return query_string;
        }

        /// <summary>
        /// Works like MakeTagSearchString, but over thumbnails through TaggedThumbnails. It groups
        /// by ThumbnailID, so AND requires every listed tag on the same thumbnail.
        /// </summary>
        string MakeSceneTagSearchString(List<Tag> Tags, bool is_and_search)
        {
            string query_string = "";

            // Make a comma delimited string
            string tag_names = "";
            string comma = "";
            foreach (Tag tag in Tags)
            {
                tag_names += comma;
                tag_names += "'" + EscapeQuotes(tag.Name) + "' ";
                comma = ",";
            }
            if (tag_names != "")
            {
                query_string = "SELECT Thumbnail.* FROM TaggedThumbnails JOIN Tags ON TaggedThumbnails.TagID = Tags.ID " +
                    "JOIN Thumbnail ON TaggedThumbnails.ThumbnailID = Thumbnail.ID ";
                query_string += "WHERE Tags.Name IN (";
                query_string += tag_names;
                query_string += ")";
                if (is_and_search)
                    query_string += " GROUP BY TaggedThumbnails.ThumbnailID HAVING Count(*) = " + Tags.Count().ToString();
                else
                    query_string += " GROUP BY TaggedThumbnails.ThumbnailID";
            }
            return query_string;
        }

        /// <summary>
        /// Builds an AND tag search in which a tag with children counts as matched by itself or any
        /// descendant. For "Sports", with children Soccer and Tennis, and a leaf "Outdoor", the
        /// result is an OR query on Sports, Soccer and Tennis, INTERSECT an AND query on Outdoor.
        /// Every part selects VideoFile.*, which INTERSECT needs. An empty keyword list returns an
        /// empty string.
        /// </summary>
        string MakeIncludeTagAndString(VideoQuery video_query)
        {
            string query_string = "";
            List<Tag> AndTags = new List<Tag>();

            foreach (string include_keyword in video_query.IncludeKeywords)
            {
                Tag tag = GetTag(include_keyword);
                if (tag != null)
                {
                    if (HasChilds(tag.TagID))
                    {
                        // Since this tag has childs we will do the 'AND' search as a seperate query and call
                        // INTERSECT between the results

                        List<Tag> OrTags = new List<Tag>();
                        OrTags.Add(tag);
                        AddKeywordChildsToList(OrTags, tag, 1);

                        string sub_query = MakeTagSearchString(OrTags, false);
                        if (query_string != "")
                        {
                            query_string += " INTERSECT ";
                        }

                        query_string += sub_query;
                    }
                    else
                    {
                        // save for the last query
                        AndTags.Add(tag);
                    }
                }
                else
                {
                    // One unknown keyword makes the whole AND impossible, so a query that returns
                    // no rows is returned immediately.
                    return "SELECT VideoFile.* FROM VideoFile WHERE 1 = 0";
                }
            }

            // Do the final 'AND' query on all tags we have.
            if (AndTags.Count > 0)
            {
                // All leaf tags go into a single HAVING Count query, which is run last.
                if (query_string != "")
                    query_string += " INTERSECT ";
                query_string += MakeTagSearchString(AndTags, true);
            }
            return query_string;
        }

        /// <summary>
        /// Scene version of MakeIncludeTagAndString, built with MakeSceneTagSearchString over
        /// Thumbnail rows. An unknown keyword likewise returns a query that matches no thumbnail.
        /// </summary>
        string MakeIncludeSceneTagAndString(SceneQuery scene_query)
        {
            string query_string = "";
            List<Tag> AndTags = new List<Tag>();

            foreach (string include_keyword in scene_query.IncludeKeywords)
            {
                Tag tag = GetTag(include_keyword);
                if (tag != null)
                {
                    if (HasChilds(tag.TagID))
                    {
                        // Since this tag has childs we will do the 'AND' search as a seperate query and call
                        // INTERSECT between the results

                        List<Tag> OrTags = new List<Tag>();
                        OrTags.Add(tag);
                        AddKeywordChildsToList(OrTags, tag, 1);

                        string sub_query = MakeSceneTagSearchString(OrTags, false);
                        if (query_string != "")
                        {
                            query_string += " INTERSECT ";
                        }

                        query_string += sub_query;
                    }
                    else
                    {
                        // save for the last query
                        AndTags.Add(tag);
                    }
                }
                else
                {
                    return "SELECT Thumbnail.* FROM Thumbnail WHERE 1 = 0";
                }
            }

            // Do the final 'AND' query on all tags we have.
            if (AndTags.Count > 0)
            {
                if (query_string != "")
                    query_string += " INTERSECT ";
                query_string += MakeSceneTagSearchString(AndTags, true);
            }
            return query_string;
        }

        /// <summary>
        /// Builds a query on VideoFileProperty rows. An item without a Property name matches on the
        /// value alone. An item with a name matches that property and either a LIKE on the value
        /// or, for QueryType.BETWEEN, the range from Value to Value2. IncludeExtendedProperties
        /// being null or empty gives an empty string.
        /// </summary>
        string MakeIncludeExtendedProperties(VideoQuery video_query)
        {
            string query_string = "";
            if (video_query.IncludeExtendedProperties != null)
            {
                string where_line = "";
                string and_string = "";
                foreach (ExtendedVideoQuery include_item in video_query.IncludeExtendedProperties)
                {
                    where_line += and_string;
                    if (include_item.Property == null)
                    {
                        where_line += " VideoFileProperty.Value" + MakeLikeSubstring(include_item.Value);
                    }
                    else
                    {
                        where_line += "VideoFileProperty.Property='" + EscapeQuotes(include_item.Property) + "' ";
                        where_line += " AND VideoFileProperty.Value ";
                        if (include_item.QueryOperator == QueryType.BETWEEN)
                        {
                            where_line += " BETWEEN '" + EscapeQuotes(include_item.Value) + "' AND '" + EscapeQuotes(include_item.Value2) + "'";
                        }
                        else
                        {
                            where_line += MakeLikeSubstring(include_item.Value);
                        }
                    }
                    // Items are joined with OR. Since AND binds tighter in SQL, each property and
                    // value pair stays together, for example P='a' AND V LIKE x OR P='b' AND V
                    // LIKE y.
                    and_string = " OR ";
                }
                if (where_line != "")
                {
                    query_string = "SELECT VideoFile.* FROM VideoFile JOIN VideoFileProperty ON VideoFile.ID = VideoFileProperty.VideoFileID ";
                    query_string = query_string + "WHERE " + where_line;
                    // In AND mode, a video must have one matching property row per item. With two
                    // items, a video matching both has two rows and passes Count(*) = 2.
                    if (video_query.IsIncludeExtendedPropertiesAND)
                        query_string = query_string + " GROUP BY VideoFile.ID HAVING Count(*) = " + video_query.IncludeExtendedProperties.Count().ToString();
                    else
                        query_string += " GROUP BY VideoFile.ID";
                }
            }

            return query_string;
        }

        /// <summary>
        /// Thumbnail version of MakeIncludeExtendedProperties, reading ThumbnailProperty rows and
        /// grouping by Thumbnail.ID with the same OR and AND rules.
        /// </summary>
        string MakeIncludeExtendedThumbnailProperties(SceneQuery scene_query)
        {
            string query_string = "";
            if (scene_query.IncludeExtendedProperties != null)
            {
                string where_line = "";
                string and_string = "";
                foreach (ExtendedVideoQuery include_item in scene_query.IncludeExtendedProperties)
                {
                    where_line += and_string;
                    if (include_item.Property == null)
                    {
                        where_line += " ThumbnailProperty.Value " + MakeLikeSubstring(include_item.Value);
                    }
                    else
                    {
                        where_line += "ThumbnailProperty.Property='" + EscapeQuotes(include_item.Property) + "' ";
                        where_line += " AND ThumbnailProperty.Value ";
                        if (include_item.QueryOperator == QueryType.BETWEEN)
                        {
                            where_line += " BETWEEN '" + EscapeQuotes(include_item.Value) + "' AND '" + EscapeQuotes(include_item.Value2) + "'";
                        }
                        else
                        {
                            where_line += MakeLikeSubstring(include_item.Value);
                        }
                    }
                    and_string = " OR ";
                }
                if (where_line != "")
                {
                    query_string = "SELECT Thumbnail.* FROM Thumbnail JOIN ThumbnailProperty ON Thumbnail.ID = ThumbnailProperty.ThumbnailID ";
                    query_string = query_string + "WHERE " + where_line;
                    if (scene_query.IsIncludeExtendedPropertiesAND)
                        query_string = query_string + " GROUP BY Thumbnail.ID HAVING Count(*) = " + scene_query.IncludeExtendedProperties.Count().ToString();
                    else
                        query_string += " GROUP BY Thumbnail.ID";
                }
            }
            return query_string;
        }

        /// <summary>
        /// Builds a query for videos that carry any excluded keyword or any descendant of one.
        /// There is no GROUP BY, so a video with several excluded tags appears more than once. A
        /// null ExcludeKeywords gives an empty string.
        /// </summary>
        string MakeExcludeTagString(VideoQuery video_query)
        {
            string query_string = "";
            if (video_query.ExcludeKeywords != null)
            {
                List<Tag> child_tag_list = new List<Tag>();
                foreach (string exclude_keyword in video_query.ExcludeKeywords)
                {
                    // GetTag fills the tag cache here, which AddKeywordChildsToList needs before
                    // it can walk m_AllVideoTags.
                    Tag tag = GetTag(exclude_keyword);
                    if (tag != null)
                    {
                        if (HasChilds(tag.TagID))
                        {
                            AddKeywordChildsToList(child_tag_list, tag, 1);
                        }
                    }
                }
                string tag_names = "";
                string comma = "";
                foreach (string exclude_keyword in video_query.ExcludeKeywords)
                {
                    tag_names += comma;
                    tag_names += "'" + EscapeQuotes(exclude_keyword) + "' ";
                    comma = ",";
                }
                // Descendant names come after the keywords themselves, so excluding "Sports" also
                // lists Soccer and Tennis when those are its children.
                foreach (Tag child_tag in child_tag_list)
                {
                    tag_names += comma;
                    tag_names += "'" + EscapeQuotes(child_tag.Name) + "' ";
                    comma = ",";
                }

                if (tag_names != "")
                {
                    query_string = "SELECT VideoFile.* FROM VideoFile JOIN TaggedVideos ON VideoFile.ID = taggedvideos.VideoFileID JOIN Tags ON taggedvideos.TagID = Tags.ID ";
                    query_string += "WHERE Tags.Name IN (";
                    query_string += tag_names;
                    query_string += ") ";
                }
            }
            return query_string;
        }

        /// <summary>
        /// Matches videos cast with any of the given actors. One actor uses an equality test and
        /// several use an IN list. GROUP BY keeps each video once even when several of the actors
        /// appear in it.
        /// </summary>
        string MakeIncludeActor(VideoQuery video_query)
        {
            string query_string = "";
            if (video_query.IncludeActors != null)
            {
                // Make a comma delimited string
                if (video_query.IncludeActors.Length == 1)
                {
                    long actor_id = video_query.IncludeActors[0];
                    query_string = "SELECT VideoFile.* FROM VideoFile " +
                        "JOIN Cast ON videofile.id = VideoFileID " +
                        "JOIN Actor ON ActorID = Actor.ID " +
                        "WHERE ";
                    query_string += "Actor.ID = '" + actor_id.ToString() + "' ";
                    query_string += " GROUP BY VideoFile.ID";
                }
                else
                {
                    string com = "";
                    query_string = "SELECT VideoFile.* FROM VideoFile " +
                            "JOIN Cast ON VideoFile.id = VideoFileID " +
                            "JOIN Actor ON ActorID = Actor.ID " +
                            "WHERE Actor.ID IN (";

                    // The IDs are long values, so ToString yields digits only before they are
                    // wrapped in quotes.
                    foreach (long actor_id in video_query.IncludeActors)
                    {
                        query_string += com;
                        query_string += "'" + actor_id.ToString() + "'";
                        com = ", ";
                    }
                    query_string += ") ";
                    query_string += " GROUP BY VideoFile.ID";
                }
            }

            return query_string;
        }

        /// <summary>
        /// Matches videos linked to one archive through ArchivedVideo. Only a one-element
        /// IncludeArchives array produces a query. Null or any other length returns an empty
        /// string.
        /// </summary>
        string MakeIncludeArchive(VideoQuery video_query)
        {
            string query_string = "";

            if (video_query.IncludeArchives != null)
            {
                if (video_query.IncludeArchives.Length == 1)
                {
                    query_string = "SELECT VideoFile.* FROM VideoFile " +
                        "JOIN ArchivedVideo ON VideoFile.id = VideoFileID " +
                        "JOIN Archive ON ArchiveID = Archive.ID " +
                        "WHERE ";
                    query_string += "Archive.ID = '" + video_query.IncludeArchives[0].ToString() + "' ";
                    query_string += "GROUP BY VideoFile.ID";
                }
            }
            return query_string;
        }
    }
}
