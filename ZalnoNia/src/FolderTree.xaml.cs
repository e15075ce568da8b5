/*
 * Hosts three Windows Forms shell controls (address box, folder tree and file list) inside WPF and
 * ties them to the video catalog and the main window. Setup runs once, at idle priority after the
 * first load, and joins the three controls through one shared connector. List selection flows
 * through UpdateAndSelect and UpdateSelectionInfo, which look up catalog IDs (first by local path,
 * then by cloud path) to select rows in the main window and to choose which status buttons to
 * show. Drops from the app or from Explorer become CVideoFileEntry lists. MoveDroppedItems turns
 * them into queued move operations, runs them, and then tries to delete the dragged folders. Shell
 * delete and rename commands are intercepted to keep the catalog in step, and audio files play in
 * an external mpv process that is controlled through a named pipe.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;
using System.IO.Pipes;
using Alphaleonis.Win32.Filesystem;
using System.Runtime.Serialization.Json;
using ZalnoNia.VideoDatabase;
using Jam.Shell;
using Jam.Video;
using ZalnoNia.InternetService;
using ZalnoNia.RemoteCatalogService;
using WinForms = System.Windows.Forms;
using Exceptionless;
using System.Drawing;
using Directory = System.IO.Directory;
using File = System.IO.File;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;
using DirectoryInfo = Alphaleonis.Win32.Filesystem.DirectoryInfo;



namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for FolderTree.xaml
    /// </summary>
    public partial class FolderTree : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Static, so the current video file and folder are shared by every FolderTree instance.
        /// SetSelectedVideo and ShowFolder store both in lower case, and SyncToCurrentVideoFolder
        /// compares against them.
        /// </summary>
        static string m_CurrentVideoFile = null;
        static string m_CurrentVideoFolder = null;
        /// <summary>
        /// Gate for selection reactions. It is false until Initialize finishes, and it is cleared
        /// around programmatic selection changes (folder sync, refresh after delete, selecting
        /// marked videos). While it is false, the list handlers and SetSelectedVideo ignore what
        /// happens.
        /// </summary>
        bool m_SelectionEnabled = false;
        /// <summary>
        /// Set by SyncToCurrentFolder when it queues a sync and cleared when
        /// SyncToCurrentVideoFolder runs. Repeated requests that arrive before the dispatcher gets
        /// to the sync therefore collapse into one.
        /// </summary>
        bool IsSyncToCurrentFolderQueued = false;
        /// <summary>
        /// Re-entrancy pair for UpdateAndSelect. The first is true while a pass is running. The
        /// second records that another selection change arrived meanwhile, so the running loop
        /// makes one more pass instead of a second pass running alongside it.
        /// </summary>
        bool m_IsInUpdateAndSelect = false;
        bool m_RequiresOneMoreUpdate = false;
        /// <summary>
        /// Supplied by Init; several handlers call it without a null check, so Init has to run
        /// before the user interacts with the view.
        /// </summary>
        ZalnoNia.RemoteCatalogService.IVideoCatalogService m_VideoCatalog = null;
        /// <summary>
        /// Set by Init and replaced by LoadSettings. Initialize and OnShellFileAddItem fall back to
        /// defaults when it is null.
        /// </summary>
        ApplicationSettings m_ApplicationSettings = null;
        /// <summary>
        /// Catalog ID of the video that owns the currently selected companion image.
        /// UpdateSelectionInfo records it and OnSelectVideo uses it. It stays -1 until such an
        /// image has been selected.
        /// </summary>
        long m_CompanionParentVideoID = -1;

        /// <summary>
        /// One connector shared by the address box, tree and list. Initialize assigns it to all
        /// three only after their start paths are set.
        /// </summary>
        private ShellControlConnector m_ShellControlConnector = new ShellControlConnector();
        private ShellComboBox shell_address = null;
        private ShellTreeView shell_tree = null;
        private ShellListView shell_list = null;
        /// <summary>
        /// Full paths of the video files in the last multi-selection. UpdateSelectionInfo rebuilds
        /// it and OnSelectMarkedVideos reads it.
        /// </summary>
        private List<string> m_OrganizerSelectedVideoPaths = new List<string>();

        /// <summary>
        /// Creates the three shell controls in code and places each in its WindowsFormsHost from
        /// the XAML. Their options, events and start folder are set later in Initialize, not here.
        /// </summary>
        public FolderTree()
        {
            InitializeComponent();
            this.shell_address = new ShellComboBox();
            this.shell_tree = new ShellTreeView();
            this.shell_list = new ShellListView();
            this.addressHost.Child = this.shell_address;
            this.treeHost.Child = this.shell_tree;
            this.listHost.Child = this.shell_list;
        }

        //  Initialize
        //
        public void Init(ZalnoNia.RemoteCatalogService.IVideoCatalogService video_catalog, ApplicationSettings settings)
        {
            // Only stores the references. The controls read the settings later, in Initialize and
            // LoadSettings.
            m_VideoCatalog = video_catalog;
            m_ApplicationSettings = settings;
        }
        //  Window is loaded
        //
        bool initialized = false;
        /// <summary>
        /// Loaded is raised again each time the control re-enters the visual tree, so the flag
        /// makes sure Initialize is queued only once. ApplicationIdle priority lets pending layout
        /// and startup work finish first.
        /// </summary>
        private void window_loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!initialized)
            {
                initialized = true;
                Dispatcher.BeginInvoke(new Action(Initialize), DispatcherPriority.ApplicationIdle);
            }

            // update the column width after data for the app settings are loaded
            if (this.ActualWidth > 0)
            {
                // Runs on every load. The folder column gets a third of the control's width, so a
                // 900-pixel control gets a 300-pixel column; LoadSettings can set the saved width
                // instead.
                folder_column.Width = new System.Windows.GridLength(this.ActualWidth / 3);
            }
        }

        /// <summary>
        /// Configures the shell controls, hooks their events, sets the start folder, then connects
        /// and refreshes them. Two separate try blocks keep an exception in the first part from
        /// skipping the connector setup. Selection handling is switched on only at the very end.
        /// </summary>
        private void Initialize()
        {
            try
            {
                shell_tree.FileSystemOnly = true;
                shell_tree.ShowRootLines = true;
                shell_tree.AllowDrop = true;
                // Without settings, the list's shell context menu defaults to on.
                shell_list.ShowContextMenu = m_ApplicationSettings != null ? m_ApplicationSettings.AllowFileRightClick : true;
                shell_list.AllowDrop = true;

                // setup the events we need to hook
                shell_list.BeforeShellCommand += Shell_list_BeforeShellCommand;
                // Lets OnShellFileAddItem decide, item by item, which entries the list shows.
                shell_list.AddItem += Shell_list_AddItem;

                // Reacting to selection changed at the form level so focus goes to the form list panel
                shell_list.SelectedIndexChanged += Shell_list_SelectedIndexChanged;

                // The tree and the list share the same drop and drag-over handlers, so a drop on
                // either one goes through OnShellDrop.
                shell_tree.BeforeShellDrop += OnShellDrop;
                shell_tree.DragOver += OnShellDragOver;
                shell_list.BeforeShellDrop += OnShellDrop;
                shell_list.DragOver += OnShellDragOver;

                if (m_ApplicationSettings != null)
                {
                    // The address box and the tree start at the saved folder. Without settings
                    // they start at the C: root.
                    this.shell_address.SelectedPath = m_ApplicationSettings.FileViewCurrentFolder;
                    this.shell_tree.SelectedPath = m_ApplicationSettings.FileViewCurrentFolder;
                }
                else
                {
                    string path = "c:\\";
                    this.shell_address.SelectedPath = path;
                    this.shell_tree.SelectedPath = path;
                }
                // wait to setup the connector till everything is initialized.
            }

            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // these are in a separate try block so that an occasional exception
            // above does not cancel the connector setup and refresh.

            try
            {
                shell_address.ShellControlConnector = m_ShellControlConnector;
                shell_tree.ShellControlConnector = m_ShellControlConnector;
                shell_list.ShellControlConnector = m_ShellControlConnector;

                // Each control is refreshed after it is connected, so it loads its contents for
                // the path set above.
                this.shell_address.FullRefresh();
                this.shell_tree.FullRefresh();
                this.shell_list.FullRefresh();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // From here on, list selection changes drive UpdateAndSelect. Selection events raised
            // during the initial refresh were ignored.
            m_SelectionEnabled = true;
        }

        /// <summary>
        /// Forwards to OnShellListBeforeCommand, which may set ExecuteShellCommand and Cancel on
        /// the same arguments object.
        /// </summary>
        private void Shell_list_BeforeShellCommand(object sender, BeforeShellCommandEventArgs e)
        {
            OnShellListBeforeCommand(sender, e);
        }

        private void Shell_list_AddItem(object sender, AddItemEventArgs e)
        {
            OnShellFileAddItem(sender, e);
        }

        /// <summary>
        /// Shows the search-folder button only when the address box holds a path. When something is
        /// selected it then runs UpdateAndSelect at Background priority; when nothing is selected
        /// it schedules the delayed empty-selection check.
        /// </summary>
        private async void Shell_list_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Hide this button only if we are at te root
            if (String.IsNullOrEmpty(shell_address.SelectedPath))
            {
                this.search_folder.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.search_folder.Visibility = Visibility.Visible;
            }

            if (m_SelectionEnabled)
            {
                if (shell_list.SelectedItems.Count >= 1)
                {
                    await Dispatcher.InvokeAsync(async () => { await UpdateAndSelect(); }, DispatcherPriority.Background);
                }
                else
                {
                    // ClearSelection runs on a pool thread and waits 200 ms before checking. A
                    // deselect that is quickly followed by a new selection therefore does not
                    // reset the status bar.
                    System.Threading.Tasks.Task task = Task.Run(() => ClearSelection());
                }
            }
        }

        public void Shutdown()
        {
            // Stops worker processing and any mpv instance first. The wait is capped: Wait(3000)
            // returns after at most three seconds, whether or not the workers have finished.
            WorkerThreadPool.Instance.TerminateProcessing();
            this.CloseDown();
            Task.Run(() => { WorkerThreadPool.Instance.WaitFinish(); }).Wait(3000);

            // Unhooks every handler attached in Initialize before the controls are disposed, so no
            // event reaches a disposed control.
            if (shell_list != null)
            {
                shell_list.BeforeShellCommand -= Shell_list_BeforeShellCommand;
                shell_list.AddItem -= Shell_list_AddItem;
                shell_list.SelectedIndexChanged -= Shell_list_SelectedIndexChanged;
                shell_list.BeforeShellDrop -= OnShellDrop;
                shell_list.DragOver -= OnShellDragOver;
            }
            if (shell_tree != null)
            {
                shell_tree.BeforeShellDrop -= OnShellDrop;
                shell_tree.DragOver -= OnShellDragOver;
            }

            // Each control is detached from its host, then disposed. After this the fields are
            // null; SaveSettings skips its work in that state.
            DetachAndDispose(treeHost, shell_tree);
            DetachAndDispose(listHost, shell_list);
            DetachAndDispose(addressHost, shell_address);
            shell_list = null;
            shell_address = null;
            shell_tree = null;
        }

        //  Removes the shell control from its host and disposes it
        //
        private static void DetachAndDispose(System.Windows.Forms.Integration.WindowsFormsHost host, WinForms.Control control)
        {
            // Detach and dispose have separate try blocks, so a failed detach still lets the
            // control be disposed.
            try
            {
                if (host != null)
                {
                    host.Child = null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to detach shell control from host: " + ex.Message);
            }

            try
            {
                control?.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to dispose shell control: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs from SyncToCurrentFolder at dispatcher Loaded priority. It clears the queued flag
        /// first, so a new request can queue while this one runs. It then points the address box at
        /// the current video folder and marks only the matching list item as selected.
        /// </summary>
        private void SyncToCurrentVideoFolder()
        {
            IsSyncToCurrentFolderQueued = false;
            try
            {
                // show the folder the as the root in the views
                if (m_CurrentVideoFolder != shell_address.SelectedPath.ToLower())
                {
                    // The stored folder is lower case, so the address path is lowered before
                    // comparing. A path that differs only in case is not set again.
                    shell_address.SelectedPath = m_CurrentVideoFolder;
                }

                // select the video in the list
                m_SelectionEnabled = false;
                // Selection handling is off while items change, so these programmatic selections
                // do not start UpdateAndSelect. The comparison ignores case, matching the
                // lower-cased stored path.
                foreach (ShellListItem item in shell_list.Items)
                {
                    if (String.Compare(item.FullPath, m_CurrentVideoFile, true) == 0)
                    {
                        item.Selected = true;
                    }
                    else
                    {
                        item.Selected = false;
                    }
                }

                m_SelectionEnabled = true;

                // scroll to the selected item
                if (shell_list.SelectedItems.Count > 0)
                {
                    // Scrolls the first selected item into view.
                    shell_list.SelectedItems[0].EnsureVisible();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        //  is called when the main video catalog is loaded and the used
        //  selects a new video to view. If we are in sync with library
        //  view, look to see if there the curret video has changed and then if so,
        //  set the tree view to new directory
        //

        public async Task SetSelectedVideo(String video_file)
        {
            // Ignored before Initialize completes, during programmatic selection changes, and when
            // the same file is already current.
            if (!m_SelectionEnabled) return;
            if (m_CurrentVideoFile == video_file)
            {
                return;
            }

            // If the list holds a multi-selection that already includes this file (tree path plus
            // file name, compared ignoring case), nothing changes. The user's multi-selection is
            // not replaced.
            if (shell_list.SelectedFiles.Count > 1)
            {
                foreach (string file in shell_list.SelectedFiles)
                {
                    if (String.Compare(shell_tree.SelectedPath + "\\" + file, video_file, true) == 0)
                    {
                        return;
                    }
                }
            }

            try
            {
                // The status bar is refreshed before the null check, so a null video still updates
                // the buttons but stores nothing.
                await UpdateSelectionInfo();

                if (video_file == null)
                {
                    return;
                }
                // Lower-cases the path and splits it at the last backslash: C:\Videos\Clip.mp4
                // becomes file c:\videos\clip.mp4 and folder c:\videos. A path with no backslash
                // makes Substring throw; the catch below logs it and nothing is stored.
                video_file = video_file.ToLower();
                int index = video_file.LastIndexOf('\\');
                String folder = video_file.Substring(0, index);

                m_CurrentVideoFile = video_file;
                m_CurrentVideoFolder = folder;
                if (m_ApplicationSettings.AutoSyncOrganizerFolder)
                {
                    // Not awaited. The call runs until it queues the sync on the dispatcher, then
                    // this method continues.
                    SyncToCurrentFolder();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public async Task SyncToCurrentFolder()
        {
            // At most one sync is queued at a time. Further calls return at once until
            // SyncToCurrentVideoFolder clears the flag.
            if (IsSyncToCurrentFolderQueued) return;
            IsSyncToCurrentFolderQueued = true;
            // At Loaded priority, pending work at higher dispatcher priorities (rendering, data
            // binding, normal calls) runs before the sync.
            await Dispatcher.BeginInvoke(new Action(SyncToCurrentVideoFolder), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Builds a drop entry for one file. ID and VideoID both hold the catalog ID, which is
        /// negative when the file is not catalogued, and the title is derived from the path.
        /// ServerPath is left for the caller to set.
        /// </summary>
        private async Task<CVideoFileEntry> GetEntryFromPath(String file_path)
        {
            long videoID = await GetVideoID(file_path);

            return new CVideoFileEntry
            {
                VideoID = videoID,
                ID = videoID,
                FilePath = file_path,
                Title = FileUtilities.MakeTitleFromPath(file_path)
            };

        }
        /// <summary>
        /// Looks up the path as given. If the catalog returns a negative ID, it retries with the
        /// cloud form of the path, so a file recorded under either form is found. A negative result
        /// means the file is not in the catalog.
        /// </summary>
        private async Task<long> GetVideoID(String file_path)
        {
            long videoID = await m_VideoCatalog.GetVideoFileIDAsync(file_path);
            if (videoID < 0)
            {
                videoID = await m_VideoCatalog.GetVideoFileIDAsync(CloudStorage.m_GlobalCloudStorage.ConvertToCloudPath(file_path));
            }
            return videoID;
        }

        /// <summary>
        /// Catalog membership test using the same two-form lookup; any ID of zero or more counts as
        /// present.
        /// </summary>
        private async Task<bool> IsVideoInCatalog(String file_path)
        {
            long id = await GetVideoID(file_path);
            return id >= 0;
        }

        /// <summary>
        /// Flattens dropped paths into entries. Each file gets ServerPath set to top_root. A folder
        /// recurses and adds its own name to top_root, so the relative folder structure survives
        /// the move. Example: dropping D:\A, which holds x.mp4 and a subfolder B holding y.mp4,
        /// gives x.mp4 with ServerPath A and y.mp4 with ServerPath A\B. Returns null instead of an
        /// empty list.
        /// </summary>
        private async Task<List<CVideoFileEntry>> GetEntriesForFiles(String[] dropped_files, String top_root = "")
        {
            List<CVideoFileEntry> row_list = new List<CVideoFileEntry>();

            foreach (String file in dropped_files)
            {
                if (FileUtilities.IsFolder(file))
                {
                    FileInfo[] fileInfo = null;
                    DirectoryInfo root = new DirectoryInfo(file);
                    String current_root = top_root;
                    // A backslash joins the parent's relative path and the folder name. At the top
                    // level the root is empty, so the folder name is used alone.
                    if (current_root != "" && !current_root.EndsWith("\\"))
                        current_root += "\\";
                    current_root += root.Name;
                    try
                    {
                        // A failure reading this folder's files is logged and leaves fileInfo
                        // null, so the folder adds no files of its own; its subfolders are still
                        // listed below.
                        fileInfo = root.GetFiles();
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        Console.WriteLine(e.Message.ToString());
                    }
                    catch (System.IO.DirectoryNotFoundException e)
                    {
                        Console.WriteLine(e.Message);
                    }
                    catch (System.IO.PathTooLongException e)
                    {
                        Console.WriteLine(e.Message);
                    }

                    catch (Exception ex)
                    {
                        Console.WriteLine("Unknown exception " + ex.Message);
                    }
                    if (fileInfo != null)
                    {
                        foreach (FileInfo file_info in fileInfo)
                        {
                            CVideoFileEntry row_entry = await GetEntryFromPath(file_info.FullName);

                            row_entry.ServerPath = current_root;
                            row_list.Add(row_entry);
                        }
                    }
                    DirectoryInfo[] dir_info_array = null;
                    dir_info_array = root.GetDirectories();
                    // One single-element array is reused for every subfolder. Each recursive call
                    // is awaited, and finishes, before the element is overwritten for the next
                    // subfolder.
                    String[] fullpaths = new String[1];
                    foreach (DirectoryInfo dir_info in dir_info_array)
                    {
                        fullpaths[0] = dir_info.FullName;

                        List<CVideoFileEntry> more_rows = await GetEntriesForFiles(fullpaths, current_root);

                        // The recursion returns null for a subtree that holds no files, hence the
                        // empty-list fallback.
                        foreach (CVideoFileEntry row in more_rows ?? new List<CVideoFileEntry>())
                        {
                            row_list.Add(row);
                        }
                    }
                }
                else
                {
                    CVideoFileEntry row_entry = await GetEntryFromPath(file);
                    row_entry.ServerPath = top_root;
                    row_list.Add(row_entry);
                }
            }
            // Callers treat null as nothing to drop.
            if (row_list.Count == 0)
            {
                row_list = null;
            }
            return row_list;
        }

        //  True when at least one entry in the drop paths is not a folder
        //  or is a folder that contains at least one file.
        //
        private static bool AnyFileInDrop(string[] paths)
        {
            // Stops at the first plain file or non-empty folder. A drop made only of empty folders
            // returns false, and OnShellDrop then ignores it.
            foreach (string path in paths)
            {
                if (!FileUtilities.IsFolder(path))
                    return true;

                if (FolderContainsAnyFile(path))
                    return true;
            }
            return false;
        }

        //  True when the folder path is the dragged folder itself or sits
        //  beneath one of the dragged folders on disk.
        //
        private static bool IsPartOfDrag(string folder, List<string> dragged_folders)
        {
            foreach (string dragged in dragged_folders)
            {
                if (string.Equals(folder, dragged, StringComparison.OrdinalIgnoreCase))
                    return true;

                // The appended backslash keeps sibling names from matching: D:\Show2 is not under
                // D:\Show, but D:\Show\S1 is.
                if (folder.StartsWith(dragged + "\\", StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        //  True when the folder or any folder beneath it contains a file.
        //
        private static bool FolderContainsAnyFile(string folder)
        {
            // Depth-first search that returns at the first file found. Each recursion has its own
            // try, so an unreadable subfolder counts as empty while its siblings are still
            // searched.
            try
            {
                DirectoryInfo root = new DirectoryInfo(folder);
                if (root.GetFiles().Length > 0)
                    return true;

                foreach (DirectoryInfo child in root.GetDirectories())
                {
                    if (FolderContainsAnyFile(child.FullName))
                        return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Stops playback if the current video is among the dropped entries, then hands the entries
        /// to MoveDroppedItems. A null list does nothing, and any exception is logged and ends the
        /// drop.
        /// </summary>
        private async Task DragDropVideoList(List<CVideoFileEntry> row_list, String target_folder, List<string> dragged_folders)
        {
            try
            {
                if (row_list != null)
                {
                    // if one of the videos is active then first close off the player.
                    // There seem to be occasional problems if you don't do this.
                    if (MainWindow.m_MainWindow?.video_player != null)
                    {
                        CWpfVideoPlayer player = MainWindow.m_MainWindow.video_player.GetWpfPlayer();
                        if (player != null)
                        {
                            // This check compares catalog IDs. MoveDroppedItems later checks again
                            // by path against every queued source, including companion files.
                            long cuurentID = player.GetCurrentVideoID();
                            foreach (CVideoFileEntry entry in row_list)
                            {
                                if (entry.ID == cuurentID)
                                {
                                    MainWindow.m_MainWindow.video_player.SetNoVideo();
                                    break;
                                }
                            }
                        }
                    }

                    await MoveDroppedItems(target_folder, row_list, dragged_folders);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Drop failed : " + ex.Message);
            }
        }
        #region Load and Save Settings

        //  Sets view options
        //
        public void LoadSettings(ApplicationSettings settings)
        {
            // Applies the view style, thumbnail size, context-menu option and saved folder column
            // width. The stored view-style integer is cast straight to the shell's ViewState enum.
            // An exception stops the remaining options from being applied.
            try
            {
                m_ApplicationSettings = settings;
                this.shell_list.ViewState = (Jam.Shell.ViewState)settings.FileViewStyle;

                this.shell_list.ThumbnailSize = settings.FileViewThumbSize;
                this.shell_list.ShowContextMenu = m_ApplicationSettings.AllowFileRightClick;

                this.folder_column.Width = new GridLength(settings.FolderViewWidth);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error reading setting. Perhaps some manual editing of the xml? " + e.Message);
            }
        }

        // Reads options
        //
        public void SaveSettings(ref ApplicationSettings settings)
        {
            // Does nothing after Shutdown, when the controls are null. Otherwise it stores the
            // tree's folder, the view style as an int (the reverse of the cast in LoadSettings)
            // and the current folder column width.
            if (shell_tree != null)
            {

                String path = shell_tree.SelectedPath;
                settings.FileViewCurrentFolder = path;

                settings.FileViewStyle = (int)this.shell_list.ViewState;
                settings.FolderViewWidth = folder_column.Width.Value;
            }
        }
        #endregion

        /// <summary>
        /// Builds the complete list of move operations and folders to create before anything is
        /// moved. A single operation runs directly; two or more go through DropMoveFileDlg. After
        /// success the main window is refreshed and the dragged folders are deleted deepest first
        /// if they are empty. An exception ends with an error dialog.
        /// </summary>
        async Task MoveDroppedItems(String target_folder, List<CVideoFileEntry> video_entry_list, List<string> dragged_folders)
        {
            // Local list of every pending move. For each entry, the video's own operation is added
            // last, after any companion and folder files.
            List<CFileMoveOperation> m_FilesToBeMoved = new List<CFileMoveOperation>();
            try
            {
                String file_error_msg = "";
                bool move_succeeded = false;
                List<string> folders_to_create = new List<string>();
                // Source folders of the selected videos.
                List<string> all_source_folders = new List<string>();

                // target_folder is reset to the drop folder for each entry, because the loop
                // appends ServerPath and title folders to it.
                String org_target_folder = target_folder;
                try
                {
                    foreach (CVideoFileEntry video_entry in video_entry_list)
                    {
                        target_folder = org_target_folder;
                        if (video_entry.ServerPath != "")
                        {
                            // ServerPath recreates the dragged folder structure. Dropping D:\A
                            // onto E:\Lib sends A\B\y.mp4 to E:\Lib\A\B, and that folder is queued
                            // for creation once.
                            target_folder = target_folder + "\\" + video_entry.ServerPath;
                            if (!folders_to_create.Contains(target_folder))
                            {
                                folders_to_create.Add(target_folder);
                            }
                        }

                        long video_id = video_entry.ID;

                        // The catalog may hold the cloud form of the path, so it is converted to
                        // the local form before it is split.
                        String video_file_path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(video_entry.FilePath, false);

                        // The split is at the last backslash, and video_file_name keeps that
                        // backslash (for example \clip.mp4). Destinations are therefore built by
                        // plain concatenation with a folder path that has no trailing backslash.
                        int sepIndex = video_file_path.LastIndexOf('\\');
                        String source_folder = video_file_path.Substring(0, sepIndex);
                        if (!all_source_folders.Contains(source_folder, StringComparer.OrdinalIgnoreCase))
                        {
                            all_source_folders.Add(source_folder);
                        }
                        String video_file_name = video_file_path.Substring(sepIndex);

                        // Name of the target's last folder: E:\Lib\Clip gives Clip. It is compared
                        // with the video title below, so a folder already named after the video is
                        // not nested again.
                        int fIndex = target_folder.LastIndexOf('\\');
                        String last_folder = target_folder.Substring(fIndex + 1);

                        if (m_ApplicationSettings.MoveCreateFolder)
                        {
                            // see if the root folder aleady is the same name as the index
                            // name. If not, create a new folder in the path, add the
                            // operation to create the folder before file move
                            //
                            String suggested_folder = video_entry.Title;
                            // Example: when the title is Clip, moving Clip.mp4 to E:\Lib queues a
                            // new folder E:\Lib\Clip and sends the video there. Moving it to
                            // E:\Lib\Clip adds no further folder.
                            if (String.Compare(last_folder, suggested_folder, StringComparison.OrdinalIgnoreCase) != 0)
                            {
                                try
                                {
                                    if (!target_folder.EndsWith("\\"))
                                    {
                                        target_folder += "\\";
                                    }
                                    target_folder += suggested_folder;
                                    folders_to_create.Add(target_folder);
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("Failed to create sub directory for video" + ex.Message);
                                }
                            }
                        }


                        // if we are to move all fies in this video's folder the do that, otherwse move
                        // the associated companion files.
                        //
                        if (m_ApplicationSettings.MoveAllFiles)
                        {
                            // With MoveAllFiles on, the catalog's companion images are queued
                            // first. Then every source-folder file matching the companion pattern
                            // is queued; GetAllFiles skips sources that are already queued.
                            await GetCompanionFiles(video_id, source_folder, target_folder, m_FilesToBeMoved);
                            GetAllFiles(source_folder, target_folder, ref m_FilesToBeMoved);
                        }
                        String video_target_path = target_folder + video_file_name;
                        // If the computed destination is an existing folder, it is added to the
                        // create list and the source folder's matching files are queued into the
                        // target folder.
                        if (FileUtilities.IsFolder(video_target_path))
                        {
                            folders_to_create.Add(video_target_path);
                            GetAllFiles(source_folder, target_folder, ref m_FilesToBeMoved);
                        }

                        // if we did not add any subdirectories and this was a single video drop then
                        // remove the extra created folder
                        if (m_ApplicationSettings.MoveCreateFolder && m_FilesToBeMoved.Count == 0 && video_entry_list.Count == 1)
                        {
                            // For a single dropped video with nothing else queued, every queued
                            // folder is discarded and the video goes straight into the drop
                            // folder. The video's own operation is not in the list yet at this
                            // point.
                            folders_to_create.Clear();
                            video_target_path = org_target_folder + video_file_name;
                        }

                        // remeber the video move opertaion but delay doing it until were we have
                        // a complete list of companion files and folders to create
                        m_FilesToBeMoved.RemoveAll(BySource(video_file_path));
                        m_FilesToBeMoved.Add(new CFileMoveOperation((int)video_entry.ID, video_file_path, video_target_path, false));
                    }

                    // release all companion image files....
                    if (CompanionImages.m_Instance != null)
                    {
                        // Both companion windows are unloaded before any file moves, and both are
                        // rebuilt after the move below.
                        CompanionImages.m_Instance.UnloadAllImages();
                    }

                    // release all companion image files....
                    if (CompanionImageBrowser.m_Instance != null)
                    {
                        CompanionImageBrowser.m_Instance.UnloadAllImages();
                    }

                    bool wasActive = false;
                    //
                    //  If the player has one of the moved files open, stop the player first
                    //  so the file can be moved.
                    if (MainWindow.m_MainWindow?.video_player != null)
                    {

                        CWpfVideoPlayer player = MainWindow.m_MainWindow.video_player.GetWpfPlayer();
                        if (player != null)
                        {
                            String opened_video = player.GetCurrentVideo();
                            if (!String.IsNullOrEmpty(opened_video))
                            {
                                // Compared by exact path string against every queued source, which
                                // covers the video itself and its companion files.
                                foreach (CFileMoveOperation moveOp in m_FilesToBeMoved)
                                {
                                    if (moveOp.Source == opened_video)
                                    {
                                        MainWindow.m_MainWindow.video_player.SetNoVideo();
                                        wasActive = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (wasActive)
                    {
                        // Awaiting an empty action at ApplicationIdle lets the dispatcher finish
                        // the work queued by SetNoVideo before any file is moved.
                        await Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => { }));
                    }

                    // Create the dialog and assign the owner to ensure that dialog
                    // appears on the application display and bullt the folder list
                    // of create folder requests
                    //

                    DropMoveFileDlg dlg = new DropMoveFileDlg(m_VideoCatalog, m_ApplicationSettings.AutoTag, m_ApplicationSettings.MoveAllFiles, m_FilesToBeMoved, folders_to_create);
                    // The dialog gets the operation and folder lists, the auto-tag and move-all
                    // settings, and the main window as owner, so it appears over the application.
                    dlg.Owner = MainWindow.m_MainWindow;

                    // ret_val stays true when nothing is queued, so an empty list counts as
                    // success.
                    bool? ret_val = true;
                    // A single operation skips the dialog: a notification shows the destination,
                    // the folders are created, and the result of MoveFilesAsync becomes ret_val.
                    // Two or more operations go through the modal dialog, whose result can also be
                    // null. Only false counts as failure.
                    if (m_FilesToBeMoved.Count == 1)
                    {
                        new NotificationWindow(string.Format(Application.Current.TryFindResource("Status_MovingTo") as string ?? "Moving to {0}", m_FilesToBeMoved[0].Destination)).Show();
                        dlg.CreateFolders();
                        bool b = await dlg.MoveFilesAsync();
                        ret_val = b;
                    }
                    else if (m_FilesToBeMoved.Count > 1)
                    {
                        ret_val = dlg.ShowDialog();
                    }

                    // after the move we need to update the companion image browser. Because
                    // so many operations are possible we just rebuild the window from scxrats
                    // which will udpate the cntents.
                    //
                    if (CompanionImages.m_Instance != null)
                    {
                        await CompanionImages.m_Instance.UpdateImageWindow();
                    }

                    // after the move we need to update the companion image browser. Because
                    // so many operations are possible we just rebuild the window from scxrats
                    // which will udpate the cntents.
                    //
                    if (CompanionImageBrowser.m_Instance != null)
                    {
                        await CompanionImageBrowser.m_Instance.UpdateImageWindow();
                    }

                    // On failure only a notification is shown and the method returns. The error
                    // dialog below is reached only through the exception path.
                    if (ret_val == false)
                    {
                        new NotificationWindow(Application.Current.TryFindResource("Notification_FailedMoveFiles") as string ?? "Failed to move files").Show();
                        return;
                    }
                    else
                    {
                        move_succeeded = true;
                        // Refreshes the main window's data and details views so they show the
                        // moved paths.
                        MainWindow.m_MainWindow.UpdateDataView();
                        await MainWindow.m_MainWindow.UpdateDetailsView(true, true);
                        if (m_ApplicationSettings.AutoTag != "" && m_ApplicationSettings.HideAutoTagged)
                        {
                            new NotificationWindow("Autotagged videos (" + m_ApplicationSettings.AutoTag + ") will be hidden.").Show();
                        }

                        // remove the dragged folders and the source folders that sit inside them,
                        // deepest first; folders still holding files fail to delete and stay
                        List<string> source_folders_to_delete = new List<string>(dragged_folders);
                        // Source folders inside a dragged folder are added once, compared ignoring
                        // case. Folders outside the drag are never deleted.
                        foreach (string source_folder in all_source_folders)
                        {
                            if (IsPartOfDrag(source_folder, dragged_folders)
                                && !source_folders_to_delete.Contains(source_folder, StringComparer.OrdinalIgnoreCase))
                            {
                                source_folders_to_delete.Add(source_folder);
                            }
                        }

                        // Longest path first puts children before parents: D:\A\B is tried before
                        // D:\A, so A can be empty by the time its turn comes. Directory.Delete
                        // without recursion fails on any folder that still holds something, and
                        // that failure is logged and the folder kept.
                        foreach (string folder in source_folders_to_delete.OrderByDescending(f => f.Length))
                        {
                            try
                            {
                                Directory.Delete(folder);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Failed to remove folder:" + ex.Message);
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Any exception while the moves are built or run lands here. Its message is
                    // kept for the dialog below.
                    move_succeeded = false;
                    file_error_msg = ex.Message;
                    Console.WriteLine("Failed to move file to " + target_folder);
                }
                if (move_succeeded == false)
                {
                    // Shown only after an exception above, because the ret_val false path has
                    // already returned.
                    FvcDialog dlg = new FvcDialog(Application.Current.TryFindResource("Dialog_FailedMoveVideo_Title") as string ?? "Failed to move video file", file_error_msg);
                    dlg.Owner = MainWindow.m_MainWindow;
                    dlg.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        //  Find the companion images to move
        //
        async Task GetCompanionFiles(long video_id, String source_folder, string target_folder, List<CFileMoveOperation> m_FileToBeMoved)
        {
            // Fetches the video's companion images from the catalog and queues each one to
            // target_folder under the same file name. As with the video, the name keeps its
            // leading backslash.
            Collection<ZalnoNia.RemoteCatalogService.VideoCompanionImage> companions = new Collection<ZalnoNia.RemoteCatalogService.VideoCompanionImage>(await m_VideoCatalog.GetVideoCompanionImagesAsync(video_id));
            foreach (ZalnoNia.RemoteCatalogService.VideoCompanionImage companion in companions)
            {
                int sepIndex = companion.Path.LastIndexOf('\\');
                String image_file_name = companion.Path.Substring(sepIndex);

                // remeber the move opertaion but delay doing it until were we have
                // a complete list of companion files and folders to create
                m_FileToBeMoved.Add(new CFileMoveOperation(-1, companion.Path, target_folder + image_file_name, true));
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on an operation's source path. It is used to skip and to
        /// replace queued moves.
        /// </summary>
        private static Predicate<CFileMoveOperation> BySource(String filename)

        {
            return new Predicate<CFileMoveOperation>(
                delegate (CFileMoveOperation op)
                {
                    return op.Source == filename;
                });
        }

        /// <summary>
        /// Queues each top-level file in source_folder that matches the CompanionFilePattern
        /// setting, keeping the part of its path after source_folder. D:\A\clip.srt moved to E:\Lib
        /// becomes E:\Lib\clip.srt. Files already queued with the same source are skipped.
        /// Exceptions from Directory.GetFiles other than the two caught here reach
        /// MoveDroppedItems' catch.
        /// </summary>
        void GetAllFiles(String source_folder, string target_folder, ref List<CFileMoveOperation> m_FileToBeMoved)
        {
            String[] subfiles = null;
            // Look for companion files with mathcing pattern
            try
            {
                subfiles = Directory.GetFiles(source_folder, m_ApplicationSettings.CompanionFilePattern, SearchOption.TopDirectoryOnly);
            }
            catch (UnauthorizedAccessException e)
            {
                Console.WriteLine(e.Message.ToString());
            }
            catch (System.IO.DirectoryNotFoundException e)
            {
                Console.WriteLine(e.Message);
            }

            if (subfiles != null)
            {
                // An exception while queueing shows a dialog. Entries queued before it stay in the
                // list.
                try
                {
                    // for each file add it to the lis and update the destination path
                    foreach (string file_path in subfiles)
                    {
                        CFileMoveOperation operation = new CFileMoveOperation(-1, file_path, target_folder + file_path.Substring(source_folder.Length), true);

                        if (!m_FileToBeMoved.Exists(BySource(file_path)))
                        {
                            m_FileToBeMoved.Add(operation);
                        }
                    }
                }

                catch (System.IO.IOException ex)
                {
                    // just carry, this is a best efforts anyway.
                    FvcDialog dlg = new FvcDialog(Application.Current.TryFindResource("Dialog_FailedMoveCompanion_Title") as string ?? "Failed to move companion files with video",
                    string.Format(Application.Current.TryFindResource("Dialog_FailedMoveCompanion_Message") as string ?? "More files than the video file are being moved because you selected to move all files in the video folder\n{0}", ex.Message));
                    dlg.Owner = MainWindow.m_MainWindow;
                    dlg.ShowDialog();
                }
                catch (System.Exception ex)
                {
                    // just carry on, this is a best efforts anyway.
                    FvcDialog dlg = new FvcDialog(Application.Current.TryFindResource("Dialog_FailedMoveCompanion_Title") as string ?? "Failed to move companion files with video",
                    string.Format(Application.Current.TryFindResource("Dialog_FailedMoveCompanion_Message") as string ?? "More files than the video file are being moved because you selected to move all files in the video folder\n{0}", ex.Message));
                    dlg.Owner = MainWindow.m_MainWindow;
                    dlg.ShowDialog();
                }
            }
        }

        //  UI Action to move up one folder
        //
        void OnParentFolder(object sender, RoutedEventArgs e)
        {
            try
            {
                // GoUp moves the list one folder up. Failures are only logged.
                this.shell_list.GoUp();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Removes the catalog records of a deleted file under both its local and cloud path.
        /// Images are removed as companion files and videos as video files; other file types leave
        /// the catalog unchanged. The file on disk is not touched here.
        /// </summary>
        private async Task DeleteFile(String file_path)
        {
            if (FileUtilities.IsImageFile(file_path))
            {
                await m_VideoCatalog.DeleteImageCompanionFileAsync(file_path);
                String cloud_path = CloudStorage.m_GlobalCloudStorage.ConvertToCloudPath(file_path);
                await m_VideoCatalog.DeleteImageCompanionFileAsync(cloud_path);
            }
            else if (FileUtilities.IsVideoFile(file_path))
            {
                await m_VideoCatalog.DeleteVideoFileAsync(file_path);
                String cloud_path = CloudStorage.m_GlobalCloudStorage.ConvertToCloudPath(file_path);
                await m_VideoCatalog.DeleteVideoFileAsync(cloud_path);
            }
        }

        /// <summary>
        /// Lower-cases the path, moves the address box and tree to its folder, selects the matching
        /// list item, and stores the same shared current file and folder as SetSelectedVideo. The
        /// path needs a backslash: c:\videos\clip.mp4 gives folder c:\videos.
        /// </summary>
        public void ShowFolder(string path)
        {
            path = path.ToLower();

            // split the path in two: all but the file last name is the folder path
            // last bit is the file to select in that folder.
            //
            int index = path.LastIndexOf('\\');
            string folder = path.Substring(0, index);
            string file = path.Substring(index + 1);

            shell_address.SelectedPath = folder;
            shell_tree.SelectedPath = folder;

            m_CurrentVideoFile = path;
            m_CurrentVideoFolder = folder;

            // select the video in the list
            foreach (ShellListItem item in shell_list.Items)
            {
                if (String.Compare(item.FullPath, m_CurrentVideoFile, true) == 0)
                {
                    item.Selected = true;
                }
                else
                {
                    item.Selected = false;
                }
            }
        }

        /// <summary>
        /// Intercepts drops on the tree or the list. Data in the app's own
        /// List&lt;CVideoFileEntry&gt; format is used as it is; an Explorer file-drop list is
        /// expanded through GetEntriesForFiles. The shell's own drop is switched off, so the move
        /// goes through MoveDroppedItems and the catalog.
        /// </summary>
        private async void OnShellDrop(object? sender, BeforeShellDropEventArgs e)
        {
            try
            {
                List<CVideoFileEntry> row_list = null;
                try
                {
                    // if data contains our own data format then just use that
                    row_list = e.DataObject.GetData("List<CVideoFileEntry>") as List<CVideoFileEntry>;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Custom drag format unavailable, using file drop list: " + ex.Message);
                }

                string[] paths = null;
                if (row_list == null)
                {
                    // Otherwise it was likely a drag from the Explorer,
                    // so use the file drop list.
                    paths = e.DataObject.GetData(System.Windows.Forms.DataFormats.FileDrop) as string[];
                    // A drop with no file anywhere, such as only empty folders, returns before
                    // ExecuteShellDrop is cleared.
                    if (paths == null || !AnyFileInDrop(paths))
                    {
                        return; // No file in the drop; nothing to move
                    }
                }

                e.ExecuteShellDrop = false;

                // The target defaults to the tree's current folder. When the event names a target
                // item, that item's path is used instead.
                string target_folder = shell_tree.SelectedPath;
                // if we dropped on the list then do the drop in the sub folder pointed at
                if (e.Target != null)
                {
                    target_folder = e.Target.FullPath;
                }

                // remember every folder dragged so the delete covers the whole subtree, not
                // just folders that happened to contain videos or other files
                List<string> dragged_folders = new List<string>();
                if (paths != null)
                {
                    foreach (string path in paths)
                    {
                        if (FileUtilities.IsFolder(path))
                        {
                            // Trailing backslashes are trimmed so that IsPartOfDrag's prefix test
                            // (dragged folder plus backslash) and the later delete step see
                            // uniform paths. For drops in the app's own format, paths stays null
                            // and no folders are deleted after the move.
                            dragged_folders.Add(path.TrimEnd('\\'));
                        }
                    }
                }

                //
                //  we have no row list so we need to build one from the paths
                //
                if (row_list == null)
                {
                    row_list = await GetEntriesForFiles(paths, "");
                }

                // GetEntriesForFiles returns null when no files were found, which ends the drop
                // here.
                if (row_list != null) await DragDropVideoList(row_list, target_folder, dragged_folders);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Handles the list's Delete and Rename verbs, and cancels both when the main window does
        /// not allow editing. Delete can ask for confirmation, lets the shell delete the files,
        /// then removes their catalog records. Rename is done here through RenameVideoDlg so the
        /// catalog path can be updated as well. In each branch the flags on e are set before the
        /// first await, because this async void handler returns control to the shell at that point.
        /// </summary>
        private async void OnShellListBeforeCommand(object sender, BeforeShellCommandEventArgs e)
        {
            // switch on available commands.
            if (e.Verb == Jam.Shell.ShellCommand.Delete)
            {
                if (!MainWindow.m_MainWindow.CanEdit())
                {
                    e.ExecuteShellCommand = false;
                    e.Cancel = true;
                    return;
                }

                if (m_ApplicationSettings.FileAskBeforeDelete)
                {
                    string title_q = Application.Current.TryFindResource("Dialog_AreYouSure_Title") as string ?? "Are you sure?";
                    string message = Application.Current.TryFindResource("Dialog_ConfirmDeleteFiles_Message") as string ?? "Are you sure you want to delete the file(s)?";
                    FvcYesNoDialog dlg = new FvcYesNoDialog(title_q, message);

                    dlg.ShowDialog();
                    if (dlg.m_WasYes == false)
                    {
                        e.ExecuteShellCommand = false;
                        e.Cancel = true;
                        return;
                    }
                }
                List<string> deletedFilePaths = new List<string>();

                // Playback is stopped for each selected item and its path collected. Catalog
                // records are removed only after ExecuteShellCommand has been set.
                foreach (ShellListItem item in shell_list.SelectedItems)
                {
                    try
                    {
                        String file_path = item.FullPath;

                        if (MainWindow.m_MainWindow?.video_player != null)
                        {
                            MainWindow.m_MainWindow.video_player.SetNoVideo();
                        }
                        deletedFilePaths.Add(file_path);
                    }
                    catch (Exception ex)
                    {
                        String dialog_title = Application.Current.TryFindResource("Dialog_FailedDelete_Title") as string ?? "Failed to delete";
                        MessageBox.Show(ex.Message, dialog_title, MessageBoxButton.OK, MessageBoxImage.Error);
                        Console.WriteLine(ex.Message);
                    }
                }

                // The shell then performs the actual delete of the selected items.
                e.ExecuteShellCommand = true;
                if (deletedFilePaths.Count > 0)
                {
                    foreach (string filePath in deletedFilePaths)
                    {
                        await DeleteFile(filePath);
                    }

                    // Selection handling is off while the main window refreshes, so selection
                    // changes during the refresh are ignored.
                    m_SelectionEnabled = false;

                    MainWindow.m_MainWindow.UpdateDataView();
                    await MainWindow.m_MainWindow.UpdateDetailsView(true, true);
                    m_SelectionEnabled = true;
                }
            }
            else if (e.Verb == Jam.Shell.ShellCommand.Rename)
            {
                if (!MainWindow.m_MainWindow.CanEdit())
                {
                    e.ExecuteShellCommand = false;
                    e.Cancel = true;
                    return;
                }

                String? file_path = null;
                // When several items are selected, the last one is the one renamed.
                foreach (ShellListItem item in shell_list.SelectedItems)
                {
                    file_path = item.FullPath;
                }
                if (file_path == null)
                {
                    return;
                }

                // ignore command for folders
                if (FileUtilities.IsFolder(file_path))
                {
                    // Folders return before the command is cancelled, so a folder rename is left
                    // to the shell.
                    return;
                }
                // Cancelled before the first await, so the shell does not also start its own
                // rename.
                e.ExecuteShellCommand = false;
                e.Cancel = true;

                string source_path = file_path;
                long videoID = await GetVideoID(file_path);

                VideoFileEntry video_entry = null;
                if (videoID >= 0)
                {
                    video_entry = await m_VideoCatalog.GetVideoFileEntryAsync(videoID);
                }
                // index points just past the last backslash, so folder keeps its trailing
                // backslash: D:\A\clip.mp4 gives folder D:\A\ and name clip.mp4.
                int index = file_path.LastIndexOf('\\') + 1;
                string file_name = file_path.Substring(index);
                string folder = file_path.Substring(0, index);

                RenameVideoDlg dlg = new RenameVideoDlg(folder, file_name);
                dlg.Owner = MainWindow.m_MainWindow;
                dlg.ShowDialog();

                // A blank or unchanged name does nothing.
                if (!String.IsNullOrWhiteSpace(dlg.m_Filename) && file_name != dlg.m_Filename)
                {
                    try
                    {
                        string target_path = folder + dlg.m_Filename;

                        // The file is moved to the local form of the target, while the catalog
                        // receives the cloud form, one of the two forms GetVideoID searches.
                        string full_target_path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(target_path, false);
                        File.Move(source_path, full_target_path);
                        if (video_entry != null)
                        {
                            // Also update tat the the video catalog is correct
                            target_path = CloudStorage.m_GlobalCloudStorage.ConvertToCloudPath(target_path);
                            await m_VideoCatalog.SetVideoPropertyAsync(video_entry.ID, "FilePath", target_path);
                        }

                        // if the file is in the main file view then update the main file view so you see what's sohwing
                        // in this view

                        MainWindow.m_MainWindow.UpdateDataView();
                        await MainWindow.m_MainWindow.UpdateDetailsView(true, true);

                        // Refreshes the list so the new name appears.
                        shell_list.Refresh();

                    }
                    catch (Exception ex)
                    {
                        String dialog_title = Application.Current.TryFindResource("Dialog_FailedRename_Title") as string ?? "Failed to rename";
                        MessageBox.Show(ex.Message, dialog_title);
                    }
                }
            }
        }
        /// <summary>
        /// Offers the Move effect for the app's own entry format or an Explorer file list, and no
        /// effect for anything else. These are the two formats OnShellDrop reads.
        /// </summary>
        private void OnShellDragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            e.Effect = System.Windows.Forms.DragDropEffects.None;

            // if data contains our own video track data format then show our drop icon
            if (e.Data.GetDataPresent("List<CVideoFileEntry>"))
            {
                e.Effect = System.Windows.Forms.DragDropEffects.Move;
                return;
            }
            // Otherwise then it was likely a drag from the Explorer via the organizer.
            //
            if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop))
            {
                e.Effect = System.Windows.Forms.DragDropEffects.Move; return;
            }
        }

        /// <summary>
        /// Same logic as Shell_list_SelectedIndexChanged, driven by WPF selection arguments
        /// instead. Added items start UpdateAndSelect; a change with none added schedules the
        /// delayed empty-selection check.
        /// </summary>
        private async void OnListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Hide this button only if we are at te root
            if (String.IsNullOrEmpty(shell_address.SelectedPath))
            {
                this.search_folder.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.search_folder.Visibility = Visibility.Visible;
            }

            if (m_SelectionEnabled)
            {
                if (e.AddedItems != null && e.AddedItems.Count >= 1)
                {
                    await Dispatcher.InvokeAsync(async () => { await UpdateAndSelect(); }, DispatcherPriority.Background);
                }
                else
                {
                    Task task = Task.Run(() => ClearSelection());
                }
            }
        }

        /// <summary>
        /// Sleeps 200 ms on the pool thread, then runs UpdateIfNoSelection back on the dispatcher,
        /// because it reads the list and sets status controls.
        /// </summary>
        private async Task ClearSelection()
        {
            Thread.Sleep(200);
            await Dispatcher.InvokeAsync(async () => { await UpdateIfNoSelection(); });
        }
        /// <summary>
        /// Refreshes the status bar only if the list is still empty after the delay.
        /// </summary>
        private async Task UpdateIfNoSelection()
        {
            int selecte_count = shell_list.SelectedFiles.Count;
            if (selecte_count == 0)
            {
                await UpdateSelectionInfo();
            }
        }

        /// <summary>
        /// Runs one selection pass at a time: a call made during a running pass only sets
        /// m_RequiresOneMoreUpdate and returns, and the running pass loops again. For one selected
        /// video it selects the catalog row in the main window (even outside the current filter)
        /// or, if the video is not catalogued, can auto-play it. For one image it hands the path to
        /// the main window on a pool thread.
        /// </summary>
        private async Task UpdateAndSelect()
        {
            if (m_IsInUpdateAndSelect == true)
            {
                m_RequiresOneMoreUpdate = true;
                return;
            }
            m_IsInUpdateAndSelect = true;
            do
            {
                // Cleared at the start of each pass. A selection change during any await below
                // sets it again and forces another pass.
                m_RequiresOneMoreUpdate = false;

                if (m_VideoCatalog != null)
                {
                    if (shell_list.SelectedFiles.Count == 1)
                    {
                        string file = shell_list.SelectedFiles[0];
                        if (FileUtilities.IsVideoFile(file))
                        {
                            // The full path is the tree's folder, a backslash and the selected
                            // name: D:\Videos and clip.mp4 give D:\Videos\clip.mp4.
                            string file_path = shell_tree.SelectedPath + "\\" + file;
                            //
                            //  If this is a video file in the catalog, then select the associated
                            //  row in the main window
                            //
                            long videoID = await GetVideoID(file_path);
                            if (videoID >= 0)
                            {
                                //
                                //  If you can't select the video because it is not in the current filter then
                                //  update the giga view tempoararily
                                //
                                bool wasValidID = await MainWindow.m_MainWindow.SelectVideoID(videoID, false);
                                // false means the row could not be selected under the current
                                // filter, and the second call selects it anyway.
                                if (!wasValidID)
                                {
                                    await MainWindow.m_MainWindow.UpdateSelectionEvenIfNotInFilter(videoID);
                                }
                            }
                            else
                            {
                                // not in the catalog: play it if the auto play setting is on
                                if (m_ApplicationSettings.FileViewAutoPlay)
                                {
                                    MainWindow.m_MainWindow.SetVideoPathToPlayer(file_path);
                                    MainWindow.m_MainWindow.GetVideoPlayer().PlayMovie();
                                }
                            }
                        }
                        else if (FileUtilities.IsImageFile(file))
                        {
                            String file_path = shell_tree.SelectedPath + "\\" + file;

                            // this can take a long time on large datasets so do it async
                            // to allow the UI event to clear.
                            await Task.Run(() => MainWindow.m_MainWindow.SetSelectedImageFile(file_path));
                        }
                    }
                }
                // The status refresh and the flag reset are skipped when another change arrived,
                // since the next pass redoes them. The flag is checked twice because
                // UpdateSelectionInfo awaits, and a change can arrive during it.
                if (m_RequiresOneMoreUpdate == false)
                {
                    await UpdateSelectionInfo();
                }
                if (m_RequiresOneMoreUpdate == false)
                {
                    // Cleared only on the final pass, so a call made during an earlier pass is
                    // still absorbed by this loop.
                    m_IsInUpdateAndSelect = false;
                }
            }
            while (m_RequiresOneMoreUpdate);
        }

        /// <summary>
        /// Shows in the status bar whether the selected file can be added, selected or played.
        /// If multiple files are selected then shows which of them can be added or selected.
        /// </summary> 
        private async Task UpdateSelectionInfo()
        {
            // by default but all on the status bar as collpased - they'll get exposed if needed.
            this.status_select_companions_video.Visibility = Visibility.Collapsed;
            this.status_select_marked_videos.Visibility = Visibility.Collapsed;
            this.status_add_image.Visibility = Visibility.Collapsed;
            this.status_add_video.Visibility = Visibility.Collapsed;
            this.status_add_folder.Visibility = Visibility.Collapsed;
            this.status_play_video.Visibility = Visibility.Collapsed;
            this.status_play_audio.Visibility = Visibility.Collapsed;

            // display the correct status button. If there is only one file in the current
            // file list then decide what to do with the one file: add it, select in the main window or play it.
            // if there are multiple selected then don't offer to play the files!
            if (shell_list.SelectedFiles.Count == 1)
            {
                // The selected name is joined to the tree's folder for catalog lookups, as
                // everywhere else in this class.
                string path = shell_list.SelectedFiles[0];
                if (FileUtilities.IsVideoFile(path))
                {
                    if (m_VideoCatalog != null)
                    {
                        string file_path = shell_tree.SelectedPath + "\\" + path;
                        // A catalogued video offers no extra button; an uncatalogued one offers
                        // both add and play.
                        if (await IsVideoInCatalog(file_path))
                        {
                            this.status_info.Text = path + " video is in catalog";
                            this.status_add_video.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            this.status_info.Text = path + " video is Not in catalog ";
                            this.status_add_video.Visibility = Visibility.Visible;
                            this.status_play_video.Visibility = Visibility.Visible;
                        }
                    }
                }
                else if (FileUtilities.IsImageFile(path))
                {
                    this.status_add_video.Visibility = Visibility.Collapsed;
                    if (m_VideoCatalog != null)
                    {
                        String file_path = shell_tree.SelectedPath + "\\" + path;
                        // A non-negative ID means the image is already a companion of that video.
                        // The ID is remembered for OnSelectVideo.
                        long companionVideoID = await m_VideoCatalog.GetVideoFileIDForCompanionImageAsync(file_path);
                        if (companionVideoID < 0)
                        {
                            this.status_info.Text = path + " Image is not a companion image";
                            // Adding an unattached image is offered only when exactly one video is
                            // selected in the main window. A null list or several videos hide the
                            // button.
                            List<long> selected_videos = MainWindow.m_MainWindow.GetSelectedVideoIDs();
                            if (selected_videos == null)
                            {
                                this.status_add_image.Visibility = Visibility.Collapsed;
                            }
                            else if (selected_videos.Count == 1)
                            {
                                this.status_add_image.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                this.status_add_image.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            string company_format = Application.Current.TryFindResource("Status_CompanionImageForVideo") as string ?? "{0} Companion image for video: {1}";
                            this.status_info.Text = string.Format(company_format, path, companionVideoID);
                            m_CompanionParentVideoID = companionVideoID;
                            this.status_select_companions_video.Visibility = Visibility.Visible;
                            this.status_add_image.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                else if (FileUtilities.IsAudioFile(path))
                {
                    this.status_play_audio.Visibility = Visibility.Visible;
                }
                else
                {
                    // Other single files show add-folder only if the first selected item is a
                    // folder.
                    if (shell_list.SelectedItems[0].IsFolder)
                    {
                        this.status_add_folder.Visibility = Visibility.Visible;
                    }
                    this.status_info.Text = "";
                }
            }
            else if (shell_list.SelectedFiles.Count > 1)
            {
                this.status_info.Text = Application.Current.TryFindResource("Status_MultipleFilesSelected") as string ?? "Multiple files selected";
                this.status_add_video.Visibility = Visibility.Collapsed;
                this.status_add_image.Visibility = Visibility.Collapsed;
                this.status_add_folder.Visibility = Visibility.Collapsed;

                // In a multi-selection, each video shows select-marked, and add-video appears if
                // any video is uncatalogued. Images show add-image whenever the main window
                // returns a selection list, unlike the single-image case, which needs exactly one
                // video.
                List<long> selected_videos = MainWindow.m_MainWindow.GetSelectedVideoIDs();
                //
                //  If there are videos among the selected files, then show the select option
                //
                m_OrganizerSelectedVideoPaths.Clear();
                // The path list was cleared just above and is rebuilt here with full paths for
                // OnSelectMarkedVideos.
                foreach (ShellListItem item in shell_list.SelectedItems)
                {
                    string new_path = item.FullPath;
                    if (FileUtilities.IsVideoFile(new_path))
                    {
                        m_OrganizerSelectedVideoPaths.Add(new_path);

                        this.status_select_marked_videos.Visibility = Visibility.Visible;
                        if (!await IsVideoInCatalog(new_path))
                        {
                            this.status_add_video.Visibility = Visibility.Visible;
                        }
                    }
                    else if (FileUtilities.IsImageFile(new_path))
                    {
                        if (selected_videos != null)
                        {
                            this.status_add_image.Visibility = Visibility.Visible;
                        }
                    }
                    else if (item.IsFolder)
                    {
                        this.status_add_folder.Visibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                // No selection: the text is cleared; the other buttons were already collapsed at
                // the top.
                this.status_info.Text = "";
                this.status_add_video.Visibility = Visibility.Collapsed;
                this.status_add_image.Visibility = Visibility.Collapsed;
            }
        }

        //  keeps the folder column no wider than the control
        //
        private void OnGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // When the control becomes narrower than the folder column, the first column is
            // switched to a star size weighted by the new width.
            if (e.NewSize.Width < folder_column.Width.Value)
            {
                main_grid.ColumnDefinitions[0].Width = new GridLength(e.NewSize.Width, GridUnitType.Star);
            }
        }

        /// <summary>
        /// When the user presses the add video button.
        /// We check to see that the selected file is still there and if so
        /// we sent the add video catalog entry.
        /// </summary>
        ///
        private async void OnAddVideo(object sender, System.Windows.RoutedEventArgs e)
        {
            // Both add buttons share AddFiles, which handles the videos and images in the current
            // selection together.
            await AddFiles();
        }
        /// <summary>
        /// When the user presses the add image button.
        /// The selected images are added as companion images of the selected video.
        /// </summary>
        ///
        private async void OnAddImage(object sender, System.Windows.RoutedEventArgs e)
        {
            await AddFiles();
        }

        /// <summary>
        /// Sends each selected video, with its full path, to the main window's add service.
        /// Selected images are gathered and attached, without a cover, as companions of the single
        /// video selected in the main window. Nothing happens to the images when the companion
        /// window is not open or when not exactly one video is selected.
        /// </summary>
        private async Task AddFiles()
        {
            this.status_add_video.Visibility = Visibility.Collapsed;
            this.status_add_image.Visibility = Visibility.Collapsed;
            this.status_info.Text = "";

            List<String> companionImages = new List<string>();
            foreach (string file_name in shell_list.SelectedFiles)
            {
                if (FileUtilities.IsVideoFile(file_name))
                {
                    String full_path = shell_tree.SelectedPath + "\\" + file_name;
                    MainWindow.m_MainWindow.Service_AddVideoFile(full_path, file_name, "", "", true);
                    status_info.Text = Application.Current.TryFindResource("Status_Adding") as string ?? "Adding...";
                }
                else if (FileUtilities.IsImageFile(file_name))
                {
                    String full_path = shell_tree.SelectedPath + "\\" + file_name;
                    companionImages.Add(full_path);
                }
            }
            if (companionImages.Count > 0)
            {
                if (CompanionImages.m_Instance != null)
                {
                    List<long> selected_videos = MainWindow.m_MainWindow.GetSelectedVideoIDs();
                    if (selected_videos != null)
                    {
                        if (selected_videos.Count == 1)
                        {
                            long selected_video_id = selected_videos[0];
                            await CompanionImages.m_Instance.AddCompanionImages(selected_video_id, companionImages.ToArray(), CompanionImages.CoverType.NO_COVER);
                            await MainWindow.m_MainWindow.RefreshCompanionWindow();
                        }
                    }
                }
            }
        }

        private async void OnSelectVideo(object sender, RoutedEventArgs e)
        {
            // Selects the owner video found by UpdateSelectionInfo; the value is -1 if no
            // companion image has been seen yet.
            await MainWindow.m_MainWindow.SelectVideoID(m_CompanionParentVideoID, true);
        }

        /// <summary>
        /// Selects the marked videos of this view in the main window
        /// </summary>
        private async void OnSelectMarkedVideos(object sender, RoutedEventArgs e)
        {
            if (m_VideoCatalog == null)
            {
                return;
            }
            // Selection reactions stay off while IDs are looked up and the main window changes its
            // selection, so SetSelectedVideo and the list handlers ignore calls made meanwhile.
            m_SelectionEnabled = false;
            //
            //  Look up the catalog ids of the marked videos
            //

            List<long> videos_to_select = new List<long>();

            foreach (string file_name in m_OrganizerSelectedVideoPaths)
            {
                // Paths not found in the catalog under either form are skipped.
                long video_id = await GetVideoID(file_name);
                if (video_id >= 0)
                {
                    videos_to_select.Add(video_id);
                }
            }
            if (videos_to_select.Count > 0)
            {
                await MainWindow.m_MainWindow.SelectVideos(videos_to_select, false);
            }

            m_SelectionEnabled = true;
        }

        //  Selects the files to be shown in the display.
        //
        private void OnShellFileAddItem(object sender, AddItemEventArgs e)
        {
            // With FileViewHideFiles on, an item is shown only if it is a folder, video or image
            // and the show setting for that kind is on; everything else is hidden. Without
            // settings, or with the option off, every item is shown.
            if (m_ApplicationSettings != null && m_ApplicationSettings.FileViewHideFiles)
            {
                if (m_ApplicationSettings.FileViewShowFolders && e.Item.IsFolder)
                {
                    e.CanAdd = true;
                }
                else if (m_ApplicationSettings.FileViewShowVideos && FileUtilities.IsVideoFile(e.Item.FullPath))
                {
                    e.CanAdd = true;
                }
                else if (m_ApplicationSettings.FileViewShowImages && FileUtilities.IsImageFile(e.Item.FullPath))
                {
                    e.CanAdd = true;
                }
                else
                {
                    e.CanAdd = false;
                }
            }
            else
            {
                e.CanAdd = true;
            }
        }
        //  Adds all the selected folders in the current file list to the catalog
        //  for discovery.
        //
        private void OnAddFolder(object sender, RoutedEventArgs e)
        {
            // Only folder items in the selection are sent to the main window's add-folder service;
            // files are skipped.
            foreach (ShellListItem item in shell_list.SelectedItems)
            {
                if (item.IsFolder)
                {
                    string path = item.FullPath;
                    MainWindow.m_MainWindow.Service_AddFolder(path, true, true, /* no progress */ false);
                }
            }
        }

        private void OnPlayVideo(object sender, RoutedEventArgs e)
        {
            // Needs exactly one selected file; its full path comes from SelectedItems[0].
            if (shell_list.SelectedFiles.Count == 1)
            {
                string path = shell_list.SelectedItems[0].FullPath;
                MainWindow.m_MainWindow.SetVideoPathToPlayer(path);
                MainWindow.m_MainWindow.GetVideoPlayer().PlayMovie();
            }
        }

        /// Opens current folder in the main window for multivideo search
        //
        private async void OnSearchFolder(object sender, RoutedEventArgs e)
        {
            // The main window search gets the folder with a trailing backslash added.
            string folder_path = shell_address.SelectedPath;
            if (!String.IsNullOrEmpty(folder_path))
            {
                await MainWindow.m_MainWindow.SearchFolder(folder_path + "\\");
            }
        }
        //  User has changed path to folder, 
        //  if folder view open, reload list with videos.
        //
        private async void BeforeComboPathChange(object sender, PathChangeCancelEventArgs e)
        {
            // Reads the address box path at the moment of the event. It shows the search button
            // and, with FileViewAutoSearch on, starts a main-window search of that folder.
            string folder_path = shell_address.SelectedPath;

            // Hide reload folder button if there is no folder specified
            //
            if (String.IsNullOrEmpty(folder_path))
            {
                this.search_folder.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.search_folder.Visibility = Visibility.Visible;
                // if autosearch is set, we call search_folder
                if (m_ApplicationSettings != null && m_ApplicationSettings.FileViewAutoSearch)
                {
                    await MainWindow.m_MainWindow.SearchFolder(folder_path + "\\");
                }
            }
        }

        /// <summary>
        /// When mpv is already running, the file is loaded through its pipe. Otherwise a new mpv is
        /// started on a pool thread, because MpvPlayAudio blocks until mpv exits.
        /// </summary>
        private void OnPlayAudio(object sender, RoutedEventArgs e)
        {
            if (shell_list.SelectedFiles.Count == 1)
            {
                string full_path = shell_list.SelectedItems[0].FullPath;
                if (MpvIsRunning())
                {
                    MpvLoadAudio(full_path);
                }
                else
                {
                    Task.Run(() =>
                    {
                        MpvPlayAudio(full_path);
                    });
                }
                // This check applies only when mpv was already running, so no second MpvPlayAudio
                // starts here on the UI thread after the worker is started.
                if (MpvIsRunning() && !MpvIsPlaying(full_path))
                {
                    MpvPlayAudio(full_path);
                }
            }
        }

        // mpv tracking
        //
        bool m_IsMpvRunning = false;
        /// <summary>
        /// Path last started in or sent to mpv. MpvLoadAudio compares against it so the same file
        /// is not reloaded.
        /// </summary>
        String m_MpvIsPlaying = "";
        /// <summary>
        /// Process handle kept so CloseDown can ask mpv to close.
        /// </summary>
        Process m_MpvProcess;

        /// <summary>
        /// The client connects with the bare pipe name, while mpv's --input-ipc-server argument
        /// gets the name with the \\.\pipe\ prefix, the full Windows named-pipe path.
        /// </summary>
        static string pipePrefix = @"\\.\pipe\";
        static string mpvPipe = @"fvc-audio-mpv-pipe";

        //  See if mpv is already running and the pipe is established
        //
        public bool MpvIsRunning()
        {
            // MpvPlayAudio sets the flag when mpv starts and clears it when mpv exits or fails to
            // start. CloseDown also clears it.
            return m_IsMpvRunning;
        }

        //  See if mpv is already running with the given url in playback
        //
        public bool MpvIsPlaying(String url)
        {
            return m_IsMpvRunning && url == this.m_MpvIsPlaying;
        }

        //  Load another file in the open instance of mpv
        //
        public void MpvLoadAudio(string path)
        {
            // Skips a file that is already playing. Backslashes are doubled because mpv reads
            // escapes inside quoted command arguments: D:\a.mp3 is sent as loadfile "D:\\a.mp3".
            if (m_MpvIsPlaying != path)
            {
                m_MpvIsPlaying = path;
                String text = "loadfile \"" + path.Replace("\\", "\\\\") + "\"";
                SendToMpvPipe(text);
            }
        }

        //  Kill the mpv instance
        //
        public void CloseDown()
        {
            // Clears the running flag, asks mpv to close through CloseMainWindow (a close request
            // rather than a forced kill), and drops the handle.
            try
            {
                if (m_MpvProcess != null)
                {
                    this.m_IsMpvRunning = false;
                    if (this.m_MpvProcess != null)
                        m_MpvProcess.CloseMainWindow();
                    m_MpvProcess = null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        //  Send a message to the mpv instance
        //
        public void SendToMpvPipe(String text)
        {
            // Each message opens a new client connection to mpv's pipe, waits up to 1000 ms to
            // connect, writes one line and closes. Nothing is sent unless mpv is marked running,
            // and failures are only logged.
            if (m_IsMpvRunning)
            {
                try
                {
                    using var pipeClient = new NamedPipeClientStream(mpvPipe);
                    Int32 timeout = 1000;
                    pipeClient.Connect(timeout);

                    using var writer = new StreamWriter(pipeClient);
                    writer.WriteLine(text);
                    writer.Flush();
                    writer.Close();
                    pipeClient.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Plays the audio file in mpv. Should be running on a thread.
        /// </summary>
        public void MpvPlayAudio(String url)
        {
            // Starts mpv from the mpv folder under the application base directory. It passes the
            // quoted file, the on-screen controller option, pseudo-GUI mode and the IPC pipe, then
            // blocks in WaitForExit. The running and playing state are set while mpv runs, and the
            // running flag is cleared when it exits.
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = false;
            // the mpv should be in a sub directory as the player exe

            String root = "";
            try
            {
                root = AppDomain.CurrentDomain.BaseDirectory;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to get root: " + ex.Message);
            }

            startInfo.FileName = root + "\\mpv\\mpv.exe";
            startInfo.Arguments += "\"" + url + "\"";
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;

            startInfo.Arguments += " -osc -player-operation-mode pseudo-gui --input-ipc-server=" + pipePrefix + mpvPipe;

            try
            {
                // The using block disposes the process object once mpv exits. m_MpvProcess keeps
                // referring to it until CloseDown clears the field.
                using (Process? playerProcess = Process.Start(startInfo))
                {
                    this.m_IsMpvRunning = true;
                    this.m_MpvIsPlaying = url;
                    this.m_MpvProcess = playerProcess;
                    playerProcess.WaitForExit();
                    this.m_IsMpvRunning = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                this.m_IsMpvRunning = false;
                this.m_MpvIsPlaying = "";
            }
        }

        /// <summary>
        /// Checking auto-search at once searches the current folder, the same call
        /// BeforeComboPathChange makes on later path changes while the setting is on.
        /// </summary>
        private async void OnAutoSearchChecked(object sender, RoutedEventArgs e)
        {
            string folder_path = shell_address.SelectedPath;
            if (!String.IsNullOrEmpty(folder_path))
            {
                await MainWindow.m_MainWindow.SearchFolder(folder_path + "\\");
            }
        }
    }
}
