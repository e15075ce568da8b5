using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace ZalnoNia
{
    // ===========================================================
    //  Additional AI model downloads
    //  Backs `models.json`: the installer ships a manifest of
    //  downloadable AI models; users fetch the ones they want on
    //  demand. This service only manages the model bytes on disk.
    // ===========================================================

    /// <summary>Top-level manifest. Mirrors `models.json` shipped alongside the app.</summary>
    public class AiModelCatalog
    {
        public int              SchemaVersion { get; set; }
        public string           Updated       { get; set; }
        public List<AiModelEntry> Models      { get; set; } = new List<AiModelEntry>();
    }

    /// <summary>One downloadable AI model + its file list.</summary>
    public class AiModelEntry
    {
        public string Id        { get; set; }
        public string Feature   { get; set; }
        public string Title     { get; set; }
        public string Summary   { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
        /// <summary>
        /// Folder name. Resolved against the per-user data root first
        /// (`%LOCALAPPDATA%\FastZalnoNia\<Folder>`) and falls
        /// back to the install dir (`<install>\<Folder>\…`) when the
        /// user-data copy doesn't exist.
        /// </summary>
        public string Folder    { get; set; }
        public string Version   { get; set; }
        /// <summary>
        /// Minimum app version required to use this model, checked by
        /// <see cref="AiModelService.IsSupportedByApp"/>. Format matches
        /// `Assembly.GetName().Version.ToString()`, e.g. "10.3.1.0".
        /// </summary>
        public string MinAppVersion { get; set; }
        public List<AiModelFile> Files { get; set; } = new List<AiModelFile>();

        /// <summary>True iff this entry represents a model bundled
        /// with the installer. Detected by the `bundled` tag.</summary>
        [JsonIgnore]
        public bool IsBundled => Tags?.Exists(t =>
            string.Equals(t, "bundled", StringComparison.OrdinalIgnoreCase)) == true;

        /// <summary>Sum of per-file sizes — UI-only convenience.</summary>
        [JsonIgnore]
        public long TotalSizeBytes
        {
            get
            {
                var list = Files;
                if (list == null) return 0;
                long sum = 0;
                foreach (var f in list) sum += f.SizeBytes;
                return sum;
            }
        }
    }

    /// <summary>One file inside an AI model entry.</summary>
    public class AiModelFile
    {
        public string Name      { get; set; }   // filename inside the folder
        public long   SizeBytes { get; set; }
        public string Sha256    { get; set; }   // hex, optional
        /// <summary>
        /// Per-file URL. Can be an absolute URL ("https://…") or a
        /// relative path ("silero_vad_v6.3.1/foo.bin") that gets
        /// combined with `CatalogBaseUrl`. Optional — when absent the
        /// service falls back to `CatalogBaseUrl + "/" + Name`.
        /// </summary>
        public string Url       { get; set; }
    }

    /// <summary>Runtime state of one catalog entry.</summary>
    public class AiModelStatus
    {
        public AiModelEntry Entry            { get; set; }
        public AiModelState State            { get; set; }
        /// <summary>When installed, which root this entry's files
        /// live under (User data or App install).</summary>
        public string       InstalledFolder  { get; set; }
        public bool         UserDownloaded   { get; set; }   // True when files sit under User data
    }

    /// <summary>Per-download progress feed.</summary>
    public class AiModelDownloadProgress
    {
        public long   BytesReceived { get; set; }
        public long   TotalBytes    { get; set; }
        public string CurrentFile   { get; set; }
    }

    /// <summary>
    /// Process-wide service. Reads the local or fetched catalog,
    /// reports per-model install state, and orchestrates downloads
    /// with hash verification.
    /// </summary>
    public static class AiModelService
    {
        // ---- configuration -------------------------------------
        //
        // App version is read from the executing assembly so the
        // MinAppVersion gate doesn't have to be hand-bumped per release.
        // Falls back to 0.0 if the assembly version is missing.
        public static Version AppVersion { get; set; } =
            Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0);

        /// <summary>
        /// Base URL against which the manifest and relative file URLs
        /// are resolved.
        /// </summary>
        public static string CatalogBaseUrl { get; set; } = DefaultCatalogBaseUrl;

        public const string DefaultCatalogBaseUrl =
            "https://models.example/models/";

        /// <summary>Filename of the manifest we fetch and cache.</summary>
        public const string ManifestName = "models-v2.json";

        /// <summary>Manifest URL: <see cref="CatalogBaseUrl"/> combined
        /// with <see cref="ManifestName"/>.</summary>
        public static string ManifestUrl => CombineUrl(CatalogBaseUrl, ManifestName);

        /// <summary>Per-user app-data root for models fetched on
        /// demand. Lives outside Program Files so no admin rights
        /// are needed.
        ///
        ///   %LOCALAPPDATA%\FastZalnoNia\
        ///       models-catalog.json                  ← cached fetched catalog
        ///       installed-models.json                ← installed version map
        ///       <Folder>\                            ← one folder per model
        /// </summary>
        public static string UserRoot => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "FastZalnoNia");

        /// <summary>Folder containing the executable. Read-only
        /// fallback location for installer-shipped models.</summary>
        public static string InstallRoot => AppContext.BaseDirectory;

        /// <summary>Convenience: per-model folder under the user
        /// data root.</summary>
        public static string UserFolder(string folder)
            => Path.Combine(UserRoot, folder ?? "");

        /// <summary>Convenience: per-model folder under the app
        /// install root (read-only fallback for installer-shipped
        /// models).</summary>
        public static string InstallFolder(string folder)
            => Path.Combine(InstallRoot, folder ?? "");

        /// <summary>Where the network-fetched catalog gets cached
        /// alongside other per-user state.</summary>
        public static string CatalogCachePath
            => Path.Combine(UserRoot, "models-catalog.json");

        // ---- app-version gate ---------------------------------

        /// <summary>Returns true iff the local app version meets
        /// `entry.MinAppVersion` (or the entry has no floor, or the
        /// floor can't be parsed — parse failures fall open so a
        /// typo doesn't lock everyone out of a model).</summary>
        public static bool IsSupportedByApp(AiModelEntry entry)
        {
            if (entry == null || string.IsNullOrWhiteSpace(entry.MinAppVersion)) return true;
            if (!Version.TryParse(entry.MinAppVersion, out var required)) return true;
            return AppVersion >= required;
        }

        // ---- catalog loading ------------------------------------

        /// <summary>
        /// Returns the bundled catalog path. The user's local cache path
        /// (<see cref="CatalogCachePath"/>) is preferred when present
        /// so a network refresh wins for installs that have run
        /// <see cref="FetchCatalogAsync"/>.
        /// </summary>
        public static string BundledCatalogPath
            => Path.Combine(InstallRoot, "models.json");

        /// <summary>
        /// Reads the catalog. Uses the local cache if present and
        /// well-formed, else the bundled manifest. Returns null when
        /// neither is readable (caller surfaces "no catalog").
        /// </summary>
        public static AiModelCatalog LoadLocalCatalog()
        {
            string[] candidates = new[] { CatalogCachePath, BundledCatalogPath };
            foreach (var p in candidates)
            {
                try
                {
                    if (!File.Exists(p)) continue;
                    var json = File.ReadAllText(p);
                    var cat  = JsonSerializer.Deserialize<AiModelCatalog>(json, JsonOpts);
                    if (cat != null && cat.Models.Count > 0) return cat;
                }
                catch { /* try the next candidate */ }
            }
            return null;
        }

        /// <summary>
        /// Fetches the catalog from <see cref="ManifestUrl"/> and
        /// caches the bytes at <see cref="CatalogCachePath"/>. Network
        /// errors propagate to the caller.
        /// </summary>
        public static async Task<AiModelCatalog> FetchCatalogAsync(CancellationToken ct)
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            var json = await http.GetStringAsync(ManifestUrl, ct);
            var cat  = JsonSerializer.Deserialize<AiModelCatalog>(json, JsonOpts);
            if (cat != null)
            {
                try
                {
                    Directory.CreateDirectory(UserRoot);
                    File.WriteAllText(CatalogCachePath, json);
                }
                catch { /* cache write is best-effort */ }
            }
            return cat ?? new AiModelCatalog();
        }

        // ---- per-model state ------------------------------------

        /// <summary>Snapshot of installed state for one catalog
        /// entry. Resolution rule (first match wins):
        ///
        ///   1. Files exist in `UserRoot\<folder>`.
        ///   2. Files exist in `InstallRoot\<folder>` (read-only
        ///      fallback for installer-shipped models).
        ///   3. Else NotInstalled.
        ///
        /// The local version is the stored download version for
        /// user copies, else the bundled baseline version. When it
        /// differs from the catalog version the entry is
        /// UpdateAvailable.
        /// </summary>
        public static AiModelStatus GetStatus(AiModelEntry entry)
        {
            var userFolder    = UserFolder(entry.Folder);
            var bundledFolder = InstallFolder(entry.Folder);

            bool userHasAll    = AllFilesExist(entry, userFolder);
            bool bundledHasAll = AllFilesExist(entry, bundledFolder);

            var userTag = InstalledModelsStore.GetVersion(entry.Id);   // null = user never downloaded
            var userDownloaded = userHasAll && (userTag != null || !bundledHasAll);
            var folderOnDisk   = userHasAll
                ? userFolder
                : bundledHasAll ? bundledFolder : null;

            if (folderOnDisk == null)
                return new AiModelStatus { Entry = entry, State = AiModelState.NotInstalled };

            // For user-downloaded copies, use the userTag (what we
            // installed). For bundled copies, use the BundledBaseline
            // (what shipped with the app). Without a known local
            // version the copy is treated as current.
            var localTag = userDownloaded ? userTag : BundledBaseline.GetVersion(entry.Id);
            AiModelState state;
            if (localTag != null && !string.Equals(localTag, entry.Version, StringComparison.Ordinal))
                state = AiModelState.UpdateAvailable;
            else
                state = userDownloaded ? AiModelState.Installed : AiModelState.Available;

            return new AiModelStatus
            {
                Entry           = entry,
                State           = state,
                InstalledFolder = folderOnDisk,
                UserDownloaded  = userDownloaded,
            };
        }

        /// <summary>Pure file-presence check — true when all manifest
        /// files are present in a given folder. Doesn't compare
        /// versions (caller layers that on top).</summary>
        private static bool AllFilesExist(AiModelEntry entry, string folder)
        {
            if (entry.Files == null || entry.Files.Count == 0) return false;
            if (string.IsNullOrEmpty(folder))                  return false;
            foreach (var f in entry.Files)
                if (!File.Exists(Path.Combine(folder, f.Name))) return false;
            return true;
        }

        // ---- download orchestration -----------------------------
        //
        // Downloads stream each file from its resolved URL to a
        // `.part` sibling so a cancelled or failed download never
        // half-replaces a working install.

        /// <summary>Download every file in `entry` from its
        /// resolved URL into `UserRoot\<entry.Folder>`.
        ///
        /// On any individual failure the partial `.part` is
        /// removed and the exception propagates.</summary>
        public static async Task DownloadModelAsync(
            AiModelEntry entry,
            IProgress<AiModelDownloadProgress> progress,
            CancellationToken ct)
        {
            string targetDir = UserFolder(entry.Folder);
            Directory.CreateDirectory(targetDir);

            long totalBytes = entry.TotalSizeBytes;
            long doneBytes  = 0;
            var staged = new List<(string Temp, string Target)>();

            foreach (var file in entry.Files)
            {
                string absoluteUrl = ResolveFileUrl(file);
                string target = Path.Combine(targetDir, file.Name);
                string temp   = target + ".part";
                try
                {
                    using (var http = new HttpClient())
                    {
                        http.Timeout   = Timeout.InfiniteTimeSpan;
                        using var resp = await http.GetAsync(absoluteUrl, HttpCompletionOption.ResponseHeadersRead, ct);
                        resp.EnsureSuccessStatusCode();
                        using var src = await resp.Content.ReadAsStreamAsync(ct);
                        using var dst = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None);

                        var buffer = new byte[80 * 1024];
                        long lastReport = 0;
                        int  read;
                        while ((read = await src.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
                        {
                            await dst.WriteAsync(buffer, 0, read, ct);
                            doneBytes += read;
                            if (doneBytes - lastReport >= 1024 * 1024)
                            {
                                lastReport = doneBytes;
                                progress?.Report(new AiModelDownloadProgress
                                {
                                    BytesReceived = doneBytes,
                                    TotalBytes    = totalBytes,
                                    CurrentFile   = file.Name,
                                });
                            }
                        }
                    }

                    // Hash verification (when manifest declares one).
                    if (!string.IsNullOrEmpty(file.Sha256) && !VerifySha256(temp, file.Sha256))
                    {
                        throw new InvalidDataException("Checksum mismatch for " + file.Name);
                    }

                    // Keep the verified copy staged until every file is ready.
                    staged.Add((temp, target));
                }
                catch
                {
                    TryDelete(temp);
                    foreach (var s in staged) TryDelete(s.Temp);
                    throw;
                }
            }

            // Replace the previous copies once every file is verified.
            foreach (var s in staged)
            {
                if (File.Exists(s.Target)) File.Delete(s.Target);
                File.Move(s.Temp, s.Target);
            }

            // Stamp the current version so later status checks know the
            // local install is current.
            InstalledModelsStore.SetVersion(entry.Id, entry.Version);

            progress?.Report(new AiModelDownloadProgress
            {
                BytesReceived = totalBytes,
                TotalBytes    = totalBytes,
            });
        }

        /// <summary>Delete every file in `entry` from the
        /// user-data tree and forget its stored version. Bundled
        /// installs continue to see the folder via read-only fallback.</summary>
        public static void DeleteUserModel(AiModelEntry entry)
        {
            string dir = UserFolder(entry.Folder);
            foreach (var file in entry.Files)
                TryDelete(Path.Combine(dir, file.Name));
            InstalledModelsStore.Remove(entry.Id);
        }

        /// <summary>
        /// Resolve a per-feature model folder before runtime initialization.
        /// Rooted paths are returned unchanged. A relative path resolves to
        /// the user-data folder when it holds files, copying in any bundled
        /// files it lacks; otherwise to the install folder.
        /// </summary>
        public static string ResolveFeatureModelFolder(string settingsPath)
        {
            if (string.IsNullOrEmpty(settingsPath)) return settingsPath;
            if (Path.IsPathRooted(settingsPath)) return settingsPath;

            string userRoot = UserFolder(settingsPath);
            string installRoot = InstallFolder(settingsPath);
            bool userHasFiles = Directory.Exists(userRoot)
                && Directory.EnumerateFiles(userRoot).Any();
            if (!userHasFiles) return installRoot;

            try
            {
                if (Directory.Exists(installRoot))
                {
                    foreach (var src in Directory.EnumerateFiles(installRoot))
                    {
                        var target = Path.Combine(userRoot, Path.GetFileName(src));
                        if (!File.Exists(target)) File.Copy(src, target);
                    }
                }
            }
            catch { }
            return userRoot;
        }

        // ---- helpers --------------------------------------------

        /// <summary>Resolves a model file's URL. Uses the per-file
        /// `Url` when present (absolute or relative to
        /// `CatalogBaseUrl`); else the file name resolved against
        /// `CatalogBaseUrl`.</summary>
        internal static string ResolveFileUrl(AiModelFile file)
        {
            string u = file.Url;
            if (string.IsNullOrEmpty(u)) u = file.Name;
            if (u.StartsWith("http://",  StringComparison.OrdinalIgnoreCase) ||
                u.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return u;
            return CombineUrl(CatalogBaseUrl, u);
        }

        private static string CombineUrl(string baseUrl, string relative)
        {
            if (string.IsNullOrEmpty(baseUrl)) return relative;
            if (baseUrl.EndsWith("/"))         return baseUrl + relative.TrimStart('/');
            return baseUrl + "/" + relative.TrimStart('/');
        }

        private static bool VerifySha256(string path, string expectedHex)
        {
            using var sha = SHA256.Create();
            using var fs  = File.OpenRead(path);
            var actual = Convert.ToHexString(sha.ComputeHash(fs));
            return string.Equals(actual, expectedHex.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static void TryDelete(string path)
        {
            try { if (File.Exists(path)) File.Delete(path); } catch { }
        }

        // Catalog file may contain JSON comments and trailing commas.
        private static readonly JsonSerializerOptions JsonOpts = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling         = JsonCommentHandling.Skip,
            AllowTrailingCommas         = true,
        };
    }

    // ===========================================================
    //  Per-user installed-model version store
    //  Maps catalog entry Id → version string written by the
    //  download path. Path: `%LOCALAPPDATA%\FastZalnoNia\installed-models.json`
    // ===========================================================

    public static class InstalledModelsStore
    {
        private static readonly object _lock = new object();
        private static string FilePath
            => Path.Combine(AiModelService.UserRoot, "installed-models.json");

        public static string GetVersion(string id)
        {
            lock (_lock)
                return Load().TryGetValue(id, out var v) ? v : null;
        }

        public static void SetVersion(string id, string version)
        {
            lock (_lock)
            {
                var map = Load();
                map[id] = version ?? "";
                Save(map);
            }
        }

        public static void Remove(string id)
        {
            lock (_lock)
            {
                var map = Load();
                if (map.Remove(id)) Save(map);
            }
        }

        private static Dictionary<string, string> Load()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    var json = File.ReadAllText(FilePath);
                    return JsonSerializer.Deserialize<Dictionary<string, string>>(json)
                        ?? new Dictionary<string, string>();
                }
            }
            catch { /* fall through */ }
            return new Dictionary<string, string>();
        }

        private static void Save(Dictionary<string, string> map)
        {
            try
            {
                Directory.CreateDirectory(AiModelService.UserRoot);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(map,
                    new JsonSerializerOptions { WriteIndented = true }));
            }
            catch { /* disk write best-effort */ }
        }
    }

    // ===========================================================
    //  BundledBaseline
    //  Reads bundled-models.json from the install folder and maps
    //  entry Id → version string. Used by AiModelService.GetStatus
    //  to detect a bundled copy that is stale relative to the
    //  current catalog and surface UpdateAvailable.
    // ===========================================================

    public static class BundledBaseline
    {
        private static readonly object _lock = new object();
        private static Dictionary<string, string> _cache;

        /// <summary>Bundled version for the given catalog entry Id.
        /// Returns null when the file or the Id isn't present —
        /// callers then treat the bundled copy as current.</summary>
        public static string GetVersion(string id)
        {
            lock (_lock)
            {
                if (_cache == null) _cache = Load();
                return _cache.TryGetValue(id, out var v) ? v : null;
            }
        }

        private static Dictionary<string, string> Load()
        {
            try
            {
                var path = Path.Combine(AiModelService.InstallRoot, "bundled-models.json");
                if (File.Exists(path))
                {
                    var json = File.ReadAllText(path);
                    return JsonSerializer.Deserialize<Dictionary<string, string>>(json)
                        ?? new Dictionary<string, string>();
                }
            }
            catch { /* fall through */ }
            return new Dictionary<string, string>();
        }
    }
}
