using System;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using System.Globalization;
using System.Collections.Concurrent;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;

namespace VideoCatalogService
{
  public partial class SQLiteVideoCatalog : VideoCatalog
  {
      /// <summary>
      /// Both creates a new catalog and migrates an old one in place. Apart from the early return
      /// on a matching version, nothing here throws to the caller: each failure is written to the
      /// log or console and the next step still runs.
      /// </summary>
      public void CreateDatabase()
      {
          // connection must exist!


          SqliteCommand cmd = m_SqlCon.CreateCommand();




          cmd.CommandText = $"PRAGMA page_size = {CatalogPageSize};";
          cmd.ExecuteNonQuery();

          // A negative cache_size is read by SQLite as a size in KiB rather than in pages, so this
          // allows roughly 4 MiB of page cache for this connection, whatever the page size is.
          cmd.CommandText = "PRAGMA cache_size=-4096;";
          cmd.ExecuteNonQuery();

          cmd.CommandText = "PRAGMA locking_mode=NORMAL;"; // Use NORMAL for concurrent access, EXCLUSIVE blocks other readers
          cmd.ExecuteNonQuery();

          // NORMAL sync together with the WAL journal set next trades some durability on power
          // loss for fewer fsync calls. The WAL journal mode is stored in the database file and
          // stays in force after this connection closes.
          cmd.CommandText = "PRAGMA synchronous = NORMAL;";
          cmd.ExecuteNonQuery();

          cmd.CommandText = "PRAGMA journal_mode=WAL;";
          cmd.ExecuteNonQuery();

          // Value 2 is SQLite's MEMORY setting, so temporary tables and indices built while
          // sorting or grouping stay in RAM instead of going to temp files.
          cmd.CommandText = "PRAGMA temp_store=2;";
          cmd.ExecuteNonQuery();

          // See if we have db_version
          try
          {
              // On a fresh file there is no stored version yet, so this read or the parse below
              // can throw. The catch then logs the problem and the full migration runs.
              string version = GetSetting("db_version");
              double dbVersion = Double.Parse(version, CultureInfo.InvariantCulture);
              // Both sides are parsed with the invariant culture, so a comma-decimal locale cannot
              // change the result. For example, a stored "9.35" does not match and falls through,
              // so every step below runs again.
              if (dbVersion == Double.Parse("9.36", CultureInfo.InvariantCulture))
                  return;
          }
          catch(Exception e)
          {
              Console.WriteLine("Failed to get version.. probably pre 4.5 version needs conversion\n" + e.Message);
          }

          try
          {
              // IF NOT EXISTS makes this safe to repeat. On a database where PropertyMeta has not
              // been created yet the statement fails, and the error is only logged.
              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'propertymeta_cover_idx' ON 'PropertyMeta' ('Property', 'Aspect', 'Value')";
              cmd.ExecuteNonQuery();
          }
          catch (Exception e)
          {
              LogString("Adding propertymeta_cover_idx " + e.Message);
          }

          // Holds if there's convertion that needs to be moved
          bool convert_need_video = false;
          // Set to true only if CompanionImage was just created but the chain stopped before the
          // genre seed. It triggers adding Width and Height columns to an existing Thumbnail
          // table.
          bool convert_need_thumbnail = false;

          // From VideoFileProperty onward the CREATE TABLE statements have no IF NOT EXISTS, so
          // the first table that already exists throws, control jumps to the catch below, and
          // nothing after it in this block runs. For example, a catalog with every table throws at
          // VideoFileProperty and leaves both flags false. One with only the core video tables
          // throws at Settings after convert_need_video has been set.
          try
          {

              // Conversion for mulitple taggroups per tag and to allow actor tagging and tag with meta referencing
              try
              {
                  // These four statements share one try. If TagGroups already exists, the
                  // remaining three are not attempted, and the outer chain still carries on.
                  cmd.CommandText = "CREATE TABLE TagGroups (ID integer primary key autoincrement, Name varchar (128) unique )";
                  cmd.ExecuteNonQuery();
                  cmd.CommandText = "CREATE TABLE VideoTagInGroup ( ID integer primary key autoincrement, TargetVideoTagID integer, GroupID integer, UNIQUE(TargetVideoTagID, GroupID) ON CONFLICT REPLACE )";
                  cmd.ExecuteNonQuery();
                  cmd.CommandText = "CREATE TABLE TaggedActors ( ID integer primary key autoincrement, ActorID integer, ActorTagID integer, UNIQUE(ActorID, ActorTagID) ON CONFLICT REPLACE )";
                  cmd.ExecuteNonQuery();
                  cmd.CommandText = "CREATE TABLE ActorTags (ID integer primary key autoincrement, Name varchar (128) unique, Color integer, TagParentID integer, Link varchar(256), Description varchar(256), Image blob )";
                  cmd.ExecuteNonQuery();
              }
              catch (Exception e)
              {
                  LogString("Error creating subtitle tag groups " + e.Message);
              }

              try
              {
                  cmd.CommandText = "CREATE TABLE Subtitle  ( ID integer primary key autoincrement, VideoFileID integer, StartTime real, EndTime real, Text varchar (128))";
                  cmd.ExecuteNonQuery();
              }
              catch (Exception e)
              {
                  LogString("Error creating subtitle databasetable " + e.Message);
              }

              try
              {
                  // This needs the FTS4 module to be compiled into the SQLite library in use. If
                  // it is missing, only subtitle search is lost and the error is logged.
                  cmd.CommandText = "CREATE VIRTUAL TABLE SubtitleSearch USING fts4(text);";
                  cmd.ExecuteNonQuery();
              }
              catch (Exception e)
              {
                  LogString("Error creating virtual table SubtitleSearch" + e.Message);
              }

              try
              {
                  // The table has no key or uniqueness constraint. Order within a playlist lives
                  // only in Place, so duplicate positions or clips are not rejected here.
                  cmd.CommandText = "CREATE TABLE VideoPlaylist ( PlaylistID integer, Place integer, VideoClipID integer  )";
                  cmd.ExecuteNonQuery();
              }
              catch (Exception e)
              {
                  LogString("Error creating VideoPlaylist databasetable " + e.Message);
              }

              try
              {
                  cmd.CommandText = "CREATE TABLE VideoPlaylistMeta ( PlaylistID integer primary key autoincrement, Name varchar (128) )";
                  cmd.ExecuteNonQuery();
              }
              catch (Exception e)
              {
                  LogString("Error creating VideoPlaylistMeta databasetable " + e.Message);
              }

              try
              {
                  cmd.CommandText = "CREATE TABLE VideoClip ( ID integer primary key autoincrement, VideoFileID integer, StartTime real, EndTime real)";
                  cmd.ExecuteNonQuery();
              }
              catch (Exception e)
              {
                  LogString("Error creating databasetable " + e.Message);
              }


              try
              {
                  // The composite primary key allows one value per thumbnail per property name. A
                  // second write of the same pair fails unless the writer replaces the row.
                  cmd.CommandText = "CREATE TABLE ThumbnailProperty ( ThumbnailID integer, Property varchar (128), Value varchar(128), PRIMARY KEY (ThumbnailID, Property )  )";
                  cmd.ExecuteNonQuery();
              }
              catch (Exception e)
              {
                  LogString("Error creating databasetable " + e.Message);
              }
              
              // This is the first CREATE with no guard of its own. Whether it succeeds is what
              // tells a pre-4.5 catalog apart from a newer one.
              cmd.CommandText = "CREATE TABLE VideoFileProperty ( VideoFileID integer, Property varchar (128), Value varchar(128), PRIMARY KEY (VideoFileID, Property )  )";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE TABLE PropertyMeta ( Property varchar (128), Aspect varchar (128), Value varchar (128), PRIMARY KEY (Property, Aspect ) )";
              cmd.ExecuteNonQuery();


              cmd.CommandText = "CREATE TABLE VideoFileMeta ( VideoFileID integer primary key, VideoImage blob )";
              cmd.ExecuteNonQuery();


              cmd.CommandText = "CREATE TABLE Bin ( ID integer primary key autoincrement, Parent integer, Label varchar (256), Color integer, Query blob )";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE TABLE VideoInBin  ( ID integer primary key autoincrement, VideoFileID integer, BinID integer, UNIQUE(VideoFileID, BinID) ON CONFLICT REPLACE )";
              cmd.ExecuteNonQuery();

              convert_need_video = true; // Used to trigger convert function at the end

              cmd.CommandText = "CREATE TABLE Settings( Key varchar (256) primary key, Value varchar (256) )";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE TABLE ActorCompanionImage(ID integer primary key autoincrement, ActorID integer, Path varchar (256), ServerPath varchar (1024), UNIQUE(ActorID, Path, ServerPath) ON CONFLICT REPLACE  )";
              cmd.ExecuteNonQuery();

              // The column is already the primary key, and the extra UNIQUE clause adds REPLACE
              // conflict handling, so inserting covers for a video that already has some replaces
              // its row instead of failing.
              cmd.CommandText = "CREATE TABLE CoverImages( VideoFileID integer primary key, FrontCoverID integer, BackCoverID integer,  UNIQUE (VideoFileID) ON CONFLICT REPLACE  )";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE TABLE CompanionImage(ID integer primary key autoincrement, VideoFileID integer, Path varchar (256), ServerPath varchar (256), SHA256 varchar (1024), UNIQUE(VideoFileID, Path, ServerPath) ON CONFLICT REPLACE  )";
              cmd.ExecuteNonQuery();

              // If Archive then throws, this catalog had CompanionImage missing but Thumbnail
              // present, so the later block adds the Width and Height columns.
              convert_need_thumbnail = true; // Used to trigger thumbnail conversion below



              cmd.CommandText = "CREATE TABLE Archive(ID integer primary key autoincrement, Title varchar (150), Description varchar (500), DeviceID varchar (128), DeviceRoot varchar (1024)  )";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE TABLE ArchivedVideo(ID integer primary key autoincrement, ArchiveID integer, VideoFileID integer, ArchiveTime datetime)";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE TABLE TaggedThumbnails ( ID integer primary key autoincrement, ThumbnailID integer, TagID integer, UNIQUE(ThumbnailID, TagID) ON CONFLICT REPLACE )";
              cmd.ExecuteNonQuery();

              // FilePath and ServerPath are each unique on their own. Two files cannot share a
              // path, but many rows can hold NULL in either column, because SQLite treats NULLs as
              // distinct.
              cmd.CommandText = "CREATE TABLE VideoFile(ID integer primary key autoincrement, FilePath varchar (1024) unique, ServerPath varchar (1024) unique, LengthSeconds real , Title varchar (150) , Description varchar (500), IndexTime datetime, Rating integer, Genre integer, Link varchar (128), SHA256 varchar (256), FileSize integer, Encrypted varchar (1024), IV varchar (16), Color integer )";
              cmd.ExecuteNonQuery();

              // ON CONFLICT REPLACE deletes the old row for the same video and frame number and
              // inserts a new one. Because of AUTOINCREMENT, the re-inserted thumbnail gets a new
              // ID unless the insert supplies one.
              cmd.CommandText = "CREATE TABLE Thumbnail (ID integer primary key autoincrement, VideoFileID integer , Image blob , Width integer, Height integer, FrameTimeMS real, FrameNo integer, UNIQUE(VideoFileID,FrameNo) ON CONFLICT REPLACE  )";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE TABLE Genre (ID integer primary key autoincrement , Title varchar (128) unique )";
              cmd.ExecuteNonQuery();

              // REPLACE on GUID means that importing an actor with a known GUID overwrites the old
              // row. Actors whose GUID is NULL never conflict with each other.
              cmd.CommandText = "CREATE TABLE Actor (ID integer primary key autoincrement, FirstName varchar (128), LastName varchar (128), Image blob, Bio varchar(256), Link varchar(256), GUID varchar(64), UNIQUE(GUID) ON CONFLICT REPLACE )";
              cmd.ExecuteNonQuery();

              // Unlike most tables here, the ID is a plain rowid alias without AUTOINCREMENT, so
              // SQLite may reuse the highest ID after that row is deleted.
              cmd.CommandText = "CREATE TABLE Cast (ID integer primary key, VideoFileID integer, ActorID integer, UNIQUE(VideoFileID, ActorID) ON CONFLICT REPLACE )";
              cmd.ExecuteNonQuery();

              // Face recognition tables
              cmd.CommandText = @"CREATE TABLE ActorFaceEmbedding (
                    ID INTEGER PRIMARY KEY AUTOINCREMENT,
                    ActorID INTEGER NOT NULL,
                    Embedding BLOB NOT NULL,
                    SourceType VARCHAR(32),
                    CreatedTime DATETIME,
                    Confidence REAL,
                    UNIQUE(ActorID, SourceType) ON CONFLICT REPLACE
                )";
              // A new catalog gets both face tables here. Existing catalogs get them from the IF
              // NOT EXISTS block further down, which uses the same column definitions.
              cmd.ExecuteNonQuery();

              cmd.CommandText = @"CREATE TABLE VideoFaceDetection (
                    ID INTEGER PRIMARY KEY AUTOINCREMENT,
                    ThumbnailID INTEGER NOT NULL,
                    FaceIndex INTEGER,
                    BoundingBox VARCHAR(64),
                    Embedding BLOB,
                    MatchedActorID INTEGER,
                    Confidence REAL,
                    DetectionTime DATETIME
                )";
              cmd.ExecuteNonQuery();


