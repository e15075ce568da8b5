/*
 * Exposes the main window's current selections of videos, playlists, playlist clips, bins, actors
 * and thumbnails to scripts. Each method forwards directly to a MainWindow member, and the class
 * keeps no state beyond the window reference. Selection rules, thread marshalling and the handling
 * of unknown IDs are therefore whatever those members implement.
 */
using System.Collections.Generic;

namespace ZalnoNia
{
   public class Selection : ISelection
   {
      MainWindow m_MainWindow;

      public Selection(MainWindow main)
      {
         m_MainWindow = main;
      }

      /// <summary>
      /// Unlike the other getters, this goes through ScriptGetSelectedVideoIDs rather than a
      /// Dispatched-prefixed member.
      /// </summary>
      public List<long> GetSelectedVideos()
      {
         return m_MainWindow.ScriptGetSelectedVideoIDs();
      }

      public void SetSelectedVideos(List<long> new_selection)
      {
         // Use DispatchSelectVideos which marshals to UI thread
         m_MainWindow.DispatchSelectVideos(new_selection);
      }

      public void SetSelectedVideo(long video_id)
      {
         // Use dispatch method which marshals to UI thread
         m_MainWindow.DispatchSelectVideoID(video_id);
      }

      public void SetNoSelectedVideo()
      {
         // Use dispatch method which marshals to UI thread
         m_MainWindow.DispatchSetNoVideoSelected();
      }

      public RemoteCatalogService.VideoPlaylist GetSelectedPlaylist()
      {
         return m_MainWindow.DispatchedGetSelectedPlaylist();
      }

      public void SetSelectedPlaylist(long playlist_id)
      {
         m_MainWindow.DispatchedSetSelectedPlaylist(playlist_id);
      }

      /// <summary>
      /// Takes an int clip id, while the playlist, bin, actor and thumbnail ids are long.
      /// </summary>
      public void SetSelectedPlaylistClip(int clip_id)
      {
         m_MainWindow.DispatchedSetSelectedPlaylistClip(clip_id);
      }

      public RemoteCatalogService.Bin GetSelectedBin()
      {
         return m_MainWindow.DispatchedGetSelectedBin();
      }

      public void SetSelectedBin(long bin_id)
      {
         m_MainWindow.DispatchedSetSelectedBin(bin_id);
      }

      public RemoteCatalogService.Actor GetSelectedActor()
      {
         return m_MainWindow.DispatchedGetSelectedActor();
      }

      public void SetSelectedActor(long actor_id)
      {
         m_MainWindow.DispatchedSetSelectedActor(actor_id);
      }

      /// <summary>
      /// Thumbnail selection mirrors the video methods above: a list getter, a list setter and a
      /// single-item setter.
      /// </summary>
      public List<long> GetSelectedThumbnails()
      {
         return m_MainWindow.DispatchedGetSelectedThumbIDs();
      }

      public void SetSelectedThumbnails(List<long> new_selection)
      {
         m_MainWindow.DispatchedSetSelectedThumbIDs(new_selection);
      }

      public void SetSelectedThumbnail(long thumbnail_id)
      {
         m_MainWindow.DispatchedSetSelectedThumbID(thumbnail_id);
      }
   }
}
