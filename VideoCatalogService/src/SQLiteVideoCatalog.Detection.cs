/*
 * Stores and queries computer-vision results in the SQLite catalog: actor face embeddings,
 * per-thumbnail face detections, scene classification labels, opaque tag-statistics blobs, and tag
 * links that carry a confidence. Every method follows one pattern. It opens the scope returned by
 * BeginDbScope, creates a command, clears m_LastError, and runs one parameterized statement (two
 * in the create-and-return-ID methods). Exceptions are caught and never rethrown: the message goes
 * into m_LastError and the method returns its default (null, an empty or partial array, false or
 * -1). Callers must therefore inspect m_LastError to tell failure from an empty result.
 * Video-level queries reach their rows through Thumbnail.VideoFileID, and timestamps are written
 * as UTC round-trip ("o") ISO 8601 text.
 */
using Microsoft.Data.Sqlite;
using System.Collections.Generic;
using System.Data;

namespace VideoCatalogService
{
    public partial class SQLiteVideoCatalog : VideoCatalog
    {
        // ============ Actor Face Embeddings ============

        public void SaveActorFaceEmbedding(long actorId, byte[] embeddingData, string sourceType, double confidence = 1.0)
        {
            // Any failure, including opening the scope, ends up in the catch below, so the caller
            // sees no exception and must read m_LastError.
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        // Cleared before the work so a message left by an earlier call does not
                        // look like a failure of this one.
                        m_LastError = "";
                        // INSERT OR REPLACE turns a uniqueness conflict into a replacement of the
                        // old row instead of an error, so saving again for the same key overwrites
                        // rather than fails.
                        cmd.CommandText = @"INSERT OR REPLACE INTO ActorFaceEmbedding
                    (ActorID, Embedding, SourceType, CreatedTime, Confidence)
                    VALUES (@actorId, @embedding, @sourceType, @createdTime, @confidence)";
                        cmd.Parameters.AddWithValue("@actorId", actorId);
                        cmd.Parameters.AddWithValue("@embedding", embeddingData);
                        cmd.Parameters.AddWithValue("@sourceType", sourceType);
                        // Stored as text in round-trip format, e.g. 2000-01-01T12:00:00.0000000Z,
                        // which sorts correctly as a string.
                        cmd.Parameters.AddWithValue("@createdTime", System.DateTime.UtcNow.ToString("o"));
                        cmd.Parameters.AddWithValue("@confidence", confidence);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
        }

        public byte[]? GetActorFaceEmbedding(long actorId)
        {
            // Stays null when the query fails, so null means either "no embedding" or "error";
            // m_LastError tells them apart.
            byte[]? result = null;
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        // LIMIT 1 guarantees a single blob even if several rows exist for the
                        // actor.
                        cmd.CommandText = @"SELECT Embedding FROM ActorFaceEmbedding WHERE ActorID = @actorId LIMIT 1";
                        cmd.Parameters.AddWithValue("@actorId", actorId);
                        object? res = cmd.ExecuteScalar();
                        // ExecuteScalar yields null when no row matches and DBNull for a NULL
                        // column; the as-cast maps both, and any non-blob value, to null.
                        result = res as byte[];
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
            return result;
        }

        public (long ActorID, byte[] Embedding, string SourceType)[] GetAllActorEmbeddings()
        {
            // Collected in a list and converted at the end, so rows read before an exception are
            // still returned, as a partial array.
            var results = new System.Collections.Generic.List<(long, byte[], string)>();
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        // The inner join drops embeddings whose ActorID has no Actor row, so
                        // orphaned embeddings are never matched against. There is no ORDER BY, so
                        // row order is whatever SQLite produces.
                        cmd.CommandText = @"SELECT e.ActorID, e.Embedding, e.SourceType FROM ActorFaceEmbedding e INNER JOIN Actor a ON a.ID = e.ActorID";
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                long actorId = reader.GetInt64(0);
                                // The direct cast expects a blob; a NULL Embedding would throw
                                // here, stop the loop and leave only the earlier rows in the
                                // result.
                                byte[] embedding = (byte[])reader["Embedding"];
                                // A NULL SourceType becomes an empty string, so callers never
                                // receive null for it.
                                string sourceType = reader["SourceType"] as string ?? "";
                                results.Add((actorId, embedding, sourceType));
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
            return results.ToArray();
        }