              // Tags has the same columns as ActorTags. The ALTER statements below add the later
              // columns to both tables, so the two stay in step on old catalogs.
              cmd.CommandText = "CREATE TABLE Tags (ID integer primary key autoincrement, Name varchar (128) unique, Color integer, TagParentID integer, Link varchar(256), Description varchar(256), Image blob )";
              cmd.ExecuteNonQuery();


              cmd.CommandText = "CREATE TABLE TaggedVideos ( ID integer primary key autoincrement, VideoFileID integer, TagID integer, UNIQUE(VideoFileID, TagID) ON CONFLICT REPLACE )";
              cmd.ExecuteNonQuery();

              convert_need_video = false; // We dont need to convert since database was genrated just now

              // On the freshly created Genre table, AUTOINCREMENT assigns IDs in array order, so
              // "Not set" gets ID 1, "Action" gets 2, and "xxx" gets 28.
              String []genrearray = { 
                                        "Not set",
                                        "Action",
                                        "Adventure",
                                        "Animation",
                                        "Biography",
                                        "Comedy",
                                        "Crime",
                                        "Documentary",
                                        "Drama",
                                        "Family",
                                        "Fantasy",
                                        "Film-Noir",
                                        "Game-Show",
                                        "History",
                                        "Horror",
                                        "Music",
                                        "Musical",
                                        "Mystery",
                                        "News",
                                        "Reality-TV",
                                        "Romance",
                                        "Sci-Fi",
                                        "Sport",
                                        "Talk-Show",
                                        "Thriller",
                                        "War",
                                        "Western",
                                        "xxx"
                                    };

