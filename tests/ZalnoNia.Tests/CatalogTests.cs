/*
 * Exercises the SQLite video catalog end to end. Each test connects a catalog in its own temporary
 * directory, so no file or state is shared between tests. The tests then add videos, tags,
 * subtitles, playlists and bins, and check what search and maintenance calls return. The password
 * test opens one file three times to check the stored password. The maintenance test edits the
 * file through a separate SQLite connection to leave the catalog in a state it must repair.
 */
using Microsoft.Data.Sqlite;
using VideoCatalogService;
using Xunit;

namespace ZalnoNia.Tests;

public class CatalogTests
{
    /// <summary>
    /// Each call creates a new, uniquely named directory, so the catalog file never exists before
    /// Connect and every test starts from an empty catalog.
    /// </summary>
    static string NewCatalogPath() =>
        Path.Combine(Directory.CreateTempSubdirectory("fvc-cat").FullName, "catalog.vcat");

    [Fact]
    public void NewCatalogGetsSchemaAndAdminUser()
    {
        var catalog = new SQLiteVideoCatalog();
        // The last error is passed as the assertion message, so a failed connect shows why it
        // failed.
        Assert.True(catalog.Connect(NewCatalogPath(), ""), catalog.GetLastError());
        Assert.Equal(ConnectionStatus.CONNECTED, catalog.GetConnectionStatus());

        // A new catalog already holds an admin account, so this login works without any user
        // having been added.
        var login = catalog.AuthenticateUser("admin", "admin");
        Assert.True(login.Success, login.ErrorMessage);
        Assert.Equal(UserRole.Admin, login.Role);
        Assert.False(catalog.AuthenticateUser("admin", "wrong").Success);
        catalog.Disconnect();
    }

    [Fact]
    public void AddedVideoIsFoundBySearch()
    {
        var catalog = new SQLiteVideoCatalog();
        Assert.True(catalog.Connect(NewCatalogPath(), ""));
        long id = catalog.AddVideo("/videos/holiday beach.mp4", "Holiday at the beach", 12.5, "sand and sea", 0, 3, "", null, 1000, "", null);
        Assert.True(id > 0, catalog.GetLastError());
        // This second, non-matching video stops the search assertion from passing on a catalog
        // that returns everything.
        catalog.AddVideo("/videos/office.mp4", "Office party", 8, "", 0, 1, "", null, 500, "", null);

        var found = catalog.SearchVideosFromString("beach");
        // Comparing the whole id sequence checks both that the beach video is found and that the
        // office video is not.
        Assert.Equal(new[] { id }, found.Select(v => v.ID));
        Assert.Equal("Holiday at the beach", found[0].Title);
        catalog.Disconnect();
    }

    [Fact]
    public void SearchTaggingAndBinRules()
    {
        var catalog = new SQLiteVideoCatalog();
        Assert.True(catalog.Connect(NewCatalogPath(), ""));
        Assert.NotEmpty(catalog.GetGenres());

        // Stored genre 2 is genre 1 in a query.
        long beach = catalog.AddVideo("/v/beach.mp4", "Beach day", 1, "", 2, 0, "", null, 1, "", null);
        // This title matches, but genre 5 fails the genre filter, so only the beach video remains.
        catalog.AddVideo("/v/dunes.mp4", "Beach dunes", 1, "", 5, 0, "", null, 1, "", null);
        catalog.AddVideo("/v/sea.mp4", "Sea", 1, "", 2, 0, "", null, 1, "", null);
        var byTextAndGenre = new VideoQuery { Properties = new VideoQueryProperties { Title = "Beach", Description = "Beach", Genre = 1 } };
        Assert.Equal(new[] { beach }, catalog.SearchVideos(byTextAndGenre).Select(v => v.ID));
        // "beach" and "sea" share no video, so a later term cannot bring results back.
        Assert.Empty(catalog.SearchVideosFromString("beach sea dunes"));

        // The empty item between the commas must not become a tag with an empty name.
        catalog.TagVideo(beach, "sun,,sand");
        Assert.DoesNotContain(catalog.GetAllVideoTags(), t => t.Name == "");

        var bin = catalog.CreateBin("smart", 0, 0, new VideoQuery { IncludeKeywords = new[] { "sun" } });
        // Passing null clears the stored query, and the next line reads it back as null.
        catalog.SetBinQuery(bin.BinID, null);
        Assert.Null(catalog.GetBinQuery(bin.BinID));
        catalog.Disconnect();
    }

