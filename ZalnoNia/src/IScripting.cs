/*
 * Declares the interfaces a script sees: IScripting returns one object per area. The others cover
 * selection, console output and script runs, the GUI, masking by video id and path conversion, an
 * action output pipe and video indexing. Only signatures appear here, so the behaviour belongs to
 * the implementing classes.
 */
using System.Collections.Generic;
using CefSharp.Wpf;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
   // The services a script reaches through the console; Scripting and the *Impl classes implement them.
   public interface IScripting
   {
      ISelection GetSelection();
      IConsole GetConsole();
      IGUI GetGUI();
      IVideoIndexer GetVideoIndexer();
      IVideoCatalogService GetVideoCatalogService();
      IUtilities GetUtilities();
      ChromiumWebBrowser GetBrowser();
      IVideoPlayer GetVideoPlayer();
      IActionPipe GetActionPipe();
      VideoCatalogService.FaceRecognition.IFaceRecognitionService GetFaceRecognition();
   }

   public interface ISelection
   {
      /// <summary>
      /// Videos, thumbnails, playlists, bins and actors are addressed by long ids, while a playlist
      /// clip uses an int.
      /// </summary>
      List<long> GetSelectedVideos();
      void SetSelectedVideos(List<long> new_selection);
      void SetSelectedVideo(long video_id);
      void SetNoSelectedVideo();
      VideoPlaylist GetSelectedPlaylist();
      void SetSelectedPlaylist(long playlist_id);
      void SetSelectedPlaylistClip(int clip_id);
      Bin GetSelectedBin();
      void SetSelectedBin(long bin_id);
      Actor GetSelectedActor();
      void SetSelectedActor(long actor_id);
      List<long> GetSelectedThumbnails();
      void SetSelectedThumbnails(List<long> new_selection);
      void SetSelectedThumbnail(long thumbnail_id);
   }

   public interface IConsole
   {
      void WriteLine(string line);
      void Write(string line);
      void Clear();
      void RunScript(string script, string arguments);
      /// <summary>
      /// This overload runs a script without an arguments string.
      /// </summary>
      void RunScript(string script);
      string GetScriptFolder();
   }

   public interface IGUI
   {
      void Refresh(string hint);
      void RunCommand(string command_name);
      void SetQuery(VideoQuery video_query, SceneQuery scene_query);
      bool IsWindowOpened(string WindowName);
      /// <summary>
      /// Cancel support and cancel requests are separate calls: one declares that cancelling is
      /// possible, and the other asks whether a cancel was requested.
      /// </summary>
      void SetCancelSupported(bool can_cancel);
      bool IsCancelRequested();
      void SetProgress(int value, int min, int max, string message);
   }

   public interface IUtilities
   {
      void Mask(long video_id);
      void Unmask(long video_id);
      string ConvertToLocalPath(string path);
      string ConvertFromLocalPath(string path);
   }

   public interface IActionPipe
   {
      void WriteLine(string line);
      void Write(string line);
   }

   public interface IVideoIndexer
   {
      void CaptureSingleFrame(long video_id, double current_video_play_pos);
      void CaptureSingleFrameToFile(long video_id, double current_video_play_pos, string output_file);
      void AddVideoFile(string path, string title, string url, string desc);
      void AddFolder(string folder, bool include_subfolders, bool skip_added);
      void StartIndexing();
      void StopIndexing();
      /// <summary>
      /// The callbacks use RemoteVideoIndexer's own interface rather than one declared here.
      /// </summary>
      void SetIndexingCallbacks(RemoteVideoIndexer.IVideoIndexerCallback callbacks);
      void SetTranscription(long video_id, string path);
   }
}
