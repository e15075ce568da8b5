using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace ZalnoNia
{
  public static class ArchiveFiles
  {
    // The name a video gets inside an archive: its original name, or &lt;id&gt;.mp4 when the
    // archive is built to be restored into a catalog again
    public static string TargetNameForVideo(string video_path, long video_id, bool rename_to_id)
    {
      // An empty path yields null, so callers must handle having no target name.
      if (string.IsNullOrEmpty(video_path))
        return null;
      if (!rename_to_id)
        return Path.GetFileName(video_path);
      // With renaming, video 42 at "clip.MOV" becomes "42.MOV"; the original extension is kept as
      // it is.
      return video_id + Path.GetExtension(video_path);
    }

    // Companion files are the files sharing a video's base name other than its extension ("x.jpg" and
    // "x.srt" beside "x.mp4", but not "x copy.mp4"). They belong with their video, so archiving by folder
    // has to carry them along.
    public static List<string> GetCompanionFiles(string video_path)
    {
      List<string> result = new List<string>();
      try
      {
        if (string.IsNullOrEmpty(video_path))
          return result;

        string directory = Path.GetDirectoryName(video_path);
        string base_name = Path.GetFileNameWithoutExtension(video_path);
        if (string.IsNullOrEmpty(directory) ||
            string.IsNullOrEmpty(base_name) ||
            !Directory.Exists(directory))
          return result;

        // The pattern also matches longer names such as "x.part.mp4", so the base name is compared
        // exactly below.
        foreach (string file_in_folder in Directory.GetFiles(directory, base_name + ".*"))
        {
          // The video itself matches the pattern and must not be counted as its own companion.
          if (string.Compare(file_in_folder, video_path, StringComparison.InvariantCultureIgnoreCase) == 0)
            continue;
          string file_base = Path.GetFileNameWithoutExtension(file_in_folder);
          if (string.Compare(file_base, base_name, StringComparison.InvariantCultureIgnoreCase) == 0)
            result.Add(file_in_folder);
        }
      }
      catch (Exception e)
      {
        // A listing failure gives an empty or partial list rather than an exception, so archiving
        // goes on without companions.
        Trace.WriteLine("GetCompanionFiles failed for " + video_path + ": " + e);
      }
      return result;
    }

    // Archives a video's companion files into the same target folder, under the same (possibly
    // renamed) base name with their own extension. Never overwrites: a companion file that already
    // exists in the target folder is skipped and reported. Returns true if every companion file was archived.
    public static bool ArchiveCompanionFiles(string video_path, string target_folder, string rename_base, bool move_files)
    {
      bool all = true;
      foreach (string companion_path in GetCompanionFiles(video_path))
      {
        try
        {
          string companion_extension = Path.GetExtension(companion_path);
          // A null base keeps the companion's own name; otherwise "x.srt" with base "42" becomes
          // "42.srt", next to the renamed video.
          string target_name = rename_base != null
                                 ? rename_base + companion_extension
                                 : Path.GetFileName(companion_path);
          string target_path = Path.Combine(target_folder, target_name);
          // An existing file is left alone, and the result becomes false so the caller can report
          // the skip.
          if (File.Exists(target_path))
          {
            all = false;
            continue;
          }

          if (move_files)
            File.Move(companion_path, target_path);
          else
            File.Copy(companion_path, target_path);
        }
        catch (Exception e)
        {
          // One failed companion does not stop the rest; it only makes the overall result false.
          all = false;
          Trace.WriteLine("Failed to archive companion file " + companion_path + ": " + e);
        }
      }
      return all;
    }
  }
}
