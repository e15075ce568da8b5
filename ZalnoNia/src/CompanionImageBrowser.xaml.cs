/*
 * A WPF control that lists the companion images of the selected video, warms a thumbnail cache for
 * images near the visible area, and edits the companion set through the catalog services.
 * SetVideoDetails stores the catalog services and the selection, then UpdateImageWindow binds the
 * images from the selection to image_list. FetchToCache then starts a background PrecacheThread
 * run and cancels the one before it. Drops, removals, cover and thumbnail commands call the
 * catalog service first and then UpdateCompanions, which marks the selection dirty and asks the
 * main window to refresh. Init must run before images are shown, because it sets the decode size
 * that layout estimates and prefetch both use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ZalnoNia
{
    //=================================================================================================
    // CompanionImageBrowser
    //=================================================================================================
    /// <summary>
    /// Interaction logic for CompanionImageBrowser.xaml
    /// </summary>
    public partial class CompanionImageBrowser : UserControl
    {
        /// <summary>
        /// Static, so it is shared by every instance of the control. It is written only through
        /// SetLocalServerUse.
        /// </summary>
        static bool m_UseLocalServer = false;
        //=================================================================================================
        // Data
        //=================================================================================================
        public static CompanionImageBrowser m_Instance;

        /// <summary>
        /// Set by Init and passed to each PrecacheThread run. It stays zero until Init has been
        /// called.
        /// </summary>
        static int m_DecodeDimension;

        /// <summary>
        /// Null until SetVideoDetails supplies it, and null again after ClearImages. The drag and
        /// drop handlers check it for null to refuse drops when no catalog is loaded.
        /// </summary>
        RemoteCatalogService.IVideoCatalogService m_VideoCatalog = null;
        /// <summary>
        /// When this is non-null, AddCompanionImagesAsync may choose the upload (duplex) path. When
        /// it is null, files are always added by path through m_VideoCatalog.
        /// </summary>
        RemoteCatalogUploadService.IVideoCatalogUploadService m_VideoCatalogUpload = null;

        /// <summary>
        /// Most handlers call this directly without a null check, so they assume SetVideoDetails
        /// has run since the last ClearImages.
        /// </summary>
        CVideoSelection m_SelectedVideo = null;

        /// <summary>
        /// Set when a context menu opens: from the selected companion in OnShowContextMenu, or from
        /// a single selected list item in OnShowCompanionContextMenu. It is cleared when the menu
        /// hides. Single-image commands such as covers and video thumbnail read it.
        /// </summary>
        SImageInfo m_RightClickedImage = null;
        /// <summary>
        /// Found lazily in the list's visual tree, either in OnLoaded or in GetVisibleItemIndices.
        /// ScrollChanged is hooked only at the moment this field is first set.
        /// </summary>
        ScrollViewer m_ScrollViewer = null;
        /// <summary>
        /// The list currently bound to image_list. Scroll-driven prefetch reuses it so it does not
        /// have to ask the selection again.
        /// </summary>
        List<SImageInfo> m_CurrentImages = null;
        /// <summary>
        /// Starts at MinValue so that the first scroll always passes the 200 ms throttle in
        /// OnScrollChanged.
        /// </summary>
        DateTime m_LastScrollPrefetch = DateTime.MinValue;
        /// <summary>
        /// Compared with the current video id to decide whether a reload keeps the scroll offset.
        /// MinValue also stands for "no selection", so a reload with no video never counts as the
        /// same video.
        /// </summary>
        long m_LastShownVideoId = long.MinValue;
        /// <summary>
        /// Static, so hiding the file menu in one instance also hides it in the context menus of
        /// all instances.
        /// </summary>
        static bool m_HideFileMenu = false;

        /// <summary>
        /// Holds the latest background prefetch run. Nothing in the control waits on it.
        /// </summary>
        Task m_PrefetchTask = null;
        /// <summary>
        /// Replaced on each FetchToCache call after the previous source is cancelled, so at most
        /// one prefetch run is left uncancelled.
        /// </summary>
        CancellationTokenSource m_PrefetchCts = null;

        //=================================================================================================
        // functions
        //=================================================================================================

        //=================================================================================================
        // CompanionImageBrowser
        //=================================================================================================
        public CompanionImageBrowser()
        {
            // Each new instance overwrites the static reference, so it points at the most recently
            // constructed control.
            m_Instance = this;
            InitializeComponent();
            // The ListView's ScrollViewer exists only once the template has been applied, so it is
            // looked up on Loaded rather than in the constructor.
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A depth-first search of the list's visual tree. It returns null if the template has
            // not produced a ScrollViewer yet.
            m_ScrollViewer = GetScrollViewer(image_list);
            if (m_ScrollViewer != null)
            {
                // Subscribed once here. GetVisibleItemIndices subscribes only if this lookup
                // failed, so the handler is not attached twice.
                m_ScrollViewer.ScrollChanged += OnScrollChanged;
            }
        }

        /// <summary>
        /// Re-prefetches around the new viewport while the user scrolls, but at most once every 200
        /// ms.
        /// </summary>
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (m_CurrentImages != null && m_CurrentImages.Count > 0)
            {
                // ScrollChanged also fires when only the extent or viewport size changes. Only an
                // actual offset change triggers a prefetch.
                if (e.VerticalChange != 0 || e.HorizontalChange != 0)
                {
                    // Throttle example: a prefetch at t=0 ms, a scroll at 150 ms is ignored, and a
                    // scroll at 250 ms starts a new prefetch. A scroll that stops inside the
                    // window gets no further prefetch until the offset changes again.
                    if ((DateTime.Now - m_LastScrollPrefetch).TotalMilliseconds > 200)
                    {
                        m_LastScrollPrefetch = DateTime.Now;
                        // Not awaited. FetchToCache returns as soon as the background task has
                        // been started.
                        FetchToCache(m_CurrentImages);
                    }
                }
            }
        }

        //=================================================================================================
        // Init
        //=================================================================================================
        public static void Init(int decode_dimension)
        {
            // The same size feeds three places: the per-item layout estimate in
            // GetVisibleItemIndices, the converter's decode size, and the decode size passed to
            // the prefetch.
            SImageInfo.m_ThumbnailSize = decode_dimension;

            CompanionImageCacheConverter.SetDecodeDimension(decode_dimension);

            m_DecodeDimension = decode_dimension;
        }
        //=================================================================================================
        // UnloadAllImages
        //=================================================================================================
        public void UnloadAllImages()
        {
            // Clears the selection held by the video object and unbinds the list. Unlike
            // ClearImages, it keeps the catalog services and the selected video.
            if (m_SelectedVideo != null)
            {
                m_SelectedVideo.ClearImageSelection();
            }
            // Unbinding here leaves m_CurrentImages untouched, so a later scroll prefetch still
            // refers to the previous list.
            image_list.ItemsSource = null;
        }
        //=================================================================================================
        // SetLocalServerUse
        //=================================================================================================
        public static void SetLocalServerUse(bool use_local_server)
        {
            // Static setter, so it affects every instance.
            m_UseLocalServer = use_local_server;
        }
        //=================================================================================================
        // SetFileMenuVisible
        //=================================================================================================
        public void SetFileMenuVisible(bool visible)
        {
            // Stored so that OnShowCompanionContextMenu keeps the item collapsed each time the
            // menu is rebuilt. The item is also hidden immediately below.
            m_HideFileMenu = !visible;
            id_thumb_edit_file.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
        //=================================================================================================
        // ClearImages
        //=================================================================================================
        public async Task ClearImages()
        {
            // Resets the control to the no-video state. After this, m_SelectedVideo is null, so
            // handlers that use it must not run until SetVideoDetails is called again.
            image_list.ItemsSource = null;
            m_SelectedVideo = null;
            m_VideoCatalog = null;
            m_VideoCatalogUpload = null;
            // With no video there is no folder to scan.
            scan_btn.IsEnabled = false;

            // Awaits a completed task only so the method keeps an awaitable signature for its
            // callers.
            await Task.CompletedTask;
        }
        //=================================================================================================
        // SetVideoDetails
        //=================================================================================================
        public async Task SetVideoDetails(RemoteCatalogService.IVideoCatalogService video_catalog, RemoteCatalogUploadService.IVideoCatalogUploadService video_catalog_upload, CVideoSelection selected_video)
        {
            // Unbinds right away so the previous video's images are not shown while the new ones
            // load.
            image_list.ItemsSource = null;

            // Only a non-negative VideoID enables the folder scan. Any negative id disables it.
            if (selected_video.VideoID >= 0)
            {
                scan_btn.IsEnabled = true;
            }
            else
            {
                scan_btn.IsEnabled = false;
            }

            m_VideoCatalog = video_catalog;
            m_VideoCatalogUpload = video_catalog_upload;

            m_SelectedVideo = selected_video;

            // The count is reset to 0 first. UpdateImageWindow sets the real count only if the
            // control is visible, so a hidden control reports 0.
            MainWindow.m_MainWindow.SetInfoNofCompanionImages(0);

            // If the control is hidden, this does nothing and the list stays empty until
            // OnVisibilityChanged calls UpdateImageWindow again.
            await UpdateImageWindow();
        }
        //=================================================================================================
        // UpdateCompanions
        //=================================================================================================
        async Task UpdateCompanions()
        {
            // Marks the cached companion list as stale before the refresh, so the next
            // GetAllImages reflects the catalog change.
            m_SelectedVideo.SetCompanionsDirty();
            await MainWindow.m_MainWindow.RefreshCompanionWindow();
        }
        //=================================================================================================
        // UpdateImageWindowDispatch
        //=================================================================================================
        async Task UpdateImageWindowDispatch()
        {
            // Thin async wrapper that forwards to UpdateImageWindow.
            await UpdateImageWindow();
        }
        //=================================================================================================
        // UpdateImageWindow
        //=================================================================================================
        public async Task UpdateImageWindow()
        {
            // A hidden control skips all loading. OnVisibilityChanged calls this again when the
            // control is shown.
            if (IsVisible == true)
            {
                // Save scroll position and video ID before clearing
                long current_video_id = m_SelectedVideo != null ? m_SelectedVideo.VideoID : long.MinValue;
                // The offset is kept only when the same video is reloaded, for example after
                // adding or removing images. A different video starts at the top.
                bool same_video = (current_video_id == m_LastShownVideoId);
                // The offset must be read before the list is unbound below, because clearing
                // ItemsSource resets the scroll position.
                double saved_offset = (same_video && m_ScrollViewer != null) ? m_ScrollViewer.VerticalOffset : 0;

                // Both the binding and the prefetch source are cleared, so a scroll during the
                // await below cannot start a prefetch on the old list.
                image_list.ItemsSource = null;
                m_CurrentImages = null;

                if (m_SelectedVideo != null)
                {
                    // The await lets other UI work run before the list is bound again.
                    List<SImageInfo> all_images = await m_SelectedVideo.GetAllImages();
                    m_CurrentImages = all_images;
                    image_list.ItemsSource = all_images;
                    // Updated only when a video is loaded, so the next reload of the same video
                    // can restore its offset.
                    m_LastShownVideoId = current_video_id;

                    // Reports how many companion images the bound list holds.
                    MainWindow.m_MainWindow.SetInfoNofCompanionImages(all_images.Count);

                    // Restore scroll position after layout is complete
                    if (saved_offset > 0)
                    {
                        // Queued at Loaded priority so it runs after the new items have been laid
                        // out. Scrolling before layout would clamp the offset to the empty extent.
                        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                        {
                            // The ScrollViewer may still be missing if the control never finished
                            // loading, so the call is null-conditional.
                            m_ScrollViewer?.ScrollToVerticalOffset(saved_offset);
                        }));
                    }

                    // Prefetch once the images have been laid out
                    Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                    {
                        // Also runs at Loaded priority, so GetVisibleItemIndices measures the
                        // viewport with the new items in place.
                        FetchToCache(all_images);
                    }));
                }
            }
        }
        //=================================================================================================
        // FetchToCache
        //=================================================================================================
        async Task FetchToCache(List<SImageInfo> all_images)
        {
            // Cancel any existing prefetch
            if (m_PrefetchCts != null)
            {
                // Cancelling stops the old PrecacheThread at its next batch boundary. Image loads
                // already running in that batch are not interrupted.
                m_PrefetchCts.Cancel();
                m_PrefetchCts.Dispose();
            }

            // A fresh source for each call, so only the newest prefetch keeps an uncancelled
            // token.
            m_PrefetchCts = new CancellationTokenSource();
            // The token is captured before Task.Run, so the background work holds its own copy and
            // does not reread m_PrefetchCts.
            var token = m_PrefetchCts.Token;

            // Get visible item indices and prioritize them
            var visibleIndices = GetVisibleItemIndices();

            // The visible indices are computed on the UI thread before this point because they
            // read WPF controls. Passing the token to Task.Run means a cancellation that arrives
            // before the task starts skips it entirely.
            m_PrefetchTask = Task.Run(async () =>
            {
                await PrecacheThread(all_images, m_DecodeDimension, visibleIndices, token);
            }, token);
        }
        //=================================================================================================
        // GetVisibleItemIndices - Get indices of items currently visible in the ListView
        //=================================================================================================
        HashSet<int> GetVisibleItemIndices()
        {
            // Returns the estimated indices of on-screen items. An empty set means "no priority",
            // and PrecacheThread treats that as a window starting at index 0.
            var visible = new HashSet<int>();
            try
            {
                // With no items there is nothing to measure, and the empty set is returned.
                int item_count = image_list.Items.Count;
                if (item_count == 0) return visible;

                // Get thumbnail dimensions
                int item_height = (int)SImageInfo.m_ThumbnailSize + 10; // padding
                // Each item is assumed to take the thumbnail size plus 10 px in both directions.
                // For example, a thumbnail size of 150 gives 160 px cells. This is an estimate and
                // does not measure the item containers.
                int item_width = (int)SImageInfo.m_ThumbnailSize + 10;

                // Get the ScrollViewer and its properties
                var scrollViewer = m_ScrollViewer ?? GetScrollViewer(image_list);
                // Catches the case where OnLoaded ran before the template existed. The
                // ScrollViewer found here is adopted and hooked once.
                if (scrollViewer != null)
                {
                    if (m_ScrollViewer == null)
                    {
                        m_ScrollViewer = scrollViewer;
                        m_ScrollViewer.ScrollChanged += OnScrollChanged;
                    }
                }

                // A zero viewport means the list has not been laid out yet. The fallback assumes
                // the top of the list is visible, using ActualWidth and ActualHeight or 400×300
                // when those are zero. Example: 400×300 with 160 px cells gives 2 per row and 1+1
                // = 2 rows, so indices 0 to 3.
                if (scrollViewer == null || scrollViewer.ViewportWidth == 0 || scrollViewer.ViewportHeight == 0)
                {
                    // Fallback: estimate visible items, don't prioritize
                    double fallback_width = image_list.ActualWidth > 0 ? image_list.ActualWidth : 400;
                    double fallback_height = image_list.ActualHeight > 0 ? image_list.ActualHeight : 300;
                    int fallback_items_per_row = Math.Max(1, (int)(fallback_width / item_width));
                    int rows_visible = Math.Max(1, (int)(fallback_height / item_height) + 1);
                    int visible_count = fallback_items_per_row * rows_visible;
                    for (int i = 0; i < Math.Min(visible_count, item_count); i++)
                    {
                        visible.Add(i);
                    }
                    return visible;
                }

                // The offset is turned into a fraction of the extent and mapped onto the row
                // count, so it does not depend on cell height matching the real layout.
                double offset = scrollViewer.VerticalOffset;
                double viewport_height = scrollViewer.ViewportHeight;
                // A zero extent gives a progress of 0, so the estimate falls back to the first
                // rows.
                double extent_height = scrollViewer.ExtentHeight;

                // Estimate items per row based on viewport width
                int items_per_row = Math.Max(1, (int)(scrollViewer.ViewportWidth / item_width));

                // Calculate scroll progress
                double scroll_progress = extent_height > 0 ? (offset / extent_height) : 0;

                // Calculate total rows
                int total_rows = (int)Math.Ceiling((double)item_count / items_per_row);

                // Calculate first visible row based on scroll position
                int first_visible_row = (int)(scroll_progress * total_rows);

                // Calculate visible rows in viewport
                int visible_rows = (int)Math.Ceiling(viewport_height / item_height) + 1;

                // Calculate visible item indices
                int end_row = Math.Min(first_visible_row + visible_rows, total_rows);

                // Worked example: 100 items and an 800 px viewport width with 160 px cells give 5
                // per row and 20 rows. An offset of 1600 in a 3200 extent is progress 0.5, so the
                // first row is 10. A viewport height of 480 gives 3+1 = 4 rows, end_row is 14, and
                // the indices are 50 to 69.
                int start_idx = first_visible_row * items_per_row;
                {
                    // Clamped to item_count so a partial last row does not yield indices past the
                    // list.
                    int end_idx = Math.Min(end_row * items_per_row, item_count);
                    for (int i = start_idx; i < end_idx; i++)
                    {
                        visible.Add(i);
                    }
                }
            }
            catch
            {
                // Ignore errors - fall back to no prioritization
            }
            // If an exception occurs part-way through, the indices gathered so far are returned.
            return visible;
        }
        //=================================================================================================
        // GetScrollViewer - Find ScrollViewer in visual tree
        //=================================================================================================
        ScrollViewer GetScrollViewer(DependencyObject obj)
        {
            // Checks the node itself first, so passing a ScrollViewer returns it unchanged.
            // Otherwise the children are searched depth-first, and the first match on any branch
            // wins.
            if (obj is ScrollViewer)
                return obj as ScrollViewer;

            // Before the template is applied the node has no visual children, so the search ends
            // with null.
            int child_count = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < child_count; i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                var result = GetScrollViewer(child);
                if (result != null)
                    return result;
            }
            return null;
        }
        //=================================================================================================
        // PrecacheThread
        //=================================================================================================
        async Task PrecacheThread(List<SImageInfo> prefetch_images, int decode_dimension, HashSet<int> visibleIndices, CancellationToken token)
        {
            // Runs on a thread-pool thread. It decodes images near the viewport in small
            // concurrent batches and stops between batches once the token is cancelled.
            try
            {
                // Dynamic pre-cache: load ±50 images around visible area
                int visibleMin = visibleIndices.Count > 0 ? visibleIndices.Min() : 0;
                // With an empty set both bounds are 0, so the window covers indices 0 to 50.
                int visibleMax = visibleIndices.Count > 0 ? visibleIndices.Max() : 0;

                int preCacheBefore = 50;
                int preCacheAfter = 50;

                // Window of up to 50 items on each side of the visible range. Example: visible
                // indices 50 to 69 in a 200-item list give start 0 and end 119.
                int start = Math.Max(0, visibleMin - preCacheBefore);
                // For an empty list, end is −1, so the loop below never runs and the method
                // returns at the count check.
                int end = Math.Min(prefetch_images.Count - 1, visibleMax + preCacheAfter);

                var prioritizedImages = new List<SImageInfo>();
                for (int i = start; i <= end; i++)
                {
                    // Items in the visible range are skipped, as are items whose path the main
                    // window already reports as cached. Only off-screen items that are not cached
                    // yet are queued, nearest-first by index.
                    if (!visibleIndices.Contains(i) && !MainWindow.m_MainWindow.IsCachedCompanionThumbImage(prefetch_images[i].Path))
                    {
                        prioritizedImages.Add(prefetch_images[i]);
                    }
                }

                // Nothing to load, so no batches are started.
                if (prioritizedImages.Count == 0) return;

                // Process in batches
                int batchSize = 4;
                // Four images load concurrently per batch. Cancellation is checked only at the
                // start of each batch.
                for (int i = 0; i < prioritizedImages.Count; i += batchSize)
                {
                    if (token.IsCancellationRequested) break;

                    // Each batch takes the next four entries in index order. The last batch may be
                    // smaller.
                    var batch = prioritizedImages.Skip(i).Take(batchSize).ToList();
                    var tasks = batch.Select(async sinfo =>
                    {
                        try
                        {
                            // The returned image is not used here. ConfigureAwait(false) keeps the
                            // continuation on the thread pool instead of the UI thread.
                            await ImageUtils.LoadPathToSourceAsync(sinfo.Path, decode_dimension).ConfigureAwait(false);
                            // The notification is marshalled to the control's dispatcher because
                            // the SImageInfo items are bound to the list. It is queued and not
                            // awaited.
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                sinfo.NotifyImageCached();
                            }));
                        }
                        catch { }
                    });

                    // The next batch starts only after all four loads in this one have finished or
                    // failed.
                    await Task.WhenAll(tasks).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancelled, ignore
            }
        }
        //=================================================================================================
        // OnListPreviewRightButtonDown
        //=================================================================================================
        void OnListPreviewRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the element that was clicked to the ListViewItem that
            // contains it. A click on empty space ends with obj null and changes nothing.
            DependencyObject obj = e.OriginalSource as DependencyObject;
            while (obj != null && !(obj is ListViewItem))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }

            // An item that is already selected keeps the current multi-selection, so
            // right-clicking inside a group opens the context menu for the whole group.
            if (obj is ListViewItem item && !item.IsSelected)
            {
                // Deselect others
                image_list.SelectedItems.Clear();

                // Select this item
                item.IsSelected = true;
            }
        }
        //=================================================================================================
        // OnSelectionChanged
        //=================================================================================================
        async void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only the first newly added item becomes the selected companion. Removals alone
                // are ignored, and after SelectAll only the first of the added items is passed on.
                if (e.AddedItems.Count > 0)
                {
                    // The `as` cast yields null for an item that is not an SImageInfo, and that
                    // null is passed to SetSelectedCompanion.
                    SImageInfo sinfo = e.AddedItems[0] as SImageInfo;
                    await m_SelectedVideo.SetSelectedCompanion(sinfo);
                }
            }
            catch (Exception Ex)
            {
                // Failures are only written to the console. The selection in the list stays as the
                // user left it.
                Console.Write("Error getting image : " + Ex.Message);
            }
        }
        private void ItemsControl_CleanUpVirtualizedItem(object sender, CleanUpVirtualizedItemEventArgs e)
        {
            // Only logs that a virtualized container was recycled.
            Console.WriteLine("Cleanup_virtualized_item");
        }
        //=================================================================================================
        // OnDropFile
        //=================================================================================================
        async void OnDropFile(object sender, DragEventArgs e)
        {
            // Drops are ignored entirely when editing is not allowed.
            if (!MainWindow.m_MainWindow.CanEdit())
                return;
            // A drop needs a file list, a loaded catalog and a selected video. The same conditions
            // decide the drag effect in OnDragOver.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true) && m_VideoCatalog != null && m_SelectedVideo.IsSelection())
            {
                List<string> file_paths = new List<string>();
                // Expands dropped folders and zip files into image paths and zip entry paths.
                GetDroppedImages(e.Data, ref file_paths);

                // Filter out thumbnail/icon images if setting is enabled (do on background thread)
                var settings = MainWindow.m_MainWindow.GetApplicationSettings();
                // The settings object is read once, and the lambda uses that same object on the
                // background thread.
                if (settings.SkipCompanionThumbnails)
                {
                    // Only paths that IsThumbnailImage rejects are kept. The filter result
                    // replaces the list before the upload.
                    file_paths = await Task.Run(() =>
                        file_paths.Where(p => !AddVideos.IsThumbnailImage(p, settings)).ToList());
                }

                // The id comes from the selection at drop time. An empty path list still goes
                // through the upload decision.
                await AddCompanionImages(m_SelectedVideo.VideoID, file_paths.ToArray());
                await UpdateCompanions();
            }
        }

        //=================================================================================================
        // AddCompanionImages
        //=================================================================================================
        async Task AddCompanionImages(long video_id, string[] file_paths)
        {
            // Plain forwarder to AddCompanionImagesAsync.
            await AddCompanionImagesAsync(video_id, file_paths);
        }
        //=================================================================================================
        // AddCompanionImagesAsync - Select between the BL Remote Service and the Duplex Service
        //=================================================================================================
        async Task AddCompanionImagesAsync(long video_id, string[] file_paths)
        {
            // Chooses the upload route. With no upload service the files are added by path. With
            // an upload service they are streamed, unless the server is on this machine, its
            // config loads, and every file sits under its local photo root.
            bool use_bl_remote_service = true;

            // Decide which upload service to use
            if (m_VideoCatalogUpload != null)
            {
                // An upload service is available, so streaming becomes the default for this call.
                use_bl_remote_service = false;

                // Check if the loaded catalog is on the local machine - if it is, use the BL_Service for quicker uploading
                if (MainWindow.m_MainWindow.GetApplicationSettings().IsRemoteServerLocal())
                {
                    Host.ServerConfiguration server_config = MainWindow.LoadServerConfig();
                    if (server_config != null)
                    {
                        // Provisionally switches back to adding by path. Any file outside the root
                        // below reverts to streaming.
                        use_bl_remote_service = true;

                        // Both sides are lowered so the prefix test ignores case. Example: root
                        // "d:\photos" matches "D:\Photos\a.jpg". An empty file list passes,
                        // because the loop never runs.
                        string root = server_config.PhotoFileLocalRootNoCloud.ToLower();
                        foreach (string image_path in file_paths)
                        {
                            // Ensure all the files being uploaded are in photo file root
                            if (!image_path.ToLower().StartsWith(root, StringComparison.InvariantCulture))
                            {
                                use_bl_remote_service = false;
                                // One file outside the root is enough to stream the whole set.
                                break;
                            }
                        }
                    }
                }
            }

            if (use_bl_remote_service)
            {
                // An exception ends the loop, so files after a failing one are not added. One
                // message reports the failure.
                try
                {
                    foreach (string image_path in file_paths)
                    {
                        // The catalog stores cloud-form paths, so each local path is converted
                        // before it is sent.
                        string cloud_path = CloudStorage.m_GlobalCloudStorage.ConvertToCloudPath(image_path);
                        await m_VideoCatalog.AddCompanionImageAsync(m_SelectedVideo.VideoID, cloud_path, "");
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format((Application.Current.TryFindResource("Dialog_FailedAddCompanionImages_Message") as string) ?? "Failed to add companion images\n{0}", e.Message));
                }
            }
            else
            {
                // Use the Duplex Service to upload the images
                foreach (string path in file_paths)
                {
                    // Declared outside the try so the catch block can close a stream that was
                    // opened before the upload failed.
                    Stream video_file_stream = null;
                    try
                    {
                        // Parsed for every path, but the result is used only when the path names a
                        // zip entry.
                        var (zip_path, entry_path) = ZipImageHelper.ParseZipEntryPath(path);
                        // A zip entry path is read from inside the archive. Any other path is
                        // opened read-only with shared read, so other readers are not blocked.
                        video_file_stream = ZipImageHelper.IsZipEntryPath(path)
                            ? ZipImageHelper.GetImageStreamFromZipEntry(zip_path, entry_path)
                            : new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                        // Each upload starts at byte 0 with UploadID 0. The service's response
                        // carries the id assigned to the uploaded data.
                        RemoteCatalogUploadService.ResponseFile response_file = new RemoteCatalogUploadService.ResponseFile();
                        response_file.byteStart = 0;
                        response_file.FileByteStream = video_file_stream;
                        response_file.UploadID = 0;

                        var upload_image_task = m_VideoCatalogUpload.UploadFileAsync(response_file);
                        await upload_image_task;
                        // The task has already completed by the await above, so reading Result
                        // does not block.
                        long updloaded_image_id = upload_image_task.Result.UploadID;

                        upload_image_task.Dispose();

                        // The stream is closed before the accept call so the file is not held open
                        // during the second round trip. It is then nulled so the catch does not
                        // close it twice.
                        if (video_file_stream != null)
                            video_file_stream.Close();
                        video_file_stream = null;

                        // Links the uploaded data to the video and records the original path with
                        // it.
                        await m_VideoCatalogUpload.AcceptUploadedImageAsync(updloaded_image_id, video_id, path);
                    }
                    catch (Exception e)
                    {
                        if (video_file_stream != null)
                            video_file_stream.Close();

                        MessageBox.Show(string.Format((Application.Current.TryFindResource("Dialog_ErrorUploadingImage_Message") as string) ?? "Error uploading image to remote Catalog: {0}", e.Message));
                        // The first failure shows a message and stops the remaining uploads. Files
                        // uploaded before it stay in the catalog.
                        break;
                    }
                    video_file_stream = null;
                }
            }

            // Runs on both routes and after failures too, so the list reflects whatever was added.
            await UpdateCompanions();
        }

        //=================================================================================================
        // GetDroppedImages - Collect the dropped image files, zip images and folder images
        //=================================================================================================
        private void GetDroppedImages(IDataObject data, ref List<string> file_paths)
        {
            // Collects images from the drop. Image files are added as they are, zip files
            // contribute their image entries, and folders are scanned for both. Anything else is
            // ignored.
            string[] dropped_files = (string[])data.GetData(DataFormats.FileDrop, true);
            foreach (var path in dropped_files)
            {
                if (FileUtilities.IsImageFile(path))
                    file_paths.Add(path);
                else if (ZipImageHelper.IsZipFile(path))
                {
                    var zipImages = ZipImageHelper.GetImagesFromZip(path);
                    file_paths.AddRange(zipImages);
                }
                else
                {
                    if (System.IO.Directory.Exists(path))
                    {
                        // GetFiles reads only the top level, so images in subfolders are not
                        // collected.
                        string[] file_list = System.IO.Directory.GetFiles(path);

                        foreach (var file in file_list)
                        {
                            if (FileUtilities.IsImageFile(file))
                                file_paths.Add(file);
                            else if (ZipImageHelper.IsZipFile(file))
                            {
                                var zipImages = ZipImageHelper.GetImagesFromZip(file);
                                file_paths.AddRange(zipImages);
                            }
                        }
                    }
                }
            }
        }
        //=================================================================================================
        // RemoveImage_Click
        //=================================================================================================
        async void RemoveImage_Click(object sender, RoutedEventArgs e)
        {
            if (!MainWindow.m_MainWindow.CanEdit())
                return;

            // Relies on the context menu having set m_RightClickedImage. The id is read before the
            // try block.
            int image_id = m_RightClickedImage.ID;
            try
            {
                await m_VideoCatalog.RemoveVideoCompanionImageAsync(image_id);
                // The list is refreshed only after a successful removal. A failure is only logged.
                await UpdateCompanions();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to delete companion image:" + ex.Message);
            }
        }

        //=================================================================================================
        // OnShowContextMenu
        //=================================================================================================
        private void OnShowContextMenu(object sender, RoutedEventArgs e)
        {
            // Takes the image from the video's selected companion rather than from the list, so it
            // follows OnSelectionChanged.
            var selection = m_SelectedVideo.GetSelectedCompanion();
            m_RightClickedImage = selection;
        }
        //=================================================================================================
        // OnHideContextMenu
        //=================================================================================================
        private void OnHideContextMenu(object sender, RoutedEventArgs e)
        {
            // Cleared on close so later commands cannot act on an image chosen for an earlier
            // menu.
            m_RightClickedImage = null;
        }
        //=================================================================================================
        // OnSetAsVideoThumbnail
        //=================================================================================================
        private async void OnSetAsVideoThumbnail(object sender, RoutedEventArgs e)
        {
            if (!MainWindow.m_MainWindow.CanEdit())
                return;

            try
            {
                // Stays null when several images were selected, in which case this command does
                // nothing.
                if (m_RightClickedImage != null)
                {
                    string image_path = m_RightClickedImage.Path;
                    await MainWindow.m_MainWindow.SetImageAsVideoThumbnail(image_path);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to set video thumbnail:" + ex.Message);
            }
        }

        //=================================================================================================
        // OnEditActor
        //=================================================================================================
        private async void OnEditActor(object sender, RoutedEventArgs e)
        {
            SImageInfo sinfo = m_SelectedVideo.GetSelectedCompanion();
            // Only actor images open the actor dialog. The companions are refreshed after the
            // dialog closes.
            if (sinfo.IsActorImage)
            {
                int actor_id = sinfo.ActorID;
                await MainWindow.m_MainWindow.ShowActorDialog(actor_id);
                await UpdateCompanions();
            }
        }
        //=================================================================================================
        // OnCompanionDragEnter
        //=================================================================================================
        private void OnCompanionDragEnter(object sender, DragEventArgs e)
        {
            // Refuses the drag when no catalog is loaded or no companion is selected. Otherwise
            // the effects passed in are left unchanged.
            if (m_VideoCatalog == null || m_SelectedVideo.GetSelectedCompanion() == null)
                e.Effects = DragDropEffects.None;
            // Marked handled in both cases, so the event does not continue to the parent elements.
            e.Handled = true;
        }
        //=================================================================================================
        // OnCompanionDragLeave
        //=================================================================================================
        private void OnCompanionDragLeave(object sender, DragEventArgs e)
        {
        }

        //=================================================================================================
        // OnRemoveSelectedCompanionImages
        //=================================================================================================
        async void OnRemoveSelectedCompanionImages(object sender, RoutedEventArgs e)
        {
            if (!MainWindow.m_MainWindow.CanEdit())
                return;

            // Check if the shift key is held to remove the images from all videos
            bool remove_from_all_videos = false;
            // Holding either Shift key at click time deletes the image file entries from every
            // video instead of only unlinking them from this one.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                remove_from_all_videos = true;

            await RemoveSelectedCompanionImages(remove_from_all_videos);
        }

        //=================================================================================================
        // OnRemoveAllCompanionImages
        //=================================================================================================
        private async void OnRemoveAllCompanionImages(object sender, RoutedEventArgs e)
        {
            if (!MainWindow.m_MainWindow.CanEdit())
                return;

            bool remove_from_all_videos = false;

            // Select all items in the list
            image_list.SelectAll();
            // SelectAll also raises OnSelectionChanged before the removal starts. Removal here is
            // per video, so actor images are kept and reported afterwards.
            await RemoveSelectedCompanionImages(remove_from_all_videos);
        }


        //=================================================================================================
        // RemoveSelectedCompanionImages
        //=================================================================================================
        async Task RemoveSelectedCompanionImages(bool remove_from_all_videos)
        {
            // Set when an actor image is skipped, so the user is told once after the loop rather
            // than once for each image.
            bool was_actor_image_removed = false;

            // Set when the video's selected companion is among the removed images, so the
            // selection is cleared once after the loop.
            bool reset_companion = false;

            // Captured before the loop, because the selection is reset only after all removals are
            // done.
            var selected_companion = m_SelectedVideo.GetSelectedCompanion();

            // Remove all the selected images
            foreach (SImageInfo selected_item in image_list.SelectedItems)
            {
                try
                {
                    // Removing from all videos deletes by path and does not skip actor images.
                    if (remove_from_all_videos)
                    {
                        await m_VideoCatalog.DeleteImageCompanionFileAsync(selected_item.Path);
                        // The captured companion is set to null after a match, so the reset is
                        // requested only once.
                        if (selected_companion != null && selected_companion.ID == selected_item.ID)
                        {
                            reset_companion = true;
                            selected_companion = null;
                        }
                    }
                    else
                    {
                        // Per-video removal skips actor images and only records that one was
                        // present.
                        if (!selected_item.IsActorImage)
                        {
                            // Dont remove actor images
                            await m_VideoCatalog.RemoveVideoCompanionImageAsync(selected_item.ID);
                            if (selected_companion != null && selected_companion.ID == selected_item.ID)
                            {
                                reset_companion = true;
                                selected_companion = null;
                            }
                        }
                        else
                        {
                            was_actor_image_removed = true;
                        }
                    }

                }
                catch (Exception ex)
                {
                    // A failure is logged and the loop goes on to the next selected item.
                    Console.WriteLine("Failed to delete companion image:" + ex.Message);
                }
            }

            // Cleared before the refresh so the refreshed view does not point at a removed image.
            if (reset_companion)
            {
                await m_SelectedVideo.SetSelectedCompanion(null);
            }

            // Refreshes before the dialog, so the list is already updated while the message is
            // shown.
            await UpdateCompanions();

            // Tells the user that actor images have to be removed through the actor instead.
            if (was_actor_image_removed)
            {
                string title = Application.Current.TryFindResource("Dialog_RemoveCompanion_Title") as string ?? "Remove companion image";
                string message = (Application.Current.TryFindResource("Dialog_RemoveActorCompanion_Message") as string) ?? "Atleast one of the companion images was an actor companion image\nRemove the companion image from the Actor";
                FvcDialog dlg = new FvcDialog(title, message);
                dlg.ShowDialog();
            }
        }

        //=================================================================================================
        // OnShowCompanionContextMenu
        //=================================================================================================
        private void OnShowCompanionContextMenu(object sender, RoutedEventArgs e)
        {
            // Handled here so the opening menu is not processed further up the tree.
            e.Handled = true;
            bool atleast_one_selected = false;
            bool is_zip_image = false;
            // Three cases: no selection collection, exactly one item, or any other count. Zero
            // selected items also takes the last branch, with the right-clicked image null and no
            // zip entries.
            if (image_list.SelectedItems == null)
            {
                m_RightClickedImage = null;
            }
            else if (image_list.SelectedItems.Count == 1)
            {
                // A single selection sets the right-clicked image, which enables the cover and
                // thumbnail commands and checks it for a zip entry.
                m_RightClickedImage = (SImageInfo)image_list.SelectedItems[0];
                atleast_one_selected = true;
                is_zip_image = ZipImageHelper.IsZipEntryPath(m_RightClickedImage.Path);
            }
            else
            {
                // Several images selected: single-image commands get a null image. The loop only
                // looks for a zip entry, and atleast_one_selected stays false.
                m_RightClickedImage = null;
                foreach (var item in image_list.SelectedItems)
                {
                    if (ZipImageHelper.IsZipEntryPath(((SImageInfo)item).Path))
                    {
                        is_zip_image = true;
                        break;
                    }
                }
            }

            ContextMenu menu = sender as ContextMenu;
            // Every item starts enabled or disabled by atleast_one_selected. The named items below
            // then override that default.
            int menu_item_count = menu.Items.Count;
            for (int idx = 0; idx < menu_item_count; idx++)
            {
                MenuItem sub_item = menu.Items.GetItemAt(idx) as MenuItem;

                // Default for items without a special rule: enabled only when exactly one image is
                // selected.
                sub_item.IsEnabled = atleast_one_selected;

                if (sub_item.Name == "id_companion_remove")
                {
                    // Removal is disabled whenever a zip entry is involved. Zip images are removed
                    // through the archive command instead.
                    sub_item.IsEnabled = !is_zip_image;
                }
                else if (sub_item.Name == "id_companion_remove_all")
                {
                    // Remove-all appears only when the list holds more than one image. When shown,
                    // it is enabled even with no selection.
                    sub_item.Visibility = image_list.Items.Count > 1 ? Visibility.Visible : Visibility.Collapsed; // Only show if more than one image
                    sub_item.IsEnabled = true;
                }
                else if (sub_item.Name == "id_companion_remove_zip")
                {
                    // The archive command appears only when a selected image is a zip entry.
                    sub_item.Visibility = is_zip_image ? Visibility.Visible : Visibility.Collapsed;
                    sub_item.IsEnabled = true;
                }
                else if (sub_item.Name == "id_thumb_scan")
                {
                    sub_item.IsEnabled = true;
                }
                else if(sub_item.Name == "id_thumb_preferences")
                {
                    sub_item.IsEnabled = true;
                }
                else if (sub_item.Name == "id_thumb_edit_file")
                {
                    // The static hide flag wins. Otherwise the file submenu is shown and disabled
                    // for zip entries.
                    if (m_HideFileMenu == true)
                    {
                        sub_item.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        sub_item.Visibility = Visibility.Visible;
                        sub_item.IsEnabled = !is_zip_image;
                    }
                }

                // The Delete sub-item must be disabled for zip images
                int submenucount = sub_item.Items.Count;
                // Inside each submenu, Delete follows the zip rule and every other entry follows
                // the single-selection rule.
                for (int i = 0; i < submenucount; i++)
                {
                    MenuItem item = (MenuItem)sub_item.Items.GetItemAt(i);
                    if (item.Name == "id_delete")
                    {
                        item.IsEnabled = !is_zip_image;
                    }
                    else
                    {
                        item.IsEnabled = atleast_one_selected;
                    }
                }
            }
        }
        //=================================================================================================
        // OnRemoveZipArchive
        //=================================================================================================
        private async void OnRemoveZipArchive(object sender, RoutedEventArgs e)
        {
            if (!MainWindow.m_MainWindow.CanEdit())
                return;

            // Collect the zip file paths from the selected ZIP images
            var zipPaths = new HashSet<string>();
            // Gathers the distinct archives, lowercased so the same archive with different casing
            // counts once.
            if (image_list.SelectedItems != null && image_list.SelectedItems.Count > 0)
            {
                foreach (SImageInfo sinfo in image_list.SelectedItems)
                {
                    if (ZipImageHelper.IsZipEntryPath(sinfo.Path))
                    {
                        var (zipPath, _) = ZipImageHelper.ParseZipEntryPath(sinfo.Path);
                        zipPaths.Add(zipPath.ToLowerInvariant());
                    }
                }
            }

            // With no zip entry selected there is nothing to remove.
            if (zipPaths.Count == 0)
                return;

            // Remove all companion images that belong to the same zip files
            var allImages = await m_SelectedVideo.GetAllImages();
            // All images of the video are scanned, not only the selected ones. Selecting one entry
            // of an archive therefore removes every entry from that archive.
            var imagesToRemove = new List<int>();
            foreach (var img in allImages)
            {
                if (ZipImageHelper.IsZipEntryPath(img.Path))
                {
                    var (zipPath, _) = ZipImageHelper.ParseZipEntryPath(img.Path);
                    if (zipPaths.Contains(zipPath.ToLowerInvariant()))
                    {
                        imagesToRemove.Add(img.ID);
                    }
                }
            }

            // The first failing removal stops the loop. Ids removed before it stay removed.
            try
            {
                foreach (int id in imagesToRemove)
                {
                    await m_VideoCatalog.RemoveVideoCompanionImageAsync(id);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to remove zip companion images:" + ex.Message);
            }

            // The refresh runs even after a failure so the list shows what was actually removed.
            m_SelectedVideo.SetCompanionsDirty();
            await MainWindow.m_MainWindow.RefreshCompanionWindow();
        }

        //=================================================================================================
        // OnHideCompanionContextMenu
        //=================================================================================================
        private void OnHideCompanionContextMenu(object sender, RoutedEventArgs e)
        {

        }

        //=================================================================================================
        // OnDragOver
        //=================================================================================================
        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Handled up front, with no drop allowed unless the checks below find at least one
            // image.
            e.Handled = true;
            e.Effects = DragDropEffects.None;

            // The same catalog and selection conditions as OnDropFile.
            if (m_VideoCatalog != null && m_SelectedVideo.IsNoSelection() == false &&
                e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                List<string> file_paths = new List<string>();
                // Runs on every drag-over event, which reads dropped folders and zip contents each
                // time the pointer moves.
                GetDroppedImages(e.Data, ref file_paths);
                if (file_paths.Count >= 1)
                {
                    // Move is shown only when the drop would yield at least one image.
                    e.Effects = DragDropEffects.Move;
                }
            }
        }
        //=================================================================================================
        // OpenImageFolder
        //=================================================================================================
        void OpenImageFolder(string path)
        {
            // An empty path is skipped. Otherwise Explorer opens the containing folder with the
            // file highlighted.
            if (path != "")
            {
                // Open Windows shell to the directory and highlight the file
                try
                {
                    // The path is quoted so spaces in it do not split the /select argument.
                    Process.Start("explorer.exe", "/select,\"" + path + "\"");
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    // A failure to start Explorer is shown in a dialog instead of being logged.
                    string title = Application.Current.TryFindResource("Dialog_OpenFolder_Title") as string ?? "Open Folder";
                    string msg = (Application.Current.TryFindResource("Dialog_CommandError_Message") as string) ?? "Command: {0}";
                    FvcDialog dlg = new FvcDialog(title, string.Format(msg, ex.Message));
                    dlg.ShowDialog();
                }
            }
        }
        //=================================================================================================
        // OnThumbImageFileView
        //=================================================================================================
        private void OnThumbImageFileView(object sender, RoutedEventArgs e)
        {
            // Uses only the first selected item, even when several are selected.
            if (image_list.SelectedItems != null)
            {
                SImageInfo sselected = ((SImageInfo)image_list.SelectedItems[0]);
                FileUtilities.ViewImage(sselected.Path);
            }
        }
        //=================================================================================================
        // OnThumbImageFileOpenFolder
        //=================================================================================================
        private void OnThumbImageFileOpenFolder(object sender, RoutedEventArgs e)
        {
            // Failures are only logged to the console.
            try
            {
                if (image_list.SelectedItems != null)
                {
                    // Acts on the first selected image only.
                    SImageInfo image_info = ((SImageInfo)image_list.SelectedItems[0]);
                    OpenImageFolder(image_info.Path);
                }
            }
            catch (Exception Ex)
            {
                Console.WriteLine("Failed to view image file:" + Ex.Message);
            }
        }
        //=================================================================================================
        // OnThumbImageFileCopyPath
        //=================================================================================================
        private void OnThumbImageFileCopyPath(object sender, RoutedEventArgs e)
        {
            try
            {
                // The path is copied exactly as stored, so a cloud-form path is not converted.
                if (image_list.SelectedItems != null)
                {
                    SImageInfo image_info = ((SImageInfo)image_list.SelectedItems[0]);
                    // Clipboard access can throw when another process holds the clipboard. The
                    // catch below logs that.
                    Clipboard.SetText(image_info.Path);
                }
            }
            catch (Exception Ex)
            {
                Console.WriteLine("Failed to copy image path:" + Ex.Message);
            }
        }

        //=================================================================================================
        // OnThumbImageFileShowInOrganizer
        //=================================================================================================
        private void OnThumbImageFileShowInOrganizer(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the first selected item. An empty stored path is skipped.
                if (image_list.SelectedItems != null)
                {
                    string image_path = ((SImageInfo)image_list.SelectedItems[0]).Path;
                    if (image_path != "")
                    {
                        // Hands the path to the main window's file organizer.
                        MainWindow.m_MainWindow.OpenInFileOrganizer(image_path);
                    }
                }
            }
            catch (Exception Ex)
            {
                Console.WriteLine("Failed to view image file:" + Ex.Message);
            }
        }

        //=================================================================================================
        // OnThumbImageFileProperties
        //=================================================================================================
        private void OnThumbImageFileProperties(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the shell properties for the first selected image.
                if (image_list.SelectedItems != null)
                {
                    SImageInfo image_info = ((SImageInfo)image_list.SelectedItems[0]);
                    FileUtilities.ShowFileProperties(image_info.Path);
                }
            }
            catch (Exception Ex)
            {
                Console.WriteLine("Failed to view image file:" + Ex.Message);
            }
        }

        //=================================================================================================
        // OnScanCurrentFolder
        //=================================================================================================
        private async void OnScanCurrentFolder(object sender, RoutedEventArgs e)
        {
            // The scan adds images to the catalog, so it is gated like the other edits.
            if (!MainWindow.m_MainWindow.CanEdit())
                return;

            try
            {
                // Reads the video's file entry to learn where the video file lives.
                RemoteCatalogService.VideoFileEntry cloud_file_entry = await m_VideoCatalog.GetVideoFileEntryAsync(m_SelectedVideo.VideoID);

                // Convert from the cloud image path
                if (cloud_file_entry != null)
                {
                    // The catalog holds a cloud-form path, which is converted to a local path
                    // before the folder is searched.
                    string file_path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(cloud_file_entry.FilePath);
                    // Returns the companion images found for the video file, or null.
                    List<string> companion_images = CheckCatalog.GetCompanionImages(file_path, true);
                    if (companion_images != null)
                    {
                        // Images are added only when the scan found some. After adding, the
                        // companions are refreshed and the list is reloaded.
                        if(companion_images.Count > 0)
                        {
                            await m_VideoCatalog.AddCompanionImagesAsync(m_SelectedVideo.VideoID, companion_images.ToArray());
                            await UpdateCompanions();
                            await UpdateImageWindow();
                        }

                        // Disable the folder scan button regardless of the results
                        scan_btn.IsEnabled = false;
                    }
                }

            }
            catch (Exception Ex)
            {
                // Failures are only logged to the console.
                Console.WriteLine("Failed to view image file:" + Ex.Message);
            }
        }

        //=================================================================================================
        // OnOpenPreferences
        //=================================================================================================
        private async void OnOpenPreferences(object sender, RoutedEventArgs e)
        {
            // Opens preferences on the images page.
            await MainWindow.m_MainWindow.ShowPreferences(MainWindow.PreferencesPageImages);
        }

        //=================================================================================================
        // SetAsFrontCover
        //=================================================================================================
        private async void SetAsFrontCover(object sender, RoutedEventArgs e)
        {
            if (!MainWindow.m_MainWindow.CanEdit())
                return;

            try
            {
                // Only a single selection sets the right-clicked image, so this does nothing after
                // a multi-selection.
                if (m_RightClickedImage != null)
                {
                    // Both the image id and its path are passed to the selection.
                    await m_SelectedVideo.SetFrontCover(m_RightClickedImage.ID, m_RightClickedImage.Path);
                }
            }
            catch (Exception Ex)
            {
                Console.WriteLine("Failed to update cover image:" + Ex.Message);
            }
        }
        //=================================================================================================
        // SetAsBackCover
        //=================================================================================================
        private async void SetAsBackCover(object sender, RoutedEventArgs e)
        {
            if (!MainWindow.m_MainWindow.CanEdit())
                return;

            try
            {
                if (m_RightClickedImage != null)
                {
                    // Same as the front cover, but for the back cover.
                    await m_SelectedVideo.SetBackCover(m_RightClickedImage.ID, m_RightClickedImage.Path);
                }
            }
            catch (Exception Ex)
            {
                Console.WriteLine("Failed to update cover image:" + Ex.Message);
            }
        }
        //=================================================================================================
        // OnDeleteSelectedFiles
        //=================================================================================================
        private async void OnDeleteSelectedFiles(object sender, RoutedEventArgs e)
        {
            // Deletes the image files themselves from disk, not just their catalog links.
            if (!MainWindow.m_MainWindow.CanEdit())
                return;

            List<string> files_to_delete = new List<string>();
            foreach (SImageInfo sinfo in image_list.SelectedItems)
            {
                // Stored paths may be in cloud form and are converted to local paths before
                // deletion.
                string image_path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(sinfo.Path);
                files_to_delete.Add(image_path);
            }

            if (files_to_delete.Count > 0)
            {
                // Files are handled one at a time. A failure for one file shows a message and the
                // loop continues with the next.
                foreach (string path in files_to_delete)
                {
                    try
                    {
                        // If the disk delete throws, the catalog entries for that file are left
                        // untouched.
                        Alphaleonis.Win32.Filesystem.File.Delete(path);
                        // Catalog entries are removed under both the local and the cloud form of
                        // the path, so an entry stored in either form is removed.
                        await m_VideoCatalog.DeleteImageCompanionFileAsync(path);
                        await m_VideoCatalog.DeleteImageCompanionFileAsync(CloudStorage.m_GlobalCloudStorage.ConvertToCloudPath(path));
                    }
                    catch (Exception Ex)
                    {
                        string title = Application.Current.TryFindResource("Dialog_FailedDelete_Title") as string ?? "Failed to delete";
                        MessageBox.Show(string.Format((Application.Current.TryFindResource("Dialog_FailedDeletePath_Message") as string) ?? "Failed to delete {0}\n{1}", path, Ex.Message), title);
                    }
                }

                // One refresh after all files have been tried.
                await UpdateCompanions();
            }
        }


        //=================================================================================================
        // OnVisibilityChanged
        //=================================================================================================
        private async void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on both show and hide. When the control becomes hidden, UpdateImageWindow
            // returns without changing anything.
            await UpdateImageWindow();
        }
    }
}
