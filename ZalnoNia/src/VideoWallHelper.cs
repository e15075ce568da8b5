using System;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
    /// <summary>
    /// What the video wall and the attract wall run with for the current catalog: the catalog and
    /// the display timings from the settings. Made anew for each catalog and disposed with it.
    /// </summary>
    public class VideoWallHelper : IDisposable
    {
        public IVideoCatalogService VideoCatalog { get; private set; }
        public int DisplayTimeMS { get; }
        public int RevealMode { get; }
        public int AttractDisplayTimeS { get; }

        public VideoWallHelper(IVideoCatalogService video_catalog, int display_time_ms, int reveal_mode, int attract_display_time_s)
        {
            VideoCatalog = video_catalog;
            DisplayTimeMS = display_time_ms;
            RevealMode = reveal_mode;
            AttractDisplayTimeS = attract_display_time_s;
        }

        public void Dispose()
        {
            VideoCatalog = null;
        }
    }
}