              // All 28 inserts commit together instead of autocommitting one by one.
              // Microsoft.Data.Sqlite requires the command's Transaction to be set while a
              // transaction is open on its connection.
              using (var transaction = m_SqlCon.BeginTransaction())
              {
                  cmd.Transaction = transaction;
                  foreach (var genre_title in genrearray)
                  {
                      cmd.CommandText = "INSERT into Genre (Title) VALUES ('" + genre_title + "')";
                      cmd.ExecuteNonQuery();
                  }
                  transaction.Commit();
                  // Clearing the property lets later statements on the shared command run in
                  // autocommit mode instead of referring to the finished transaction.
                  cmd.Transaction = null;
              }

               convert_need_thumbnail = false;  // We dont need to convert since database was genrated just now
          }
          catch (Exception e)
          {
              // On any existing catalog this catch is the normal path, since some CREATE TABLE is
              // expected to fail. Only the first failing statement's message is logged.
              LogString("Error creating databasetable " + e.Message);
          }


          // Alter exsting tables for version 4.5
          ExecuteAlterLogged(cmd, "ALTER TABLE ActorTags ADD Link varchar(256)");
          ExecuteAlterLogged(cmd, "ALTER TABLE ActorTags ADD Description varchar(256)");
          ExecuteAlterLogged(cmd, "ALTER TABLE ActorTags ADD Image blob");

