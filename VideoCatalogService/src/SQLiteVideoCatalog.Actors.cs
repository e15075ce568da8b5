/*
 * Stores and reads actors, actor tags, companion images and video cast links in a SQLite database,
 * as one part of the SQLiteVideoCatalog class. Each method that runs SQL holds a scope from
 * BeginDbScope and a command from Db for its own duration. It builds the statement mostly by
 * joining strings, binding only image bytes, tag fields and companion paths as parameters.
 * Failures are caught inside each method: most store the message in the shared m_LastError field
 * and return a fallback such as -1, null or an empty array, while the listing and search methods
 * write to LogString instead. SearchActorsFromString calls SearchActors once per word and
 * intersects the results, and SearchActors joins SQL built by MakeActorPropertySearchString and
 * MakeActorIncludeTagString. Tag links written by TagActor are read back through the TaggedActors
 * and ActorTags joins the searches use.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VideoCatalogService
{
  public partial class SQLiteVideoCatalog : VideoCatalog
  {
    /// <summary>
    /// Removes a companion image from the DB
    /// </summary>
    /// <param name="image_id"></param>
    public void RemoveActorCompanionImage(long image_id)
    {
      m_LastError = "";
      try
      {
        // The disposable from BeginDbScope is held until the method returns, so the command below
        // runs inside it; each database method here opens one the same way.
        using var _ = BeginDbScope();
        using var cmd = Db.CreateCommand();
        // Deletes by the companion image's own ID, as returned by AddActorCompanionImage or
        // GetActorCompanionImages; an ID with no row deletes nothing and records no error.
        cmd.CommandText = "DELETE From ActorCompanionImage WHERE ID = '" + image_id.ToString() + "'";
        cmd.ExecuteNonQuery();
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }

      return;
    }

    /// <summary>
    /// Tags an actor with provided tag text
    /// </summary>
    /// <param name="actor_id"></param>
    /// <param name="tag_text"></param>
    public void TagActor(long actor_id, string tag_text)
    {
      // Cleared first so an empty m_LastError after this call means no step failed.
      m_LastError = "";
      try
      {
        using var _ = BeginDbScope();
        using var cmd = Db.CreateCommand();
        string tag = EscapeQuotes(tag_text);
        // The adapter wraps cmd itself, so each later Fill runs whatever CommandText holds at that
        // moment; setting the text before each Fill lets one adapter serve both lookups.
        SqliteDataAdapter Sda = new SqliteDataAdapter(cmd);
        DataSet Ds = new DataSet();
        cmd.CommandText = "SELECT ID FROM ActorTags WHERE Name ='" + tag + "'";
        Sda.Fill(Ds);
        int tag_id;
        // Tag names are found by exact match; an unknown name gets its ActorTags row first, so the
        // link below always has a tag ID. Example: tagging with "Drama" when no such tag exists
        // inserts it and uses its new row id.
        if (Ds.Tables[0].Rows.Count == 0)
        {
          cmd.CommandText = "INSERT into ActorTags (Name) VALUES ('" + tag + "')";
          cmd.ExecuteNonQuery();
          // last_insert_rowid reports the row inserted just before on this same connection, which
          // is why it runs on the same command straight after the INSERT.
          cmd.CommandText = "select last_insert_rowid()";
          object id = cmd.ExecuteScalar();
          // Convert.ToInt32 throws if the row id exceeds Int32.MaxValue; the outer catch then
          // records the message and no link is written.
          tag_id = Convert.ToInt32(id);
        }
        else
        {
          tag_id = Convert.ToInt32(Ds.Tables[0].Rows[0]["ID"]);
        }
        // Failures while linking are caught here with an "Error adding tag" prefix, so a tag
        // created above stays in ActorTags even if the link insert fails.
        try
        {
          DataSet Ds2 = new DataSet();
          cmd.CommandText = "SELECT * FROM TaggedActors WHERE ActorTagID ='" + tag_id.ToString() + "' AND ActorID = '" + actor_id.ToString() + "'";
          Sda.Fill(Ds2);
          // Inserting only when no link row exists keeps one TaggedActors row per actor and tag
          // pair written here, which the Count(*) tests in GetActors and MakeActorIncludeTagString
          // rely on.
          if (Ds2.Tables[0].Rows.Count == 0)
          {
            cmd.CommandText = "INSERT into TaggedActors (ActorID, ActorTagID) VALUES ('" + actor_id.ToString() + "','" + tag_id.ToString() + "')";
            cmd.ExecuteNonQuery();
          }
          Ds2.Dispose();
        }
        catch (Exception e)
        {
          m_LastError = "Error adding tag " + e.Message;
        }
        Sda.Dispose();
        Ds.Dispose();
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return;
    }

    /// <summary>
    /// Removes one actor-to-tag link by the TaggedActors row ID, not by actor ID; the actor and the
    /// ActorTags entry are left in place.
    /// </summary>
    public void DeleteTaggedActors(long tagged_actor_id)
    {
      m_LastError = "";
      try
      {
        using var _ = BeginDbScope();
        using var cmd = Db.CreateCommand();
        cmd.CommandText = "DELETE From TaggedActors WHERE ID = '" + tagged_actor_id.ToString() + "'";
        cmd.ExecuteNonQuery();
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
    }

    /// <summary>
    /// Returns the tag ID for a tag (given its text).
    /// Returns -1 if the tag does not exist.
    /// </summary>
    /// <param name="tag_text"></param>
    /// <returns></returns>
    public int GetActorTagID(string tag_text)
    {
      // -1 is both the not-found value and what a failed query returns; m_LastError tells the two
      // apart.
      int tag_id = -1;
      m_LastError = "";
      try
      {
        using var _ = BeginDbScope();
        using var cmd = Db.CreateCommand();
        string tag = EscapeQuotes(tag_text);
        SqliteDataAdapter Sda = new SqliteDataAdapter(cmd);
        DataSet Ds = new DataSet();
        cmd.CommandText = "SELECT ID FROM ActorTags WHERE Name ='" + tag + "'";
        Sda.Fill(Ds);
        // If several tags share the name, the first row the query returns is used.
        if (Ds.Tables[0].Rows.Count > 0)
          tag_id = Convert.ToInt32(Ds.Tables[0].Rows[0]["ID"]);
        Ds.Dispose();
        Sda.Dispose();
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return tag_id;
    }

    /// <summary>
    /// Creates a new Actor tag
    /// </summary>
    /// <param name="tag"></param>
    /// <returns></returns>
    public int CreateActorTag(Tag tag)
    {
      int tag_id = -1;
      m_LastError = "";
      try
      {
        using var _ = BeginDbScope();
        using var cmd = Db.CreateCommand();
        // Values go in as parameters, so tag text needs no quote escaping here, unlike the
        // joined-string queries elsewhere in this file.
        cmd.CommandText = "INSERT into ActorTags (Name, Color, TagParentID, Link, Description, Image) VALUES (@name, @color, @parent, @link, @description, @image)";
        // A null name is stored as an empty string, while null link, description and image are
        // stored as SQL NULL.
        cmd.Parameters.AddWithValue("@name", tag.Name ?? "");
        cmd.Parameters.AddWithValue("@color", (long)tag.Color);
        cmd.Parameters.AddWithValue("@parent", tag.TagParentID);
        cmd.Parameters.AddWithValue("@link", (object)tag.Link ?? DBNull.Value);
        cmd.Parameters.AddWithValue("@description", (object)tag.Description ?? DBNull.Value);
        cmd.Parameters.AddWithValue("@image", (object)tag.Image ?? DBNull.Value);
        cmd.ExecuteNonQuery();
        cmd.CommandText = "select last_insert_rowid()";
        object id = cmd.ExecuteScalar();
        // On any failure, including a row id too large for Int32, tag_id stays -1.
        tag_id = Convert.ToInt32(id);
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return tag_id;
    }


    /// <summary>
    /// Adds a new actor compantion image to the DB
    /// </summary>
    /// <param name="actor_id"></param>
    /// <param name="path"></param>
    public long AddActorCompanionImage(long actor_id, string path, string server_path)
    {
      // -1 is returned when the insert or the id read fails.
      long image_id = -1;
      m_LastError = "";
      try
      {
        using var _ = BeginDbScope();
        using var cmd = Db.CreateCommand();
        // With INSERT OR REPLACE, a row that breaks a uniqueness constraint on the table replaces
        // the conflicting row instead of failing.
        cmd.CommandText = "INSERT OR REPLACE into ActorCompanionImage (ActorID,Path,ServerPath ) VALUES ('"
              + actor_id.ToString() + "',@path,@server_path)";
        // Null paths are stored as empty strings, so GetActorCompanionImages reads back "" for
        // paths written here.
        cmd.Parameters.AddWithValue("@path", path ?? "");
        cmd.Parameters.AddWithValue("@server_path", server_path ?? "");
        cmd.ExecuteNonQuery();
        // When the insert replaced an older row, last_insert_rowid reports the newly inserted row,
        // so the returned ID is the current one.
        cmd.CommandText = "select last_insert_rowid()";
        object image_id_obj = cmd.ExecuteScalar();
        // Although the method returns long, the id passes through Convert.ToInt32; an id above
        // Int32.MaxValue throws and -1 is returned even though the row was written.
        image_id = Convert.ToInt32(image_id_obj);
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return image_id;
    }

    /// <summary>
    /// Sets one named column of a companion image row to a text value; the column name comes from
    /// the caller.
    /// </summary>
    public void SetActorCompanionImageProperty(long image_id, string property_name, string value)
    {
      m_LastError = "";
      try
      {
        using var _ = BeginDbScope();
        using var cmd = Db.CreateCommand();
        string escaped_value = EscapeQuotes(value);
        // Example: property_name Path becomes "Path"; any double quote inside the name is doubled
        // so the name stays one quoted SQL identifier, and a null name becomes the empty
        // identifier "".
        string column_name = "\"" + (property_name ?? "").Replace("\"", "\"\"") + "\"";
        // An ID that matches no row updates nothing and is not reported as an error.
        cmd.CommandText = "UPDATE ActorCompanionImage SET " + column_name + " = '" + escaped_value
              + "' WHERE ID ='" + image_id.ToString() + "'";
        cmd.ExecuteNonQuery();
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return;
    }

    /// <summary>
    /// Updates the information of an actor
    /// </summary>
    /// <param name="actor"></param>
    public void UpdateActor(Actor actor)
    {
      // This method sets m_LastError only on failure and does not reset it beforehand.
      try
      {
        using var _ = BeginDbScope();
        using var cmd = Db.CreateCommand();
        string bio = EscapeQuotes(actor.Bio);
        string firstname = EscapeQuotes(actor.FirstName);
        string lastname = EscapeQuotes(actor.LastName);
        string link = EscapeQuotes(actor.Link);
        // With no image supplied the Image column is left out of the UPDATE, so a null Image keeps
        // the stored portrait rather than clearing it.
        if (actor.Image == null)
        {
          cmd.CommandText = "UPDATE Actor SET FirstName = '" + firstname +
                 "', LastName = '" + lastname +
                 "', Bio='" + bio +
                 "', Link='" + link +
                 "' WHERE id='" + actor.ID.ToString() + "'";
        }
        else
        {
          // The portrait bytes are bound as @photo, while the text fields are joined in after
          // EscapeQuotes; the row is matched by actor.ID, and an ID with no row changes nothing.
          cmd.CommandText = "UPDATE Actor SET FirstName = '" + firstname +
                 "', LastName = '" + lastname +
                 "', Image = @photo" +
                 ", Bio='" + bio +
                 "', Link='" + link +
                 "' WHERE id='" + actor.ID.ToString() + "'";
          cmd.Parameters.AddWithValue("@photo", actor.Image);
        }
        cmd.ExecuteNonQuery();
        cmd.Parameters.Clear();
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
    }

    /// <summary>
    /// Adds a new actor to the catalog
    /// Returns ID on success
    /// Return -1 on failure
    /// </summary>
    /// <param name="actor"></param>
    /// <returns></returns>
    public int AddActorToDB(Actor actor)
    {
      int actor_id = -1;
      m_LastError = "";
      try
      {
        using var _ = BeginDbScope();
        using var cmd = Db.CreateCommand();
        // A missing GUID is generated here and written back onto the passed actor object, so the
        // caller sees the GUID that was stored.
        if (actor.GUID == null || actor.GUID == "")
        {
          actor.GUID = System.Guid.NewGuid().ToString();
        }

        string bio = EscapeQuotes(actor.Bio);
        string firstname = EscapeQuotes(actor.FirstName);
        string lastname = EscapeQuotes(actor.LastName);
        string guid = EscapeQuotes(actor.GUID);
        string link = EscapeQuotes(actor.Link);
        // The Image column is named only when there is image data; otherwise the insert leaves it
        // to the column default.
        if (actor.Image != null)
        {
          cmd.CommandText = "INSERT into Actor (FirstName, LastName, Image, Bio, Link, GUID) VALUES ('" + firstname + "','" + lastname + "',@photo,'" + bio + "','" + link + "','" + guid + "')";
          cmd.Parameters.AddWithValue("@photo", actor.Image);
        }
        else
          cmd.CommandText = "INSERT into Actor (FirstName, LastName, Bio, Link, GUID) VALUES ('" + firstname + "','" + lastname + "','" + bio + "','" + link + "','" + guid + "')";
        cmd.ExecuteNonQuery();
        // The @photo parameter is dropped before the same command is reused for the id query.
        cmd.Parameters.Clear();
        cmd.CommandText = "select last_insert_rowid()";
        object o = cmd.ExecuteScalar();
        // Returns the new Actor row id from last_insert_rowid on the same connection, or -1 when
        // any step fails.
        actor_id = Convert.ToInt32(o);
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return actor_id;
    }

    /// <summary>
    /// Returns the list of companion images for an actor given its ID.
    /// Images are server paths
    /// </summary>
    /// <param name="actor_id"></param>
    /// <returns></returns>
    public ActorCompanionImage[] GetActorCompanionImages(long actor_id)
    {
      // Results gather here, so rows read before an exception in the loop are still returned.
      System.Collections.ObjectModel.Collection<ActorCompanionImage> images = new System.Collections.ObjectModel.Collection<ActorCompanionImage>();
      try
      {
        using var _ = BeginDbScope();

        using var cmd = Db.CreateCommand();
        SqliteDataAdapter Sda = new SqliteDataAdapter(cmd);
        DataSet Ds = new DataSet();
        // An actor with no companion images yields an empty array.
        cmd.CommandText = "SELECT ID,Path,ServerPath FROM ActorCompanionImage WHERE ActorID = '" + actor_id.ToString() + "'";
        Sda.Fill(Ds);
        foreach (DataRowView Row in Ds.Tables[0].DefaultView)
        {
          ActorCompanionImage companion_image = new ActorCompanionImage();
          companion_image.ImageID = Convert.ToInt64(Row["ID"]);
          companion_image.Path = Row["Path"] as string;
          // Paired single quotes are turned back into one. Example: a stored O''Brien.jpg comes
          // back as O'Brien.jpg.
          if (companion_image.Path != null) companion_image.Path = companion_image.Path.Replace("''", "'");
          // A NULL ServerPath is returned as an empty string, whereas a NULL Path stays null
          // because the "as string" cast yields null for DBNull.
          if (Row["ServerPath"] is DBNull)
          {
            companion_image.ServerPath = "";
          }
          else
          {
            companion_image.ServerPath = Row["ServerPath"] as string;
            if (companion_image.ServerPath != null) companion_image.ServerPath = companion_image.ServerPath.Replace("''", "'");
            else companion_image.ServerPath = "";
          }
          images.Add(companion_image);
        }
        Ds.Dispose();
        Sda.Dispose();
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      // On failure the array holds the images read before the error, possibly none, and
      // m_LastError has the message.
      return images.ToArray();
    }

    /// <summary>
    /// Returns null if the actor has no portrait.
    /// Consider using the GetActors() call with skip_image_data = false
    /// </summary>
    /// <param name="actor_id"></param>
    /// <returns></returns>
    public byte[] GetActorPortrait(long actor_id)
    {
      m_LastError = "";
      // null covers both an actor with no stored image and a failed read.
      byte[] portrait_image = null;
      try
      {
        using var _ = BeginDbScope();
        using var cmd = Db.CreateCommand();
        SqliteDataAdapter Sda = new SqliteDataAdapter(cmd);
        DataSet Ds = new DataSet();
        cmd.CommandText = "SELECT Image FROM Actor WHERE ID ='" + actor_id.ToString() + "'";
        Sda.Fill(Ds);
        // With no matching actor, Rows[0] throws; the catch stores the message and null is
        // returned, so an empty m_LastError after a null result means the actor exists without a
        // portrait.
        portrait_image = Ds.Tables[0].Rows[0]["Image"] as byte[];
        Ds.Dispose();
        Sda.Dispose();
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return portrait_image;
    }

    /// <summary>
    /// Returns the list of actors for a given video given its ID
    /// </summary>
    ///<param name="VideoID"></param>
    ///<param name="exclude_portrait">If true the image is not loaded</param>
    /// <returns></returns>
    public Actor[] GetActorsForVideo(long VideoID,bool exclude_portrait)
    {
      System.Collections.ObjectModel.Collection<Actor> actors = new System.Collections.ObjectModel.Collection<Actor>();
      try
      {
        using var _ = BeginDbScope();
        using var cmd = Db.CreateCommand();
        SqliteDataAdapter Sda = new SqliteDataAdapter(cmd);
        DataSet Ds = new DataSet();
        // DISTINCT collapses repeated Cast rows for the same actor and video, so an actor added
        // twice through AddActorToVideo appears once.
        cmd.CommandText = "SELECT DISTINCT Actor.ID, FirstName, LastName, Bio, Link, GUID";
        // Leaving Image out skips loading portrait bytes; the loop below checks the same flag
        // before reading Row["Image"], which would throw if the column were absent.
        if(!exclude_portrait)
          cmd.CommandText += ", Image";
        cmd.CommandText += " FROM Actor JOIN Cast ON Actor.ID = ActorID ";
        cmd.CommandText += "WHERE ";
        cmd.CommandText = cmd.CommandText + "VideoFileID ='" + VideoID.ToString() + "' ";
        Sda.Fill(Ds);
        foreach (System.Data.DataRow Row in Ds.Tables[0].Rows)
        {
          Actor actor = new Actor();
          actor.ID = Convert.ToInt32(Row["ID"]);
          actor.FirstName = Row["FirstName"] as string;
          actor.LastName = Row["LastName"] as string;
          actor.Bio = Row["Bio"] as string;
          // NULL Link and GUID become empty strings here, while a NULL Bio, FirstName or LastName
          // stays null.
          if (Row["Link"] is DBNull)
            actor.Link = "";
          else
            actor.Link = (string)Row["Link"];
          if (Row["GUID"] is DBNull)
            actor.GUID = "";
          else
            actor.GUID = (string)Row["GUID"];
          actor.Image = null;
          if(!exclude_portrait)
          {
            actor.Image = Row["Image"] as byte[];
          }
          actors.Add(actor);
        }
        Ds.Dispose();
        Sda.Dispose();
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
      return actors.ToArray();
    }

    /// <summary>
    /// A blank string lists actors through a fresh ActorQuery; otherwise each space-separated word
    /// is searched on its own and an actor is kept only if every word's search returned it.
    /// </summary>
    public Actor[] SearchActorsFromString(string search_string)
    {
      m_LastError = "";
      List<Actor> actors = new List<Actor>();

      try
      {
        // Only the exact empty string takes this path, and the listing then depends on the
        // defaults of a new ActorQuery.
        if (search_string == "")
        {
          ActorQuery actor_query = new ActorQuery();
          Actor[] search_actors = SearchActors(actor_query, false);
          if (search_actors != null)
            actors = search_actors.ToList();
        }
        else
        {
          // Split the search using spaces as the delimeter
          string[] search = SplitSpaceSeparatedList(search_string);
          // Search for each word in the search phrase
          // and then INTERSECT (keep what is in common)
          // with other search results to build compound match
          bool first_keyword = true;
          foreach (string search_keyword in search)
          {
            // Each word is tried as a first-name prefix, a last-name prefix, a substring of bio or
            // link, and an exact tag name.
            ActorQuery keyword_query = new ActorQuery();
            keyword_query.Properties = new ActorQueryProperties();
            keyword_query.Properties.Bio = search_keyword;
            keyword_query.Properties.FirstName = search_keyword;
            keyword_query.Properties.LastName = search_keyword;
            keyword_query.Properties.Link = search_keyword;
            keyword_query.IncludeKeywords = new string[1] { search_keyword };
            // With this flag false, MakeActorPropertySearchString joins the four field tests with
            // OR and SearchActors joins the property and tag queries with UNION, so one match
            // anywhere is enough for this word.
            keyword_query.IsIncludeCategoriesAND = false; // This is UNION (OR)
            keyword_query.IsIncludeKeywordsAND = false; 
            Actor[] search_actors = SearchActors(keyword_query, false);
            if (search_actors != null)
            {
              // The first word's results seed the list; an empty first result leaves nothing for
              // later words to intersect with.
              if(first_keyword)
              {
                actors = search_actors.ToList();
                first_keyword = false;
              } 
              else // Intersect 
              {
                // Example: "anna lee" keeps an actor only if both the "anna" and the "lee"
                // searches return them; order follows the later search, and each per-word search
                // is capped at 1000 actors by SearchActors.
                List<Actor> results = new List<Actor>();
                foreach (Actor actor in search_actors)
                {
                  long actor_id = actor.ID;
                  // Matching is by ID, and the object kept is the one from the earlier list.
                  Actor common_actor = actors.Find(x => x.ID == actor_id);
                  if (common_actor != null)
                    results.Add(common_actor);
                }
                actors = results;
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        // Failures are both logged and stored in m_LastError; actors gathered up to that point are
        // returned.
        LogString("Actor search video failed: " + e.Message);
        m_LastError = e.Message;
      }
      return actors.ToArray();
    }

    /// <summary>
    /// Returns a full "SELECT * FROM Actor WHERE ..." statement, or an empty string when Properties
    /// is null or all four fields are empty; SearchActors reads the empty string as no property
    /// filter.
    /// </summary>
    private string MakeActorPropertySearchString(ActorQuery actor_query)
    {
      string actor_search = "";
      if (actor_query.Properties == null)
      {
        return actor_search;
      }
      string firstname = actor_query.Properties.FirstName;
      string lastname = actor_query.Properties.LastName;
      string bio = actor_query.Properties.Bio;
      string link = actor_query.Properties.Link;
      if (string.IsNullOrEmpty(firstname) && string.IsNullOrEmpty(lastname) &&
        string.IsNullOrEmpty(bio) && string.IsNullOrEmpty(link))
      {
        return actor_search;
      }

      // SQlite is case-INSENSITIVE with LIKE unless PRAGMA case_sensitive_like = ON
      string delimeter = " OR ";
      // The same flag that makes SearchActors use INTERSECT also switches these field tests from
      // OR to AND.
      if (actor_query.IsIncludeCategoriesAND)
        delimeter = " AND ";
      string SQL = "";
      // Names match as prefixes (value%), bio and link as substrings (%value%). Example: FirstName
      // "jo" and LastName "sm" with OR give " FirstName LIKE 'jo%' OR LastName LIKE 'sm%'".
      if (!string.IsNullOrEmpty(firstname))
      {
        SQL = SQL + " FirstName LIKE '" + EscapeQuotes(firstname) + "%'";
      }
      if (!string.IsNullOrEmpty(lastname))
      {
        // The delimiter is added only after an earlier test, so the clause never starts with OR or
        // AND whichever fields are set.
        if (SQL != "") SQL += delimeter;
        SQL = SQL + "LastName LIKE '" + EscapeQuotes(lastname) + "%'";
      }
      if (!string.IsNullOrEmpty(bio))
      {
        if (SQL != "") SQL += delimeter;
        SQL = SQL + "Bio LIKE '%" + EscapeQuotes(bio) + "%'";
      }
      if (!string.IsNullOrEmpty(link))
      {
        if (SQL != "") SQL += delimeter;
        SQL = SQL + "Link LIKE '%" + EscapeQuotes(link) + "%'";
      }
      // The statement starts with SELECT * so that SearchActors can later swap that text for an
      // explicit column list.
      actor_search = "SELECT * FROM Actor WHERE " + SQL;
      return actor_search;

    }

    /// <summary>
    /// Builds a query for actors carrying any or all of the given tag names, or returns an empty
    /// string when IncludeKeywords is null or empty.
    /// </summary>
    private string MakeActorIncludeTagString(ActorQuery actor_query)
    {
      string actor_search = "";
      string[] keywords = actor_query.IncludeKeywords;
      bool do_tags_filter = true;
      if (actor_query.IncludeKeywords == null || actor_query.IncludeKeywords.Length == 0)
        do_tags_filter = false;
      if (!do_tags_filter)
      {
        return "";
      }
      // Each matching tag an actor carries yields one joined row, so the GROUP BY below folds them
      // back to one row per actor.
      actor_search = "SELECT * FROM Actor JOIN TaggedActors ON Actor.ID = TaggedActors.ActorID JOIN ActorTags ON TaggedActors.ActorTagID = ActorTags.ID WHERE ";
      string delimeter = "";
      string filter_list = "";
      // Example: keywords {"a","b"} give the list 'a' ,'b' ; the delimiter is empty before the
      // first name and a comma after it.
      foreach (string keyword in keywords)
      {
        string tag_name = EscapeQuotes(keyword);
        filter_list += delimeter;
        filter_list = filter_list + "'" + tag_name + "' ";
        delimeter = ",";
      }
      actor_search += " ActorTags.Name ";
      actor_search += "IN (";
      actor_search += filter_list;
      actor_search += ") ";
      // In AND mode an actor needs as many matching tag rows as there are keywords, so {"a","b"}
      // needs Count(*) = 2; a repeated keyword adds to the target but matches only one link row.
      if (actor_query.IsIncludeKeywordsAND)
        actor_search = actor_search + "GROUP BY Actor.ID HAVING Count(*) = " + keywords.Count().ToString();
      else
        actor_search += "GROUP BY Actor.ID";

      return actor_search;
    }

    /// <summary>
    /// Runs the query built from the two helper methods and maps each row to an Actor, returning at
    /// most 1000 actors ordered by first then last name.
    /// </summary>
    public Actor[] SearchActors(ActorQuery actor_query, bool skip_image_data)
    {
      System.Collections.ObjectModel.Collection<Actor> actors = new System.Collections.ObjectModel.Collection<Actor>();
      m_LastError = "";
      try
      {
        using var _ = BeginDbScope();
        using var cmd = Db.CreateCommand();

        string search_query = "";
        SqliteDataAdapter Sda = new SqliteDataAdapter(cmd);
        DataSet Ds = new DataSet();

        // Build the search string
        string search = MakeActorPropertySearchString(actor_query);
        string include_tag_search = MakeActorIncludeTagString(actor_query);
        // Example: property search P and tag search T give "P UNION T", or "P INTERSECT T" when
        // IsIncludeCategoriesAND is set; with only one of them, that one is used alone.
        if (search != "")
          search_query = search;
        if (include_tag_search != "")
        {
          string search_combine = " UNION ";
          if (actor_query.IsIncludeCategoriesAND)
          {
            search_combine = " INTERSECT ";
          }

          if (search_query != "")
            search_query += search_combine;

          search_query += include_tag_search;
        }

        // This is the default string
        if (search_query == "")
        {
          // With neither filter every actor is selected, still subject to the limit below.
          search_query = "SELECT * FROM Actor";
        }

        // ORDER BY and LIMIT are appended after any UNION or INTERSECT, so they apply to the
        // combined result.
        search_query += " ORDER by Actor.FirstName, Actor.LastName LIMIT 1000 ";
        cmd.CommandText = search_query;
        // Replace changes every occurrence of SELECT *, including both halves of a compound query,
        // so both sides return the same columns in the same order, as UNION and INTERSECT need and
        // the positional reads below expect.
        if (skip_image_data)
        {
          cmd.CommandText = cmd.CommandText.Replace("SELECT *", "SELECT Actor.ID, Actor.FirstName, Actor.LastName, Actor.Bio, Actor.Link, Actor.GUID");
        }
        else
        {
          cmd.CommandText = cmd.CommandText.Replace("SELECT *", "SELECT Actor.ID, Actor.FirstName, Actor.LastName, Actor.Bio, Actor.Link, Actor.GUID, Actor.Image");
        }
        Sda.Fill(Ds);
        foreach (System.Data.DataRow Row in Ds.Tables[0].Rows)
        {
          Actor actor = new Actor();
          // Columns are read by position: 0 ID, 1 FirstName, 2 LastName, 3 Bio, 4 Link, 5 GUID, 6
          // Image; changing the column lists above means changing these indexes too.
          actor.ID = Convert.ToInt32(Row[0]);
          actor.FirstName = Row[1] as string;
          actor.LastName = Row[2] as string;
          actor.Bio = Row[3] as string;
          // A NULL Link or GUID leaves the property unset rather than set to the empty string
          // GetActorsForVideo uses.
          if (!(Row[4] is DBNull))
            actor.Link = Row[4] as string;
          if (!(Row[5] is DBNull))
            actor.GUID = Row[5] as string;

          actor.Image = null;
          if (!skip_image_data)
          {
            try
            {
              actor.Image = Row[6] as byte[];
            }
            catch (Exception) { }
          }
          actors.Add(actor);
        }
        Ds.Dispose();
        Sda.Dispose();
      }
      catch (Exception e)
      {
        // Errors are only logged; m_LastError stays empty from the reset above, and actors read
        // before the failure are returned.
        LogString("Error loading actors from database " + e.Message);
      }
      return actors.ToArray();
    }

    /// <summary>
    /// Returns empty list if no actors found
    /// </summary>
    /// <param name="tag_filter"></param>
    /// <param name="surename_filter"></param>
    /// <param name="lastname_filter"></param>
    /// <param name="skip_image_data"></param>
    /// <returns></returns>
    public Actor[] GetActors(string[] tag_filter, string surename_filter, string  lastname_filter, bool skip_image_data)
    {
      System.Collections.ObjectModel.Collection<Actor> actors = new System.Collections.ObjectModel.Collection<Actor>();
      m_LastError = "";
      try
      {
        using var _ = BeginDbScope();
        using var cmd = Db.CreateCommand();
        
        SqliteDataAdapter Sda = new SqliteDataAdapter(cmd);
        DataSet Ds = new DataSet();
        bool do_tags_filter = true;
        if (tag_filter == null || tag_filter.Length == 0)
          do_tags_filter = false;
        // With no tags and both name filters exactly "", every actor is listed.
        if (!do_tags_filter && surename_filter == "" && lastname_filter == "")
        {
          cmd.CommandText = "SELECT * FROM Actor";
        }
        else
        {
          string filter_names = "";
          // A null name filter is not equal to "", so it counts as a filter: ?? "" turns it into
          // LIKE '%', which matches every non-NULL name.
          if (surename_filter != "")
          {
            filter_names = filter_names + " FirstName LIKE '" + EscapeQuotes(surename_filter ?? "") + "%'";
          }
          if (lastname_filter != "")
          {
            // Unlike SearchActors, first and last name filters here are always joined with AND.
            if (filter_names != "") filter_names += " AND ";
            filter_names = filter_names + "LastName LIKE '" + EscapeQuotes(lastname_filter ?? "") + "%'";
          }
          if (!do_tags_filter)
          {
            cmd.CommandText = "SELECT * FROM Actor";
            if (filter_names != "")
            {
              cmd.CommandText = cmd.CommandText + " WHERE " + filter_names;
            }
          }
          else
          {
            cmd.CommandText = "SELECT * FROM Actor JOIN TaggedActors ON Actor.ID = TaggedActors.ActorID JOIN ActorTags ON TaggedActors.ActorTagID = ActorTags.ID WHERE ";
            if (filter_names != "")
            {
              // Name tests come before the tag test and are joined to it with AND.
              cmd.CommandText = cmd.CommandText + filter_names + " AND ";
            }                       
            string delimeter = "";
            string filter_list = "";
            foreach (string tag in tag_filter)
            {
              string tag_name = EscapeQuotes(tag);
              filter_list += delimeter;
              filter_list = filter_list + "'" + tag_name + "' ";
              delimeter = ",";
            }
            cmd.CommandText += " ActorTags.Name ";
            cmd.CommandText += "IN (";
            cmd.CommandText += filter_list;
            cmd.CommandText += ") ";
            // Tag filtering here is always all-of: {"x","y"} requires two matching tag rows per
            // actor, which relies on TagActor writing one link per actor and tag.
            cmd.CommandText = cmd.CommandText + "GROUP BY Actor.ID HAVING Count(*) = " + tag_filter.Count().ToString();
          }
        }
        // No LIMIT is applied here, unlike SearchActors.
        cmd.CommandText += " ORDER by Actor.FirstName, Actor.LastName ";        
        // As in SearchActors, the fixed column list sets the positions the loop reads by index,
        // and with the tag joins it also keeps TaggedActors and ActorTags columns out of the
        // result.
        if (skip_image_data)
        {
          cmd.CommandText = cmd.CommandText.Replace("SELECT *", "SELECT Actor.ID, Actor.FirstName, Actor.LastName, Actor.Bio, Actor.Link, Actor.GUID");
        }
        else
        {
          cmd.CommandText = cmd.CommandText.Replace("SELECT *", "SELECT Actor.ID, Actor.FirstName, Actor.LastName, Actor.Bio, Actor.Link, Actor.GUID, Actor.Image");
        }
        Sda.Fill(Ds);
        foreach (System.Data.DataRow Row in Ds.Tables[0].Rows)
        {
          Actor actor = new Actor();
          actor.ID = Convert.ToInt32(Row[0]);
          actor.FirstName = Row[1] as string;
          actor.LastName = Row[2] as string;
          actor.Bio = Row[3] as string;
          if (!(Row[4] is DBNull))
            actor.Link = Row[4] as string;
          if (!(Row[5] is DBNull))
            actor.GUID = Row[5] as string;

          actor.Image = null;
          if(!skip_image_data)
          {
            try
            {
              actor.Image = Row[6] as byte[];
            }
            catch (Exception)
            { }
          }
          actors.Add(actor);
        }
        Ds.Dispose();
        Sda.Dispose();
      }
      catch (Exception e)
      {
        // Errors are only logged; m_LastError stays cleared.
        LogString("Error loading actors from database " + e.Message);
      }
      return actors.ToArray();
    }

    /// <summary>
    /// Returns true if there exists a video that this actor is in.
    /// </summary>
    /// <param name="actor_id"></param>
    /// <returns></returns>
    public bool IsActorUsed(int actor_id)
    {
      bool actor_used = false;
      try
      {
        using var _ = BeginDbScope();
        using var cmd = Db.CreateCommand();
        // Any Cast row linking the actor to a VideoFile row counts; LIMIT 1 stops at the first
        // match.
        string SQL = "SELECT VideoFile.* FROM VideoFile JOIN Cast ON videofile.id = VideoFileID JOIN Actor ON ActorID = Actor.ID WHERE ";
        SQL = SQL + "Actor.ID = '" + actor_id.ToString() + "' ";
        SQL += "Order by VideoFile.Title LIMIT 1";
        cmd.CommandText = SQL;
        SqliteDataAdapter Sda = new SqliteDataAdapter(cmd);
        DataSet Ds = new DataSet();
        Sda.Fill(Ds);
        if (Ds.Tables[0].Rows.Count > 0) actor_used = true;
        Ds.Dispose();
        Sda.Dispose();
      }
      catch (Exception e)
      {
        // Errors are logged and the method answers false, the same as for an unused actor.
        LogString(e.Message);
      }
      return actor_used;
    }

    public void DeleteActor(int actor_id)
    {
      try
      {
        using var _ = BeginDbScope();
        using var cmd = Db.CreateCommand();
        // Rows pointing at the actor are removed or unlinked before the Actor row itself; face
        // detections keep their rows with MatchedActorID set to NULL. If a statement fails, later
        // ones do not run, earlier ones are not undone by this method, and the message goes to
        // m_LastError.
        cmd.CommandText = "DELETE FROM Cast WHERE ActorID = '" + actor_id.ToString() + "'";
        cmd.ExecuteNonQuery();
        cmd.CommandText = "DELETE FROM ActorFaceEmbedding WHERE ActorID = '" + actor_id.ToString() + "'";
        cmd.ExecuteNonQuery();
        cmd.CommandText = "UPDATE VideoFaceDetection SET MatchedActorID = NULL WHERE MatchedActorID = '" + actor_id.ToString() + "'";
        cmd.ExecuteNonQuery();
        cmd.CommandText = "DELETE FROM ActorCompanionImage WHERE ActorID = '" + actor_id.ToString() + "'";
        cmd.ExecuteNonQuery();
        cmd.CommandText = "DELETE FROM TaggedActors WHERE ActorID = '" + actor_id.ToString() + "'";
        cmd.ExecuteNonQuery();
        cmd.CommandText = "DELETE FROM Actor WHERE ID = '" + actor_id.ToString() + "'";
        cmd.ExecuteNonQuery();
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }

      return;
    }

    public void AddActorToVideo(long video_id, long actor_id)
    {
      try
      {
        using var _ = BeginDbScope();
        using var cmd = Db.CreateCommand();
        m_LastError = "";
        // There is no check for an existing link, so a second call can add another Cast row unless
        // the table forbids it; GetActorsForVideo's DISTINCT hides such repeats.
        cmd.CommandText = "INSERT into Cast (VideoFileID, ActorID) VALUES ('" + video_id.ToString() + "','" + actor_id.ToString() + "')";
        cmd.ExecuteNonQuery();
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
    }

    public void RemoveActorFromVideo(long video_id, long actor_id)
    {
      try
      {
        using var _ = BeginDbScope();
        using var cmd = Db.CreateCommand();
        m_LastError = "";        
        // Every Cast row for this actor and video is removed, including repeats added by
        // AddActorToVideo.
        cmd.CommandText = "DELETE FROM Cast WHERE ActorID ='" + actor_id.ToString() + "' AND VideoFileID='" + video_id.ToString() + "'";
        cmd.ExecuteNonQuery();
      }
      catch (Exception e)
      {
        m_LastError = e.Message;
      }
    }
  }
}
