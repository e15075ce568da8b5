/*
 * Connects the docked panes, menus and keyboard commands to the catalog state kept on the window.
 * Panes are AvalonDock layout contents found by ContentId. Layouts are saved and restored as XML
 * in the settings folder, and after every restore GetLayoutMembers reads the pane fields again.
 * BindCommands maps each CustomCommands and PlaylistCommands routed command to a handler through
 * two Bind overloads, one for synchronous and one for awaited work. Menu handlers open dialogs
 * against m_VideoCatalog or m_VideoCatalogAdmin, and the Service_ methods move indexing requests
 * from other threads onto the dispatcher. AI services are created on first need and kept once
 * their model loads, and onboarding progress lives as a comma list in m_UiState.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AvalonDock.Layout;
using AvalonDock.Layout.Serialization;
using Microsoft.Win32;
using ZalnoNia.Licensing;
using ZalnoNia.Properties;

namespace ZalnoNia
{
    /// <summary>
    /// Panes, layout, menus and commands, dialogs, indexing requests and onboarding.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Only Start changes what TutorialProgress does; Next and Done just refresh the
        /// getting-started panel.
        /// </summary>
        public enum TutorialAction { Start, Next, Done }

        #region Layout and panes

        /// <summary>
        /// Copies the panes named in XAML into the m_Pane fields. LoadLayout calls this after each
        /// restore so the fields are read again.
        /// </summary>
        void GetLayoutMembers()
        {
            m_PaneBins = pane_bins;
            m_PaneVideoWall = pane_video_wall;
            m_PaneAttract = pane_attract;
            m_PaneAttractWall = pane_attract_wall;
            m_PaneActions = pane_actions;
            m_PaneAttractCover = pane_attract_cover;
            m_PaneFolder = pane_folder;
            m_PaneActors = pane_actors;
            m_PaneCast = pane_cast;
            m_PaneConsoleWindow = pane_console;
            m_TranscriptWindow = pane_transcript;
            m_DocScenesWindow = doc_scenes;
        }

        /// <summary>
        /// Every layout content, documents and anchorables alike, found under the dock manager's
        /// layout root.
        /// </summary>
        IEnumerable<LayoutContent> AllLayoutContents()
        {
            return dockManager.Layout.Descendents().OfType<LayoutContent>();
        }

        /// <summary>
        /// The first content whose ContentId matches, or null when none does.
        /// </summary>
        LayoutContent FindContent(string content_id)
        {
            return AllLayoutContents().FirstOrDefault(c => c.ContentId == content_id);
        }

        void SaveOriginalLayout()
        {
            // Quiet, so a failure to write original_layout.xml shows no dialog.
            SaveLayout(Path.Combine(GetSettingsFolder(), "original_layout.xml"), true);
        }

        /// <summary>
        /// Errors never leave this method; quiet only decides whether the user sees a dialog.
        /// </summary>
        void SaveLayout(string file_name, bool quiet)
        {
            try
            {
                new XmlLayoutSerializer(dockManager).Serialize(file_name);
            }
            catch (Exception ex)
            {
                if (!quiet)
                    new FvcDialog(Application.Current.TryFindResource("Dialog_SaveLayoutFailed_Title") as string ?? "Failed to save layout", ex.Message).ShowDialog();
            }
        }

        /// <summary>
        /// Restores a saved layout; the pane contents stay those of this window.
        /// </summary>
        void LoadLayout(string file_name, bool show_errors, bool keep_contents)
        {
            // A missing file or an empty name does nothing, even when show_errors is set.
            if (string.IsNullOrEmpty(file_name) || !File.Exists(file_name))
                return;
            try
            {
                // Maps each current ContentId (null as "") to its content before the layout is
                // replaced. Two contents with the same id make ToDictionary throw, and that lands
                // in the catch below.
                var contents = AllLayoutContents().ToDictionary(c => c.ContentId ?? "", c => c.Content);
                var serializer = new XmlLayoutSerializer(dockManager);
                // Each restored element gets back the content with its ContentId. Elements whose
                // id is null or unknown are cancelled and left out of the restored layout.
                serializer.LayoutSerializationCallback += (s, e) =>
                {
                    if (e.Model.ContentId != null && contents.TryGetValue(e.Model.ContentId, out object content))
                        e.Content = content;
                    else
                        e.Cancel = true;
                };
                serializer.Deserialize(file_name);
                // The layout objects may have changed, so the pane fields are read again.
                GetLayoutMembers();
            }
            catch (Exception ex)
            {
                if (show_errors)
                    new FvcDialog(Application.Current.TryFindResource("Dialog_LoadLayoutFailed_Title") as string ?? "Failed to load layout", ex.Message).ShowDialog();
            }
        }

        void UpdateLayoutAnchorableTooltips()
        {
            // Every content's tooltip is set to its title.
            foreach (var content in AllLayoutContents())
                content.ToolTip = content.Title;
        }

        /// <summary>
        /// Slot 3 gives layout3.xml in the settings folder.
        /// </summary>
        string UserLayoutFile(int slot) { return Path.Combine(GetSettingsFolder(), "layout" + slot + ".xml"); }

        void UseUserLayout(int slot)
        {
            string file = UserLayoutFile(slot);
            // An empty slot is ignored. A loaded layout is remembered in CurrentLayoutFile2.
            if (File.Exists(file))
            {
                LoadLayout(file, true, true);
                m_ApplicationSettings.CurrentLayoutFile2 = file;
            }
        }

        void TogglePane(LayoutContent content)
        {
            // An anchorable that is both visible and active is hidden; in any other state it is
            // shown and made active. A first press on a pane that is shown but inactive therefore
            // brings it forward instead of hiding it. Documents are only activated, never closed.
            if (content is LayoutAnchorable anchorable)
            {
                if (anchorable.IsVisible && anchorable.IsActive)
                    anchorable.Hide();
                else
                {
                    anchorable.Show();
                    anchorable.IsActive = true;
                }
            }
            else if (content != null)
                content.IsActive = true;
        }

        static bool IsShown(LayoutContent content)
        {
            // An anchorable counts as shown when visible, a document only when selected, and null
            // as not shown.
            return content is LayoutAnchorable a ? a.IsVisible : content != null && content.IsSelected;
        }

        public bool IsVideosVisible() { return IsShown(doc_videos); }
        public bool IsPlayerVisible() { return IsShown(doc_player); }
        public bool IsSceneVisible() { return IsShown(doc_scenes); }
        public bool IsHelpVisible() { return IsShown(doc_help); }
        /// <summary>
        /// Same test as IsHelpVisible, on doc_help.
        /// </summary>
        public bool IsDocumentationVisible() { return IsShown(doc_help); }
        public bool IsBinsVisible() { return IsShown(pane_bins); }
        public bool IsAddVideoVisible() { return IsShown(pane_addvideos); }
        public bool IsVideoDetailsVisible() { return IsShown(pane_details); }
        /// <summary>
        /// Same test as IsVideoDetailsVisible, on pane_details.
        /// </summary>
        public bool IsSelectedVisible() { return IsShown(pane_details); }
        public bool IsKeywordingVisible() { return IsShown(pane_keywording); }
        public bool IsActionsVisible() { return IsShown(pane_actions); }
        public bool IsCastVisible() { return IsShown(pane_cast); }
        public bool IsFolderVisible() { return IsShown(pane_folder); }
        public bool IsSearchVisible() { return IsShown(pane_search); }
        public bool IsActorsVisible() { return IsShown(pane_actors); }
        public bool IsPlaylistVisible() { return IsShown(pane_playlist); }
        public bool IsPreviewVisible() { return IsShown(pane_preview); }
        public bool IsCompanionImagesVisible() { return IsShown(pane_companion); }
        public bool IsCompanionImageBrowserVisible() { return IsShown(pane_companion_browser); }
        public bool IsCoversVisible() { return IsShown(pane_covers); }
        public bool IsConsoleVisible() { return IsShown(pane_console); }
        public bool IsVideoWallWindowVisible() { return IsShown(pane_video_wall); }
        public bool IsAttractWindowVisible() { return IsShown(pane_attract); }
        public bool IsAttractWallWindowVisible() { return IsShown(pane_attract_wall); }
        public bool IsAttractCoverWindowVisible() { return IsShown(pane_attract_cover); }
        /// <summary>
        /// True when either the covers pane or the attract cover pane is visible.
        /// </summary>
        public bool IsAnyCoverWindowsVisible() { return IsCoversVisible() || IsAttractCoverWindowVisible(); }

        public void ShowVideoDoc() { doc_videos.IsSelected = true; }

        void UpdateVideoViewType()
        {
            // An empty or missing saved type falls back to "grid".
            m_CurrentVideoViewType = string.IsNullOrEmpty(m_UiState.VideoViewType) ? "grid" : m_UiState.VideoViewType;
        }

        void UpdateVideoWallViewType() { }

        void SetVideoViewType(string view_type)
        {
            // Also stored in m_UiState, so it is saved with ui_state.xml and survives a restart.
            // The bins view is switched to the same type.
            m_CurrentVideoViewType = view_type;
            m_UiState.VideoViewType = view_type;
            bins_window.UpdateBinsViewType(view_type);
        }

        /// <summary>
        /// Each view button sets one fixed type name; ScaleUp and ScaleDown step through the four
        /// icon names.
        /// </summary>
        public void OnGridView() { SetVideoViewType("grid"); }
        public void OnIconSmallView() { SetVideoViewType("icon_small"); }
        public void OnIconMediumView() { SetVideoViewType("icon_medium"); }
        public void OnIconLargeView() { SetVideoViewType("icon_large"); }
        public void OnIconHugeView() { SetVideoViewType("icon_huge"); }

        public Collection<VideoColumn> GetBinsLayoutColumns()
        {
            // One VideoColumn per column of the bins grid, with the header also used as the
            // property name. When the bins view isn't a GridView the collection comes back empty.
            var columns = new Collection<VideoColumn>();
            if (bins_window.GetBinsGridView() is GridView gv)
                foreach (GridViewColumn c in gv.Columns)
                    columns.Add(new VideoColumn { Header = c.Header as string, Width = c.ActualWidth, Visible = true, PropertyName = c.Header as string });
            return columns;
        }

        /// <summary>
        /// Uses the same names as the video list.
        /// </summary>
        public static string[] GetBinsExtendedPropertyColumns() { return GetVideoExtendedPropertyColumns(); }

        /// <summary>
        /// Names of the extended properties shown as the ten extended columns.
        /// </summary>
        public static string[] GetVideoExtendedPropertyColumns()
        {
            // The names are always ExtendedProperty1 to ExtendedProperty10, because i + 1 makes
            // them one-based.
            var names = new string[10];
            var settings = m_MainWindow?.m_ApplicationSettings;
            for (int i = 0; i < 10; i++)
                names[i] = "ExtendedProperty" + (i + 1);
            return names;
        }

        /// <summary>
        /// Fills a "Sort by" menu from columns; the checked item marks the current sort.
        /// </summary>
        public static void BuildSortMenu(MenuItem menu, Collection<VideoColumn> columns, string sort_property, ListSortDirection direction,
            RoutedEventHandler on_column, RoutedEventHandler on_ascending, RoutedEventHandler on_descending, RoutedEventHandler on_more)
        {
            // The menu ends up as one checkable item per visible column, a separator, Ascending,
            // Descending, another separator and More.
            menu.Items.Clear();
            foreach (VideoColumn column in columns.Where(c => c.Visible))
            {
                // Tag carries the property name for on_column. The item matching sort_property
                // starts checked, and the handlers decide what a click changes.
                var item = new MenuItem { Header = column.Header, Tag = column.PropertyName, IsCheckable = true, IsChecked = column.PropertyName == sort_property };
                item.Click += on_column;
                menu.Items.Add(item);
            }
            menu.Items.Add(new Separator());
            // Ascending and Descending are checked only from direction.
            var asc = new MenuItem { Header = Application.Current.TryFindResource("Sort_Ascending") as string ?? "Ascending", IsCheckable = true, IsChecked = direction == ListSortDirection.Ascending };
            asc.Click += on_ascending;
            var desc = new MenuItem { Header = Application.Current.TryFindResource("Sort_Descending") as string ?? "Descending", IsCheckable = true, IsChecked = direction == ListSortDirection.Descending };
            desc.Click += on_descending;
            var more = new MenuItem { Header = Application.Current.TryFindResource("Sort_More") as string ?? "More..." };
            more.Click += on_more;
            menu.Items.Add(asc);
            menu.Items.Add(desc);
            menu.Items.Add(new Separator());
            menu.Items.Add(more);
        }

        public void OnMoreBinsColumnDetails(object sender, RoutedEventArgs e)
        {
            OnExtendedVideoProperties(sender, e);
        }

        /// <summary>
        /// Fills menu with one item per custom action; clicking runs it on the selection.
        /// </summary>
        public void CreateCustomActions(MenuItem menu)
        {
            menu.Items.Clear();
            // The menu stays empty when the settings hold no action list.
            var custom = m_ApplicationSettings.CustomActions;
            if (custom == null)
                return;
            for (int i = 0; i < custom.Count; i++)
            {
                // The ShortcutID is copied into a local on each pass, so each item runs its own
                // action rather than a value shared by the whole loop.
                int id = custom[i].ShortcutID;
                var item = new MenuItem { Header = custom[i].Title };
                item.Click += (s, e) => actions.RunCustomAction(id);
                menu.Items.Add(item);
            }
        }

        void LoadCustomCommands()
        {
            // Hands the actions pane the current catalog and settings before it rebuilds its
            // action list.
            actions.SetActionInfo(m_VideoCatalog, m_ApplicationSettings, -1, "");
            actions.UpdateCustomActions();
        }

        /// <summary>
        /// Re-reads the installed plugins into the actions pane.
        /// </summary>
        public void LoadExtensions()
        {
            // Plugins are read from the settings' plugin folder, and the actions pane then
            // rebuilds its list.
            Extensions.LoadExtensions(m_ApplicationSettings.m_PluginsFolder);
            actions.UpdateCustomActions();
        }

        void HideEditControls()
        {
            // The controls are disabled, not collapsed, so they stay visible.
            file_addvideo.IsEnabled = false;
            file_addactor.IsEnabled = false;
            menu_window_panes_addvideos.IsEnabled = false;
            video_details.SetEditingEnabled(false);
            keywording.SetEditingEnabled(false);
            addvideos.SetEditingEnabled(false);
        }

        void SetVidineMenus()
        {
            // Collapses the share and host menu entries and the share button.
            file_share.Visibility = Visibility.Collapsed;
            file_hostvideos.Visibility = Visibility.Collapsed;
            share_btn.Visibility = Visibility.Collapsed;
        }

        void UpdateAdminButtonVisibility()
        {
            // menu_users is shown for a local catalog or for an Admin login.
            bool admin = m_UseLocalServer || m_UserRole == RemoteUserAuthService.UserRole.Admin;
            menu_users.Visibility = admin ? Visibility.Visible : Visibility.Collapsed;
        }

        public void CloseFileScreen()
        {
            new_project_dlg.Visibility = Visibility.Collapsed;
        }

        void ShowFileScreen()
        {
            // The dialog is filled from the settings each time it is shown.
            new_project_dlg.Init(m_ApplicationSettings);
            new_project_dlg.Visibility = Visibility.Visible;
        }

        public List<string> GetRecentCatalogs()
        {
            // Paths whose files are gone are skipped here but stay in the stored list.
            return (m_UiState.RecentCatalogs ?? new List<string>()).Where(File.Exists).ToList();
        }

        void SetRecentCatalog(string path)
        {
            // Moves path to the front and keeps at most ten entries. With [a, b, c], adding b
            // gives [b, a, c]; an eleventh entry pushes out the last one.
            if (string.IsNullOrEmpty(path))
                return;
            var recent = m_UiState.RecentCatalogs ?? new List<string>();
            recent.Remove(path);
            recent.Insert(0, path);
            while (recent.Count > 10)
                recent.RemoveAt(recent.Count - 1);
            m_UiState.RecentCatalogs = recent;
        }

        void UpdateRecentCatalogMenu()
        {
            recent_menu.Items.Clear();
            foreach (string path in GetRecentCatalogs())
            {
                var item = new MenuItem { Header = path };
                // Each item's handler captures its own path and opens that catalog without a
                // password.
                item.Click += async (s, e) => await OpenCatalog(path, null);
                recent_menu.Items.Add(item);
            }
        }

        private void OnThemeChanged(object sender, EventArgs e)
        {
            // Stored as the enum's name, such as "Light".
            m_UiState.Theme = ThemeManager.Instance.CurrentTheme.ToString();
        }

        private void OnThemeLight(object sender, RoutedEventArgs e) { ThemeManager.Instance.SetTheme(AppTheme.Light); }
        private void OnThemeDark(object sender, RoutedEventArgs e) { ThemeManager.Instance.SetTheme(AppTheme.Dark); }

        #endregion

        #region Commands

        void Bind(ICommand command, Action run)
        {
            // For synchronous handlers. A lambda whose body calls a void method can only bind
            // here.
            CommandBindings.Add(new CommandBinding(command, (s, e) => run()));
        }

        void Bind(ICommand command, Func<Task> run)
        {
            // A lambda whose body returns a Task prefers this overload over Action, so its work is
            // awaited inside the handler.
            CommandBindings.Add(new CommandBinding(command, async (s, e) => await run()));
        }

        /// <summary>
        /// Binds the CustomCommands (menus, buttons and key bindings use them) to their handlers.
        /// </summary>
        void BindCommands()
        {
            // OnNewProject is async void and binds as an Action; OnOpenProject returns a Task and
            // binds through the awaiting overload.
            Bind(CustomCommands.NewProject, () => OnNewProject());
            Bind(CustomCommands.OpenProject, () => OnOpenProject());
            Bind(CustomCommands.Connect, () => OnConnectToServer());
            Bind(CustomCommands.AddVideo, () => OnAddVideos());
            Bind(CustomCommands.NextVideo, () => MoveVideoSelection(1));
            Bind(CustomCommands.PrevVideo, () => MoveVideoSelection(-1));
            // The bounds keep the playlist selection in range, so at either end the command does
            // nothing.
            Bind(CustomCommands.NextPlaylistVideo, () => { if (playlist_view.SelectedIndex < m_PlaylistClips.Count - 1) playlist_view.SelectedIndex++; });
            Bind(CustomCommands.PrevPlaylistVideo, () => { if (playlist_view.SelectedIndex > 0) playlist_view.SelectedIndex--; });
            // Selected videos are added one after another, each awaited, in the order
            // GetSelectedVideoIDs returns them.
            Bind(CustomCommands.AddToPlaylist, async () => { foreach (long id in GetSelectedVideoIDs()) await AddToPlaylist(id, 0, -1); });
            Bind(CustomCommands.JumpForward, () => PlayFromOffset(10));
            Bind(CustomCommands.JumpDoubleForward, () => PlayFromOffset(20));
            Bind(CustomCommands.JumpBackward, () => PlayFromOffset(-10));
            Bind(CustomCommands.JumpDoubleBackward, () => PlayFromOffset(-20));
            // A frame step is a fixed 1/25 = 0.04, in the same units as the 10 and 20 jumps.
            Bind(CustomCommands.StepFrameForward, () => PlayFromOffset(1.0 / 25));
            Bind(CustomCommands.StepFrameBackward, () => PlayFromOffset(-1.0 / 25));
            Bind(CustomCommands.Preferences, () => ShowPreferences(0));
            Bind(CustomCommands.NewActor, () => ShowActorDialog(-1, null, "", "", ""));
            // Returns a completed task when no actor is selected, so the lambda still fits the
            // Func<Task> overload.
            Bind(CustomCommands.EditActor, () => { var a = actors.GetSelectedActor(); return a != null ? ShowActorDialog(a.ID) : Task.CompletedTask; });
            Bind(CustomCommands.Help, () => ShowHelpUrl("index.html", "Help", "Help"));
            Bind(CustomCommands.Refresh, () => UpdateDataView());
            Bind(CustomCommands.RefreshSearch, () => UpdateDataView());
            Bind(CustomCommands.ResetSearch, async () => { search_window.ResetAll(); await SetVideoSearchText(""); });
            Bind(CustomCommands.Filter, () => TogglePane(pane_search));
            Bind(CustomCommands.Keywording, () => TogglePane(pane_keywording));
            Bind(CustomCommands.ToggleSceneKeywording, () => TogglePane(pane_keywording));
            Bind(CustomCommands.OpenKeywordManager, () => OpenKeywordManager());
            Bind(CustomCommands.Play, () => video_player.Play());
            Bind(CustomCommands.Stop, () => { StopPlaylist(); video_player.Stop(); });
            Bind(CustomCommands.Pause, () => video_player.PauseMovie());
            Bind(CustomCommands.CaptureFrame, () => video_player.CaptureFrame());
            Bind(CustomCommands.ToggleFullscreen, () => video_player.ToggleFullscreen());
            Bind(CustomCommands.CloseFullscreen, () => video_player.CloseFullscreen());
            Bind(CustomCommands.PastePreviewImage, () => UpdateScreenClipboardThumbnail());
            Bind(CustomCommands.CopyPreviewImage, () => { if (image_preview.preview_image.Source is System.Windows.Media.Imaging.BitmapSource image) Clipboard.SetImage(image); });
            Bind(CustomCommands.PlayFaster, () => video_player.PlayFaster());
            Bind(CustomCommands.PlaySlower, () => video_player.PlaySlower());
            var layouts = new[] { CustomCommands.UserLayout1, CustomCommands.UserLayout2, CustomCommands.UserLayout3, CustomCommands.UserLayout4, CustomCommands.UserLayout5,
                CustomCommands.UserLayout6, CustomCommands.UserLayout7, CustomCommands.UserLayout8, CustomCommands.UserLayout9, CustomCommands.UserLayout10 };
            for (int i = 0; i < layouts.Length; i++)
            {
                // slot is copied on each pass, so UserLayout1 loads layout1.xml and UserLayout10
                // loads layout10.xml.
                int slot = i + 1;
                Bind(layouts[i], () => UseUserLayout(slot));
            }
            Bind(CustomCommands.UserLayoutSave, () =>
            {
                // Takes the first slot from 1 to 10 whose file doesn't exist. FirstOrDefault gives
                // 0 when all ten exist, and slot 10 is then overwritten.
                int slot = Enumerable.Range(1, 10).FirstOrDefault(n => !File.Exists(UserLayoutFile(n)));
                SaveLayout(UserLayoutFile(slot == 0 ? 10 : slot), false);
            });
            // Restores default_layout.xml from the settings folder.
            Bind(CustomCommands.UserLayoutReset, () => LoadLayout(m_DefaultLayoutFileName, true, true));
            // Hides the panes from a copied list, because hiding changes the layout tree being
            // walked.
            Bind(CustomCommands.CloseAllPanes, () => { foreach (var a in AllLayoutContents().OfType<LayoutAnchorable>().ToList()) a.Hide(); });
            Bind(CustomCommands.AutoLayoutPlayVideo, () => ShowPlayerWindow());
            Bind(CustomCommands.AutoLayoutSelectVideo, () => ShowVideoDoc());
            Bind(CustomCommands.AutoLayoutSelectActor, () => TogglePane(pane_actors));
            Bind(CustomCommands.RemoveThumbnail, async () =>
            {
                // Deletes the selected scene thumbnails one call at a time, then reloads the
                // thumbnails of the video the scene window shows.
                foreach (long id in DispatchedGetSelectedThumbIDs())
                    await m_VideoCatalog.DeleteThumbnailAsync(id);
                UpdateThumbnailWindow(m_ThumbnailWindowVideoID, true, -1);
            });
            Bind(CustomCommands.ScrubbedThumbToVideoThumb, async () =>
            {
                // Needs both a selected scene thumbnail and a selected video. The thumbnail's
                // image becomes the video's thumbnail, and the video list is refreshed.
                if (scene_view.SelectedItem is CThumbnailEntry t && m_SelectedVideo != null)
                {
                    await SetVideoThumbnailAsync(m_SelectedVideo.VideoID, await m_VideoCatalog.GetThumbnailImageFromIDAsync(t.ID));
                    UpdateDataView();
                }
            });
            // Runs RemoveThumbnail on this window, so both commands delete the same way.
            Bind(CustomCommands.ScrubbedThumbRemove, () => CustomCommands.RemoveThumbnail.Execute(null, this));
            Bind(CustomCommands.ScrollToSelection, () => { if (video_view.SelectedItem != null) video_view.ScrollIntoView(video_view.SelectedItem); });
            var custom = new[] { CustomCommands.CustomAction1, CustomCommands.CustomAction2, CustomCommands.CustomAction3, CustomCommands.CustomAction4, CustomCommands.CustomAction5,
                CustomCommands.CustomAction6, CustomCommands.CustomAction7, CustomCommands.CustomAction8, CustomCommands.CustomAction9, CustomCommands.CustomAction10 };
            for (int i = 0; i < custom.Length; i++)
            {
                // Unlike the layout slots, these ids are zero-based: CustomAction1 runs action 0.
                int id = i;
                Bind(custom[i], () => actions.RunCustomAction(id));
            }
            var ratings = new[] { CustomCommands.SetRating1, CustomCommands.SetRating2, CustomCommands.SetRating3, CustomCommands.SetRating4, CustomCommands.SetRating5 };
            for (int i = 0; i < ratings.Length; i++)
            {
                // SetRating1 sets rating 1 and SetRating5 sets 5, on each selected video in turn.
                int rating = i + 1;
                Bind(ratings[i], async () => { foreach (long id in GetSelectedVideoIDs()) await SetRating(rating, id); });
            }
            var keywords = new[] { CustomCommands.AssignKeyword1, CustomCommands.AssignKeyword2, CustomCommands.AssignKeyword3, CustomCommands.AssignKeyword4, CustomCommands.AssignKeyword5 };
            for (int i = 0; i < keywords.Length; i++)
            {
                // Keyword slots are one-based, so AssignKeyword1 uses slot 1.
                int slot = i + 1;
                Bind(keywords[i], () => keywording.AssignKeyword(slot));
            }
            Bind(CustomCommands.ToggleSearchPane, () => TogglePane(pane_search));
            Bind(CustomCommands.ToggleAddVideosPane, () => TogglePane(pane_addvideos));
            Bind(CustomCommands.ToggleVideoPane, () => TogglePane(doc_videos));
            Bind(CustomCommands.ToggleBins, () => TogglePane(pane_bins));
            Bind(CustomCommands.ToggleVideoWallPane, () => TogglePane(pane_video_wall));
            Bind(CustomCommands.ToggleActorsPane, () => TogglePane(pane_actors));
            Bind(CustomCommands.ToggleFilesPane, () => TogglePane(pane_folder));
            Bind(CustomCommands.TogglePreviewImage, () => TogglePane(pane_preview));
            Bind(CustomCommands.TogglePlaylistPane, () => TogglePane(pane_playlist));
            // The wall is filled only when the toggle left it shown; the attract cover pane below
            // is refreshed the same way.
            Bind(CustomCommands.ToggleAttractWallPane, async () => { TogglePane(pane_attract_wall); if (IsAttractWallWindowVisible()) await FillAttractWall(); });
            Bind(CustomCommands.ToggleAttractPane, () => TogglePane(pane_attract));
            Bind(CustomCommands.ToggleAttractCoverPane, async () => { TogglePane(pane_attract_cover); if (IsAttractCoverWindowVisible()) await attract_covers.Refresh(); });
            Bind(CustomCommands.ToggleHelpDoc, () => TogglePane(doc_help));
            Bind(CustomCommands.ToggleVideoDoc, () => TogglePane(doc_videos));
            Bind(CustomCommands.ToggleScenesDoc, () => TogglePane(doc_scenes));
            Bind(CustomCommands.TogglePlayerDoc, () => TogglePane(doc_player));
            Bind(CustomCommands.ToggleCompanionImagesDoc, () => TogglePane(pane_companion));
            Bind(CustomCommands.ToggleCompanionImageBrowser, () => TogglePane(pane_companion_browser));
            Bind(CustomCommands.ToggleCovers, () => TogglePane(pane_covers));
            Bind(CustomCommands.ToggleConsolePane, () => TogglePane(pane_console));
            Bind(CustomCommands.ToggleVideoDetailsPane, () => TogglePane(pane_details));
            Bind(CustomCommands.ToggleKeywordingPane, () => TogglePane(pane_keywording));
            Bind(CustomCommands.ToggleDocumentationPane, () => TogglePane(doc_help));
            Bind(CustomCommands.ToggleActionsPane, () => TogglePane(pane_actions));
            Bind(CustomCommands.ToggleCastPane, () => TogglePane(pane_cast));
            Bind(CustomCommands.HotKeyEditor, () => OpenInputEditor());
            Bind(CustomCommands.NextBrowserTab, () => { if (browser_tabs.SelectedIndex < m_BrowserTabs.Count - 1) browser_tabs.SelectedIndex++; });
            Bind(CustomCommands.PrevBrowserTab, () => { if (browser_tabs.SelectedIndex > 0) browser_tabs.SelectedIndex--; });
            Bind(CustomCommands.ChangeClipStart, () => video_player.SetAsPlaylistClipStartCmd());
            Bind(CustomCommands.ChangeClipEnd, () => video_player.SetAsPlaylistClipEndCmd());
            Bind(CustomCommands.DeleteFile, () => DeleteVideoFiles(video_view.SelectedItems));
            Bind(CustomCommands.BinPicker, () => bins_window.OnShowBinsPicker(null, null));
            Bind(CustomCommands.SetToPickedBin, () => OnAddSelectedToBin(null, null));
            // Scale steps through the bins view's icon sizes (binsview.cs UpdateBinsViewType).
            var scales = new[] { "icon_small", "icon_medium", "icon_large", "icon_huge" };
            // Steps from the current type and clamps at both ends: icon_medium goes up to
            // icon_large, and icon_huge stays where it is. From "grid", IndexOf gives -1, so
            // ScaleUp picks index 0 and ScaleDown Max(0, -2) = 0, which is icon_small either way.
            Bind(CustomCommands.ScaleUp, () => SetVideoViewType(scales[Math.Min(scales.Length - 1, Array.IndexOf(scales, m_CurrentVideoViewType) + 1)]));
            Bind(CustomCommands.ScaleDown, () => SetVideoViewType(scales[Math.Max(0, Array.IndexOf(scales, m_CurrentVideoViewType) - 1)]));
            // A query's keywords match any instead of all; a plain text search has no such option.
            Bind(CustomCommands.MatchAnySearch, () =>
            {
                // Switches the current query's keyword matching from AND to any, then applies it
                // again together with the current scene query. Nothing here sets the flag back, so
                // pressing again changes nothing.
                if (m_CurrentVideoSearchQuery != null)
                {
                    m_CurrentVideoSearchQuery.IsIncludeKeywordsAND = false;
                    SetQuery(m_CurrentVideoSearchQuery, m_CurrentSceneSearchQuery);
                }
            });
            // The playlist's Copy and Cut hold the selected clip; Paste adds it to the selected
            // playlist, and a cut clip then leaves the playlist it was cut from.
            Action<bool> hold_clip = cut =>
            {
                // The previous clip loses its cut mark first, so at most one clip shows it.
                m_PlaylistClipboard?.SetMarkedForCut(false);
                m_PlaylistClipboard = GetSelectedPlaylistClip();
                // A cut records the selected playlist's ID. With no playlist selected, or after a
                // copy, it is -1, and a paste then works like a copy.
                m_PlaylistCutFrom = cut ? (playlist_combo.SelectedItem as RemoteCatalogService.VideoPlaylist)?.ID ?? -1 : -1;
                m_PlaylistClipboard?.SetMarkedForCut(cut);
            };
            Bind(PlaylistCommands.Copy, () => hold_clip(false));
            Bind(PlaylistCommands.Cut, () => hold_clip(true));
            Bind(PlaylistCommands.Paste, async () =>
            {
                ExtendedVideoClip clip = m_PlaylistClipboard;
                // Pasting needs a held clip and a selected playlist.
                if (clip == null || !IsPlaylistSelected())
                    return;
                // Adds a new clip with the same video file, start and end to the selected
                // playlist.
                await AddToPlaylist(clip.VideoFileID, clip.StartTime, clip.EndTime);
                if (m_PlaylistCutFrom >= 0)
                {
                    // After a cut, the original clip is removed from its playlist by ID and the
                    // clipboard is emptied, so a second paste does nothing. After a copy the clip
                    // stays held and can be pasted again.
                    await m_VideoCatalog.RemovePlaylistClipAsync(m_PlaylistCutFrom, clip.ID);
                    m_PlaylistClipboard = null;
                    m_PlaylistCutFrom = -1;
                    // Reloads the selected playlist so the view shows the removal.
                    if (playlist_combo.SelectedItem is RemoteCatalogService.VideoPlaylist playlist)
                        await PopulatePlaylistItems(playlist.ID, -1);
                }
            });
        }

        void MoveVideoSelection(int step)
        {
            // Clamps to the list. With 5 videos and index 4 selected, +1 stays at 4, and with
            // nothing selected (-1), +1 gives 0. With an empty list the clamp yields 0, which the
            // check below rejects.
            int index = Math.Max(0, Math.Min(m_VideoCollection.Count - 1, video_view.SelectedIndex + step));
            if (index >= 0 && index < m_VideoCollection.Count)
            {
                video_view.SelectedIndex = index;
                video_view.ScrollIntoView(video_view.SelectedItem);
            }
        }

        private void OnCloseWindow(object sender, ExecutedRoutedEventArgs e) { SystemCommands.CloseWindow(this); }
        private void OnMaximizeWindow(object sender, ExecutedRoutedEventArgs e) { SystemCommands.MaximizeWindow(this); }
        private void OnMinimizeWindow(object sender, ExecutedRoutedEventArgs e) { SystemCommands.MinimizeWindow(this); }
        private void OnRestoreWindow(object sender, ExecutedRoutedEventArgs e) { SystemCommands.RestoreWindow(this); }
        /// <summary>
        /// Only the two resizable modes allow resizing, while minimizing is allowed in every mode
        /// except NoResize.
        /// </summary>
        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip; }
        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = ResizeMode != ResizeMode.NoResize; }

        private void OnWindowKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the notification bar only when it is shown, so other uses of the key
            // are left alone.
            if (e.Key == Key.Escape && notification_bar.Visibility == Visibility.Visible)
                notification_bar.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// With Alt as the gesture for the image player, releasing Alt must not move the keyboard to
        /// the menu bar (WPF's access keys), or browsing the images would go on in the menu.
        /// </summary>
        private void OnWindowKeyUp(object sender, KeyEventArgs e)
        {
            // Alt arrives as Key.System with the real key in SystemKey. Marking only Alt releases
            // as handled keeps other system keys working.
            if (e.Key == Key.System && (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt) && m_ApplicationSettings.UseMpvPlayerWhenALTForImages)
                e.Handled = true;
        }

        private void OnExit(object sender, RoutedEventArgs e) { Close(); }

        #endregion

        #region Catalog menu and dialogs

        /// <summary>
        /// Asks for a new catalog file and creates it.
        /// </summary>
        public async void OnNewProject()
        {
            // The file name starts as videocatalog.vcat.
            var dlg = new SaveFileDialog { Filter = "Video catalog (*.vcat)|*.vcat", DefaultExt = ".vcat", FileName = "videocatalog.vcat" };
            if (dlg.ShowDialog(this) != true)
                return;
            // An existing file at the chosen path is deleted, so OpenCatalog creates a new empty
            // catalog instead of opening the old one.
            if (File.Exists(dlg.FileName))
                File.Delete(dlg.FileName);
            // The tutorial starts only after the new catalog has opened.
            if (await OpenCatalog(dlg.FileName, null))
                TutorialProgress(TutorialAction.Start);
        }

        public async Task OnOpenProject()
        {
            // The "All files" filter lets catalogs with other extensions be picked too.
            var dlg = new OpenFileDialog { Filter = "Video catalog (*.vcat)|*.vcat|All files (*.*)|*.*" };
            if (dlg.ShowDialog(this) == true)
                await OpenCatalog(dlg.FileName, null);
        }

        public async Task OnOpenDemoProject()
        {
            // The demo catalog is looked for in a demo folder beside the program. Without it, the
            // normal start-up runs instead.
            string demo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "demo", "demo.vcat");
            if (File.Exists(demo))
                await OpenCatalog(demo, null);
            else
                await InitialStartup();
        }

        public async Task OnConnectToServer()
        {
            // Uses localhost and port 8754 when no server was saved. The pane only shows these
            // values, and connecting is left to the user.
            connect.Init(string.IsNullOrEmpty(m_ApplicationSettings.RemoteServer) ? "localhost" : m_ApplicationSettings.RemoteServer,
                string.IsNullOrEmpty(m_ApplicationSettings.RemotePort) ? "8754" : m_ApplicationSettings.RemotePort, m_ConnectedTo, null);
            pane_connect.Show();
            pane_connect.IsActive = true;
            // Awaits nothing, but the Task return lets the command bind through the awaiting
            // overload.
            await Task.CompletedTask;
        }

        private async void OnShowConnectPane(object sender, RoutedEventArgs e) { await OnConnectToServer(); }

        void OnAddVideos()
        {
            // Nothing happens without an open catalog.
            if (m_VideoCatalog == null)
                return;
            var dlg = new OpenFileDialog { Multiselect = true, Filter = "Videos|*.mp4;*.mkv;*.avi;*.mov;*.wmv;*.m4v;*.mpg;*.mpeg;*.webm|All files (*.*)|*.*" };
            if (dlg.ShowDialog(this) != true)
                return;
            // Each file is queued with its name as title and without starting indexing, which
            // starts once after all are queued.
            foreach (string path in dlg.FileNames)
                Service_AddVideoFile(path, Path.GetFileNameWithoutExtension(path), "", "", false);
            pane_addvideos.Show();
            pane_addvideos.IsActive = true;
            Service_StartIndexing();
        }

        private void OnArchiveMedia(object sender, RoutedEventArgs e)
        {
            // The archive dialog works on the current catalog connection.
            new AddArchiveMedia(m_VideoCatalog) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Copies the videos of another catalog into this one.
        /// </summary>
        private async void OnImportCatalog(object sender, RoutedEventArgs e)
        {
            if (m_VideoCatalog == null)
                return;
            var dlg = new OpenFileDialog { Filter = "Video catalog (*.vcat)|*.vcat" };
            if (dlg.ShowDialog(this) != true)
                return;
            var import = new ImportVideos { Owner = this };
            // The import dialog shows only when setup succeeds, and the video list is refreshed
            // either way.
            if (await import.SetupAsync(dlg.FileName, null, m_VideoCatalog, m_VideoCatalogUpload))
                import.ShowDialog();
            UpdateDataView();
        }

        private async void OnExportMetadata(object sender, RoutedEventArgs e)
        {
            // Writes the metadata of each selected video, one after another.
            foreach (long id in GetSelectedVideoIDs())
                await WriteMetaForVideo(id);
        }

        private void OnShareCatalog(object sender, RoutedEventArgs e)
        {
            new ShareCatalogWizard(m_VideoCatalog, m_VideoCatalogAdmin) { Owner = this }.ShowDialog();
            // Refreshes the web UI information without waiting for it.
            _ = UpdateWebUIInfo();
        }

        private void OnHostVideos(object sender, RoutedEventArgs e)
        {
            // Hosting videos opens the same share wizard.
            OnShareCatalog(sender, e);
        }

        private async void OnSetPassword(object sender, RoutedEventArgs e)
        {
            if (m_VideoCatalogAdmin == null)
                return;
            string pw = AskText(Application.Current.TryFindResource("Menu_SetPassword") as string ?? "Set catalog password", "");
            // Null means the prompt was cancelled. An empty string is sent as a password like any
            // other.
            if (pw == null)
                return;
            try
            {
                await m_VideoCatalogAdmin.ChangePasswordAsync(pw);
                // Stored only after the server accepted it, so ReconnectLocalCatalog reopens with
                // the new password. An empty one makes IsPasswordRequired false.
                m_CatalogPassword = pw;
            }
            catch (Exception ex)
            {
                new FvcDialog(Application.Current.TryFindResource("Menu_SetPassword") as string ?? "Set catalog password", ex.Message).ShowDialog();
            }
        }

        private void OnBackup(object sender, RoutedEventArgs e)
        {
            // Backup, and optimize below, need the admin connection that only a local catalog has.
            if (m_VideoCatalogAdmin != null)
                new BackupProgress(m_VideoCatalogAdmin) { Owner = this }.ShowDialog();
        }

        private void OnOptimize(object sender, RoutedEventArgs e)
        {
            if (m_VideoCatalogAdmin != null)
                new OptimizeProgress(m_VideoCatalogAdmin, false) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Recovers the open catalog into a new file and opens that.
        /// </summary>
        private async void OnRepair(object sender, RoutedEventArgs e)
        {
            if (m_VideoCatalogAdmin == null)
                return;
            // Suggests the catalog's name with -recovered added, so movies.vcat gives
            // movies-recovered.vcat.
            var dlg = new SaveFileDialog { Filter = "Video catalog (*.vcat)|*.vcat", FileName = Path.GetFileNameWithoutExtension(m_OpenedDatabasePath) + "-recovered.vcat" };
            if (dlg.ShowDialog(this) != true)
                return;
            new RecoverProgress(m_VideoCatalogAdmin, dlg.FileName) { Owner = this }.ShowDialog();
            // The recovered file is opened only if it exists once the progress dialog closes.
            if (File.Exists(dlg.FileName))
                await OpenCatalog(dlg.FileName, null);
        }

        private void OnUserManagement(object sender, RoutedEventArgs e)
        {
            string host = "127.0.0.1";
            int port = 8754;
            if (!string.IsNullOrEmpty(m_ConnectedTo))
            {
                string[] parts = m_ConnectedTo.Split(':');
                host = parts[0];
                if (parts.Length > 1)
                    int.TryParse(parts[1], out port);
            }
            else
            {
                try { port = Host.ServerConfiguration.LoadConfig(Host.ServerConfiguration.GetConfigPath()).NetworkPort; } catch (Exception) { }
            }
            var dlg = new UserManagement(host, port, m_SessionToken) { Owner = this };
            // Data loads once the dialog has appeared, since ShowDialog blocks until it closes.
            dlg.Loaded += async (s, a) => await dlg.InitializeAsync();
            dlg.ShowDialog();
        }

        private void OnFaceRecognitionBatch(object sender, RoutedEventArgs e)
        {
            // The face service may still be null if its model failed to load, and the dialog gets
            // it as it is.
            TryInitializeFaceRecognitionOnDemand();
            long[] selected = GetSelectedVideoIDs().ToArray();
            // The dialog gets both the selected videos and every video in the current list.
            long[] filtered = m_VideoCollection.Select(v => v.ID).ToArray();
            new FaceRecognitionBatchDialog(m_VideoCatalog, m_FaceRecognitionService, m_IndexSettings, selected, filtered) { Owner = this }.ShowDialog();
        }

        private void OnCheckDuplicates(object sender, RoutedEventArgs e)
        {
            if (m_VideoCatalog != null)
                new CheckDuplicateVideos(m_VideoCatalog, m_VideoCatalogAdmin) { Owner = this }.ShowDialog();
            // The list is refreshed even when no catalog was open.
            UpdateDataView();
        }

        private void OnNewActionWizard(object sender, RoutedEventArgs e)
        {
            var action = new CCustomAction();
            var wizard = new EditActionWizard(action) { Owner = this };
            // The new action is added and saved only when the wizard ends with OK.
            if (wizard.ShowDialog() == true)
            {
                m_ApplicationSettings.CustomActions.Add(action);
                actions.UpdateCustomActions();
                SaveToStorage();
            }
        }

        private async void OnExtendedVideoProperties(object sender, RoutedEventArgs e)
        {
            var dlg = new ExtendedVideoProperties { Owner = this };
            await dlg.Init(m_VideoCatalog);
            dlg.ShowDialog();
            // Refreshes after the dialog closes, whatever the user did in it.
            await ExtendedPropertiesUpdated();
        }

        private async void OnExtendedThumbnailProperties(object sender, RoutedEventArgs e)
        {
            var dlg = new ExtendedThumbnailProperties { Owner = this };
            await dlg.Init(m_VideoCatalog);
            dlg.ShowDialog();
            await ExtendedThumbnailPropertiesUpdated();
        }

        void OpenKeywordManager()
        {
            // One keyword manager at a time. A second call brings the open one forward, and Closed
            // clears the field so the next call builds a new one.
            if (m_KeywordManager != null)
            {
                m_KeywordManager.Activate();
                return;
            }
            if (m_VideoCatalog == null)
                return;
            // Editing rights are fixed by CanEdit when the window opens.
            m_KeywordManager = new KeywordManager(m_VideoCatalog, CanEdit()) { Owner = this };
            m_KeywordManager.Closed += (s, e) => m_KeywordManager = null;
            m_KeywordManager.Show();
        }

        void OpenInputEditor()
        {
            if (m_InputEditor != null)
            {
                m_InputEditor.Activate();
                return;
            }
            // Same one-window pattern as the keyword manager.
            m_InputEditor = new DeviceInput.InputEditor(m_DeviceInputManager, m_ApplicationSettings) { Owner = this };
            m_InputEditor.Closed += (s, e) =>
            {
                m_InputEditor = null;
                // OK saved the mappings and device toggles: restart the devices the way start-up does.
                if (((DeviceInput.InputEditor)s).ApplyRequested)
                {
                    ShutdownDeviceInput();
                    StartupDeviceInput();
                }
            };
            m_InputEditor.Show();
        }

        public void CloseInputEditor()
        {
            // Close raises Closed, whose handler also clears the field and may restart the
            // devices; the clear here covers the case with no editor.
            m_InputEditor?.Close();
            m_InputEditor = null;
        }

        private void OnPluginBrowser(object sender, RoutedEventArgs e)
        {
            var browser = new PluginBrowser();
            // The Extensions object is created on first use and kept for later openings.
            browser.Init(m_Extensions ??= new Extensions());
            new Window { Title = Application.Current.TryFindResource("Menu_Plugins") as string ?? "Plugins", Content = browser, Width = 720, Height = 480, Owner = this }.ShowDialog();
        }

        private void OnAbout(object sender, RoutedEventArgs e)
        {
            var about = new AboutWindow { Owner = this };
            about.Init(m_ApplicationSettings, m_VideoCatalog, m_RemoteServerBaseUrl);
            about.ShowDialog();
        }

        private void OnGettingStartedGuide(object sender, RoutedEventArgs e)
        {
            // One guide window, kept until it closes.
            if (m_GettingStarted == null)
            {
                m_GettingStarted = new GettingStartedGuide { Owner = this };
                m_GettingStarted.Closed += (s, a) => m_GettingStarted = null;
            }
            m_GettingStarted.Show();
        }

        /// <summary>Preferences page with the image settings (the image browser opens it).</summary>
        public const int PreferencesPageImages = 12;
        /// <summary>Preferences page with the index settings: capture and AI switches.</summary>
        public const int PreferencesPageIndex = 13;

        /// <summary>
        /// Property names the Images page shows. A name not found on the settings object simply
        /// gets no row.
        /// </summary>
        static readonly string[] s_ImagePreferences = { "MaxPhotoZoom", "ShowCompanionSlideshow", "ShowRandomOrderSlideshow", "SlideshowTime",
            "SkipCompanionThumbnails", "UseMpvPlayerForImages", "UseMpvPlayerWhenALTForImages", "MpvNewInstanceForNewImages" };

        /// <summary>
        /// Preferences: every plain setting (text, number, yes/no) as a row. page chooses what is
        /// shown: PreferencesPageImages the image settings, PreferencesPageIndex the index
        /// settings, any other page the application settings followed by the index settings.
        /// </summary>
        public Task ShowPreferences(int page)
        {
            // PreferencesPageIndex leaves out the application settings and PreferencesPageImages
            // the index settings. Page 0 shows both, application settings first.
            var sources = new List<object>();
            if (page != PreferencesPageIndex)
                sources.Add(m_ApplicationSettings);
            if (page != PreferencesPageImages)
                sources.Add(m_IndexSettings);
            var editors = new List<Action>();
            var list = new StackPanel { Margin = new Thickness(8) };
            list.Children.Add(new PreferencesTitle());
            foreach (object settings in sources)
            foreach (PropertyInfo p in settings.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && (p.PropertyType == typeof(string) || p.PropertyType == typeof(bool) || p.PropertyType == typeof(int) || p.PropertyType == typeof(double) || p.PropertyType == typeof(float)))
                .Where(p => page != PreferencesPageImages || s_ImagePreferences.Contains(p.Name)))
            {
                // Only readable and writable string, bool, int, double and float properties get a
                // row, and the Images page also filters by s_ImagePreferences.
                var row = new DockPanel { Margin = new Thickness(0, 1, 0, 1) };
                row.Children.Add(new TextBlock { Text = p.Name, Width = 260 });
                if (p.PropertyType == typeof(bool))
                {
                    var box = new CheckBox { IsChecked = (bool)p.GetValue(settings) };
                    row.Children.Add(box);
                    // Edits are collected as actions and applied only when OK is pressed. Closing
                    // the window any other way discards them.
                    editors.Add(() => p.SetValue(settings, box.IsChecked == true));
                }
                else
                {
                    // Values are shown and parsed with the invariant culture, so 2.5 reads as 2.5
                    // in any locale. Text that doesn't convert keeps the old value and is not
                    // reported.
                    var box = new TextBox { Text = Convert.ToString(p.GetValue(settings), System.Globalization.CultureInfo.InvariantCulture) };
                    row.Children.Add(box);
                    editors.Add(() =>
                    {
                        try { p.SetValue(settings, Convert.ChangeType(box.Text, p.PropertyType, System.Globalization.CultureInfo.InvariantCulture)); }
                        catch (Exception) { }
                    });
                }
                list.Children.Add(row);
            }
            var ok = new Button { Content = "OK", IsDefault = true, Margin = new Thickness(8), Padding = new Thickness(16, 2, 16, 2), HorizontalAlignment = HorizontalAlignment.Right };
            var root = new DockPanel();
            DockPanel.SetDock(ok, Dock.Bottom);
            root.Children.Add(ok);
            root.Children.Add(new ScrollViewer { Content = list });
            var dlg = new Window { Title = Application.Current.TryFindResource("Menu_Preferences") as string ?? "Preferences", Content = root, Width = 640, Height = 600, Owner = this };
            ok.Click += (s, e) => { foreach (var apply in editors) apply(); dlg.DialogResult = true; };
            if (dlg.ShowDialog() == true)
            {
                // After OK the settings are saved, the player is set up again with them by
                // reference, and the photo zoom limit is applied.
                SaveToStorage();
                video_player.Init(ref m_ApplicationSettings);
                GetMaxPhotoZoom.SetMaxZoom(m_ApplicationSettings.MaxPhotoZoom);
            }
            // The dialog is modal, so all work is finished when the completed task returns.
            return Task.CompletedTask;
        }

        public Task ShowActorDialog(int actor_id, byte[] portrait = null, string first_name = "", string last_name = "", string link = "")
        {
            // Passes the call on to the actors pane.
            return actors.ShowActorDialog(actor_id, portrait, first_name, last_name, link);
        }

        #endregion

        #region Licence menu

        public async Task OnActivate()
        {
            // Shows the licence handler's activation UI.
            m_LicenseHandler.ShowActivation(this);
            await Task.CompletedTask;
        }

        private async void OnActivateClick(object sender, RoutedEventArgs e) { await OnActivate(); }

        public void OnOrder()
        {
            // Falls back to MakeBuyLink when there is no licence handler or it gives no URL.
            OpenUrlInBrowser(m_LicenseHandler?.GetOrderURL(m_ProgramConfiguration) ?? ProgramConfiguration.MakeBuyLink());
        }

        private void OnOrderClick(object sender, RoutedEventArgs e) { OnOrder(); }

        private async void OnReleaseLicense(object sender, RoutedEventArgs e)
        {
            var dlg = new FvcYesNoDialog(Application.Current.TryFindResource("Menu_Release") as string ?? "Release licence",
                Application.Current.TryFindResource("Dialog_ReleaseLicense_Message") as string ?? "Remove the licence from this computer? Its seat is then freed on your account page.") { Owner = this };
            dlg.ShowDialog();
            // Nothing happens unless the user answers yes. Then the licence is released and the
            // account page opened.
            if (!dlg.m_WasYes)
                return;
            m_LicenseHandler.ReleaseLicense();
            OpenUrlInBrowser(await m_LicenseHandler.GetPortalUrlAsync(m_ApplicationSettings));
        }

        private void OnUpgrade(object sender, RoutedEventArgs e)
        {
            OpenUrlInBrowser(ProgramConfiguration.MakeServerUpgradeLink());
        }

        public string GetTrackingString()
        {
            // Both values are URL-escaped, and a missing config name gives "config=".
            return "product=" + Uri.EscapeDataString(app_resources.product_id) + "&config=" + Uri.EscapeDataString(m_ProgramConfiguration.Configname ?? "");
        }

        #endregion

        #region Browser and documentation

        void OpenUrlInBrowser(string url)
        {
            // UseShellExecute lets the shell open a URL with the default browser. Without it,
            // Process.Start would try to run the address as a program.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        private void OnWebUIUrlClick(object sender, MouseButtonEventArgs e)
        {
            // The URL comes from the TextBlock's Tag, and a tag that isn't a string does nothing.
            if (((TextBlock)sender).Tag is string url)
                OpenUrlInBrowser(url);
        }

        /// <summary>
        /// Opens url in a new tab of the built-in browser pane.
        /// </summary>
        public void NewBrowserTab(string url)
        {
            // Runs on the UI thread and blocks the caller until the tab exists, so other threads
            // may call it. The new tab is selected and the browser document brought forward.
            Dispatcher.Invoke(() =>
            {
                var tab = new WebBrowserTab { Title = BrowserControls.MakeTitleFromUrl(url), ToolTip = url };
                tab.Browser = new BrowserControls(tab, url);
                m_BrowserTabs.Add(tab);
                browser_tabs.SelectedItem = tab;
                doc_browser.IsSelected = true;
            });
        }

        public void OpenUrl(string url, string title, string tooltip, bool external)
        {
            if (external)
                OpenUrlInBrowser(url);
            else
                NewBrowserTab(url);
        }

        public void ShowHelpUrl(string help, string title, string header)
        {
            // A full address, one containing "://", is opened as it is. Anything else is a path on
            // the local documentation server, such as index.html.
            NewBrowserTab(help.Contains("://") ? help : DocUrl(help));
        }

        /// <summary>
        /// Address of a user-guide page on the local documentation server.
        /// </summary>
        static string DocUrl(string path)
        {
            return "http://127.0.0.1:8755/" + (path ?? "").TrimStart('/');
        }

        void LoadDocumentation()
        {
            // The documentation tab is never added to m_BrowserTabs; only its browser control
            // fills doc_help.
            var tab = new WebBrowserTab { Title = Application.Current.TryFindResource("Pane_Documentation") as string ?? "Documentation" };
            tab.Browser = new BrowserControls(tab, DocUrl("index.html"));
            doc_help.Content = tab.Browser;
        }

        public WebBrowserTab GetTab(int browser_id)
        {
            // Null when no open tab has that browser ID.
            return m_BrowserTabs.FirstOrDefault(t => t.Browser != null && t.Browser.GetBrowserID() == browser_id);
        }

        public bool IsBrowserOpen(int browser_id) { return GetTab(browser_id) != null; }

        public CefSharp.Wpf.ChromiumWebBrowser GetBrowser()
        {
            return (browser_tabs.SelectedItem as WebBrowserTab)?.Browser?.GetBrowserControl();
        }

        /// <summary>
        /// False while no window exists.
        /// </summary>
        public static bool HasMultipleTabsOpen() { return m_MainWindow != null && m_MainWindow.m_BrowserTabs.Count > 1; }

        public void CloseBrowserTab()
        {
            if (browser_tabs.SelectedItem is WebBrowserTab tab)
            {
                // Closes the selected tab's browser, then removes the tab from the list.
                tab.Browser?.CloseTab();
                m_BrowserTabs.Remove(tab);
            }
        }

        public void OnBrowserClosed()
        {
            // Removes the tabs whose browser is gone. The matches are copied to a list first so
            // the collection can change during the loop.
            foreach (var tab in m_BrowserTabs.Where(t => t.Browser == null).ToList())
                m_BrowserTabs.Remove(tab);
        }

        private void OnCloseBrowserTabClick(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is WebBrowserTab tab)
            {
                // Selects the clicked tab first, so CloseBrowserTab closes that tab rather than
                // the one being shown.
                browser_tabs.SelectedItem = tab;
                CloseBrowserTab();
            }
        }

        /// <summary>
        /// The browser document shows the selected tab's title and address.
        /// </summary>
        private void OnBrowserTabChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors inside the tabs. The source check keeps
            // only the tab control's own selection changes.
            if (e.Source == browser_tabs && browser_tabs.SelectedItem is WebBrowserTab tab)
            {
                doc_browser.Title = tab.Title;
                doc_browser.ToolTip = tab.ToolTip;
            }
        }

        private void OnShowBrowser(object sender, RoutedEventArgs e)
        {
            // Opens a first tab with the start URL, or about:blank when none is set.
            if (m_BrowserTabs.Count == 0)
                NewBrowserTab(string.IsNullOrEmpty(m_ApplicationSettings.StartUrl) ? "about:blank" : m_ApplicationSettings.StartUrl);
            doc_browser.IsSelected = true;
        }

        async Task DisplayNews(long last_news_item, bool only_new)
        {
            // News come from the maker's news service, which this build has no client for, so there is nothing to show.
            await Task.CompletedTask;
        }

        #endregion

        #region Indexing requests (scripts, the local HTTP service and the panes)

        public void Service_AddVideoFile(string path, string title, string url, string desc, bool start_index)
        {
            // Dispatcher.Invoke runs the queueing on the UI thread and returns when it is done, so
            // scripts and the HTTP service can call from their own threads.
            Dispatcher.Invoke(() => addvideos.QueueVideoFile(path, title, url, desc, null, null, start_index));
        }

        public void Service_AddEncryptedVideoFile(string path, string title, string url, string desc)
        {
            Dispatcher.Invoke(() => addvideos.QueueVideoFile(path, title, url, desc, "1", null, false));
        }

        public void Service_AddFolder(string folder, bool include_subfolders, bool skip_added, bool start_index)
        {
            Dispatcher.Invoke(() => addvideos.QueueFolder(folder, include_subfolders, skip_added, start_index));
        }

        /// <summary>
        /// Starting and stopping indexing are dispatched the same way.
        /// </summary>
        public void Service_StartIndexing() { Dispatcher.Invoke(() => addvideos.StartIndexing()); }
        public void Service_StopIndexing() { Dispatcher.Invoke(() => addvideos.StopIndexing()); }

        public string Service_About()
        {
            // The title followed by the assembly version.
            return app_resources.app_title + " " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        public void SetIndexerCallbacks(RemoteVideoIndexer.IVideoIndexerCallback callbacks)
        {
            // Stored both on the window and in AddVideos' static field.
            m_IndexerCallbacks = callbacks;
            AddVideos.m_IndexingCallbacks = callbacks;
        }

        public void SetTranscription(long video_id, string path)
        {
            Dispatcher.Invoke(() => addvideos.QueueTranscription(video_id, path));
        }

        /// <summary>
        /// Saves one frame of video_id at the play position (to output_file, or as a thumbnail).
        /// </summary>
        public void DispatchCaptureSingleFrame(long video_id, double play_pos, string output_file)
        {
            Dispatcher.Invoke(() => addvideos.CaptureSingleFrame(video_id, play_pos, output_file));
        }

        /// <summary>
        /// Watches the auto-index folder and queues new video files as they arrive.
        /// </summary>
        void WatchFolder(string folder)
        {
            // A missing folder starts no watcher.
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return;
            // Subfolders are watched too.
            m_FileSystemWatcher = new FileSystemWatcher(folder) { IncludeSubdirectories = true, EnableRaisingEvents = true };
            m_FileSystemWatcher.Created += (s, e) =>
            {
                // Created fires on a thread-pool thread, which Service_AddVideoFile handles by
                // dispatching. Only files AddVideos counts as video are queued, each with indexing
                // started.
                if (AddVideos.IsVideoFile(e.FullPath))
                    Service_AddVideoFile(e.FullPath, Path.GetFileNameWithoutExtension(e.FullPath), "", "", true);
            };
        }

        void ScanAutoIndexFolderOnStartup()
        {
            // Includes subfolders, skips files already added and starts indexing.
            Service_AddFolder(m_IndexSettings.AutoIndexFolder, true, true, true);
        }

        async Task ShowRecoveryMessage()
        {
            var dlg = new FvcYesNoDialog(Application.Current.TryFindResource("Dialog_Recover_Title") as string ?? "Indexing was interrupted",
                string.Format(Application.Current.TryFindResource("Dialog_Recover_Message") as string ?? "The program closed while indexing {0}. Skip that file and continue?", m_ApplicationSettings.m_CurrentlyIndexing));
            dlg.ShowDialog();
            // Yes skips the file that was being indexed. Either way the interrupted run is marked
            // done and the add-videos pane is reset.
            if (dlg.m_WasYes)
                addvideos.SkipCrashedFile(m_ApplicationSettings.m_CurrentlyIndexing);
            MarkIndexingDone();
            addvideos.Reset();
            await Task.CompletedTask;
        }

        #endregion

        #region AI services (shared by indexing, scripts and the batch dialog)

        string ModelFolder(string setting)
        {
            // A relative model path is taken from the program folder, so models\faces becomes
            // <program folder>\models\faces. A rooted path stays as it is.
            string path = AiModelService.ResolveFeatureModelFolder(setting);
            return Path.IsPathRooted(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }

        public VideoCatalogService.FaceRecognition.IFaceRecognitionService GetFaceRecognitionService() { return m_FaceRecognitionService; }
        public VideoCatalogService.SceneClassification.ISceneClassificationService GetSceneClassificationService() { return m_SceneClassificationService; }
        public VideoCatalogService.ImageTagging.IImageTaggingService GetImageTaggingService() { return m_ImageTaggingService; }
        public VideoCatalogService.TrainedTags.ITrainedTagService GetTrainedTagService() { return m_TrainedTagService; }

        public void TryInitializeFaceRecognitionOnDemand()
        {
            // A service is kept only when Initialize succeeds, so a failed load is tried again on
            // the next call. The other three services below work the same way.
            if (m_FaceRecognitionService != null)
                return;
            var service = new VideoCatalogService.FaceRecognition.FaceRecognitionService();
            if (service.Initialize(ModelFolder(m_IndexSettings.FaceRecognitionModelPath)))
                m_FaceRecognitionService = service;
        }

        public void TryInitializeSceneClassificationOnDemand()
        {
            if (m_SceneClassificationService != null)
                return;
            var service = new VideoCatalogService.SceneClassification.SceneClassificationService();
            if (service.Initialize(ModelFolder(m_IndexSettings.SceneClassificationModelPath)))
                m_SceneClassificationService = service;
        }

        public void TryInitializeImageTaggingOnDemand()
        {
            if (m_ImageTaggingService != null)
                return;
            var service = new VideoCatalogService.ImageTagging.ImageTaggingService();
            if (service.Initialize(ModelFolder(m_IndexSettings.ImageTaggingModelPath)))
                m_ImageTaggingService = service;
        }

        public void TryInitializeTrainedTagsOnDemand()
        {
            if (m_TrainedTagService != null)
                return;
            var service = new VideoCatalogService.TrainedTags.TrainedTagService();
            // The trained-tag models use the fixed name TrainedTagModels rather than an index
            // setting.
            if (service.Initialize(ModelFolder("TrainedTagModels")))
                m_TrainedTagService = service;
        }

        /// <summary>
        /// Lets go of the trained-tag service (the open catalog's trained tags and their model); it
        /// is opened again on demand (TryInitializeTrainedTagsOnDemand) and given the tags then.
        /// </summary>
        void CloseTrainedTagManager()
        {
            m_TrainedTagService?.Dispose();
            m_TrainedTagService = null;
        }

        #endregion

        #region Startup steps, device input, onboarding

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Gets rid of the load screen once the main window shows; also the idle refresh of the
            // getting-started panel.
            m_LoadScreen?.Close();
            // Clearing the reference means later ticks close nothing, and from here on the timer
            // ticks every 5 seconds.
            m_LoadScreen = null;
            m_DispatcherTimer.Interval = TimeSpan.FromSeconds(5);
        }

        /// <summary>
        /// The welcome dialog, once, when no catalog is open.
        /// </summary>
        async Task DoWelcome()
        {
            // Runs only for a local setup with no catalog open. The file screen shows every time.
            if (m_VideoCatalog != null || m_UseLocalServer == false)
                return;
            ShowFileScreen();
            if (m_UiState.ShowWelcome)
            {
                // The flag is cleared before the dialog opens, so the welcome appears once.
                m_UiState.ShowWelcome = false;
                var welcome = new Welcome(await m_LicenseHandler.IsReaderMode(), ProgramConfiguration.IsFVC()) { Owner = this };
                welcome.SetVideo("welcome.mp4");
                welcome.ShowDialog();
            }
        }

        void StartupDeviceInput()
        {
            try
            {
                // Failures are logged rather than thrown, so start-up goes on without device
                // input.
                m_DeviceInputManager = new DeviceInput.DeviceInputManager(new DeviceInput.WpfTransportTarget());
                m_DeviceInputManager.Start(m_ApplicationSettings);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Device input: " + ex.Message);
            }
        }

        void ShutdownDeviceInput()
        {
            // Dispose errors are ignored and the field is cleared, so StartupDeviceInput can build
            // a new manager.
            try { m_DeviceInputManager?.Dispose(); } catch (Exception) { }
            m_DeviceInputManager = null;
        }

        private async void ExecuteCmdLineArguments(object arg)
        {
            try
            {
                // This is an async void handler, so errors are caught and logged here, where they
                // would otherwise go unhandled.
                await ProcessCmdArguments();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        void TutorialProgress(TutorialAction action)
        {
            // The panel is shown only on Start and only when it isn't hidden for good; it is
            // refreshed every time.
            if (action == TutorialAction.Start && !m_UiState.HideGettingStarted)
                pane_getting_started.Show();
            getting_started_panel.Refresh();
        }

        HashSet<string> OnboardingDone()
        {
            // "AddVideos,Play" gives {AddVideos, Play}. Empty parts such as ",," are dropped, and
            // a null string gives an empty set.
            return new HashSet<string>((m_UiState.OnboardingDone ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Events not listed here, such as "catalog_opened" from NewProject, tick off nothing.
        /// </summary>
        static readonly Dictionary<string, OnboardingStep> s_OnboardingEvents = new Dictionary<string, OnboardingStep>
        {
            ["videos_added"] = OnboardingStep.AddVideos, ["played"] = OnboardingStep.Play, ["searched"] = OnboardingStep.Search,
            ["keyworded"] = OnboardingStep.Keywords, ["rated"] = OnboardingStep.Details, ["layout_saved"] = OnboardingStep.Workspace,
            ["ai_tagged"] = OnboardingStep.Ai,
        };

        /// <summary>
        /// Records an onboarding event; events that finish a step tick it off in the panel.
        /// </summary>
        public Task OnboardingProgress(string event_name)
        {
            // Queued with BeginInvoke, so callers on any thread return at once. The returned Task
            // is already complete before the step is recorded.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!s_OnboardingEvents.TryGetValue(event_name, out OnboardingStep step))
                    return;
                var done = OnboardingDone();
                // HashSet.Add returns false for a step already done, so repeated events change
                // nothing.
                if (done.Add(step.ToString()))
                {
                    m_UiState.OnboardingDone = string.Join(",", done);
                    getting_started_panel.Refresh();
                    // Once all seven steps are done and review_bar wasn't dismissed for good, the
                    // bar appears.
                    if (OnboardingStepsDoneCount() == OnboardingStepOrder.Length && !m_UiState.HideReviewBar)
                        review_bar.Visibility = Visibility.Visible;
                }
            }));
            return Task.CompletedTask;
        }

        public bool IsOnboardingStepDone(OnboardingStep step) { return OnboardingDone().Contains(step.ToString()); }
        /// <summary>
        /// Counts the steps of OnboardingStepOrder that are done.
        /// </summary>
        public int OnboardingStepsDoneCount() { return OnboardingStepOrder.Count(IsOnboardingStepDone); }
        /// <summary>
        /// When every step is done, FirstOrDefault returns default(OnboardingStep), which is
        /// AddVideos, the first enum value.
        /// </summary>
        public OnboardingStep NextOnboardingStep() { return OnboardingStepOrder.FirstOrDefault(s => !IsOnboardingStepDone(s)); }
        public OnboardingStep CurrentOnboardingStep() { return NextOnboardingStep(); }

        public async Task OnboardingShowMe(OnboardingStep step)
        {
            switch (step)
            {
                // Panes are toggled, so Show me on a pane that is already shown and active hides
                // it.
                case OnboardingStep.AddVideos: TogglePane(pane_addvideos); break;
                case OnboardingStep.Play: ShowPlayerWindow(); break;
                case OnboardingStep.Search: TogglePane(pane_search); break;
                case OnboardingStep.Keywords: TogglePane(pane_keywording); break;
                case OnboardingStep.Details: TogglePane(pane_details); break;
                case OnboardingStep.Workspace: TogglePane(pane_bins); break;
                // The AI step opens the index page of the preferences.
                case OnboardingStep.Ai: await ShowPreferences(PreferencesPageIndex); break;
            }
        }

        public void OnboardingLearnMore(string docs_path, string title) { ShowHelpUrl(docs_path, title, title); }
        /// <summary>
        /// The page opens in a browser tab from the documentation server.
        /// </summary>
        public void OnboardingWatch(string web_page, string title) { NewBrowserTab(DocUrl(web_page)); }

        public void HideGettingStartedPanel(bool forever)
        {
            pane_getting_started.Hide();
            // With forever set, HideGettingStarted keeps the panel hidden on later Start calls.
            if (forever)
                m_UiState.HideGettingStarted = true;
        }

        /// <summary>
        /// Every button on review_bar hides it; only No thanks keeps it hidden for good.
        /// </summary>
        public void ReviewBarWriteReview() { review_bar.Visibility = Visibility.Collapsed; OpenUrlInBrowser(ProgramConfiguration.MakeBuyLink()); }
        public void ReviewBarGetHelp() { review_bar.Visibility = Visibility.Collapsed; ShowHelpUrl("index.html", "Help", "Help"); }
        public void ReviewBarLater() { review_bar.Visibility = Visibility.Collapsed; }
        public void ReviewBarNoThanks() { review_bar.Visibility = Visibility.Collapsed; m_UiState.HideReviewBar = true; }

        /// <summary>
        /// Clears the permanent hide before showing, so the panel appears again.
        /// </summary>
        private void OnShowGettingStarted(object sender, RoutedEventArgs e) { m_UiState.HideGettingStarted = false; TutorialProgress(TutorialAction.Start); }

        #endregion

        #region Thumbnails context menu

        private void OnBurstCapture(object sender, RoutedEventArgs e)
        {
            // Captures five frames half a unit apart around the thumbnail, so FrameTimeS 30 gives
            // 29, 29.5, 30, 30.5 and 31.
            if (scene_view.SelectedItem is CThumbnailEntry t)
                for (int i = -2; i <= 2; i++)
                    DispatchCaptureSingleFrame(t.VideoFileID, t.FrameTimeS + i * 0.5, null);
        }

        private async void OnThumbAsActor(object sender, RoutedEventArgs e)
        {
            var actor = actors.GetSelectedActor();
            // Needs both a selected actor and a selected thumbnail.
            if (actor == null || !(scene_view.SelectedItem is CThumbnailEntry t))
                return;
            // The thumbnail's image becomes the actor's picture, and the actor is saved.
            actor.Image = await m_VideoCatalog.GetThumbnailImageFromIDAsync(t.ID);
            await m_VideoCatalog.UpdateActorAsync(actor);
        }

        private async void OnThumbAsNewActor(object sender, RoutedEventArgs e)
        {
            // A new actor dialog opens with the thumbnail as portrait and empty names.
            if (scene_view.SelectedItem is CThumbnailEntry t)
                await ShowActorDialog(-1, await m_VideoCatalog.GetThumbnailImageFromIDAsync(t.ID), "", "", "");
        }

        private async void OnThumbToSelectedBin(object sender, RoutedEventArgs e)
        {
            var bin = bins_window.GetSelectedBin();
            if (bin != null && scene_view.SelectedItem is CThumbnailEntry t)
            {
                // Adds the thumbnail's video, not the image, to the selected bin, then rebuilds
                // the bins list.
                await m_VideoCatalog.AddVideoToBinAsync(t.VideoFileID, bin.BinID);
                await bins_window.BuildBinsList();
            }
        }

        #endregion
    }
}
