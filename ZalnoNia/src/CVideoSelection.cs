/*
 * Tracks the selected video and its images: it fetches cover IDs, companion images and, if the
 * settings allow, actor images from the catalog service, then pushes the results into the main
 * window's views. Loading is lazy. HasLoadedCovers and HasLoadedCompanions guard it, and Select or
 * SetCompanionsDirty clears them so the next getter refetches. Cover IDs must be known before
 * companions are built, because InitCompanions uses them to fill the cover paths and to keep
 * covers out of the browsable list. Images are shown either as decoded WPF bitmaps or by passing
 * the path to an external mpv process that is driven through a named pipe.
 */
using FvcLicensing;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZalnoNia.RemoteCatalogService;
using VideoPlayer;

namespace ZalnoNia
{
  /// <summary>
  /// Holds info and methods for the currently selected video
  /// </summary>
  public class CVideoSelection
  {
    /// <summary>
    /// Ordinary companions, followed by actor images when those are enabled; cover images are left
    /// out. It is rebuilt on a worker thread, so every access locks it.
    /// </summary>
    private List<SImageInfo> m_AllImages = new List<SImageInfo>();
    /// <summary>
    /// Actor images from the last reload. GetAllActorImages returns this list itself, not a copy.
    /// </summary>
    private List<SImageInfo> m_AllActorImages = new List<SImageInfo>();
    RemoteCatalogService.IVideoCatalogService m_VideoCatalog = null;
    RemoteCatalogUploadService.IVideoCatalogUploadService m_VideoCatalogUpload = null;
    /// <summary>
    /// When true, the catalog's Path is used; otherwise ServerPath is used, falling back to Path
    /// when it is empty.
    /// </summary>
    private bool m_UseLocalServer = true;
    private Random m_Rand = new Random();
    /// <summary>
    /// Index into m_AllImages of the image in the companion view. A negative or out-of-range value
    /// means none, and GetCurrentCompanion then returns null.
    /// </summary>
    int m_CurrentImage = -1;
    private long m_FrontCoverID = 0;
    private long m_BackCoverID = 0;

    ZalnoNia.RemoteCatalogService.VideoCompanionImage[] m_Companions = null;

    System.Windows.Media.ImageSource m_FrontCoverImage = null;
    System.Windows.Media.ImageSource m_BackCoverImage = null;

    /// <summary>
    /// Lazy-load flags. They are set before the fetch begins and are cleared only by
    /// SetCompanionsDirty.
    /// </summary>
    bool HasLoadedCovers = false;
    bool HasLoadedCompanions = false;

    /// <summary>
    /// One-entry cache keyed by path, shared by LoadCompanionImage and SetPreviewImage.
    /// </summary>
    string m_LoadedCompanionPath = "";
    System.Windows.Media.ImageSource m_LoadedCompanionImage;

    public CVideoSelection(RemoteCatalogService.IVideoCatalogService catalog, RemoteCatalogUploadService.IVideoCatalogUploadService upload, bool use_local_server)
    {
      // ClearSelection sets VideoID and both cover IDs to -1, so a new instance reports
      // IsNoSelection until Select is called.
      ClearSelection();
      m_VideoCatalog = catalog;
      m_VideoCatalogUpload = upload;
      m_UseLocalServer = use_local_server;
    }

    public async Task<int> GetNofImages()
    {
      if (!HasLoadedCompanions)
      {
        await ReloadCompanionImageList();
      }
      lock (m_AllImages)
      {
        return m_AllImages.Count;
      }
    }

    public async Task<List<SImageInfo>> GetAllImages()
    {
      List<SImageInfo> all_images = new List<SImageInfo>(); ;
      if (!HasLoadedCompanions)
      {
        await ReloadCompanionImageList();
      }
      lock (m_AllImages)
      {
        // Copied under the lock so the caller can enumerate the result while a reload clears and
        // refills m_AllImages.
        all_images.AddRange(m_AllImages);
      }
      return all_images;
    }

    public async Task<SImageInfo> GetCompanionImage(long image_id)
    {
      if (!HasLoadedCompanions)
      {
        await ReloadCompanionImageList();
      }
      lock (m_AllImages)
      {
        // Linear search that returns the first match. Images found in an actor folder share the ID
        // of that folder entry, so only the first of them can be found by ID.
        foreach (SImageInfo image in m_AllImages)
        {
          if (image.ID == image_id)
          {
            return image;
          }
        }
      }
      return null;
    }