        /// <summary>
        /// Paged variant of GetAllActorEmbeddings with the same join filter and row shape, for
        /// walking the table in chunks.
        /// </summary>
        public (long ActorID, byte[] Embedding, string SourceType)[] GetActorEmbeddingsPage(int skip, int take)
        {
            var results = new System.Collections.Generic.List<(long, byte[], string)>();
            // A zero or negative page size returns an empty array without touching the database or
            // m_LastError.
            if (take <= 0) return results.ToArray();
            // A negative offset is clamped to the start, e.g. skip -5, take 10 reads the first ten
            // rows.
            if (skip < 0) skip = 0;
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        // ORDER BY e.ID gives a stable order, so consecutive pages neither overlap
                        // nor skip rows while the table is unchanged; e.g. skip 20, take 10
                        // returns the 21st to 30th joined rows by embedding ID. The join applies
                        // before LIMIT/OFFSET, so orphaned embeddings do not consume page slots.
                        cmd.CommandText = @"SELECT e.ActorID, e.Embedding, e.SourceType FROM ActorFaceEmbedding e INNER JOIN Actor a ON a.ID = e.ActorID ORDER BY e.ID LIMIT @take OFFSET @skip";
                        cmd.Parameters.AddWithValue("@take", take);
                        cmd.Parameters.AddWithValue("@skip", skip);
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                long actorId = reader.GetInt64(0);
                                byte[] embedding = (byte[])reader["Embedding"];
                                string sourceType = reader["SourceType"] as string ?? "";
                                results.Add((actorId, embedding, sourceType));
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
            return results.ToArray();
        }

        public void DeleteActorFaceEmbedding(long actorId)
        {
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        // Removes every embedding row for the actor, not just one; no rows
                        // matching is not an error.
                        cmd.CommandText = @"DELETE FROM ActorFaceEmbedding WHERE ActorID = @actorId";
                        cmd.Parameters.AddWithValue("@actorId", actorId);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
        }

        // ============ Face Detections ============

        public void AddVideoFaceDetection(long thumbnailId, int faceIndex, string? boundingBox, byte[]? embedding, long? matchedActorId, double confidence)
        {
            // Each call inserts a new row with plain INSERT, so calling twice for the same
            // thumbnail and face index stores two rows unless a table constraint rejects the
            // second.
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        cmd.CommandText = @"INSERT INTO VideoFaceDetection
                    (ThumbnailID, FaceIndex, BoundingBox, Embedding, MatchedActorID, Confidence, DetectionTime)
                    VALUES (@thumbnailId, @faceIndex, @boundingBox, @embedding, @matchedActorId, @confidence, @detectionTime)";
                        cmd.Parameters.AddWithValue("@thumbnailId", thumbnailId);
                        cmd.Parameters.AddWithValue("@faceIndex", faceIndex);
                        // Nullable arguments are mapped to DBNull.Value so the column stores SQL
                        // NULL; passing a C# null as a parameter value would not do that.
                        cmd.Parameters.AddWithValue("@boundingBox", (object?)boundingBox ?? System.DBNull.Value);
                        cmd.Parameters.AddWithValue("@embedding", (object?)embedding ?? System.DBNull.Value);
                        // The nullable long needs the explicit HasValue check because ?? cannot
                        // mix a boxed long and DBNull without the object cast.
                        cmd.Parameters.AddWithValue("@matchedActorId", matchedActorId.HasValue ? (object)matchedActorId.Value : System.DBNull.Value);
                        cmd.Parameters.AddWithValue("@confidence", confidence);
                        cmd.Parameters.AddWithValue("@detectionTime", System.DateTime.UtcNow.ToString("o"));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
        }

