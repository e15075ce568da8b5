/*
 * Shows the companion images of the selected video in a WPF control. It has a crossfading
 * slideshow presenter, a thumbnail list and front and back cover panes, along with drag-and-drop,
 * context-menu and file actions. SetVideoDetails stores the catalog services and selection, then
 * calls RefreshAndRestart. That waits until the control is loaded and visible, then has
 * UpdateImageList load the covers, show the current image, bind the thumbnails and start a
 * DispatcherTimer whose ticks advance the slideshow through the selection object. Edits go to the
 * local catalog service, or are uploaded first when an upload service is set, and then ask the
 * main window to refresh. Busy flags stop overlapping updates and ticks, and stored row heights
 * let empty rows collapse and later come back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using AlphaFS = Alphaleonis.Win32.Filesystem;
using ZalnoNia.RemoteCatalogService;
using ZalnoNia.RemoteCatalogUploadService;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Linq;

namespace ZalnoNia
{
    public partial class CompanionImages : UserControl
    {
        /// <summary>
        /// Static, so every instance shares it; in this class it is only written, by
        /// SetLocalServerUse.
        /// </summary>
        static bool m_UseLocalServer = false;

        /// <summary>
        /// Tells AddCompanionImagesAsync whether the first added image should also become the front
        /// cover, the back cover, or neither.
        /// </summary>
        public enum CoverType
        {
            FRONT_COVER,
            BACK_COVER,
            NO_COVER
        }

        /// <summary>
        /// Set by each constructor call, so it refers to the most recently constructed instance.
        /// </summary>
        public static CompanionImages m_Instance = null;

        /// <summary>
        /// Null means no catalog is attached; the drag-enter, drag-over and drop handlers test this
        /// first and reject drops when it is null.
        /// </summary>
        private IVideoCatalogService m_VideoCatalog = null;
        /// <summary>
        /// When null, AddCompanionImagesAsync adds images straight from their local paths; when
        /// set, it uploads each file first.
        /// </summary>
        private IVideoCatalogUploadService m_VideoCatalogUpload = null;
        private CVideoSelection m_SelectedVideo = null;
        /// <summary>
        /// Captured when the slideshow context menu opens and cleared when it closes; the menu
        /// handlers act on this image, not on the list selection.
        /// </summary>
        private SImageInfo m_RightClickedImage = null;
        /// <summary>
        /// Static, so a call to SetFileMenuVisible on one instance also affects the file item in
        /// the thumbnail context menu of every other instance.
        /// </summary>
        private static bool m_HideFileMenu = false;
        /// <summary>
        /// Null whenever no slideshow is running; StartTimer only creates a timer while this is
        /// null, so StopTimer must null it before a restart can take effect.
        /// </summary>
        private DispatcherTimer m_DispatcherTimer = null;

        private bool m_RandomSlideshow = false;

        /// <summary>
        /// Becomes true in OnLoaded; RefreshAndRestart only updates directly once this is set, and
        /// otherwise leaves the work to m_PendingRefresh.
        /// </summary>
        private bool m_IsLoaded = false;
        private bool m_PendingRefresh = false;
        /// <summary>
        /// Guards against re-entry: the tick handler is async, so a new tick can arrive while the
        /// previous SetImage is still awaiting.
        /// </summary>
        private bool m_IsExecutingDispatcher = false;

        /// <summary>
        /// Holds the height the image row had before it was collapsed to zero, so SetImage can put
        /// it back once the video has images again.
        /// </summary>
        private GridLength prev_grid_height = new GridLength();
        private bool prev_grid_height_stored = false;
        /// <summary>
        /// Starts at long.MinValue so the first update never counts as the same video and always
        /// resets the scroll position.
        /// </summary>
        private long m_LastShownVideoId = long.MinValue;
        private ScrollViewer m_ScrollViewer = null;
        /// <summary>
        /// Set for the whole body of UpdateImageList; a second call that arrives during an await
        /// returns at once instead of rebinding the list twice.
        /// </summary>
        private bool m_IsUpdatingImageList = false;


        public CompanionImages()
        {
            // Set before InitializeComponent, so the static reference already exists while the
            // XAML is being loaded.
            m_Instance = this;

            InitializeComponent();
        }

        /// <summary>
        /// Switches every editing menu item on or off together: remove, set as cover, use as
        /// thumbnail, and the cover-pane versions of these.
        /// </summary>
        public void SetEditingEnabled(bool enabled)
        {
            id_remove.IsEnabled = enabled;

            // File menu
            id_front_cover.IsEnabled = enabled;
            id_back_cover.IsEnabled = enabled;
            id_tmb_use_thumb.IsEnabled = enabled;

            // Cover context menus
            id_remove_front_cover.IsEnabled = enabled;
            id_front_use_thumb.IsEnabled = enabled;

            id_remove_back_cover.IsEnabled = enabled;
            id_back_use_thumb.IsEnabled = enabled;
        }

        public void SetFileMenuVisible(bool visible)
        {
            // Stored inverted because OnShowCompanionContextMenu reads it when deciding whether to
            // collapse the thumbnail file item.
            m_HideFileMenu = !visible;
            id_edit_file.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public static void Init(int decode_dimension)
        {
            // Passes the size images should be decoded at to the converter, which it keeps in
            // static state; call this before images are shown.
            CompanionImageCacheConverter.SetDecodeDimension(decode_dimension);
            return;
        }

        public static void SetLocalServerUse(bool use_local_server)
        {
            m_UseLocalServer = use_local_server;
        }

        /// <summary>
        /// Drops both catalog services and the selection as well as the images, which makes the
        /// drag handlers refuse drops until SetVideoDetails runs again.
        /// </summary>
        public void ClearImages()
        {
            companion_image_list.ItemsSource = null;
            m_SelectedVideo = null;
            m_VideoCatalog = null;
            m_VideoCatalogUpload = null;
            this.front_cover.Source = null;
            this.back_cover.Source = null;
            image_presenter.Source = null;
        }

        /// <summary>
        /// Starts the slideshow only when the application settings enable it. The random-order flag
        /// is read again on each start, so a settings change takes effect on the next restart.
        /// </summary>
        private void StartTimer()
        {
            ApplicationSettings settings = MainWindow.m_MainWindow.GetApplicationSettings();
            if (settings.ShowCompanionSlideshow == true)
            {
                m_RandomSlideshow = settings.ShowRandomOrderSlideshow;
                int slideshow_value = settings.SlideshowTime;
                if (m_DispatcherTimer == null)
                {
                    try
                    {
                        m_DispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                        m_DispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                        // The TimeSpan arguments are days, hours, minutes and seconds, so
                        // SlideshowTime is in seconds; for example, a value of 5 gives a tick
                        // every five seconds.
                        m_DispatcherTimer.Interval = new TimeSpan(0, 0, 0, slideshow_value); // days, hours, minutes, seconds
                        m_DispatcherTimer.Start();
                    }
                    catch (Exception)
                    {
                        System.Console.WriteLine("Failed to create timer\n");
                    }
                }
                else
                {
                    // A running timer is left as it is, so its interval and order are not updated
                    // until StopTimer has run.
                    System.Console.WriteLine("Timer already running");
                }
            }
        }

        /// <summary>
        /// Nulling the field on every path lets the next StartTimer build a new timer with fresh
        /// settings.
        /// </summary>
        private void StopTimer()
        {
            if (m_DispatcherTimer != null)
            {
                m_DispatcherTimer.Stop();
            }
            m_DispatcherTimer = null;
        }

        /// <summary>
        /// Clears the bound list before refreshing so thumbnails of the previous video never show
        /// beside the new video's covers.
        /// </summary>
        public async Task SetVideoDetails(IVideoCatalogService video_catalog, IVideoCatalogUploadService video_catalog_upload, CVideoSelection selected_video)
        {
            m_VideoCatalog = video_catalog;
            m_VideoCatalogUpload = video_catalog_upload;
            m_SelectedVideo = selected_video;
            companion_image_list.ItemsSource = null;
            await RefreshAndRestart();
        }

        /// <summary>
        /// Does nothing while the control is hidden; OnVisibilityChanged calls it again when
        /// visibility changes. If the control is visible but not yet loaded, the flag makes
        /// OnLoaded run the update later.
        /// </summary>
        public async Task RefreshAndRestart()
        {
            if (IsVisible == true)
            {
                if (m_IsLoaded == true)
                {
                    // The timer is stopped first; UpdateImageList starts it again only when the
                    // video has more than one image.
                    StopTimer();
                    await UpdateImageList();
                }
                else
                {
                    m_PendingRefresh = true;
                }
            }
        }

        /// <summary>
        /// Async void so it can be queued as a plain Action through Dispatcher.BeginInvoke from
        /// OnLoaded.
        /// </summary>
        private async void StartOperations()
        {
            await UpdateImageList();
        }

        /// <summary>
        /// Any exception from SetImage is caught and logged, so a single failed step does not end
        /// the slideshow or escape the timer callback.
        /// </summary>
        private async void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (m_IsExecutingDispatcher == true)
            {
                return;
            }
            m_IsExecutingDispatcher = true;
            try
            {
                await SetImage();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed to advance slideshow:" + ex.Message);
            }
            finally
            {
                m_IsExecutingDispatcher = false;
            }
        }

        /// <summary>
        /// Shows or advances one image. With zero images it collapses the image row and clears both
        /// presenters and the list. With images it restores the row if it was collapsed, and
        /// advances only when the control is within its parent's visible area.
        /// </summary>
        private async Task SetImage()
        {
            if ((m_SelectedVideo == null) || m_SelectedVideo.IsNoSelection())
            {
                return;
            }

            if (await m_SelectedVideo.GetNofImages() == 0)
            {
                // Storing only once keeps repeated empty results from saving the collapsed zero
                // height as the height to restore.
                if (prev_grid_height_stored == false)
                {
                    prev_grid_height = row_images.Height;
                    row_images.Height = new GridLength(0);
                    prev_grid_height_stored = true;
                }
                this.image_presenter_fadeout.Source = null;
                this.image_presenter.Source = null;
                companion_image_list.ItemsSource = null;
                return;
            }
            else
            {
                if (prev_grid_height_stored == true)
                {
                    row_images.Height = prev_grid_height;
                    prev_grid_height_stored = false;
                }
            }

            // IsUserVisible throws when the control has no FrameworkElement parent; under the
            // timer that exception is caught by dispatcherTimer_Tick.
            if (this.IsUserVisible(this) == false)
            {
                return;
            }
            // The selection object picks the next image, in random order when the slideshow
            // setting asks for it.
            await m_SelectedVideo.UpdateNextCurrentImage(m_RandomSlideshow);
        }



        // Helper to find if a UserControl is visible
        public bool IsUserVisible(UIElement element)
        {
            // A hidden element counts as not visible without any geometry check.
            if (!element.IsVisible)
            {
                return false;
            }

            // Get the visual parent (usually the ScrollViewer or Grid)
            var container = VisualTreeHelper.GetParent(element) as FrameworkElement;
            if (container == null) throw new ArgumentNullException("container");

            // Get the coordinates relative to the container
            Rect bounds = element.TransformToAncestor(container)
                                 .TransformBounds(new Rect(0.0, 0.0, element.RenderSize.Width, element.RenderSize.Height));

            Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);

            // Check if the item is inside the ScrollViewer's current view
            return rect.IntersectsWith(bounds);
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer found,
        /// starting with the object itself; returns null if none exists.
        /// </summary>
        private ScrollViewer GetScrollViewer(DependencyObject obj)
        {
            if (obj is ScrollViewer) return obj as ScrollViewer;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = GetScrollViewer(VisualTreeHelper.GetChild(obj, i));
                if (child != null) return child;
            }
            return null;
        }

        /// <summary>
        /// Reloads covers, shows the current image, starts the slideshow when there are at least
        /// two images, and rebinds the thumbnails. When the video has not changed, the horizontal
        /// scroll position is kept.
        /// </summary>
        private async Task UpdateImageList()
        {
            if ((m_SelectedVideo == null) || m_SelectedVideo.IsNoSelection())
            {
                return;
            }

            if (m_IsUpdatingImageList)
            {
                return;  // Prevent overlapping updates
            }

            m_IsUpdatingImageList = true;
            try
            {
            await UpdateCoverWindow();
            List<SImageInfo> all_images = await m_SelectedVideo.GetAllImages();
            // Show first current image
            await SetImage();

            // Start timer if multiple images
            if (all_images.Count > 1)
            {
                StartTimer();
            }

            // Get the ScrollViewer for scroll position management
            if (m_ScrollViewer == null)
            {
                m_ScrollViewer = GetScrollViewer(companion_image_list);
            }

            // Store current scroll offset before reassigning ItemsSource
            bool same_video = (m_SelectedVideo.VideoID == m_LastShownVideoId);
            // Keeps the offset only for the same video; for example, 320 pixels is kept on a
            // refresh of the same video, while a new video starts at 0.
            double saved_offset = (same_video && m_ScrollViewer != null) ? m_ScrollViewer.HorizontalOffset : 0;

            // Setting null first forces a full rebind even if GetAllImages returns the same list
            // instance.
            companion_image_list.ItemsSource = null;
            companion_image_list.ItemsSource = all_images;
            m_LastShownVideoId = m_SelectedVideo.VideoID;

            // Restore scroll position after UI updates
            if (saved_offset > 0)
            {
                // Background priority runs the scroll after the new items have been laid out;
                // scrolling straight away would be clamped to the old extent.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() => m_ScrollViewer?.ScrollToHorizontalOffset(saved_offset)));
            }

            }
            finally
            {
                // The flag is reset on normal completion and also when an awaited call above throws.
                m_IsUpdatingImageList = false;
            }
        }

        /// <summary>
        /// Stops the slideshow, clears the selection's current image and removes every image source
        /// from the presenters, list and covers. OnImageFileDelete calls it before deleting a file.
        /// </summary>
        public void UnloadAllImages()
        {
            StopTimer();
            if (m_SelectedVideo != null)
            {
                m_SelectedVideo.ClearImageSelection();
            }
            this.image_presenter_fadeout.Source = null;
            this.image_presenter.Source = null;
            companion_image_list.ItemsSource = null;
            this.front_cover.Source = null;
            this.back_cover.Source = null;
        }

        /// <summary>
        /// Marks the selection's companions dirty before reloading, so the list is fetched again
        /// instead of reused.
        /// </summary>
        public async Task UpdateImageWindow()
        {
            StopTimer();
            if (m_SelectedVideo != null)
            {
                m_SelectedVideo.SetCompanionsDirty();
            }
            await UpdateImageList();
        }

        private GridLength m_PrevCoverGridHeight = new GridLength();
        private bool m_PrevCoverGridHeightStored = false;

        /// <summary>
        /// Collapses the cover row to zero height and saves its height; the stored flag keeps a
        /// second call from saving zero.
        /// </summary>
        private void HideCoverGrid()
        {
            if (m_PrevCoverGridHeightStored == false)
            {
                m_PrevCoverGridHeight = row_covers.Height;
                row_covers.Height = new GridLength(0);
                m_PrevCoverGridHeightStored = true;
            }
        }

        private void ShowCoverGrid()
        {
            if (m_PrevCoverGridHeightStored == true)
            {
                row_covers.Height = m_PrevCoverGridHeight;
                m_PrevCoverGridHeightStored = false;
            }
        }

        /// <summary>
        /// Fetches each cover from the selection, then sets it on the UI thread through the
        /// dispatcher, front cover first.
        /// </summary>
        private async Task SetCoversFromImages()
        {
            {
                ImageSource image_source = await m_SelectedVideo.GetFrontCoverImage();
                await Dispatcher.BeginInvoke((Action)(() =>
                {
                    this.front_cover.Source = image_source;
                }));
            }
            {
                ImageSource image_source = await m_SelectedVideo.GetBackCoverImage();
                await Dispatcher.BeginInvoke((Action)(() =>
                {
                    this.back_cover.Source = image_source;
                }));
            }
        }

        /// <summary>
        /// A cover ID of -1 means no cover; the cover row stays visible when either ID is zero or
        /// more. m_SelectedVideo must not be null here.
        /// </summary>
        public async Task UpdateCoverWindow()
        {
            // Both sources are cleared first so a removed cover does not stay on screen if no new
            // image replaces it.
            front_cover.Source = null;
            back_cover.Source = null;

            if ((m_SelectedVideo.FrontCoverID >= 0) || (m_SelectedVideo.BackCoverID >= 0))
            {
                await SetCoversFromImages();
                ShowCoverGrid();
            }
            else
            {
                HideCoverGrid();
            }
        }

        /// <summary>
        /// Walks up from the clicked element to its ListViewItem. Right-clicking an item that is
        /// already selected keeps the multi-selection, so the context menu acts on all of it; any
        /// other item becomes the only selection.
        /// </summary>
        private void OnListPreviewRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // find ListViewItem under cursor
            DependencyObject dep = e.OriginalSource as DependencyObject;
            while (dep != null && !(dep is ListViewItem))
                dep = VisualTreeHelper.GetParent(dep);

            if (dep is ListViewItem item)
            {
                // if the item under the cursor wasn't part of the selection, select only it
                if (!item.IsSelected)
                {
                    companion_image_list.SelectedItems.Clear();
                    item.IsSelected = true;
                }
            }

            
        }



        /// <summary>
        /// Choosing a thumbnail stops the slideshow and makes only the first newly added item the
        /// current image; StartTimer runs again on the next refresh or when the image context menu
        /// closes.
        /// </summary>
        private async void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            StopTimer();
            try
            {
                if (e.AddedItems.Count > 0)
                {
                    SImageInfo image_info = e.AddedItems[0] as SImageInfo;
                    await m_SelectedVideo.SetCurrentCompanion(image_info);
                }
            }
            catch (Exception ex)
            {
                System.Console.Write("Error getting image : " + ex.Message);
            }
            return;
        }

        /// <summary>
        /// Crossfades from the shown image to the new one on the UI thread. The outgoing source
        /// moves to the fade-out presenter before both visual states start. Passing the source
        /// already shown returns early, so the animation does not replay.
        /// </summary>
        public async Task SetCurrentImage(ImageSource source)
        {
            await Dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    if (this.image_presenter.Source == source)
                    {
                        return;
                    }
                    // Animate the fade between the 2 images
                    this.image_presenter_fadeout.Source = this.image_presenter.Source;
                    VisualStateManager.GoToElementState(this.image_presenter_fadeout, "FadeOutImage", false);
                    VisualStateManager.GoToElementState(this.image_presenter, "FadeInImage", false);
                    this.image_presenter.Source = source;
                }
                catch (Exception ex)
                {
                    // On failure the main presenter is emptied instead of being left part-way
                    // through a transition.
                    this.image_presenter.Source = null;
                    System.Console.Write("Error getting image : " + ex.Message);
                }
            }));
            return;
        }

        private void ItemsControl_CleanUpVirtualizedItem(object sender, CleanUpVirtualizedItemEventArgs e)
        {


        }

        /// <summary>
        /// Drops onto the image list need edit rights, an attached catalog and a selected video.
        /// The catalog is checked before the selection is dereferenced.
        /// </summary>
        private async void OnDropFile(object sender, System.Windows.DragEventArgs e)
        {
            if (MainWindow.m_MainWindow.CanEdit() == false)
            {
                return;
            }
            HideCompanionText();

            // Add droped images to the list
            if ((e.Data.GetDataPresent(DataFormats.FileDrop, true) == true) && (m_VideoCatalog != null) && m_SelectedVideo.IsSelection())
            {

                List<string> file_paths = new List<string>();

                GetDroppedImages(e.Data, ref file_paths);

                // Filter out thumbnail images that should be skipped
                ApplicationSettings settings = MainWindow.m_MainWindow.GetApplicationSettings();
                if (settings.SkipCompanionThumbnails)
                {
                    // Filtering runs on a worker task because IsThumbnailImage is called once for
                    // each path and the list can be long.
                    file_paths = await Task.Run(() => Enumerable.ToList(Enumerable.Where((IEnumerable<string>)file_paths, p => !AddVideos.IsThumbnailImage(p, settings))));
                }

                // Passing NO_COVER adds every image as a plain companion without changing either
                // cover.
                await AddCompanionImages(m_SelectedVideo.VideoID, file_paths.ToArray(), CoverType.NO_COVER);
                return;
            }
            return;
        }

        public async Task AddCompanionImages(long video_id, string[] file_paths, CoverType cover_type)
        {
            await AddCompanionImagesAsync(video_id, file_paths, cover_type);
        }

        /// <summary>
        /// Adds each path as a companion image and refreshes the main window at the end. Only the
        /// first path can become a cover, as chosen by cover_type.
        /// </summary>
        private async Task AddCompanionImagesAsync(long video_id, string[] file_paths, CoverType cover_type)
        {
            if (m_VideoCatalogUpload == null)
            {
                // Local catalog - add images directly from the local path
                try
                {
                    // Local branch: the try surrounds the whole loop, so a failure on one path
                    // stops the remaining paths and shows one message box.
                    bool first_image = true;
                    long companion_image_id = -1;
                    int new_front_cover_id = -1;
                    int new_back_cover_id = -1;

                    foreach (string path in file_paths)
                    {
                        // The local add uses the selected video's ID; the video_id parameter is
                        // used only by the remote branch.
                        companion_image_id = await m_VideoCatalog.AddCompanionImageAsync(m_SelectedVideo.VideoID, path, "");

                        if (first_image == true)
                        {
                            if (cover_type == CoverType.FRONT_COVER)
                            {
                                // The catalog returns a long ID, but the cover setters take int,
                                // so the value is cast.
                                new_front_cover_id = (int)companion_image_id;
                                await m_SelectedVideo.SetFrontCover(new_front_cover_id, path);
                            }
                            else if (cover_type == CoverType.BACK_COVER)
                            {
                                new_back_cover_id = (int)companion_image_id;
                                await m_SelectedVideo.SetBackCover(new_back_cover_id, path);
                            }
                        }
                        // Cleared after every pass, so a path at index 1 or later never becomes a
                        // cover.
                        first_image = false;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(
                        string.Format(Application.Current.TryFindResource("Dialog_FailedAddCompanionImages_Message") as string ?? "Failed to add companion images\n{0}", ex.Message));
                }
            }
            else
            {
                // Remote catalog - upload images first
                bool first_image = true;
                foreach (string path in file_paths)
                {
                    Stream video_file_stream = null;
                    try
                    {
                        // Upload the image file
                        var (zip_path, entry_path) = ZipImageHelper.ParseZipEntryPath(path);
                        // Paths that point inside a zip archive are read from the archive entry;
                        // any other path is opened read-only with shared read access.
                        video_file_stream = ZipImageHelper.IsZipEntryPath(path)
                            ? ZipImageHelper.GetImageStreamFromZipEntry(zip_path, entry_path)
                            : new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);

                        ResponseFile response_file = new ResponseFile();
                        // byteStart 0 and UploadID 0 send the whole file as a new upload; the
                        // service's reply carries the ID used to accept it.
                        response_file.byteStart = 0;
                        response_file.FileByteStream = video_file_stream;
                        response_file.UploadID = 0;

                        var upload_image_task = m_VideoCatalogUpload.UploadFileAsync(response_file);
                        await upload_image_task;
                        long upload_id = upload_image_task.Result.UploadID;
                        upload_image_task.Dispose();
                        // The stream is closed as soon as the upload finishes and the variable is
                        // nulled, so the catch block cannot close it a second time.
                        if (video_file_stream != null)
                        {
                            video_file_stream.Close();
                        }
                        video_file_stream = null;

                        // Accept the uploaded image and associate it with the video
                        long companion_image_id = await m_VideoCatalogUpload.AcceptUploadedImageAsync(upload_id, video_id, path);

                        if (first_image == true)
                        {
                            if (cover_type == CoverType.FRONT_COVER)
                            {
                                int new_cover_id = (int)companion_image_id;
                                await m_SelectedVideo.SetFrontCover(new_cover_id, path);
                            }
                            else if (cover_type == CoverType.BACK_COVER)
                            {
                                int new_cover_id = (int)companion_image_id;
                                await m_SelectedVideo.SetBackCover(new_cover_id, path);
                            }
                            first_image = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (video_file_stream != null)
                        {
                            video_file_stream.Close();
                        }
                        MessageBox.Show(
                            string.Format(Application.Current.TryFindResource("Dialog_ErrorUploadingImage_Message") as string ?? "Error uploading image to remote Catalog: {0}", ex.Message));
                        break;
                    }
                    video_file_stream = null;
                }
            }

            // Runs whether the adds succeeded or not, so the view shows whatever reached the
            // catalog.
            await MainWindow.m_MainWindow.RefreshCompanionWindow();
        }


        /// <summary>
        /// Expands dropped items: image files are kept, zip archives become one path per image
        /// inside, and folders are scanned one level deep for the same two kinds. Callers first
        /// check that file-drop data is present.
        /// </summary>
        private void GetDroppedImages(System.Windows.IDataObject data, ref List<string> file_paths)
        {
            // Relies on the caller's GetDataPresent check; without file-drop data the cast gives
            // null and the loop would throw.
            string[] file_list = data.GetData(DataFormats.FileDrop, true) as string[];
            foreach (string p in file_list)
            {
                if (FileUtilities.IsImageFile(p))
                {
                    file_paths.Add(p);
                }
                else if (ZipImageHelper.IsZipFile(p))
                {
                    List<string> zip_images = ZipImageHelper.GetImagesFromZip(p);
                    file_paths.AddRange(zip_images);
                }
                else if (System.IO.Directory.Exists(p) == true)
                {
                    string[] files = System.IO.Directory.GetFiles(p);
                    foreach (String file in files)
                    {
                        if (FileUtilities.IsImageFile(file))
                        {
                            file_paths.Add(file);
                        }
                        else if (ZipImageHelper.IsZipFile(file))
                        {
                            List<string> zip_images = ZipImageHelper.GetImagesFromZip(file);
                            file_paths.AddRange(zip_images);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes m_RightClickedImage from the catalog and refreshes the window; the image file on
        /// disk is left in place.
        /// </summary>
        private async void RemoveImage_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.m_MainWindow.CanEdit() == false)
            {
                return;
            }
            int image_id = m_RightClickedImage.ID;
            try
            {
                await m_VideoCatalog.RemoveVideoCompanionImageAsync(image_id);
                await MainWindow.m_MainWindow.RefreshCompanionWindow();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed to delete companion image:" + ex.Message);
            }

        }

        /// <summary>
        /// Both cover setters act on m_RightClickedImage, so they do nothing once the menu has
        /// closed and cleared it.
        /// </summary>
        private async void SetAsFrontCover(object sender, RoutedEventArgs e)
        {
            if (MainWindow.m_MainWindow.CanEdit() == false)
            {
                return;
            }
            try
            {
                if (m_RightClickedImage != null)
                {
                    await m_SelectedVideo.SetFrontCover(m_RightClickedImage.ID, m_RightClickedImage.Path);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed to update cover image:" + ex.Message);
            }
            return;
        }

        private async void SetAsBackCover(object sender, RoutedEventArgs e)
        {
            if (MainWindow.m_MainWindow.CanEdit() == false)
            {
                return;
            }
            try
            {
                if (m_RightClickedImage != null)
                {
                    await m_SelectedVideo.SetBackCover(m_RightClickedImage.ID, m_RightClickedImage.Path);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed to update cover image:" + ex.Message);
            }
            return;
        }

        /// <summary>
        /// Prepares the slideshow context menu for the current image. Actor images only offer
        /// editing the actor. Companion images stored in a zip archive hide remove and file
        /// actions, since they have no separate file. The slideshow pauses while the menu is open.
        /// </summary>
        private void OnShowContextMenu(object sender, RoutedEventArgs e)
        {
            // This reads the current slideshow image, not a list item, so the menu always acts on
            // the image on screen.
            SImageInfo image_info = m_SelectedVideo.GetCurrentCompanion();

            if (image_info.IsActorImage == true)
            {
                // Actor image
                id_front_cover.Visibility = Visibility.Collapsed;
                id_back_cover.Visibility = Visibility.Collapsed;
                id_remove.Visibility = Visibility.Collapsed;
                id_edit_actor.Visibility = Visibility.Visible;
                id_edit_file.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Companion image
                id_front_cover.Visibility = Visibility.Visible;
                id_back_cover.Visibility = Visibility.Visible;
                id_edit_actor.Visibility = Visibility.Collapsed;
                id_edit_file.Visibility = Visibility.Visible;

                // Disable Remove for zip archive images
                bool isZipImage = ZipImageHelper.IsZipEntryPath(image_info.Path);
                id_remove.Visibility = isZipImage ? Visibility.Collapsed : Visibility.Visible;
                // Overrides the Visible set a few lines above, so the file item is shown only for
                // companion images that are not zip entries.
                id_edit_file.Visibility = isZipImage ? Visibility.Collapsed : Visibility.Visible;
            }

            m_RightClickedImage = image_info;
            StopTimer();
            return;
        }

        private void OnHideContextMenu(object sender, RoutedEventArgs e)
        {
            // Clearing this makes the cover, thumbnail and file handlers do nothing after the menu
            // has closed.
            m_RightClickedImage = null;
            StartTimer();
            return;
        }

        /// <summary>
        /// The front cover is removed by saving -1 for it while passing the back cover ID
        /// unchanged; for example, with back cover ID 12 the call writes (-1, 12).
        /// </summary>
        private async void OnRemoveFrontCover(object sender, RoutedEventArgs e)
        {
            if (MainWindow.m_MainWindow.CanEdit() == false)
            {
                return;
            }
            // The ID is cleared locally only after the save succeeds. The other cover's current ID
            // is sent unchanged, because SetCoverImagesAsync writes both covers.
            try
            {
                await m_VideoCatalog.SetCoverImagesAsync(m_SelectedVideo.VideoID, -1, (int)m_SelectedVideo.BackCoverID);
                m_SelectedVideo.FrontCoverID = -1;
                await UpdateCoverWindow();
                await MainWindow.m_MainWindow.RefreshCompanionWindow();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        private async void OnSetFrontCoverAsVideoThumbnail(object sender, RoutedEventArgs e)
        {
            if (MainWindow.m_MainWindow.CanEdit() == false)
            {
                return;
            }
            try
            {
                await MainWindow.m_MainWindow.SetImageAsVideoThumbnail(m_SelectedVideo.FrontCoverPath);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed to set video thumbnail:" + ex.Message);
            }

            return;
        }

        private async void OnRemoveBackCover(object sender, RoutedEventArgs e)
        {
            if (MainWindow.m_MainWindow.CanEdit() == false)
            {
                return;
            }
            // Here the ID is changed locally before the save, and the save sends the current front
            // ID with -1 for the back cover.
            m_SelectedVideo.BackCoverID = -1;
            await m_VideoCatalog.SetCoverImagesAsync(m_SelectedVideo.VideoID, (int)m_SelectedVideo.FrontCoverID, (int)m_SelectedVideo.BackCoverID);
            await UpdateCoverWindow();
            await MainWindow.m_MainWindow.RefreshCompanionWindow();
        }

        private async void OnSetBackCoverAsVideoThumbnail(object sender, RoutedEventArgs e)
        {
            if (MainWindow.m_MainWindow.CanEdit() == false)
            {
                return;
            }
            try
            {
                await MainWindow.m_MainWindow.SetImageAsVideoThumbnail(m_SelectedVideo.BackCoverPath);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed to set video thumbnail:" + ex.Message);
            }

            return;
        }

        /// <summary>
        /// Completion handlers for the fade storyboards; they move each presenter into its final
        /// state so the next transition starts from a settled state.
        /// </summary>
        private void OnImageFadedIn(object sender, EventArgs e)
        {
            VisualStateManager.GoToElementState(this.image_presenter, "FadeInImageVisible", false);
        }

        private void OnImageFadedOut(object sender, EventArgs e)
        {
            VisualStateManager.GoToElementState(this.image_presenter_fadeout, "FadeOutImageFaded", false);
        }

        private async void OnSetAsVideoThumbnail(object sender, RoutedEventArgs e)
        {
            if (MainWindow.m_MainWindow.CanEdit() == false)
            {
                return;
            }
            try
            {
                if (m_RightClickedImage != null)
                {
                    String image_path = m_RightClickedImage.Path;
                    await MainWindow.m_MainWindow.SetImageAsVideoThumbnail(image_path);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed to set video thumbnail:" + ex.Message);
            }

            return;
        }

        /// <summary>
        /// Edits the actor of the current slideshow image, then refreshes so a changed actor
        /// picture appears.
        /// </summary>
        private async void OnEditActor(object sender, RoutedEventArgs e)
        {
            SImageInfo image_info = m_SelectedVideo.GetCurrentCompanion();
            if (image_info.IsActorImage == true)
            {
                int actor_id = image_info.ActorID;
                await MainWindow.m_MainWindow.ShowActorDialog(actor_id, null, "", "", "");
                await MainWindow.m_MainWindow.RefreshCompanionWindow();
            }
        }

        /// <summary>
        /// Marks the event handled so the drop is not also processed by the image list. Dropping
        /// several files adds all of them, but only the first becomes the front cover.
        /// </summary>
        private async void OnFrontCoverDrop(object sender, DragEventArgs e)
        {
            HideFrontCoverText();
            e.Handled = true;

            // Add droped images to the list
            if ((e.Data.GetDataPresent(DataFormats.FileDrop, true) == true))
            {
                List<string> file_paths = new List<string>();

                GetDroppedImages(e.Data, ref file_paths);

                if (file_paths.Count > 0 && m_VideoCatalog != null)
                {
                    await AddCompanionImages(m_SelectedVideo.VideoID, file_paths.ToArray(), CoverType.FRONT_COVER);
                }
            }
            return;
        }

        /// <summary>
        /// Same as the front-cover drop, except the first image becomes the back cover.
        /// </summary>
        private async void OnBackCoverDrop(object sender, DragEventArgs e)
        {
            HideBackCoverText();
            e.Handled = true;

            // Add droped images to the list
            if ((e.Data.GetDataPresent(DataFormats.FileDrop, true) == true))
            {
                List<string> file_paths = new List<string>();

                GetDroppedImages(e.Data, ref file_paths);

                if (file_paths.Count > 0 && m_VideoCatalog != null)
                {
                    await AddCompanionImages(m_SelectedVideo.VideoID, file_paths.ToArray(), CoverType.BACK_COVER);
                }
            }
            return;
        }

        private void HideFrontCoverText()
        {
            // An alpha of 0 makes the hint text fully transparent without changing its layout.
            front_cover_text.Foreground = new SolidColorBrush(Color.FromArgb(0x00, 0xff, 0xff, 0xff));
            return;
        }

        private void HideBackCoverText()
        {
            back_cover_text.Foreground = new SolidColorBrush(Color.FromArgb(0x00, 0xff, 0xff, 0xff));
            return;
        }

        private void HideCompanionText()
        {
            companion_text.Foreground = new SolidColorBrush(Color.FromArgb(0x00, 0xff, 0xff, 0xff));
        }

        private void ShowCompanionText()
        {
            // Alpha 0xFF restores the white hint text to full opacity.
            companion_text.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xff, 0xff, 0xff));
        }

        /// <summary>
        /// Shows the drop hint, and sets the drag effect to None when no catalog is attached or no
        /// video is selected. The catalog test comes first, so the selection is never dereferenced
        /// after ClearImages.
        /// </summary>
        private void OnCompanionDragEnter(object sender, System.Windows.DragEventArgs e)
        {

            ShowCompanionText();

            // do not accept the drag if no local VideoCollection is loaded
            // Drag/Dropping images are only supported for companion images in the local VideoCollection
            if ((m_VideoCatalog == null) || (m_SelectedVideo.IsNoSelection()))
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private void OnCompanionDragLeave(object sender, System.Windows.DragEventArgs e)
        {
            HideCompanionText();
        }

        private void OnFrontCoverDragEnter(object sender, System.Windows.DragEventArgs e)
        {
            this.front_cover_text.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xff, 0xff, 0xff));

            // do not accept the drag if no local VideoCollection is loaded
            // Drag/Dropping images are only supported for companion images in the local VideoCollection
            if (m_VideoCatalog == null)
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private void OnFrontCoverDragLeave(object sender, System.Windows.DragEventArgs e)
        {
            HideFrontCoverText();
        }

        private void OnBackCoverDragEnter(object sender, System.Windows.DragEventArgs e)
        {
            this.back_cover_text.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xff, 0xff, 0xff));

            // do not accept the drag if no local VideoCollection is loaded
            // Drag/Dropping images are only supported for companion images in the local VideoCollection
            if (m_VideoCatalog == null)
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private void OnBackCoverDragLeave(object sender, System.Windows.DragEventArgs e)
        {
            HideBackCoverText();
        }

        /// <summary>
        /// Removes each selected non-actor image from the catalog; a failure on one image is logged
        /// and the loop goes on. Actor images are skipped and reported in a dialog after the
        /// refresh.
        /// </summary>
        private async void OnRemoveSelectedCompanionImages(object sender, RoutedEventArgs e)
        {
            if (MainWindow.m_MainWindow.CanEdit() == false)
            {
                return;
            }
            bool was_actor_image_removed = false;

            foreach (SImageInfo image_info in companion_image_list.SelectedItems)
            {
                try
                {
                    if (image_info.IsActorImage == false)
                    {
                        await m_VideoCatalog.RemoveVideoCompanionImageAsync(image_info.ID);
                    }
                    else
                    {
                        was_actor_image_removed = true;
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Failed to delete companion image:" + ex.Message);
                }
            }

            await MainWindow.m_MainWindow.RefreshCompanionWindow();

            if (was_actor_image_removed == true)
            {
                string dialog_title = Application.Current.TryFindResource("Dialog_RemoveCompanion_Title") as string ?? "Remove companion image";
                string dialog_message = Application.Current.TryFindResource("Dialog_RemoveActorCompanion_Message") as string
                    ?? "Atleast one of the companion images was an actor companion image\nRemove the companion image from the Actor";
                FvcDialog dialog = new FvcDialog(dialog_title, dialog_message);
                dialog.ShowDialog();
            }
        }

        /** Show companion context menu for the image list
         *
         */
        private void OnShowCompanionContextMenu(object sender, RoutedEventArgs e)
        {
            // Set when at least one selected thumbnail is a companion image rather than an actor
            // image.
            bool slideshow_image_is_companion = false;
            bool has_zip_images = false;

            // Check if any selected items are companion Images
            foreach (SImageInfo image_info in this.companion_image_list.SelectedItems)
            {
                if (image_info.IsActorImage == false)
                {
                    slideshow_image_is_companion = true;
                }
                if (ZipImageHelper.IsZipEntryPath(image_info.Path))
                {
                    has_zip_images = true;
                }
            }

            // Hide the context menu if there are no companion images
            if (slideshow_image_is_companion == false)
            {
                // Marking the opening event handled keeps the menu closed when every selected
                // image is an actor image.
                e.Handled = true;
                return;
            }

            companion_image_list.Opacity = 1.0;

            // Enable the remove item if there are no zip images in the selection
            var ContextMenu = sender as ContextMenu;
            if (ContextMenu != null)
            {
                // Menu items are found by name. Plain removal is disabled when any selected image
                // is a zip entry; in that case the remove-archive item is shown instead.
                foreach (var item in ContextMenu.Items)
                {
                    if (item is MenuItem menuItem)
                    {
                        if (menuItem.Name == "id_companion_remove")
                        {
                            menuItem.IsEnabled = !has_zip_images;
                        }
                        else if (menuItem.Name == "id_companion_remove_zip")
                        {
                            menuItem.Visibility = has_zip_images ? Visibility.Visible : Visibility.Collapsed;
                        }
                        else if (menuItem.Name == "id_thumb_edit_file")
                        {
                            menuItem.Visibility = m_HideFileMenu ? Visibility.Collapsed : Visibility.Visible;
                        }
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Removes every companion image that comes from the same zip archives as the selection,
        /// including images that are not selected. For example, selecting one image from an archive
        /// holding 20 images removes all 20.
        /// </summary>
        private async void OnRemoveZipArchive(object sender, RoutedEventArgs e)
        {
            if (MainWindow.m_MainWindow.CanEdit() == false)
            {
                return;
            }

            // Collect unique zip paths from selected items
            HashSet<string> zipPaths = new HashSet<string>();
            foreach (SImageInfo image_info in companion_image_list.SelectedItems)
            {
                if (ZipImageHelper.IsZipEntryPath(image_info.Path))
                {
                    var parsed = ZipImageHelper.ParseZipEntryPath(image_info.Path);
                    // Archive paths are lower-cased on both sides of the comparison, so paths that
                    // differ only in letter case match.
                    zipPaths.Add(parsed.zipPath.ToLowerInvariant());
                }
            }

            if (zipPaths.Count == 0)
            {
                return;
            }

            // Find and remove all companion images from the zip(s)
            List<SImageInfo> all_images = await m_SelectedVideo.GetAllImages();
            List<int> idsToRemove = new List<int>();

            foreach (SImageInfo image_info in all_images)
            {
                if (ZipImageHelper.IsZipEntryPath(image_info.Path))
                {
                    var parsed = ZipImageHelper.ParseZipEntryPath(image_info.Path);
                    if (zipPaths.Contains(parsed.zipPath.ToLowerInvariant()))
                    {
                        idsToRemove.Add(image_info.ID);
                    }
                }
            }

            foreach (int imageId in idsToRemove)
            {
                await m_VideoCatalog.RemoveVideoCompanionImageAsync(imageId);
            }

            // Marked dirty so the refresh fetches the image list again instead of reusing the
            // cached one.
            m_SelectedVideo.SetCompanionsDirty();
            await MainWindow.m_MainWindow.RefreshCompanionWindow();
        }

        private void OnHideCompanionContextMenu(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on every drag movement. It starts from None and allows move or copy only when a
        /// catalog and selection exist and GetDroppedImages finds at least one image or zip image
        /// in the dragged data.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
            e.Effects = DragDropEffects.None;

            // If dragged object contain a file, this is a file move
            // else, this should have been an item move
            if ((m_VideoCatalog != null) && (!m_SelectedVideo.IsNoSelection()) &&
                (e.Data.GetDataPresent(DataFormats.FileDrop, true) == true))
            {
                List<string> file_paths = new List<string>();
                GetDroppedImages(e.Data, ref file_paths);
                if (file_paths.Count >= 1)
                {
                    e.Effects = DragDropEffects.Move | DragDropEffects.Copy;
                }
            }
        }

        private void OnImageFileView(object sender, RoutedEventArgs e)
        {
            if (m_RightClickedImage != null)
            {
                FileUtilities.ViewImage(m_RightClickedImage.Path);
            }
        }

        private void OnThumbImageFileView(object sender, RoutedEventArgs e)
        {
            try
            {
                if (companion_image_list.SelectedItems != null)
                {
                    // An empty selection makes index 0 throw; the catch logs this. The same
                    // pattern is used by the other thumbnail file handlers below.
                    string path = ((SImageInfo)companion_image_list.SelectedItems[0]).Path;
                    if (path != "")
                    {
                        FileUtilities.ViewImage(path);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed to view image file:" + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the file of m_RightClickedImage from disk and then its catalog entry; actor
        /// images and empty paths are ignored.
        /// </summary>
        private async void OnImageFileDelete(object sender, RoutedEventArgs e)
        {
            if (MainWindow.m_MainWindow.CanEdit() == false)
            {
                return;
            }
            try
            {
                if (m_RightClickedImage != null)
                {
                    String path = m_RightClickedImage.Path;
                    if (m_RightClickedImage.IsActorImage == false)
                    {
                        if (path != "")
                        {
                            // Must unlock companion images to delete files
                            UnloadAllImages();
                            try
                            {
                                // The file is deleted before the catalog entry is removed; if the
                                // delete throws, the catalog entry is kept and the message box
                                // appears.
                                AlphaFS.File.Delete(path);
                                await m_VideoCatalog.RemoveVideoCompanionImageAsync(m_RightClickedImage.ID);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(
                                    string.Format(Application.Current.TryFindResource("Dialog_FailedDeletePath_Message") as string ?? "Failed to delete {0}\n{1}", path, ex.Message));
                            }
                            await MainWindow.m_MainWindow.RefreshCompanionWindow();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed to remove image file:" + ex.Message);
            }
        }

        private void OpenImageFolder(string path)
        {
            if (path != "")
            {
                try
                {
                    // Opens Explorer with the /select switch so the file is highlighted in its
                    // folder; the path is quoted so spaces in it survive.
                    System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + path + "\"");
                }
                catch (System.ComponentModel.Win32Exception we)
                {
                    string dialog_title = Application.Current.TryFindResource("Dialog_OpenFolder_Title") as string ?? "Open Folder";
                    string dialog_message = Application.Current.TryFindResource("Dialog_CommandError_Message") as string ?? "Command: {0}";
                    FvcDialog dialog = new FvcDialog(dialog_title, string.Format(dialog_message, we.Message));
                    dialog.ShowDialog();
                }
            }
        }

        private void OnThumbImageFileOpenFolder(object sender, RoutedEventArgs e)
        {
            try
            {
                if (companion_image_list.SelectedItems != null)
                {
                    SImageInfo image_info = (SImageInfo)companion_image_list.SelectedItems[0];
                    OpenImageFolder(image_info.Path);

                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed to view image file:" + ex.Message);
            }
        }

        private void OnImageFileOpenFolder(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_RightClickedImage != null)
                {
                    OpenImageFolder(m_RightClickedImage.Path);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed to open image folder:" + ex.Message);
            }
        }

        private void OnThumbImageFileCopyPath(object sender, RoutedEventArgs e)
        {
            try
            {
                if (companion_image_list.SelectedItems != null)
                {
                    Clipboard.SetText(((SImageInfo)companion_image_list.SelectedItems[0]).Path);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed to copy image path:" + ex.Message);
            }
        }

        private void OnImageFileCopyPath(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_RightClickedImage != null)
                {
                    Clipboard.SetText(m_RightClickedImage.Path);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed to copy image path:" + ex.Message);
            }
        }

        private void OnThumbImageFileShowInOrganizer(object sender, RoutedEventArgs e)
        {
            try
            {
                if (companion_image_list.SelectedItems != null)
                {
                    String path = ((SImageInfo)companion_image_list.SelectedItems[0]).Path;
                    if (path != "")
                    {
                        MainWindow.m_MainWindow.OpenInFileOrganizer(path);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed to view image file:" + ex.Message);
            }
        }

        private void OnImageFileShowInOrganizer(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_RightClickedImage != null)
                {
                    String path = m_RightClickedImage.Path;
                    if (path != "")
                    {
                        MainWindow.m_MainWindow.OpenInFileOrganizer(path);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed to open image folder:" + ex.Message);
            }
        }

        private void OnThumbImageFileProperties(object sender, RoutedEventArgs e)
        {
            try
            {
                if (companion_image_list.SelectedItems != null)
                {
                    FileUtilities.ShowFileProperties(((SImageInfo)companion_image_list.SelectedItems[0]).Path);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed to view image file:" + ex.Message);
            }
        }

        private void OnImageFileProperties(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_RightClickedImage != null)
                {
                    FileUtilities.ShowFileProperties(m_RightClickedImage.Path);
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                FvcDialog dialog = new FvcDialog(Application.Current.TryFindResource("Dialog_FileProperties_Title") as string ?? "FileProperties", ex.Message);
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Marks the control loaded and runs any refresh that RefreshAndRestart deferred, at
        /// ApplicationIdle priority so it runs after loading and layout finish.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            m_IsLoaded = true;
            if (m_PendingRefresh)
            {
                m_PendingRefresh = false;
                Dispatcher.BeginInvoke(new Action(StartOperations), DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Refreshes when the control becomes visible; when it becomes hidden RefreshAndRestart
        /// does nothing and the timer keeps running.
        /// </summary>
        private async void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            await this.RefreshAndRestart();
        }

    }
}
