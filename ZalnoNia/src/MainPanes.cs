/*
 * Builds the main window's small panes and two dialogs in code, with no XAML, each taking its
 * labels from application resources through PaneUi.S with English fallbacks. Most panes reach the
 * open catalog through MainWindow.m_MainWindow.GetVideoCatalog(); KeywordingPane and
 * KeywordManager keep the catalog service they are handed. Edits go one way: a pane writes to the
 * catalog service, then reloads its own list and, for keyword changes, asks the main window to
 * refresh its details view. Several panes keep an editing flag, set through SetEditingEnabled,
 * that makes their boxes read-only or stops them writing back. ActorsPane keeps the modal actor
 * dialog in a field while it is open so that its Set methods can fill the fields from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
    // The main window's smaller panes, built in code: search, keywording, actors, cast,
    // transcript, the two attract panes and the new/open catalog screen.

    static class PaneUi
    {
        /// <summary>
        /// Returns the fallback when there is no current application, no resource with that key, or
        /// a resource that is not a string; for example S("Search_Reset", "Reset") gives "Reset"
        /// when the key is missing.
        /// </summary>
        public static string S(string key, string fallback)
        {
            return Application.Current?.TryFindResource(key) as string ?? fallback;
        }

        public static Button Button(string text, RoutedEventHandler click)
        {
            // Every pane button gets the same margin of 2 and horizontal padding of 8; the handler
            // is attached here, so callers can pass async lambdas directly.
            var b = new Button { Content = text, Margin = new Thickness(2), Padding = new Thickness(8, 1, 8, 1) };
            b.Click += click;
            return b;
        }
    }

    /// <summary>
    /// Free-text video search. Enter runs the search through the main window; the text is kept
    /// per catalog in the catalog's settings.
    /// </summary>
    public class SearchPane : UserControl
    {
        readonly TextBox m_SearchText = new TextBox { Margin = new Thickness(2) };

        public SearchPane()
        {
            var panel = new DockPanel();
            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            DockPanel.SetDock(buttons, Dock.Top);
            buttons.Children.Add(PaneUi.Button(PaneUi.S("Search_Search", "Search"), async (s, e) => await Search()));
            // Reset clears the box first and then runs the search with the now empty text.
            buttons.Children.Add(PaneUi.Button(PaneUi.S("Search_Reset", "Reset"), async (s, e) => { ResetAll(); await Search(); }));
            DockPanel.SetDock(m_SearchText, Dock.Top);
            // Only the Return key starts a search; every other key is left to the text box.
            m_SearchText.KeyDown += async (s, e) => { if (e.Key == Key.Return) await Search(); };
            panel.Children.Add(m_SearchText);
            panel.Children.Add(buttons);
            // Both the text box and the buttons are docked to the top in the order added, so this
            // empty Border, the last child, fills the rest of the panel.
            panel.Children.Add(new Border());
            Content = panel;
        }

        Task Search()
        {
            // Leading and trailing spaces are trimmed only for the search itself; the box keeps
            // the untrimmed text, which is also what GetSearchText and SaveSearchState return.
            return MainWindow.m_MainWindow.SetVideoSearchText(m_SearchText.Text.Trim());
        }

        public string GetSearchText() { return m_SearchText.Text; }

        public void SetSearchText(string text)
        {
            m_SearchText.Text = text;
        }

        public void ResetAll()
        {
            m_SearchText.Text = "";
        }

        public void SaveSearchState()
        {
            // When there is no main window or no open catalog, nothing is saved.
            var catalog = MainWindow.m_MainWindow?.GetVideoCatalog();
            catalog?.SetSetting("search_text", m_SearchText.Text);
        }
    }

    /// <summary>
    /// Keywords for the selected videos: type a keyword (or pick a suggestion) and tag.
    /// </summary>
    public class KeywordingPane : UserControl
    {
        /// <summary>
        /// Null until InitKeywording is called; TagSelected and UpdateTagsSuggestions return
        /// without doing anything while it is null.
        /// </summary>
        RemoteCatalogService.IVideoCatalogService m_VideoCatalog;
        readonly TextBox m_Keyword = new TextBox { Margin = new Thickness(2) };
        readonly ListBox m_Suggestions = new ListBox();
        readonly Button m_TagButton;

        public KeywordingPane()
        {
            var panel = new DockPanel();
            var top = new DockPanel();
            m_TagButton = PaneUi.Button(PaneUi.S("Keywording_Tag", "Tag"), async (s, e) => await TagSelected(m_Keyword.Text));
            DockPanel.SetDock(m_TagButton, Dock.Right);
            top.Children.Add(m_TagButton);
            top.Children.Add(m_Keyword);
            DockPanel.SetDock(top, Dock.Top);
            m_Keyword.KeyDown += async (s, e) => { if (e.Key == Key.Return) await TagSelected(m_Keyword.Text); };
            m_Suggestions.MouseDoubleClick += async (s, e) => { if (m_Suggestions.SelectedItem is string tag) await TagSelected(tag); };
            panel.Children.Add(top);
            panel.Children.Add(m_Suggestions);
            Content = panel;
        }

        public Task InitKeywording(RemoteCatalogService.IVideoCatalogService catalog, ApplicationSettings settings)
        {
            m_VideoCatalog = catalog;
            // Suggestions from a previous catalog are dropped here and are loaded again only by
            // UpdateTagsSuggestions.
            m_Suggestions.ItemsSource = null;
            return Task.CompletedTask;
        }

        public async Task UpdateTagsSuggestions()
        {
            if (m_VideoCatalog == null)
                return;
            string[] names = await m_VideoCatalog.GetAllTagNamesAsync();
            // A null answer from the service leaves the list empty; otherwise names are shown
            // sorted with the default string comparer.
            m_Suggestions.ItemsSource = names?.OrderBy(n => n).ToList();
        }

        public void SetEditingEnabled(bool enabled)
        {
            m_Keyword.IsEnabled = enabled;
            // The tag button's enabled state also gates TagSelected, so disabling it blocks
            // Return, double-click and AssignKeyword as well.
            m_TagButton.IsEnabled = enabled;
        }

        /// <summary>Keyword slot 1-5 (AssignKeyword1-5): tags the selected videos with the slot'th keyword of the list.</summary>
        public Task AssignKeyword(int slot)
        {
            // The slot is 1-based into the list as shown, sorted: with suggestions actor, beach,
            // car, slot 2 tags beach, while slot 0 or slot 4 does nothing.
            return slot >= 1 && slot <= m_Suggestions.Items.Count ? TagSelected(m_Suggestions.Items[slot - 1] as string) : Task.CompletedTask;
        }

        async Task TagSelected(string keyword)
        {
            // A null keyword, such as a non-string item passed by AssignKeyword, stays null and is
            // rejected below along with blank text.
            keyword = keyword?.Trim();
            if (m_VideoCatalog == null || string.IsNullOrEmpty(keyword) || !m_TagButton.IsEnabled)
                return;
            // Videos are tagged one after another, each call awaited before the next.
            foreach (long id in MainWindow.m_MainWindow.GetSelectedVideoIDs())
                await m_VideoCatalog.TagVideoAsync(id, keyword);
            // After tagging, the box is cleared, the suggestions are reloaded so a new keyword
            // shows up, and the details view is refreshed.
            m_Keyword.Text = "";
            await UpdateTagsSuggestions();
            await MainWindow.m_MainWindow.UpdateDetailsView(true, false);
        }
    }

    /// <summary>
    /// Actor list with an edit dialog; the browser context menu fills the open dialog's fields.
    /// </summary>
    public class ActorsPane : UserControl
    {
        readonly TextBox m_Filter = new TextBox { Margin = new Thickness(2) };
        readonly ListBox m_List = new ListBox { DisplayMemberPath = "LastName" };
        /// <summary>
        /// Non-null only while the actor dialog is shown; the Set methods below write into it and
        /// do nothing when it is null.
        /// </summary>
        ActorDialog m_Dialog;
        bool m_CanEdit = true;

        public ActorsPane()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(m_Filter, Dock.Top);
            m_Filter.KeyDown += async (s, e) => { if (e.Key == Key.Return) await Search(m_Filter.Text); };
            m_List.MouseDoubleClick += async (s, e) =>
            {
                if (m_List.SelectedItem is Actor actor)
                    await ShowActorDialog(actor.ID, null, "", "", "");
            };
            panel.Children.Add(m_Filter);
            panel.Children.Add(m_List);
            Content = panel;
        }

        public async Task Search(string text)
        {
            var catalog = MainWindow.m_MainWindow.GetVideoCatalog();
            if (catalog == null)
                return;
            m_Filter.Text = text;
            // A null text is searched as the empty string, and the filter box is set to the text
            // so the pane can be driven from outside.
            m_List.ItemsSource = await catalog.SearchActorsFromStringAsync(text ?? "");
        }

        /// <summary>
        /// Opens the actor dialog for actor_id, or for a new actor when actor_id is below 0.
        /// </summary>
        public async Task ShowActorDialog(int actor_id, byte[] portrait, string first_name, string last_name, string link)
        {
            var catalog = MainWindow.m_MainWindow.GetVideoCatalog();
            if (catalog == null)
                return;
            // A new actor is built from the passed-in fields with ID -1, which later tells the
            // save step to add it rather than update it.
            Actor actor = actor_id >= 0 ? await catalog.GetActorAsync(actor_id) : new Actor { ID = -1, FirstName = first_name, LastName = last_name, Link = link, Image = portrait };
            // A new actor has no keywords, and a null answer from the service also becomes an
            // empty array, so the comparisons below need no null checks.
            TagInstance[] keywords = (actor_id >= 0 ? await catalog.GetActorTagsAsync(actor_id) : null) ?? new TagInstance[0];
            // Existing keywords are shown joined as one string, for example "drama, comedy".
            m_Dialog = new ActorDialog(actor, string.Join(", ", keywords.Select(k => k.Name)), m_CanEdit) { Owner = Window.GetWindow(this) };
            // ShowDialog blocks until the dialog closes; during that time m_Dialog is set, so
            // IsActorDialogOpen reports true.
            bool ok = m_Dialog.ShowDialog() == true;
            // The keyword text is read before the field is cleared.
            string keyword_text = m_Dialog.Keywords;
            m_Dialog = null;
            // Cancel, or read-only mode, writes nothing to the catalog.
            if (!ok || !m_CanEdit)
                return;
            // A new actor takes the ID the catalog returns, so TagActorAsync below tags the stored
            // actor and not ID -1.
            if (actor.ID < 0)
                actor.ID = await catalog.AddActorToDBAsync(actor);
            else
                await catalog.UpdateActorAsync(actor);
            // The Keywords field is a comma separated list: dropped keywords are untagged, new ones tagged.
            var entered = keyword_text.Split(',').Select(k => k.Trim()).Where(k => k != "").ToList();
            // Names are compared exactly, case included: with existing "drama, comedy" and entered
            // "drama, action", comedy's tag is deleted by its ID and action is tagged.
            foreach (TagInstance k in keywords.Where(k => !entered.Contains(k.Name)))
                await catalog.DeleteTaggedActorsAsync(k.ID);
            foreach (string k in entered.Where(k => !keywords.Any(t => t.Name == k)))
                await catalog.TagActorAsync(actor.ID, k);
            // The list is reloaded with the current filter, so renamed or added actors show up.
            await Search(m_Filter.Text);
        }

        public Actor GetSelectedActor() { return m_List.SelectedItem as Actor; }

        public void SelectActor(long actor_id)
        {
            // When the list holds no Actor sequence or no actor has that ID, the selection is
            // cleared.
            m_List.SelectedItem = (m_List.ItemsSource as IEnumerable<Actor>)?.FirstOrDefault(a => a.ID == actor_id);
        }

        public bool IsActorDialogOpen() { return m_Dialog != null; }
        /// <summary>
        /// Closing without OK leaves DialogResult not true, so ShowActorDialog saves nothing.
        /// </summary>
        public void CloseActorDialog() { m_Dialog?.Close(); m_Dialog = null; }
        public void SetFirstName(string text) { m_Dialog?.Set("FirstName", text); }
        public void SetLastName(string text) { m_Dialog?.Set("LastName", text); }
        public void SetBio(string text) { m_Dialog?.Set("Bio", text); }
        public void SetLink(string text) { m_Dialog?.Set("Link", text); }
        public void SetKeywords(string text) { m_Dialog?.Set("Keywords", text); }
        /// <summary>
        /// Read when the dialog is built, to make its boxes read-only, and again after it closes,
        /// to decide whether to save.
        /// </summary>
        public void SetEditingEnabled(bool enabled) { m_CanEdit = enabled; }

        /// <summary>
        /// First name, last name, bio, link and keywords of one actor.
        /// </summary>
        class ActorDialog : Window
        {
            /// <summary>
            /// Keyed by FirstName, LastName, Bio, Link and Keywords; Set with any other key throws
            /// KeyNotFoundException.
            /// </summary>
            readonly Dictionary<string, TextBox> m_Fields = new Dictionary<string, TextBox>();
            readonly Actor m_Actor;

            public string Keywords { get; private set; } = "";

            public ActorDialog(Actor actor, string keywords, bool can_edit)
            {
                m_Actor = actor;
                Title = PaneUi.S("Actor_Title", "Actor");
                Width = 420;
                SizeToContent = SizeToContent.Height;
                var panel = new StackPanel { Margin = new Thickness(8) };
                foreach (var (key, label, value) in new[] {
                    ("FirstName", "First name", actor.FirstName), ("LastName", "Last name", actor.LastName),
                    ("Bio", "Bio", actor.Bio), ("Link", "Link", actor.Link), ("Keywords", "Keywords", keywords) })
                {
                    // Each label is looked up as "Actor_" plus the field key, falling back to the
                    // English label.
                    panel.Children.Add(new TextBlock { Text = PaneUi.S("Actor_" + key, label) });
                    // Only Bio accepts Return as a new line; in the other boxes Return reaches the
                    // default OK button.
                    var box = new TextBox { Text = value ?? "", IsReadOnly = !can_edit, Margin = new Thickness(0, 0, 0, 4), AcceptsReturn = key == "Bio" };
                    m_Fields[key] = box;
                    panel.Children.Add(box);
                }
                var ok = PaneUi.Button(PaneUi.S("Button_OK", "OK"), (s, e) => { Apply(); DialogResult = true; });
                ok.IsDefault = true;
                panel.Children.Add(ok);
                Content = panel;
            }

            public void Set(string key, string text)
            {
                m_Fields[key].Text = text;
            }

            void Apply()
            {
                // Apply writes into the same actor object that ShowActorDialog then adds or
                // updates.
                m_Actor.FirstName = m_Fields["FirstName"].Text;
                m_Actor.LastName = m_Fields["LastName"].Text;
                m_Actor.Bio = m_Fields["Bio"].Text;
                m_Actor.Link = m_Fields["Link"].Text;
                Keywords = m_Fields["Keywords"].Text;
            }
        }
    }

    /// <summary>
    /// The actors that appear in the selected videos.
    /// </summary>
    public class CastPane : UserControl
    {
        readonly ListBox m_List = new ListBox();
        bool m_CanEdit = true;

        public CastPane()
        {
            m_List.MouseDoubleClick += async (s, e) =>
            {
                // Each item is a ListBoxItem with its actor in Tag, so SelectedItem is the item
                // and not the actor.
                if ((m_List.SelectedItem as ListBoxItem)?.Tag is Actor actor)
                    await MainWindow.m_MainWindow.ShowActorDialog(actor.ID, null, "", "", "");
            };
            Content = m_List;
        }

        public async Task SetSelectedVideo(RemoteCatalogService.IVideoCatalogService catalog, List<long> video_ids)
        {
            // A missing catalog or an empty selection clears the list instead of querying.
            if (catalog == null || video_ids == null || video_ids.Count == 0)
            {
                m_List.ItemsSource = null;
                return;
            }
            Actor[] cast = await catalog.GetCastAsync(video_ids.ToArray());
            // The name is trimmed so that an actor with no first name shows no leading space.
            m_List.ItemsSource = cast?.Select(a => new ListBoxItem { Content = (a.FirstName + " " + a.LastName).Trim(), Tag = a }).ToList();
        }

        public void SetEditingEnabled(bool enabled) { m_CanEdit = enabled; }
    }

    /// <summary>
    /// Subtitles/transcript of the selected video, read from the catalog: one box per subtitle;
    /// an edited box is written back to the catalog when it loses focus.
    /// </summary>
    public class VideoTranscript : UserControl
    {
        readonly StackPanel m_Lines = new StackPanel();
        /// <summary>
        /// Read when SetVideo builds the boxes; SetEditingEnabled also updates boxes that already
        /// exist.
        /// </summary>
        bool m_CanEdit = true;

        public VideoTranscript()
        {
            Content = new ScrollViewer { Content = m_Lines, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        public async Task SetVideo(RemoteCatalogService.IVideoCatalogService catalog, long video_id)
        {
            // The old boxes are removed before the checks, so no catalog or a negative id leaves
            // the pane empty.
            m_Lines.Children.Clear();
            if (catalog == null || video_id < 0)
                return;
            // Each subtitle gets its own box, and the lambda below captures that subtitle and box
            // for its iteration.
            foreach (Subtitle sub in await catalog.GetAllSubtitlesAsync(video_id) ?? new Subtitle[0])
            {
                var box = new TextBox { Text = sub.Text, IsReadOnly = !m_CanEdit, TextWrapping = TextWrapping.Wrap, AcceptsReturn = true, BorderThickness = new Thickness(0) };
                box.LostFocus += async (s, e) =>
                {
                    // Nothing is written when the box is read-only or its text is unchanged, so
                    // moving focus alone causes no save.
                    if (box.IsReadOnly || box.Text == sub.Text)
                        return;
                    // The subtitle object is updated first, so a later comparison sees the saved
                    // text.
                    sub.Text = box.Text;
                    await catalog.SetSubtitleAsync(sub);
                };
                m_Lines.Children.Add(box);
            }
        }

        public void SetEditingEnabled(bool enabled)
        {
            m_CanEdit = enabled;
            // Only text boxes are ever added to m_Lines, so this cast holds for every child.
            foreach (TextBox box in m_Lines.Children)
                box.IsReadOnly = !enabled;
        }
    }

    /// <summary>
    /// Slide show of actor portraits.
    /// </summary>
    public class Attract : UserControl
    {
        /// <summary>
        /// Static, so one setting is shared by all Attract instances; AttractCovers keeps its own
        /// separate flag.
        /// </summary>
        static bool s_UseLocalServer = true;
        public static void SetLocalServerUse(bool use_local_server) { s_UseLocalServer = use_local_server; }
        public static bool UsesLocalServer => s_UseLocalServer;

        public Attract()
        {
            // Shows actors by last name only.
            Content = new ListBox { DisplayMemberPath = "LastName" };
        }

        public async Task Refresh()
        {
            var catalog = MainWindow.m_MainWindow?.GetVideoCatalog();
            if (catalog != null)
                ((ListBox)Content).ItemsSource = await catalog.SearchActorsFromStringAsync("");
        }

        public void Close()
        {
            ((ListBox)Content).ItemsSource = null;
        }
    }

    /// <summary>
    /// Slide show of video covers.
    /// </summary>
    public class AttractCovers : UserControl
    {
        static bool s_UseLocalServer = true;
        public static void SetLocalServerUse(bool use_local_server) { s_UseLocalServer = use_local_server; }
        public static bool UsesLocalServer => s_UseLocalServer;

        public AttractCovers()
        {
            Content = new ListBox();
        }

        /// <summary>
        /// Fills the pane with the front covers of the catalog's videos (at most
        /// MainWindow.AttractViewSize), read from the local or the server path of each cover.
        /// </summary>
        public async Task Refresh()
        {
            var list = (ListBox)Content;
            var catalog = MainWindow.m_MainWindow?.GetVideoCatalog();
            list.ItemsSource = null;
            if (catalog == null)
                return;
            var images = new List<Image>();
            // Only the first MainWindow.AttractViewSize covers are used; a null answer gives none.
            foreach (CoverImage cover in (await catalog.GetAllCoverImagesAsync() ?? new CoverImage[0]).Take(MainWindow.AttractViewSize))
            {
                // The front cover is the companion image whose ImageID matches the cover's
                // FrontCoverCompanionID; a missing match skips the video.
                var front = (await catalog.GetVideoCompanionImagesAsync(cover.VideoID))?.FirstOrDefault(c => c.ImageID == cover.FrontCoverCompanionID);
                // The local path is used when the local server is in use or there is no server
                // path: with the flag off and ServerPath empty, Path is still used.
                string path = front == null ? null : s_UseLocalServer || string.IsNullOrEmpty(front.ServerPath) ? front.Path : front.ServerPath;
                if (string.IsNullOrEmpty(path))
                    continue;
                // The path is converted from its cloud form before loading; an image that fails to
                // load is skipped.
                var image = await CVideoSelection.LoadPathToSourceAsync(CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPathIncludeWebHosted(path));
                if (image != null)
                    images.Add(new Image { Source = image, Height = 240 });
            }
            // The list is filled once, after every cover has been loaded.
            list.ItemsSource = images;
        }

        public void Close()
        {
            ((ListBox)Content).ItemsSource = null;
        }
    }

    /// <summary>
    /// The keyword manager (File > Keywords): the catalog's keywords, to add, rename and remove.
    /// Removing a keyword takes it off every video, then drops it from the catalog (the catalog
    /// keeps it while scene thumbnails still carry it).
    /// </summary>
    public class KeywordManager : Window
    {
        readonly RemoteCatalogService.IVideoCatalogService m_VideoCatalog;
        readonly ListBox m_List = new ListBox { DisplayMemberPath = "Name" };

        public KeywordManager(RemoteCatalogService.IVideoCatalogService catalog, bool can_edit)
        {
            m_VideoCatalog = catalog;
            Title = PaneUi.S("Menu_Keywords", "Keywords");
            Width = 360;
            Height = 480;
            // When editing is not allowed, disabling the panel disables all three buttons
            // together.
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, IsEnabled = can_edit };
            buttons.Children.Add(PaneUi.Button(PaneUi.S("Keywords_Add", "Add..."), async (s, e) => await Add()));
            buttons.Children.Add(PaneUi.Button(PaneUi.S("Keywords_Rename", "Rename..."), async (s, e) => await Rename()));
            buttons.Children.Add(PaneUi.Button(PaneUi.S("Keywords_Remove", "Remove"), async (s, e) => await Remove()));
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(m_List);
            Content = panel;
            // The keyword list is loaded when the window is shown, not in the constructor.
            Loaded += async (s, e) => await Refresh();
        }

        async Task Refresh()
        {
            m_List.ItemsSource = await m_VideoCatalog.GetAllVideoTagsAsync();
            // Also reloads the keywording pane's suggestions, so they follow every add, rename and
            // remove.
            await MainWindow.m_MainWindow.keywording.UpdateTagsSuggestions();
        }

        async Task Add()
        {
            string name = MainWindow.m_MainWindow.AskText(PaneUi.S("Keywords_Add", "Add..."), "");
            // An empty answer adds nothing.
            if (string.IsNullOrEmpty(name))
                return;
            await m_VideoCatalog.CreateVideoTagAsync(new Tag { Name = name, TagParentID = -1 });
            await Refresh();
        }

        async Task Rename()
        {
            if (!(m_List.SelectedItem is Tag tag))
                return;
            string name = MainWindow.m_MainWindow.AskText(PaneUi.S("Keywords_Rename", "Rename..."), tag.Name);
            // An empty or unchanged name is ignored, so no call is made.
            if (string.IsNullOrEmpty(name) || name == tag.Name)
                return;
            await m_VideoCatalog.SetVideoTagPropertyAsync(tag.TagID, "Name", name);
            await Refresh();
        }

        async Task Remove()
        {
            if (!(m_List.SelectedItem is Tag tag))
                return;
            // Untagging every video comes before deleting the keyword from the catalog.
            await m_VideoCatalog.RemoveTagFromAllVideosAsync(tag.TagID);
            await m_VideoCatalog.DeleteVideoTagFromCatalogAsync(tag.TagID);
            await Refresh();
            // The details view is refreshed because the selected videos may have shown the removed
            // keyword.
            await MainWindow.m_MainWindow.UpdateDetailsView(false, false);
        }
    }

    /// <summary>
    /// The file screen shown while no catalog is open: new, open, connect and recent catalogs.
    /// </summary>
    public class NewProjectPanel : UserControl
    {
        readonly ListBox m_Recent = new ListBox { MinHeight = 80 };

        public NewProjectPanel()
        {
            // With a transparent brush instead of no background, the empty parts of the panel are
            // hit-tested too.
            Background = System.Windows.Media.Brushes.Transparent;
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, MinWidth = 360 };
            panel.Children.Add(PaneUi.Button(PaneUi.S("Welcome_NewCatalog", "New catalog"), (s, e) => MainWindow.m_MainWindow.OnNewProject()));
            panel.Children.Add(PaneUi.Button(PaneUi.S("Welcome_OpenCatalog", "Open catalog"), async (s, e) => await MainWindow.m_MainWindow.OnOpenProject()));
            panel.Children.Add(PaneUi.Button(PaneUi.S("Welcome_Connect", "Connect to server"), async (s, e) => await MainWindow.m_MainWindow.OnConnectToServer()));
            panel.Children.Add(new TextBlock { Text = PaneUi.S("Menu_RecentCatalogs", "Recent catalogs"), Margin = new Thickness(2, 8, 2, 2) });
            m_Recent.MouseDoubleClick += async (s, e) =>
            {
                // The recent list holds catalog paths as strings; a double-click anywhere else
                // does nothing.
                if (m_Recent.SelectedItem is string path)
                    await MainWindow.m_MainWindow.OpenCatalog(path, null);
            };
            panel.Children.Add(m_Recent);
            Content = panel;
        }

        public void Init(ApplicationSettings settings)
        {
            // The recent catalogs come from the main window and are refreshed on every Init call.
            m_Recent.ItemsSource = MainWindow.m_MainWindow.GetRecentCatalogs();
        }
    }
}
