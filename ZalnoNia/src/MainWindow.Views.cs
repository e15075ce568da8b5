/*
 * Keeps the main window's video list, scene thumbnails, selection panes, playlists and image
 * caches in step with the catalog proxy. Two background threads each wait on an AutoResetEvent:
 * UpdateDataView and UpdateThumbnailWindow only signal them, and each thread reads the current
 * query or video ID when it wakes. Each thread runs its catalog call off the UI thread and then
 * rebuilds the bound collection on the UI thread through Dispatcher.Invoke. A selection flows
 * through ShowSelection to the player, details, cast, transcript, actions and thumbnail panes.
 * Edits write through the catalog first and then patch the bound rows or ask for a new query.
 * StartUpdateThreads must run before any signal has an effect, because until then both events are
 * null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
    /// <summary>
    /// Selection, the video/scene/playlist views, thumbnails and image caches: each job goes
    /// from the pane to the catalog proxy and back to the view.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Catalog views

        /// <summary>
        /// Hands the new catalog to the helpers that keep a reference to it.
        /// </summary>
        void OnCatalogAvailable()
        {
            // The selection helper is rebuilt for each catalog so that it holds the current
            // catalog, upload proxy and local-server flag. With no catalog it stays null, and
            // ShowSelection, RefreshCompanionWindow and UseMPV then do nothing or return false.
            // The three SetLocalServerUse calls pass that same flag, so the companion images,
            // attract covers and attract wall all read from the same server.
            m_SelectedVideo = m_VideoCatalog != null ? new CVideoSelection(m_VideoCatalog, m_VideoCatalogUpload, m_UseLocalServer) : null;
            CompanionImages.SetLocalServerUse(m_UseLocalServer);
            AttractCovers.SetLocalServerUse(m_UseLocalServer);
            Attract.SetLocalServerUse(m_UseLocalServer);
        }

        /// <summary>
        /// Refills the panes that hold catalog-wide lists (bins, actors, search text).
        /// </summary>
        async Task InitWindows()
        {
            // With no catalog the panes are left as they are rather than cleared.
            if (m_VideoCatalog == null)
                return;
            try
            {
                // Bins, folder tree and actors (searched with an empty text) are filled in this
                // order, and each waits for the one before it.
                await bins_window.Init(m_VideoCatalog);
                folder_tree.Init(m_VideoCatalog, m_ApplicationSettings);
                await actors.Search("");
                // Only a non-empty stored "search_text" setting replaces the text in the search
                // box; an empty or missing setting leaves the box unchanged.
                string search_text = await m_VideoCatalog.GetSettingAsync("search_text");
                if (!string.IsNullOrEmpty(search_text))
                    search_window.SetSearchText(search_text);
                // If the resource is missing, the fallback format "{0} videos" is used, so a
                // catalog of 1200 videos shows "1200 videos".
                info_nof_videos.Text = string.Format(Application.Current.TryFindResource("Info_NofVideos") as string ?? "{0} videos", await m_VideoCatalog.GetNofVideosAsync());
                // The attract wall and attract covers are refilled only while their windows are
                // visible, so no random-video query is made for a hidden pane.
                if (IsAttractWallWindowVisible())
                    await FillAttractWall();
                if (IsAttractCoverWindowVisible())
                    await attract_covers.Refresh();
                // The query is requested last, so it runs against the catalog whose panes were
                // just filled.
                UpdateDataView();
            }
            catch (Exception ex)
            {
                // A failure in any step skips every step after it. For example, if the bins fail
                // to load, the video count and the query are not updated, and the error only goes
                // to the console.
                Console.WriteLine("InitWindows: " + ex.Message);
            }
        }

        /// <summary>
        /// Asks the update thread to run the current query again (many calls collapse into one).
        /// </summary>
        public void UpdateDataView()
        {
            // Set on an AutoResetEvent leaves it signalled once however many times it is called.
            // Three calls made while a query is running therefore cause just one more query.
            // Before StartUpdateThreads has created the event, the null check makes the call do
            // nothing.
            m_UpdateDataViewThreadDoWork?.Set();
        }

        void StartUpdateThreads()
        {
            // Each event is created and its running flag set before its thread starts. The
            // thread's first WaitOne therefore never sees a null event, and its loop condition is
            // already true. Background threads do not keep the process alive when the window
            // closes.
            m_UpdateDataViewThreadDoWork = new AutoResetEvent(false);
            m_UpdateDataViewRunning = true;
            m_UpdateDataViewThread = new Thread(UpdateDataViewThread) { IsBackground = true, Name = "UpdateDataView" };
            m_UpdateDataViewThread.Start();

            m_UpdateThumbnailWindowThreadDoWork = new AutoResetEvent(false);
            m_UpdateThumbnailWindowRunning = true;
            m_UpdateThumbnailWindowThread = new Thread(UpdateThumbnailWindowThread) { IsBackground = true, Name = "UpdateThumbnails" };
            m_UpdateThumbnailWindowThread.Start();
        }

        void UpdateDataViewThread()
        {
            // To stop the thread, clear m_UpdateDataViewRunning and then Set the event. The check
            // after WaitOne then leaves the loop without running a query.
            while (m_UpdateDataViewRunning)
            {
                m_UpdateDataViewThreadDoWork.WaitOne();
                if (!m_UpdateDataViewRunning)
                    break;
                try
                {
                    // The catalog is copied into a local so that a catalog swap during this pass
                    // cannot change which proxy the query runs against. A null catalog sends the
                    // thread back to waiting.
                    var catalog = m_VideoCatalog;
                    if (catalog == null)
                        continue;
                    VideoFileEntry[] result;
                    // The semaphore is also taken by SetVideoSearchText and SetQuery when they
                    // write the query fields. This pass therefore reads the structured query and
                    // the search string as a consistent pair.
                    m_SearchQuerySemaphore.WaitOne();
                    try
                    {
                        // A structured query takes precedence over the text search.
                        // SetVideoSearchText sets the query to null so that the string is used,
                        // and a null string is searched as "".
                        if (m_CurrentVideoSearchQuery != null)
                            result = catalog.SearchVideos(m_CurrentVideoSearchQuery);
                        else
                            result = catalog.SearchVideosFromString(m_CurrentVideoSearchString ?? "");
                    }
                    finally
                    {
                        m_SearchQuerySemaphore.Release();
                    }
                    // Invoke blocks this thread until ShowVideos has rebuilt the list on the UI
                    // thread. A null result is shown as an empty list.
                    Dispatcher.Invoke(() => ShowVideos(result ?? new VideoFileEntry[0]));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("UpdateDataView: " + ex.Message);
                }
            }
        }

        /// <summary>Videos on the attract wall; the attract covers pane takes as many covers.</summary>
        internal const int AttractViewSize = 50;

        /// <summary>
        /// Fills the attract wall with videos picked at random from the catalog.
        /// </summary>
        async Task FillAttractWall()
        {
            // The wall is cleared before the catalog check, so with no catalog the wall ends up
            // empty.
            m_AttractVideoCollection.Clear();
            if (m_VideoCatalog == null)
                return;
            // The proxy returns a dictionary of AttractViewSize random entries. A null result is
            // treated as an empty one, and only its values are copied into the bound
            // CVideoFileEntry objects.
            var entries = await m_VideoCatalog.GetRandomVideoFileEntriesAsync(AttractViewSize);
            foreach (VideoFileEntry e in entries?.Values ?? Enumerable.Empty<VideoFileEntry>())
            {
                var entry = new CVideoFileEntry();
                entry.CopyFrom(e);
                m_AttractVideoCollection.Add(entry);
            }
        }

        void ShowVideos(VideoFileEntry[] result)
        {
            // The selected ID is saved before Clear, because clearing the collection drops the
            // list's selection. With no selection helper, -1 is saved, and no row matches it.
            long selected = m_SelectedVideo != null ? m_SelectedVideo.VideoID : -1;
            m_VideoCollection.Clear();
            foreach (VideoFileEntry e in result)
            {
                var entry = new CVideoFileEntry();
                entry.CopyFrom(e);
                m_VideoCollection.Add(entry);
            }
            // The busy indicator is turned off only by the first result after loading started;
            // later queries leave it alone.
            if (m_InitialVideoLoadInProgress)
            {
                m_InitialVideoLoadInProgress = false;
                main_busy_indicator.IsBusy = false;
            }
            UpdateVideoViewMessage();
            // If the saved video is still in the new results, it is selected again. For example,
            // with video 42 selected and present after a new search, row 42 is reselected, and the
            // list's selection-changed handler runs once more.
            var again = m_VideoCollection.FirstOrDefault(v => v.ID == selected);
            if (again != null)
                video_view.SelectedItem = again;
        }

        void UpdateVideoViewMessage()
        {
            // A missing catalog message takes priority over the empty-result message. The message
            // is hidden only when a catalog is open and at least one row is shown.
            if (m_VideoCatalog == null)
            {
                video_view_message.Text = Application.Current.TryFindResource("Videos_NoCatalog") as string ?? "No catalog open";
                video_view_message.Visibility = Visibility.Visible;
            }
            else if (m_VideoCollection.Count == 0)
            {
                video_view_message.Text = Application.Current.TryFindResource("Videos_NoVideos") as string ?? "No videos match the search";
                video_view_message.Visibility = Visibility.Visible;
            }
            else
                video_view_message.Visibility = Visibility.Collapsed;
        }

        public ViewBase GetGridView() { return video_view.View; }

        public async Task SetVideoSearchText(string text)
        {
            // The semaphore is held only for the two writes. Setting the structured query to null
            // makes the update thread search by this text, and a null text is stored as "".
            m_SearchQuerySemaphore.WaitOne();
            m_CurrentVideoSearchQuery = null;
            m_CurrentVideoSearchString = text ?? "";
            m_SearchQuerySemaphore.Release();
            UpdateDataView();
            await OnboardingProgress("searched");
        }

        public void SetQuery(RemoteCatalogService.VideoQuery video_query, RemoteCatalogService.SceneQuery scene_query)
        {
            // Both queries are replaced together under the semaphore, so a null scene query clears
            // the previous one. Only a non-null scene query starts a scene search, which runs
            // without being awaited.
            m_SearchQuerySemaphore.WaitOne();
            m_CurrentVideoSearchQuery = video_query;
            m_CurrentSceneSearchQuery = scene_query;
            m_SearchQuerySemaphore.Release();
            UpdateDataView();
            if (scene_query != null)
                _ = SearchScenes();
        }

        async Task SearchScenes()
        {
            // With no scene query the scene pane keeps its current items.
            if (m_VideoCatalog == null || m_CurrentSceneSearchQuery == null)
                return;
            SceneQueryResult result = await m_VideoCatalog.SearchThumbnailsAsync(m_CurrentVideoSearchQuery, m_CurrentSceneSearchQuery);
            m_ThumbnailCollection.Clear();
            // ItemsSource is set again to the shared collection, because the thumbnail thread and
            // this search both fill m_ThumbnailCollection, and the view may have been given other
            // items in the meantime.
            scene_view.ItemsSource = m_ThumbnailCollection;
            if (result?.SceneThumbnails != null)
                foreach (ThumbnailEntry t in result.SceneThumbnails)
                {
                    var entry = new CThumbnailEntry();
                    entry.CopyFrom(t);
                    m_ThumbnailCollection.Add(entry);
                }
            // The scene-view message is shown only when the search returns no thumbnails.
            scene_view_message.Visibility = m_ThumbnailCollection.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Filters the videos to those under folder_path.
        /// </summary>
        public async Task SearchFolder(string folder_path)
        {
            // The text is written to the search box and also set as the query text, so the box and
            // the results agree. The video document is then brought forward.
            search_window.SetSearchText(folder_path);
            await SetVideoSearchText(folder_path);
            ShowVideoDoc();
        }

        public void AddExtendedPropertyToFilter(string label, string value)
        {
            // A "label:value" term is appended to the box text, and the whole string is trimmed.
            // For example, a box holding "cats" plus label "Year" and value "2020" gives "cats
            // Year:2020", and an empty box gives "Year:2020".
            SetVideoSearchText((search_window.GetSearchText() + " " + label + ":" + value).Trim()).Wait(0);
        }

        public void SetExtendedPropertyToFilter(string label, string value)
        {
            // Unlike AddExtendedPropertyToFilter, this replaces the whole filter with the single
            // "label:value" term.
            search_window.SetSearchText(label + ":" + value);
            _ = SetVideoSearchText(label + ":" + value);
        }

        public async Task SetActorSearchText(string text)
        {
            // The actors pane is shown before the search, so its results are visible when they
            // arrive.
            pane_actors.Show();
            await actors.Search(text);
        }

        public void UpdateVideoScenesTitle(string title, string path)
        {
            // The scene pane title becomes the localised prefix, then " - ", then the title. With
            // no scene document nothing changes.
            if (m_DocScenesWindow != null)
                m_DocScenesWindow.Title = (Application.Current.TryFindResource("Pane_SceneSearchResults") as string ?? "Scene Search Results") + " - " + title;
        }

        public void UpdateVideoPlayerTitle(string title, string subtitle)
        {
            // An empty title falls back to the localised pane name. The subtitle goes into the
            // tooltip unchanged, even when it is null.
            doc_player.Title = string.IsNullOrEmpty(title) ? (Application.Current.TryFindResource("Pane_Player") as string ?? "Player") : title;
            doc_player.ToolTip = subtitle;
        }

        #endregion

        #region Selection

        public CVideoSelection GetSelectedVideo() { return m_SelectedVideo; }

        public List<long> GetSelectedVideoIDs()
        {
            // Items that are not CVideoFileEntry are skipped. The IDs come back in the list's
            // selection order.
            return video_view.SelectedItems.OfType<CVideoFileEntry>().Select(v => v.ID).ToList();
        }

        public List<long> ScriptGetSelectedVideoIDs()
        {
            // Script threads cannot touch the ListView, so the IDs are read on the UI thread and
            // the list is handed back to the caller.
            return Dispatcher.Invoke(() => GetSelectedVideoIDs());
        }

        /// <summary>
        /// Selects video_id in the video list; returns false when the current filter hides it.
        /// </summary>
        public async Task<bool> SelectVideoID(long video_id, bool scroll_into_view)
        {
            // Only the rows currently shown are searched, so a video hidden by the filter returns
            // false and leaves the selection unchanged.
            var entry = m_VideoCollection.FirstOrDefault(v => v.ID == video_id);
            if (entry == null)
                return false;
            video_view.SelectedItem = entry;
            if (scroll_into_view)
                video_view.ScrollIntoView(entry);
            await UpdateDetailsView(true, true);
            return true;
        }

        public async Task SelectVideos(List<long> video_ids, bool scroll_into_view)
        {
            // Rows are added in collection order, and IDs not present in the current results are
            // ignored. Scrolling goes to the first selected row.
            video_view.SelectedItems.Clear();
            foreach (var entry in m_VideoCollection.Where(v => video_ids.Contains(v.ID)))
                video_view.SelectedItems.Add(entry);
            if (scroll_into_view && video_view.SelectedItem != null)
                video_view.ScrollIntoView(video_view.SelectedItem);
            await UpdateDetailsView(true, true);
        }

        /// <summary>
        /// Selects a video even when the current search hides it, by clearing the search first.
        /// </summary>
        public async Task UpdateSelectionEvenIfNotInFilter(long video_id)
        {
            // Clearing the search only signals the update thread, so the row may not be in the
            // list yet. ShowSelection is therefore called with the ID directly, which fills the
            // detail panes without waiting for the list to refresh.
            if (!await SelectVideoID(video_id, true))
            {
                search_window.ResetAll();
                await SetVideoSearchText("");
                if (m_SelectedVideo != null)
                    await m_SelectedVideo.Select(video_id);
                await ShowSelection(video_id);
            }
        }

        public async Task UpdateSelectionFromBinView(IList selected_items)
        {
            // Only the first video among the bin's selected items is shown; other item types are
            // skipped.
            var first = selected_items?.OfType<CVideoFileEntry>().FirstOrDefault();
            if (first != null)
                await ShowSelection(first.ID);
        }

        async Task SetNoVideoSelected()
        {
            // Every detail pane is reset: -1 stands for "no video" in the transcript and actions
            // panes, and the cast pane gets an empty ID list.
            video_view.SelectedIndex = -1;
            video_player.SetNoVideo();
            image_preview.SetCurrentImage(null);
            await cast.SetSelectedVideo(m_VideoCatalog, new List<long>());
            await video_transcript.SetVideo(m_VideoCatalog, -1);
            actions.SetActionInfo(m_VideoCatalog, m_ApplicationSettings, -1, "");
        }

        private async void OnVideoSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await UpdateDetailsView(true, true);
        }

        private async void OnVideoWallSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A click on the wall selects the same video in the main list. If the list's filter
            // hides it, SelectVideoID returns false and nothing else happens.
            if (video_wall_view.SelectedItem is CVideoFileEntry entry)
                await SelectVideoID(entry.ID, true);
        }

        /// <summary>
        /// Shows the selected video in the player, details, cast, companion images and covers.
        /// </summary>
        public async Task UpdateDetailsView(bool update_player, bool update_companions)
        {
            // Only the primary SelectedItem drives the detail panes. The full multi-selection
            // reaches just the cast pane, through GetSelectedVideoIDs in ShowSelection.
            var entry = video_view.SelectedItem as CVideoFileEntry;
            if (entry == null)
                return;
            await ShowSelection(entry.ID, update_player, update_companions);
        }

        async Task ShowSelection(long video_id, bool update_player = true, bool update_companions = true)
        {
            // Both the catalog and the selection helper are needed, so nothing happens before
            // OnCatalogAvailable has run with a catalog.
            if (m_VideoCatalog == null || m_SelectedVideo == null)
                return;
            try
            {
                // The helper is moved to the new ID first, so UpdateWindowsFromSelection below
                // works on this video and not on the previous one.
                await m_SelectedVideo.Select(video_id);
                VideoFileEntry entry = await m_VideoCatalog.GetVideoFileEntryAsync(video_id);
                // The player is loaded only when asked and the entry exists. The encryption flag,
                // IV and key are passed along so the player can read an encrypted file.
                if (update_player && entry != null)
                    video_player.SetSelectedVideo(video_id, entry.FilePath, entry.LengthSeconds, entry.Encrypted, entry.IV, EncryptionKey);
                if (entry != null)
                    await video_details.UpdateDetails(entry);
                // With companions enabled, the helper refreshes the companion windows. Otherwise
                // only the details pane is reloaded from the catalog.
                if (update_companions)
                    await m_SelectedVideo.UpdateWindowsFromSelection();
                else
                    await video_details.SetVideoDetails(m_VideoCatalog, video_id);
                await cast.SetSelectedVideo(m_VideoCatalog, GetSelectedVideoIDs());
                await video_transcript.SetVideo(m_VideoCatalog, video_id);
                actions.SetActionInfo(m_VideoCatalog, m_ApplicationSettings, video_id, entry?.FilePath ?? "");
                // force is false, so selecting the video whose thumbnails are already shown does
                // not reload them.
                UpdateThumbnailWindow(video_id, false, -1);
            }
            catch (Exception ex)
            {
                // A failure stops the remaining pane updates, so panes later in the sequence can
                // still show the previous video.
                Console.WriteLine("ShowSelection: " + ex.Message);
            }
        }

        public async Task RefreshCompanionWindow()
        {
            if (m_SelectedVideo != null)
            {
                // The order matters: the companions are marked dirty, then the image list is
                // reloaded, then the windows are updated from that fresh list.
                m_SelectedVideo.SetCompanionsDirty();
                await m_SelectedVideo.ReloadCompanionImageList();
                await m_SelectedVideo.UpdateWindowsFromSelection();
            }
        }

        public void SetInfoNofCompanionImages(int count)
        {
            // If the resource is missing, "{0} images" is used, so a count of 7 shows "7 images".
            info_nof_companion_images.Text = string.Format(Application.Current.TryFindResource("Info_NofCompanionImages") as string ?? "{0} images", count);
        }

        public bool IsSpecialKeyHeld()
        {
            // Either Ctrl key or either Shift key counts.
            return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        }

        public static bool AltMpvGestureFromKeyboard()
        {
            // IsKeyToggled reports the toggle state of either Alt key, not whether it is currently
            // held down.
            return Keyboard.IsKeyToggled(Key.LeftAlt) || Keyboard.IsKeyToggled(Key.RightAlt);
        }

        // Script access (worker threads) marshals to the UI thread.
        public void DispatchSelectVideos(List<long> ids) { Dispatcher.Invoke(() => SelectVideos(ids, true)); }
        /// <summary>
        /// Invoking an async method this way returns once it reaches its first pending await. The
        /// returned Task is not waited on, so the caller goes on before the details panes have
        /// finished loading.
        /// </summary>
        public void DispatchSelectVideoID(long id) { Dispatcher.Invoke(() => SelectVideoID(id, true)); }
        public void DispatchSetNoVideoSelected() { Dispatcher.Invoke(() => SetNoVideoSelected()); }
        /// <summary>
        /// Returns null when no playlist is selected.
        /// </summary>
        public VideoPlaylist DispatchedGetSelectedPlaylist() { return Dispatcher.Invoke(() => playlist_combo.SelectedItem as VideoPlaylist); }
        /// <summary>
        /// An ID that matches no playlist sets SelectedItem to null, which clears the playlist
        /// selection.
        /// </summary>
        public void DispatchedSetSelectedPlaylist(long id) { Dispatcher.Invoke(() => playlist_combo.SelectedItem = playlist_combo.Items.OfType<VideoPlaylist>().FirstOrDefault(p => p.ID == id)); }
        /// <summary>
        /// Clip IDs are matched against the clips loaded for the current playlist only.
        /// </summary>
        public void DispatchedSetSelectedPlaylistClip(int clip_id) { Dispatcher.Invoke(() => playlist_view.SelectedItem = m_PlaylistClips.FirstOrDefault(c => c.ID == clip_id)); }
        public Bin DispatchedGetSelectedBin() { return Dispatcher.Invoke(() => bins_window.GetSelectedBin()); }
        public void DispatchedSetSelectedBin(long bin_id) { Dispatcher.Invoke(() => bins_window.SetSelectedBin(bin_id)); }
        public Actor DispatchedGetSelectedActor() { return Dispatcher.Invoke(() => actors.GetSelectedActor()); }
        public void DispatchedSetSelectedActor(long actor_id) { Dispatcher.Invoke(() => actors.SelectActor(actor_id)); }
        /// <summary>
        /// Returns the IDs of the selected scene thumbnails, read on the UI thread.
        /// </summary>
        public List<long> DispatchedGetSelectedThumbIDs() { return Dispatcher.Invoke(() => scene_view.SelectedItems.OfType<CThumbnailEntry>().Select(t => t.ID).ToList()); }
        public void DispatchedSetSelectedThumbIDs(List<long> ids)
        {
            Dispatcher.Invoke(() =>
            {
                // The old selection is cleared first, and only IDs present in the current
                // thumbnail collection are selected.
                scene_view.SelectedItems.Clear();
                foreach (var t in m_ThumbnailCollection.Where(t => ids.Contains(t.ID)))
                    scene_view.SelectedItems.Add(t);
            });
        }
        public void DispatchedSetSelectedThumbID(long id) { DispatchedSetSelectedThumbIDs(new List<long> { id }); }
        /// <summary>
        /// The query is signalled at once, while the playlist and companion refreshes start without
        /// being awaited.
        /// </summary>
        public void DispatchedRefreshAll() { Dispatcher.Invoke(() => { UpdateDataView(); _ = PopulatePlaylistDropDown(); _ = RefreshCompanionWindow(); }); }
        public void DispatchedRefreshPlaylist() { Dispatcher.Invoke(() => _ = PopulatePlaylistDropDown()); }
        public void DispatchedRefreshBin() { Dispatcher.Invoke(() => _ = bins_window.BuildBinsList()); }
        public void DispatchedRefreshCompanion() { Dispatcher.Invoke(() => _ = RefreshCompanionWindow()); }

        #endregion

        #region Thumbnails and images

        /// <summary>
        /// Asks the thumbnail thread to load the scene thumbnails of video_id.
        /// </summary>
        public void UpdateThumbnailWindow(long video_id, bool force, int select_index)
        {
            // Repeating the same video ID is ignored unless force is set. The ID is stored before
            // the signal, so the thread always loads the most recent request. Several quick
            // changes therefore collapse into one load of the last video.
            if (!force && video_id == m_ThumbnailWindowVideoID)
                return;
            m_ThumbnailWindowVideoID = video_id;
            m_UpdateThumbnailWindowThreadDoWork?.Set();
        }

        void UpdateThumbnailWindowThread()
        {
            while (m_UpdateThumbnailWindowRunning)
            {
                // Stopping works like the data-view thread: clear the running flag, then Set the
                // event.
                m_UpdateThumbnailWindowThreadDoWork.WaitOne();
                if (!m_UpdateThumbnailWindowRunning)
                    break;
                try
                {
                    var catalog = m_VideoCatalog;
                    // The ID is read after waking, so only the newest request counts. A negative
                    // ID, such as -1, or a missing catalog skips the load.
                    long video_id = m_ThumbnailWindowVideoID;
                    if (catalog == null || video_id < 0)
                        continue;
                    Dictionary<long, ThumbnailEntry> thumbs = catalog.GetThumbnailsForVideo(video_id, true);
                    Dispatcher.Invoke(() =>
                    {
                        m_ThumbnailCollection.Clear();
                        scene_view.ItemsSource = m_ThumbnailCollection;
                        // Thumbnails are added in ascending FrameTimeS order, whatever order the
                        // dictionary holds them in.
                        foreach (ThumbnailEntry t in thumbs.Values.OrderBy(t => t.FrameTimeS))
                        {
                            var entry = new CThumbnailEntry();
                            entry.CopyFrom(t);
                            m_ThumbnailCollection.Add(entry);
                        }
                        scene_view_message.Visibility = m_ThumbnailCollection.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                    });
                }
                catch (Exception ex)
                {
                    Console.WriteLine("UpdateThumbnailWindow: " + ex.Message);
                }
            }
        }

        public CThumbnailEntry GetCachedThumbnailAtTime(long time_seconds)
        {
            // Picks the thumbnail whose FrameTimeS is nearest. With thumbnails at 10, 20 and 30
            // and a time of 24, the differences are 14, 4 and 6, so 20 wins. OrderBy is stable, so
            // a tie goes to the earlier thumbnail. An empty collection returns a new blank entry,
            // never null.
            return m_ThumbnailCollection.OrderBy(t => Math.Abs(t.FrameTimeS - time_seconds)).FirstOrDefault() ?? new CThumbnailEntry();
        }

        public async Task UpdateFrameSelection(long video_id)
        {
            // The thumbnails are reloaded only when a different video is asked for.
            if (video_id != m_ThumbnailWindowVideoID)
                UpdateThumbnailWindow(video_id, true, -1);
            await Task.CompletedTask;
        }

        private void OnSceneSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A scene selection is previewed only while a catalog is open. The image fetch is not
            // awaited.
            if (scene_view.SelectedItem is CThumbnailEntry thumb && m_VideoCatalog != null)
                _ = ShowThumbnailInPreview(thumb.ID);
        }

        async Task ShowThumbnailInPreview(long thumbnail_id)
        {
            byte[] data = await m_VideoCatalog.GetThumbnailImageFromIDAsync(thumbnail_id);
            // Missing or empty image data leaves the current preview unchanged.
            if (data != null && data.Length > 0)
                SetPreviewImage(LoadBitmap(data));
        }

        private async void OnSceneDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (scene_view.SelectedItem is CThumbnailEntry thumb)
            {
                ShowPlayerWindow();
                // FrameTimeS is in seconds and the player takes milliseconds, so a frame at 12.5 s
                // starts at 12500 ms.
                await video_player.PlayFromTimeMS(thumb.FrameTimeS * 1000.0);
            }
        }

        void SetPreviewImage(ImageSource image)
        {
            image_preview.SetCurrentImage(image);
        }

        static BitmapImage LoadBitmap(byte[] data)
        {
            var image = new BitmapImage();
            using (var ms = new MemoryStream(data))
            {
                // OnLoad decodes the whole image inside EndInit, so the MemoryStream can be
                // disposed afterwards. Freeze makes the bitmap read-only and usable from other
                // threads.
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        /// <summary>
        /// Shows the thumbnail under the mouse position (x_percent of the row) in the preview pane.
        /// </summary>
        public async Task UpdatevideoThumbPreview(CVideoFileEntry entry, double x_percent)
        {
            if (m_VideoCatalog == null || entry == null)
                return;
            long[] ids = await m_VideoCatalog.GetThumbnailsIDsForVideoAsync(entry.ID);
            if (ids == null || ids.Length == 0)
                return;
            // The horizontal fraction picks a thumbnail by position. With 40 IDs and x 0.37,
            // (int)14.8 gives index 14. An x of 1.0 gives 40, which is clamped to 39, and a
            // negative x is clamped to 0.
            int index = Math.Max(0, Math.Min(ids.Length - 1, (int)(x_percent * ids.Length)));
            await ShowThumbnailInPreview(ids[index]);
        }

        async Task SetVideoThumbnailAsync(long video_id, byte[] thumb_data)
        {
            // The cached video image is dropped after the store, so the next read fetches the new
            // thumbnail and not the old one.
            await m_VideoCatalog.SetVideoFileImageAsync(video_id, thumb_data);
            m_VideoImageCache.Remove(video_id);
        }

        /// <summary>
        /// Uses an image file as the selected video's thumbnail (scaled to the index width).
        /// </summary>
        public async Task SetImageAsVideoThumbnail(string image_path)
        {
            if (m_SelectedVideo == null || m_VideoCatalog == null || string.IsNullOrEmpty(image_path))
                return;
            // GetMemoryStream returns null when the file or URL cannot be read, and the method
            // then returns without changing anything.
            using (MemoryStream ms = await GetMemoryStream(image_path))
            {
                if (ms == null)
                    return;
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                // Setting only DecodePixelWidth scales the image to the index width while decoding
                // and keeps its aspect ratio for the height.
                image.DecodePixelWidth = m_IndexSettings.Width;
                image.StreamSource = ms;
                image.EndInit();
                // The decoded image is re-encoded as JPEG before being stored as the video's
                // thumbnail.
                var encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                using (var jpg = new MemoryStream())
                {
                    encoder.Save(jpg);
                    await SetVideoThumbnailAsync(m_SelectedVideo.VideoID, jpg.ToArray());
                }
            }
            // A new query is requested so that the list rows pick up the new thumbnail.
            UpdateDataView();
        }

        public void SetSelectedImageFile(string file_path)
        {
            // The file is loaded on the UI thread, so worker threads may call this directly.
            Dispatcher.Invoke(() => { SetPreviewImage(new BitmapImage(new Uri(file_path))); });
        }

        public BitmapSource GetCachedCompanionThumbImage(string path)
        {
            // The dictionary's lock also guards m_DoNotPrefetch and m_CacheAge. A hit stamps the
            // entry with a new, higher age and stores it back, so the eviction in
            // CacheCompanionThumbCache treats it as recently used.
            lock (m_CompanionThumbCache)
            {
                if (path != null && m_CompanionThumbCache.TryGetValue(path, out CacheEntry entry))
                {
                    entry.m_Age = ++m_CacheAge;
                    m_CompanionThumbCache[path] = entry;
                    return entry.m_Image;
                }
            }
            return null;
        }

        public bool IsCachedCompanionThumbImage(string path)
        {
            // A path counts as handled when it is cached or is being loaded now, so the prefetcher
            // skips both cases. A null path is never cached.
            lock (m_CompanionThumbCache)
                return path != null && (m_CompanionThumbCache.ContainsKey(path) || m_DoNotPrefetch.Contains(path));
        }

        /// <summary>
        /// Stores a decoded thumbnail; the oldest quarter goes when the cache is full.
        /// </summary>
        public void CacheCompanionThumbImage(string path, BitmapSource image)
        {
            lock (m_CompanionThumbCache)
            {
                // When the cache is full, the quarter with the lowest ages is dropped before the
                // new image goes in. If the limit were 400, the 100 least recently used paths
                // would go. The keys are copied with ToList, because entries cannot be removed
                // from the dictionary while it is being enumerated.
                if (m_CompanionThumbCache.Count >= MaxCompanionThumbCache)
                    foreach (var old in m_CompanionThumbCache.OrderBy(kv => kv.Value.m_Age).Take(MaxCompanionThumbCache / 4).Select(kv => kv.Key).ToList())
                        m_CompanionThumbCache.Remove(old);
                m_CompanionThumbCache[path] = new CacheEntry { m_Image = image, m_Age = ++m_CacheAge };
                // Once the image is stored, the path no longer needs its "loading now" mark.
                m_DoNotPrefetch.Remove(path);
            }
        }

        /// <summary>
        /// Marks a path as being loaded now, so the prefetcher leaves it alone.
        /// </summary>
        public void DoNotPrefetch(string path)
        {
            // The same lock as the cache is used, so marking a path and checking it cannot
            // overlap.
            lock (m_CompanionThumbCache)
                m_DoNotPrefetch.Add(path);
        }

        void PurgeCompanionThumbCache()
        {
            lock (m_CompanionThumbCache)
            {
                // The cache and the in-flight set are cleared together, so no path stays marked as
                // loading after a purge.
                m_CompanionThumbCache.Clear();
                m_DoNotPrefetch.Clear();
            }
        }

        void PurgeVideoImageCache()
        {
            m_VideoImageCache.Clear();
        }

        public MemoryStream GetMemoryStream(byte[] data)
        {
            // This MemoryStream constructor uses the given array as its buffer. It is read-only,
            // and publiclyVisible set to true lets GetBuffer return the array.
            return new MemoryStream(data, 0, data.Length, false, true);
        }

        /// <summary>
        /// Reads a local or UNC file (or, remote, a file served by the catalog server) into memory;
        /// null when it can't be read.
        /// </summary>
        public async Task<MemoryStream> GetMemoryStream(string path)
        {
            try
            {
                // An http: or https: prefix, in any letter case, is fetched with HttpClient,
                // sending the session token header when one is set. Any other path is read as a
                // file, either local or UNC.
                if (path.StartsWith("http:", StringComparison.OrdinalIgnoreCase) || path.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
                {
                    using (var client = new System.Net.Http.HttpClient())
                    {
                        if (!string.IsNullOrEmpty(m_SessionToken))
                            client.DefaultRequestHeaders.Add("X-Session-Token", m_SessionToken);
                        return GetMemoryStream(await client.GetByteArrayAsync(path));
                    }
                }
                return GetMemoryStream(await File.ReadAllBytesAsync(path));
            }
            catch (Exception ex)
            {
                // Any failure, whether a missing file, a network error or a null path, yields
                // null, which callers such as SetImageAsVideoThumbnail check for.
                Console.WriteLine("GetMemoryStream: " + ex.Message);
                return null;
            }
        }

        public MemoryStream GetMemoryStreamSync(string path)
        {
            try
            {
                // A missing file returns null without throwing.
                return File.Exists(path) ? GetMemoryStream(File.ReadAllBytes(path)) : null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetMemoryStreamSync: " + ex.Message);
                return null;
            }
        }

        #endregion

        #region Edits on videos

        public async Task SetRating(int rating, long video_id)
        {
            // Nothing changes without a catalog or edit rights. The catalog is written first, and
            // then every shown row with that ID gets the new rating.
            if (m_VideoCatalog == null || !CanEdit())
                return;
            await m_VideoCatalog.SetVideoPropertyAsync(video_id, "Rating", rating.ToString());
            foreach (var v in m_VideoCollection.Where(v => v.ID == video_id))
                v.Rating = rating;
            await OnboardingProgress("rated");
        }

        public async Task SetColorToSelectedVideos(uint color)
        {
            await SetColorToVideos(video_view.SelectedItems, color);
        }

        public async Task SetColorToVideos(IList videos, uint color)
        {
            if (m_VideoCatalog == null || !CanEdit())
                return;
            // The selection is copied with ToList before the awaits, so a selection change during
            // the loop does not affect which videos are coloured.
            foreach (CVideoFileEntry v in videos.OfType<CVideoFileEntry>().ToList())
            {
                await m_VideoCatalog.SetVideoPropertyAsync(v.ID, "Color", color.ToString());
                v.Color = color;
            }
        }

        private async void OnColorSelected(object sender, RoutedEventArgs e)
        {
            // The colour value comes from the menu item's Tag, converted to uint.
            await SetColorToSelectedVideos(Convert.ToUInt32(((MenuItem)sender).Tag));
        }

        /// <summary>
        /// Renames the selected video's title and, when asked, its file on disk.
        /// </summary>
        public async Task<bool> RenameCurrent(string new_title, bool rename_on_disk)
        {
            var entry = video_view.SelectedItem as CVideoFileEntry;
            if (entry == null || m_VideoCatalog == null)
                return false;
            try
            {
                // The file is renamed on disk only when not connected to a remote server. The new
                // path keeps the folder and extension, so "D:\v\a.mp4" renamed to "b" becomes
                // "D:\v\b.mp4". The player releases the file before the move, and the catalog path
                // is updated after it.
                if (rename_on_disk && IsConnectedToRemoteServer() == false)
                {
                    string dest = Path.Combine(Path.GetDirectoryName(entry.FilePath), new_title + Path.GetExtension(entry.FilePath));
                    if (dest != entry.FilePath)
                    {
                        video_player.SetNoVideo();
                        File.Move(entry.FilePath, dest);
                        await m_VideoCatalog.UpdateVideoFilePathAsync(entry.FilePath, dest);
                        entry.FilePath = dest;
                    }
                }
                // The catalog title is set whether or not the file was renamed.
                await m_VideoCatalog.SetVideoPropertyAsync(entry.ID, "Title", new_title);
                entry.Title = new_title;
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is shown in a dialog and returns false, even if an earlier step in
                // the try block had already succeeded.
                new FvcDialog(Application.Current.TryFindResource("Dialog_RenameFailed_Title") as string ?? "Rename failed", ex.Message).ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Deletes the files of the given videos (after asking) and removes them from the catalog.
        /// </summary>
        public async Task DeleteVideoFiles(IList videos)
        {
            // Only CVideoFileEntry items count, and an empty list returns without asking.
            var list = videos.OfType<CVideoFileEntry>().ToList();
            if (list.Count == 0 || m_VideoCatalog == null)
                return;
            var dlg = new FvcYesNoDialog(Application.Current.TryFindResource("Dialog_DeleteFiles_Title") as string ?? "Delete files",
                string.Format(Application.Current.TryFindResource("Dialog_DeleteFiles_Message") as string ?? "Delete {0} file(s) from disk?", list.Count));
            dlg.ShowDialog();
            if (!dlg.m_WasYes)
                return;
            // The player releases its file before any deletion.
            video_player.SetNoVideo();
            foreach (var v in list)
            {
                // Each video has its own try, so one failed deletion does not stop the rest. Its
                // catalog entry stays only when DeleteVideoFileAsync itself throws.
                try
                {
                    await m_VideoCatalog.DeleteVideoFileAsync(v.FilePath);
                    await m_VideoCatalog.RemoveVideoByIDAsync(v.ID);
                }
                catch (Exception ex)
                {
                    WriteToConsole(ex.Message);
                }
            }
            UpdateDataView();
        }

        private async void OnDeleteSelectedVideos(object sender, RoutedEventArgs e)
        {
            // The selected IDs are mapped back to their rows so DeleteVideoFiles gets the entries
            // with their file paths.
            await DeleteVideoFiles(GetSelectedVideoIDs().Select(id => m_VideoCollection.First(v => v.ID == id)).ToList());
        }

        private async void OnRemoveSelectedVideos(object sender, RoutedEventArgs e)
        {
            // Only the catalog entries are removed here; the files on disk are not touched.
            foreach (long id in GetSelectedVideoIDs())
                await m_VideoCatalog.RemoveVideoByIDAsync(id);
            UpdateDataView();
        }

        private void OnIndexSameFolder(object sender, RoutedEventArgs e)
        {
            // The folder containing the selected video is passed to Service_AddFolder with the
            // flags shown.
            if (video_view.SelectedItem is CVideoFileEntry entry)
                Service_AddFolder(Path.GetDirectoryName(entry.FilePath), false, true, true);
        }

        private async void OnAddSelectedToBin(object sender, RoutedEventArgs e)
        {
            Bin bin = bins_window.GetSelectedBin();
            if (bin == null || m_VideoCatalog == null)
                return;
            // Each selected video is added to the selected bin, and the bin list is then rebuilt
            // to show the new contents.
            foreach (long id in GetSelectedVideoIDs())
                await m_VideoCatalog.AddVideoToBinAsync(id, bin.BinID);
            await bins_window.BuildBinsList();
        }

        private void OnOpenSelectedInFileOrganizer(object sender, RoutedEventArgs e)
        {
            if (video_view.SelectedItem is CVideoFileEntry entry)
                OpenInFileOrganizer(entry.FilePath);
        }

        /// <summary>
        /// Shows path in the folder tree (file organiser) pane.
        /// </summary>
        public void OpenInFileOrganizer(string path)
        {
            // On a remote server the folder pane is not opened.
            if (IsConnectedToRemoteServer())
                return;
            pane_folder.Show();
            pane_folder.IsActive = true;
            // A path to an existing file selects that file in the tree. Any other path is treated
            // as a folder to show.
            if (File.Exists(path))
                _ = folder_tree.SetSelectedVideo(path);
            else
                folder_tree.ShowFolder(path);
        }

        /// <summary>
        /// Writes the catalog's metadata of the entry into the video file (XMP sidecar).
        /// </summary>
        public void WriteMetaData(CVideoFileEntry entry)
        {
            if (entry == null || m_VideoCatalog == null || IsConnectedToRemoteServer())
                return;
            try
            {
                // The metadata goes into a separate file beside the video, with the extension
                // replaced, so "a.mp4" gets "a.xmp". Any existing file of that name is
                // overwritten.
                string xmp = Path.ChangeExtension(entry.FilePath, ".xmp");
                File.WriteAllText(xmp,
                    "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:xmp=\"http://ns.adobe.com/xap/1.0/\">" +
                    "<rdf:Description rdf:about=\"\"><dc:title>" + System.Security.SecurityElement.Escape(entry.Title ?? "") + "</dc:title>" +
                    "<dc:description>" + System.Security.SecurityElement.Escape(entry.Description ?? "") + "</dc:description>" +
                    "<xmp:Rating>" + entry.Rating + "</xmp:Rating></rdf:Description></rdf:RDF></x:xmpmeta>");
            }
            catch (Exception ex)
            {
                WriteToConsole(ex.Message);
            }
        }

        public async Task WriteMetaForVideo(long video_id)
        {
            // The shown row is used when present. Otherwise the entry is fetched from the catalog
            // so that videos hidden by the filter can still be written.
            var entry = m_VideoCollection.FirstOrDefault(v => v.ID == video_id);
            if (entry == null && m_VideoCatalog != null)
            {
                entry = new CVideoFileEntry();
                entry.CopyFrom(await m_VideoCatalog.GetVideoFileEntryAsync(video_id));
            }
            WriteMetaData(entry);
        }

        public async Task ExtendedPropertiesUpdated()
        {
            // The details pane is reinitialised with the catalog so that it picks up the changed
            // property definitions, and then a new query is requested.
            if (video_details != null && m_VideoCatalog != null)
                await video_details.InitChangedCatalog(m_VideoCatalog);
            UpdateDataView();
        }

        public async Task ExtendedThumbnailPropertiesUpdated()
        {
            // Thumbnail property changes are handled the same way as video property changes.
            await ExtendedPropertiesUpdated();
        }

        /// <summary>
        /// Encrypts the video file in place and flags it in the catalog.
        /// </summary>
        public async Task EncryptFile(long video_id, ScriptConsole console)
        {
            await CryptFile(video_id, console, true);
        }

        public async Task DecryptFile(long video_id, ScriptConsole console)
        {
            await CryptFile(video_id, console, false);
        }

        async Task CryptFile(long video_id, ScriptConsole console, bool encrypt)
        {
            // Encryption runs only on local files.
            if (m_VideoCatalog == null || IsConnectedToRemoteServer())
                return;
            VideoFileEntry entry = await m_VideoCatalog.GetVideoFileEntryAsync(video_id);
            // A video already in the requested state is skipped. Encrypting an entry whose
            // Encrypted field is non-empty, or decrypting one whose field is empty, does nothing.
            if (entry == null || (encrypt == !string.IsNullOrEmpty(entry.Encrypted)))
                return;
            try
            {
                video_player.SetNoVideo();
                // Encryption draws a fresh 16-byte IV. Decryption reuses the stored IV so the same
                // keystream is produced again.
                byte[] iv = encrypt ? System.Security.Cryptography.RandomNumberGenerator.GetBytes(16) : entry.IV;
                // The output goes to a .tmp file, and the original is replaced only after the
                // whole file has been transformed.
                string tmp = entry.FilePath + ".tmp";
                // AES-CTR: the same transform masks and unmasks (VirtualFileStream plays it).
                await Task.Run(() =>
                {
                    // The key is the SHA-256 hash of EncryptionKey. The IV is cloned so the
                    // transform's counter never alters iv, which is stored in base64 afterwards.
                    using (var transform = new SecurityDriven.Inferno.Cipher.AesCtrCryptoTransform(EncryptUtils.sha256(EncryptionKey), new ArraySegment<byte>((byte[])iv.Clone())))
                    using (var input = File.OpenRead(entry.FilePath))
                    using (var output = File.Create(tmp))
                    {
                        // The file is processed in 1 MiB chunks, and only the byte count that
                        // TransformBlock reports is written.
                        byte[] buffer = new byte[1 << 20];
                        byte[] result = new byte[buffer.Length];
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            int n = transform.TransformBlock(buffer, 0, read, result, 0);
                            output.Write(result, 0, n);
                        }
                    }
                });
                // The original is deleted and the temporary file is moved into its place, keeping
                // the same path in the catalog.
                File.Delete(entry.FilePath);
                File.Move(tmp, entry.FilePath);
                // The catalog flags are "1" with the base64 IV after encrypting, and empty strings
                // after decrypting.
                await m_VideoCatalog.SetVideoPropertyAsync(video_id, "Encrypted", encrypt ? "1" : "");
                await m_VideoCatalog.SetVideoPropertyAsync(video_id, "IV", encrypt ? Convert.ToBase64String(iv) : "");
                console?.WriteLine((encrypt ? "Encrypted " : "Decrypted ") + entry.FilePath);
            }
            catch (Exception ex)
            {
                // Errors go to both the script console, when one is given, and the main console.
                // The new query is requested either way.
                console?.WriteLine(ex.Message);
                WriteToConsole(ex.Message);
            }
            UpdateDataView();
        }

        /// <summary>
        /// Turns files dropped from Explorer into entries, adding the ones not yet in the catalog.
        /// </summary>
        public async Task<List<CVideoFileEntry>> GetFileListFromDragAsync(DragEventArgs e)
        {
            var list = new List<CVideoFileEntry>();
            // Only file drops are handled, and without a catalog the list is empty.
            if (m_VideoCatalog == null || !e.Data.GetDataPresent(DataFormats.FileDrop))
                return list;
            foreach (string path in (string[])e.Data.GetData(DataFormats.FileDrop))
            {
                // A negative ID marks a file not yet in the catalog. That file is queued for
                // adding and left out of the returned list, so only videos already known are
                // returned.
                long id = await m_VideoCatalog.GetVideoFileIDAsync(path);
                if (id < 0)
                {
                    Service_AddVideoFile(path, Path.GetFileNameWithoutExtension(path), "", "", true);
                    continue;
                }
                var entry = new CVideoFileEntry();
                entry.CopyFrom(await m_VideoCatalog.GetVideoFileEntryAsync(id));
                list.Add(entry);
            }
            return list;
        }

        private async void OnVideoViewDrop(object sender, DragEventArgs e)
        {
            // The returned entries are not used here; the drop only adds the unknown files.
            await GetFileListFromDragAsync(e);
        }

        #endregion

        #region Playlists

        async Task PopulatePlaylistDropDown()
        {
            // The combo and clip list are emptied before the await, so stale playlists are not
            // shown while the fetch runs. With no catalog they stay empty.
            playlist_combo.ItemsSource = null;
            m_PlaylistClips.Clear();
            if (m_VideoCatalog == null)
                return;
            playlist_combo.ItemsSource = await m_VideoCatalog.GetAllVideoPlaylistsAsync();
        }

        void SelectPlaylist(string name)
        {
            // The first playlist with that name is selected; no match selects nothing.
            playlist_combo.SelectedItem = playlist_combo.Items.OfType<VideoPlaylist>().FirstOrDefault(p => p.Name == name);
        }

        async Task PopulatePlaylistItems(long playlist_id, int select_index)
        {
            m_PlaylistClips.Clear();
            playlist_view.ItemsSource = m_PlaylistClips;
            // A null ID array counts as empty. The clips are fetched one at a time, in playlist
            // order.
            int[] ids = await m_VideoCatalog.GetPlaylistClipIDsAsync(playlist_id) ?? new int[0];
            foreach (int clip_id in ids)
                m_PlaylistClips.Add(new ExtendedVideoClip(await m_VideoCatalog.GetVideoClipAsync(clip_id)));
            // Only an index inside the loaded clips is selected. AddToPlaylist passes the previous
            // count, which is the index of the clip it just added.
            if (select_index >= 0 && select_index < m_PlaylistClips.Count)
                playlist_view.SelectedIndex = select_index;
        }

        private async void OnPlaylistSelected(object sender, SelectionChangedEventArgs e)
        {
            if (playlist_combo.SelectedItem is VideoPlaylist playlist)
                await PopulatePlaylistItems(playlist.ID, -1);
        }

        public bool IsPlaylistSelected() { return playlist_combo.SelectedItem != null; }
        public bool IsPlaylistClipSelected() { return playlist_view.SelectedItem != null; }
        public ExtendedVideoClip GetSelectedPlaylistClip() { return playlist_view.SelectedItem as ExtendedVideoClip; }

        /// <summary>
        /// Adds a clip of video_id (start..end ms, end -1 = to the end) to the selected playlist.
        /// </summary>
        public async Task AddToPlaylist(long video_id, double start_time, double end_time)
        {
            // Without a selected playlist, the user is told to pick one and nothing is stored.
            if (!(playlist_combo.SelectedItem is VideoPlaylist playlist) || m_VideoCatalog == null)
            {
                ShowNotificationMessage(Application.Current.TryFindResource("Notification_SelectPlaylist") as string ?? "Select a playlist");
                return;
            }
            // An end of -1 means the whole video. A length of 95.5 s gives an end of 95500 ms.
            if (end_time < 0)
            {
                VideoFileEntry entry = await m_VideoCatalog.GetVideoFileEntryAsync(video_id);
                end_time = entry.LengthSeconds * 1000.0;
            }
            // ID -1 asks the catalog to create a new clip and return its ID. The clip is then
            // placed at position m_PlaylistClips.Count. With 3 clips it goes to position 3, and
            // the reload selects index 3.
            var clip = new VideoClip { ID = -1, VideoFileID = video_id, StartTime = start_time, EndTime = end_time };
            int clip_id = await m_VideoCatalog.SetVideoClipAsync(clip);
            await m_VideoCatalog.SetClipToPlaylistAsync(playlist.ID, m_PlaylistClips.Count, clip_id);
            await PopulatePlaylistItems(playlist.ID, m_PlaylistClips.Count);
        }

        async Task UpdateSelectedClip(long video_id, Action<ExtendedVideoClip> change)
        {
            var clip = GetSelectedPlaylistClip();
            // The edit applies only when the selected clip belongs to the given video.
            if (clip == null || clip.VideoFileID != video_id || m_VideoCatalog == null)
                return;
            change(clip);
            await m_VideoCatalog.SetVideoClipAsync(clip);
            // Duration and the start timecode are recomputed from the new times for display; the
            // times are in milliseconds.
            clip.Duration = clip.EndTime - clip.StartTime;
            clip.TimecodeStart = FormattedSlider.FormatTime(clip.StartTime / 1000.0);
        }

        public Task SetPlaylistClipStart(long video_id, double time_ms) { return UpdateSelectedClip(video_id, c => c.StartTime = time_ms); }
        public Task SetPlaylistClipEnd(long video_id, double time_ms) { return UpdateSelectedClip(video_id, c => c.EndTime = time_ms); }

        void StopPlaylist()
        {
            // Clearing the flag makes PlayPlaylistAsync stop at its next check.
            m_PlaylistPlaying = false;
            m_PlaylistPaused = false;
            foreach (var c in m_PlaylistClips)
                c.Playing = false;
        }

        /// <summary>
        /// Plays the playlist's clips one after another in the player pane.
        /// </summary>
        async Task PlayPlaylistAsync()
        {
            m_PlaylistPlaying = true;
            m_PlaylistPaused = false;
            ShowPlayerWindow();
            // The clips are iterated over a copy, so a reload of the collection during playback
            // does not break the loop.
            foreach (var clip in m_PlaylistClips.ToList())
            {
                if (!m_PlaylistPlaying)
                    break;
                playlist_view.SelectedItem = clip;
                clip.Playing = true;
                await SelectVideoID(clip.VideoFileID, true);
                await video_player.PlayFromTimeMS(clip.StartTime);
                // Every 200 ms the progress is updated while the playlist runs, as long as the
                // player is paused or playing and the time is before EndTime. The clip ends when
                // the playlist is stopped, playback stops without a pause, or EndTime is reached.
                while (m_PlaylistPlaying && (m_PlaylistPaused || video_player.IsVideoPlaying()) && await video_player.GetCurrentTimeMS() < clip.EndTime)
                {
                    clip.SetProgress(await video_player.GetCurrentTimeMS());
                    await Task.Delay(200);
                }
                // The clip is marked as not playing when its loop ends, including when the
                // playlist was stopped.
                clip.Playing = false;
            }
            // The flag is cleared after the last clip, so the player's Play handler no longer
            // keeps the playlist alive.
            m_PlaylistPlaying = false;
        }

        private async void OnPlaylistDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (GetSelectedPlaylistClip() is ExtendedVideoClip clip)
            {
                // The video is selected before playing, so the player loads the clip's file and
                // then seeks to the clip start.
                await SelectVideoID(clip.VideoFileID, true);
                ShowPlayerWindow();
                await video_player.PlayFromTimeMS(clip.StartTime);
            }
        }

        private async void OnPlaylistNew(object sender, RoutedEventArgs e)
        {
            string name = AskText(Application.Current.TryFindResource("Playlist_New") as string ?? "New playlist", "");
            // A cancelled dialog returns null, and an empty or cancelled name creates nothing.
            if (string.IsNullOrEmpty(name) || m_VideoCatalog == null)
                return;
            await m_VideoCatalog.CreateVideoPlaylistAsync(name);
            await PopulatePlaylistDropDown();
            SelectPlaylist(name);
        }

        private async void OnPlaylistCreate(object sender, RoutedEventArgs e)
        {
            // A playlist holding the selected videos, whole.
            string name = AskText(Application.Current.TryFindResource("Playlist_Create") as string ?? "Playlist from selection", "");
            // Each selected video is added as a whole clip (0 to -1), and each addition reloads
            // the playlist items.
            if (string.IsNullOrEmpty(name) || m_VideoCatalog == null)
                return;
            await m_VideoCatalog.CreateVideoPlaylistAsync(name);
            await PopulatePlaylistDropDown();
            SelectPlaylist(name);
            foreach (long id in GetSelectedVideoIDs())
                await AddToPlaylist(id, 0, -1);
        }

        private async void OnPlaylistDelete(object sender, RoutedEventArgs e)
        {
            if (playlist_combo.SelectedItem is VideoPlaylist playlist)
            {
                // After deletion the dropdown is rebuilt from the catalog.
                await m_VideoCatalog.DeletePlaylistAsync(playlist.ID);
                await PopulatePlaylistDropDown();
            }
        }

        private async void OnPlaylistItemRemove(object sender, RoutedEventArgs e)
        {
            if (playlist_combo.SelectedItem is VideoPlaylist playlist && GetSelectedPlaylistClip() is ExtendedVideoClip clip)
            {
                // The clip list is reloaded with no selection after the clip is removed.
                await m_VideoCatalog.RemovePlaylistClipAsync(playlist.ID, clip.ID);
                await PopulatePlaylistItems(playlist.ID, -1);
            }
        }

        /// <summary>
        /// Stores the order the user dragged the clips into.
        /// </summary>
        private async void playlist_OnDrop(object sender, DragEventArgs e)
        {
            if (!(playlist_combo.SelectedItem is VideoPlaylist playlist))
                return;
            // Yielding lets the current drop event finish before the order is read. Each clip's
            // position is then stored as its index, so an order of [7, 3, 9] stores 7 at 0, 3 at 1
            // and 9 at 2.
            await Task.Yield();
            for (int i = 0; i < m_PlaylistClips.Count; i++)
                await m_VideoCatalog.SetClipToPlaylistAsync(playlist.ID, i, m_PlaylistClips[i].ID);
        }

        internal string AskText(string title, string text)
        {
            // A small modal dialog is built in code. The OK button is the default, so Enter
            // confirms. Closing any other way returns null, and confirmed text is trimmed.
            var box = new TextBox { Text = text, Margin = new Thickness(8), MinWidth = 300 };
            var ok = new Button { Content = "OK", IsDefault = true, Margin = new Thickness(8), Padding = new Thickness(16, 2, 16, 2), HorizontalAlignment = HorizontalAlignment.Right };
            var panel = new StackPanel();
            panel.Children.Add(box);
            panel.Children.Add(ok);
            var dlg = new Window { Title = title, Content = panel, SizeToContent = SizeToContent.WidthAndHeight, Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            ok.Click += (s, e) => dlg.DialogResult = true;
            box.Focus();
            return dlg.ShowDialog() == true ? box.Text.Trim() : null;
        }

        #endregion

        #region Player

        public IVideoPlayer GetVideoPlayer() { return video_player.GetWpfPlayer(); }
        /// <summary>
        /// This holds only with a selection helper, the setting turned on, and an Alt key toggled.
        /// </summary>
        public bool UseMPV() { return m_SelectedVideo != null && m_ApplicationSettings.UseMpvPlayerWhenALTForImages && AltMpvGestureFromKeyboard(); }

        void ShowPlayerWindow()
        {
            // Selecting the player document brings it forward.
            doc_player.IsSelected = true;
        }

        public void SetVideoPathToPlayer(string path)
        {
            ShowPlayerWindow();
            // The player pane is brought forward before a file is loaded into it.
            video_player.SetSelectedVideo(path);
        }

        public async Task PlayFromDoubleClick()
        {
            ShowPlayerWindow();
            // After the player starts, the "played" onboarding step is recorded.
            video_player.Play();
            await OnboardingProgress("played");
        }

        public async Task PlayFromOffset(double offset_seconds)
        {
            double now = await video_player.GetCurrentTimeMS();
            // The offset is in seconds and relative to the current time, and the result is clamped
            // at 0. At 30000 ms an offset of -45 gives -15000, so playback starts at 0.
            await video_player.PlayFromTimeMS(Math.Max(0, now + offset_seconds * 1000.0));
        }

        public void CloseFullscreen() { video_player.CloseFullscreen(); }

        /// <summary>
        /// Play always clears the pause. A running playlist keeps going only while a clip is
        /// selected.
        /// </summary>
        public void NotifyVideoPlayerPlayClicked() { m_PlaylistPaused = false; m_PlaylistPlaying = m_PlaylistPlaying && IsPlaylistClipSelected(); }
        // Pause toggles; while paused, a running playlist stays on its clip instead of moving on.
        public void NotifyVideoPlayerPauseClicked() { m_PlaylistPaused = video_player.IsVideoPaused(); }
        /// <summary>
        /// Stop in the player ends playlist playback and clears every clip's playing mark.
        /// </summary>
        public void NotifyVideoPlayerStoppedClicked() { StopPlaylist(); }

        private async void OnVideoDoubleClick(object sender, MouseButtonEventArgs e)
        {
            await PlayFromDoubleClick();
        }

        #endregion

        #region Progress and messages

        public void UpdateGlobalProgress(int value, int max, string message)
        {
            Dispatcher.Invoke(() =>
            {
                global_progress.Visibility = Visibility.Visible;
                // A negative max shows an indeterminate bar. A positive max sets the range and
                // value. A max of 0 leaves the previous range and value as they were.
                global_progress.IsIndeterminate = max < 0;
                if (max > 0)
                {
                    global_progress.Maximum = max;
                    global_progress.Value = value;
                }
                status_text.Text = message ?? "";
            });
        }

        public void HideProgress()
        {
            Dispatcher.Invoke(() => { global_progress.Visibility = Visibility.Collapsed; status_text.Text = ""; });
        }

        /// <summary>
        /// Indexing progress (frame of last) from the indexer callbacks, shown in the add videos pane.
        /// </summary>
        public void UpdateProgress(int frame, int last, string tooltip)
        {
            // BeginInvoke lets the indexer thread go on without waiting for the UI.
            Dispatcher.BeginInvoke(new Action(() => addvideos.UpdateProgress(frame, last, tooltip)));
        }

        public void SetCurrentCaptureQueueList(int queue_length)
        {
            // A queue length of 0 or less clears the text.
            info_capture_queue.Text = queue_length > 0 ? string.Format(Application.Current.TryFindResource("Info_CaptureQueue") as string ?? "Queue: {0}", queue_length) : "";
        }

        public void OnCaptureUpdateImage(VideoScreen.CapturedImage captured_image)
        {
            // The captured image is passed to the add-videos pane on the UI thread without
            // blocking the capture thread.
            Dispatcher.BeginInvoke(new Action(() => addvideos.OnCapturedImage(captured_image)));
        }

        public void OnCaptureError(string message)
        {
            // Capture errors go both to the console and to the notification bar.
            Dispatcher.BeginInvoke(new Action(() => { WriteToConsole(message); ShowNotificationMessage(message); }));
        }

        /// <summary>
        /// A short message over the panes that fades after a few seconds (click to dismiss).
        /// </summary>
        public void ShowNotificationMessage(string message)
        {
            Dispatcher.Invoke(() =>
            {
                notification_text.Text = message;
                notification_bar.Visibility = Visibility.Visible;
                // The timer is created once. Stop followed by Start restarts the 5 s countdown, so
                // each new message stays up for the full time.
                if (m_NotificationTimer == null)
                {
                    m_NotificationTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
                    m_NotificationTimer.Tick += (s, e) => { m_NotificationTimer.Stop(); notification_bar.Visibility = Visibility.Collapsed; };
                }
                m_NotificationTimer.Stop();
                m_NotificationTimer.Start();
            });
        }

        private void OnNotificationClick(object sender, MouseButtonEventArgs e)
        {
            // A click hides the bar at once; the timer still runs and later just hides it again.
            notification_bar.Visibility = Visibility.Collapsed;
        }

        public void WriteToConsole(string text)
        {
            // Without a script console the text is dropped.
            m_ScriptConsole?.WriteLine(text);
        }

        public void HideStartupSplash()
        {
            // Without a load screen nothing happens.
            m_LoadScreen?.Hide();
        }

        #endregion

        #region Helpers

        static string GetLocalIPAddress()
        {
            try
            {
                // Returns the first IPv4 address that is not loopback. No such address, or any
                // lookup failure, gives null.
                foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                    if (ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip))
                        return ip.ToString();
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Waits for a worker thread to end while keeping the dispatcher running.
        /// </summary>
        void WaitForThreadWithDispatcher(Thread thread, int timeout_ms)
        {
            // The worker threads call Dispatcher.Invoke, which needs the UI thread. This loop
            // pumps window messages and joins in 20 ms steps so a thread waiting on the dispatcher
            // can still finish. It returns after timeout_ms even if the thread is still alive.
            DateTime end = DateTime.Now.AddMilliseconds(timeout_ms);
            while (thread.IsAlive && DateTime.Now < end)
            {
                WaitForWindowsMessages();
                thread.Join(20);
            }
        }

        #endregion
    }
}