        /// <summary>
        /// Returns full detection records for one thumbnail, in unspecified order since the query
        /// has no ORDER BY.
        /// </summary>
        public VideoFaceDetectionDTO[] GetFaceDetectionsForThumbnail(long thumbnailId)
        {
            var results = new System.Collections.Generic.List<VideoFaceDetectionDTO>();
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        cmd.CommandText = @"SELECT ID, ThumbnailID, FaceIndex, BoundingBox, Embedding, MatchedActorID, Confidence
                    FROM VideoFaceDetection WHERE ThumbnailID = @thumbnailId";
                        cmd.Parameters.AddWithValue("@thumbnailId", thumbnailId);
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // NULL columns are replaced by defaults: FaceIndex and Confidence
                                // become 0, and MatchedActorID becomes -1 as the "no match"
                                // marker, unlike GetVideoFaceDetections which reports no match as
                                // null.
                                var dto = new VideoFaceDetectionDTO
                                {
                                    ID = reader.GetInt64(0),
                                    ThumbnailID = reader.GetInt64(1),
                                    FaceIndex = reader.IsDBNull(2) ? 0 : reader.GetInt32(2),
                                    BoundingBox = reader.IsDBNull(3) ? null : reader.GetString(3),
                                    Embedding = reader.IsDBNull(4) ? null : (byte[])reader["Embedding"],
                                    MatchedActorID = reader.IsDBNull(5) ? -1 : reader.GetInt64(5),
                                    Confidence = reader.IsDBNull(6) ? 0 : reader.GetDouble(6)
                                };
                                results.Add(dto);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
            return results.ToArray();
        }

        /// <summary>
        /// Collects the detections of every thumbnail of one video, giving thumbnail, matched actor
        /// and confidence per face.
        /// </summary>
        public (long ThumbnailID, long? MatchedActorID, double Confidence)[] GetVideoFaceDetections(long videoId)
        {
            var results = new System.Collections.Generic.List<(long, long?, double)>();
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        // The join to Thumbnail is what scopes the detections to the video;
                        // detections whose thumbnail row is missing are excluded.
                        cmd.CommandText = @"SELECT vfd.ThumbnailID, vfd.MatchedActorID, vfd.Confidence
                    FROM VideoFaceDetection vfd
                    JOIN Thumbnail t ON vfd.ThumbnailID = t.ID
                    WHERE t.VideoFileID = @videoId";
                        cmd.Parameters.AddWithValue("@videoId", videoId);
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                long thumbId = reader.GetInt64(0);
                                // A NULL MatchedActorID stays null here, so a caller can count
                                // unmatched faces separately from matched ones.
                                long? actId = reader.IsDBNull(1) ? (long?)null : reader.GetInt64(1);
                                // Confidence is read without a NULL check, so a NULL confidence
                                // raises an exception, which ends the loop and returns the rows
                                // gathered so far.
                                double conf = reader.GetDouble(2);
                                results.Add((thumbId, actId, conf));
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
            return results.ToArray();
        }

        // ============ Scene Classifications ============

        public void SaveSceneClassification(long thumbnailId, string label, double confidence, string? modelName, string? classificationType, string? boundingBox = null)
        {
            // Plain INSERT: every call adds a row, so re-classifying a thumbnail without first
            // calling DeleteSceneClassifications keeps the old labels alongside the new ones.
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        // ModelName, ClassificationType and BoundingBox are optional and stored as
                        // NULL when not given; Label and Confidence are always written.
                        cmd.CommandText = @"INSERT INTO SceneClassification
                    (ThumbnailID, Label, Confidence, ModelName, ClassificationType, BoundingBox, CreatedTime)
                    VALUES (@thumbnailId, @label, @confidence, @modelName, @classificationType, @boundingBox, @createdTime)";
                        cmd.Parameters.AddWithValue("@thumbnailId", thumbnailId);
                        cmd.Parameters.AddWithValue("@label", label);
                        cmd.Parameters.AddWithValue("@confidence", confidence);
                        cmd.Parameters.AddWithValue("@modelName", (object?)modelName ?? System.DBNull.Value);
                        cmd.Parameters.AddWithValue("@classificationType", (object?)classificationType ?? System.DBNull.Value);
                        cmd.Parameters.AddWithValue("@boundingBox", (object?)boundingBox ?? System.DBNull.Value);
                        cmd.Parameters.AddWithValue("@createdTime", System.DateTime.UtcNow.ToString("o"));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
        }
        //store collected statistics about tags contained in a certain vocabulary
        public void SaveTagStatistics(string modelName, string vocabularyHash, int tagCount, int frameCount, byte[] stats)
        {
            // Upsert keyed on VocabularyHash: the first save inserts, later saves with the same
            // hash overwrite model, counts, blob and time in place.
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        // ON CONFLICT(VocabularyHash) only works if that column has a unique index
                        // or constraint; otherwise SQLite rejects the statement and the error
                        // lands in m_LastError.
                        cmd.CommandText = @"INSERT INTO TagStatistics
                        (ModelName, VocabularyHash, TagCount, FrameCount, Stats, UpdatedTime)
                    VALUES (@model, @hash, @tagCount, @frameCount, @stats, @updated)
                    ON CONFLICT(VocabularyHash) DO UPDATE SET
                        ModelName = @model, TagCount = @tagCount, FrameCount = @frameCount,
                        Stats = @stats, UpdatedTime = @updated";
                        // A null model name is stored as SQL NULL, including on the update path,
                        // which clears any earlier name.
                        cmd.Parameters.AddWithValue("@model", modelName ?? (object)System.DBNull.Value);
                        cmd.Parameters.AddWithValue("@hash", vocabularyHash);
                        cmd.Parameters.AddWithValue("@tagCount", tagCount);
                        cmd.Parameters.AddWithValue("@frameCount", frameCount);
                        // The statistics are an opaque blob; this class stores and returns the
                        // bytes unchanged and never interprets them.
                        cmd.Parameters.AddWithValue("@stats", stats);
                        cmd.Parameters.AddWithValue("@updated", System.DateTime.UtcNow.ToString("o"));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
        }