    [Fact]
    public void PlaylistAndSubtitleRules()
    {
        var catalog = new SQLiteVideoCatalog();
        Assert.True(catalog.Connect(NewCatalogPath(), ""));
        // A playlist can be created without a name, and playlists are listed in the order they
        // were created.
        long unnamed = catalog.CreateVideoPlaylist(null);
        long named = catalog.CreateVideoPlaylist("Trips");
        Assert.Equal(new[] { unnamed, named }, catalog.GetAllVideoPlaylists().Select(p => p.ID));

        catalog.SetClipToPlaylist(named, 0, 5);
        // Updating the same entry replaces its clip, so only clip 7 remains rather than both.
        catalog.UpdatePlaylistClip(named, 0, 7);
        Assert.Equal(new[] { 7 }, catalog.GetPlaylistClipIDs(named));

        long video = catalog.AddVideo("/videos/port.mp4", "Port", 5, "", 0, 0, "", null, 1, "", null);
        catalog.SetSubtitle(new Subtitle { VideoFileID = video, StartTime = 0, EndTime = 1, Text = "harbour" });
        catalog.RemoveSubtitlesFromVideo(video);
        // A search with no match returns null, not an empty list.
        Assert.Null(catalog.SearchSubtitlesFromString("harbour", -1));
        catalog.Disconnect();
    }

    [Fact]
    public void CatalogWithPasswordDoesNotOpenWithoutIt()
    {
        string path = NewCatalogPath();
        var catalog = new SQLiteVideoCatalog();
        Assert.True(catalog.Connect(path, "s3cret"));
        catalog.AddVideo("/videos/a.mp4", "Secret video", 1, "", 0, 0, "", null, 1, "", null);
        catalog.Disconnect();

        var noKey = new SQLiteVideoCatalog();
        // Opening without the password fails with the wrong-password status rather than a generic
        // error.
        Assert.False(noKey.Connect(path, ""));
        Assert.Equal(ConnectionStatus.ERROR_PASSWORD_WRONG, noKey.GetConnectionStatus());

        var withKey = new SQLiteVideoCatalog();
        Assert.True(withKey.Connect(path, "s3cret"), withKey.GetLastError());
        Assert.Single(withKey.SearchVideosFromString("Secret"));
        withKey.Disconnect();
    }

    [Fact]
    public void MaintenanceReportsThePhasesItsWindowsRead()
    {
        string path = NewCatalogPath();
        var catalog = new SQLiteVideoCatalog();
        Assert.True(catalog.Connect(path, ""));
        long video = catalog.AddVideo("/videos/coast.mp4", "Coast", 5, "", 0, 0, "", null, 1, "", null);
        catalog.SetSubtitle(new Subtitle { VideoFileID = video, StartTime = 0, EndTime = 1, Text = "lighthouse" });
        // With the subtitle search index emptied, the index phase builds it again from the subtitles.
        using (var con = new SqliteConnection($"Data Source={path};Pooling=False"))
        {
            // Pooling is off, so the file is released when this connection is disposed, before the
            // catalog uses it again.
            con.Open();
            using var cmd = con.CreateCommand();
            cmd.CommandText = "DELETE FROM SubtitleSearch";
            cmd.ExecuteNonQuery();
        }
        Assert.Null(catalog.SearchSubtitlesFromString("lighthouse", -1));

        var phases = new List<string>();
        // Only the phase name is recorded; the two integer progress values are discarded.
        Action<string, int, int> record = (phase, _, _) => phases.Add(phase);
        // With true, only the index phase runs. With false, the vacuum also runs a check phase
        // first and a compact phase after.
        Assert.True(catalog.Vacuum(true, CancellationToken.None, record), catalog.GetLastError());
        Assert.Equal(new[] { "index" }, phases);
        Assert.Single(catalog.SearchSubtitlesFromString("lighthouse", -1));
        phases.Clear();
        Assert.True(catalog.Vacuum(false, CancellationToken.None, record), catalog.GetLastError());
        Assert.Equal(new[] { "check", "index", "compact" }, phases);
        phases.Clear();
        // Backup reports a copy phase followed by a verify phase, in that order.
        Assert.True(catalog.Backup(path + ".bak", CancellationToken.None, record), catalog.GetLastError());
        Assert.Equal(new[] { "copy", "verify" }, phases);
        catalog.Disconnect();
    }
}
