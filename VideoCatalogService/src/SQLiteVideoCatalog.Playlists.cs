/*
 * Stores and reads video clips, playlists, subtitles with a full-text search copy, and user
 * sessions and API keys in a SQLite database, as part of SQLiteVideoCatalog. Each method that
 * touches the database does so inside a DbScope from BeginDbScope and builds its commands from Db,
 * so all of them share that connection. The clip, playlist and subtitle methods clear m_LastError
 * on entry and record any failure there, returning -1, null or nothing instead of throwing. The
 * authentication and API key methods instead return a result object or null and log errors through
 * LogString. Subtitle rows are kept paired with SubtitleSearch rows that reuse the subtitle ID as
 * docid, so search hits are IDs that GetSubtitle accepts.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using System.Globalization;

namespace VideoCatalogService
{
	public partial class SQLiteVideoCatalog : VideoCatalog
	{
		/// <summary>
		/// Saves a clip and returns its ID. An ID of -1 inserts a new VideoClip row and returns the
		/// row ID SQLite assigned; any other ID updates the times of that row and returns the same
		/// ID, even if no row has it. On failure the message lands in m_LastError and the return is
		/// whatever output held at that moment, -1 for an insert that failed.
		/// </summary>
		public int SetVideoClip(VideoClip clip)
		{
			int output = -1;
			m_LastError = "";
			try
			{
				// A null clip throws here, and the outer handler turns that into a return of -1
				// with the message in m_LastError.
				output = clip.ID;

                using (DbScope db = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
				    {
					    m_LastError = "";
					    try
					    {
						    string startTimeString;
						    string endTimeString;
						    // Times are written with six decimals under the invariant culture so
						    // the decimal point is always a dot: 12.5 becomes "12.500000" even
						    // where the current culture uses a comma.
						    startTimeString = String.Format(NumberFormatInfo.InvariantInfo, "{0:f6}", clip.StartTime);
						    endTimeString = String.Format(NumberFormatInfo.InvariantInfo, "{0:f6}", clip.EndTime);
						    if (output == -1)
						    {
							    // New video
							    cmd.CommandText = "INSERT into VideoClip ( VideoFileID, StartTime, EndTime) VALUES ('" + clip.VideoFileID.ToString() + "','" + startTimeString + "','" + endTimeString + "')";
							    cmd.ExecuteNonQuery();

							    // last_insert_rowid reports the row ID of the insert just above on
							    // this same connection, so it has to run before any other insert
							    // on it.
							    cmd.CommandText = "select last_insert_rowid()";
							    object res = cmd.ExecuteScalar();
							    output = Convert.ToInt32(res);
						    }
						    else
						    {
							    // Update
							    cmd.CommandText = "UPDATE VideoClip SET StartTime = '" + startTimeString + "' WHERE ID = '" + clip.ID.ToString() + "'";
							    // Start and end are updated in separate statements, so a failure
							    // on the second leaves the new start paired with the old end. The
							    // update path never changes VideoFileID.
							    cmd.ExecuteNonQuery();

							    cmd.CommandText = "UPDATE VideoClip SET EndTime = '" + endTimeString + "' WHERE ID = '" + clip.ID.ToString() + "'";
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
			catch (Exception e1)
			{
				m_LastError = e1.Message;
			}

			return output;
		}

		/// <summary>
		/// Reads one clip by ID into a new VideoClip, or returns null when no row matches or the
		/// query fails; only the first row of the result is used.
		/// </summary>
		public VideoClip GetVideoClip(int clip_id)
		{
			VideoClip outputclip = null;

			m_LastError = "";
			try
			{
                using (DbScope db = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
				    {
					    cmd.CommandText = "SELECT * FROM VideoClip WHERE ID ='" + clip_id.ToString() + "'";

					    var da = new SqliteDataAdapter(cmd);
					    DataSet ds = new DataSet();
					    da.Fill(ds);

					    if (ds.Tables[0].Rows.Count != 0)
					    {
						    outputclip = new VideoClip();
						    outputclip.ID = Convert.ToInt32(ds.Tables[0].Rows[0]["ID"]);
						    outputclip.VideoFileID = Convert.ToInt64(ds.Tables[0].Rows[0]["VideoFileID"]);
						    outputclip.StartTime = Convert.ToDouble(ds.Tables[0].Rows[0]["StartTime"]);
						    outputclip.EndTime = Convert.ToDouble(ds.Tables[0].Rows[0]["EndTime"]);
					    }
					    da.Dispose();
					    ds.Dispose();
				    }
                }
			}
			catch (Exception e)
			{
				m_LastError = e.Message;
			}

			return outputclip;
		}

		/// <summary>
		/// Removes the VideoClip row with this ID; an ID with no row changes nothing and records no
		/// error.
		/// </summary>
		public void DeleteVideoClip(int clip_id)
		{
			m_LastError = "";
			try
			{
                using (DbScope db = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
				    {
					    cmd.CommandText = "DELETE FROM VideoClip WHERE ID = '" + clip_id.ToString() + "'";
					    cmd.ExecuteNonQuery();
				    }
                }
			}
			catch (Exception e)
			{
				m_LastError = e.Message;
			}
		}

		/// <summary>
		/// Inserts a playlist name into VideoPlaylistMeta and returns the new row ID, or -1 with
		/// m_LastError set on failure.
		/// </summary>
		public long CreateVideoPlaylist(string name)
		{
			long playlist_id = -1;

			m_LastError = "";
			try
			{
                using (DbScope db = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
				    {
					    cmd.CommandText = "INSERT into VideoPlaylistMeta ( Name ) VALUES (@name)";
					    // A null name is passed as DBNull.Value so it is stored as SQL NULL.
					    cmd.Parameters.AddWithValue("@name", (object)name ?? DBNull.Value);
					    cmd.ExecuteNonQuery();

					    // Parameters are cleared before the command is reused for
					    // last_insert_rowid, which returns the ID of the insert above.
					    cmd.Parameters.Clear();
					    cmd.CommandText = "select last_insert_rowid()";
					    object res = cmd.ExecuteScalar();
					    playlist_id = Convert.ToInt64(res);
				    }
                }
			}
			catch (Exception e)
			{
				m_LastError = e.Message;
			}

			return playlist_id;
		}

		/// <summary>
		/// Returns every VideoPlaylistMeta row as a VideoPlaylist, in whatever order SQLite yields
		/// since there is no ORDER BY. An empty table or a failed query gives null, not an empty
		/// array.
		/// </summary>
		public VideoPlaylist[] GetAllVideoPlaylists()
		{
			VideoPlaylist[] ret = null;

			m_LastError = "";

			try
			{
                using (DbScope db = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
				    {
					    cmd.CommandText = "SELECT * FROM VideoPlaylistMeta";
					    var da = new SqliteDataAdapter(cmd);
					    DataSet ds = new DataSet();
					    da.Fill(ds);


					    if (ds.Tables[0].Rows.Count != 0)
					    {
						    int rows_count = ds.Tables[0].Rows.Count;
						    ret = new VideoPlaylist[rows_count];
						    for (int p = 0; p < rows_count; p++)
						    {
							    ret[p] = new VideoPlaylist();
							    // A NULL Name, which CreateVideoPlaylist allows, comes back as null.
							    ret[p].Name = ds.Tables[0].Rows[p]["Name"] as string;
							    // The playlist ID comes from the PlaylistID column, the same key
							    // that DeletePlaylist and the VideoPlaylist entries use.
							    ret[p].ID = Convert.ToInt64(ds.Tables[0].Rows[p]["PlaylistID"]);
						    }
					    }
					    da.Dispose();
					    ds.Dispose();
				    }
                }
			}
			catch (Exception e)
			{
				m_LastError = e.Message;
			}

			return ret;
		}

		/// <summary>
		/// Removes the playlist's name row and then all its entries in VideoPlaylist, while the
		/// clips themselves stay in VideoClip. If the first delete throws, the second is skipped
		/// and the message is left in m_LastError.
		/// </summary>
		public void DeletePlaylist(long playlist_id)
		{
			m_LastError = "";

			try
			{
                using (DbScope db = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
				    {
					    cmd.CommandText = "DELETE FROM VideoPlaylistMeta WHERE PlaylistID = '" + playlist_id.ToString() + "'";
					    cmd.ExecuteNonQuery();

					    cmd.CommandText = "DELETE FROM VideoPlaylist WHERE PlaylistID = '" + playlist_id.ToString() + "'";
					    cmd.ExecuteNonQuery();
				    }
                }
			}
			catch (Exception e)
			{
				m_LastError = e.Message;
			}
		}

		/// <summary>
		/// Adds one entry putting clip_id at position order_index of the playlist. Each call
		/// inserts a new row; changing the clip already at a position is done by
		/// UpdatePlaylistClip, which matches on PlaylistID and Place.
		/// </summary>
		public void SetClipToPlaylist(long playlist_id, int order_index, int clip_id)
		{
			m_LastError = "";

			try
			{
                using (DbScope db = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
				    {

					    cmd.CommandText = "INSERT into VideoPlaylist ( PlaylistID, Place, VideoClipID ) VALUES ('" + playlist_id.ToString() + "','" + order_index.ToString() + "','" + clip_id.ToString() + "')";
					    cmd.ExecuteNonQuery();
				    }
                }
			}
			catch (Exception e)
			{
				m_LastError = e.Message;
			}
		}

		/// <summary>
		/// Points the entry at the given place of the playlist to another clip. If no entry has
		/// that PlaylistID and Place, nothing changes and no error is recorded.
		/// </summary>
		public void UpdatePlaylistClip(long playlist_id, int order_index, int clip_id)
		{
			m_LastError = "";

			try
			{
                using (DbScope db = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
				    {

					    cmd.CommandText = "UPDATE VideoPlaylist SET VideoClipID = @clip WHERE PlaylistID = @playlist AND Place = @place";
					    cmd.Parameters.AddWithValue("@clip", clip_id);
					    cmd.Parameters.AddWithValue("@playlist", playlist_id);
					    cmd.Parameters.AddWithValue("@place", order_index);
					    cmd.ExecuteNonQuery();
				    }
                }
			}
			catch (Exception e)
			{
				m_LastError = e.Message;
			}
		}

		/// <summary>
		/// Looks up the clip ID stored at one place of a playlist and loads that clip through
		/// GetVideoClip; returns null when the place has no entry.
		/// </summary>
		public VideoClip GetPlaylistClip(long playlist_id, int order_index)
		{
			VideoClip outputclip = null;

			m_LastError = "";
			try
			{
                using (DbScope db = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
				    {
					    cmd.CommandText = "SELECT VideoClipID FROM VideoPlaylist WHERE PlaylistID = '" + playlist_id.ToString() + "' AND Place = '" + order_index.ToString() + "'";

					    var da = new SqliteDataAdapter(cmd);
					    DataSet ds = new DataSet();
					    da.Fill(ds);

					    if (ds.Tables[0].Rows.Count != 0)
					    {
						    int clip_id;
						    clip_id = Convert.ToInt32(ds.Tables[0].Rows[0]["VideoClipID"]);
						    // GetVideoClip opens its own DbScope while this one is still open and
						    // clears m_LastError itself. After a failed load, m_LastError
						    // therefore holds that method's message and the result is null.
						    outputclip = GetVideoClip(clip_id);

					    }
					    da.Dispose();
					    ds.Dispose();
				    }
                }
			}
			catch (Exception e)
			{
				m_LastError = e.Message;
			}

			return outputclip;
		}

		/// <summary>
		/// Deletes every entry of the playlist that refers to clip_id, whatever its place, so a
		/// clip placed twice loses both entries. The Place values of the remaining entries are not
		/// renumbered.
		/// </summary>
		public void RemovePlaylistClip(long playlist_id, int clip_id)
		{
			m_LastError = "";
			try
			{
				using (DbScope db = BeginDbScope())
                {
                     using (var cmd = Db.CreateCommand())
				    {
					    cmd.CommandText = "DELETE FROM VideoPlaylist WHERE PlaylistID = '" + playlist_id.ToString() + "' AND VideoClipID = '" + clip_id.ToString() + "'";
					    cmd.ExecuteNonQuery();
				    }
                }
			}
			catch (Exception e)
			{
				m_LastError = e.Message;
			}
		}

		/// <summary>
		/// Returns the clip IDs of a playlist sorted by Place, so the array index is the rank, not
		/// the Place value: places 0, 2 and 5 give indices 0, 1 and 2. An empty playlist or a
		/// failed query gives null.
		/// </summary>
		public int[] GetPlaylistClipIDs(long playlist_id)
		{
			int[] outputarray = null;

			m_LastError = "";
			try
			{
                using (DbScope db = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
				    {
					    cmd.CommandText = "SELECT * FROM VideoPlaylist WHERE PlaylistID = '" + playlist_id.ToString() + "' ORDER BY Place";

					    var da = new SqliteDataAdapter(cmd);
					    DataSet ds = new DataSet();
					    da.Fill(ds);

					    if (ds.Tables[0].Rows.Count != 0)
					    {
						    int rows_count = ds.Tables[0].Rows.Count;
						    outputarray = new int[rows_count];
						    for (int i = 0; i < rows_count; i++)
						    {
							    outputarray[i] = Convert.ToInt32(ds.Tables[0].Rows[i]["VideoClipID"]);
						    }

					    }
					    da.Dispose();
					    ds.Dispose();
				    }
                }
			}
			catch (Exception e)
			{
				m_LastError = e.Message;
			}

			return outputarray;
		}

		#region Subtitle BD Functions

        /// <summary>
        /// Saves a subtitle and keeps its full-text copy in SubtitleSearch in step. An ID of -1
        /// inserts both rows and returns the new ID; any other ID updates times and text under that
        /// ID in both tables and returns it. On failure the message goes to m_LastError.
        /// </summary>
        public long SetSubtitle(Subtitle subtitle)
        {
            long output = -1;
            m_LastError = "";
            try
            {
                output = subtitle.ID;
                using (DbScope db = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        try
                        {
                            string startTimeString;
                            string endTimeString;

                            startTimeString = String.Format(NumberFormatInfo.InvariantInfo, "{0:f6}", subtitle.StartTime);
                            endTimeString = String.Format(NumberFormatInfo.InvariantInfo, "{0:f6}", subtitle.EndTime);

                            // The text written to both tables is the output of EscapeQuotes with
                            // each doubled single quote collapsed back to one. GetSubtitle and
                            // GetAllSubtitles pass the column through UnescapeQuotes when reading
                            // it back.
                            string escapedText = EscapeQuotes(subtitle.Text);
                            string storedText = escapedText.Replace("''", "'");
                            if (output == -1)
                            {
                                // New subtitle

                                cmd.CommandText = "INSERT into Subtitle ( VideoFileID, StartTime, EndTime, Text) " +
                                                   "VALUES ('" + subtitle.VideoFileID.ToString() + "','" + startTimeString + "','" + endTimeString + "', @text)";
                                cmd.Parameters.AddWithValue("@text", storedText);
                                cmd.ExecuteNonQuery();

                                // Parameters are cleared so the bare last_insert_rowid query runs
                                // without @text. The ID it returns becomes the docid of the search
                                // row below, which ties the two tables together.
                                cmd.Parameters.Clear();
                                cmd.CommandText = "select last_insert_rowid()";
                                object res = cmd.ExecuteScalar();
                                output = Convert.ToInt64(res);

                                // @text is added again after the Clear above. The docid equals the
                                // Subtitle ID, which RemoveSubtitle, RemoveSubtitlesFromVideo and
                                // SearchSubtitlesFromString rely on.
                                cmd.CommandText = "INSERT INTO SubtitleSearch( docid, text) VALUES(" + output.ToString() + ", @text)";
                                cmd.Parameters.AddWithValue("@text", storedText);
                                cmd.ExecuteNonQuery();
                            }
                            else
                            {
                                // Update
                                cmd.CommandText = "UPDATE Subtitle SET StartTime = '" + startTimeString + "' WHERE ID = '" + subtitle.ID.ToString() + "'";
                                // Each field is updated in its own statement, so a failure part
                                // way leaves earlier fields changed and later ones not. An update
                                // never changes VideoFileID.
                                cmd.ExecuteNonQuery();

                                cmd.CommandText = "UPDATE Subtitle SET EndTime = '" + endTimeString + "' WHERE ID = '" + subtitle.ID.ToString() + "'";
                                cmd.ExecuteNonQuery();

                                cmd.CommandText = "UPDATE Subtitle SET Text = @text WHERE ID = '" + subtitle.ID.ToString() + "'";
                                cmd.Parameters.AddWithValue("@text", storedText);
                                cmd.ExecuteNonQuery();

                                // This statement reuses the @text parameter added for the Subtitle
                                // update above, since the parameter collection is not cleared in
                                // between.
                                cmd.CommandText = "UPDATE SubtitleSearch set Text = @text WHERE docid = '" + subtitle.ID.ToString() + "'";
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
            catch (Exception e1)
            {
                m_LastError = e1.Message;
            }
            return output;
        }

        /// <summary>
        /// Loads one subtitle by ID, or returns null when no row matches or the query fails.
        /// </summary>
        public Subtitle GetSubtitle(long subtitle_id)
        {
            Subtitle output = null;
            m_LastError = "";
            try
            {
                using (DbScope db = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
                    {
                        cmd.CommandText = "SELECT * FROM Subtitle WHERE ID = '" + subtitle_id.ToString() + "'";

                        var da = new SqliteDataAdapter(cmd);
                        DataSet ds = new DataSet();
                        da.Fill(ds);

                        if (ds.Tables[0].Rows.Count != 0)
                        {
                            output = new Subtitle();
                            output.ID = Convert.ToInt64(ds.Tables[0].Rows[0]["ID"]);
                            output.VideoFileID = Convert.ToInt64(ds.Tables[0].Rows[0]["VideoFileID"]);
                            output.StartTime = Convert.ToDouble(ds.Tables[0].Rows[0]["StartTime"]);
                            output.EndTime = Convert.ToDouble(ds.Tables[0].Rows[0]["EndTime"]);
                            output.Text = UnescapeQuotes(ds.Tables[0].Rows[0]["Text"].ToString());
                        }
                        da.Dispose();
                        ds.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                m_LastError = e.Message;
            }
            return output;
        }

        /// <summary>
        /// Returns all subtitles of one video file in the order SQLite yields them, or null when
        /// there are none or the query fails. It streams rows through a data reader rather than
        /// filling a DataSet.
        /// </summary>
        public Subtitle[] GetAllSubtitles(long video_id)
        {
            Subtitle[] output = null;
            m_LastError = "";
            try
            {
                using (DbScope db = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
                    {
                        // The columns are named explicitly so that values[0] to values[4] line up
                        // with ID, VideoFileID, StartTime, EndTime and Text below.
                        cmd.CommandText = "SELECT ID, VideoFileID, StartTime, EndTime, Text FROM Subtitle WHERE VideoFileID = '" + video_id.ToString() + "'";
                        var subs = new List<Subtitle>();

                        using (var reader = cmd.ExecuteReader())
                        {
                            // One buffer serves every row, so each Subtitle takes its values out
                            // of the buffer before the next Read overwrites it.
                            object[] values = new object[reader.FieldCount];
                            while (reader.Read())
                            {
                                 // Fast extraction of all columns at once
                                reader.GetValues(values);
                                
                                var sub = new Subtitle();
                                sub.ID = Convert.ToInt64(values[0]);
                                sub.VideoFileID = Convert.ToInt64(values[1]);
                                sub.StartTime = Convert.ToDouble(values[2]);
                                sub.EndTime = Convert.ToDouble(values[3]);
                                sub.Text = UnescapeQuotes(values[4].ToString());
                                subs.Add(sub);
                            }
                        }

                        if (subs.Count != 0)
                            output = subs.ToArray();
                    }
                }
            }
            catch (Exception e)
            {
                m_LastError = e.Message;
            }
            return output;
        }

        /// <summary>
        /// Deletes the subtitle row and then its SubtitleSearch row, which shares the same ID as
        /// docid. If the first delete throws, the search row remains.
        /// </summary>
        public void RemoveSubtitle(long subtitle_id)
        {
            m_LastError = "";
            try
            {
                using (DbScope db = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM Subtitle WHERE ID = '" + subtitle_id.ToString() + "'";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "DELETE FROM SubtitleSearch WHERE docid = '" + subtitle_id.ToString() + "'";
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                m_LastError = e.Message;
            }
        }

        /// <summary>
        /// Deletes all subtitles of one video together with their search rows.
        /// </summary>
        public void RemoveSubtitlesFromVideo(long video_id)
        {
            m_LastError = "";
            try
            {
                using (DbScope db = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
                    {
                        // The search rows go first because they are found by joining to this
                        // video's Subtitle rows. Deleting Subtitle first would leave that join
                        // with nothing to match, and the search rows would stay behind.
                        cmd.CommandText = "DELETE FROM SubtitleSearch WHERE ROWID IN ( " +
                           "SELECT a.ROWID FROM SubtitleSearch a INNER JOIN Subtitle b ON (a.rowid = b.ID ) WHERE b.VideoFileID = '" + video_id.ToString() + "')";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "DELETE FROM Subtitle WHERE VideoFileID = '" + video_id.ToString() + "'";
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                m_LastError = e.Message;
            }
        }

        /// <summary>
        /// Runs a full-text MATCH over SubtitleSearch and returns the matching docids, which are
        /// Subtitle IDs. A video_id of 0 or more limits hits to that video's subtitles, and a
        /// negative one searches all videos. No hits or a failure gives null.
        /// </summary>
        public long[] SearchSubtitlesFromString(string search_string, long video_id)
        {
            long[] output = null;
            m_LastError = "";
            try
            {
                using (DbScope db = BeginDbScope())
                {
                    using (var cmd = Db.CreateCommand())
                    {
                        string escaped_string;
                        // A null search_string throws on Trim, and the catch turns that into a
                        // null result with the message in m_LastError.
                        escaped_string = EscapeQuotes(search_string.Trim());
                        if (video_id >= 0)
                            cmd.CommandText = "SELECT docid FROM SubtitleSearch WHERE SubtitleSearch MATCH @match AND ROWID in ( " +
                            "SELECT a.ROWID FROM SubtitleSearch a INNER JOIN Subtitle b ON (a.rowid = b.ID ) WHERE b.VideoFileID = '" + video_id.ToString() + "')";
                        else
                            cmd.CommandText = "SELECT docid FROM SubtitleSearch WHERE SubtitleSearch MATCH @match";
                        // The search term gets the same EscapeQuotes-then-collapse treatment as
                        // stored subtitle text and is bound as a parameter.
                        cmd.Parameters.AddWithValue("@match", escaped_string.Replace("''", "'"));

                        var da = new SqliteDataAdapter(cmd);
                        DataSet ds = new DataSet();
                        da.Fill(ds);

                        if (ds.Tables[0].Rows.Count != 0)
                        {
                            int rows_count = ds.Tables[0].Rows.Count;
                            output = new long[rows_count];

                            for (int i = 0; i < rows_count; i++)
                            {
                                output[i] = Convert.ToInt64(ds.Tables[0].Rows[i]["docid"]);
                            }
                        }
                        da.Dispose();
                        ds.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                m_LastError = e.Message;
            }

            return output;
        }

		#endregion

		#region User Authentication

		/// <summary>
		/// Authenticates a user and creates a session
		/// </summary>
		/// <param name="username">Username</param>
		/// <param name="password">Password</param>
		/// <returns>AuthResult with session token if successful</returns>
		public AuthResult AuthenticateUser(string username, string password)
		{
			// Success starts false, so every early return and the catch hand back a failure result
			// with only ErrorMessage set.
			var result = new AuthResult { Success = false };

			// Return early without attempting database operations when no connection is available
			if (m_SqlCon == null)
			{
				result.ErrorMessage = "Database connection not available";
				return result;
			}

			try
			{
				using (DbScope db = BeginDbScope())
				{
					// First, get the user
					using (var cmd = Db.CreateCommand())
					{
						cmd.CommandText = "SELECT ID, PasswordHash, Salt, Role, IsActive FROM Users WHERE Username = @username";
						cmd.Parameters.AddWithValue("@username", username);

						using (var reader = cmd.ExecuteReader())
						{
							if (reader.Read())
							{
								// IsActive is compared with 1, so any other stored value counts as
								// disabled. A disabled account is rejected before its password is
								// checked.
								bool isActive = Convert.ToInt32(reader["IsActive"]) == 1;
								if (!isActive)
								{
									result.ErrorMessage = "Account is disabled";
									return result;
								}

								// The stored hash and salt are read only to be passed with the
								// supplied password to PasswordHasher.VerifyPassword.
								string storedHash = reader["PasswordHash"].ToString()!;
								string salt = reader["Salt"].ToString()!;

								// Verify password
								if (PasswordHasher.VerifyPassword(password, storedHash, salt))
								{
									// Password correct — generate session token
									long userId = Convert.ToInt64(reader["ID"]);
									UserRole role = (UserRole)Convert.ToInt32(reader["Role"]);
									string sessionToken = PasswordHasher.GenerateSessionToken();
									// The expiry is stored as text without a time zone, and
									// ValidateSession parses it and compares it with
									// DateTime.UtcNow. For a login at 10:00 UTC, the session stops
									// validating after 18:00 UTC.
									DateTime expiresAt = DateTime.UtcNow.AddHours(8); // 8 hour session

									// Must close the reader before executing another command on the same connection
									reader.Close();

									// Store session in database (separate command from the reader)
									using (var sessionCmd = Db.CreateCommand())
									{
										sessionCmd.CommandText = "INSERT INTO Sessions (UserID, Token, ExpiresAt) VALUES (@userId, @token, @expiresAt)";
										sessionCmd.Parameters.AddWithValue("@userId", userId);
										sessionCmd.Parameters.AddWithValue("@token", sessionToken);
										sessionCmd.Parameters.AddWithValue("@expiresAt", expiresAt.ToString("yyyy-MM-dd HH:mm:ss"));
										sessionCmd.ExecuteNonQuery();
									}

									// Update last login time
									using (var updateCmd = Db.CreateCommand())
									{
										// LastLogin is written only after the session row is
										// stored, so a failed session insert leaves LastLogin
										// unchanged and sends the method to the catch.
										updateCmd.CommandText = "UPDATE Users SET LastLogin = @lastLogin WHERE ID = @userId";
										updateCmd.Parameters.AddWithValue("@lastLogin", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
										updateCmd.Parameters.AddWithValue("@userId", userId);
										updateCmd.ExecuteNonQuery();
									}

									result.Success = true;
									result.SessionToken = sessionToken;
									result.ExpiresAt = expiresAt;
									result.Role = role;
									result.UserID = userId;
									result.Username = username;
								}
								else
								{
									result.ErrorMessage = "Invalid password";
								}
							}
							else
							{
								result.ErrorMessage = "User not found";
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any database error becomes a failure result carrying the message and is also
				// logged; the exception does not propagate to the caller.
				result.ErrorMessage = "Authentication error: " + e.Message;
				LogString("AuthenticateUser error: " + e.Message);
			}

			return result;
		}

	/// <summary>
	/// Validates a session token and returns the session info
	/// </summary>
	/// <param name="sessionToken">Session token to validate</param>
	/// <returns>UserSession if valid, null otherwise</returns>
	public UserSession? ValidateSession(string sessionToken)
	{
		if (string.IsNullOrEmpty(sessionToken))
			return null;

		try
		{
			using (DbScope db = BeginDbScope())
			{
				// Check session validity
				using (var cmd = Db.CreateCommand())
				{
					// The join on Users with IsActive = 1 means a session of a disabled user stops
					// validating, even before it expires.
					cmd.CommandText = @"SELECT s.UserID, s.ExpiresAt, u.Username, u.Role
                                       FROM Sessions s
                                       JOIN Users u ON s.UserID = u.ID
                                       WHERE s.Token = @token AND u.IsActive = 1";
					cmd.Parameters.AddWithValue("@token", sessionToken);

					using (var reader = cmd.ExecuteReader())
					{
						if (reader.Read())
						{
							// ExpiresAt is the UTC text written by AuthenticateUser, and the
							// parsed value is compared directly with DateTime.UtcNow. An expired
							// row returns null but is not deleted here.
							DateTime expiresAt = DateTime.Parse(reader["ExpiresAt"].ToString()!);
							if (expiresAt > DateTime.UtcNow)
							{
								// Session is valid
								return new UserSession
							{
								UserID = Convert.ToInt64(reader["UserID"]),
								Username = reader["Username"].ToString()!,
								Role = (UserRole)Convert.ToInt32(reader["Role"]),
								ExpiresAt = expiresAt
							};
							}
						}
					}
				}
			}
		}
		catch (Exception e)
		{
			// Errors are logged and end in the same null result as an unknown or expired token.
			LogString("ValidateSession error: " + e.Message);
		}

		return null;
	}

	/// <summary>
	/// Invalidates a session (logout)
	/// </summary>
	/// <param name="sessionToken">Session token to invalidate</param>
	public void InvalidateSession(string sessionToken)
	{
		try
		{
			// Clear cache
			if (m_CurrentSessionToken == sessionToken)
			{
				// The cached token and role are cleared before the database delete, so they are
				// dropped even if the delete then fails.
				m_CurrentSessionToken = null;
				m_CurrentSessionRole = null;
			}

			using (DbScope db = BeginDbScope())
			{
				using (var cmd = Db.CreateCommand())
				{
					// This removes the session rows carrying this token; a token with no row
					// changes nothing, and the user's other sessions stay valid.
					cmd.CommandText = "DELETE FROM Sessions WHERE Token = @token";
					cmd.Parameters.AddWithValue("@token", sessionToken);
					cmd.ExecuteNonQuery();
				}
			}
		}
		catch (Exception e)
		{
			LogString("InvalidateSession error: " + e.Message);
		}
	}

	#endregion

	#region API Key Management

	/// <summary>
	/// Creates a new API key for a user.
	/// </summary>
	/// <param name="userId">User ID</param>
	/// <param name="name">Display name for this key</param>
	/// <param name="role">Requested role (capped at user's own role)</param>
	/// <param name="expiresAt">Optional expiry date (null = never expires)</param>
	/// <returns>ApiKeyInfo with the plaintext key, or null on failure</returns>
	public ApiKeyInfo? CreateApiKey(long userId, string name, UserRole role, DateTime? expiresAt = null)
	{
		// Blank or whitespace names are rejected before any database work, and the name stored and
		// returned is trimmed.
		if (string.IsNullOrWhiteSpace(name))
			return null;

		try
		{
			using (DbScope db = BeginDbScope())
			{
				// Cap the key's role to the creating user's role
				UserRole userRole;
				using (var checkCmd = Db.CreateCommand())
				{
					// The user must exist and be active. ExecuteScalar gives null when no row
					// matches, and the method then returns null.
					checkCmd.CommandText = "SELECT Role FROM Users WHERE ID = @userId AND IsActive = 1";
					checkCmd.Parameters.AddWithValue("@userId", userId);
					var roleResult = checkCmd.ExecuteScalar();
					if (roleResult == null)
					{
						LogString("CreateApiKey: user not found or inactive");
						return null;
					}
					// A requested role whose numeric value is below the user's own is raised to
					// it. With a user role of 2, a request for 1 is stored as 2, while a request
					// for 3 stays 3.
					userRole = (UserRole)Convert.ToInt32(roleResult);
				}

				// Don't allow escalating beyond the user's own role
				if (role < userRole)
					role = userRole;

				string key = PasswordHasher.GenerateApiKey();
				// Only the hash goes into ApiKeys; ValidateApiKey hashes the presented key the
				// same way and looks up that hash.
				string keyHash = PasswordHasher.HashApiKey(key);

				using (var cmd = Db.CreateCommand())
				{
					cmd.CommandText = @"INSERT INTO ApiKeys (UserID, Name, TokenHash, Role, ExpiresAt, IsActive)
                                        VALUES (@userId, @name, @tokenHash, @role, @expiresAt, 1)";
					cmd.Parameters.AddWithValue("@userId", userId);
					cmd.Parameters.AddWithValue("@name", name.Trim());
					cmd.Parameters.AddWithValue("@tokenHash", keyHash);
					cmd.Parameters.AddWithValue("@role", (int)role);
					// A null expiresAt is stored as NULL, which ValidateApiKey treats as never
					// expiring. A given value is formatted without conversion and later compared
					// with DateTime.UtcNow, so it is read as UTC.
					cmd.Parameters.AddWithValue("@expiresAt", expiresAt.HasValue ?
						expiresAt.Value.ToString("yyyy-MM-dd HH:mm:ss") : (object)DBNull.Value);
					cmd.ExecuteNonQuery();
				}

				// Get the inserted ID
				long newId;
				using (var cmd = Db.CreateCommand())
				{
					// last_insert_rowid returns the ID of the ApiKeys insert just above, read here
					// on a fresh command.
					cmd.CommandText = "SELECT last_insert_rowid()";
					newId = Convert.ToInt64(cmd.ExecuteScalar());
				}

				// CreatedAt is taken from DateTime.UtcNow at this point rather than read back from
				// the row.
				return new ApiKeyInfo
				{
					ID = newId,
					UserID = userId,
					Name = name.Trim(),
					Role = role,
					CreatedAt = DateTime.UtcNow,
					ExpiresAt = expiresAt,
					IsActive = true,
					Key = key // Only available here — never stored in the database
				};
			}
		}
		catch (Exception e)
		{
			LogString("CreateApiKey error: " + e.Message);
		}

		return null;
	}

	/// <summary>
	/// Validates an API key and returns the associated user session info.
	/// Checks the key's own expiry and that the key and its owning user are active.
	/// </summary>
	/// <param name="apiKey">Plaintext API key</param>
	/// <returns>UserSession if valid, null otherwise</returns>
	public UserSession? ValidateApiKey(string apiKey)
	{
		if (string.IsNullOrEmpty(apiKey))
			return null;

		try
		{
			// The presented key is hashed first and only the hash is compared in SQL, matching how
			// CreateApiKey stored it.
			string keyHash = PasswordHasher.HashApiKey(apiKey);

			using (DbScope db = BeginDbScope())
			{
				long matchedKeyId;
				UserSession? session;
				using (var cmd = Db.CreateCommand())
				{
					// Both the key and its owning user must be active. The role returned is the
					// key's own role, not the user's.
					cmd.CommandText = @"SELECT k.ID, k.UserID, k.Role, k.ExpiresAt, u.Username
                                        FROM ApiKeys k
                                        JOIN Users u ON k.UserID = u.ID
                                        WHERE k.TokenHash = @tokenHash AND k.IsActive = 1 AND u.IsActive = 1";
					cmd.Parameters.AddWithValue("@tokenHash", keyHash);

					using (var reader = cmd.ExecuteReader())
					{
						if (!reader.Read())
							return null;

						// Check the key's own expiry
						DateTime keyExpiresAt = DateTime.MaxValue;
						// A NULL ExpiresAt leaves the session expiry at DateTime.MaxValue. An
						// expiry at or before UTC now rejects the key.
						if (reader["ExpiresAt"] != DBNull.Value)
						{
							keyExpiresAt = DateTime.Parse(reader["ExpiresAt"].ToString()!);
							if (keyExpiresAt <= DateTime.UtcNow)
								return null;
						}

						matchedKeyId = Convert.ToInt64(reader["ID"]);
						session = new UserSession
						{
							UserID = Convert.ToInt64(reader["UserID"]),
							Username = reader["Username"].ToString()!,
							Role = (UserRole)Convert.ToInt32(reader["Role"]),
							ExpiresAt = keyExpiresAt
						};
					}
				}

				// Update LastUsedAt
				using (var cmd = Db.CreateCommand())
				{
					// LastUsedAt is updated only after the reader is disposed, and only for a key
					// that passed every check; rejected keys have already returned.
					cmd.CommandText = "UPDATE ApiKeys SET LastUsedAt = @now WHERE ID = @id";
					cmd.Parameters.AddWithValue("@now", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
					cmd.Parameters.AddWithValue("@id", matchedKeyId);
					cmd.ExecuteNonQuery();
				}

				return session;
			}
		}
		catch (Exception e)
		{
			// Any failure, the LastUsedAt update included, is logged and ends in null.
			LogString("ValidateApiKey error: " + e.Message);
		}

		return null;
	}
	#endregion

}

}