    public async Task<List<SImageInfo>> GetAllActorImages()
    {
      if (!HasLoadedCompanions)
      {
        await ReloadCompanionImageList();
      }
      return m_AllActorImages;
    }


    public long VideoID { get; set; }
    /// <summary>
    /// Changing a cover ID drops the cached bitmap and path, so GetFrontCoverImage will not return
    /// the old cover. The path is filled in again by InitCompanions or SetFrontCover.
    /// </summary>
    public long FrontCoverID {  get {  return m_FrontCoverID; } set { m_FrontCoverID = value; m_FrontCoverImage = null; FrontCoverPath = ""; } }
    public string FrontCoverPath { get; set; }

    /// <summary>
    /// Works like FrontCoverID, but for the back cover's cached bitmap and path.
    /// </summary>
    public long BackCoverID { get { return m_BackCoverID; } set { m_BackCoverID = value; m_BackCoverImage = null; BackCoverPath = ""; } }
    public string BackCoverPath { get; set; }

    public async Task<RemoteCatalogService.VideoCompanionImage[]> GetCompanionImages() 
    {
      if (!HasLoadedCompanions)
      {
        await ReloadCompanionImageList();
      }
      return m_Companions; 
    }

    public async Task GetCoverIDs()
    {
      if (HasLoadedCovers)
      {
        return;
      }
      // The flag is set before the service call, so a failed fetch is not retried until
      // SetCompanionsDirty runs.
      HasLoadedCovers = true;
      try
      {
        if (m_VideoCatalog != null)
        {
          RemoteCatalogService.CoverImage cover_image = await m_VideoCatalog.GetCoverImagesForVideoAsync(VideoID);
          // These setters clear the cover paths, so the companion list must be built after this
          // for the paths to be filled in.
          FrontCoverID = cover_image.FrontCoverCompanionID;
          BackCoverID = cover_image.BackCoverCompanionID;
        }
      }
      catch (Exception e)
      {
        Console.Write("Error getting cover images for video : " + e.Message);
      }
    }

    public async Task Select(long video_id)
    {
      // Cached cover bitmaps are dropped even when the same video is selected again. Cover paths
      // and lazy-load flags are reset only when the ID changes.
      m_FrontCoverImage = null;
      m_BackCoverImage = null;
      if (VideoID != video_id)
      {
        FrontCoverPath = "";
        BackCoverPath = "";
        SetCompanionsDirty();
      }
      VideoID = video_id;
      await UpdateWindowsFromSelection();
    }
    public void SetCompanionsDirty()
    {
      HasLoadedCovers = false;
      HasLoadedCompanions = false;
    }
    public async Task ReloadCompanionImageList()
    {     
      if (HasLoadedCompanions)
      {
        return;
      }
      // Set before the first await. A call that arrives while a load is still running returns at
      // once, without waiting for it.
      HasLoadedCompanions = true;

      bool add_actors = false;
      if (m_VideoCatalog == null)
      {
        return;
      }
      try
      {
        m_Companions = await m_VideoCatalog.GetVideoCompanionImagesAsync(VideoID);
      }
      catch (Exception e)
      {
        // A failed fetch leaves m_Companions null, so InitCompanions builds an empty list.
        m_Companions = null;
        Console.Write("Error getting companion images for video : " + e.Message);
      }
      /*
        * List is cleared when movie is loaded. But if a new image has been loaded we want to remove it
        * if user has deleted an image. Ok here we check if that has happended and remove the not 
        * needed image
        */
      m_KeepSelected = false;
      // InitCompanions sets both flags again: m_KeepSelected if the selected companion is still
      // listed, and m_HasOrdinaryCompanions if any non-cover image was added.
      m_HasOrdinaryCompanions = false;
      await Task.Run(() => { InitCompanions(); });
      m_AllActorImages = new List<SImageInfo>();
      try
      {
        ApplicationSettings settings = MainWindow.m_MainWindow.GetApplicationSettings();
        // With IncludeIfNoOtherCompanions, actor images are added only when InitCompanions found
        // no non-cover companion.
        if (settings.ShowActorCompanionImages == ApplicationSettings.IncludeActorCompanions.DoIncludeActors)
        {
          add_actors = true;
        }
        else if (!m_HasOrdinaryCompanions && settings.ShowActorCompanionImages == ApplicationSettings.IncludeActorCompanions.IncludeIfNoOtherCompanions)
        {
          add_actors = true;
        }
        if (add_actors)
        {
          // Task.Run unwraps the task that UpdateActorImageList returns, so this awaits the
          // finished list, which may be null.
          m_AllActorImages = await Task.Run<List<SImageInfo>>(() => {return UpdateActorImageList();});
        }
      }
      catch (Exception e)
      {
        Console.Write("Error getting actor companion images for video : " + e.Message);
      }
      if (add_actors)
      {
        lock (m_AllImages)
        {
          if (m_AllActorImages != null)
          {
            m_AllImages.AddRange(m_AllActorImages);
          }
          // Recreated so that the "already shown" flags also cover the appended actor images.
          m_HasImageBeenDisplayed = new bool[m_AllImages.Count];
        }
      }

      // Starts a fresh round of random browsing in which no image has been shown yet.
      if (m_HasImageBeenDisplayed != null)
      {
        for (int i = 0; i < m_HasImageBeenDisplayed.Length; i++)
        {
          m_HasImageBeenDisplayed[i] = false;
        }
      }
      // The selection is kept only if InitCompanions found its ID among the reloaded companions.
      if (!m_KeepSelected)
      {
        m_SelectedCompanion = null;
      }
    }

