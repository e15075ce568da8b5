using System.Collections.Generic;
using FAlphaFS = Alphaleonis.Win32.Filesystem;

namespace ZalnoNia
{
    public static class CheckCatalog
    {
        /// <summary>The companion images found beside a video file, as AddVideos finds them when indexing.</summary>
        public static List<string> GetCompanionImages(string video_path, bool first)
        {
            int last = video_path.LastIndexOf("\\");
            FAlphaFS.DirectoryInfo dir = new FAlphaFS.DirectoryInfo(video_path.Substring(0, last));
            return AddVideos.GetCompanionImagesFromFolder(dir, video_path, first, 0, false);
        }
    }
}