          ExecuteAlterLogged(cmd, "ALTER TABLE Tags ADD Link varchar(256)");
          ExecuteAlterLogged(cmd, "ALTER TABLE Tags ADD Description varchar(256)");
          ExecuteAlterLogged(cmd, "ALTER TABLE Tags ADD Image blob");

          ExecuteAlterLogged(cmd, "ALTER TABLE Bin ADD Query blob");

          ExecuteAlterLogged(cmd, "ALTER TABLE VideoFile ADD Color integer");

          ExecuteAlterLogged(cmd, "ALTER TABLE ActorTags ADD TagParentID integer");

          ExecuteAlterLogged(cmd, "ALTER TABLE ActorTags ADD Color integer");

          ExecuteAlterLogged(cmd, "ALTER TABLE Tags ADD TagParentID integer");

          ExecuteAlterLogged(cmd, "ALTER TABLE Tags ADD Color integer");

          ExecuteAlterLogged(cmd, "ALTER TABLE Actor ADD Link varchar(256)");

          ExecuteAlterLogged(cmd, "ALTER TABLE Actor ADD GUID varchar(64)");


          // Add serverpath to companion images

          try
          {
              cmd.CommandText = "ALTER TABLE CompanionImage ADD ServerPath varchar(1024)";
              cmd.ExecuteNonQuery();
          }
          catch (Exception e)
          {
              LogString("CompanionImage probably already up to date: " + e.Message);
          }
          try
          {
              cmd.CommandText = "ALTER TABLE ActorCompanionImage ADD ServerPath varchar(1024)";
              cmd.ExecuteNonQuery();
          }
          catch (Exception e)
          {
              LogString("ActorCompanionImage probably already up to date: " + e.Message);
          }
          try
          {
              // All three columns share one try. If IV already exists, the Encrypted and
              // ServerPath additions in this group are not attempted.
              cmd.CommandText = "ALTER TABLE VideoFile ADD IV varchar(16)";
              cmd.ExecuteNonQuery();
              cmd.CommandText = "ALTER TABLE VideoFile ADD Encrypted varchar(1024)";
              cmd.ExecuteNonQuery();
              cmd.CommandText = "ALTER TABLE VideoFile ADD ServerPath varchar(1024)";
              cmd.ExecuteNonQuery();
          }
          catch (Exception e)
          {
              LogString("VideoFile probably already up to date: " + e.Message);
          }

          // Only true for a catalog whose creation chain passed CompanionImage and then stopped. A
          // fresh catalog cleared the flag after seeding genres.
          if (convert_need_thumbnail)
          {
              // Adding with and height to thumbnail
              try
              {
                  cmd.CommandText = "ALTER TABLE Thumbnail ADD Width integer";
                  cmd.ExecuteNonQuery();

                  cmd.CommandText = "ALTER TABLE Thumbnail ADD Height integer";
                  cmd.ExecuteNonQuery();
              }
              catch (Exception e)
              {
                  LogString("Error converting databasetable " + e.Message);
              }
          }

