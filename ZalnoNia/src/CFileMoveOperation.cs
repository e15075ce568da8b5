/*
 * Moves one file on disk and then points the remote video catalog at the new location, recording
 * progress as a status string. Each instance holds one source/destination pair, plus a flag that
 * marks it as a companion file rather than the video itself. The move runs first. After it, the
 * catalog's companion-image path and the video file path are updated. Each update is tried in
 * order with the cloud-style path, then with the raw local path, and for the file path first by
 * video id when one is given. Status ends as a localized message that says how far the sequence
 * got.
 */
using System;
using System.Threading.Tasks;
using Alphaleonis.Win32.Filesystem;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
    /// <summary>
    /// Status is a public settable string that the caller can read after MoveFileAsync finishes, to
    /// see the outcome of this one move.
    /// </summary>
    public class CFileMoveOperation
    {
        public int VideoID { get; set; }
        public string Source { get; set; }
        public string Destination { get; set; }
        public string Status { get; set; }
        public bool IsCompanionFile { get; set; }

        public CFileMoveOperation(int video_id, string src, string dest, bool is_companion_file)
        {
            VideoID = video_id;
            Source = src;
            Destination = dest;
            IsCompanionFile = is_companion_file;
            // Every status text is looked up as an application resource, with an English fallback
            // used when the key is missing or is not a string.
            Status = System.Windows.Application.Current.TryFindResource("Status_Waiting") as string ?? "Waiting...";
        }

        static string EscapeQuotes(string str)
        {
            return str.Replace("'", "''");
        }

        /// <summary>
        /// Returns true once the move succeeded and the catalog steps ran without throwing, even if
        /// no catalog row was updated for a companion file. It returns false when the file path
        /// update fails for a non-companion file, or when any step throws. The video_id parameter
        /// is used, not the VideoID property.
        /// </summary>
        public async Task<bool> MoveFileAsync(IVideoCatalogService video_catalog, int video_id, string tag)
        {
            bool was_files_copied = false;

            try
            {
                // The move runs on a thread-pool thread. If it throws, control jumps to the catch,
                // so no catalog call is made for a file that did not move.
                await Task.Run(() => { File.Move(Source, Destination); });

                string source_path = CloudStorage.m_GlobalCloudStorage.ConvertToCloudPath(Source);
                string dest_path = CloudStorage.m_GlobalCloudStorage.ConvertToCloudPath(Destination);

                // Catalog rows may hold either the cloud form or the raw form of the old path, so
                // the raw Source is tried as a second lookup key. The new value is always the
                // cloud form.
                bool ok = await video_catalog.UpdateCompanionImagePathAsync(source_path, dest_path);
                if (!ok)
                {
                    ok = await video_catalog.UpdateCompanionImagePathAsync(Source, dest_path);
                }
                // Every later branch that returns normally assigns Status again, so this text
                // stays only if a later step throws.
                if (ok) Status = "Companion Moved, updated and tagged";

                // prefer the video_id-based update when the id is known
                bool file_path_updated = false;
                if (video_id > 0)
                {
                    await video_catalog.SetVideoPropertyAsync(video_id, "FilePath", dest_path);
                    // Confirm it stuck
                    VideoFileEntry after = await video_catalog.GetVideoFileEntryAsync(video_id);
                    // The result of SetVideoPropertyAsync is not checked. Instead, the row is read
                    // back and its FilePath is compared case-insensitively with the new path. A
                    // missing row counts as not updated, which sends control to the path-based
                    // fallbacks.
                    file_path_updated = (after != null &&
                        string.Equals(after.FilePath, dest_path, StringComparison.OrdinalIgnoreCase));
                }
                if (!file_path_updated)
                {
                    file_path_updated = await video_catalog.UpdateVideoFilePathAsync(source_path, dest_path);
                }
                if (!file_path_updated)
                {
                    file_path_updated = await video_catalog.UpdateVideoFilePathAsync(Source, dest_path);
                }

                // A companion file goes on even when no video row matched, and ends with the plain
                // "Moved" status.
                if (!file_path_updated && !IsCompanionFile)
                {
                    Status = System.Windows.Application.Current.TryFindResource("Status_MovedCatalogNotUpdated") as string ?? "Moved, but the catalog entry could not be updated";
                    return false;
                }

                if (file_path_updated)
                {
                    if (tag != null && tag != "")
                    {
                        // The tag is applied only when an id is known. With a tag but no id, the
                        // status reports only the catalog update.
                        if (video_id > 0)
                        {
                            await video_catalog.TagVideoAsync(video_id, tag);
                            Status = System.Windows.Application.Current.TryFindResource("Status_MovedUpdatedTagged") as string ?? "Moved, updated and tagged";
                        }
                        else
                        {
                            Status = System.Windows.Application.Current.TryFindResource("Status_MovedCatalogUpdated") as string ?? "Moved and catalog updated";
                        }
                    }
                    else
                    {
                        Status = System.Windows.Application.Current.TryFindResource("Status_MovedCatalogUpdated") as string ?? "Moved and catalog updated";
                    }
                }
                else
                {
                    Status = System.Windows.Application.Current.TryFindResource("Status_Moved") as string ?? "Moved";
                }
                was_files_copied = true;
            }
            catch (Exception ex)
            {
                // Any exception from the move or from a catalog call lands here. The message is
                // written to the console, formatted into Status, and the method returns false.
                Console.WriteLine(ex.Message);
                string fmt = System.Windows.Application.Current.TryFindResource("Status_Error") as string ?? "Error:{0}";
                Status = string.Format(fmt, ex.Message);
            }
            return was_files_copied;
        }
    }
}
