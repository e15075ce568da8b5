/*
 * Persists trained tags and their embedding examples, tag groups, video and thumbnail tagging,
 * cast lookup and companion image removal in the catalog's SQLite database. Each public method
 * opens a DbScope through BeginDbScope, creates one command on Db and reuses it for every
 * statement it runs. No method throws: exceptions are caught and their message stored in
 * m_LastError, and callers get an empty array, a partial array or -1 instead. Methods that add or
 * remove a Tags row set m_AllVideoTags to null, so the cached tag list is rebuilt on its next
 * read. Names are passed through EscapeQuotes before being placed in SQL text, and the tag readers
 * pass stored text back through UnescapeQuotes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Text;
using System.Data;
using Microsoft.Data.Sqlite;

namespace VideoCatalogService
{
	public partial class SQLiteVideoCatalog : VideoCatalog
	{
		// Trained tags
		public (long TrainedTagID, string Name, string? ParentLabel, bool Enabled, double? CosineThreshold, double? MarginThreshold, string? ModelID, int NumSamples)[] GetTrainedTags()
		{
			// Rows are added to this list as they are read, so a failure partway through still
			// returns the rows read before it.
			List<(long, string, string?, bool, double?, double?, string?, int)> result_list = new List<(long, string, string?, bool, double?, double?, string?, int)>();
			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						m_LastError = "";
						// The correlated subquery counts each tag's examples. A tag with no
						// examples gets 0, because COUNT(*) over no rows is 0, so every tag is
						// listed.
						DbCom.CommandText = @"SELECT t.ID, t.Name, t.ParentLabel, t.Enabled, t.CosineThreshold,
                        t.MarginThreshold, t.ModelId,
                        (SELECT COUNT(*) FROM TrainedTagExample e WHERE e.TrainedTagID = t.ID)
                    FROM TrainedTag t ORDER BY t.Name";
						using (var rdr = DbCom.ExecuteReader())
						{
							while (rdr.Read())
							{
								// Enabled is stored as an integer: NULL or 0 reads as false and
								// any other value as true. The count column comes back from SQLite
								// as a 64-bit integer, so it goes through Convert.ToInt32 rather
								// than a typed getter.
								result_list.Add((
									rdr.GetInt64(0), rdr.GetString(1),
									rdr.IsDBNull(2) ? null : rdr.GetString(2),
									!rdr.IsDBNull(3) && rdr.GetInt64(3) != 0,
									rdr.IsDBNull(4) ? (double?)null : rdr.GetDouble(4),
									rdr.IsDBNull(5) ? (double?)null : rdr.GetDouble(5),
									rdr.IsDBNull(6) ? null : rdr.GetString(6),
									Convert.ToInt32(rdr.GetValue(7))));
							}
						}
					}
				}
			}
			catch (Exception ex) { m_LastError = ex.Message; }
			// After a caught exception, m_LastError holds its message and the array holds whatever
			// was read before the failure, possibly nothing.
			return result_list.ToArray();
		}

		/// <summary>
		/// Overwrites all five editable columns in one statement; a null argument stores SQL NULL
		/// rather than keeping the old value. An ID that matches no row updates nothing and sets no
		/// error.
		/// </summary>
		public void UpdateTrainedTag(long trainedTagId, string name, string? parentLabel, bool enabled,
			double? cosineThreshold, double? marginThreshold)
		{
			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						m_LastError = "";
						DbCom.CommandText = @"UPDATE TrainedTag SET Name = @name, ParentLabel = @parentLabel,
                    Enabled = @enabled, CosineThreshold = @cosine, MarginThreshold = @margin
                    WHERE ID = @id";
						DbCom.Parameters.AddWithValue("@name", name);
						// The cast to object? lets ?? choose between the string and DBNull.Value,
						// so a null label is written as SQL NULL.
						DbCom.Parameters.AddWithValue("@parentLabel", (object?)parentLabel ?? DBNull.Value);
						// Written as 1 or 0, which GetTrainedTags reads back as true or false.
						DbCom.Parameters.AddWithValue("@enabled", enabled ? 1 : 0);
						DbCom.Parameters.AddWithValue("@cosine", (object?)cosineThreshold ?? DBNull.Value);
						DbCom.Parameters.AddWithValue("@margin", (object?)marginThreshold ?? DBNull.Value);
						DbCom.Parameters.AddWithValue("@id", trainedTagId);
						DbCom.ExecuteNonQuery();
					}
				}
			}
			catch (Exception ex) { m_LastError = ex.Message; LogString("UpdateTrainedTag error: " + ex.Message); }
		}

		/// <summary>
		/// Returns the new example's row ID, or -1 if anything in the insert fails.
		/// </summary>
		public long AddTrainedTagExample(long trainedTagId, byte[] embedding,
			long? sourceThumbnailId, string? sourceRect, string? sourceDescription)
		{
			long new_example_id = -1;
			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						m_LastError = "";
						DbCom.CommandText = @"INSERT INTO TrainedTagExample
                        (TrainedTagID, Embedding, SourceThumbnailID, SourceRect, SourceDescription, CreatedTime)
                    VALUES (@tagId, @embedding, @sourceThumbnailId, @sourceRect, @sourceDescription, @createdTime)";
						DbCom.Parameters.AddWithValue("@tagId", trainedTagId);
						DbCom.Parameters.AddWithValue("@embedding", embedding);
						DbCom.Parameters.AddWithValue("@sourceThumbnailId", (object?)sourceThumbnailId ?? DBNull.Value);
						DbCom.Parameters.AddWithValue("@sourceRect", (object?)sourceRect ?? DBNull.Value);
						DbCom.Parameters.AddWithValue("@sourceDescription", (object?)sourceDescription ?? DBNull.Value);
						// The round-trip "o" format of a UTC time gives an ISO 8601 string ending
						// in Z, so the stored times sort as text in time order.
						DbCom.Parameters.AddWithValue("@createdTime", DateTime.UtcNow.ToString("o"));
						DbCom.ExecuteNonQuery();
						// last_insert_rowid() reports the last insert on this connection, so it
						// must run on the same command right after the insert, before any other
						// insert can happen.
						DbCom.CommandText = "select last_insert_rowid()";
						new_example_id = Convert.ToInt64(DbCom.ExecuteScalar());
					}
				}
			}
			catch (Exception ex) { m_LastError = ex.Message; LogString("AddTrainedTagExample error: " + ex.Message); }
			return new_example_id;
		}

		/// <summary>
		/// The source thumbnail is returned as a plain long: a NULL SourceThumbnailID becomes -1,
		/// and the rows come back in insertion order by ID.
		/// </summary>
		public (long ID, byte[] Embedding, long SourceThumbnailID, string? SourceRect, string? SourceDescription)[] GetTrainedTagExamples(long trainedTagId)
		{
			List<(long, byte[], long, string?, string?)> result_list = new List<(long, byte[], long, string?, string?)>();
			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						m_LastError = "";
						DbCom.CommandText = @"SELECT ID, Embedding, SourceThumbnailID, SourceRect, SourceDescription
                    FROM TrainedTagExample WHERE TrainedTagID = @tagId ORDER BY ID";
						DbCom.Parameters.AddWithValue("@tagId", trainedTagId);
						using (var rdr = DbCom.ExecuteReader())
						{
							while (rdr.Read())
							{
								// The embedding is read by column name and cast straight to
								// byte[], so it comes back as the blob that AddTrainedTagExample
								// stored.
								result_list.Add((rdr.GetInt64(0), (byte[])rdr["Embedding"],
									rdr.IsDBNull(2) ? -1 : rdr.GetInt64(2),
									rdr.IsDBNull(3) ? null : rdr.GetString(3),
									rdr.IsDBNull(4) ? null : rdr.GetString(4)));
							}
						}
					}
				}
			}
			catch (Exception ex) { m_LastError = ex.Message; }
			return result_list.ToArray();
		}

		/// <summary>
		/// Removes one example by its ID. An ID that matches no row deletes nothing and sets no
		/// error.
		/// </summary>
		public void DeleteTrainedTagExample(long exampleId)
		{
			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						m_LastError = "";
						DbCom.CommandText = "DELETE FROM TrainedTagExample WHERE ID = @id";
						DbCom.Parameters.AddWithValue("@id", exampleId);
						DbCom.ExecuteNonQuery();
					}
				}
			}
			catch (Exception ex) { m_LastError = ex.Message; }
		}

		public void DeleteTrainedTag(long trainedTagId)
		{
			// Deletes the trained tag, its examples, its classifications and
			// the video tag of the same name that represents it.
			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						m_LastError = "";

						// The name must be read before the TrainedTag row is deleted, because the
						// classification and video-tag rows below are matched by name, not by ID.
						DbCom.CommandText = "SELECT Name FROM TrainedTag WHERE ID = @id";
						DbCom.Parameters.AddWithValue("@id", trainedTagId);
						string? name = DbCom.ExecuteScalar() as string;
						// An unknown ID returns here with nothing deleted and m_LastError left
						// empty.
						if (name == null) return;

						// The @id parameter stays bound to the reused command, so it serves both
						// this delete and the next one without being added again.
						DbCom.CommandText = "DELETE FROM TrainedTagExample WHERE TrainedTagID = @id";
						DbCom.ExecuteNonQuery();

						DbCom.CommandText = "DELETE FROM TrainedTag WHERE ID = @id";
						DbCom.ExecuteNonQuery();

						// The on-screen classifications this tag produced vanish too.
						DbCom.CommandText = "DELETE FROM SceneClassification WHERE ClassificationType = 'custom' AND Label = @name";
						// @name is added only now and stays bound together with @id for every
						// later statement on this command.
						DbCom.Parameters.AddWithValue("@name", name);
						DbCom.ExecuteNonQuery();

						// And the video tag it created (if any videos were ever tagged with it).
						DbCom.CommandText = "SELECT ID FROM Tags WHERE Name = @name AND KeywordType = 4";
						object? keyword_id_obj = DbCom.ExecuteScalar();
						if (keyword_id_obj != null && keyword_id_obj != DBNull.Value)
						{
							long keyword_id = Convert.ToInt64(keyword_id_obj);
							DbCom.Parameters.AddWithValue("@keywordId", keyword_id);
							// Rows in TaggedThumbnails and TaggedVideos that point at the tag are
							// removed before the Tags row itself.
							DbCom.CommandText = "DELETE FROM TaggedThumbnails WHERE TagID = @keywordId";
							DbCom.ExecuteNonQuery();
							DbCom.CommandText = "DELETE FROM TaggedVideos WHERE TagID = @keywordId";
							DbCom.ExecuteNonQuery();
							DbCom.CommandText = "DELETE FROM Tags WHERE ID = @keywordId";
							DbCom.ExecuteNonQuery();
							// A Tags row was removed, so the cached tag list is cleared and
							// rebuilt on its next read.
							m_AllVideoTags = null;
						}
					}
				}
			}
			catch (Exception ex) { m_LastError = ex.Message; LogString("DeleteTrainedTag error: " + ex.Message); }
		}

		/// <summary>
		/// Returns each actor in the cast of any of the given videos; DISTINCT lists an actor once
		/// even when they appear in several of those videos.
		/// </summary>
		public Actor[] GetCast(long[] video_list)
		{
			Collection<Actor>? actor_list = null;

			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						m_LastError = "";
						SqliteDataAdapter DA = new SqliteDataAdapter(DbCom);
						DataSet DS = new DataSet();

						// The video IDs are chained as OR conditions. For example, [5, 9] produces
						// WHERE VideoFileID ='5' OR VideoFileID ='9', followed by the ORDER BY
						// clause.
						DbCom.CommandText = "SELECT DISTINCT Actor.ID, FirstName, LastName, Image, Bio, Link, GUID FROM Actor JOIN Cast ON Actor.ID = ActorID ";

						string conjunction = "";
						DbCom.CommandText += "WHERE ";

						foreach (long video_id in video_list)
						{
							int local_id = (int)video_id;

							DbCom.CommandText += conjunction;
							DbCom.CommandText = DbCom.CommandText + "VideoFileID ='" + local_id.ToString() + "' ";
							conjunction = "OR ";
						}

						DbCom.CommandText += " ORDER BY FirstName, LastName";

						DA.Fill(DS);
						actor_list = new Collection<Actor>();

						foreach (DataRow row1 in DS.Tables[0].Rows)
						{
							Actor one_actor = new Actor();

							// A NULL Link or GUID becomes an empty string. FirstName, LastName,
							// Bio and Image become null when the column is NULL.
							one_actor.ID = Convert.ToInt32(row1["ID"]);
							one_actor.FirstName = row1["FirstName"] as string;
							one_actor.LastName = row1["LastName"] as string;
							one_actor.Bio = row1["Bio"] as string;
							if (row1["Link"] is System.DBNull)
								one_actor.Link = "";
							else
								one_actor.Link = row1["Link"] as string;

							if (row1["GUID"] is System.DBNull)
								one_actor.GUID = "";
							else
								one_actor.GUID = row1["GUID"] as string;
							one_actor.Image = row1["Image"] as byte[];


							actor_list.Add(one_actor);
						}

						DS.Dispose();
						DA.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				m_LastError = ex.Message;
			}

			// actor_list is still null only if an exception happened before the query was filled;
			// the caller then gets an empty array.
			if (actor_list == null)
				return new Actor[0];
			return actor_list.ToArray();
		}

		/// <summary>
		/// Splits the entered text on commas and trims each part. For example, "cat, dog,, " yields
		/// "cat" and "dog", and the blank parts are skipped. Each name is found in Tags or created,
		/// then linked to every listed thumbnail. Returns the ID of the last tag processed, or -1
		/// if there was none.
		/// </summary>
		public int TagThumbs(long[] thumb_list, string entered_keyword_string)
		{
			int InsertedID = -1;

			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						string[] keywords = entered_keyword_string.Split(new char[] { ',' });
						foreach (string a_keyword in keywords)
						{
							string tag_name = EscapeQuotes(a_keyword.Trim());
							if (tag_name.Length == 0)
								continue;

							DbCom.CommandText = "SELECT ID FROM Tags WHERE Name ='" + tag_name + "'";
							object? tagid = DbCom.ExecuteScalar();
							// ExecuteScalar returns null when no row matches, so either null or
							// DBNull means the tag has to be inserted.
							if (tagid == null || tagid == System.DBNull.Value)
							{
								// tag doesn't exist yet and must be added first
								DbCom.CommandText = "INSERT into Tags (Name) VALUES ('" + tag_name + "')";
								DbCom.ExecuteNonQuery();
								m_AllVideoTags = null;      // invalidate the cache
								DbCom.CommandText = "select last_insert_rowid()";
								object? val = DbCom.ExecuteScalar();
								InsertedID = Convert.ToInt32(val);

							}
							else
							{
								InsertedID = Convert.ToInt32(tagid);
							}

							//now tag the thumbnails
							try
							{
								foreach (long thumb_id in thumb_list)
								{
									int local_thumb_id = (int)thumb_id;
									DbCom.CommandText = "INSERT into TaggedThumbnails (ThumbnailID, TagID) VALUES ('" + local_thumb_id.ToString() + "','" + InsertedID.ToString() + "')";
									DbCom.ExecuteNonQuery();
								}
							}
							catch (Exception e)
							{
								m_LastError = "Error adding tag " + e.Message;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				m_LastError = ex.Message;
			}

			return InsertedID;
		}

		/// <summary>
		/// Finds or creates a tag group by its trimmed name and returns that group's ID. A name
		/// that already exists returns the existing ID instead of adding a second row; -1 means the
		/// call failed.
		/// </summary>
		public long CreateTagGroup(string in_name)
		{
			long InsertedID = -1;
			m_LastError = "";

			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						string name = EscapeQuotes(in_name.Trim());

						SqliteDataAdapter DA = new SqliteDataAdapter(DbCom);
						DataSet DS = new DataSet();

						DbCom.CommandText = "SELECT ID FROM TagGroups WHERE Name ='" + name + "'";
						DA.Fill(DS);
						// No row found means the group is new: it is inserted and its ID read back
						// with last_insert_rowid() on the same command.
						if (DS.Tables[0].Rows.Count == 0)
						{
							DbCom.CommandText = "INSERT into TagGroups (Name) VALUES ('" + name + "')";
							DbCom.ExecuteNonQuery();
							DbCom.CommandText = "select last_insert_rowid()";
							object? val = DbCom.ExecuteScalar();
							InsertedID = Convert.ToInt32(val);
						}
						else
						{
							// The existing ID is returned as found, and the int from
							// Convert.ToInt32 widens to the long return type.
							InsertedID = Convert.ToInt32(DS.Tables[0].Rows[0]["ID"]);

						}
					}
				}
			}
			catch (Exception ex)
			{
				m_LastError = ex.Message;
			}

			return InsertedID;
		}

		/// <summary>
		/// Removes the group's memberships first and then the group row itself. The tags that were
		/// in the group are left in place.
		/// </summary>
		public void DeleteTagGroup(long group_id)
		{
			m_LastError = "";

			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						DbCom.CommandText = "DELETE FROM VideoTagInGroup WHERE GroupID = '" + group_id.ToString() + "'";
						DbCom.ExecuteNonQuery();

						DbCom.CommandText = "DELETE FROM TagGroups WHERE ID = '" + group_id.ToString() + "'";
						DbCom.ExecuteNonQuery();
					}
				}
			}
			catch (Exception ex)
			{
				m_LastError = ex.Message;
			}
		}

		/// <summary>
		/// The new name is escaped like the name in CreateTagGroup but is not trimmed first.
		/// </summary>
		public void RenameTagGroup(long group_id, string new_name)
		{
			m_LastError = "";

			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						DbCom.CommandText = "UPDATE TagGroups SET Name ='" + EscapeQuotes(new_name) + "' WHERE ID = '" + group_id.ToString() + "'";
						DbCom.ExecuteNonQuery();
					}
				}
			}
			catch (Exception ex)
			{
				m_LastError = ex.Message;
			}
		}

		/// <summary>
		/// Inserts one membership row that links a tag to a group.
		/// </summary>
		public long AddVideoTagToGroup(long video_tag_id, long group_id)
		{
			int InsertedID = -1;
			m_LastError = "";

			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{

						// An error from the insert is caught here with its own prefix; the outer
						// catch covers failures in opening the scope or creating the command.
						try
						{
							DbCom.CommandText = "INSERT into VideoTagInGroup (TargetVideoTagID, GroupID) VALUES ('" + video_tag_id.ToString() + "','" + group_id.ToString() + "')";
							DbCom.ExecuteNonQuery();
						}
						catch (Exception e)
						{
							m_LastError = "Error adding tag to group " + e.Message;
						}
					}
				}
			}
			catch (Exception ex)
			{
				m_LastError = ex.Message;
			}

			return InsertedID;
		}

		/// <summary>
		/// Deletes only the membership row that matches both IDs; the tag and the group themselves
		/// remain.
		/// </summary>
		public void RemoveVideoTagFromGroup(long video_tag_id, long group_id)
		{
			m_LastError = "";

			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						DbCom.CommandText = "DELETE from VideoTagInGroup WHERE TargetVideoTagID = '" + video_tag_id.ToString() + "' AND GroupID ='" + group_id.ToString() + "'";
						DbCom.ExecuteNonQuery();
					}
				}
			}
			catch (Exception ex)
			{
				m_LastError = ex.Message;
			}
		}

		/// <summary>
		/// Returns every group sorted case-insensitively by name, so "apple" and "Banana" come out
		/// in that order.
		/// </summary>
		public TagGroup[] GetAllTagGroups()
		{
			Collection<TagGroup> TagGroup_list = new Collection<TagGroup>();

			m_LastError = "";

			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						SqliteDataAdapter DA = new SqliteDataAdapter(DbCom);
						DataSet DS = new DataSet();

						DbCom.CommandText = "SELECT DISTINCT ID, Name FROM TagGroups Order by Name COLLATE NOCASE";
						DA.Fill(DS);
						foreach (DataRow row in DS.Tables[0].Rows)
						{
							TagGroup OneTagGroup = new TagGroup();

							OneTagGroup.Name = row["Name"] as string;
							OneTagGroup.GroupID = Convert.ToInt32(row["ID"]);
							TagGroup_list.Add(OneTagGroup);
						}
						DA.Dispose();
						DS.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				m_LastError = ex.Message;
			}
			return TagGroup_list.ToArray();
		}

		/// <summary>
		/// Returns the tags that are members of the group. A NULL TagParentID becomes -1, a NULL
		/// Color becomes 0xFFFFFFFF, and a NULL Link or Description becomes an empty string; text
		/// columns pass through UnescapeQuotes.
		/// </summary>
		public Tag[] GetVideoTagsInGroup(long group_id)
		{
			Collection<Tag> video_tag_list = new Collection<Tag>();

			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						DbCom.CommandText = "SELECT DISTINCT Tags.ID, Tags.TagParentID, Tags.Name, Color, TagParentID, Link, Description FROM Tags JOIN VideoTagInGroup ON Tags.ID = VideoTagInGroup.TargetVideoTagID JOIN TagGroups ON TagGroups.ID = VideoTagInGroup.GroupID WHERE VideoTagInGroup.GroupID = '" + group_id.ToString() + "'";
						SqliteDataAdapter DA = new SqliteDataAdapter(DbCom);
						DataSet DS = new DataSet();

						DA.Fill(DS);

						foreach (DataRow row in DS.Tables[0].Rows)
						{
							Tag OneVideoTag = new Tag();

							OneVideoTag.Name = UnescapeQuotes((string)row["Name"]);
							OneVideoTag.TagID = Convert.ToInt32(row["ID"]);
							if (row["TagParentID"] is System.DBNull)
								OneVideoTag.TagParentID = -1;
							else
								OneVideoTag.TagParentID = Convert.ToInt32(row["TagParentID"]);


							if (row["Color"] is System.DBNull)
								OneVideoTag.Color = 0xFFFFFFFF;
							else
								OneVideoTag.Color = Convert.ToUInt32(row["Color"]);
							if (row["Link"] is System.DBNull)
								OneVideoTag.Link = "";
							else
								OneVideoTag.Link = UnescapeQuotes(((string)row["Link"]));
							if (row["Description"] is System.DBNull)
								OneVideoTag.Description = "";
							else
								OneVideoTag.Description = UnescapeQuotes((string)row["Description"]);
							video_tag_list.Add(OneVideoTag);
						}

						DS.Dispose();
						DA.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				m_LastError = ex.Message;
			}
			return video_tag_list.ToArray();
		}

		/// <summary>
		/// Same mapping as GetVideoTagsInGroup, but the inner join to TaggedThumbnails keeps only
		/// group tags used on at least one thumbnail. DISTINCT collapses the repeats that come from
		/// a tag being on several thumbnails.
		/// </summary>
		public Tag[] GetThumbnailTagsInGroup(long group_id)
		{
			Collection<Tag> video_tag_list = new Collection<Tag>();


			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						DbCom.CommandText = "SELECT DISTINCT Tags.ID, Tags.TagParentID, Tags.Name, Color, TagParentID, Link, Description FROM Tags INNER JOIN TaggedThumbnails ON TaggedThumbnails.TagID = Tags.ID JOIN VideoTagInGroup ON Tags.ID = VideoTagInGroup.TargetVideoTagID JOIN TagGroups ON TagGroups.ID = VideoTagInGroup.GroupID WHERE VideoTagInGroup.GroupID = '" + group_id.ToString() + "'";
						SqliteDataAdapter DA = new SqliteDataAdapter(DbCom);
						DataSet DS = new DataSet();

						DA.Fill(DS);

						foreach (DataRow row in DS.Tables[0].Rows)
						{
							Tag OneVideoTag = new Tag();

							OneVideoTag.Name = UnescapeQuotes((string)row["Name"]);
							OneVideoTag.TagID = Convert.ToInt32(row["ID"]);
							if (row["TagParentID"] is System.DBNull)
								OneVideoTag.TagParentID = -1;
							else
								OneVideoTag.TagParentID = Convert.ToInt32(row["TagParentID"]);


							if (row["Color"] is System.DBNull)
								OneVideoTag.Color = 0xFFFFFFFF;
							else
								OneVideoTag.Color = Convert.ToUInt32(row["Color"]);
							if (row["Link"] is System.DBNull)
								OneVideoTag.Link = "";
							else
								OneVideoTag.Link = UnescapeQuotes(((string)row["Link"]));
							if (row["Description"] is System.DBNull)
								OneVideoTag.Description = "";
							else
								OneVideoTag.Description = UnescapeQuotes((string)row["Description"]);
							video_tag_list.Add(OneVideoTag);
						}

						DS.Dispose();
						DA.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				m_LastError = ex.Message;
			}
			return video_tag_list.ToArray();
		}

		/// <summary>
		/// Reverse of GetVideoTagsInGroup: returns every group that contains the given tag, with
		/// the group names unescaped.
		/// </summary>
		public TagGroup[] GetGroupsForVideoTag(long video_tag_id)
		{
			Collection<TagGroup> group_list = new Collection<TagGroup>();

			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						DbCom.CommandText = "SELECT DISTINCT TagGroups.ID, Name FROM TagGroups JOIN VideoTagInGroup  ON TagGroups.ID = VideoTagInGroup.GroupID WHERE VideoTagInGroup.TargetVideoTagID = '" + video_tag_id.ToString() + "'";

						SqliteDataAdapter DA = new SqliteDataAdapter(DbCom);
						DataSet DS = new DataSet();

						DA.Fill(DS);

						foreach (DataRow row in DS.Tables[0].Rows)
						{
							string tag_name = (string)row["Name"];
							TagGroup one_group = new TagGroup();
							one_group.Name = UnescapeQuotes(tag_name);
							one_group.GroupID = Convert.ToInt32(row["ID"]);
							group_list.Add(one_group);
						}

						DS.Dispose();
						DA.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				m_LastError = ex.Message;
			}
			return group_list.ToArray();
		}

		/// <summary>
		/// Returns the TagTags entries linked through TaggedVideoTags to the given video tag, with
		/// their names unescaped.
		/// </summary>
		public TagInstance[] GetTagsForVideoTag(long video_tag_to_search_for)
		{
			Collection<TagInstance> tag_list = new Collection<TagInstance>();

			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						DbCom.CommandText = "SELECT DISTINCT TagTags.ID, Name FROM TagTags JOIN TaggedVideoTags ON TagTags.ID = TaggedVideoTags.TagTagsID WHERE TaggedVideoTags.TargetVideoTagID = '" + video_tag_to_search_for.ToString() + "'";
						SqliteDataAdapter DA = new SqliteDataAdapter(DbCom);
						DataSet DS = new DataSet();

						DA.Fill(DS);

						foreach (DataRow row in DS.Tables[0].Rows)
						{
							string tag_name = (string)row["Name"];
							TagInstance one_tag = new TagInstance();
							one_tag.Name = UnescapeQuotes(tag_name);
							one_tag.ID = Convert.ToInt32(row["ID"]);
							tag_list.Add(one_tag);
						}

						DS.Dispose();
						DA.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				m_LastError = ex.Message;
			}
			return tag_list.ToArray();
		}

		/// <summary>
		/// Uses the same split, find-or-create and last-ID return as TagThumbs, but links each tag
		/// to one video and clears m_LastError first.
		/// </summary>
		public int TagVideo(long video_id, string entered_keyword_string)
		{
			int InsertedID = -1;
			m_LastError = "";

			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						string[] keywords = entered_keyword_string.Split(new char[] { ',' });
						foreach (string a_keyword in keywords)
						{
							string tag_name = EscapeQuotes(a_keyword.Trim());
							if (tag_name.Length == 0)
								continue;

							DbCom.CommandText = "SELECT ID FROM Tags WHERE Name ='" + tag_name + "'";
							object? tagid = DbCom.ExecuteScalar();
							if (tagid == null || tagid == System.DBNull.Value)
							{
								// tag doesn't exist yet and must be added first
								DbCom.CommandText = "INSERT into Tags (Name) VALUES ('" + tag_name + "')";
								DbCom.ExecuteNonQuery();
								// A Tags row was added, so the cached tag list is cleared and
								// rebuilt on its next read.
								m_AllVideoTags = null;      // invalidate the cache
								DbCom.CommandText = "select last_insert_rowid()";
								object? val = DbCom.ExecuteScalar();
								InsertedID = Convert.ToInt32(val);
							}
							else
							{
								InsertedID = Convert.ToInt32(tagid);
							}
							//now tag the videos

							try
							{
								// A failure on one keyword's link is recorded in m_LastError, and
								// the loop still goes on to the remaining keywords.
								DbCom.CommandText = "INSERT into TaggedVideos (VideoFileID, TagID) VALUES ('" + video_id.ToString() + "','" + InsertedID.ToString() + "')";
								DbCom.ExecuteNonQuery();
							}
							catch (Exception e)
							{
								m_LastError = "Error adding tag " + e.Message;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				m_LastError = ex.Message;
			}
			return InsertedID;
		}

		/// <summary>
		/// Looks up the image's stored path, using ServerPath when it is set and Path otherwise,
		/// then deletes the CompanionImage row.
		/// </summary>
		public void RemoveVideoCompanionImage(long companion_image_id)
		{
			try
			{
				using (DbScope db_scope = BeginDbScope())
				{
					using (SqliteCommand DbCom = Db.CreateCommand())
					{
						m_LastError = "";

						// A failure in the path lookup is only logged; it does not stop the row
						// from being deleted below.
						try
						{
							string? server_file_path = null;

							DbCom.CommandText = "SELECT Path, ServerPath FROM CompanionImage WHERE ID = '" + companion_image_id.ToString() + "'";
							SqliteDataAdapter DA = new SqliteDataAdapter(DbCom);
							DataSet DS = new DataSet();

							DA.Fill(DS);

							if (DS.Tables[0].Rows.Count > 0)
							{
								if (DS.Tables[0].Rows[0]["ServerPath"] is System.DBNull)
								{
									server_file_path = (string)DS.Tables[0].Rows[0]["Path"];
								}
								else
								{
									server_file_path = (string)DS.Tables[0].Rows[0]["ServerPath"];
								}


							}
							DS.Dispose();
							DA.Dispose();
						}
						catch (Exception ex)
						{
							LogString("RemoveVideoCompanionImage - failed to remove server file - " + ex.Message);
						}


						// The delete runs whether or not the lookup found a row. An error from it
						// lands in m_LastError through the outer catch.
						DbCom.CommandText = "DELETE FROM CompanionImage WHERE ID = '" + companion_image_id.ToString() + "'";
						DbCom.ExecuteNonQuery();

					}
				}
			}
			catch (Exception ex)
			{
				m_LastError = ex.Message;
			}
		}
	}
}