        /// <summary>
        /// Returns the blob saved by SaveTagStatistics for the same hash, or null when there is
        /// none or the query failed.
        /// </summary>
        public byte[]? GetTagStatistics(string vocabularyHash)
        {
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        cmd.CommandText = @"SELECT Stats FROM TagStatistics WHERE VocabularyHash = @hash";
                        cmd.Parameters.AddWithValue("@hash", vocabularyHash);
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            // Returning from inside the using blocks still disposes the reader,
                            // command and scope; only the first matching row is read.
                            if (reader.Read())
                                return (byte[])reader["Stats"];
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Returns every classification of one thumbnail as a tuple, with NULL type and box passed
        /// through as null.
        /// </summary>
        public (long ID, string Label, double Confidence, string? ClassificationType, string? BoundingBox)[] GetSceneClassifications(long thumbnailId)
        {
            var results = new System.Collections.Generic.List<(long, string, double, string?, string?)>();
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        cmd.CommandText = @"SELECT ID, Label, Confidence, ClassificationType, BoundingBox
                    FROM SceneClassification WHERE ThumbnailID = @thumbnailId";
                        cmd.Parameters.AddWithValue("@thumbnailId", thumbnailId);
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                long id = reader.GetInt64(0);
                                // Label and Confidence are read without NULL checks, so a NULL in
                                // either throws and the result keeps only the rows read before it.
                                string label = reader.GetString(1);
                                double confidence = reader.GetDouble(2);
                                string? type = reader.IsDBNull(3) ? null : reader.GetString(3);
                                string? bbox = reader.IsDBNull(4) ? null : reader.GetString(4);
                                results.Add((id, label, confidence, type, bbox));
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
            return results.ToArray();
        }

        /// <summary>
        /// Flattens the classifications of all thumbnails of a video into one list.
        /// </summary>
        public (long ThumbnailID, string Label, double Confidence)[] GetSceneClassificationsForVideo(long videoId)
        {
            var results = new System.Collections.Generic.List<(long, string, double)>();
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        // Sorted by confidence, highest first, across all of the video's
                        // thumbnails, so the first entry is the single strongest label in the
                        // video.
                        cmd.CommandText = @"SELECT sc.ThumbnailID, sc.Label, sc.Confidence
                    FROM SceneClassification sc
                    JOIN Thumbnail t ON sc.ThumbnailID = t.ID
                    WHERE t.VideoFileID = @videoId
                    ORDER BY sc.Confidence DESC";
                        cmd.Parameters.AddWithValue("@videoId", videoId);
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                long thumbId = reader.GetInt64(0);
                                string label = reader.GetString(1);
                                double confidence = reader.GetDouble(2);
                                results.Add((thumbId, label, confidence));
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
            return results.ToArray();
        }

        public void DeleteSceneClassifications(long thumbnailId)
        {
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        // Clears all labels of one thumbnail, typically before
                        // SaveSceneClassification writes a fresh set.
                        cmd.CommandText = @"DELETE FROM SceneClassification WHERE ThumbnailID = @thumbnailId";
                        cmd.Parameters.AddWithValue("@thumbnailId", thumbnailId);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
        }

        public void DeleteSceneClassificationsForVideo(long videoId)
        {
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        // The subquery picks every thumbnail of the video, so one statement clears
                        // the labels of all of them; a video with no thumbnails deletes nothing.
                        cmd.CommandText = @"DELETE FROM SceneClassification WHERE ThumbnailID IN
                    (SELECT ID FROM Thumbnail WHERE VideoFileID = @videoId)";
                        cmd.Parameters.AddWithValue("@videoId", videoId);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
        }

        /// <summary>
        /// Finds thumbnails whose label contains the search text with at least the given
        /// confidence; by default only labels at 0.5 or above count.
        /// </summary>
        public long[] SearchThumbnailIdsBySceneLabel(string label, double minConfidence = 0.5)
        {
            var results = new System.Collections.Generic.List<long>();
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        // DISTINCT keeps each thumbnail once even when several of its labels
                        // match.
                        cmd.CommandText = @"SELECT DISTINCT ThumbnailID FROM SceneClassification
                    WHERE Label LIKE @label AND Confidence >= @minConfidence
                    ORDER BY Confidence DESC";
                        // The text is wrapped in % on both sides for a substring match, e.g. "car"
                        // also matches "race car". SQLite's LIKE ignores ASCII case by default,
                        // and any % or _ in the input acts as a wildcard.
                        cmd.Parameters.AddWithValue("@label", $"%{label}%");
                        cmd.Parameters.AddWithValue("@minConfidence", minConfidence);
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                results.Add(reader.GetInt64(0));
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
            return results.ToArray();
        }

        /// <summary>
        /// Lists each label once, in ascending order, for building filter or vocabulary lists.
        /// </summary>
        public string[] GetDistinctSceneLabels()
        {
            var results = new System.Collections.Generic.List<string>();
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        // A NULL Label would make GetString throw and end the list early.
                        cmd.CommandText = @"SELECT DISTINCT Label FROM SceneClassification ORDER BY Label";
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                results.Add(reader.GetString(0));
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
            return results.ToArray();
        }

        /// <summary>
        /// Reports whether the thumbnail has at least one classification row, so callers can skip
        /// frames already processed.
        /// </summary>
        public bool HasSceneClassifications(long thumbnailId)
        {
            bool result = false;
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        cmd.CommandText = @"SELECT COUNT(*) FROM SceneClassification WHERE ThumbnailID = @thumbnailId";
                        cmd.Parameters.AddWithValue("@thumbnailId", thumbnailId);
                        // COUNT(*) always yields one integer row, so the null-forgiving cast is
                        // sound; on any error the method returns false.
                        result = (long)cmd.ExecuteScalar()! > 0;
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Looks a tag up by exact name and creates it only when absent. It returns the existing or
        /// new ID, or -1 if either step fails.
        /// </summary>
        public long GetOrCreateSceneTag(string label, int keywordType)
        {
            long tagId = -1;
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        // The lookup matches on Name only, so an existing tag is returned as is
                        // even if its KeywordType or colour differs from the arguments.
                        cmd.CommandText = @"SELECT ID FROM Tags WHERE Name = @name";
                        cmd.Parameters.AddWithValue("@name", label);
                        object? result = cmd.ExecuteScalar();
                        if (result != null)
                        {
                            tagId = System.Convert.ToInt64(result);
                        }
                        else
                        {
                            // The colour depends only on keywordType: 1, 3 and 4 get their own
                            // values, and every other value, e.g. 2 or 0, falls to the default.
                            uint tagColor = keywordType switch
                            {
                                1 => 0xFF0000FF, // AIObject - Red
                                3 => 0xFFE67E22, // AIScene
                                4 => 0xFF9B59B6, // AIAnimal
                                _ => 0xFF00FF00  // Manual - Green
                            };
                            // New tags are top-level: TagParentID is always -1.
                            cmd.CommandText = @"INSERT INTO Tags (Name, Color, TagParentID, KeywordType) VALUES (@name, @color, -1, @keywordType)";
                            // The same command is reused, so the lookup's parameter must be
                            // cleared before the insert's parameters are added.
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@name", label);
                            cmd.Parameters.AddWithValue("@color", tagColor);
                            cmd.Parameters.AddWithValue("@keywordType", keywordType);
                            cmd.ExecuteNonQuery();
                            // last_insert_rowid() is per connection, so it must run on this same
                            // command and connection right after the insert to get the new tag's
                            // ID.
                            cmd.CommandText = "select last_insert_rowid()";
                            object? insertResult = cmd.ExecuteScalar();
                            tagId = System.Convert.ToInt64(insertResult);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
                LogString("GetOrCreateSceneTag error: " + ex.Message);
            }
            return tagId;
        }

        /// <summary>
        /// Links a tag to a video. When the link already exists, it keeps the higher of the stored
        /// and the new confidence.
        /// </summary>
        public void TagVideoWithConfidence(long videoId, long tagId, double confidence)
        {
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        // The subquery reads the current confidence for this video and tag and
                        // takes the two-argument scalar MAX with the new value. COALESCE falls
                        // back to the new value when no row exists. E.g. stored 0.7, new 0.5 gives
                        // 0.7; stored 0.4, new 0.9 gives 0.9; no row, new 0.5 gives 0.5.
                        cmd.CommandText = @"INSERT OR REPLACE INTO TaggedVideos (VideoFileID, TagID, Confidence)
                    VALUES (@videoId, @tagId,
                        COALESCE(
                            (SELECT MAX(Confidence, @confidence) FROM TaggedVideos WHERE VideoFileID = @videoId AND TagID = @tagId),
                            @confidence
                        )
                    )";
                        cmd.Parameters.AddWithValue("@videoId", videoId);
                        cmd.Parameters.AddWithValue("@tagId", tagId);
                        cmd.Parameters.AddWithValue("@confidence", confidence);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
                LogString("TagVideoWithConfidence error: " + ex.Message);
            }
        }

        /// <summary>
        /// Links a tag to a thumbnail with the given confidence.
        /// </summary>
        public void TagThumbnailWithConfidence(long thumbnailId, long tagId, double confidence)
        {
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        // Unlike TagVideoWithConfidence there is no MAX merge, so when a
                        // conflicting row is replaced the new confidence wins even if lower, e.g.
                        // 0.9 then 0.3 leaves 0.3.
                        cmd.CommandText = @"INSERT OR REPLACE INTO TaggedThumbnails (ThumbnailID, TagID, Confidence)
                    VALUES (@thumbnailId, @tagId, @confidence)";
                        cmd.Parameters.AddWithValue("@thumbnailId", thumbnailId);
                        cmd.Parameters.AddWithValue("@tagId", tagId);
                        cmd.Parameters.AddWithValue("@confidence", confidence);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
                LogString("TagThumbnailWithConfidence error: " + ex.Message);
            }
        }

