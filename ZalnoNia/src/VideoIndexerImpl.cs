namespace ZalnoNia
{
   // Implementation of IVideoIndexer
   //
   public class VideoIndexerImpl : IVideoIndexer
   {
      MainWindow m_MainWindow;

      public VideoIndexerImpl(MainWindow in_main_window)
      {
         m_MainWindow = in_main_window;
      }

      // CaptureSingleFrame - capture a single frame at a specific time
      // video_id: ID of the video to capture from
      // current_video_play_pos: Position in video (in seconds) to capture
      public void CaptureSingleFrame(long video_id, double current_video_play_pos)
      {
         // A null output file lets the window choose where the frame is stored; the ToFile
         // overload passes an explicit path.
         m_MainWindow.DispatchCaptureSingleFrame(video_id, current_video_play_pos, null);
      }

      // CaptureSingleFrameToFile - capture a single frame and save to specific file
      // video_id: ID of the video to capture from
      // current_video_play_pos: Position in video (in seconds) to capture
      // output_file: Full path where the captured frame should be saved
      public void CaptureSingleFrameToFile(long video_id, double current_video_play_pos, string output_file)
      {
         m_MainWindow.DispatchCaptureSingleFrame(video_id, current_video_play_pos, output_file);
      }

      // Add a video file to the catalog for indexing
      // path: Full path to the video file
      // title: Video title (optional)
      // url: URL or folder to store with the video (optional)
      // desc: Description (optional)
      public void AddVideoFile(string path, string title, string url, string desc)
      {
         // Every script entry point here passes false for the final flag; its meaning is decided
         // by MainWindow.
         m_MainWindow.Service_AddVideoFile(path, title, url, desc, false);
      }

      // Add a folder containing videos to the catalog for indexing with options
      // folder: Full path to the folder
      // include_subfolders: Whether to scan subfolders recursively
      // skip_added: Whether to skip videos already in catalog
      public void AddFolder(string folder, bool include_subfolders, bool skip_added)
      {
         // Only queues the folder; indexing does not start until StartIndexing is called.
         m_MainWindow.Service_AddFolder(folder, include_subfolders, skip_added, false);
      }

      // Start video indexing process
      public void StartIndexing()
      {
         m_MainWindow.Service_StartIndexing();
      }

      // Stop indexing
      public void StopIndexing()
      {
         m_MainWindow.Service_StopIndexing();
      }

      // Set callback interface for receiving indexing notifications
      public void SetIndexingCallbacks(RemoteVideoIndexer.IVideoIndexerCallback callbacks)
      {
         // One callback object per window; a later call replaces the earlier one.
         m_MainWindow.SetIndexerCallbacks(callbacks);
      }

      // Set the transcription file of a video
      // video_id: ID of the video
      // path: Path to the transcription file
      public void SetTranscription(long video_id, string path)
      {
         m_MainWindow.SetTranscription(video_id, path);
      }

   }
}