    private void InitCompanions()
    {
      lock (m_AllImages)
      {
        m_AllImages.Clear();
        if (m_Companions != null)
        {
          foreach (var companion in m_Companions)
          {
            string image_path;
            if (m_UseLocalServer)
            {
              image_path = companion.Path;
            }
            else
            {
              image_path = companion.ServerPath;
              if (string.IsNullOrEmpty(image_path))
              {
                image_path = companion.Path;
              }
            }
            if (!string.IsNullOrEmpty(image_path))
            {
              // Doubled single quotes collapse and a surrounding pair of quotes is stripped. For
              // example, 'a''b' becomes 'a'b' and then a'b.
              image_path = image_path.Replace("''", "'");
              if (image_path.Length > 2 && image_path.StartsWith("'") && image_path.EndsWith("'"))
              {
                image_path = image_path.Substring(1, image_path.Length - 2);
              }

              image_path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPathIncludeWebHosted(image_path);

              SImageInfo image_info = new SImageInfo();
              image_info.ID = (int)companion.ImageID;
              image_info.Path = image_path;
              // The front cover is checked first. Covers get their paths recorded but are not
              // added to m_AllImages.
              if (companion.ImageID == FrontCoverID)
              {
                FrontCoverPath = image_path;
                image_info.IsFrontCover = true;
              }
              else if (companion.ImageID == BackCoverID)
              {
                BackCoverPath = image_path;
                image_info.IsBackCover = true;
              }
              if (!image_info.IsCover())
              {
                m_AllImages.Add(image_info);
              }
              if (m_SelectedCompanion != null)
              {
                if (m_SelectedCompanion.ID == companion.ImageID)
                {
                  m_KeepSelected = true;
                }
              }
            }
          }
        }
        // When no image is added, the old m_HasImageBeenDisplayed array is left in place.
        if (m_AllImages.Count > 0)
        {
          m_HasImageBeenDisplayed = new bool[m_AllImages.Count];
          m_HasOrdinaryCompanions = true; // used in ReloadCompanionImageList
        }
      }
    }

    public async Task UpdateWindowsFromSelection()
    {
      // GetCoverIDs runs before GetAllImages so that InitCompanions sees the current cover IDs
      // when it marks covers.
      if (MainWindow.m_MainWindow.IsVideoDetailsVisible())
      {
        await MainWindow.m_MainWindow.video_details.SetVideoDetails(m_VideoCatalog, VideoID);
      }
      if (MainWindow.m_MainWindow.IsAnyCoverWindowsVisible())
      {
        await GetCoverIDs();
        await GetAllImages();
      }
      // The companion views always receive this object, even when no cover window is visible.
      await MainWindow.m_MainWindow.companion_image_view.SetVideoDetails(m_VideoCatalog, m_VideoCatalogUpload, this);
      await MainWindow.m_MainWindow.companion_image_browser_view.SetVideoDetails(m_VideoCatalog, m_VideoCatalogUpload, this);
      await UpdateCoverWindowsFromSelection();
    }

    public async Task UpdateCoverWindowsFromSelection()
    {
      await MainWindow.m_MainWindow.cover_image_view.SetVideoDetails(m_VideoCatalog, m_VideoCatalogUpload, this);
      await MainWindow.m_MainWindow.companion_image_view.UpdateCoverWindow();
    }