          // Handling SHA256 and file size for video/companion update
          try
          {
              // These share a single try as well. If FileSize already exists, the two SHA256
              // additions here are skipped.
              cmd.CommandText = "ALTER TABLE VideoFile ADD FileSize integer";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "ALTER TABLE VideoFile ADD SHA256 varchar (256)";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "ALTER TABLE CompanionImage ADD SHA256 varchar (256)";
              cmd.ExecuteNonQuery();

          }
          catch (Exception e)
          {
              LogString("Error converting databasetable " + e.Message);
          }




          // Adding indexes
          try
          {
              // These index statements have no IF NOT EXISTS. Once propertymeta_idx exists, the
              // first statement throws, the catch ends the block, and the remaining indexes are
              // only created on the pass where the first one is new.
              cmd.CommandText = "CREATE INDEX 'propertymeta_idx' ON 'PropertyMeta' ( 'Property')";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX 'tags_name_idx' on 'Tags' ('Name' ASC)";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX 'subtitle_video_idx' on 'Subtitle' ('VideoFileID' ASC)";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX 'taggedthumbnails_thumbnailid_idx' on 'TaggedThumbnails' ('ThumbnailID' ASC)";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX 'videofileproperty_videofileid_idx' on 'VideoFileProperty' ('VideoFileID' ASC)";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX 'taggedvideos_videofileid_idx' on 'TaggedVideos' ('VideoFileID' ASC)";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX 'cast_videofileid_idx' on 'Cast' ('VideoFileID' ASC)";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX 'companion_videofileid_idx' on 'CompanionImage' ('VideoFileID' ASC)";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX 'thumbnail_videofileid_idx' on 'Thumbnail' ('VideoFileID' ASC)";
              cmd.ExecuteNonQuery();
          }
          catch (Exception e)
          {
              LogString("Adding indexes " + e.Message);
          }
          // Composite indexes for common query patterns
          try
          {
              // Each of these uses IF NOT EXISTS, so every pass can run them without error. A
              // leading column such as VideoFileID also serves lookups filtered on that column
              // alone.
              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'taggedvideos_composite_idx' ON 'TaggedVideos' ('VideoFileID', 'TagID')";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'cast_composite_idx' ON 'Cast' ('VideoFileID', 'ActorID')";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'taggedthumbnails_composite_idx' ON 'TaggedThumbnails' ('ThumbnailID', 'TagID')";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'thumbnail_composite_idx' ON 'Thumbnail' ('VideoFileID', 'FrameNo')";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'videofileproperty_composite_idx' ON 'VideoFileProperty' ('VideoFileID', 'Property')";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'taggedactors_composite_idx' ON 'TaggedActors' ('ActorID', 'ActorTagID')";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'videoinbin_composite_idx' ON 'VideoInBin' ('BinID', 'VideoFileID')";
              cmd.ExecuteNonQuery();
          }
          catch (Exception e)
          {
              LogString("Adding composite indexes (9.24) " + e.Message);
          }

          // Convert and move video data if necessary
          try
          {
            // The call happens after the indexes so the conversion can use them. The flag is only
            // set on a catalog whose creation chain stopped between VideoInBin and Tags.
            if(convert_need_video)
              ConvertMoveVideoData();
          }
          catch (Exception e)
          {
              LogString("ConvertMoveVideoData" + e.Message);
          }

          // User management tables for v9.26
          try
          {
              // IF NOT EXISTS gives both new and old catalogs the user tables. New accounts
              // default to Role 2 unless the insert sets another value.
              cmd.CommandText = @"CREATE TABLE IF NOT EXISTS Users (
                    ID INTEGER PRIMARY KEY AUTOINCREMENT,
                    Username VARCHAR(128) UNIQUE NOT NULL,
                    PasswordHash VARCHAR(256) NOT NULL,
                    Salt VARCHAR(64) NOT NULL,
                    Role INTEGER NOT NULL DEFAULT 2,
                    CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP,
                    LastLogin DATETIME,
                    IsActive INTEGER DEFAULT 1
                )";
              cmd.ExecuteNonQuery();

