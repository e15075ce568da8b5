/*
 * Turns a VideoQuery into SQLite SQL text and reads the matching VideoFile rows, runs scene
 * (thumbnail) searches, and stores and looks up CompanionImage and VideoFile rows. GetSearchString
 * joins the SELECT fragments made by the Make* helpers with UNION or INTERSECT and subtracts
 * excluded tags with EXCEPT. It then rewrites the select list into a fixed 15-column order, which
 * SearchVideos and SearchVideosFromString read by position. SearchThumbnails uses SearchVideos as
 * a video filter, sorted by ID for binary search. The public methods open a DbScope before
 * touching Db and return a default (-1, null or an empty result) instead of throwing; most also
 * record the message in m_LastError.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using Microsoft.Data.Sqlite;
using System.Globalization;


namespace VideoCatalogService
{
  public partial class SQLiteVideoCatalog : VideoCatalog
  {
    /// <summary>
    /// Returns "" when there is no subtitle text, or else a full-text MATCH query: SubtitleSearch
    /// rows are tied to Subtitle through docid and then to VideoFile, and the result is grouped by
    /// VideoFile.ID so a video with several matching subtitles counts once.
    /// </summary>
    string MakeIncludeSubtitle(VideoQuery video_query)
    {
      string result = "";
      // GetSearchString treats an empty fragment as "no criterion" and skips it, so both null and
      // "" switch this search off.
      if ((video_query.IncludeSubtitle != null) && (video_query.IncludeSubtitle != ""))
      {
        // The term is trimmed and passed through EscapeQuotes because it is placed inside a
        // single-quoted MATCH literal.
        result = "SELECT VideoFile.* FROM VideoFile JOIN Subtitle ON VideoFile.ID = Subtitle.VideoFileID JOIN SubtitleSearch ON Subtitle.ID = docid WHERE SubtitleSearch MATCH '" + EscapeQuotes(video_query.IncludeSubtitle.Trim()) + "'";
        result += "GROUP BY VideoFile.ID";
      }

      return result;
    }
    /// <summary>
    /// Returns true only when the keyword, exclude-keyword, actor and archive arrays are all null
    /// and MakePropertySearchString builds nothing. A non-null but empty array still counts as a
    /// criterion here.
    /// </summary>
    bool IsGetAllVideosSearch(VideoQuery video_query)
    {

      if (video_query.IncludeKeywords != null) return false;
      if (video_query.ExcludeKeywords != null) return false;
      if (video_query.IncludeActors != null) return false;
      if (video_query.IncludeArchives != null) return false;
      string sql = MakePropertySearchString(video_query);
      if (sql != "") return false;

      return true;

    }
    /// <summary>
    /// Builds one SQL statement from every criterion in the query; a null query, or one with no
    /// criteria, falls through to selecting every video.
    /// </summary>
    string GetSearchString(VideoQuery video_query)
    {
      string property_search = "";
      string includetags = "";
      string excludetags = "";
      string includeactor = "";
      string includearchive = "";
      string includesubtitle = "";
      string extproperties = "";
      // With a null query every fragment stays "", so the method ends at the full-table SELECT
      // below.
      if (video_query != null)
      {
        property_search = MakePropertySearchString(video_query);
        includetags = MakeIncludeTagString(video_query);
        excludetags = MakeExcludeTagString(video_query);
        includeactor = MakeIncludeActor(video_query);
        includearchive = MakeIncludeArchive(video_query);
        includesubtitle = MakeIncludeSubtitle(video_query);
        extproperties = MakeIncludeExtendedProperties(video_query);
      }

      string search_sql = "";
      if (property_search != "") search_sql = property_search;

      // UNION makes a video match if any criterion matches; INTERSECT (IsIncludeCategoriesAND)
      // makes it match only if every non-empty fragment matches. The choice also applies to the
      // property-search fragment, e.g. property fragment P plus tag fragment T with AND gives "P
      // INTERSECT T".
      string andor = " UNION ";
      if ((video_query != null)&&(video_query.IsIncludeCategoriesAND))
        andor = " INTERSECT ";

      if (includetags != "")
      {
        // The connector goes in only after something is already present, so no statement starts
        // with UNION or INTERSECT.
        if (search_sql != "") search_sql += andor;
        search_sql += includetags;
      }

      if (includeactor != "")
      {
        if (search_sql != "") search_sql += andor;
        search_sql += includeactor;
      }

      if (includearchive != "")
      {
        if (search_sql != "") search_sql += andor;
        search_sql += includearchive;
      }

      if (includesubtitle != "")
      {
        if (search_sql != "") search_sql += andor;
        search_sql += includesubtitle;
      }

      if (extproperties != "")
      {
        if (search_sql != "") search_sql += andor;
        search_sql += extproperties;
      }


      // Exclusions are subtracted from whatever the positive part selected. With only excluded
      // tags the base is every video, giving "SELECT VideoFile.* FROM VideoFile EXCEPT <excluded>
      // GROUP BY VideoFile.ID".
      if (excludetags != "") {
        if (search_sql == "")
        {
       		search_sql = "SELECT VideoFile.* FROM VideoFile";
        }

        search_sql = search_sql + " EXCEPT " + excludetags;
        search_sql += " GROUP BY VideoFile.ID";
      }

      if (search_sql == "")
      {
     	search_sql = "SELECT VideoFile.* FROM VideoFile";
      }
      
      // Logged before the column rewrite, so the log shows the shorter VideoFile.* form.
      LogString("Search;"+search_sql);

      // "SELECT *" is normalised first so that both spellings are caught by the next Replace. That
      // Replace expands every occurrence, subqueries included, into the same 15 columns. SQLite
      // requires each arm of a UNION/INTERSECT/EXCEPT to have the same column count. The fixed
      // order (ID at 0 through Color at 14) is what the readers index by position.
      search_sql = search_sql.Replace("SELECT *", "SELECT VideoFile.*");
      search_sql = search_sql.Replace("SELECT VideoFile.*", "SELECT VideoFile.ID, VideoFile.LengthSeconds, VideoFile.Title, VideoFile.FilePath, VideoFile.IndexTime, VideoFile.Link, VideoFile.Description, VideoFile.Genre, VideoFile.Rating, VideoFile.SHA256, VideoFile.ServerPath, VideoFile.FileSize, VideoFile.Encrypted, VideoFile.IV, VideoFile.Color");

      return search_sql;
    }
    /// <summary>
    /// Runs GetSearchString's statement and maps each row to a VideoFileEntry. It returns null, not
    /// an empty array, both when nothing matches and on error; m_LastError is cleared first so
    /// callers can tell the two apart.
    /// </summary>
    public VideoFileEntry[] SearchVideos(VideoQuery video_query)
    {
      m_LastError = "";
      VideoFileEntry[] result = null;
      try
      {
          string search_sql = GetSearchString(video_query);
          using (DbScope scope = BeginDbScope())
          {


              using (SqliteCommand cmd = Db.CreateCommand())
              {
                  cmd.CommandText = search_sql;
                  List<VideoFileEntry> res = new List<VideoFileEntry>();
                  using (SqliteDataReader reader = cmd.ExecuteReader())
                  {
                      int count = reader.FieldCount;

                      // One buffer sized to the column count is reused; GetValues overwrites it
                      // for each row.
                      object[] values = new object[count];

                      while (reader.Read())
                      {
                          reader.GetValues(values);

                          VideoFileEntry file = new VideoFileEntry();
                          // ID is read outside the inner try, so a bad ID aborts the whole search
                          // through the outer catch, while later column failures only affect this
                          // entry.
                          file.ID = Convert.ToInt64(values[0]);
                          // If any later conversion throws, the message is logged and the entry is
                          // still added with the fields set before the failure; the rest keep
                          // their defaults.
                          try
                          {

                              file.LengthSeconds = Convert.ToDouble(values[1]);
                              file.Title = values[2] as string;
                              file.FilePath = values[3] as string;
                              file.IndexTime = Convert.ToDateTime(values[4]);
                              // Unlike the "as string" reads around it, this cast throws on
                              // DBNull, which ends this row's mapping in the inner catch.
                              file.Link = (string)values[5];
                              file.Description = values[6] as string;
                              file.Genre = Convert.ToInt32(values[7]);
                              file.Rating = Convert.ToInt32(values[8]);
                              // Nullable columns get fixed fallbacks: "" for SHA256, ServerPath
                              // and Encrypted, 0 for FileSize, null for IV and uint.MaxValue for
                              // Color.
                              if (values[9] is DBNull)
                                  file.SHA256 = "";
                              else
                                  file.SHA256 = (string)values[9];
                              if (values[10] is DBNull)
                                  file.ServerPath = "";
                              else
                                  file.ServerPath = (string)values[10];

                              if (values[11] is DBNull)
                                  file.FileSize = 0;
                              else
                                  file.FileSize = (long)Convert.ToUInt64(values[11]);

                              if (values[12] is DBNull)
                                  file.Encrypted = "";
                              else
                                  file.Encrypted = (string)values[12];

                              // IV is stored as Base64 text (AddVideo writes it that way). A
                              // stored "" decodes to an empty array, not null, so null means only
                              // a NULL column.
                              if (values[13] is DBNull)
                                  file.IV = null;
                              else
                                  file.IV = Convert.FromBase64String((string)values[13]);

                              // uint.MaxValue stands for "no color stored".
                              if(values[14] is DBNull)
                                  file.Color = uint.MaxValue;
                              else
                                  file.Color = Convert.ToUInt32(values[14]);
                          } catch (Exception e)
                          {
                              LogString("Search video failed: " + e.Message);
                          }

                          res.Add(file);
                      }

                  }
                  // With no rows, result stays null, matching the error return.
                  if (res.Count > 0)
                      result = res.ToArray();
              }
          }
      }
      catch (Exception e)
      {
        LogString("Search video failed: "+e.Message);
        m_LastError = e.Message;
      }
      return result;
      }

    /// <summary>
    /// Splits on single spaces but keeps double-quoted runs together. For example, cat "big dog" x
    /// matches "cat", " \"big dog\"" and " x", which Trim and Trim('"') turn into cat, big dog and
    /// x. Empty input yields one "" element.
    /// </summary>
    public static string[] SplitSpaceSeparatedList(string input)
    {
      // Each match begins at the start of the string or at one consumed space, then takes either a
      // whole quoted run (spaces allowed inside) or a run of non-space characters, which may be
      // empty.
      Regex regex = new Regex("(?:^| )(\"(?:[^\"])*\"|[^ ]*)", RegexOptions.Compiled);
      List<string> result_list = new List<string>();
      string el = null;
      foreach (Match result in regex.Matches(input))
      {
       el = result.Value;
       // A zero-length match is kept as an empty element rather than dropped, so callers can
       // receive "" terms.
       if(el.Length == 0)
            result_list.Add("");
      else
      {
       el = el.Trim();
       // Quotes are stripped only from the ends, after the leading separator space has been
       // trimmed away.
       el = el.Trim('"');
       result_list.Add(el);
       }
      }
      return result_list.ToArray();
    }
    /// <summary>
    /// Free-text search: the string is split into terms, each term is matched with OR across title,
    /// description, path, link, keyword and (when defined) extended properties, and the terms are
    /// combined with AND. Only the first term loads full rows; each later term only filters that
    /// list by ID. On an exception the entries collected up to that point are returned and
    /// m_LastError is set.
    /// </summary>
    public VideoFileEntry[] SearchVideosFromString(string search_string)
    {
      m_LastError = "";
      List<VideoFileEntry> files = new List<VideoFileEntry>();
      try
      {
        using (DbScope scope = BeginDbScope())
        {
          string[] search_args=SplitSpaceSeparatedList(search_string);
          // check whether the catalog defines video properties
          PropertyMeta[] props = GetPropertyMeta("video_property");
          string sql = "";
          foreach (string search in search_args)
          {
            VideoQuery query = new VideoQuery();
            query.Properties = new VideoQueryProperties();
            query.Properties.Description = search;
            query.Properties.FilePath = search;
            query.Properties.Link = search;
            query.Properties.Title = search;
            query.IncludeKeywords = new string[] { search };
            // OR within one term: the term may hit any one of the fields set above.
            query.IsIncludeCategoriesAND = false;


            if (props != null)
            {
              // if properties are defined in the catalog, we can call the VideoQuery properties
              int count = 0;
              // IncludeKeywords was just set to a one-element array, so count is 1 here.
              if(query.IncludeKeywords!=null)
                  count = query.IncludeKeywords.Length;

              query.IncludeExtendedProperties = new ExtendedVideoQuery[count];
              int included = 0;
              foreach (string keyword in query.IncludeKeywords)
              {
                query.IncludeExtendedProperties[included] = new ExtendedVideoQuery();
                // Each extended-property criterion has no property name, only the term as its
                // value.
                query.IncludeExtendedProperties[included].Property = null;
                query.IncludeExtendedProperties[included].Value = keyword;
                included++;
              }
            }

            {
              sql = GetSearchString(query);

              using (SqliteCommand cmd = Db.CreateCommand())
              {
                cmd.CommandText = sql;
                bool found_at_least_one = false;
                // files is empty only for the first term, because any term that leaves the list
                // empty returns at once below; so this branch reads full rows once.
                if (files.Count == 0)
                {
                  using (SqliteDataReader reader = cmd.ExecuteReader())
                  {
                    int count = reader.FieldCount;

                    object[] values = new object[count];
                    while (reader.Read())
                    {
                      found_at_least_one = true;
                      reader.GetValues(values);

                      VideoFileEntry file = new VideoFileEntry();
                      // The entry is added before its fields are filled, so a conversion failure
                      // after ID still leaves a partly filled entry in the list.
                      files.Add(file);

                      file.ID = Convert.ToInt64(values[0]);
                      try
                      {
                        file.LengthSeconds = Convert.ToDouble(values[1]);
                        file.Title = values[2] as string;
                        file.FilePath = values[3] as string;
                        file.IndexTime = Convert.ToDateTime(values[4]);
                        file.Link = (string)values[5];
                        file.Description = values[6] as string;
                        file.Genre = Convert.ToInt32(values[7]);
                        file.Rating = Convert.ToInt32(values[8]);
                        if (values[9] is DBNull)
                          file.SHA256 = "";
                        else
                          file.SHA256 = (string)values[9];
                        if (values[10] is DBNull)
                          file.ServerPath = "";
                        else
                          file.ServerPath = (string)values[10];

                        if (values[11] is DBNull)
                          file.FileSize = 0;
                        else
                          file.FileSize = (long)Convert.ToUInt64(values[11]);

                        if (values[12] is DBNull)
                          file.Encrypted = "";
                        else
                          file.Encrypted = (string)values[12];

                        if (values[13] is DBNull)
                          file.IV = null;
                        else
                          file.IV = Convert.FromBase64String((string)values[13]);

                        if (values[14] is DBNull)
                          file.Color = uint.MaxValue;
                        else
                          file.Color = Convert.ToUInt32(values[14]);
                      }
                      catch (Exception e)
                      {
                        LogString("Search video failed: " + e.Message);
                      }
                    }
                    // if there were no matches we stop here.
                    // intersection with empty set results in empty set
                  }
                }
                else
                {
                  // need to resolve ID's from last query
                  // in order to maintain data integrity 
                  // on same list for intersection search
                  // better to fetch only once

                  Dictionary<long, VideoFileEntry> entries = new Dictionary<long, VideoFileEntry>();
                  // Index the current result by ID so that each later term only needs the ID
                  // column from its rows.
                  foreach (VideoFileEntry e in files)
                    entries[e.ID] = e;
                  List<VideoFileEntry> narrow_down_results = new List<VideoFileEntry>();

                  using (SqliteDataReader reader = cmd.ExecuteReader())
                  {
                    while (reader.Read())
                    {
                      found_at_least_one = true;
                      // Column 0 is ID because of GetSearchString's fixed column order. The
                      // narrowed list follows this term's row order, not the first term's.
                      long ID = reader.GetInt64(0);
                      VideoFileEntry e;
                      if (entries.TryGetValue(ID, out e))
                        narrow_down_results.Add(e);
                    }
                    // if there were no matches we stop here.
                    // intersection with empty set results in empty set
                  }
                  // Videos this term did not return are dropped, so after n terms only videos
                  // matching all n remain.
                  files = narrow_down_results;
                }
                // Either test empties the search. No rows at all, or rows that matched none of the
                // kept IDs, both mean the AND of terms is empty, so no further term is run.
                if (!found_at_least_one || files.Count == 0)
                {
                  files.Clear();
                  return files.ToArray();
                }
              }
            }
          }
        }
      } catch(Exception e)
      {
        LogString("Search video failed: " + e.Message);
        m_LastError = e.Message;
      }
      return files.ToArray();
    }

    /// <summary>
    /// Finds thumbnails by scene tags, extended thumbnail properties and AI scene labels, keeping
    /// only those whose video passes video_query when one is given. Results from the three searches
    /// are appended into one list. VideoFiles collects each matching video once, and only when a
    /// video filter was applied.
    /// </summary>
    public SceneQueryResult SearchThumbnails(VideoQuery video_query, SceneQuery scene_query)
    {
      SceneQueryResult result = new SceneQueryResult();
      m_LastError = "";
      try
      {
        // Keyword and label criteria need a non-empty array, but extended properties count as soon
        // as the array is non-null.
        bool has_keyword_test = (scene_query.IncludeKeywords != null) && (scene_query.IncludeKeywords.Length != 0);
        bool has_ext_prop_test = (scene_query.IncludeExtendedProperties != null);
        bool has_scene_label_test = (scene_query.IncludeSceneLabels != null) && (scene_query.IncludeSceneLabels.Length != 0);

        if (!has_keyword_test && !has_ext_prop_test && !has_scene_label_test)
        {
          // Skips the database entirely; the caller receives the new, unfilled SceneQueryResult.
          return result; // nothing to search for in scene, result will be empty
        }

        using (DbScope scope = BeginDbScope())
        {
          VideoFileEntry[] video_files = null;
          if (video_query != null)
          {
            // A null result from SearchVideos (no match or error) means no thumbnail can pass the
            // filter, so an empty result is returned.
            video_files = this.SearchVideos(video_query);
            if (video_files == null)
              return result;
            // A query for one video (Properties.ID) keeps that video's scenes only.
            if (video_query.Properties != null && video_query.Properties.ID > 0)
              video_files = Array.FindAll(video_files, v => v.ID == video_query.Properties.ID);
            // Sorting by ID is required for the Array.BinarySearch lookups below; without it,
            // lookups could miss videos that are present.
            Array.Sort(video_files, (x, y) => x.ID.CompareTo(y.ID));
          }
          // intersection gathers the distinct videos that own at least one returned thumbnail; res
          // gathers the thumbnails themselves.
          Collection<VideoFileEntry> intersection = new Collection<VideoFileEntry>();
          Collection<ThumbnailEntry> res = new Collection<ThumbnailEntry>();
          if ((scene_query.IncludeKeywords != null)&&(scene_query.IncludeKeywords.Length!=0))
          {
            string scene_tags = "";
            if (scene_query.IsIncludeKeywordsAND)
            {
              if (scene_query.IncludeKeywords.Length == 1)
              {
                // AND over a single keyword is treated as OR. This writes back into the caller's
                // scene_query.
                scene_query.IsIncludeKeywordsAND = false;
              }
              else
              {
                // If the AND builder returns "", the OR-style build below still runs with
                // IsIncludeKeywordsAND true, so it adds the HAVING count test.
                scene_tags = MakeIncludeSceneTagAndString(scene_query);
              }
            }

            if (scene_tags == "")
            {
              // first create all tag hierarchies
              foreach (string tag_name in scene_query.IncludeKeywords)
              {
                // Each known tag is passed to AddKeywordChildsToSceneQuery before the WHERE list
                // is built from IncludeKeywords, so any keywords it adds to the query take part in
                // the next loop and in the HAVING count.
                Tag res_tag = GetTag(tag_name);
                if (res_tag != null)
                  AddKeywordChildsToSceneQuery(scene_query, res_tag, 1);
              }

              scene_tags = "SELECT Thumbnail.ID, Thumbnail.FrameTimeMS, Thumbnail.VideoFileID FROM TaggedThumbnails JOIN Tags ON TaggedThumbnails.TagID = Tags.ID JOIN Thumbnail ON TaggedThumbnails.ThumbnailID = Thumbnail.ID WHERE ";
              string or = "";
              foreach (string tag_name in scene_query.IncludeKeywords)
              {
                scene_tags += or;
                scene_tags += "Tags.Name = '" + EscapeQuotes(tag_name.Trim()) + "' ";
                or = " OR ";
              }
              if (scene_query.IsIncludeKeywordsAND)
                scene_tags += " GROUP BY TaggedThumbnails.ThumbnailID HAVING Count(*) = " + scene_query.IncludeKeywords.Length.ToString();
              else
                scene_tags += " GROUP BY TaggedThumbnails.ThumbnailID";
            }

            // Appended to whichever string was chosen above, so results come grouped by video and
            // in frame order.
            scene_tags += " ORDER BY Thumbnail.VideoFileID, Thumbnail.FrameTimeMS";


            using (SqliteCommand cmd = Db.CreateCommand())
            {
              SqliteDataAdapter adap = new SqliteDataAdapter(cmd);
              cmd.CommandText = scene_tags;
              SqliteDataReader reader = cmd.ExecuteReader();
              while (reader.Read())
              {
                // With a video filter, a thumbnail whose video is not in video_files is skipped.
                // Without one, every thumbnail is kept and intersection stays empty.
                long VideoFileID = Convert.ToInt64(reader["VideoFileID"]);

                if (video_files != null)
                {
                  VideoFileEntry files = null;
                  var compare_index = new CompareToVideoIndex();
                  compare_index.VideoIndex = VideoFileID;
                  int file_index = Array.BinarySearch(video_files, compare_index);
                  if (file_index >= 0)
                    files = video_files[file_index];

                  if(files==null) continue;
                  // Collection.Contains is a linear scan that keeps each video entry once in
                  // intersection.
                  if (!intersection.Contains(files))
                    intersection.Add(files);
                }
                ThumbnailEntry thumb = new ThumbnailEntry();
                long ID = Convert.ToInt64(reader["ID"]);
                thumb.ID = ID;
                thumb.VideoFileID = VideoFileID;
                thumb.IsVisible = false;
                thumb.FrameTimeS = Convert.ToDouble(reader["FrameTimeMS"]);
                thumb.Image = null;
                res.Add(thumb);
              }
              adap.Dispose();
            }
          }

          // Same filtering and mapping as the keyword search, but these rows are not checked
          // against res, so a thumbnail found by both searches appears twice.
          if (scene_query.IncludeExtendedProperties != null)
          {
            using (SqliteCommand cmd = Db.CreateCommand())
            {
              SqliteDataAdapter scene_adap = new SqliteDataAdapter(cmd);

              string scene_props = MakeIncludeExtendedThumbnailProperties(scene_query);
              cmd.CommandText = scene_props;
              SqliteDataReader scene_reader = cmd.ExecuteReader();
              while (scene_reader.Read())
              {
                long VideoFileID = Convert.ToInt64(scene_reader["VideoFileID"]);
                if (video_files != null)
                {
                  VideoFileEntry files = null;
                  var compare_index = new CompareToVideoIndex();
                  compare_index.VideoIndex = VideoFileID;
                  int file_index = Array.BinarySearch(video_files, compare_index);
                  if (file_index >= 0)
                    files = video_files[file_index];

                  if(files==null) continue;
                  if (!intersection.Contains(files))
                    intersection.Add(files);
                }
                ThumbnailEntry thumb = new ThumbnailEntry();
                long ID = Convert.ToInt64(scene_reader["ID"]);
                thumb.ID = ID;
                thumb.VideoFileID = VideoFileID;
                thumb.IsVisible = false;
                thumb.FrameTimeS = Convert.ToDouble(scene_reader["FrameTimeMS"]);
                thumb.Image = null;
                res.Add(thumb);
              }
              scene_adap.Dispose();
            }
          }

          // AI Scene Label search
          if (scene_query.IncludeSceneLabels != null && scene_query.IncludeSceneLabels.Length > 0)
          {
            using (SqliteCommand cmd = Db.CreateCommand())
            {
              SqliteDataAdapter scene_label_adap = new SqliteDataAdapter(cmd);

              // Search for thumbnails where the specified labels are present
              string scene_label_search = "SELECT DISTINCT Thumbnail.ID, Thumbnail.FrameTimeMS, Thumbnail.VideoFileID " +
                                          "FROM SceneClassification " +
                                          "JOIN Thumbnail ON SceneClassification.ThumbnailID = Thumbnail.ID " +
                                          "WHERE ";

              string or_condition = "";
              // A non-positive SceneLabelMinConfidence falls back to 0.5.
              double min_confidence = scene_query.SceneLabelMinConfidence > 0 ? scene_query.SceneLabelMinConfidence : 0.5;

              foreach (string label in scene_query.IncludeSceneLabels)
              {
                scene_label_search += or_condition;
                // LIKE with % on both sides is a substring match, so "dog" also matches "hotdog".
                // The confidence is formatted with the invariant culture so the SQL always gets a
                // '.' decimal point.
                scene_label_search += "(SceneClassification.Label LIKE '%" + EscapeQuotes(label.Trim()) + "%' ";
                scene_label_search += "AND SceneClassification.Confidence >= " + min_confidence.ToString(CultureInfo.InvariantCulture) + ")";

                // Apply AND or OR logic
                or_condition = scene_query.IsIncludeSceneLabelsAND ? " AND ThumbnailID IN (SELECT ThumbnailID FROM SceneClassification WHERE " : " OR ";
              }

              // If using AND logic, need to close the parentheses
              if (scene_query.IsIncludeSceneLabelsAND && scene_query.IncludeSceneLabels.Length > 1)
              {
                // One ")" per opened subquery, which is the label count minus one; the connector
                // set after the last label is never appended.
                for (int i = 1; i < scene_query.IncludeSceneLabels.Length; i++)
                {
                  scene_label_search += ")";
                }
              }

              scene_label_search += " ORDER BY Thumbnail.VideoFileID, Thumbnail.FrameTimeMS";

              cmd.CommandText = scene_label_search;
              SqliteDataReader scene_label_reader = cmd.ExecuteReader();

              while (scene_label_reader.Read())
              {
                long VideoFileID = Convert.ToInt64(scene_label_reader["VideoFileID"]);
                if (video_files != null)
                {
                  VideoFileEntry files = null;
                  var compare_index = new CompareToVideoIndex();
                  compare_index.VideoIndex = VideoFileID;
                  int file_index = Array.BinarySearch(video_files, compare_index);
                  if (file_index >= 0)
                    files = video_files[file_index];

                  if (files == null) continue;
                  if (!intersection.Contains(files))
                    intersection.Add(files);
                }

                ThumbnailEntry thumb = new ThumbnailEntry();
                              long item_thumb_id = Convert.ToInt64(scene_label_reader["ID"]);
                              // Thumbnails already found by the tag or property searches are
                              // skipped, using a linear scan of res.
                              if(res.Any(t => t.ID == item_thumb_id)) {
                                  continue;
                              }
                thumb.ID = item_thumb_id;
                thumb.VideoFileID = VideoFileID;
                thumb.IsVisible = false;
                thumb.FrameTimeS = Convert.ToDouble(scene_label_reader["FrameTimeMS"]);
                thumb.Image = null;
                res.Add(thumb);
              }
              scene_label_adap.Dispose();
            }
          }


          // With no thumbnails, both arrays keep whatever the new SceneQueryResult held, even when
          // the video filter matched videos.
          if (res.Count > 0)
          {
            result.SceneThumbnails = res.ToArray();
            result.VideoFiles = intersection.ToArray();
          }
        }
      }
      catch (Exception e)
      {
        // Unlike the other searches, the failure is not logged, only stored in m_LastError.
        m_LastError = e.Message;
      }
      return result;
    }

    /// <summary>
    /// Returns the ID of the first CompanionImage row with this path and video, or -1 when there is
    /// none or the query fails.
    /// </summary>
    public long GetCompanionImageID(long VideoFileID, string escaped_path)
    {
      long res = -1;

      m_LastError = "";
      try
      {
        using (DbScope scope = BeginDbScope())
        {
          using (SqliteCommand cmd = Db.CreateCommand())
          {
            cmd.CommandText = "SELECT ID FROM CompanionImage WHERE Path = @path AND VideoFileID = @video_file_id";
            // The path arrives with single quotes doubled for SQL literals; they are undoubled
            // because a bound parameter needs the raw text.
            cmd.Parameters.AddWithValue("@path", escaped_path.Replace("''", "'"));
            cmd.Parameters.AddWithValue("@video_file_id", VideoFileID);
            SqliteDataAdapter adap = new SqliteDataAdapter(cmd);

            DataSet set = new DataSet();
            adap.Fill(set);
            if (set.Tables[0].Rows.Count > 0)
            {
              res = Convert.ToInt64(set.Tables[0].Rows[0]["ID"]);
            }

            set.Dispose();

            adap.Dispose();
          }
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return res;

    }

    /// <summary>
    /// Inserts or replaces one companion image row and returns its rowid, or -1 on failure.
    /// </summary>
    public long AddCompanionImage(long video_file_id, string image_path, string server_path)
    {
      long res = -1;
      m_LastError = "";
      try
      {
        using (DbScope scope = BeginDbScope())
        {
          using (SqliteCommand cmd = Db.CreateCommand())
          {
            // With INSERT OR REPLACE, if a constraint on CompanionImage rejects the row, SQLite
            // deletes the conflicting row and inserts this one, so the rowid read next belongs to
            // the new row.
            cmd.CommandText = "INSERT OR REPLACE into CompanionImage (VideoFileID, Path, ServerPath) VALUES (@video_file_id, @path, @server_path)";
            cmd.Parameters.AddWithValue("@video_file_id", video_file_id);
            cmd.Parameters.AddWithValue("@path", image_path);
            cmd.Parameters.AddWithValue("@server_path", server_path);

            cmd.ExecuteNonQuery();

            cmd.Parameters.Clear();
            // last_insert_rowid is per connection, so it must run on the same Db inside the same
            // scope, straight after the insert.
            cmd.CommandText = "select last_insert_rowid()";
            object newRowId = cmd.ExecuteScalar();
            res = Convert.ToInt64(newRowId);
          }
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return res;
    }
    /// <summary>
    /// Inserts each path with an empty ServerPath. A failed path is logged and the loop goes on
    /// with the rest, and m_LastError is never set.
    /// </summary>
    public void AddCompanionImages(long video_file_id, string[] image_paths)
    {
      try
      {
        using (DbScope scope = BeginDbScope())
        {

          using (SqliteCommand cmd = Db.CreateCommand())
          {

            if (image_paths.Length > 0)
            { // sanity check
              foreach (string image_path in image_paths)
              {
                try
                {
                  // The command object is reused, so the parameters from the previous path are
                  // cleared before they are added again.
                  cmd.Parameters.Clear();
                  cmd.CommandText = "INSERT OR REPLACE into CompanionImage (VideoFileID, Path, ServerPath) VALUES (@video_file_id, @path, '' )";
                  cmd.Parameters.AddWithValue("@video_file_id", video_file_id);
                  cmd.Parameters.AddWithValue("@path", image_path);
                  cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                  LogString("Failed to insert companion image:" + image_path + "\n" + e.Message);
                }
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        LogString("Failed to add companion image" + e.Message);
      }
    }
    /// <summary>
    /// Returns every companion image of one video: an empty array when there are none, null on
    /// error. A NULL ServerPath becomes "".
    /// </summary>
    public VideoCompanionImage[] GetVideoCompanionImages(long video_id)
    {
      VideoCompanionImage[] result = null;
      m_LastError = "";
      try
      {
        using (DbScope scope = BeginDbScope())
        {
          using (SqliteCommand cmd = Db.CreateCommand())
          {
            SqliteDataAdapter adap = new SqliteDataAdapter(cmd);
            DataSet set = new DataSet();
            cmd.CommandText = "SELECT ID,Path,ServerPath FROM CompanionImage WHERE VideoFileID = '" + video_id.ToString() + "'";
            adap.Fill(set);

            int count = set.Tables[0].Rows.Count;
            // The array is sized from the row count, so the loop fills every slot exactly once.
            result = new VideoCompanionImage[count];

            int i = 0;
            foreach (DataRowView data_row in set.Tables[0].DefaultView)
            {
              VideoCompanionImage image = new VideoCompanionImage();
              image.VideoID = video_id;
              image.ImageID = Convert.ToInt64(data_row["ID"]);
              image.Path = data_row["Path"] as string;
              if(data_row["ServerPath"] is DBNull)
                image.ServerPath = "";
              else
                image.ServerPath = data_row["ServerPath"] as string;
              result[i++] = image;
            }

            set.Dispose();

            adap.Dispose();
          }
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return result;
    }

    /// <summary>
    /// Returns the companion image with this ID, or null when there is no such row or the query
    /// fails.
    /// </summary>
    public VideoCompanionImage GetVideoCompanionImage(long companion_id)
    {
      m_LastError = "";
      try
      {
        using (DbScope scope = BeginDbScope())
        {
          using (SqliteCommand cmd = Db.CreateCommand())
          {
            SqliteDataAdapter adap = new SqliteDataAdapter(cmd);

            cmd.CommandText = "SELECT VideoFileID,Path,ServerPath FROM CompanionImage WHERE ID ='" + companion_id.ToString() + "'";
            SqliteDataReader reader = cmd.ExecuteReader();
            VideoCompanionImage image = null;

            if (reader.Read())
            {
              image = new VideoCompanionImage();
              image.VideoID = Convert.ToInt64(reader["VideoFileID"]);
              image.ImageID = companion_id;
              image.Path = reader["Path"] as string;
              if(reader["ServerPath"] is DBNull)
                image.ServerPath = "";
              else
                image.ServerPath = reader["ServerPath"] as string;
            }
            adap.Dispose();
            return image;
          }
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return null;

    }

    /// <summary>
    /// Returns companion images, at most limit of them when limit is not -1. Other negative limits
    /// reach SQLite, where a negative LIMIT means no bound.
    /// </summary>
    public VideoCompanionImage[] GetAllVideoCompanionImages(int limit, bool random)
    {
      m_LastError = "";
      VideoCompanionImage[] res = null;
      try
      {
        using (DbScope scope = BeginDbScope())
        {

          using (SqliteCommand cmd = Db.CreateCommand())
          {
            if (random)
            {
              if (limit != -1)
              {
                // RANDOM() only chooses which IDs the subquery picks; the outer SELECT returns
                // those rows in its own order, not in random order.
                cmd.CommandText = "SELECT ID,VideoFileID,Path,ServerPath FROM CompanionImage WHERE ID IN(SELECT ID FROM CompanionImage ORDER BY RANDOM() LIMIT " + limit.ToString() + ")";
              }
              else
              {
                // Without a limit the subquery picks every ID, so this returns the whole table,
                // just as the non-random branch does.
                cmd.CommandText = "SELECT ID,VideoFileID,Path,ServerPath FROM CompanionImage WHERE ID IN(SELECT ID FROM CompanionImage ORDER BY RANDOM() )";
              }

            }
            else
            {
              cmd.CommandText = "SELECT ID,VideoFileID,Path,ServerPath FROM CompanionImage";
              if (limit != -1)
              {
                cmd.CommandText = cmd.CommandText + " LIMIT " + limit.ToString();
              }
            }
            List<VideoCompanionImage> result = new List<VideoCompanionImage>();
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
              int count = reader.FieldCount;

              object[] values = new object[count];
              while (reader.Read())
              {
                reader.GetValues(values);

                VideoCompanionImage img = new VideoCompanionImage();
                img.ImageID = Convert.ToInt64(values[0]);
                img.VideoID = Convert.ToInt64(values[1]);
                img.Path = values[2] as string;
                // Columns are read by position in the order ID, VideoFileID, Path, ServerPath
                // given in the SELECT above.
                if(values[3] is DBNull)
                  img.ServerPath = "";
                else
                  img.ServerPath = values[3] as string;
                result.Add(img);
              }
            }
            // A run with no rows gives an empty array; only an exception leaves res null.
            res = result.ToArray();
          }
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return res;
    }

    /// <summary>
    /// Returns the ID of the first video whose FilePath matches under the WINPATH collation, or -1.
    /// </summary>
    public long GetVideoFileID(string path)
    {
      m_LastError = "";
      long res = -1;

      try
      {
        using (DbScope scope = BeginDbScope())
        {
          using (SqliteCommand cmd = Db.CreateCommand())
          {
            // WINPATH must be registered on Db; if it is not, SQLite fails the command and the
            // method returns -1 with m_LastError set.
            cmd.CommandText = "SELECT ID FROM VideoFile WHERE FilePath = @file_path COLLATE WINPATH";
            cmd.Parameters.AddWithValue("@file_path", path);
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
              if (reader.Read())
              {
                res = Convert.ToInt64(reader["ID"]);

              }
            }
          }
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return res;
      }
    /// <summary>
    /// Inserts a VideoFile row, stamps IndexTime with SQLite's local time, stores the preview
    /// through SetVideoFileImage and returns the new ID, or -1 if the insert fails.
    /// </summary>
    public long AddVideo(string path, string title, double video_length, string description, int genre, int rating, string link, byte[] preview, long file_size, string encrypted, byte[] IV)
    {
      long res = -1;
      m_LastError = "";
      try
      {
        using (DbScope scope = BeginDbScope())
        {
          using (SqliteCommand cmd = Db.CreateCommand())
          {

            // A null encrypted string is stored as "", and a null IV as "" rather than NULL;
            // SearchVideos later reads that "" as an empty IV array.
            string encrypted_value = "";
            if (encrypted != null)
              encrypted_value = encrypted;
            string base64iv = "";

            if (IV != null)
              base64iv = Convert.ToBase64String(IV);

            cmd.CommandText = "INSERT into VideoFile (FilePath, Title, LengthSeconds, Description, Genre, Rating, Link, IndexTime, FileSize, Encrypted, IV) VALUES (@path, @title, @length, @description, @genre, @rating, @link, datetime('now','localtime'), @file_size, @encrypted, @iv)";
            cmd.Parameters.AddWithValue("@path", path);
            cmd.Parameters.AddWithValue("@title", title);
            cmd.Parameters.AddWithValue("@length", video_length);
            cmd.Parameters.AddWithValue("@description", description);
            cmd.Parameters.AddWithValue("@genre", genre);
            cmd.Parameters.AddWithValue("@rating", rating);
            cmd.Parameters.AddWithValue("@link", link);
            cmd.Parameters.AddWithValue("@file_size", file_size);
            cmd.Parameters.AddWithValue("@encrypted", encrypted_value);
            cmd.Parameters.AddWithValue("@iv", base64iv);


            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            cmd.CommandText = "select last_insert_rowid()";
            object newRowId = cmd.ExecuteScalar();
            // res is set before SetVideoFileImage runs, so if storing the preview throws, the new
            // row's ID is still returned while m_LastError holds the message.
            res = Convert.ToInt64(newRowId);
            SetVideoFileImage(res, preview);

          }
        }
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }

      return res;
    }
  }
}
