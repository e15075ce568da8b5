/*
 * Shows and edits one catalog video's details: title, description, link, file path, genre, rating,
 * colour, tags and a note on the selected thumbnails, plus grouped tables of extended properties
 * for the video and for a single thumbnail. The host calls InitChangedCatalog when the catalog
 * changes, SetVideoDetails and UpdateDetails when the video selection changes, and
 * SetSelectedFrames when thumbnails are picked. Text edits are tracked by a HasFocus/Changed flag
 * pair per box. They are written to the catalog when the box loses focus or Return is pressed, and
 * then MainWindow is asked to refresh. m_InUpdateDetails mutes the genre and rating handlers while
 * code fills those controls. Extended video properties load only while their expander is open, and
 * a load is dropped if the selected video changed during its awaits.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using SubtitlesParser.Classes;
using SubtitlesParser.Classes.Parsers;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for VideoDetails.xaml
    /// </summary>
    public partial class VideoDetails : UserControl
    {
        /// <summary>
        /// Id of the video being shown, or -1 for none. UpdateTags, LoadExtendedProperties and
        /// SetVideoDetails all treat -1 as the empty state, and SetVideoDetails compares against it
        /// to decide whether a reload is needed.
        /// </summary>
        private long m_SelectedVideoID = -1;
        /// <summary>
        /// Catalog used for every read and write here. SetVideoDetails assigns it and also copies
        /// it into VideoProperty.sVideoCatalog, and SetSelectedFrames copies it into
        /// ThumbnailProperty.sVideoCatalog, so the row objects share this connection.
        /// </summary>
        private IVideoCatalogService m_VideoCatalog;
        /// <summary>
        /// Rows bound through InitBinding to extended_details_view. LoadExtendedProperties swaps in
        /// a new list object instead of filling this one, so after each load the binding has to be
        /// rebuilt.
        /// </summary>
        List<VideoProperty> m_ExtendedVideoProperties = new List<VideoProperty>();
        /// <summary>
        /// Freshly parsed rows, held here just before they replace m_ExtendedVideoProperties.
        /// </summary>
        List<VideoProperty> m_NewExtendedVideoProperties;
        /// <summary>
        /// Thumbnail property rows. Being observable, the Clear and Add calls in
        /// LoadExtendedThumbnailProperties reach the bound view without rebinding.
        /// </summary>
        ObservableCollection<ThumbnailProperty> m_ExtendedThumbnailProperties = new ObservableCollection<ThumbnailProperty>();

        /// <summary>
        /// Text that FilterItems looks for inside each row label. ApplyFilter copies it from the
        /// filter box.
        /// </summary>
        string m_VideoFilter;
        /// <summary>
        /// When true, FilterItems hides rows whose value is null or empty.
        /// </summary>
        bool m_FilterEmpty = false;

        /// <summary>
        /// Thumbnail ids from SetSelectedFrames. Null or empty disables the note box. Exactly one
        /// id lets UpdateExtendedThumbnailProperties load per-thumbnail values.
        /// </summary>
        List<long> m_SelectedThumbs = null;

        public VideoDetails()
        {
            // InitializeComponent has to run first so the named controls used on the next lines
            // exist.
            InitializeComponent();
            InitBinding(m_ExtendedVideoProperties);
            // The thumbnail view and thumb_area share one collection, which stays the same object
            // for the control's lifetime.
            extended_thumbnail_details_view.ItemsSource = m_ExtendedThumbnailProperties;
            thumb_area.DataContext = m_ExtendedThumbnailProperties;
        }

        /// <summary>
        /// Sets the enabled state of each editing control and also the static sCanEdit flags on
        /// both row types, so property rows created later follow the same edit state.
        /// </summary>
        public void SetEditingEnabled(bool enabled)
        {
            this.video_title.IsEnabled = enabled;
            this.video_description.IsEnabled = enabled;
            this.video_link.IsEnabled = enabled;
            this.video_filepath.IsEnabled = enabled;
            this.genre.IsEnabled = enabled;
            this.video_color.IsEnabled = enabled;
            this.thumbnail_note.IsEnabled = enabled;
            this.video_title_rename.IsEnabled = enabled;
            this.rating_stars.IsEnabled = enabled;
            this.id_tag_remove.IsEnabled = enabled;

            this.edit_video_properties_btn.IsEnabled = enabled;
            this.edit_thumbnail_properties_btn.IsEnabled = enabled;

            VideoProperty.sCanEdit = enabled;
            ThumbnailProperty.sCanEdit = enabled;
        }

        /// <summary>
        /// True while code rather than the user changes genre or rating. Genre_SelectionChanged and
        /// rating_starts_SelectionChanged return early while it is set, so filling the form never
        /// writes back to the catalog. The rating context menu also raises it while the menu is
        /// open.
        /// </summary>
        bool m_InUpdateDetails = false;
        /// <summary>
        /// Copy of the entry being shown. Other parts of the program read it through
        /// GetCurrentEntry, and the save handlers pass it to WriteMetaData.
        /// </summary>
        CVideoFileEntry m_CurrentEntry;

        /// <summary>
        /// Genres in catalog order. PopulateGenres adds titles to the combo in this same order, so
        /// an index into this list is also a combo index.
        /// </summary>
        private System.Collections.ObjectModel.Collection<VideoGenre> m_GenreList;
        /// <summary>
        /// Title saved on GotFocus and put back when MainWindow refuses the rename.
        /// </summary>
        private string m_PreviousTitle;
        bool m_TitleHasFocus;
        /// <summary>
        /// Each editable box uses a HasFocus/Changed pair. GotFocus clears Changed and sets
        /// HasFocus, and TextChanged sets Changed only while HasFocus is set, so text filled in by
        /// code while the box lacks focus is never treated as an edit.
        /// </summary>
        bool m_TitledChanged = false;

        bool m_ThumbnailNoteHasFocus;
        bool m_ThumbnailNoteChanged = false;

        bool m_DescriptionHasFocus = false;
        bool m_DescriptionChanged = false;

        bool m_LinkHasFocus = false;
        bool m_LinkChanged = false;

        bool m_VideoPathHasFocus = false;
        bool m_VideoPathChanged = false;

        /// <summary>
        /// Names of the meta tables passed to GetPropertyMetaAsync and
        /// GetPropertyMetaForAspectsAsync: the property definitions for videos and thumbnails, and
        /// the per-aspect category and namespace tables used to build group names.
        /// </summary>
        const string sVideoPropertyName = "video_property";
        const string sThumbnailPropertyName = "thumbnail_property";
        const string sMetaCategoryName = "category";
        const string sMetaNamespaceName = "namespace";
        /// <summary>
        /// Cleared whenever the video rows are stale: a reload request, a new load starting, or a
        /// collapsed expander during a selection change. OnExpanded loads only while this is false.
        /// </summary>
        bool m_ExtendedPropertiesLoaded = false;
        /// <summary>
        /// Set only after thumbnail definitions were read and turned into rows. If it stays false,
        /// UpdateExtendedThumbnailProperties reloads the definitions on its next call.
        /// </summary>
        bool m_ExtendedThumbnailPropertiesLoaded = false;

        /// <summary>
        /// Filter predicate for the grouped view, and the checks run in this order. Anything that
        /// is not a VideoProperty is dropped. Then empty values are dropped when m_FilterEmpty is
        /// set. An empty filter text lets every remaining row through. Otherwise the label must
        /// contain the text, ignoring case: filter "dur" keeps "Duration" and drops "Codec".
        /// </summary>
        bool FilterItems(object obj)
        {
            var a = obj as VideoProperty;

            if (a is null)
            {
                return false;
            }

            if (m_FilterEmpty && (string.IsNullOrEmpty(a.Value)))
            {
                return false;
            }

            if (m_VideoFilter == "")
            {
                return true;
            }

            if (a.Label.IndexOf(m_VideoFilter, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            return false;
        }

        void RefreshFilter()
        {
            // Guards a call made before InitializeComponent has created the view.
            if (extended_details_view is null)
            {
                return;
            }

            // Re-runs the filter already installed on the default view without replacing it.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(extended_details_view.ItemsSource);
            dataView?.Refresh();
        }

        /// <summary>
        /// Removes the old predicate before reading the filter box and checkbox. FilterItems is
        /// installed only when it could hide something, so an empty text with the box unchecked
        /// shows every row without calling the predicate.
        /// </summary>
        void ApplyFilter()
        {
            if (extended_details_view != null)
            {
                ICollectionView dataView = CollectionViewSource.GetDefaultView(extended_details_view.ItemsSource);

                if (dataView != null)
                {
                    dataView.Filter = null;

                    m_VideoFilter = filter.Text;
                    m_FilterEmpty = apply_filter_checkbox.IsChecked == true;

                    if ((m_FilterEmpty) || (m_VideoFilter != ""))
                    {
                        dataView.Filter = FilterItems;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the list in a CollectionViewSource grouped by each row's Group property and binds
        /// it to extended_details_view's ItemsSource. LoadExtendedProperties first calls it with
        /// null to detach the old list, then calls it again with the new list.
        /// </summary>
        void InitBinding(System.Collections.Generic.List<VideoProperty> source)
        {
            var viewSource = new CollectionViewSource
            {
                Source = source
            };

            // Group headers appear in the order rows arrive. Both parse methods sort by Group
            // first, which keeps each group's rows together.
            viewSource.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

            var myBinding = new Binding
            {
                Source = viewSource
            };

            BindingOperations.SetBinding(this.extended_details_view, ListView.ItemsSourceProperty, myBinding);
        }

        /// <summary>
        /// Order matters here. The checkbox is set from the saved settings first because
        /// LoadExtendedProperties reads it to choose between all defined properties and only those
        /// the video has. The form is then reset to no video, both property sets and the genres are
        /// loaded, and the filter is applied last so it sees the final rows.
        /// </summary>
        public async Task InitChangedCatalog(IVideoCatalogService video_catalog)
        {
            var apply_filter = MainWindow.m_MainWindow.GetApplicationSettingsRef().HideEmptyExendedProperties;

            this.apply_filter_checkbox.IsChecked = apply_filter;
            await video_details.SetVideoDetails(video_catalog, -1);

            await LoadExtendedProperties();
            await LoadExtendedThumbnailProperties();

            await video_details.PopulateGenres();

            ApplyFilter();
        }

        public async Task SetSelectedFrames(List<long> thumb_id_list)
        {
            // Clears the old row selection before the thumbnail rows are refilled for the new
            // thumbnails.
            extended_thumbnail_details_view.UnselectAll();

            ThumbnailProperty.sVideoCatalog = m_VideoCatalog;

            this.m_SelectedThumbs = thumb_id_list;

            if (thumb_id_list != null && thumb_id_list.Count > 0)
            {
                // Watermarks come from application resources, with built-in English text used when
                // the resource lookup returns nothing. The same pattern is used for every dialog
                // title and message in this control.
                thumbnail_note.Watermark = Application.Current?.TryFindResource("Watermark_EnterNote") as string ?? "Enter text (@note)";
                this.thumbnail_note.IsEnabled = true;
            }
            else
            {
                thumbnail_note.Watermark = Application.Current?.TryFindResource("Watermark_SelectThumbnail") as string ?? "Select a thumbnail";
                this.thumbnail_note.IsEnabled = false;
                // Clearing the text while the box is disabled and unfocused does not mark the note
                // as changed.
                this.thumbnail_note.Text = "";
            }

            await UpdateExtendedThumbnailProperties();
        }

        /// <summary>
        /// Always records the catalog and reloads the tags. Only a different id clears the
        /// thumbnail selection, disables the note box and reloads extended properties, so repeated
        /// calls for the same video skip that work. For -1 it also binds a blank entry and resets
        /// rating, genre, colour and the masked dock.
        /// </summary>
        public async Task SetVideoDetails(IVideoCatalogService video_catalog, long selected_video_id)
        {
            m_VideoCatalog = video_catalog;
            VideoProperty.sVideoCatalog = m_VideoCatalog;

            if (m_SelectedVideoID != selected_video_id)
            {
                m_SelectedVideoID = selected_video_id;
                // Thumbnails chosen for the previous video no longer apply.
                m_SelectedThumbs = null;

                this.extended_details_view.UnselectAll();

                this.thumbnail_note.IsEnabled = false;
                thumbnail_note.Watermark = Application.Current?.TryFindResource("Watermark_SelectThumbnail") as string ?? "Select a thumbnail";

                // Returns at once: UpdateExtendedProperties starts the load without waiting for
                // it.
                await UpdateExtendedProperties();
            }

            if (selected_video_id == -1)
            {
                // Raised so that resetting the rating and genre below does not reach their change
                // handlers as user edits.
                m_InUpdateDetails = true;
                this.video_details.DataContext = new CVideoFileEntry();
                this.rating_stars.Value = 0;
                this.genre.SelectedIndex = -1;
             
                masked_dock.Visibility = Visibility.Collapsed;
                this.video_color.IsEnabled = false;
                m_CurrentEntry = null;
                m_InUpdateDetails = false;
            }

            await UpdateTags();
        }

        /// <summary>
        /// Lists the selected video's keywords; empty when no video is selected.
        /// </summary>
        async Task UpdateTags()
        {
            // Passes a one-element id array. Setting ItemsSource to null empties the list.
            video_tags.ItemsSource = m_VideoCatalog != null && m_SelectedVideoID >= 0 ? await m_VideoCatalog.GetTagsForVideosAsync(new[] { m_SelectedVideoID }) : null;
        }

        /// <summary>
        /// Requires a catalog and edit permission. ToList takes a snapshot of the selection before
        /// the awaited removals start. Each selected tag is removed by its ID, and the tags are
        /// reloaded once after the loop.
        /// </summary>
        private async void OnRemoveTags(object sender, RoutedEventArgs e)
        {
            if (m_VideoCatalog == null || !MainWindow.m_MainWindow.CanEdit())
                return;
            foreach (TagInstance tag in video_tags.SelectedItems.OfType<TagInstance>().ToList())
                await m_VideoCatalog.RemoveTagsFromVideoAsync(tag.ID);
            await UpdateTags();
        }

        public CVideoFileEntry GetCurrentEntry()
        {
            return m_CurrentEntry;
        }

        /// <summary>
        /// Binds a new CVideoFileEntry filled from the service entry rather than the service object
        /// itself. The path row is hidden while connected to a remote server. The entry's genre ID
        /// is turned into a combo index before binding. All of this runs with m_InUpdateDetails set
        /// so that the rating and genre changes are not saved back.
        /// </summary>
        public async Task UpdateDetails(VideoFileEntry video_file_info)
        {
            if (MainWindow.m_MainWindow.IsConnectedToRemoteServer())
            {
                path_field.Visibility = Visibility.Collapsed;
            }
            else
            {
                path_field.Visibility = Visibility.Visible;
            }

            m_InUpdateDetails = true;

            var entry = new CVideoFileEntry();
            entry.CopyFrom(video_file_info);

            // After this line the Genre field holds a combo index, not an ID. With genres of IDs
            // 5, 9 and 12 and an entry genre of 9, it becomes 1. An unknown ID becomes 0.
            entry.Genre = GetlistIndexForGenre(entry.Genre);

            this.video_details.DataContext = entry;

            this.rating_stars.Value = entry.Rating;
            this.genre.SelectedIndex = entry.Genre;

            // The masked dock is shown whenever Encrypted holds any non-empty text.
            if (entry.Encrypted != "")
            {
                masked_dock.Visibility = Visibility.Visible;
            }
            else
            {
                masked_dock.Visibility = Visibility.Collapsed;
            }

            // The stored colour is a packed ARGB uint, which ToColor unpacks.
            this.video_color.Background = new SolidColorBrush(ToColor(entry.Color));
            this.video_color.IsEnabled = true;

            entry.Refresh();

            // Stored only after the entry is fully set up, so GetCurrentEntry never returns a
            // half-filled entry.
            m_CurrentEntry = entry;

            m_InUpdateDetails = false;
        }

        /// <summary>
        /// Unpacks one byte per channel, from the top byte down. 0xFF336699 gives A=255, R=0x33,
        /// G=0x66, B=0x99. VideoColorSelected packs colours in the same layout, and a stored 0
        /// comes out as fully transparent.
        /// </summary>
        private static Color ToColor(uint value)
        {
            return Color.FromArgb(
                (byte)((value >> 24) & 0xFF),
                (byte)((value >> 16) & 0xFF),
                (byte)((value >> 8) & 0xFF),
                (byte)(value & 0xFF));
        }

        /// <summary>
        /// Linear search for the list position of a genre ID. It returns 0 both when the ID is
        /// missing and when the genres have not been loaded, which selects the first combo entry.
        /// </summary>
        private int GetlistIndexForGenre(int genre)
        {
            int index = 0;

            if (m_GenreList != null)
            {
                foreach (var item in m_GenreList)
                {
                    if (item.ID == genre)
                    {
                        return index;
                    }
                    index++;
                }
            }

            return 0;
        }

        /// <summary>
        /// Empties the combo before fetching. If the fetch throws, the message is printed and the
        /// combo stays empty, while m_GenreList keeps its earlier contents.
        /// </summary>
        public async Task PopulateGenres()
        {
            this.genre.Items.Clear();

            VideoGenre[] genres = null;

            try
            {
                genres = await m_VideoCatalog.GetGenresAsync();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            if (genres != null)
            {
                // The list is rebuilt in the order the service returned, and the combo items below
                // follow that order, which is what GetlistIndexForGenre relies on.
                m_GenreList = new Collection<VideoGenre>(genres);

                foreach (var item in m_GenreList)
                {
                    this.genre.Items.Add(item.Title);
                }
            }
        }

        public string GetSelectedVideoPath()
        {
            return this.video_filepath.Text;
        }

        public string GetVideoTitle()
        {
            return this.video_title.Text;
        }

        /// <summary>
        /// Shortens the title field in up to three steps. It drops a file extension when
        /// FileUtilities.IsVideoFile accepts the title. It cuts at the last hyphen when that hyphen
        /// is in the second half. It cuts before a year if the first digit run is a number from
        /// 1901 to 2019 and is not at the very start. If IsVideoFile accepts "My Movie 1999 -
        /// Part.mkv", the steps give "My Movie 1999 - Part", then "My Movie 1999 " (hyphen at 14
        /// &gt; 20/2), then "My Movie".
        /// </summary>
        public string GetTrimmedVideoTitle()
        {
            var title = this.video_title.Text.Trim();

            int lastIndex = title.LastIndexOf('.');

            // A dot at position 0 is not treated as an extension separator.
            if (lastIndex > 0)
            {
                if (FileUtilities.IsVideoFile(title))
                {
                    title = title.Substring(0, lastIndex);
                }
            }

            lastIndex = title.LastIndexOf('-');

            if (lastIndex > 0)
            {
                // A hyphen in the first half is kept. "A-Long Title" keeps its hyphen because the
                // hyphen is at 1, which is not greater than 12/2.
                if (lastIndex > title.Length / 2)
                {
                    title = title.Substring(0, lastIndex);
                }
            }

            var match = Regex.Match(title, @"\d+");

            // When there are no digits, Index is 0, so this also skips titles without any number,
            // as well as titles that begin with digits.
            if (match.Index > 0)
            {
                // Digit runs too long for int fail to parse and keep the title.
                if (int.TryParse(match.Value, out int value) && value > 1900 && value < 2020)
                {
                    // Also drops the character just before the year, normally the space that
                    // separates it from the title.
                    title = title.Substring(0, match.Index - 1);
                }
            }

            return title;
        }

        public string GetVideoLink()
        {
            return this.video_link.Text;
        }

        /// <summary>
        /// When disabled, the whole extended properties expander is collapsed, not just greyed out.
        /// The description watermark changes to ask for a video to be selected.
        /// </summary>
        public void SetIsEnabledAll(bool enabled)
        {
            if (enabled)
            {
                extended_props_expander.Visibility = Visibility.Visible;
            }
            else
            {
                extended_props_expander.Visibility = Visibility.Collapsed;
            }

            video_link.IsEnabled = enabled;
            video_title.IsEnabled = enabled;
            if (enabled)
            {
                video_description.Watermark = Application.Current?.TryFindResource("Watermark_EnterDescription") as string ?? "Enter video description";
            }
            else
            {
                video_description.Watermark = Application.Current?.TryFindResource("Watermark_SelectVideo") as string ?? "Select video";
            }
            video_description.IsEnabled = enabled;
            video_filepath.IsEnabled = enabled;

            video_indextime.IsEnabled = enabled;
            genre.IsEnabled = enabled;
            this.rating_stars.IsEnabled = enabled;
            this.video_color.IsEnabled = enabled;
        }

        private async void video_title_LostFocus(object sender, RoutedEventArgs e)
        {
            // Cleared before the save so that text restored by ChangeTitle is not counted as a new
            // edit.
            m_TitleHasFocus = false;
            await ChangeTitle();
        }

        private async void OnTitleKeyDown(object sender, KeyEventArgs e)
        {
            // Return saves at once and moves focus to the description. The LostFocus that follows
            // finds the change flag already cleared and does nothing.
            if (e.Key == Key.Return)
            {
                m_TitleHasFocus = false;
                await ChangeTitle();
                video_description.Focus();
            }
        }

        /// <summary>
        /// Acts only after a user edit. The flag is cleared before the rename so Return followed by
        /// LostFocus renames only once. MainWindow.RenameCurrent gets the new text and the
        /// rename-on-disk checkbox. If it returns false the old title is put back, otherwise the
        /// data view is refreshed.
        /// </summary>
        private async Task ChangeTitle()
        {
            if (m_TitledChanged)
            {
                m_TitledChanged = false;

                bool renameOnDisk = video_title_rename.IsChecked == true;
                if (!await MainWindow.m_MainWindow.RenameCurrent(video_title.Text, renameOnDisk))
                {
                    video_title.Text = m_PreviousTitle;
                }
                else
                {
                    MainWindow.m_MainWindow.UpdateDataView();
                }
            }
        }

        /// <summary>
        /// Starts a new edit: the current title is saved for a possible restore and any earlier
        /// change flag is cleared.
        /// </summary>
        private void video_title_GotFocus(object sender, RoutedEventArgs e)
        {
            m_PreviousTitle = this.video_title.Text;
            m_TitledChanged = false;
            m_TitleHasFocus = true;
            this.Focus();
        }

        private void video_title_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (m_TitleHasFocus)
            {
                m_TitledChanged = true;
            }
        }

        /// <summary>
        /// Starts tracking edits to the thumbnail note.
        /// </summary>
        private void thumb_description_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            m_ThumbnailNoteChanged = false;
            m_ThumbnailNoteHasFocus = true;
        }
        private void thumb_description_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (m_ThumbnailNoteHasFocus)
            {
                m_ThumbnailNoteChanged = true;
            }
        }
        private async void thumb_description_LostFocus(object sender, RoutedEventArgs e)
        {
            m_DescriptionHasFocus = false;

            if (m_ThumbnailNoteChanged && m_VideoCatalog != null && MainWindow.m_MainWindow.CanEdit())
            {
                try
                {
                    foreach (var item in m_SelectedThumbs)
                    {
                        int thumb_id = (int)item;
                        await m_VideoCatalog.SetThumbnailExtendedPropertyAsync(thumb_id, "@note", this.thumbnail_note.Text);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Starts tracking edits to the description.
        /// </summary>
        private void video_description_GotFocus(object sender, RoutedEventArgs e)
        {
            m_DescriptionChanged = false;
            m_DescriptionHasFocus = true;
        }

        private void video_description_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (m_DescriptionHasFocus)
            {
                m_DescriptionChanged = true;
            }
        }

        /// <summary>
        /// Saves the description as the "Description" property of the selected video. The data view
        /// refresh and metadata write come after the try, so they run whether or not the save
        /// threw.
        /// </summary>
        private async void video_description_LostFocus(object sender, RoutedEventArgs e)
        {
            m_DescriptionHasFocus = false;
            if (m_DescriptionChanged && m_VideoCatalog != null && MainWindow.m_MainWindow.CanEdit())
            {
                try
                {
                    await m_VideoCatalog.SetVideoPropertyAsync(m_SelectedVideoID, "Description", this.video_description.Text);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                MainWindow.m_MainWindow.UpdateDataView();
                MainWindow.m_MainWindow.WriteMetaData(m_CurrentEntry);
            }
        }

        private void video_link_GotFocus(object sender, RoutedEventArgs e)
        {
            m_LinkChanged = false;
            m_LinkHasFocus = true;
        }

        /// <summary>
        /// The go button is enabled only when the trimmed link is longer than three characters:
        /// four characters enable it and "abc" does not. This check runs on every change, including
        /// text set by code, while the change flag needs focus.
        /// </summary>
        private void video_link_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (video_link.Text.Trim().Length > 3)
            {
                link_go_btn.IsEnabled = true;
            }
            else
            {
                link_go_btn.IsEnabled = false;
            }

            if (m_LinkHasFocus)
            {
                m_LinkChanged = true;
            }
        }

        /// <summary>
        /// Return saves and moves focus on to the file path box.
        /// </summary>
        private async void OnLinkKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                await ChangeLink();
                video_filepath.Focus();
            }
        }

        private async void link_LostFocus(object sender, RoutedEventArgs e)
        {
            await ChangeLink();
        }

        /// <summary>
        /// Saves the link as the "Link" property, then clears the flag so the Return and LostFocus
        /// paths save only once. Refresh and metadata write follow even if the save threw.
        /// </summary>
        private async Task ChangeLink()
        {
            if (m_LinkChanged)
            {
                if (MainWindow.m_MainWindow.CanEdit() == false)
                {
                    return;
                }

                try
                {
                    if (m_VideoCatalog != null)
                    {
                        await m_VideoCatalog.SetVideoPropertyAsync(m_SelectedVideoID, "Link", this.video_link.Text);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                m_LinkChanged = false;
                MainWindow.m_MainWindow.UpdateDataView();
                MainWindow.m_MainWindow.WriteMetaData(m_CurrentEntry);
            }
        }

        /// <summary>
        /// Starts tracking edits to the file path.
        /// </summary>
        private void video_filepath_GotFocus(object sender, RoutedEventArgs e)
        {
            m_VideoPathChanged = false;
            m_VideoPathHasFocus = true;
        }

        private void video_filepath_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (m_VideoPathHasFocus)
            {
                m_VideoPathChanged = true;
            }
        }

        /// <summary>
        /// Return saves and moves focus back to the title box.
        /// </summary>
        private async void OnPathKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                await ChangePath();
                video_title.Focus();
            }
        }

        private async void video_filepath_LostFocus(object sender, RoutedEventArgs e)
        {
            await ChangePath();
        }

        /// <summary>
        /// Before saving the new path, asks for confirmation in two cases. One is text that
        /// IsVideoFile does not accept. The other is a video name whose file does not exist once
        /// CloudStorage.ConvertFromCloudPath has mapped it. Answering No clears the flag and leaves
        /// the typed text in place. A failed save shows the error in a message box rather than
        /// printing it.
        /// </summary>
        private async Task ChangePath()
        {
            if (m_VideoPathChanged)
            {
                if (!MainWindow.m_MainWindow.CanEdit())
                {
                    return;
                }

                if (FileUtilities.IsVideoFile(video_filepath.Text) == false)
                {
                    string caption = Application.Current?.TryFindResource("Dialog_NotKnownFormat_Title") as string ?? "Not a known video format";
                    string message = Application.Current?.TryFindResource("Dialog_ChangePathConfirm_Message") as string ?? "Are you sure you want to change the path to this file?";
                    FvcYesNoDialog dlg = new FvcYesNoDialog(caption, message);

                    dlg.ShowDialog();

                    if (dlg.m_WasYes == false)
                    {
                        m_VideoPathChanged = false;
                        return;
                    }
                }
                else
                {
                    if (File.Exists(CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(video_filepath.Text)) == false)
                    {
                        string caption = Application.Current?.TryFindResource("Dialog_FileMissing_Title") as string ?? "File missing";
                        string message = Application.Current?.TryFindResource("Dialog_InvalidPathConfirm_Message") as string ?? "Invalid path, are you sure you want to set this path?";

                        FvcYesNoDialog dlg = new FvcYesNoDialog(caption, message);

                        dlg.ShowDialog();

                        if (dlg.m_WasYes == false)
                        {
                            m_VideoPathChanged = false;
                            return;
                        }
                    }
                }

                try
                {
                    if (m_VideoCatalog != null)
                    {
                        await m_VideoCatalog.SetVideoPropertyAsync(m_SelectedVideoID, "FilePath", this.video_filepath.Text);
                    }
                }
                catch (Exception ex)
                {
                    string caption = Application.Current?.TryFindResource("Dialog_FailedUpdatePath_Title") as string ?? "Failed to update video path to Catalog";
                    MessageBox.Show(ex.Message, caption);
                }

                MainWindow.m_MainWindow.UpdateDataView();
                MainWindow.m_MainWindow.WriteMetaData(m_CurrentEntry);
            }
        }

        /// <summary>
        /// Skips changes made while the form is being filled. Also skips a selection where nothing
        /// was removed or nothing added, such as the first selection after clearing, so only a
        /// switch from one genre to another is saved. The genre is sent by its title text.
        /// </summary>
        private async void Genre_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_InUpdateDetails)
            {
                return;
            }

            if (e.RemovedItems.Count > 0 && e.AddedItems.Count > 0)
            {
                if (MainWindow.m_MainWindow.CanEdit() == false)
                {
                    return;
                }

                // The combo items are plain title strings added by PopulateGenres, so the cast to
                // string holds.
                var text = (string)(((ComboBox)sender).SelectedItem);
                if (text != null)
                {

                    try
                    {
                        if (m_VideoCatalog != null)
                        {
                            await m_VideoCatalog.SetVideoGenreAsync(m_SelectedVideoID, text);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }
        }

        private void OnOpenLink(object sender, RoutedEventArgs e)
        {
            if (video_link.Text != "")
            {
                string link = video_link.Text;

                bool useDefault = true;
                if (link.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
                {
                    useDefault = false;
                }
                else if (link.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                {
                    useDefault = false;
                }

                if (useDefault)
                {
                    link = "http://" + link;
                }

                MainWindow.m_MainWindow.OpenUrl(link, "Video Link", "Link for " + video_title.Text, false);
            }
        }

        /// <summary>
        /// Takes the extension from the last dot and lowercases it, then accepts only .txt and
        /// .nfo. "notes.TXT" passes, and "readme", which has no dot, does not.
        /// </summary>
        bool IsTextFile(string filename)
        {
            int lastpos = filename.LastIndexOf(".");

            if (lastpos >= 0)
            {
                string extension = filename.Substring(lastpos);
                extension = extension.ToLower();

                if (extension == ".txt")
                {
                    return true;
                }
                else if (extension == ".nfo")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An empty result means nothing was read, so the note keeps its text.
        /// </summary>
        private void OnThumbNoteDrop(object sender, DragEventArgs e)
        {
            var text = GetDroppedString(e);
            if (text != "")
            {
                thumbnail_note.Text = text;
            }
        }

        /// <summary>
        /// Fills the description from a dropped text file. The save still waits for the
        /// description's own focus-loss handling.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            var text = GetDroppedString(e);
            if (text != "")
            {
                video_description.Text = text;
            }
        }

        /// <summary>
        /// Reads the contents of a drop only when it is exactly one file and that file passes
        /// IsTextFile. Otherwise it returns "". A read error is shown in a message box and also
        /// returns "". The wait cursor is set around the read, and the event is marked handled only
        /// for single-file drops.
        /// </summary>
        string GetDroppedString(DragEventArgs e)
        {
            string text = "";

            var items = e.Data.GetData(DataFormats.FileDrop, true) as string[];

            if (items != null)
            {
                if (items.Length == 1)
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    foreach (var item in items)
                    {
                        if (IsTextFile(item))
                        {
                            try
                            {
                                text = System.IO.File.ReadAllText(item);
                            }
                            catch (Exception ex)
                            {
                                string caption = Application.Current?.TryFindResource("Dialog_FailedReadFile_Title") as string ?? "Failed to read file";
                                MessageBox.Show(ex.Message, caption);
                            }
                        }
                    }

                    Mouse.OverrideCursor = null;
                    e.Handled = true;
                }
            }

            return text;
        }

        /// <summary>
        /// Offers Copy only for exactly one text file and None for anything else. Marking the event
        /// handled keeps other handlers from changing the offered effect.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var items = e.Data.GetData(DataFormats.FileDrop, true) as string[];

                if (items != null)
                {
                    if (items.Length == 1)
                    {
                        if (IsTextFile(items[0]))
                        {
                            e.Effects = DragDropEffects.Copy;
                        }
                    }
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Saves only real user changes. It skips the form-fill guard, a disabled control, a value
        /// of 0 (resetting goes through OnResetRating instead), and a value that did not change.
        /// The double value is cut to an int, so 3.0 becomes 3.
        /// </summary>
        private async void rating_starts_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_InUpdateDetails)
            {
                return;
            }

            if (((Rating)sender).IsEnabled == false)
            {
                return;
            }

            if (e.NewValue == 0)
            {
                return;
            }

            if (e.OldValue == e.NewValue)
            {
                return;
            }

            int rating = (int)e.NewValue;

            await MainWindow.m_MainWindow.SetRating(rating, m_SelectedVideoID);
        }

        /// <summary>
        /// Sets rating 0 directly, which the selection handler would ignore.
        /// </summary>
        private async void OnResetRating(object sender, RoutedEventArgs e)
        {
            await MainWindow.m_MainWindow.SetRating(0, m_SelectedVideoID);
        }

        /// <summary>
        /// With the expander collapsed, it only marks the rows stale so OnExpanded loads them on
        /// opening. Otherwise it starts LoadExtendedPropertiesInBackground without awaiting and
        /// returns a completed task at once.
        /// </summary>
        Task UpdateExtendedProperties()
        {
            if (m_VideoCatalog == null)
            {
                return Task.CompletedTask;
            }

            if (extended_props_expander.IsExpanded == false)
            {
                m_ExtendedPropertiesLoaded = false;
                return Task.CompletedTask;
            }

            LoadExtendedPropertiesInBackground();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Show-all mode: builds one row for every defined video property, whether or not the video
        /// has a value for it. Categories and namespaces are indexed by aspect name. Each row's
        /// value is found by scanning the video's properties for a matching name, and rows without
        /// a match keep no loaded value.
        /// </summary>
        private List<VideoProperty> ParseProperties(PropertyMeta[] all_meta_properties, PropertyMeta[] all_meta_categories, PropertyMeta[] all_meta_namespace, ExtendedProperty[] extended_properties)
        {
            List<VideoProperty> props = new List<VideoProperty>();
            Hashtable htCategories = new Hashtable(); // We want to display a category a property is part of for each extended property; build hashtable for quick filtering

            if (all_meta_categories != null)
            {
                foreach (var item in all_meta_categories)
                {
                    if (item == null || item.Aspect == null)
                    {
                        continue;
                    }

                    // A later entry for the same aspect replaces an earlier one.
                    htCategories[item.Aspect] = item;
                }
            }

            Hashtable htNamespaces = new Hashtable();

            if (all_meta_namespace != null)
            {
                foreach (var item in all_meta_namespace)
                {
                    if (item == null || item.Aspect == null)
                    {
                        continue;
                    }

                    htNamespaces[item.Aspect] = item;
                }
            }

            if (all_meta_properties == null)
            {
                return props;
            }

            foreach (var item in all_meta_properties)
            {
                if (item == null || item.Aspect == null)
                {
                    continue;
                }

                // Names starting with "@" are left out of the table. "@note", for instance, is
                // shown in the thumbnail note box instead.
                if (item.Aspect.StartsWith("@"))
                {
                    continue;
                }

                VideoProperty vp = new VideoProperty();

                PropertyMeta catProperty = htCategories[item.Aspect] as PropertyMeta;

                if (catProperty != null)
                {
                    var catNamespace = htNamespaces[item.Aspect] as PropertyMeta;

                    if (catNamespace == null || String.IsNullOrEmpty(catNamespace.Value))
                    {
                        vp.Group = catProperty.Value;
                    }
                    else
                    {
                        var namesp = catNamespace.Value;
                        namesp = namesp.Replace("http://", "");

                        vp.Group = catProperty.Value + "-" + namesp;
                    }
                }
                else
                {
                    vp.Group = "general";
                }

                vp.Label = item.Aspect;
                // Narrowed to int, as the property rows and the catalog's extended-property calls
                // use int ids.
                vp.VideoID = (int)m_SelectedVideoID;

                // The meta value doubles as a type description. A value in the combo{...} form
                // turns the row into a drop-down, and any other value leaves ComboOptions null and
                // the type unchanged.
                vp.ComboOptions = BuildComboFromString(item.Value);

                if (vp.ComboOptions != null)
                {
                    vp.Type = "combo";
                }

                vp.RestoreExpandState();

                if (extended_properties != null)
                {
                    // set value
                    foreach (var exp in extended_properties)
                    {
                        if (vp.Label == exp.Property)
                        {
                            vp.LoadValue(exp.Value);
                            break;
                        }
                    }
                }

                props.Add(vp);
            }

            // Sort properties into groups
            var customSorter = new CustomSorter();

            // Sorting by group and then label keeps each group's rows together under one header in
            // the grouped view.
            props.Sort(customSorter);

            return props;
        }

        /// <summary>
        /// Parse extended properties using pre-fetched meta info instead of individual remote calls per property.
        /// </summary>
        private List<VideoProperty> ParsePropertiesForVideo(ExtendedProperty[] extended_properties, PropertyMeta[] meta_types, PropertyMeta[] meta_categories, PropertyMeta[] meta_namespaces)
        {
            // Only-set mode: builds rows just for properties the video has values for, so no empty
            // rows appear. The same group-name and combo rules apply, read from dictionaries built
            // from meta that was fetched for these names only.
            List<VideoProperty> props = new List<VideoProperty>();
            if (extended_properties == null)
            {
                return props;
            }

            // Build lookup dictionaries from pre-fetched meta
            var typeLookup = new Dictionary<string, string>();
            if (meta_types != null)
            {
                foreach (var pm in meta_types)
                {
                    // Null entries and entries without an aspect are skipped, and a repeated
                    // aspect keeps the last value seen.
                    if (pm?.Aspect != null) typeLookup[pm.Aspect] = pm.Value;
                }
            }
            var categoryLookup = new Dictionary<string, string>();
            if (meta_categories != null)
            {
                foreach (var pm in meta_categories)
                {
                    if (pm?.Aspect != null) categoryLookup[pm.Aspect] = pm.Value;
                }
            }
            var namespaceLookup = new Dictionary<string, string>();
            if (meta_namespaces != null)
            {
                foreach (var pm in meta_namespaces)
                {
                    if (pm?.Aspect != null) namespaceLookup[pm.Aspect] = pm.Value;
                }
            }

            foreach (var ep in extended_properties)
            {
                // Entries without a name are skipped, and so are reserved names starting with "@".
                if (ep.Property == null || ep.Property.StartsWith("@")) continue;

                VideoProperty vp = new VideoProperty();

                // Build group name from category + namespace
                if (categoryLookup.TryGetValue(ep.Property, out var category) == false)
                {
                    vp.Group = "general";
                }
                else
                {
                    if (!namespaceLookup.TryGetValue(ep.Property, out var ns) || String.IsNullOrEmpty(ns))
                    {
                        vp.Group = category;
                    }
                    else
                    {
                        vp.Group = category + "-" + ns.Replace("http://", "");
                    }
                }

                vp.Label = ep.Property;
                vp.VideoID = (int)m_SelectedVideoID;

                // Set combo options from meta type info
                if (typeLookup.TryGetValue(ep.Property, out var typeInfo))
                {
                    // A type value that is not in combo form gives null options and leaves the
                    // row's type unchanged.
                    vp.ComboOptions = BuildComboFromString(typeInfo);
                    if (vp.ComboOptions != null)
                    {
                        vp.Type = "combo";
                    }
                }

                vp.RestoreExpandState();
                vp.LoadValue(ep.Value);

                props.Add(vp);
            }

            // Sort properties into groups
            var customSorter = new CustomSorter();
            props.Sort(customSorter);

            return props;
        }

        /// <summary>
        /// Wraps the load so that callers which start it without awaiting
        /// (UpdateExtendedProperties, OnToggleFilterExtendedProperties) still have its errors
        /// caught and printed.
        /// </summary>
        private async Task LoadExtendedPropertiesInBackground()
        {
            try
            {
                await LoadExtendedProperties();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Empties the rows first, so an unselected video or a collapsed expander leaves an empty
        /// table. The selected id is copied before the awaited service calls and checked again
        /// after them. If the user moved to another video meanwhile, the results are dropped.
        /// Parsing runs on a pool thread, while rebinding, filtering and visibility stay on the UI
        /// thread.
        /// </summary>
        async Task LoadExtendedProperties()
        {
            lock (m_ExtendedVideoProperties)
            {
                m_ExtendedPropertiesLoaded = false;
                m_ExtendedVideoProperties.Clear();
            }

            if (m_SelectedVideoID == -1)
            {
                return;
            }

            if (extended_props_expander.IsExpanded == false)
            {
                return;
            }

            if (m_VideoCatalog != null)
            {
                try
                {
                    long load_for_video = m_SelectedVideoID;

                    // Unchecked means show every defined property. Checked means fetch only the
                    // properties this video has, which is cheaper and already leaves out the empty
                    // rows that checkbox would hide.
                    var show_all = (apply_filter_checkbox.IsChecked != true);

                    ExtendedProperty[] extended_properties = await m_VideoCatalog.GetVideoFileExtendedPropertyAsync((int)load_for_video);

                    List<VideoProperty> new_list;

                    if (show_all)
                    {
                        var item = await m_VideoCatalog.GetPropertyMetaAsync(sVideoPropertyName);
                        if (item == null)
                        {
                            return;
                        }

                        var all_meta_properties = item;
                        var all_meta_categories = await m_VideoCatalog.GetPropertyMetaAsync(sMetaCategoryName);
                        var all_meta_namespace = await m_VideoCatalog.GetPropertyMetaAsync(sMetaNamespaceName);

                        // The selection may have moved during the awaited calls, and these results
                        // belong to the old video.
                        if (load_for_video != m_SelectedVideoID)
                        {
                            return; // Changed selection we can ignore
                        }

                        // ParseProperties reads m_SelectedVideoID for each row's id. The check
                        // just above ensures it still equals load_for_video when parsing starts.
                        new_list = await Task.Run(() => ParseProperties(all_meta_properties, all_meta_categories, all_meta_namespace, extended_properties));
                    }
                    else
                    {
                        // Only load meta types for the properties the video actually has
                        string[] aspect_names = extended_properties?.Where(p => p.Property != null).Select(p => p.Property).Distinct().ToArray() ?? Array.Empty<string>();
                        // Asks for type, category and namespace meta only for the names listed
                        // above. An absent property array gives an empty name list.
                        var meta_types = await m_VideoCatalog.GetPropertyMetaForAspectsAsync(sVideoPropertyName, aspect_names);
                        var meta_categories = await m_VideoCatalog.GetPropertyMetaForAspectsAsync(sMetaCategoryName, aspect_names);
                        var meta_namespace = await m_VideoCatalog.GetPropertyMetaForAspectsAsync(sMetaNamespaceName, aspect_names);

                        if (load_for_video != m_SelectedVideoID)
                        {
                            return; // Changed selection we can ignore
                        }

                        new_list = await Task.Run(() => ParsePropertiesForVideo(extended_properties, meta_types, meta_categories, meta_namespace));
                    }

                    // Detaches the view from the old list before the field is pointed at the new
                    // one.
                    InitBinding(null);

                    m_NewExtendedVideoProperties = new_list;

                    lock (m_ExtendedVideoProperties)
                    {
                        m_ExtendedVideoProperties = m_NewExtendedVideoProperties;
                        InitBinding(m_ExtendedVideoProperties);
                    }

                    // Reapplies the filter because the rebinding created a new default view that
                    // has no predicate yet.
                    ApplyFilter();

                    m_ExtendedPropertiesLoaded = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }

            // Reached after a successful load, after a caught error, or with no catalog. The early
            // returns above leave visibility as it was.
            if (m_ExtendedVideoProperties.Count == 0)
            {
                extended_details_view.Visibility = Visibility.Collapsed;
            }
            else
            {
                extended_details_view.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Orders rows by Group, then by Label, using culture-aware string comparison.
        /// </summary>
        public class CustomSorter : IComparer<VideoProperty>
        {
            public int Compare(VideoProperty x, VideoProperty y)
            {
                int result = x.Group.CompareTo(y.Group);
                if (result == 0)
                {
                    return x.Label.CompareTo(y.Label);
                }
                return result;
            }
        }

        /// <summary>
        /// Parses a type string of the form combo{a, b, c} into trimmed, sorted options.
        /// "combo{low, high, mid}" gives high, low, mid. Any value that does not start with "combo"
        /// gives null. A null value or missing braces throws inside the try, and the result stays
        /// null: with no "{" and no "}", left is 0 and right is -1, so Substring gets a negative
        /// length.
        /// </summary>
        public static List<string> BuildComboFromString(string value)
        {
            List<string> combo = null;

            try
            {
                if (value.StartsWith("combo"))
                {
                    int left = value.IndexOf("{") + 1;
                    int right = value.LastIndexOf("}");

                    var split_list = value.Substring(left, right - left).Split(',');
                    combo = new List<string>();

                    foreach (var item in split_list)
                    {
                        combo.Add(item.Trim());
                    }

                    combo.Sort();
                }
            }
            catch (Exception)
            {
                Console.WriteLine("format error in combo box");
            }

            return combo;
        }

        /// <summary>
        /// Only marks the rows stale. The reload happens in OnExpanded the next time the expander
        /// opens.
        /// </summary>
        public void ReloadExtendedProperties()
        {
            m_ExtendedPropertiesLoaded = false;
        }

        private async Task UpdateExtendedThumbnailProperties()
        {
            if (m_VideoCatalog == null)
            {
                return;
            }

            if (m_ExtendedThumbnailPropertiesLoaded == false)
            {
                await LoadExtendedThumbnailProperties();
            }

            if (m_SelectedThumbs == null || m_SelectedThumbs.Count == 0)
            {
                this.thumbnail_note.IsEnabled = false;
                thumbnail_note.Watermark = Application.Current?.TryFindResource("Watermark_SelectThumbnail") as string ?? "Select a thumbnail";
            }
            else
            {
                this.thumbnail_note.IsEnabled = true;
                thumbnail_note.Watermark = Application.Current?.TryFindResource("Watermark_EnterNote") as string ?? "Enter text (@note)";

            }

            if (m_SelectedThumbs != null && m_SelectedThumbs.Count == 1)
            {
                try
                {
                    int thumb_id = (int)m_SelectedThumbs[0];
                    var extended_properties = await m_VideoCatalog.GetThumbnailExtendedPropertyAsync(thumb_id);

                    if (extended_properties != null)
                    {
                        //update controls at main level

                        int count = extended_properties.Length;
                        bool description_found = false;

                        for (int i = 0; i < count; i++)
                        {
                            // Only reserved "@" names are checked here, and the first "@note"
                            // found wins.
                            if (extended_properties[i].Property.StartsWith("@"))
                            {
                                if (extended_properties[i].Property == "@note")
                                {
                                    this.thumbnail_note.Text = extended_properties[i].Value;
                                    description_found = true;
                                    break;
                                }
                            }
                        }

                        // update extended properties

                        foreach (var item in m_ExtendedThumbnailProperties)
                        {
                            // Points each row at this thumbnail, so edits made in the row go to
                            // it.
                            item.ThumbnailID = thumb_id;

                            bool not_found = true;

                            for (int i = 0; i < count; i++)
                            {
                                if (extended_properties[i].Property.StartsWith("@") == false)
                                {
                                    if (extended_properties[i].Property == item.Label)
                                    {
                                        item.LoadValue(extended_properties[i].Value);
                                        not_found = false;
                                        break;
                                    }
                                }
                            }

                            if (not_found)
                            {
                                item.LoadValue("");
                            }
                        }

                        // A thumbnail without a note clears the box, so the previous thumbnail's
                        // text does not remain.
                        if (description_found == false)
                        {
                            this.thumbnail_note.Text = "";
                        }
                    }
                    else
                    {
                        foreach (var item in m_ExtendedThumbnailProperties)
                        {
                            item.LoadValue("");
                        }

                        this.thumbnail_note.Text = "";
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                if (m_ExtendedThumbnailProperties.Count > 0)
                {
                    extended_thumbnail_details_view.Visibility = Visibility.Visible;
                }
                else
                {
                    extended_thumbnail_details_view.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                extended_thumbnail_details_view.Visibility = Visibility.Collapsed;
            }
        }

        private async Task LoadExtendedThumbnailProperties()
        {
            if (m_VideoCatalog == null)
            {
                return;
            }

            m_ExtendedThumbnailPropertiesLoaded = false;
            m_ExtendedThumbnailProperties.Clear();

            try
            {
                string type = "edit";
                string label = "@note";

                await m_VideoCatalog.SetPropertyMetaAsync(sThumbnailPropertyName, label, type);

                var editable_props = await m_VideoCatalog.GetPropertyMetaAsync(sThumbnailPropertyName);

                if (editable_props == null)
                {
                    return;
                }

                if (editable_props.Length == 0)
                {
                    return;
                }


                foreach (var item in editable_props)
                {
                    if (item.Aspect.StartsWith("@"))
                    {
                        continue;
                    }

                    ThumbnailProperty tp = new ThumbnailProperty();

                    tp.Label = item.Aspect;
                    tp.ComboOptions = BuildComboFromString(item.Value);

                    if (tp.ComboOptions != null)
                    {
                        tp.Type = "combo";
                    }

                    m_ExtendedThumbnailProperties.Add(tp);
                }

                m_ExtendedThumbnailPropertiesLoaded = true;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// Needs edit permission. After the dialog closes, or after it fails to open, MainWindow is
        /// told the definitions may have changed and the video rows are rebuilt.
        /// </summary>
        private async void OnEditVideoProperties(object sender, RoutedEventArgs e)
        {
            if (MainWindow.m_MainWindow.CanEdit() == false)
            {
                return;
            }

            try
            {
                EditExtendedProperties dlg = new EditExtendedProperties(EditExtendedProperties.EditType.EXTENDED_VIDEO_PROPERTIES);

                if (m_VideoCatalog != null)
                {
                    await dlg.Init(m_VideoCatalog);
                }

                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            await MainWindow.m_MainWindow.ExtendedPropertiesUpdated();
            await LoadExtendedProperties();
        }

        private void OnVideoPropKeyDown(object sender, KeyEventArgs e)
        {
            // Return moves focus on to the next control in tab order.
            if (e.Key == Key.Return)
            {
                (sender as TextBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// The current selection index is captured before the dialog opens. After a rename,
        /// PopulateGenres clears and refills the combo, so the index is set again afterwards.
        /// </summary>
        private async void OnRenameGenre(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new RenameGenre();

                var current_selected = this.genre.SelectedIndex;

                dlg.Init(genre.Text, m_VideoCatalog);
                dlg.ShowDialog();

                if (dlg.m_WasRenamed)
                {
                    await PopulateGenres();

                    this.genre.SelectedIndex = current_selected;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Same flow as OnEditVideoProperties, but for thumbnail property definitions, followed by
        /// a rebuild of the thumbnail rows.
        /// </summary>
        private async void OnEditThumbnailProperties(object sender, RoutedEventArgs e)
        {
            if (MainWindow.m_MainWindow.CanEdit() == false)
            {
                return;
            }

            try
            {
                EditExtendedProperties dlg = new EditExtendedProperties(EditExtendedProperties.EditType.EXTENDED_THUMBNAIL_PROPERTIES);

                if (m_VideoCatalog != null)
                {
                    await dlg.Init(m_VideoCatalog);
                }

                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            await MainWindow.m_MainWindow.ExtendedThumbnailPropertiesUpdated();
            await LoadExtendedThumbnailProperties();
        }

        private void OnThumbnailPropKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (sender as TextBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        public bool IsExtendedPropertiesExpanded()
        {
            return extended_props_expander.IsExpanded;
        }

        public bool IsExtendedThumbPropertiesExpanded()
        {
            return extended_thumbnail_props_expander.IsExpanded;
        }

        public void SetExtendedPropertiesExpanded(bool expanded)
        {
            extended_props_expander.IsExpanded = expanded;
        }

        /// <summary>
        /// Despite its name, this overload sets the thumbnail expander's state rather than reading
        /// it.
        /// </summary>
        public void IsExtendedThumbPropertiesExpanded(bool expanded)
        {
            extended_thumbnail_props_expander.IsExpanded = expanded;
        }

        /// <summary>
        /// Loads only when the rows are stale, so collapsing and reopening without a change does
        /// not reload.
        /// </summary>
        async void OnExpanded(object sender, RoutedEventArgs e)
        {
            if (m_ExtendedPropertiesLoaded == false)
            {
                await LoadExtendedProperties();
            }
        }

        private void OnExtendedPropertyUpdated(object sender, DataTransferEventArgs e)
        {
        }

        private void on_open_rating_context(object sender, ContextMenuEventArgs e)
        {
            // Held for as long as the rating context menu is open, so rating changes made through
            // the menu skip rating_starts_SelectionChanged.
            m_InUpdateDetails = true;
        }

        private void on_close_rating_context(object sender, ContextMenuEventArgs e)
        {
            m_InUpdateDetails = false;
        }

        /// <summary>
        /// Saves the choice to the application settings, then reloads rather than just
        /// re-filtering, because the checkbox decides which service calls LoadExtendedProperties
        /// makes.
        /// </summary>
        private void OnToggleFilterExtendedProperties(object sender, RoutedEventArgs e)
        {
            MainWindow.m_MainWindow.GetApplicationSettingsRef().HideEmptyExendedProperties = (apply_filter_checkbox.IsChecked == true);
            LoadExtendedPropertiesInBackground();
        }

        void OnFilterUpdated(object sender, TextChangedEventArgs e)
        {
            ApplyFilter();
        }

        /// <summary>
        /// Acts only when the click came from inside an ItemsPresenter, that is from the row list.
        /// It then uses the selected row's label and value as the new extended-property search.
        /// </summary>
        void SetAsSelectedSearch(object sender, RoutedEventArgs e)
        {
            var uiParent = MyVisualTreeHelper.FindParent<ItemsPresenter>((DependencyObject)e.OriginalSource);

            if (uiParent is not null)
            {
                
                var viewModelItem = (VideoProperty)extended_details_view.SelectedItem;

                if (viewModelItem is not null)
                { 
                    MainWindow.m_MainWindow.SetExtendedPropertyToFilter(viewModelItem.Label, viewModelItem.Value);
                }
            }
        }

        /// <summary>
        /// Same checks as SetAsSelectedSearch, but adds the selected row's label and value to the
        /// current search instead of replacing it.
        /// </summary>
        void AddToCurrentSearch(object sender, RoutedEventArgs e)
        {
            var uiParent = MyVisualTreeHelper.FindParent<ItemsPresenter>((DependencyObject)e.OriginalSource);

            if (uiParent is not null)
            {
                var viewModelItem = (VideoProperty)extended_details_view.SelectedItem;

                if (viewModelItem is not null)
                {
                    MainWindow.m_MainWindow.AddExtendedPropertyToFilter(viewModelItem.Label, viewModelItem.Value);
                }
            }
        }

        /// <summary>
        /// Gives the value column the width left over after the label column and a 4-pixel
        /// allowance. A 400-wide list with a 150-wide first column gets 246. Results of zero or
        /// less are skipped.
        /// </summary>
        private void ExtendedPropertiesColumnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = sender as ListView;
            var gView = listView.View as GridView;

            var workingWidth = listView.ActualWidth - 4 - gView.Columns[0].Width;

            if (workingWidth > 0)
            {
                gView.Columns[1].Width = workingWidth;
            }
        }

        private async void VideoColorSelected(object sender, RoutedEventArgs e)
        {
            if (m_VideoCatalog != null)
            {
                var brush = ((ComboBoxItem)sender).Background as SolidColorBrush;

                this.video_color.Background = brush;

                var native = brush.Color;

                // Packs the channels the same way ToColor unpacks them. A=255, R=0x33, G=0x66,
                // B=0x99 gives 0xFF336699. The channels sit in separate bytes, so adding them here
                // equals OR-ing them.
                uint alphamask = ((uint)native.A) << 24;
                uint redmask = ((uint)native.R) << 16;
                uint greenmask = ((uint)native.G) << 8;
                uint bluemask = ((uint)native.B);
                uint color = alphamask + redmask + greenmask + bluemask;

                // The colour is applied to the selected videos through MainWindow.
                await MainWindow.m_MainWindow.SetColorToSelectedVideos(color);
            }
        }

        private async void VideoColorNone(object sender, RoutedEventArgs e)
        {
            if (m_VideoCatalog != null)
            {
                this.video_color.Background = Brushes.Transparent;

                // 0 is stored to mean no colour, and ToColor turns it back into transparent.
                await MainWindow.m_MainWindow.SetColorToSelectedVideos(0);
            }
        }

        private void UnexpandCategory(object sender, RoutedEventArgs e)
        {
        }
    }
}
