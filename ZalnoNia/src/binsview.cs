/*
 * Shows the videos of one selected bin from a remote video catalog in a WPF list, and keeps that
 * list in step with the main window's selection. The bin combo box is filled by BuildBinsList as
 * an indented tree. Choosing a bin stores its ID and query and wakes a background worker thread,
 * which fetches the bin's videos, fills up to ten extended-property columns and hands a new
 * collection to the UI thread through the Dispatcher. Mouse, keyboard and drag handlers share
 * m_IgnoreSelectionChanged to keep programmatic selection changes from feeding back into the main
 * window. Drags out carry both the entry list and a file drop list. Init must run before the other
 * calls, and Close must come before Abort.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using ZalnoNia.RemoteCatalogService;
using Wpf.Util;
using SubtitlesParser.Classes;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for BinsView.xaml
    /// </summary>
    public partial class BinsView : UserControl
    {
        /// <summary>
        /// ID of the bin shown in the list, or -1 while none is chosen. The drop and drag-enter
        /// handlers treat a negative value as having no target.
        /// </summary>
        int m_CurrentBin = -1;
        /// <summary>
        /// Label of the chosen bin as it appears in the combo box, so it may carry the smart-bin
        /// suffix and leading indentation spaces added by BuildBinsList.
        /// </summary>
        string m_CurrentBinLabel = "";
        
        /// <summary>
        /// Collection most recently handed over by the worker thread. It stays null until the first
        /// refresh completes, and OnClearBin walks it to decide which videos to remove.
        /// </summary>
        AsyncObservableCollection<CVideoFileEntry> m_BinsCollection;

        /// <summary>
        /// Query of the chosen bin, null for a plain bin. SetVideoBinsBindings uses it to choose
        /// the help text for an empty result.
        /// </summary>
        RemoteCatalogService.VideoQuery SmartBinQuery = null;

		/// <summary>
		/// Worker thread that refreshes the list. It is created on the first UpdateVideoBinView
		/// call and then loops until Close clears m_UpdateBinsViewRunning.
		/// </summary>
		Thread m_UpdateBinsViewThread = null;
        bool m_UpdateBinsViewRunning = true;
        /// <summary>
        /// Auto-reset event that wakes the worker for one refresh pass per signal. The field is
        /// static, so a single handle is shared by every instance of the control, and it is
        /// replaced each time a worker thread is created.
        /// </summary>
        static EventWaitHandle m_UpdateBinsViewThreadDoWork;
        /// <summary>
        /// Catalog service passed to Init. While it is null, UpdateVideoBinView and
        /// OnShowBinsPicker do nothing.
        /// </summary>
        RemoteCatalogService.IVideoCatalogService m_VideoCatalog = null;

        /// <summary>
        /// Raised while code changes the list selection itself. bins_view_SelectionChanged and
        /// SelectBinVideos return early while it is set, which stops a selection pushed from the
        /// main window from being pushed back again.
        /// </summary>
        bool m_IgnoreSelectionChanged = false;

        /// <summary>
        /// Current layout name. UpdateBinsViewType matches the four icon names, and any other
        /// value, including this "grid" default, selects the grid view.
        /// </summary>
        string m_CurrentBinsViewType = "grid";

        CursorAdorner m_CursorAdorner = null;

		/// <summary>
		/// Set for the duration of an outgoing drag so that MouseMove cannot start a second one
		/// while DoDragDrop is still blocking.
		/// </summary>
		bool m_IsDoingDragDrop = false;
		/// <summary>
		/// Armed by a left-button press in the list and cleared on release, or when a move arrives
		/// without the button held. A drag can only start while this is true.
		/// </summary>
		bool m_DragDropPossible = false;
		/// <summary>
		/// Press position in window coordinates (GetPosition(null)). Later moves are measured
		/// against it in the same coordinates.
		/// </summary>
		Point m_DragStartPos;

        /// <summary>
        /// Sort column and direction, ID ascending by default. SetVideoSort and the sort menu
        /// handlers change them, and OnBinsMenuopening passes them to BuildSortMenu.
        /// </summary>
        string m_BinsCatalogSortProperty = "ID";
        ListSortDirection m_BinsCatalogSortDirection = ListSortDirection.Ascending;

		public BinsView()
        {
            InitializeComponent();
		}

        /// <summary>
        /// Enables or disables three editing commands together. OnBinsMenuopening later sets
        /// id_delete again from CanEdit each time the menu opens, so the most recent call decides
        /// its state.
        /// </summary>
        public void SetEditingEnabled(bool enabled)
        {
            id_remove_bin.IsEnabled = enabled;
            id_clear.IsEnabled = enabled;
            id_delete.IsEnabled = enabled;
        }

        public void SetFileOrganizerVisible(bool visible)
        {
            id_open_fileorganizer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Stores the catalog, empties the list and, when a catalog is present, fills the bin combo
        /// box before attaching the sort command to the list. A null catalog leaves the combo box
        /// as it was and makes later refresh requests do nothing.
        /// </summary>
        public async Task Init(RemoteCatalogService.IVideoCatalogService video_catalog)
        {
            m_VideoCatalog = video_catalog;

            // Drops any videos still shown from a previous catalog before the new bin list
            // arrives.
            bins_view.ItemsSource = null;

            if (m_VideoCatalog != null)
            {
                 await BuildBinsList();
            }

            // Each call to Init attaches a newly created BinsSortCommand, replacing the one set by
            // any earlier call.
            GridViewSort.SetCommand(bins_view, new BinsSortCommand(bins_view, this));
        }

		/// <summary>
		/// Clearing the running flag before signalling matters. The worker wakes from WaitOne,
		/// re-checks the flag and leaves its loop. If the signal came first, the worker could
		/// finish a pass before the flag changed and then block in WaitOne again.
		/// </summary>
		public void Close()
        {
            if (m_UpdateBinsViewThread != null)
            {
                m_UpdateBinsViewRunning = false;
                m_UpdateBinsViewThreadDoWork.Set();
            }
        }

		/// <summary>
		/// Spins with Thread.Yield until the worker has exited, then disposes the event. The worker
		/// only exits after Close has cleared the flag and signalled it, so Close must be called
		/// first or this loop will not end.
		/// </summary>
		public void Abort()
        {
			if (m_UpdateBinsViewThread != null)
			{
				while (m_UpdateBinsViewThread.IsAlive)
				{
					Thread.Yield();
				}
				m_UpdateBinsViewThreadDoWork.Dispose();
			}
        }

        public int GetCurrentBin()
        {
            return m_CurrentBin;
        }

        public String GetCurrentBinLabel()
        {
            return m_CurrentBinLabel;
        }

		/// <summary>
		/// Hovering a drag over an item in the bin drop-down selects that bin, which runs
		/// OnBinsChanged and refreshes the list. The item itself accepts no drop, and drops onto
		/// the video list are turned back on, since DoDragDrop turns them off while dragging out of
		/// the list.
		/// </summary>
		public void cmbBinItem_DragOver(object sender, DragEventArgs e)
		{
			var item = (ComboBoxItem)sender;

			bins_txt.SelectedItem = (RemoteCatalogService.Bin)item.Content;
			e.Effects = DragDropEffects.None;
			e.Handled = true;

			bins_view.AllowDrop = true;
		}

		/// <summary>
		/// Records the chosen bin's ID, label and query, sets a tooltip that tells plain bins from
		/// query bins, and asks the worker for a refresh. A null selection, for example after the
		/// items source is replaced, changes nothing.
		/// </summary>
		private void OnBinsChanged(object sender, SelectionChangedEventArgs e)
        {
			RemoteCatalogService.Bin bin = (RemoteCatalogService.Bin)bins_txt.SelectedItem;
            if (bin != null)
            {
                if (bin.Query == null)
                {
                    // The tooltip text comes from application resources when present, with
                    // built-in English text as the fallback.
                    bins_txt.ToolTip = Application.Current.TryFindResource("Tooltip_VideoBin") as String ?? "Video Bin";
                }
                else
                {
                    bins_txt.ToolTip = Application.Current.TryFindResource("Tooltip_SmartBin") as String ?? "Smart Bin, this bin is populated by a video query";
                }

                // These fields must be set before UpdateVideoBinView, because the worker reads
                // m_CurrentBin when it fetches the videos.
                m_CurrentBin = bin.BinID;
                m_CurrentBinLabel = bin.Label;
                SmartBinQuery = bin.Query;

                UpdateVideoBinView();
            }
        }

        /// <summary>
        /// For callers on other threads: Dispatcher.Invoke blocks until the UI thread has read the
        /// combo box and returns the bin it found.
        /// </summary>
        public RemoteCatalogService.Bin DispatchedGetSelectedBin()
        {
            return Dispatcher.Invoke(new Func<RemoteCatalogService.Bin>(GetSelectedBin),
                    DispatcherPriority.Normal);
        }

        public RemoteCatalogService.Bin GetSelectedBin()
        {
            return (RemoteCatalogService.Bin)bins_txt.SelectedItem;
        }

        /// <summary>
        /// Marshals the selection onto the UI thread. The ID travels boxed as object, and the
        /// object overload unboxes it with a long cast, so the boxed value must be a long.
        /// </summary>
        public void DispatchedSetSelectedBin(long bin_id)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal,
                new ParameterizedThreadStart(SetSelectedBin),
                bin_id);
        }
        public void SetSelectedBin(object bin_id)
        {
            SetSelectedBin((long)bin_id);
        }
        /// <summary>
        /// Scans every combo item without stopping early, so if IDs repeat the last match wins.
        /// When no item matches, bin stays null and the selection is cleared. Assigning only on a
        /// change avoids raising the combo box's selection-changed event again for the same bin.
        /// </summary>
        public void SetSelectedBin(long bin_id)
        {
            RemoteCatalogService.Bin bin = null;
            foreach (RemoteCatalogService.Bin item in bins_txt.Items)
            {
                if (item.BinID == bin_id)
                {
                    bin = item;
                }
            }

            if (bins_txt.SelectedItem != bin)
            {
                bins_txt.SelectedItem = bin;
            }
        } 

        /// <summary>
        /// Adds the dropped videos to the bin that was current when the drop began. Each video
        /// whose ID is not already listed is added with a separate service call, and a single
        /// refresh follows once anything was added.
        /// </summary>
        private async void bins_view_Drop(object sender, DragEventArgs e)
        {
            int target_bin = m_CurrentBin;
            // With no bin chosen there is nowhere to add the videos, so the drop is ignored.
            if (target_bin < 0)
                return;

            // The main window turns the drag data into catalog entries. A null result means
            // nothing usable was dropped.
            List<CVideoFileEntry> file_list = await MainWindow.m_MainWindow.GetFileListFromDragAsync(e);
            if (file_list != null)
            {
                try
                {
                    if (file_list != null)
                    {
                        bool changed = false;
                        foreach (CVideoFileEntry e1 in file_list)
                        {
                            bool already_added = false;
                            // The duplicate check compares IDs with the items currently displayed,
                            // so a video already in the bin is not sent to the service again.
                            if (bins_view.Items != null)
                            {
                                foreach (CVideoFileEntry entry in bins_view.Items)
                                {
                                    if (entry.ID == e1.ID)
                                    {
                                        already_added = true;
                                        break;
                                    }
                                }
                            }

                            if (!already_added)
                            {
                                await m_VideoCatalog.AddVideoToBinAsync(e1.ID, target_bin);
                                changed = true;
                            }
                        }
                        if (changed)
                        {
                            UpdateVideoBinView();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed call is only logged. Videos added before the failure stay in the
                    // bin, and no refresh follows.
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread by way of the worker's Dispatcher.Invoke, with the freshly built
        /// collection as its argument. It rebinds the list, restores the main window's selection
        /// inside it and shows or hides the help text.
        /// </summary>
        private void SetVideoBinsBindings(object arg1)
        {
            m_BinsCollection = (AsyncObservableCollection<CVideoFileEntry>)arg1;

            if (bins_view.ItemsSource != m_BinsCollection)
            {
                // The guard is raised while the source is swapped and sorted, so the selection
                // handlers of this control skip the changes this causes.
                m_IgnoreSelectionChanged = true;

                bins_view.ItemsSource = null;
                bins_view.ItemsSource = m_BinsCollection;
                SortVideos();
                m_IgnoreSelectionChanged = false;
            }
            if (m_BinsCollection != null && m_BinsCollection.Count > 0)
            {
                // Each entry whose ID is among the main window's selected IDs is added to the
                // selection. For example, if IDs 3 and 8 are selected and only 8 is in this bin,
                // only that entry is selected. The list then scrolls to the first selected item.
                List<long> selected_video_ids = MainWindow.m_MainWindow.GetSelectedVideoIDs();
                if (selected_video_ids != null)
                {
                    foreach (CVideoFileEntry entry in m_BinsCollection)
                    {
                        if (selected_video_ids.Exists(x => x == entry.ID))
                        {
                            bins_view.SelectedItems.Add(entry);
                        }
                    }
                }

                bins_view.ScrollIntoView(bins_view.SelectedItem);

                bin_help.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Chooses the help text for an empty list: no bins exist at all, a query bin
                // returned nothing, or a plain bin has no videos yet.
                if (bins_txt.Items == null || bins_txt.Items.Count == 0)
                {
                    bin_help.Text = Application.Current.TryFindResource("Status_NoBinSelected") as String ?? "No bin is currently selected";
                }
                else if (SmartBinQuery != null)
                {
                    bin_help.Text = Application.Current.TryFindResource("Status_SmartBinNoResults") as String ?? "This Smart bin query did not return any videos";
                }
                else
                {
                    bin_help.Text = Application.Current.TryFindResource("Status_DragVideosToBin") as String ?? "Drag videos from the Video catalog window to the Bin list below";
                }
                bin_help.Visibility = Visibility.Visible;
            }
        }

		/// <summary>
		/// Set sort
		/// </summary>
		/// <param name="sort_property"></param>
		public void SetVideoSort(string sort_property, ListSortDirection sort_direction)
        {
            m_BinsCatalogSortProperty = sort_property;
            m_BinsCatalogSortDirection = sort_direction;
        }

        /// <summary>
        /// Sorts by the menu item's Tag when it is set, and otherwise by its header text. An item
        /// headed "Title" with an empty Tag sorts by "Title".
        /// </summary>
        private void on_sort_column(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            string header = mi.Header.ToString();
            string sort_property = (string)mi.Tag;
            if (!String.IsNullOrEmpty(sort_property))
            {
                header = sort_property;
            }
            m_BinsCatalogSortProperty = header;
            SortVideos();
        }

        private void OnSortAscending(object sender, RoutedEventArgs e)
        {
            m_BinsCatalogSortDirection = ListSortDirection.Ascending;
            SortVideos();
        }
        private void OnSortDescending(object sender, RoutedEventArgs e)
        {
            m_BinsCatalogSortDirection = ListSortDirection.Descending;
            SortVideos();
        }

        private void ClearBinsCollectionBindings(object arg1)
        {
            bins_view.ItemsSource = null;
        }

        /// <summary>
        /// The first call creates the event and starts the worker, which runs a pass at once
        /// without waiting. Later calls only signal the event. Because it resets automatically,
        /// several signals that arrive during one pass lead to just one further pass.
        /// </summary>
        public void UpdateVideoBinView()
        {
			if (m_VideoCatalog != null)
			{
				if (m_UpdateBinsViewThread == null)
				{
					m_UpdateBinsViewThread = new Thread(UpdateBinsViewOnThread);
					m_UpdateBinsViewThreadDoWork = new EventWaitHandle(false, EventResetMode.AutoReset);
					m_UpdateBinsViewThread.Start();
				}
				else
				{
					m_UpdateBinsViewThreadDoWork.Set();
				}
			}
        }

        /// <summary>
        /// Each loop iteration refreshes and then waits, which is why the first pass runs as soon
        /// as the thread starts. ThreadedUpdateBinsView is async void, so the call returns at its
        /// first pending await and the loop can go back to waiting while that pass is still
        /// completing.
        /// </summary>
        private void UpdateBinsViewOnThread()
        {
            while (m_UpdateBinsViewRunning)
            {
                ThreadedUpdateBinsView();
                m_UpdateBinsViewThreadDoWork.WaitOne();
            }
        }

        /// <summary>
        /// Used for arrow and paging keys. It follows the item that has keyboard focus, not the
        /// selection, and updates the thumbnail and title panels in the main window without pushing
        /// a new selection.
        /// </summary>
        private void bins_view_PeekChanged()
        {
            ListViewItem lvi = Keyboard.FocusedElement as ListViewItem;
            if (lvi != null)
            {
                CVideoFileEntry entry = (CVideoFileEntry)lvi.Content;
                MainWindow.m_MainWindow.UpdateThumbnailWindow(entry.ID, false, -1);
                MainWindow.m_MainWindow.UpdateVideoScenesTitle(entry.Title, entry.FilePath);
            }
        }


        /// <summary>
        /// Pushes the list's current selection to the main window. The guard flag stays raised for
        /// the whole method, so the selection changes it triggers are not fed back in. When at most
        /// one item is selected and the main window accepted the update, the timeline document may
        /// be shown. Finally the main window selects either the single video or the whole ID list.
        /// </summary>
        private async Task bins_view_SelectionChanged()
        {
            if (m_IgnoreSelectionChanged)
            {
                return;
            }

            m_IgnoreSelectionChanged = true;

            bool update_details = false;
            long selection_id = -1;
            CVideoSelection selection = MainWindow.m_MainWindow.GetSelectedVideo();
            if (selection != null)
            {
                selection_id = selection.VideoID;
            }
            try
            {
            System.Collections.IList selectedItems;
                if (bins_view.SelectedItems.Count > 1)
                {
                    bool has_selection = false;
                    foreach (CVideoFileEntry item in bins_view.SelectedItems)
                    {
                        if (selection.IsSelected(item.ID))
                        {
                            has_selection = true;
                            break;
                        }
                    }
                    if (!has_selection)
                    {
                        long first_selected = (long)(bins_view.SelectedItem as CVideoFileEntry).ID;
                    }
                    else
                    {
                        long last_selected = (long)(bins_view.SelectedItems[bins_view.SelectedItems.Count - 1] as CVideoFileEntry).ID;
                    }
                }

                selectedItems = bins_view.SelectedItems;

                await MainWindow.m_MainWindow.UpdateSelectionFromBinView(selectedItems);
                // A single selection or none counts as a detail change. A multi-selection skips
                // the timeline step, as does an exception thrown during the update above.
                if (bins_view.SelectedItems.Count <= 1)
                {
                   update_details = true;
                }
            }
            catch (Exception ex)
            {
                Console.Write("Error changing selection " + ex.Message);
            }

            if (update_details)
            {
                if (MainWindow.m_MainWindow.GetApplicationSettings().ShowTimelineOnVideoSelect)
                {
                    MainWindow.m_MainWindow.ShowVideoDoc();
                }
            }

            // With one item the main window selects that ID. With several it receives their IDs in
            // SelectedItems order, so selecting entries 4, 9 and 12 sends the list [4, 9, 12].
            if (bins_view.SelectedItems != null && bins_view.SelectedItems.Count > 0)
            {
                if (bins_view.SelectedItems.Count == 1)
                {
                    CVideoFileEntry first_item = (CVideoFileEntry)bins_view.SelectedItems[0];
                    await MainWindow.m_MainWindow.SelectVideoID(first_item.ID, true);
                }
                else if (bins_view.SelectedItems.Count > 1)
                {
                    List<long> new_selection = new List<long>();
                    foreach (CVideoFileEntry item in bins_view.SelectedItems)
                    {
                        new_selection.Add(item.ID);
                    }

                    await MainWindow.m_MainWindow.SelectVideos(new_selection, true);
                }
            }

            m_IgnoreSelectionChanged = false;
        }

        /// <summary>
        /// Builds a new collection for the current bin: it fetches the bin's videos, copies each
        /// into a local entry, then for each configured column fetches every video's value of that
        /// extended property and writes the values into the entries from this bin. An empty
        /// collection is still posted when the fetch returns null, so the view shows its help text.
        /// </summary>
        public async void ThreadedUpdateBinsView()
        {
            VideoFileEntry[] video_list = null;
            video_list = await m_VideoCatalog.GetVideosInBinAsync(m_CurrentBin);
            AsyncObservableCollection<CVideoFileEntry> new_collection = new AsyncObservableCollection<CVideoFileEntry>();
            if (video_list != null) 
            {
                // Maps each video ID to its local entry, so property values can be matched without
                // a linear search. A repeated ID in the service result would make Add throw.
                Dictionary<System.Int64, CVideoFileEntry> new_video_entries = new Dictionary<System.Int64, CVideoFileEntry>();

                foreach (RemoteCatalogService.VideoFileEntry entry in video_list)
                {
                    CVideoFileEntry local = new CVideoFileEntry();
                    local.CopyFrom(entry);
                    new_collection.Add(local);
                    new_video_entries.Add(local.ID, local);
                }
                string[] bins_ext_props = MainWindow.GetBinsExtendedPropertyColumns();
                // The index is the 1-based position of the column name, and it advances before the
                // empty-name check, so a blank name still uses up its slot. For example, the names
                // ["A", "", "C"] fill ExtendedProperty1 and ExtendedProperty3. Values for names
                // after the tenth are fetched but written nowhere.
                int index = 0;
                foreach (string str in bins_ext_props)
                {
                    index++;
                    if (!String.IsNullOrEmpty(str))
                    {
                        // Each non-empty column costs one service call, which returns values for
                        // every video that has the property. The dictionary lookup then keeps only
                        // those in this bin.
                        RemoteCatalogService.ExtendedPropertyVideoValue[] videos_with_property = await m_VideoCatalog.GetAllExtendedPropertyValuesAsync(str);
                        if (videos_with_property != null)
                        {
                            for (int vi = 0; vi < videos_with_property.Length; vi++)
                            {
                                if (new_video_entries.TryGetValue(videos_with_property[vi].VideoID, out CVideoFileEntry video_entry))
                                {
                                    string actor = videos_with_property[vi].Value;
                                    if (index == 1)
                                    {
                                        video_entry.ExtendedProperty1 = actor;
                                    }
                                    else if (index == 2)
                                    {
                                        video_entry.ExtendedProperty2 = actor;
                                    }
                                    else if (index == 3)
                                    {
                                        video_entry.ExtendedProperty3 = actor;
                                    }
                                    else if (index == 4)
                                    {
                                        video_entry.ExtendedProperty4 = actor;
                                    }
                                    else if (index == 5)
                                    {
                                        video_entry.ExtendedProperty5 = actor;
                                    }
                                    else if (index == 6)
                                    {
                                        video_entry.ExtendedProperty6 = actor;
                                    }
                                    else if (index == 7)
                                    {
                                        video_entry.ExtendedProperty7 = actor;
                                    }
                                    else if (index == 8)
                                    {
                                        video_entry.ExtendedProperty8 = actor;
                                    }
                                    else if (index == 9)
                                    {
                                        video_entry.ExtendedProperty9 = actor;
                                    }
                                    else if (index == 10)
                                    {
                                        video_entry.ExtendedProperty10 = actor;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Invoke blocks this continuation until the UI thread has applied the new collection
            // through SetVideoBinsBindings.
            Dispatcher.Invoke(DispatcherPriority.Normal,
                new ParameterizedThreadStart(SetVideoBinsBindings),
                new_collection);
        }

        #region Drag and drop handlers

        /// <summary>
        /// Only a double-click on an item counts. The selection is synced to the main window before
        /// playback starts, so the clicked video is the one played.
        /// </summary>
        private async void bins_view_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject original_source = (DependencyObject)e.OriginalSource;
            if (bins_view_IsInClientArea(original_source))
            {
                await bins_view_SelectionChanged();

                await MainWindow.m_MainWindow.PlayFromDoubleClick();
            }
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to find a ListViewItem. The click
        /// counts only when one is found and the clicked element is not itself a Grid. Clicks on
        /// empty list space or on scroll bars find no item and return false.
        /// </summary>
        bool bins_view_IsInClientArea(DependencyObject original_source)
        {
            try
            {
                DependencyObject source = original_source;
                while ( source != null && !(source is ListViewItem) )
                {
                    source = VisualTreeHelper.GetParent(source);
                }
                if (source == null)
                {
                    return false;
                }

                if (original_source is Grid)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.Write("Error getting client area " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Starts the drag n drop
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bins_view_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_IsDoingDragDrop)
            {
                return;
            }

            if (!m_DragDropPossible)
            {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                // The button was released outside this control's handlers, so the armed drag is
                // dropped and the next press must arm it again.
                m_DragDropPossible = false;
                return;
            }

            // Get the current mouse position
            Point mousePos = e.GetPosition(null);
            Vector diff = m_DragStartPos - mousePos;

            if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                if (bins_view_IsInClientArea((DependencyObject)e.OriginalSource))
                {
                    ListView listView = sender as ListView;
                    if (listView.SelectedItem != null)
                    {
                        try
                        {
                            m_IsDoingDragDrop = true;

                            // The selected entries are copied into a new list so the drag data
                            // does not change if the selection changes during the drag.
                            List<CVideoFileEntry> drag_file_entries = new List<CVideoFileEntry>();
                            foreach (CVideoFileEntry entry in listView.SelectedItems)
                            {
                                drag_file_entries.Add(entry);
                            }
                            // Invoked from the UI thread, so DoDragDrop runs synchronously here.
                            // DragDrop.DoDragDrop blocks until the drop ends, so the flag reset
                            // below covers the whole drag.
                            Dispatcher.Invoke(DispatcherPriority.Normal,
                                              new ParameterizedThreadStart(DoDragDrop),
                                              drag_file_entries);

                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Drag n drop Failed: " + ex.Message);
                        }
                        m_IsDoingDragDrop = false;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the outgoing drag. The list's own drops are turned off so videos cannot be dropped
        /// back onto the bin they came from. The data carries the entry list under a custom format
        /// name, for this application's own targets, plus a file drop list of local paths converted
        /// from cloud paths, so other applications receive real files. Only Copy is offered.
        /// </summary>
        private void DoDragDrop(object parameter)
        {
            if (parameter == null)
            {
                m_IsDoingDragDrop = false;
                return;
            }

            // Initialize the drag & drop operation
            bins_view.AllowDrop = false;
            try
            {
                // The parameter is cast with as, so an object of another type gives null, and
                // AddRange then throws into the catch below.
                var temp_drag_file_entries = parameter as List<CVideoFileEntry>;
                List<CVideoFileEntry> drag_file_entries = new List<CVideoFileEntry>();
                drag_file_entries.AddRange(temp_drag_file_entries);

                m_IsDoingDragDrop = true;

                DataObject dragData = new DataObject();
                dragData.SetData("List<CVideoFileEntry>", drag_file_entries);
                StringCollection filelist = new StringCollection();
                foreach (CVideoFileEntry file_entry in drag_file_entries)
                {
                    string drag_file_path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(file_entry.FilePath, false);
                    filelist.Add(drag_file_path);
                }
                dragData.SetFileDropList(filelist);
                
                DragDrop.DoDragDrop(bins_view, dragData, DragDropEffects.Copy);

            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in drag n drop:" + ex.Message);
            }

            // Both flags are restored after any outcome, because exceptions are caught above, so a
            // failed drag never leaves the list refusing drops.
            m_IsDoingDragDrop = false;
            bins_view.AllowDrop = true;
        }

        private void bins_view_DragGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
			if (m_CursorAdorner != null)
			{
				if ( m_CurrentBin == -1)
				{
					m_CursorAdorner.SetDropAllowed(false);
				}
				else if (e.Effects.HasFlag(DragDropEffects.Copy))
				{
					m_CursorAdorner.SetDropAllowed(true);
				}
				else
				{
					m_CursorAdorner.SetDropAllowed(false);
				}
				m_CursorAdorner.InvalidateVisual();
				e.Handled = false;
			}
        }

        /// <summary>
        /// When several items are selected and the press lands on one of them without the special
        /// key held, the event is marked handled. This stops the ListView from collapsing the
        /// selection to that item, so all the selected items can be dragged. The release handler
        /// collapses it later if no drag took place. Every press records the drag start.
        /// </summary>
        private void bins_view_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject original_source = (DependencyObject)e.OriginalSource;
            if (bins_view_IsInClientArea(original_source))
            {
                if (bins_view.SelectedItems.Count > 1)
                {
                    Point sel_p = e.GetPosition(null);

                    DependencyObject source = (DependencyObject)e.OriginalSource;
                    while ( source != null && !(source is ListViewItem) )
                    {
                        source = VisualTreeHelper.GetParent(source);
                    }

                    if (source != null)
                    {
                        // ItemFromContainer maps the ListViewItem container back to the entry it
                        // displays, which is then compared by reference with the selected entries.
                        CVideoFileEntry selected_item = (CVideoFileEntry)bins_view.ItemContainerGenerator.ItemFromContainer(source);
                        foreach (CVideoFileEntry item in bins_view.SelectedItems)
                        {
                            if (selected_item == item)
                            {
                                if (!MainWindow.m_MainWindow.IsSpecialKeyHeld())
                                {
                                    e.Handled = true;
                                }
                                break;
                            }
                        }
                    }
                }
            }

			m_DragDropPossible = true;
			m_DragStartPos = e.GetPosition(null);
		}

        /// <summary>
        /// Completes a click. A release while the right button is down is passed on untouched.
        /// Otherwise the drag is disarmed. A multi-selection clicked without the special key is
        /// reduced to the clicked item, the collapse that the press handler held back, and the
        /// result is pushed to the main window.
        /// </summary>
        private async void bins_view_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                e.Handled = false;
                return;
            }

			m_DragDropPossible = false;

            DependencyObject original_source = (DependencyObject)e.OriginalSource;
			if (IsInClientArea(original_source))
			{
				if (bins_view.SelectedItems.Count > 1)
				{
					if (!MainWindow.m_MainWindow.IsSpecialKeyHeld())
					{
						if (bins_view_IsInClientArea(original_source))
					    {
						    Point sel_p = e.GetPosition(null);
						    DependencyObject source = (DependencyObject)e.OriginalSource;
						    while (source != null && !(source is ListViewItem))
						    {
							    source = VisualTreeHelper.GetParent(source);
						    }

						    if (source != null)
						    {
							    CVideoFileEntry selected_item = (CVideoFileEntry)bins_view.ItemContainerGenerator.ItemFromContainer(source);
							    // Setting SelectedItem to null first clears the whole
							    // multi-selection, and assigning the item then leaves only that
							    // entry selected.
							    bins_view.SelectedItem = null;
							    bins_view.SelectedItem = selected_item;
						    }
						}
					}
				}

				await bins_view_SelectionChanged();
			}
        }

		/// <summary>
		/// Applies the same item and Grid test as bins_view_IsInClientArea, logging and returning
		/// false if the tree walk throws.
		/// </summary>
		bool IsInClientArea(DependencyObject original_source)
		{
			try
			{
				DependencyObject source = original_source;
				while (source != null && !(source is ListViewItem))
				{
					source = VisualTreeHelper.GetParent(source);
				}
				if (source == null)
				{
					return false;
				}

				if (original_source is Grid)
				{
					return false;
				}

				return true;
			}
			catch (Exception ex)
			{
				Console.Write("Error getting client area " + ex.Message);
			}
			return false;
		}

		/// <summary>
		/// When a binding update leaves more than five items, the fifth item (index 4) is scrolled
		/// into view. With 6 items that is Items[4], and with 5 or fewer nothing scrolls.
		/// </summary>
		private void bins_view_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (bins_view.Items.Count > 5)
            {
                bins_view.ScrollIntoView(bins_view.Items[4]);
            }
        }

        /// <summary>
        /// Decides the first drop effect. With no bin chosen nothing is accepted, and this
        /// application's entry list is accepted as Copy. A file drop is resolved path by path: each
        /// video file is looked up by its path and then by its cloud path. That path ends with no
        /// effect whether or not a catalogued video is found, and so does any other data format.
        /// </summary>
        private async void bins_view_DragEnter(object sender, DragEventArgs e)
        {
            e.Handled = true;

            if (m_CurrentBin < 0)
            {
                e.Effects = DragDropEffects.None;
            }
            else if (e.Data.GetDataPresent("List<CVideoFileEntry>"))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Passing true lets GetData convert compatible formats to the FileDrop string
                // array, and the as cast yields null for anything else.
                string[] paths = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                if (paths != null)
                {
                    foreach (string file_path in paths)
                    {
                        if (FileUtilities.IsVideoFile(file_path))
                        {
                            long file_id = await m_VideoCatalog.GetVideoFileIDAsync(file_path);
                            if (file_id < 0)
                            {
                                file_id = await m_VideoCatalog.GetVideoFileIDAsync(CloudStorage.m_GlobalCloudStorage.ConvertToCloudPath(file_path));
                            }
                            if (file_id >= 0)
                            {
                                // A video file
                                e.Effects = DragDropEffects.None;
                                return;
                            }
                        }
                    }
                    e.Effects = DragDropEffects.None;
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Recomputes the effect on each move, starting from none. A bin with a query refuses
        /// drops. This application's entry list is accepted at once as Copy. A file drop is
        /// resolved through the main window and accepted when at least one catalog entry comes
        /// back.
        /// </summary>
        private async void bins_view_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;

            RemoteCatalogService.Bin target_bin = GetSelectedBin();
            if (target_bin != null && target_bin.Query != null)
            {
                return;
            }

            if (e.Data.GetDataPresent("List<CVideoFileEntry>"))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                List<CVideoFileEntry> file_list = await MainWindow.m_MainWindow.GetFileListFromDragAsync(e);

                if (file_list != null)
                {
                    if (file_list.Count > 0)
                    {
                        e.Effects = DragDropEffects.Copy;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Called when selecting the bins button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal async void OnShowBinsPicker(object sender, RoutedEventArgs e)
        {
            if (m_VideoCatalog == null)
            {
                return;
            }

            if (!MainWindow.m_MainWindow.CanEdit())
            {
                return;
            }

            int selected_bin = -1;
            if (bins_txt.SelectedItem != null)
            {
                selected_bin = ((RemoteCatalogService.Bin)bins_txt.SelectedItem).BinID;
            }
            BinPicker picker = new BinPicker();
            picker.Title = Application.Current.TryFindResource("Dialog_EditBins_Title") as String ?? "Edit bins";
            picker.ok_button.Visibility = Visibility.Collapsed;
            picker.cancel_button.Visibility = Visibility.Collapsed;
            picker.close_button.Visibility = Visibility.Visible;
            await picker.InitTree(m_VideoCatalog);
            // ShowDialog blocks until the editor closes, so the picked ID and the bin list read
            // after it reflect any edits made in the dialog.
            picker.ShowDialog();

            int new_bin = picker.GetSelectedBinID();
            if (new_bin != -1)
            {
                selected_bin = new_bin;
            }
            await BuildBinsList();

            // When the service now reports no bins, the selection and the video list are both
            // cleared.
            if (bins_txt.Items.IsEmpty)
            {
                bins_txt.SelectedItem = null;
                bins_view.ItemsSource = null;
                return;
            }
            else
            {
                foreach (RemoteCatalogService.Bin item in bins_txt.Items)
                {
                    if (item.BinID == selected_bin)
                    {
                        bins_txt.SelectedItem = item;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Fetches every bin and builds a flat list in tree order for the combo box. Each child
        /// sits directly after its parent, and its label is indented one more space per level. The
        /// bin chosen before the rebuild is chosen again by ID.
        /// </summary>
        public async Task BuildBinsList()
        {
            try
            {
				RemoteCatalogService.Bin selected_bin = (RemoteCatalogService.Bin)bins_txt.SelectedItem;
				RemoteCatalogService.Bin bin_to_select = null;

				RemoteCatalogService.Bin[] bins = await m_VideoCatalog.GetAllBinsAsync();

                if (bins == null)
                {
                    bins_view.ItemsSource = null;
                    return;
                }

                List<RemoteCatalogService.Bin> all_bins = new List<RemoteCatalogService.Bin>(bins);
                List<RemoteCatalogService.Bin> parent_list = new List<RemoteCatalogService.Bin>();
                List<RemoteCatalogService.Bin> pending_bin_list = new List<RemoteCatalogService.Bin>();
                List<KeyValuePair<int, RemoteCatalogService.Bin>> child_insert_list = new List<KeyValuePair<int, RemoteCatalogService.Bin>>();
				foreach (RemoteCatalogService.Bin bin in all_bins)
                {
                    // Matching by ID is needed because the service returns new Bin objects, which
                    // are never equal by reference to the item selected before.
                    if (selected_bin != null && selected_bin.BinID == bin.BinID)
                    {
						bin_to_select = bin;
					}

                    if (bin.Query != null)
                    {
                        // The suffix is added to labels on the newly fetched objects, so each
                        // rebuild adds it once and does not stack it on an earlier suffix.
                        string smart_bin_prefix = Application.Current.TryFindResource("Suffix_SmartBin") as String ?? " (SmartBin)";
                        bin.Label = bin.Label + smart_bin_prefix;
                    }
                    // Bins with ParentID -1 are roots and keep their service order. All other bins
                    // wait in pending_bin_list until their parent has been placed.
                    if (bin.ParentID == -1)
                    {
                        parent_list.Add(bin);
                    }
                    else
                    {
                        pending_bin_list.Add(bin);
                    }
                }

                // Each pass places the pending bins whose parent is already in parent_list, with
                // one more leading space than the pass before. For example, with root R, child C
                // and grandchild G, the first pass places C with one space and keeps G pending,
                // and the second pass places G with two spaces under C.
                string indentation = " ";
                while (pending_bin_list.Count > 0)
                {
                    all_bins.Clear();
                    all_bins.AddRange(pending_bin_list);
                    pending_bin_list.Clear();
                    foreach (RemoteCatalogService.Bin bin in all_bins)
                    {
                        // The search covers only the bins placed before this pass, since inserts
                        // happen after the loop. A bin placed in this pass cannot receive its own
                        // children until the next pass.
                        int pos = parent_list.Count;
                        bool found = false;
                        for (int i = 0; i < pos; i++)
                        {
                            if (bin.ParentID == parent_list[i].BinID)
                            {
                                // Slot i + 1 puts the child directly after its parent.
                                child_insert_list.Add(new KeyValuePair<int,RemoteCatalogService.Bin>(i + 1, bin));
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            pending_bin_list.Add(bin);
                        }
                    }

                    // Children are sorted by insert index and then by label, both in descending
                    // order, and then each is inserted at its parent's index + 1, so an insert
                    // never shifts a slot still to be used. Every later insert at the same slot pushes the
                    // earlier ones down, so siblings end up in ascending order under their parent.
                    // For example, children "B" and "A" of the parent at index 0 are inserted as B
                    // at 1, then A at 1, which gives parent, A, B.
                    child_insert_list.Sort((x,y) => x.Key != y.Key ? y.Key.CompareTo(x.Key) : y.Value.Label.CompareTo(x.Value.Label));
                    foreach (var pair in child_insert_list)
                    {
                        // Indentation is written into the label itself, which is the text the
                        // combo box shows.
                        pair.Value.Label = indentation + pair.Value.Label;
                        parent_list.Insert(pair.Key, pair.Value);
				    }
                    child_insert_list.Clear();
                    // One more space is added for each deeper level of the tree.
                    indentation = " " + indentation;
                }

                // Assigning a new list replaces every item, so the earlier selection is lost and
                // has to be set again below.
                bins_txt.ItemsSource = parent_list;

                if (bin_to_select != null)
                {
					// The flag is raised around the reselection so handlers that check it skip
					// this programmatic change.
					m_IgnoreSelectionChanged = true;
					bins_txt.SelectedItem = bin_to_select;
					m_IgnoreSelectionChanged = false;
				}
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to get bins " + ex.Message);
            }
        }

        /// <summary>
        /// Remove all items from the current bin
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnClearBin(object sender, RoutedEventArgs e)
        {
            // Removes the loaded videos from the current bin one service call at a time, then
            // refreshes once. Only the videos from the last completed refresh are removed.
            foreach (CVideoFileEntry item in m_BinsCollection)
            {
                await m_VideoCatalog.RemoveVideoFromBinAsync(m_CurrentBin, item.ID);
            }

			UpdateVideoBinView();
		}

        /// <summary>
        /// Remove selected items from the current bin
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnRemoveBin(object sender, RoutedEventArgs e)
        {
            // Does nothing without a selection. Otherwise it removes each selected video from the
            // current bin with a separate call and then refreshes.
            if (bins_view.SelectedItem == null)
            {
                return;
            }

            foreach (CVideoFileEntry item in bins_view.SelectedItems)
            {
                await m_VideoCatalog.RemoveVideoFromBinAsync(m_CurrentBin, item.ID);
            }

            UpdateVideoBinView();
        }

        /// <summary>
        /// Called when dragging over combo box, open the drop down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bins_combo(object sender, DragEventArgs e)
        {
            // Opening the drop-down while a drag passes over the combo box exposes its items, so
            // cmbBinItem_DragOver can switch bins during the drag.
            bins_txt.IsDropDownOpen = true;
        }

        /// <summary>
        /// Get the current bin view
        /// </summary>
        /// <returns></returns>
        public ViewBase GetBinsGridView()
        {
            // FindResource throws when the key is missing, and the as cast returns null when the
            // resource is not a GridView.
            return FindResource("binsGridView") as GridView;
        }

        /// <summary>
        /// Mouse move handler for the detail frame
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void MouseMoveBinsAutoSelect(object sender, MouseEventArgs e)
        {
            // Mouse hover over an item, skipped while Shift is held. When the AutoSelectVideo
            // setting is off, the pointer's horizontal position is turned into a fraction of the
            // item's width to choose a thumbnail preview frame: x=50 on a 200-wide border gives
            // 0.25. When it is on, the hovered item is selected and pushed to the main window.
            try
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    return;
                }

                if (!MainWindow.m_MainWindow.GetApplicationSettings().AutoSelectVideo)
                {
                    // Get position in percentage of where we have pointed the mouse in the x axis.
                    Border border = (Border)sender;
                    Point mouse_pos = e.GetPosition(border);
                    double x_percent = mouse_pos.X / border.ActualWidth;

                    CVideoFileEntry entry = ((Border)sender).DataContext as CVideoFileEntry;
                    if (entry != null)
                    {
                        await MainWindow.m_MainWindow.UpdatevideoThumbPreview(entry, x_percent);
                    }
                    return;
                }

                // Climbs from the hovered element to its ListViewItem. Hovering over empty list
                // space finds none and does nothing.
                DependencyObject source = (DependencyObject)e.OriginalSource;
                while (source != null && !(source is ListViewItem))
                {
                    source = VisualTreeHelper.GetParent(source);
                }
                if (source == null)
                {
                    return;
                }

                CVideoFileEntry selected_item = (CVideoFileEntry)bins_view.ItemContainerGenerator.ItemFromContainer(source);

                bins_view.SelectedItem = selected_item;

                await bins_view_SelectionChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Mouseover Failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Update the bins view type
        /// </summary>
        /// <param name="view_type"></param>
        public void UpdateBinsViewType(string view_type)
        {
            // The four icon layouts remove the GridView, leaving the list to arrange items with
            // the items_presenter panel and a size-specific item style. Any other name restores
            // the column grid with the virtualized stack panel. A missing resource throws inside
            // the try, is logged, and can leave the layout half applied.
            m_CurrentBinsViewType = view_type;
            try
            {
                if (m_CurrentBinsViewType == "icon_huge")
                {
                    bins_view.View = null;
                    bins_view.ItemContainerStyle = FindResource("icon_huge_view_style") as Style;
                    bins_view.ItemsPanel = FindResource("items_presenter") as ItemsPanelTemplate;
                }
                else if (m_CurrentBinsViewType == "icon_large")
                {
                    bins_view.View = null;
                    bins_view.ItemContainerStyle = FindResource("icon_large_view_style") as Style;
                    bins_view.ItemsPanel = FindResource("items_presenter") as ItemsPanelTemplate;
                }
                else if (m_CurrentBinsViewType == "icon_medium")
                {
                    bins_view.View = null;
                    bins_view.ItemContainerStyle = FindResource("icon_medium_view_style") as Style;
                    bins_view.ItemsPanel = FindResource("items_presenter") as ItemsPanelTemplate;
                }
                else if (m_CurrentBinsViewType == "icon_small")
                {
                    bins_view.View = null;
                    bins_view.ItemContainerStyle = FindResource("icon_small_view_style") as Style;
                    bins_view.ItemsPanel = FindResource("items_presenter") as ItemsPanelTemplate;
                }
                else
                {
                    bins_view.View = GetBinsGridView();
                    bins_view.ItemContainerStyle = FindResource("alternatingWithBinding") as Style;
                    bins_view.ItemsPanel = FindResource("virtulized_stack_panel") as ItemsPanelTemplate;
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
        }

        private void SelectAndScrollToBinVideo(CVideoFileEntry video_entry)
        {
            bins_view.SelectedItem = video_entry;
            bins_view.ScrollToCenterOfView(bins_view.SelectedItem);
        }

        /// <summary>
        /// Mirrors a selection from elsewhere by ID, comparing every listed entry with every given
        /// item. The guard is raised while doing so, so the change is not pushed back to the main
        /// window. The method returns false on every path.
        /// </summary>
        public bool SelectBinVideos(System.Collections.IList selected_items)
        {
            if (m_IgnoreSelectionChanged)
            {
                return false;
            }

            if (bins_view.ItemsSource != null)
            {
                m_IgnoreSelectionChanged = true;
                bins_view.SelectedItems.Clear();
                foreach (CVideoFileEntry entry in bins_view.ItemsSource)
                {
                    foreach (CVideoFileEntry entry2 in selected_items)
                    {
                        if (entry2.ID == entry.ID)
                        {
                            bins_view.SelectedItems.Add(entry);
                        }
                    }
                }
                bins_view.ScrollIntoView(bins_view.SelectedItem);
                m_IgnoreSelectionChanged = false;
            }
            return false;
        }

        /// <summary>
        /// Selects and scrolls to the first entry with the given ID and returns true. When no entry
        /// matches, the selection is cleared and false is returned. If selecting a match throws,
        /// the error is logged and the search goes on.
        /// </summary>
        public bool SelectBinVideoID(long selected_video_id)
        {
            if (bins_view.ItemsSource != null)
            {
                foreach (CVideoFileEntry entry in bins_view.ItemsSource)
                {
                    if (entry.ID == selected_video_id)
                    {
                        try
                        {
                            SelectAndScrollToBinVideo(entry);
                            return true;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Exception in SelectBinVideoID " + e.Message);
                        }
                    }
                }
                bins_view.SelectedItem = null;
            }
            return false;
        }

        /// <summary>
        /// Refresh an entry
        /// </summary>
        /// <param name="video_file_id"></param>
        public void RefreshEntry(long video_file_id)
        {
            // Calls Refresh on the first listed entry with the ID and ignores IDs that are not in
            // the bin.
            if (bins_view != null)
            {
                foreach (CVideoFileEntry entry in bins_view.Items)
                {
                    if (entry.ID == video_file_id)
                    {
                        entry.Refresh();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reload an entry
        /// </summary>
        /// <param name="video_file_id"></param>
        public async Task ReloadEntry(long video_file_id)
        {
            if (bins_view == null) 
            {  
                return; 
            }
            if (m_VideoCatalog == null) 
            {  
                return; 
            }

            try
            {
                CVideoFileEntry bin_entry = null;

                foreach (CVideoFileEntry entry in bins_view.Items)
                {
                    if (entry.ID == video_file_id)
                    {
                        bin_entry = entry;
                        break;
                    }
                }
                if (bin_entry == null)
                {
                    return;
                }

                RemoteCatalogService.VideoFileEntry remote_entry = await m_VideoCatalog.GetVideoFileEntryAsync(video_file_id);
                if (remote_entry != null)
                {
                    bin_entry.CopyFrom(remote_entry);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to reload bin entry " + ex.Message);
            }
        }

        /// <summary>
        /// Called when opening the context menu for the bins view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnBinsMenuopening(object sender, RoutedEventArgs e)
        {
            // Runs each time the context menu opens, so the custom actions and the sort menu are
            // rebuilt with the current sort column and direction. Editing items follow CanEdit.
            // For the selected video, the fresh catalog entry decides whether Encrypt or Decrypt
            // is shown.
            MainWindow.m_MainWindow.CreateCustomActions(id_bin_actions);

            MainWindow.BuildSortMenu(bins_sort_by, MainWindow.m_MainWindow.GetBinsLayoutColumns(), m_BinsCatalogSortProperty, m_BinsCatalogSortDirection, new RoutedEventHandler(on_sort_column), new RoutedEventHandler(OnSortAscending), new RoutedEventHandler(OnSortDescending), new RoutedEventHandler(MainWindow.m_MainWindow.OnMoreBinsColumnDetails));

            bool can_edit = MainWindow.m_MainWindow.CanEdit();
            id_delete.IsEnabled = can_edit;
            id_color.IsEnabled = can_edit;

            CVideoFileEntry selected_item = (CVideoFileEntry)bins_view.SelectedItem;
            if (selected_item != null)
            {
                RemoteCatalogService.IVideoCatalogService catalog = MainWindow.m_MainWindow.GetVideoCatalog();
                RemoteCatalogService.VideoFileEntry file_entry = (catalog != null) ? await catalog.GetVideoFileEntryAsync(selected_item.ID) : null;
                // Any Encrypted value other than the empty string, including null, shows Decrypt.
                // A missing entry or catalog shows Encrypt.
                if (file_entry != null && file_entry.Encrypted != "")
                {
                    id_file_encrypt.Visibility = Visibility.Collapsed;
                    id_file_decrypt.Visibility = Visibility.Visible;
                }
                else
                {
                    id_file_encrypt.Visibility = Visibility.Visible;
                    id_file_decrypt.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Called on key up on list view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Navigation keys only preview the focused item and leave the main window's selection
            // alone. Enter or Space pushes the selection.
            if (e.Key == Key.PageUp || e.Key == Key.PageDown || e.Key == Key.End || e.Key == Key.Home ||
                e.Key == Key.Left || e.Key == Key.Up || e.Key == Key.Right || e.Key == Key.Down)
            {
                bins_view_PeekChanged();
            }
            else if (e.Key == Key.Enter || e.Key == Key.Space)
            {
                await bins_view_SelectionChanged();
            }
        }

        /// <summary>
        /// Delete the selected files
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnDeleteSelectedFiles(object sender, RoutedEventArgs e)
        {
            // Passes every selected video to the main window for deletion, then refreshes the
            // list. Without a selection nothing happens.
            if (bins_view.SelectedItem == null)
            {
                return;
            }
            await MainWindow.m_MainWindow.DeleteVideoFiles(bins_view.SelectedItems);
            UpdateVideoBinView();
        }

        /// <summary>
        /// Open folder in external application
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void openfolder_external_Click(object sender, RoutedEventArgs e)
        {
            // Acts on the first selected video only, like the other single-item menu commands
            // here.
            CVideoFileEntry selected_item = (CVideoFileEntry)bins_view.SelectedItem;
            if (selected_item != null)
            {
                MainWindow.m_MainWindow.actions.do_openfolder_external(selected_item.FilePath);
            }
        }

        private void OnCopyPath(object sender, RoutedEventArgs e)
        {
            CVideoFileEntry selected_item = (CVideoFileEntry)bins_view.SelectedItem;
            if (selected_item != null)
            {
                // Copies the local form of the cloud path to the clipboard, so the path works
                // outside the catalog.
                Clipboard.SetText(CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(selected_item.FilePath, false));
            }
        }

        private void OpenInFileOrganizer(object sender, RoutedEventArgs e)
        {
            CVideoFileEntry selected_item = (CVideoFileEntry)bins_view.SelectedItem;
            if (selected_item != null)
            {
                string selected_path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(selected_item.FilePath, false);
                if (!string.IsNullOrEmpty(selected_path))
                {
                    MainWindow.m_MainWindow.OpenInFileOrganizer(selected_path);
                }
			}
        }

        /// <summary>
        /// Called when selecting file properties
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileProperty_Click(object sender, RoutedEventArgs e)
        {
            // Shows the system properties for the video's local path. A Win32Exception from the
            // shell is shown in a dialog, and any other exception is only logged.
            try
            {
                CVideoFileEntry selected_item = (CVideoFileEntry)bins_view.SelectedItem;
                if (selected_item != null)
                {
                    string selected_path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(selected_item.FilePath, false);
                    try
                    {
                        FileUtilities.ShowFileProperties(selected_path);
                    }
                    catch (System.ComponentModel.Win32Exception ex)
                    {
                        FvcDialog dlg = new FvcDialog(Application.Current.TryFindResource("Dialog_FileProperties_Title") as String ?? "File Properties", ex.Message);
                        dlg.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Play an item from bin view in external player
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void play_external_Click(object sender, RoutedEventArgs e)
        {
            CVideoFileEntry selected_item = (CVideoFileEntry)bins_view.SelectedItem;
            if (selected_item != null)
            {
                MainWindow.m_MainWindow.actions.do_play_external(selected_item.FilePath);
            }
        }

        /// <summary>
        /// Edit a video file in external editor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void edit_external_Click(object sender, RoutedEventArgs e)
        {
            CVideoFileEntry selected_item = (CVideoFileEntry)bins_view.SelectedItem;
            if (selected_item != null)
            {
                MainWindow.m_MainWindow.actions.do_edit_external(selected_item.FilePath);
            }
        }

        /// <summary>
        /// Search everything in the catalog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchAll(object sender, RoutedEventArgs e)
        {
            // The null-conditional call skips the reset when no search window exists.
            MainWindow.m_MainWindow.search_window?.ResetAll();
        }

        /// <summary>
        /// Search parent dir of an entry
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SearchParentFolder(object sender, RoutedEventArgs e)
        {
            // Searches the folder one level above the video's folder. For example,
            // C:\Videos\Show\ep1.mkv gives C:\Videos\Show as parent_folder and C:\Videos\ as the
            // filter, which is then converted back to cloud form before the search.
            CVideoFileEntry selected_item = (CVideoFileEntry)bins_view.SelectedItem;
            if (selected_item != null)
            {
                string selected_path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(selected_item.FilePath, false);
                if (!string.IsNullOrEmpty(selected_path))
                {
                    string parent_folder = selected_path.Substring(0, selected_path.LastIndexOf("\\"));
                    string path_filter = parent_folder.Substring(0, parent_folder.LastIndexOf("\\") + 1);
                    path_filter = CloudStorage.m_GlobalCloudStorage.ConvertToCloudPath(path_filter);
                    await MainWindow.m_MainWindow.SearchFolder(path_filter);
                }
			}
        }

        /// <summary>
        /// Search same dir as item in bin
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SearchSameFolder(object sender, RoutedEventArgs e)
        {
            // Searches the video's own folder, using the stored path as it is, with no cloud
            // conversion. C:\Videos\Show\ep1.mkv gives the filter C:\Videos\Show\ with its
            // trailing backslash.
            CVideoFileEntry selected_item = (CVideoFileEntry)bins_view.SelectedItem;
            if (selected_item != null)
            {
                string selected_path = selected_item.FilePath;
                if (!string.IsNullOrEmpty(selected_path))
                {
                    string path_filter = selected_path.Substring(0, selected_path.LastIndexOf("\\") + 1);
                    await MainWindow.m_MainWindow.SearchFolder(path_filter);
                }
			}
        }

        /// <summary>
        /// ReWrite metadata config
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnWriteMeta(object sender, RoutedEventArgs e)
		{
			CVideoFileEntry selected_item = (CVideoFileEntry)bins_view.SelectedItem;
			if (selected_item != null)
            {
			    // Asks the main window to rewrite the metadata for the selected video's ID.
			    await MainWindow.m_MainWindow.WriteMetaForVideo(selected_item.ID);
			}
        }

        /// <summary>
        /// Encrypt a file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void EncryptFile(object sender, RoutedEventArgs e)
        {
            // Encrypts the selected video through the main window, then refreshes so the list
            // shows its new state.
            CVideoFileEntry selected_item = (CVideoFileEntry)bins_view.SelectedItem;
            if (selected_item != null)
            {
                await MainWindow.m_MainWindow.EncryptFile(selected_item.ID, null);
                UpdateVideoBinView();
            }
        }

        /// <summary>
        /// Decrypt a file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void DecryptFile(object sender, RoutedEventArgs e)
        {
            // Decrypts the selected video through the main window, then refreshes so the list
            // shows its new state.
            CVideoFileEntry selected_item = (CVideoFileEntry)bins_view.SelectedItem;
            if (selected_item != null)
            {
                await MainWindow.m_MainWindow.DecryptFile(selected_item.ID, null);
                UpdateVideoBinView();
            }
        }

        /// <summary>
        /// No color menu handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void VideoColorNone(object sender, RoutedEventArgs e)
        {
            // Color 0 is the value written when no color is chosen, and it applies to every
            // selected video.
            await MainWindow.m_MainWindow.SetColorToVideos(bins_view.SelectedItems, 0);
            UpdateVideoBinView();
        }

        /// <summary>
        /// Color menu handler, dynamic colors are selected here
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void VideoColorSelected(object sender, RoutedEventArgs e)
        {
            // The chosen color is read from the menu item's background brush.
            var br = (System.Windows.Media.SolidColorBrush)((MenuItem)sender).Background;
            var c = br.Color;
            // Packs the color as ARGB into one 32-bit value, alpha in the top byte. Opaque red
            // (A=255, R=255, G=0, B=0) gives 0xFFFF0000.
            UInt32 col = (UInt32)c.A << 24 | (UInt32)c.R << 16 | (UInt32)c.G << 8 | (UInt32)c.B;
            await MainWindow.m_MainWindow.SetColorToVideos(bins_view.SelectedItems, col);
            UpdateVideoBinView();
        }

        /// <summary>
        /// The five layout handlers only forward to the main window. Whether and how the list
        /// changes depends on the main window's handling.
        /// </summary>
        private void OnGridView(object sender, RoutedEventArgs e)
        {
            MainWindow.m_MainWindow.OnGridView();
        }

        private void OnIconHugeView(object sender, RoutedEventArgs e)
        {
            MainWindow.m_MainWindow.OnIconHugeView();
        }

        private void OnIconLargeView(object sender, RoutedEventArgs e)
        {
            MainWindow.m_MainWindow.OnIconLargeView();
        }

        private void OnIconMediumView(object sender, RoutedEventArgs e)
        {
            MainWindow.m_MainWindow.OnIconMediumView();
        }

        private void OnIconSmallView(object sender, RoutedEventArgs e)
        {
            MainWindow.m_MainWindow.OnIconSmallView();
        }
    }
}