              cmd.CommandText = @"CREATE TABLE IF NOT EXISTS Sessions (
                    ID INTEGER PRIMARY KEY AUTOINCREMENT,
                    UserID INTEGER NOT NULL,
                    Token VARCHAR(128) UNIQUE NOT NULL,
                    CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP,
                    ExpiresAt DATETIME NOT NULL,
                    FOREIGN KEY (UserID) REFERENCES Users(ID) ON DELETE CASCADE
                )";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'sessions_token_idx' ON 'Sessions' ('Token')";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'sessions_userid_idx' ON 'Sessions' ('UserID')";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'users_username_idx' ON 'Users' ('Username')";
              cmd.ExecuteNonQuery();

              // API keys for external / HTTP API access
              cmd.CommandText = @"CREATE TABLE IF NOT EXISTS ApiKeys (
                    ID INTEGER PRIMARY KEY AUTOINCREMENT,
                    UserID INTEGER NOT NULL,
                    Name VARCHAR(128) NOT NULL,
                    TokenHash VARCHAR(128) UNIQUE NOT NULL,
                    Role INTEGER NOT NULL DEFAULT 2,
                    CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP,
                    LastUsedAt DATETIME,
                    ExpiresAt DATETIME,
                    IsActive INTEGER DEFAULT 1,
                    FOREIGN KEY (UserID) REFERENCES Users(ID) ON DELETE CASCADE
                )";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'apikeys_tokenhash_idx' ON 'ApiKeys' ('TokenHash')";
              cmd.ExecuteNonQuery();
          }
          catch (Exception e)
          {
              LogString("User tables creation: " + e.Message);
          }

          // TagStatistics table (model statistics cache); the old TagCalibration table is dropped
          try
          {
              // This runs on every migration pass. No rows from TagCalibration are copied into
              // TagStatistics before the drop.
              cmd.CommandText = "DROP TABLE IF EXISTS TagCalibration";
              cmd.ExecuteNonQuery();

              cmd.CommandText = @"CREATE TABLE IF NOT EXISTS TagStatistics (
                    ID INTEGER PRIMARY KEY AUTOINCREMENT,
                    ModelName VARCHAR(128) NOT NULL,
                    VocabularyHash VARCHAR(64) NOT NULL,
                    TagCount INTEGER NOT NULL,
                    FrameCount INTEGER NOT NULL,
                    Stats BLOB NOT NULL,
                    UpdatedTime DATETIME DEFAULT CURRENT_TIMESTAMP
                )";
              cmd.ExecuteNonQuery();

              // The unique index allows at most one statistics row per VocabularyHash. A second
              // insert with the same hash fails unless the writer replaces the existing row.
              cmd.CommandText = "CREATE UNIQUE INDEX IF NOT EXISTS 'tagstatistics_vocab_idx' ON 'TagStatistics' ('VocabularyHash')";
              cmd.ExecuteNonQuery();
          }
          catch (Exception e)
          {
              LogString("Tag statistics table creation: " + e.Message);
          }

          // Face recognition tables (idempotent - already included in CREATE TABLE for new DBs)
          try
          {
              cmd.CommandText = @"CREATE TABLE IF NOT EXISTS ActorFaceEmbedding (
                    ID INTEGER PRIMARY KEY AUTOINCREMENT,
                    ActorID INTEGER NOT NULL,
                    Embedding BLOB NOT NULL,
                    SourceType VARCHAR(32),
                    CreatedTime DATETIME,
                    Confidence REAL,
                    UNIQUE(ActorID, SourceType) ON CONFLICT REPLACE
                )";
              cmd.ExecuteNonQuery();

              cmd.CommandText = @"CREATE TABLE IF NOT EXISTS VideoFaceDetection (
                    ID INTEGER PRIMARY KEY AUTOINCREMENT,
                    ThumbnailID INTEGER NOT NULL,
                    FaceIndex INTEGER,
                    BoundingBox VARCHAR(64),
                    Embedding BLOB,
                    MatchedActorID INTEGER,
                    Confidence REAL,
                    DetectionTime DATETIME
                )";
              cmd.ExecuteNonQuery();

              // The face tables and these indexes use IF NOT EXISTS, so they do nothing on
              // catalogs that already have them.
              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'actorfaceembedding_actorid_idx' ON 'ActorFaceEmbedding' ('ActorID')";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'videofacedetection_thumbnailid_idx' ON 'VideoFaceDetection' ('ThumbnailID')";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'videofacedetection_actorid_idx' ON 'VideoFaceDetection' ('MatchedActorID')";
              cmd.ExecuteNonQuery();
          }
          catch (Exception e)
          {
              LogString("Face recognition tables creation: " + e.Message);
          }

          // Scene classification tables
          try
          {
              // CreatedTime is TEXT here, while the other tables use DATETIME. SQLite stores the
              // value either way, but the readers must agree on one format.
              cmd.CommandText = @"CREATE TABLE IF NOT EXISTS SceneClassification (
                    ID INTEGER PRIMARY KEY AUTOINCREMENT,
                    ThumbnailID INTEGER NOT NULL,
                    Label TEXT NOT NULL,
                    Confidence REAL NOT NULL,
                    ModelName TEXT,
                    ClassificationType TEXT,
                    BoundingBox TEXT,
                    CreatedTime TEXT
                )";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'sceneclassification_thumbnailid_idx' ON 'SceneClassification' ('ThumbnailID')";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'sceneclassification_label_idx' ON 'SceneClassification' ('Label')";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'sceneclassification_confidence_idx' ON 'SceneClassification' ('Confidence')";
              cmd.ExecuteNonQuery();
          }
          catch (Exception e)
          {
              LogString("Scene classification tables creation: " + e.Message);
          }

          // Few-shot custom-tag tables (per-DB trained tags)
          try
          {
              // The UNIQUE Name means each trained tag name can appear only once. Examples refer
              // to a tag through TrainedTagID.
              cmd.CommandText = @"CREATE TABLE IF NOT EXISTS TrainedTag (
                    ID INTEGER PRIMARY KEY AUTOINCREMENT,
                    Name TEXT NOT NULL UNIQUE,
                    ParentLabel TEXT,
                    Enabled INTEGER DEFAULT 1,
                    CosineThreshold REAL,
                    MarginThreshold REAL,
                    ModelId TEXT,
                    CreatedTime DATETIME
                )";
              cmd.ExecuteNonQuery();

              cmd.CommandText = @"CREATE TABLE IF NOT EXISTS TrainedTagExample (
                    ID INTEGER PRIMARY KEY AUTOINCREMENT,
                    TrainedTagID INTEGER NOT NULL,
                    Embedding BLOB NOT NULL,
                    SourceThumbnailID INTEGER,
                    SourceRect TEXT,
                    SourceDescription TEXT,
                    CreatedTime DATETIME
                )";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "CREATE INDEX IF NOT EXISTS 'trainedtagexample_tagid_idx' ON 'TrainedTagExample' ('TrainedTagID')";
              cmd.ExecuteNonQuery();

              // Clean up any orphaned example rows from a previous session that
              // ran without foreign keys enabled — there's no cascade delete here.
              cmd.CommandText = "DELETE FROM TrainedTagExample WHERE TrainedTagID NOT IN (SELECT ID FROM TrainedTag)";
              cmd.ExecuteNonQuery();
          }
          catch (Exception e)
          {
              LogString("Trained tag tables creation: " + e.Message);
          }

          // Normalise keyword colours: rows stored as 0xFFFFFF (white without
          // alpha) are promoted to fully-opaque white.
          try
          {
              // 16777215 is 0x00FFFFFF and 4294967295 is 0xFFFFFFFF, so only rows holding exactly
              // alpha-less white change. Other colours keep the value they had.
              cmd.CommandText = "UPDATE Tags SET Color = 4294967295 WHERE Color = 16777215";
              cmd.ExecuteNonQuery();
              cmd.CommandText = "UPDATE ActorTags SET Color = 4294967295 WHERE Color = 16777215";
              cmd.ExecuteNonQuery();
          }
          catch (Exception e)
          {
              LogString("Keyword colour normalisation: " + e.Message);
          }

          // Auto-register any pre-existing extended-property and thumbnail-
          // property names into PropertyMeta so they survive the registry
          // migration. INSERT OR IGNORE preserves user edits on re-runs.
          try
          {
              // Here the registry kind goes into the Property column and the property name into
              // Aspect. For example, a stored property "Director" yields ('video_property',
              // 'Director', 'edit'), while "@x" and "Title" are skipped.
              cmd.CommandText = @"INSERT OR IGNORE INTO PropertyMeta (Property, Aspect, Value)
                                  SELECT DISTINCT 'video_property', Property, 'edit' FROM VideoFileProperty
                                  WHERE Property IS NOT NULL AND Property NOT LIKE '@%'
                                    AND Property NOT IN ('Title','Description','Rating','Keyword')";
              cmd.ExecuteNonQuery();

              // An underscore in LIKE matches any single character. Escaping it with '!' makes it
              // literal, so "video_codec" is registered under the 'video' category but "videos" is
              // not.
              cmd.CommandText = @"INSERT OR IGNORE INTO PropertyMeta (Property, Aspect, Value)
                                  SELECT DISTINCT 'category', Property, 'video' FROM VideoFileProperty
                                  WHERE Property LIKE 'video!_%' ESCAPE '!'";
              cmd.ExecuteNonQuery();

              cmd.CommandText = @"INSERT OR IGNORE INTO PropertyMeta (Property, Aspect, Value)
                                  SELECT DISTINCT 'category', Property, 'audio' FROM VideoFileProperty
                                  WHERE Property LIKE 'audio!_%' ESCAPE '!'";
              cmd.ExecuteNonQuery();

              // The colon is not a LIKE wildcard, so no escape is needed. For example, "xmp:Label"
              // is registered under the 'xmp' category.
              cmd.CommandText = @"INSERT OR IGNORE INTO PropertyMeta (Property, Aspect, Value)
                                  SELECT DISTINCT 'category', Property, 'xmp' FROM VideoFileProperty
                                  WHERE Property LIKE 'xmp:%'";
              cmd.ExecuteNonQuery();

              // Thumbnail property names go through the same registration, with the same exclusion
              // of names starting with "@". Existing (Property, Aspect) pairs keep their edited
              // Value because the insert ignores conflicts.
              cmd.CommandText = @"INSERT OR IGNORE INTO PropertyMeta (Property, Aspect, Value)
                                  SELECT DISTINCT 'thumbnail_property', Property, 'edit' FROM ThumbnailProperty
                                  WHERE Property IS NOT NULL AND Property NOT LIKE '@%'";
              cmd.ExecuteNonQuery();
          }
          catch (Exception e)
          {
              LogString("Extended-property registry backfill: " + e.Message);
          }

          // Add KeywordType column to Tags
          try
          {
              // DEFAULT 0 means every existing tag row reads KeywordType 0 once the column is
              // added.
              cmd.CommandText = "ALTER TABLE Tags ADD COLUMN KeywordType INTEGER DEFAULT 0";
              cmd.ExecuteNonQuery();
          }
          catch (Exception e)
          {
              // Already exists — safe to ignore
              LogString("Tags KeywordType column: " + e.Message);
          }

          // Confidence column on the two keyword-tag tables.
          try
          {
              // These columns have no default, so links that existed before the migration read
              // Confidence as NULL.
              cmd.CommandText = "ALTER TABLE TaggedVideos ADD COLUMN Confidence REAL";
              cmd.ExecuteNonQuery();
          }
          catch (Exception e) { LogString("TaggedVideos Confidence column: " + e.Message); }
          try
          {
              cmd.CommandText = "ALTER TABLE TaggedThumbnails ADD COLUMN Confidence REAL";
              cmd.ExecuteNonQuery();
          }
          catch (Exception e) { LogString("TaggedThumbnails Confidence column: " + e.Message); }

          // Cleanup orphaned face data when actors are deleted
          try
          {
              // Embeddings of deleted actors are removed. Detections are kept but lose their
              // match, and the rows holding -1 are left as they are.
              cmd.CommandText = "DELETE FROM ActorFaceEmbedding WHERE ActorID NOT IN (SELECT ID FROM Actor)";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "UPDATE VideoFaceDetection SET MatchedActorID = NULL WHERE MatchedActorID IS NOT NULL AND MatchedActorID != -1 AND MatchedActorID NOT IN (SELECT ID FROM Actor)";
              cmd.ExecuteNonQuery();
          }
          catch (Exception e)
          {
              LogString("Orphaned face data cleanup: " + e.Message);
          }

          // Cleanup orphaned actor data
          try
          {
              // This removes companion images and tag links that point at actors no longer in the
              // Actor table.
              cmd.CommandText = "DELETE FROM ActorCompanionImage WHERE ActorID NOT IN (SELECT ID FROM Actor)";
              cmd.ExecuteNonQuery();

              cmd.CommandText = "DELETE FROM TaggedActors WHERE ActorID NOT IN (SELECT ID FROM Actor)";
              cmd.ExecuteNonQuery();
          }
          catch (Exception e)
          {
              LogString("Orphaned actor reference cleanup: " + e.Message);
          }

          // Create default admin user if no users exist
          try
          {
              cmd.CommandText = "SELECT COUNT(*) FROM Users";
              // Microsoft.Data.Sqlite returns COUNT(*) as a 64-bit integer, which is why the
              // result is cast to long. If the Users table is missing, this throws and the catch
              // logs it.
              long userCount = (long)cmd.ExecuteScalar();

              // The account is created only while the table is empty, so an existing user base,
              // including a renamed or deleted admin, is never touched.
              if (userCount == 0)
              {
                  var (hash, salt) = PasswordHasher.HashPassword("admin");
                  // Role 0 is set explicitly here, unlike the table default of 2. The hash and
                  // salt come back from PasswordHasher as strings and are written into the
                  // statement text.
                  cmd.CommandText = $"INSERT INTO Users (Username, PasswordHash, Salt, Role, IsActive) VALUES ('admin', '{hash}', '{salt}', 0, 1)";
                  cmd.ExecuteNonQuery();
                  LogString("Default admin account created (username: admin, password: admin) - CHANGE THIS PASSWORD!");
                  Console.WriteLine("WARNING: Default admin account created with password 'admin' - change this immediately!");
              }
          }
          catch (Exception e)
          {
              LogString("Default admin creation: " + e.Message);
          }

          // The shared command is released before the version is written, since no further
          // statements run on it.
          cmd.Dispose();
          // The version is written no matter how many blocks above logged errors, so later calls
          // return at the version check and do not retry any step that failed on this pass.
          SetSetting("db_version", "9.36");
      }

      /// <summary>
      /// Runs one statement on the caller's command, and the command's CommandText stays set to it
      /// afterwards. Every exception is logged and swallowed, not only duplicate-column errors, so
      /// the caller cannot tell whether the change was applied.
      /// </summary>
      private void ExecuteAlterLogged(SqliteCommand cmd, string sql)
      {
          try
          {
              cmd.CommandText = sql;
              cmd.ExecuteNonQuery();
          }
          catch (Exception e)
          {
              LogString("Probably already up to date: " + e.Message);
          }
      }
  }
}