    public async Task SetFrontCover(int image_id, string image_path)
    {
      try
      {
        // The service is called first; local ID and path change only if it does not throw. The
        // back cover's current ID is sent unchanged.
        await m_VideoCatalog.SetCoverImagesAsync(VideoID, image_id, (int)BackCoverID);
        FrontCoverID = image_id;
        FrontCoverPath = image_path;
        await MainWindow.m_MainWindow.RefreshCompanionWindow();
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
      }
    }
    public async Task SetBackCover(int image_id, string image_path)
    {
      try
      {
        // Works like SetFrontCover, keeping the front cover ID as it is.
        await m_VideoCatalog.SetCoverImagesAsync(VideoID, (int)FrontCoverID, image_id);
        BackCoverID = image_id;
        BackCoverPath = image_path;
        await MainWindow.m_MainWindow.RefreshCompanionWindow();
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
      }
    }

    private async Task UpdateWindowsFromCompanionImage()
    {
      SImageInfo image_info = GetCurrentCompanion();
      if (image_info == null)
      {
        return;
      }
      // Goes through the one-entry cache, so showing the same path twice decodes it only once.
      System.Windows.Media.ImageSource image_source = await LoadCompanionImage(image_info);
      if (image_source != null)
      {
        await MainWindow.m_MainWindow.companion_image_view.SetCurrentImage(image_source);
      }
    }

