/*
 * Stores and reads catalog data in a SQLite database: thumbnails with their image bytes, row
 * counts for a few tables, free-form property/value pairs on video files and thumbnails, property
 * metadata grouped by aspect, and tags with their use counts. Most methods follow one pattern:
 * they clear m_LastError, open a DbScope and a command on Db, run one or more SQL statements, and
 * on any exception put the message into m_LastError and return a default value instead of
 * throwing. Callers must therefore check m_LastError to tell an empty result from a failure. Text
 * spliced into SQL goes through EscapeQuotes and is read back through UnescapeQuotes.
 * GetPropertyMeta fills m_PropertyMetaCache per property, and the methods that write or delete
 * PropertyMeta rows evict the entries they touch.
 */
using Microsoft.Data.Sqlite;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace VideoCatalogService;

public partial class SQLiteVideoCatalog : VideoCatalog
{
    /// <summary>
    /// Inserts a thumbnail row, writes the new row id into thumbnail_entry.ID and returns it. It
    /// returns -1, with m_LastError set, if the insert or id query throws. Only the image bytes are
    /// bound as a parameter. The numeric values are formatted into the SQL text.
    /// </summary>
    public long AddVideoThumbnail(ThumbnailEntry thumbnail_entry)
    {
        long thumbnail_id = -1;
        m_LastError = "";
        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();
            long video_file_id = thumbnail_entry.VideoFileID;
            byte[] ar = thumbnail_entry.Image;
            long width = thumbnail_entry.Width;
            long height = thumbnail_entry.Height;
            // Uses invariant culture with six decimals, so 12.5 seconds becomes "12.500000"
            // whatever the current culture's decimal separator. The value goes into the column
            // named FrameTimeMS, and GetThumbnail reads that column back into FrameTimeS
            // unchanged.
            string frame_time_str = string.Format(NumberFormatInfo.InvariantInfo, "{0:f6}", thumbnail_entry.FrameTimeS);
            long frame_no = thumbnail_entry.FrameNo;

            // With INSERT OR REPLACE, a row that collides with an existing unique key replaces
            // that row instead of failing. Which columns count as unique is set by the table
            // definition.
            cmd.CommandText = "INSERT OR REPLACE into Thumbnail (VideoFileID, Image, Width, Height, FrameTimeMS, FrameNo) VALUES ('" + video_file_id.ToString() + "',@photo,'" + width.ToString() + "','" + height.ToString() + "','" + frame_time_str + "','" + frame_no.ToString() + "')";
            cmd.Parameters.AddWithValue("@photo", ar);
            cmd.ExecuteNonQuery();

            // The photo parameter is dropped before the command object is reused for the row id
            // query.
            cmd.Parameters.Clear();
            // last_insert_rowid reports the rowid of the latest successful insert on this
            // connection. It must run on the same command's connection right after the insert to
            // get this thumbnail's id.
            cmd.CommandText = "select last_insert_rowid()";

            object val = cmd.ExecuteScalar();
            // A one-element array is built because TagThumbs takes an array of thumbnail ids.
            long[] tids = new long[1];
            thumbnail_id = System.Convert.ToInt64(val);

            tids[0] = thumbnail_id;
            thumbnail_entry.ID = thumbnail_id;

            // Tagging is skipped for a null or empty keyword. If TagThumbs throws, thumbnail_id is
            // already assigned, so the id is still returned while m_LastError holds the message.
            if (thumbnail_entry.Keyword != "" && thumbnail_entry.Keyword != null)
            {
                TagThumbs(tids, thumbnail_entry.Keyword);
            }
        }
        catch (Exception e)
        {
            m_LastError = "Error adding thumbnail to database : " + e.Message;
        }
        return thumbnail_id;
    }

    /// <summary>
    /// Finds every VideoFile row whose path matches and hands each id to RemoveVideoByID. Several
    /// matching rows are all removed, and no match does nothing.
    /// </summary>
    public void DeleteVideoFile(string file_path)
    {
        m_LastError = "";
        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();

            SqliteDataAdapter da = new SqliteDataAdapter(cmd);
            DataSet ds = new DataSet();
            // The comparison uses the collation named WINPATH. SQLite rejects the query if no such
            // collation is registered on the connection, and the error then lands in m_LastError.
            cmd.CommandText = "SELECT ID FROM VideoFile WHERE FilePath='" + EscapeQuotes(file_path) + "' COLLATE WINPATH";
            da.Fill(ds);
            foreach (DataRowView v in ds.Tables[0].DefaultView)
            {
                long video_file_id = Convert.ToInt64(v["ID"]);
                RemoveVideoByID(video_file_id);
            }
            ds.Dispose();
            da.Dispose();
        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }
    }

    /// <summary>
    /// Removes every CompanionImage and ActorCompanionImage row stored under the given path. For
    /// each CompanionImage removed, any CoverImages row that used it as front or back cover is set
    /// to -1, so no cover keeps the deleted id.
    /// </summary>
    public void DeleteImageCompanionFile(string file_path)
    {
        m_LastError = "";
        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();

            SqliteDataAdapter da = new SqliteDataAdapter(cmd);
            DataSet ds = new DataSet();
            cmd.CommandText = "SELECT ID FROM CompanionImage WHERE Path='" + EscapeQuotes(file_path) + "'";
            da.Fill(ds);
            // The rows were already loaded into ds by Fill, so changing cmd.CommandText inside
            // this loop does not disturb the iteration.
            foreach (DataRowView v in ds.Tables[0].DefaultView)
            {
                long id = Convert.ToInt64(v["ID"]);
                cmd.CommandText = "DELETE FROM CompanionImage WHERE ID = '" + id.ToString() + "'";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "UPDATE CoverImages SET FrontCoverID=-1 WHERE FrontCoverID='" + id.ToString() + "'";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "UPDATE CoverImages SET BackCoverID=-1 WHERE BackCoverID='" + id.ToString() + "'";
                cmd.ExecuteNonQuery();
            }

            // Clear drops the rows but keeps the table, so the second Fill loads the actor rows
            // into the same Tables[0] read below.
            ds.Clear();
            // The text must be set again here because the loop above left its last UPDATE
            // statement in the command that the adapter uses.
            cmd.CommandText = "SELECT ID FROM ActorCompanionImage WHERE Path='" + EscapeQuotes(file_path) + "'";
            da.Fill(ds);
            foreach (DataRowView v in ds.Tables[0].DefaultView)
            {
                long id = Convert.ToInt64(v["ID"]);
                cmd.CommandText = "DELETE FROM ActorCompanionImage WHERE ID = '" + id.ToString() + "'";
                cmd.ExecuteNonQuery();
            }

            ds.Dispose();
            da.Dispose();
        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }
    }

    /// <summary>
    /// Returns the row count of the named table, or 0 when the query fails, with the reason in
    /// m_LastError. The name is pasted into the SQL as is, and the four callers below each pass a
    /// fixed table name.
    /// </summary>
    private long GetCountForTable(string table)
    {
        m_LastError = "";
        long count = 0;
        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();

            SqliteDataAdapter da = new SqliteDataAdapter(cmd);
            DataSet ds = new DataSet();
            cmd.CommandText = "SELECT Count(*) FROM " + table;
            da.Fill(ds);
            // COUNT(*) always yields one row, so this check only guards an unexpected empty
            // result.
            if (ds.Tables[0].Rows.Count > 0)
            {
                count = Convert.ToInt64(ds.Tables[0].Rows[0][0]);
            }
            ds.Dispose();
            da.Dispose();
        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }
        return count;
    }

    /// <summary>
    /// Like the other three counters, it returns 0 for both an empty table and a failed query.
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

    public long GetNofThumbnails()
    {
        return GetCountForTable("Thumbnail");
    }

    /// <summary>
    /// Writes one property value for a video with INSERT OR REPLACE. If the table has a unique key
    /// over video id and property, a second call for the same pair overwrites the value instead of
    /// adding a row.
    /// </summary>
    public void SetVideoFileExtendedProperty(long video_file_id, string property, string value)
    {
        m_LastError = "";
        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();
            cmd.CommandText = "INSERT or REPLACE into VideoFileProperty (VideoFileID,Property,Value) VALUES ('" + video_file_id.ToString() + "','" + EscapeQuotes(property) + "','" + EscapeQuotes(value) + "')";
            cmd.ExecuteNonQuery();
        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }
    }

    // one query for the whole library
    public ExtendedPropertyVideoValue[] GetAllExtendedPropertyValues(string property_name)
    {
        // Returns null, not an empty array, when no video has the property or the query fails,
        // because rv is only created when the first row is read.
        m_LastError = "";
        List<ExtendedPropertyVideoValue> rv = null;
        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();
            cmd.CommandText = "SELECT VideoFileID, Value FROM VideoFileProperty WHERE Property = @prop";
            cmd.Parameters.AddWithValue("@prop", property_name);
            using SqliteDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                rv ??= new List<ExtendedPropertyVideoValue>();
                ExtendedPropertyVideoValue epv = new ExtendedPropertyVideoValue();
                epv.VideoID = Convert.ToInt64(dr.GetValue(0));
                // A NULL Value column is passed on to UnescapeQuotes as null rather than read as a
                // string.
                epv.Value = UnescapeQuotes(dr.IsDBNull(1) ? null : dr.GetString(1));
                rv.Add(epv);
            }
        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }
        return rv?.ToArray();
    }

    /// <summary>
    /// Returns every property/value pair of one video. It returns null when the video has none or
    /// the query fails, whereas GetThumbnailExtendedProperty returns an empty array in those cases.
    /// </summary>
    public ExtendedProperty[] GetVideoFileExtendedProperty(long video_file_id)
    {
        m_LastError = "";
        ExtendedProperty[] rv = null;
        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();
            SqliteDataAdapter da = new SqliteDataAdapter(cmd);
            DataSet ds = new DataSet();
            cmd.CommandText = "SELECT Property, Value FROM VideoFileProperty WHERE VideoFileID = '" + video_file_id.ToString() + "'";
            da.Fill(ds);
            int count = ds.Tables[0].Rows.Count;
            if (count > 0)
            {
                // The array is sized from the filled table's row count, so pos ends exactly at
                // count.
                rv = new ExtendedProperty[count];
                int pos = 0;
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    rv[pos] = new ExtendedProperty();
                    rv[pos].Property = UnescapeQuotes(dr["Property"] as string);
                    rv[pos].Value = UnescapeQuotes(dr["Value"] as string);
                    pos++;
                }
            }
            ds.Dispose();
            da.Dispose();

        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }
        return rv;
    }

    /// <summary>
    /// Same write as SetVideoFileExtendedProperty, but keyed by thumbnail id in ThumbnailProperty.
    /// </summary>
    public void SetThumbnailExtendedProperty(long thumbnail_id, string property, string value)
    {
        m_LastError = "";
        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();
            cmd.CommandText = "INSERT or REPLACE into ThumbnailProperty (ThumbnailID,Property,Value) VALUES ('" + thumbnail_id.ToString() + "','" + EscapeQuotes(property) + "','" + EscapeQuotes(value) + "')";
            cmd.ExecuteNonQuery();
        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }
    }

    /// <summary>
    /// Returns an empty array when the thumbnail has no properties or the query fails, since rv
    /// starts as an empty collection.
    /// </summary>
    public ExtendedProperty[] GetThumbnailExtendedProperty(long thumbnail_id)
    {
        m_LastError = "";
        Collection<ExtendedProperty> rv = new Collection<ExtendedProperty>();
        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();
            SqliteDataAdapter da = new SqliteDataAdapter(cmd);
            DataSet ds = new DataSet();
            cmd.CommandText = "SELECT Property, Value FROM ThumbnailProperty WHERE ThumbnailID = '" + thumbnail_id.ToString() + "'";
            da.Fill(ds);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                ExtendedProperty ep = new ExtendedProperty();
                ep.Property = UnescapeQuotes(dr["Property"] as string);
                ep.Value = UnescapeQuotes(dr["Value"] as string);
                rv.Add(ep);
            }
            ds.Dispose();
            da.Dispose();
        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }
        return rv.ToArray();
    }

    /// <summary>
    /// Writes one aspect/value pair for a property, then evicts that property from
    /// m_PropertyMetaCache so the next GetPropertyMeta reads the database again. If the write
    /// throws, the eviction is skipped and the old cache entry stays.
    /// </summary>
    public void SetPropertyMeta(string property, string aspect, string value)
    {
        m_LastError = "";
        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();
            cmd.CommandText = "INSERT or REPLACE into PropertyMeta (Property,Aspect,Value) VALUES ('" + EscapeQuotes(property) + "','" + EscapeQuotes(aspect) + "','" + EscapeQuotes(value) + "')";
            cmd.ExecuteNonQuery();
            m_PropertyMetaCache.TryRemove(property, out _);
        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }
    }

    /// <summary>
    /// Returns the distinct aspect/value pairs of a property. Repeated calls are served from
    /// m_PropertyMetaCache. A cache hit returns the very array stored in the cache and leaves
    /// m_LastError as it was. A null property is never cached and always queries.
    /// </summary>
    public PropertyMeta[] GetPropertyMeta(string property)
    {
        if (property is not null && m_PropertyMetaCache.TryGetValue(property, out PropertyMeta[] cached))
            return cached;

        m_LastError = "";
        PropertyMeta[] rv = null;
        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();
            cmd.CommandText = "SELECT DISTINCT Aspect, Value FROM PropertyMeta WHERE Property = '" + EscapeQuotes(property) + "'";
            List<PropertyMeta> res = new List<PropertyMeta>();
            using (SqliteDataReader dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                    res.Add(new PropertyMeta(UnescapeQuotes(dr.GetValue(0) as string), UnescapeQuotes(dr.GetValue(1) as string)));
            }
            rv = res.ToArray();
            // Only a successful read reaches this line. An empty result is cached as an empty
            // array. After a failure nothing is cached and the next call queries again.
            if (property is not null && rv is not null)
                m_PropertyMetaCache[property] = rv;
        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }
        // Null on failure, since rv is only assigned after the reader finishes.
        return rv;
    }

    // returns the PropertyMeta entries of the given property for the aspects with the given names only,
    // in one IN(...) query
    public PropertyMeta[] GetPropertyMetaForAspects(string property, string[] aspects)
    {
        // Null or empty aspects return an empty array without touching the database.
        m_LastError = "";
        if ((aspects is null) || (aspects.Length == 0))
            return Array.Empty<PropertyMeta>();

        // served from the cache when a prior query for this property is cached
        if ((property is not null) && m_PropertyMetaCache.TryGetValue(property, out PropertyMeta[] cached))
        {
            // Filtering a cached full list: if the cache holds aspects A, B and C and aspects is
            // ["A","C"], the A and C entries come back in cached order. Duplicate names in aspects
            // have no effect. This partial result is never written to the cache.
            HashSet<string> wanted = new HashSet<string>(aspects);
            List<PropertyMeta> filtered = new List<PropertyMeta>();
            foreach (PropertyMeta pm in cached)
                if (wanted.Contains(pm.Aspect))
                    filtered.Add(pm);
            return filtered.ToArray();
        }

        List<PropertyMeta> rv = new List<PropertyMeta>();
        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();
            // Builds the IN list with each escaped aspect in single quotes and a comma before
            // every item but the first.
            StringBuilder in_list = new StringBuilder();
            for (int i = 0; i < aspects.Length; i++)
            {
                if (i > 0)
                    in_list.Append(',');
                in_list.Append('\'').Append(EscapeQuotes(aspects[i])).Append('\'');
            }
            cmd.CommandText = "SELECT DISTINCT Aspect, Value FROM PropertyMeta WHERE Property = '" + EscapeQuotes(property)
                            + "' AND Aspect IN (" + in_list + ")";
            using SqliteDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
                rv.Add(new PropertyMeta(UnescapeQuotes(dr.GetValue(0) as string), UnescapeQuotes(dr.GetValue(1) as string)));
        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }
        // If reading throws partway, the rows collected before the exception are returned along
        // with m_LastError.
        return rv.ToArray();
    }

    /// <summary>
    /// property_to_remove names the meta property, and aspect the entry within it. For
    /// "video_property" or "thumbnail_property", every stored value whose property name equals
    /// aspect is deleted from the matching table as well. The PropertyMeta row itself is deleted in
    /// all cases.
    /// </summary>
    public void RemovePropertyMeta(string property_to_remove, string aspect)
    {
        m_LastError = "";
        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();

            // Nulls become empty strings so both parameters always carry a value. Both are bound
            // once and reused by every statement below.
            cmd.Parameters.AddWithValue("@aspect", aspect ?? "");
            cmd.Parameters.AddWithValue("@property_class", property_to_remove ?? "");

            if (property_to_remove == "video_property")
            {
                cmd.CommandText = @"DELETE FROM VideoFileProperty WHERE Property = @aspect";
                cmd.ExecuteNonQuery();
            }
            else if (property_to_remove == "thumbnail_property")
            {
                cmd.CommandText = @"DELETE FROM ThumbnailProperty WHERE Property = @aspect";
                cmd.ExecuteNonQuery();
            }

            cmd.CommandText = @"DELETE FROM PropertyMeta WHERE Property = @property_class AND Aspect = @aspect";
            cmd.ExecuteNonQuery();
            m_PropertyMetaCache.TryRemove(property_to_remove, out _);

            // The count runs after the delete, so it sees only the other class. For example,
            // removing "Rating" from video_property while thumbnail_property still lists "Rating"
            // gives 1, and the category and namespace rows for "Rating" are kept.
            if (property_to_remove == "video_property" || property_to_remove == "thumbnail_property")
            {
                // delete category and namespaces if video or thumbnail property is removed and not used elsewhere
                cmd.CommandText = @"SELECT COUNT(*) FROM PropertyMeta WHERE Property IN ('video_property','thumbnail_property') AND Aspect = @aspect";

                long nof_aspects = Convert.ToInt64(cmd.ExecuteScalar());

                if (nof_aspects == 0)
                {
                    cmd.CommandText = @"DELETE FROM PropertyMeta WHERE Property IN ('category','namespace') AND Aspect = @aspect";
                    cmd.ExecuteNonQuery();
                    // Both cache entries are evicted because the delete above may have changed
                    // either property's rows.
                    m_PropertyMetaCache.TryRemove("category", out _);
                    m_PropertyMetaCache.TryRemove("namespace", out _);
                }
            }
        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }
    }

    /// <summary>
    /// Inserts a tag with bound parameters. Null Link, Description and Image are stored as NULL,
    /// and a null Name as an empty string. Returns the new id, or -1 on failure.
    /// </summary>
    public int CreateVideoTag(Tag tag)
    {
        int rv = -1;
        m_LastError = "";
        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();

            cmd.CommandText = @"INSERT into Tags (Name, Color, TagParentID, KeywordType, Link, Description, Image) VALUES (@name, @color, @parent, @keywordType, @link, @description, @image)";
            cmd.Parameters.AddWithValue("@name", tag.Name ?? "");
            // Widening the color to long stores values up to UInt32.MaxValue as non-negative
            // integers, and the tag readers convert them back with ToUInt32.
            cmd.Parameters.AddWithValue("@color", (long)tag.Color);
            cmd.Parameters.AddWithValue("@parent", tag.TagParentID);
            cmd.Parameters.AddWithValue("@keywordType", tag.KeywordType);
            cmd.Parameters.AddWithValue("@link", (object)tag.Link ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@description", (object)tag.Description ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@image", (object)tag.Image ?? DBNull.Value);

            cmd.ExecuteNonQuery();
            m_AllVideoTags = null; // the cached tag list no longer contains all tags
            cmd.CommandText = "select last_insert_rowid()";

            object val = cmd.ExecuteScalar();
            // Convert.ToInt32 throws OverflowException for an id above int.MaxValue. That lands in
            // the catch and returns -1 even though the row was inserted.
            rv = Convert.ToInt32(val);
        }
        catch (Exception e)
        {
            m_LastError = e.Message;
        }
        return rv;
    }

    /// <summary>
    /// Counts distinct videos carrying tag_id. The joins mean a TaggedVideos link whose video or
    /// tag row is missing is not counted.
    /// </summary>
    public long GetVideoTagUse(int tag_id)
    {
        long num = 0;
        m_LastError = "";

        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();

            SqliteDataAdapter da = new SqliteDataAdapter(cmd);
            DataSet ds = new DataSet();
            string qry = "SELECT  COUNT(DISTINCT VideoFile.ID) FROM VideoFile JOIN TaggedVideos ON VideoFile.ID = taggedvideos.VideoFileID JOIN Tags ON taggedvideos.TagID = Tags.ID ";
            qry += "WHERE Tags.ID = '" + tag_id.ToString() + "'  ";
            cmd.CommandText = qry;
            da.Fill(ds);
            // COUNT always returns one row, so Rows[0] exists whenever the query succeeds.
            num = Convert.ToInt64(ds.Tables[0].Rows[0][0]);
            ds.Dispose();
            da.Dispose();
        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }
        return num;
    }

    /// <summary>
    /// Counts distinct thumbnails from TaggedThumbnails alone, without joining Thumbnail or Tags.
    /// The count is read as int and widened to long.
    /// </summary>
    public long GetThumbTagUse(int tag_id)
    {
        long num = 0;
        m_LastError = "";

        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();

            SqliteDataAdapter da = new SqliteDataAdapter(cmd);
            DataSet ds = new DataSet();
            cmd.CommandText = "SELECT COUNT(DISTINCT TaggedThumbnails.ThumbnailID ) FROM TaggedThumbnails WHERE TagID = '" + tag_id.ToString() + "'";
            da.Fill(ds);
            num = Convert.ToInt32(ds.Tables[0].Rows[0][0]);
            ds.Dispose();
            da.Dispose();
        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }
        return num;
    }

    /// <summary>
    /// tag_id here is an ActorTags id, not a Tags id as in the two methods above.
    /// </summary>
    public long GetActorTagUse(int tag_id)
    {
        long num = 0;
        m_LastError = "";

        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();

            SqliteDataAdapter da = new SqliteDataAdapter(cmd);
            DataSet ds = new DataSet();
            cmd.CommandText = "SELECT COUNT(DISTINCT Actor.ID  ) FROM Actor JOIN TaggedActors ON Actor.ID = TaggedActors.ActorID JOIN ActorTags ON TaggedActors.ActorTagID = ActorTags.ID ";
            cmd.CommandText += "WHERE ActorTags.ID = '" + tag_id.ToString() + "' ";
            da.Fill(ds);
            num = Convert.ToInt32(ds.Tables[0].Rows[0][0]);
            ds.Dispose();
            da.Dispose();
        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }
        return num;
    }


    /// <summary>
    /// Returns only tags used by at least one video: the inner join excludes unused tags, and
    /// DISTINCT removes the per-video duplicates. Results are sorted by name, ignoring case. Only
    /// ID, parent, name and color are filled in.
    /// </summary>
    public Tag[] GetVideoTags()
    {
        m_LastError = "";
        Collection<Tag> list = new Collection<Tag>();

        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();

            SqliteDataAdapter da = new SqliteDataAdapter(cmd);
            DataSet ds = new DataSet();
            cmd.CommandText = "SELECT DISTINCT Tags.ID, Tags.TagParentID, Name, Color FROM Tags INNER JOIN TaggedVideos ON taggedvideos.TagID = Tags.ID Order by Name COLLATE NOCASE";

            da.Fill(ds);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                Tag tag = new Tag();
                tag.TagID = Convert.ToInt32(dr["ID"]);
                tag.Name = dr["Name"] as string;
                // A NULL parent becomes -1 and a NULL color becomes UInt32.MaxValue, so these two
                // values stand for "not set" in the returned tags.
                if (dr["TagParentID"] is System.DBNull)
                    tag.TagParentID = -1;
                else
                    tag.TagParentID = Convert.ToInt32(dr["TagParentID"]);

                if (dr["Color"] is System.DBNull)
                    tag.Color = UInt32.MaxValue;
                else
                    tag.Color = Convert.ToUInt32(dr["Color"]);

                list.Add(tag);
            }
            ds.Dispose();
            da.Dispose();
        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }
        return list.ToArray();
    }

    /// <summary>
    /// Same as GetVideoTags, but a tag qualifies by being used on at least one thumbnail.
    /// </summary>
    public Tag[] GetAllThumbnailTags()
    {
        m_LastError = "";
        Collection<Tag> list = new Collection<Tag>();

        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();

            SqliteDataAdapter da = new SqliteDataAdapter(cmd);
            DataSet ds = new DataSet();
            cmd.CommandText = "SELECT DISTINCT Tags.ID, Tags.TagParentID, Name, Color FROM Tags INNER JOIN TaggedThumbnails ON TaggedThumbnails.TagID = Tags.ID Order by Name COLLATE NOCASE";

            da.Fill(ds);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                Tag tag = new Tag();
                tag.Name = dr["Name"] as string;
                tag.TagID = Convert.ToInt32(dr["ID"]);
                if (dr["TagParentID"] is System.DBNull)
                    tag.TagParentID = -1;
                else
                    tag.TagParentID = Convert.ToInt32(dr["TagParentID"]);

                if (dr["Color"] is System.DBNull)
                    tag.Color = UInt32.MaxValue;
                else
                    tag.Color = Convert.ToUInt32(dr["Color"]);
                list.Add(tag);
            }
            ds.Dispose();
            da.Dispose();
        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }
        return list.ToArray();
    }

    /// <summary>
    /// Returns the ids of all thumbnails of a video, or an empty array when there are none or the
    /// query fails.
    /// </summary>
    public long[] GetThumbnailsIDsForVideo(long video_id)
    {
        m_LastError = "";
        Collection<long> rv = new Collection<long>();
        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();
            cmd.CommandText = "SELECT ID FROM Thumbnail WHERE VideoFileID ='" + video_id.ToString() + "'";
            using SqliteDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                // The id is read with Convert.ToInt32 and widened to long. An id above
                // int.MaxValue throws OverflowException, and only the ids collected before it are
                // returned.
                long thumbnail_id = Convert.ToInt32(dr["ID"]);
                rv.Add(thumbnail_id);
            }
        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }
        return rv.ToArray();
    }

    /// <summary>
    /// Loads one thumbnail by id. It does not clear m_LastError first. When no row matches or
    /// reading fails, it returns a newly constructed ThumbnailEntry with no fields set by this
    /// method.
    /// </summary>
    public ThumbnailEntry GetThumbnail(long thumbnail_id)
    {
        ThumbnailEntry rv = new ThumbnailEntry();
        try
        {
            using DbScope dbScope = BeginDbScope();
            using SqliteCommand cmd = Db.CreateCommand();

            cmd.CommandText = "SELECT * FROM Thumbnail WHERE id = '" + thumbnail_id.ToString() + "'";
            using SqliteDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                long my_tid = Convert.ToInt64(dr["ID"]);
                rv.ID = my_tid;
                rv.VideoFileID = Convert.ToInt64(dr["VideoFileID"]);
                // IsVisible is not stored in the table, so every loaded thumbnail starts out with
                // it false.
                rv.IsVisible = false;
                // The FrameTimeMS column holds the value AddVideoThumbnail wrote from FrameTimeS,
                // so it is read straight back into FrameTimeS without scaling.
                rv.FrameTimeS = (double)Convert.ToDouble(dr["FrameTimeMS"]);
                // The cast needs a BLOB value. A NULL image raises InvalidCastException, which is
                // caught, leaving the entry partly filled with m_LastError set.
                rv.Image = (byte[])dr["Image"];
                rv.Width = Convert.ToInt64(dr["Width"]);
                rv.Height = Convert.ToInt64(dr["Height"]);
                rv.FrameNo = Convert.ToInt64(dr["FrameNo"]);
            }
        }
        catch (Exception ee)
        {
            m_LastError = ee.Message;
        }

        return rv;
    }
}