        /// <summary>
        /// Inserts a trained tag, always enabled, and returns its new row ID, or -1 if the insert
        /// failed.
        /// </summary>
        public long CreateTrainedTag(string name, string parentLabel, string modelId)
        {
            long tagId = -1;
            try
            {
                using (BeginDbScope())
                {
                    using (SqliteCommand cmd = Db.CreateCommand())
                    {
                        m_LastError = "";
                        cmd.CommandText = @"INSERT INTO TrainedTag (Name, ParentLabel, Enabled, ModelId, CreatedTime)
                    VALUES (@name, @parentLabel, 1, @modelId, @createdTime)";
                        cmd.Parameters.AddWithValue("@name", name);
                        // Null parent label or model ID are stored as SQL NULL rather than failing
                        // the insert.
                        cmd.Parameters.AddWithValue("@parentLabel", parentLabel ?? (object)System.DBNull.Value);
                        cmd.Parameters.AddWithValue("@modelId", modelId ?? (object)System.DBNull.Value);
                        cmd.Parameters.AddWithValue("@createdTime", System.DateTime.UtcNow.ToString("o"));
                        cmd.ExecuteNonQuery();
                        // Read on the same command and connection straight after the insert,
                        // because last_insert_rowid() reports the latest insert on that
                        // connection.
                        cmd.CommandText = "select last_insert_rowid()";
                        tagId = System.Convert.ToInt64(cmd.ExecuteScalar());
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
                LogString("CreateTrainedTag error: " + ex.Message);
            }
            return tagId;
        }
    }
}