    /// <summary>
    /// Reads WPF keyboard state, which is why SetPreviewImage runs this through the main window's
    /// dispatcher.
    /// </summary>
    private static bool UseMPV()
    {
      ApplicationSettings settings = MainWindow.m_MainWindow.GetApplicationSettings();
      if (settings.UseMpvPlayerForImages)
      {
        return true;
      }
      // ok not a permanently setting, see if alt is pressed
      if (settings.UseMpvPlayerWhenALTForImages)
      {
        // Alt is ignored here when the main window reports the Alt gesture as coming from the
        // keyboard.
        if (!MainWindow.AltMpvGestureFromKeyboard()) // ignore repeating pressing alt while browsing image
        {
          if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Loads MPV image
    /// </summary>
    /// <param name="path">the url of the file to view</param>
    private bool LoadMPVImage(string path) 
    {
      // While a start is pending, requests are dropped. The method returns true in every case.
      if (m_IsMpvStarting == true) // used when repeating pressing alt while browsing image
      {
        return true;
      }
      // There are three cases. A different image with the new-instance setting starts another mpv
      // on a new pipe. A running mpv gets a loadfile command. Otherwise mpv is started.
      if (MpvIsRunning() && !MpvIsPlaying(path) && MpvNewImageInNewInstance())
      {
        m_IsMpvStarting = true;
        mpvPipeId++;
        // open a new instance
        Task.Run(() => { MpvStart(path); });
      }
      else if (MpvIsRunning())
      {
        MpvLoadImage(path);
      }
      else // we need to create the instance
      {
        m_IsMpvStarting = true;
        Task.Run(() => { MpvStart(path); });
      }
      return true;
    }

    private bool MpvNewImageInNewInstance()
    {
      return MainWindow.m_MainWindow.GetApplicationSettings().MpvNewInstanceForNewImages;
    }

    private bool m_IsMpvRunning = false;
    private bool MpvIsRunning()
    {
      return m_IsMpvRunning;
    }

    private string m_MpvIsPlaying;
    private bool MpvIsPlaying(string url)
    {
      return m_MpvIsPlaying == url;
    }

    private bool m_IsMpvStarting = false;
    private Process m_MpvProcess = null;

    const string pipePrefix = @"\\.\pipe\";
    const string mpvPipe = @"fvc-img-mpv-pipe";
    /// <summary>
    /// Static, so it is shared by all instances. Each increment gives the next mpv its own pipe;
    /// for example, id 2 gives \\.\pipe\fvc-img-mpv-pipe2.
    /// </summary>
    static int mpvPipeId = 1;
    /// <summary>
    /// Blocks until mpv exits, so callers run it through Task.Run.
    /// </summary>
    public void MpvStart(string url)
    {
      // get startup info
      ProcessStartInfo mpvInfo = new ProcessStartInfo();
      mpvInfo.UseShellExecute = false;

      string root = "";
      try
      {
        root = AppDomain.CurrentDomain.BaseDirectory;
      }
      catch (Exception ex)
      {
        Console.WriteLine("Failed to get root: " + ex.Message);
      }
      mpvInfo.FileName = root + @"\mpv\mpv.exe";

      mpvInfo.Arguments += "\"" + url + "\"";
      mpvInfo.CreateNoWindow = true;
      mpvInfo.WindowStyle = ProcessWindowStyle.Hidden;
      // The IPC server path passed here is the pipe that SendMPVText later connects to.
      mpvInfo.Arguments += " -osc -player-operation-mode pseudo-gui" + " --input-ipc-server=" + pipePrefix + mpvPipe + mpvPipeId.ToString();
      try
      {
        using (Process mpvProcess = System.Diagnostics.Process.Start(mpvInfo))
        {
          m_IsMpvRunning = true;
          m_IsMpvStarting = false;
          m_MpvIsPlaying = url;
          m_MpvProcess = mpvProcess;
          // If a newer instance has taken a new pipe id, this instance exiting does not clear the
          // running flag.
          int current_pipe_id = mpvPipeId; // because mpvPipeId can be incremented outside this thread
          mpvProcess.WaitForExit();
          {
            if (current_pipe_id == mpvPipeId)
            {
              m_IsMpvRunning = false;
            }
          }
        }
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
        // A failed start clears all mpv state so that the next request tries to start it again.
        m_IsMpvRunning = false;
        m_IsMpvStarting = false;
        m_MpvIsPlaying = "";
      }
    }

    /// <summary>
    /// CloseMainWindow asks mpv to close rather than killing it. The running flag is cleared first,
    /// so SendMPVText stops sending.
    /// </summary>
    public void CloseDownMpv()
    {
      try
      {
        if (m_MpvProcess != null)
        {
          m_IsMpvRunning = false;
          if (m_MpvProcess != null)
          {
            m_MpvProcess.CloseMainWindow();
          }
          m_MpvProcess = null;
        }
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
      }
    }

    private void SendMPVText(string text)
    {
      try
      {
        if (m_IsMpvRunning)
        {
          // The client takes the bare pipe name while mpv was given the \\.\pipe\ form; both name
          // the same local pipe. The current mpvPipeId targets the newest instance.
          NamedPipeClientStream pipeClient = new NamedPipeClientStream(mpvPipe + mpvPipeId.ToString());

          int timeOutPipeConnecting = 1000;
          // Waits at most 1000 ms. A timeout throws, is logged below, and the command is lost.
          pipeClient.Connect(timeOutPipeConnecting);

          StreamWriter sw = new StreamWriter(pipeClient);
          sw.WriteLine(text);
          sw.Flush();
          sw.Close();

          pipeClient.Close();
        }
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
      }
    }

    public void MpvLoadImage(string path)
    {
      // Skips the command when mpv already shows this path.
      if (m_MpvIsPlaying != path)
      {
        m_MpvIsPlaying = path;
        // Backslashes are doubled because mpv treats a backslash inside a quoted string as an
        // escape. For example, C:\img\a.jpg is sent as loadfile "C:\\img\\a.jpg".
        SendMPVText("loadfile \"" + path.Replace("\\", "\\\\") + "\"");
      }
    }

    private async Task UpdateWindowsFromCompanionSelection()
    {
      SImageInfo image_info = GetSelectedCompanion();
      if (image_info == null)
      {
        return;
      }

      if (UseMPV())
      {
        LoadMPVImage(image_info.Path);
      }
      else
      {
        // The preview is set to whatever the loader returns, including null when loading failed.
        System.Windows.Media.ImageSource image_source = await LoadCompanionImage(image_info);
        MainWindow.m_MainWindow.image_preview.SetCurrentImage(image_source);
      }
    }

    /// <summary>
    /// Collects each actor's images, expanding a path that ends in a backslash into the image files
    /// of that folder. It then takes the same random number of images from every actor who has at
    /// least one.
    /// </summary>
    private async Task<List<SImageInfo>> UpdateActorImageList()
    {
      if (IsNoSelection())
      {
        return null;
      }
      Actor[] actors = await m_VideoCatalog.GetActorsForVideoAsync(VideoID, true);
      // Returns null rather than an empty list. ReloadCompanionImageList checks for null before
      // appending.
      if (actors.Length == 0)
      {
        return null;
      }
      Collection<List<SImageInfo>> images_per_actor = new Collection<List<SImageInfo>>();
      int least_nof_image_for_actor = 0;
      // make list for each actor, get the least number of images
      foreach (Actor actor in actors)
      {
        int actor_id = actor.ID;
        List<SImageInfo> current_actor_images = new List<SImageInfo>();
        foreach (var companion in await m_VideoCatalog.GetActorCompanionImagesAsync(actor_id)) // outer for-loop
        {
          long image_id = companion.ImageID;
          string image_path;
          if (m_UseLocalServer)
          {
            image_path = companion.Path;
          }
          else
          {
            image_path = companion.ServerPath;
            if (string.IsNullOrEmpty(image_path))
            {
              image_path = companion.Path;
            }
          }
          if (!string.IsNullOrEmpty(image_path))
          {
            image_path = image_path.Replace("''", "'");

            image_path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPathIncludeWebHosted(image_path);

            SImageInfo image_info = new SImageInfo();
            image_info.IsActorImage = true;
            String first_name = actor.FirstName;
            String last_name = actor.LastName;
            image_info.TooltipText = first_name + " " + last_name;
            image_info.ActorID = actor_id;
            image_info.Path = image_path;
            image_info.ID = (int)image_id;
            // the image path may be a folder, that is we would index it
            if (IsFolder(image_path))
            {
              // if the folder exist, get all files that is images in that folder and add them to images
              List<string> image_paths = new List<string>();
              DirectoryInfo root = new DirectoryInfo(image_path);
              GetImagePaths(root, ref image_paths);

              foreach (string path in image_paths)
              {
                SImageInfo temp_image_info = new SImageInfo();
                temp_image_info.ActorID = actor_id;
                temp_image_info.ID = (int)image_id;
                temp_image_info.TooltipText = first_name + " " + last_name + "\nImage from Folder";
                temp_image_info.Path = path;
                if (!current_actor_images.Contains(temp_image_info))
                {
                  current_actor_images.Add(temp_image_info);
                }
              }

            }
            else // it is a file
            {
              if (!current_actor_images.Contains(image_info))
              {
                current_actor_images.Add(image_info);
              }
            }
          }
        }

        // Tracks the smallest non-zero count. For example, actors with 5, 2 and 0 images give 2,
        // and the actor with none is skipped.
        int nof_images = current_actor_images.Count;
        if (nof_images > 0)
        {
          if (least_nof_image_for_actor == 0)
          {
            least_nof_image_for_actor = nof_images;
          }
          else if (nof_images < least_nof_image_for_actor)
          {
            least_nof_image_for_actor = nof_images;
          }
          images_per_actor.Add(current_actor_images);
        }
      }
      // choose randomly the same number of files from each actor so that the
      // actors get roughly the same amount of images
      List<SImageInfo> ret_val = new List<SImageInfo>();
      foreach (List<SImageInfo> images in images_per_actor)
      {
        // With the counts above, this takes 2 from each of the two actors, 4 images in all.
        List<SImageInfo> actor_images = GetRandomImagesFromList(images, least_nof_image_for_actor);
        ret_val.AddRange(actor_images);
      }
      return ret_val;
    }

    private bool IsFolder(string path)
    {
      // A path counts as a folder only when its last character is a backslash.
      if (path.LastIndexOf('\\') == path.Length - 1)
      {
        return true;
      }
      return false;
    }

    private void GetImagePaths(DirectoryInfo root, ref List<string> paths)
    {
      FileInfo[] files = null;
      try
      {
        // Lists only the folder's top level. An unreadable or missing folder is logged and adds
        // nothing.
        files = root.GetFiles("*.*");
      }
      catch (UnauthorizedAccessException e)
      {
        Console.WriteLine(e.Message.ToString());
      }
      catch (DirectoryNotFoundException e)
      {
        Console.WriteLine(e.Message);
      }
      if (files != null)
      {
        foreach (FileInfo f in files)
        {
          bool is_image = FileUtilities.IsImageFile(f.FullName);
          if (is_image)
          {
            paths.Add(f.FullName);
          }
        }
      }
    }

    /// <summary>
    /// Returns the cached bitmap when the path matches the last one loaded. Otherwise it loads,
    /// caches and returns the new bitmap, which is null if loading failed.
    /// </summary>
    public async Task<System.Windows.Media.ImageSource> LoadCompanionImage(SImageInfo image_info)
    {
      /*
       * check if we already have loaded the image
       */
      if (image_info.Path == m_LoadedCompanionPath)
      {
        return m_LoadedCompanionImage;
      }
      string image_path = image_info.Path;
      m_LoadedCompanionImage = await LoadPathToSourceAsync(image_path);
      m_LoadedCompanionPath = image_path;
      return m_LoadedCompanionImage;
    }

    public async Task SetPreviewImage(string fullpath)
    {
      /*
       * check if we already have loaded the image
       */
      if (fullpath != m_LoadedCompanionPath)
      {
        // The path is recorded before any await, so repeated calls with the same path while a load
        // is running return at once.
        m_LoadedCompanionPath = fullpath;
        bool showMpvImage = MainWindow.m_MainWindow.Dispatcher.Invoke<bool>(() => { return UseMPV(); }, System.Windows.Threading.DispatcherPriority.Input);
        if (showMpvImage)
        {
          LoadMPVImage(fullpath);
          // Cleared after handing the path to mpv, so a later call with the same path loads it
          // again.
          m_LoadedCompanionPath = "";
        }
        else
        {
          m_LoadedCompanionImage = await CVideoSelection.LoadPathToSourceAsync(fullpath);
          MainWindow.m_MainWindow.image_preview.SetCurrentImage(m_LoadedCompanionImage);
        }
      }
    }

    SImageInfo m_SelectedCompanion = null;
    bool m_KeepSelected = false;
    bool m_HasOrdinaryCompanions = false;
    public async Task SetSelectedCompanion(SImageInfo image_info)
    {
      m_SelectedCompanion = image_info;
      await UpdateWindowsFromCompanionSelection();
    }
    public SImageInfo GetSelectedCompanion()
    {
      return m_SelectedCompanion;
    }

    public async Task SetCurrentCompanion(SImageInfo image_info)
    {
      int i = 0;
      lock (m_AllImages)
      {
        for (i = 0; i < m_AllImages.Count; i++)
        {
          // Matches on both ID and Path, because folder images share an ID. If nothing matches,
          // m_CurrentImage is left unchanged.
          if (image_info.ID == m_AllImages[i].ID && image_info.Path == m_AllImages[i].Path)
          {
            m_CurrentImage = i;
            break;
          }
        }
      }
      await UpdateWindowsFromCompanionImage();
    }
    public SImageInfo GetCurrentCompanion()
    {
      lock (m_AllImages)
      {
        if (m_CurrentImage < 0 || m_CurrentImage >= m_AllImages.Count)
        {
          return null;
        }
        return m_AllImages[m_CurrentImage];
      }
    }
    
    Random m_PseudoRandom = new Random();
    bool[] m_HasImageBeenDisplayed = null;
    /// <summary>
    /// The random mode starts at a random index and steps forward, wrapping, past images already
    /// shown. After a full circle it clears all flags and stops where it began. For example, with 3
    /// shown images and a start at 1, it checks 2 and 0, returns to 1, resets, and picks 1.
    /// </summary>
    public async Task UpdateNextCurrentImage(bool random)
    {
      if (random)
      {
        m_CurrentImage = m_Rand.Next() % m_HasImageBeenDisplayed.Length;
        int current_image = m_CurrentImage;
        while (m_HasImageBeenDisplayed[m_CurrentImage])
        {
          m_CurrentImage = (m_CurrentImage + 1) % m_HasImageBeenDisplayed.Length;
          if (m_CurrentImage == current_image)
          {
            for (int i = 0; i < m_HasImageBeenDisplayed.Length; i++)
            {
              m_HasImageBeenDisplayed[i] = false;
            }
          }
        }
        m_HasImageBeenDisplayed[m_CurrentImage] = true;
      }
      else
      {
        // The sequential mode wraps to the first image after the last.
        m_CurrentImage++;
        lock (m_AllImages)
        {
          if (m_CurrentImage >=  m_AllImages.Count)
          {
            m_CurrentImage = 0;
          }
        }
      }
      await UpdateWindowsFromCompanionImage();
    }
    /// <summary>
    /// Returns the source list itself when the counts are equal. Otherwise it removes the picked
    /// entries from the source, so that list is consumed.
    /// </summary>
    private List<SImageInfo> GetRandomImagesFromList(List<SImageInfo> source_image_list, int nof_images_to_return)
    {
      int nof_images_in_source = source_image_list.Count;
      if (nof_images_to_return == nof_images_in_source)
      {
        return source_image_list;
      }
      List<SImageInfo> images = new List<SImageInfo>();

      for (int i = nof_images_to_return; i > 0; i--)
      {
        nof_images_in_source = source_image_list.Count;
        // The range shrinks after each pick. Taking 2 of 5 draws an index modulo 5, then modulo 4.
        int index = m_PseudoRandom.Next() % nof_images_in_source;
        SImageInfo image = source_image_list[index];
        source_image_list.RemoveAt(index);
        images.Add(image);
      }
      return images;
    }

    public async Task<System.Windows.Media.ImageSource> GetFrontCoverImage()
    {
      if (m_FrontCoverImage != null) // Did we load it before?
      {
        return m_FrontCoverImage;
      }
      // An empty path means no cover is known, so the result stays null.
      if (FrontCoverPath != "")
      {
        m_FrontCoverImage = await LoadPathToSourceAsync(FrontCoverPath);
      }
      return m_FrontCoverImage;
    }

    public async Task<System.Windows.Media.ImageSource> GetBackCoverImage()
    {
      if (m_BackCoverImage != null) // Did we load it before?
      {
        return m_BackCoverImage;
      }
      // no
      if (BackCoverPath != "")
      {
        m_BackCoverImage = await LoadPathToSourceAsync(BackCoverPath);
      }
      return m_BackCoverImage;
    }

    /// <summary>
    /// A path starting with "http:" (ignoring case) is downloaded; anything else is read from disk.
    /// A path shorter than five characters makes Substring throw, which is caught, so the method
    /// returns null.
    /// </summary>
    public static async Task<System.Windows.Media.ImageSource> LoadPathToSourceAsync(string path)
    {
      try
      {
        if (path.Substring(0, 5).ToLower() == "http:") // "http://..." => image is on the web
        {
          System.Uri url = new System.Uri(path);
          WebClient client = new WebClient();
          byte[] image_bytes = await client.DownloadDataTaskAsync(url);
          System.IO.MemoryStream ms = MainWindow.m_MainWindow.GetMemoryStream(image_bytes);
          if (ms != null)
          {
            return LoadImageFromStream(ms);
          }
        }
        else // load from disk
        {
          System.IO.MemoryStream ms = await MainWindow.m_MainWindow.GetMemoryStream(path);
          if (ms != null)
          {
            return LoadImageFromStream(ms);
          }
        }
      }
      catch (System.Net.WebException e)
      {
        Console.WriteLine("WebException:" + e.Message);
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
      }
      return null;
    }

    private static BitmapImage LoadImageFromStream(System.IO.Stream stream)
    {
      BitmapImage image = new BitmapImage();
      image.BeginInit();
      // OnDemand keeps reading from the stream. DelayCreation postpones decoding until the image
      // is first used.
      image.CacheOption = BitmapCacheOption.OnDemand;
      image.CreateOptions = BitmapCreateOptions.DelayCreation | BitmapCreateOptions.IgnoreColorProfile;
      image.StreamSource = stream;
      image.EndInit();
      // Freezing makes the bitmap read-only, so it can be used from a thread other than the one
      // that loaded it.
      image.Freeze();
      return image;
    }

    public void ClearImageSelection()
    {
      // -1 marks "no cover". Setting these first also clears the cached cover bitmaps and paths
      // through the property setters.
      FrontCoverID = -1;
      BackCoverID = -1;
      FrontCoverPath = "";
      BackCoverPath = "";
      m_Companions = null;
      m_FrontCoverImage = null;
      m_BackCoverImage = null;
      lock (m_AllImages)
      {
        if (m_AllImages != null)
        {
          m_AllImages.Clear();
        }
      }
      if (m_AllActorImages != null)
      {
        m_AllActorImages.Clear();
      }
    }

    public void ClearSelection()
    {
      // -1 is the "no video selected" value that IsNoSelection and IsSelection test.
      VideoID = -1;
      ClearImageSelection();
    }

    public bool IsNoSelection()
    {
      return (VideoID == -1);
    }
    public bool IsSelection()
    {
      return !(VideoID == -1);
    }
    public bool IsSelected(long video_id)
    {
      return (VideoID == video_id);
    }

    public bool IsSelected(CVideoFileEntry[] selected)
    {
      foreach (CVideoFileEntry video_entry in selected)
      {
        if (video_entry.ID == VideoID)
        {
          return true;
        }
      }
      return false;
    }
  }
}
