/*
 * Connects CefSharp's embedded Chromium browser to the WPF window. A load handler copies each
 * tab's loading state, and a context-menu handler replaces Chromium's right-click menu with a WPF
 * ContextMenu. OnBeforeContextMenu stores the clicked urls and selected text in fields and
 * rebuilds the CEF menu model. RunContextMenu then reads that model back, builds matching WPF
 * items on the main window's dispatcher and attaches the menu to the browser control. A clicked
 * item runs a RelayCommand that switches on the command id and calls browser actions, the actor
 * dialog, tab and search functions on MainWindow, or DownloadHandler.RegisterDownloadAction, using
 * the fields stored earlier.
 */
using System;
using System.Security.Cryptography;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace ZalnoNia
{
    //*************************************************************
    // message queue - browser progress
    public class BrowserProgressArgs
    {
        /// <summary>
        /// Holds a browser id, the WPF browser control, and a CefSharp download item with its
        /// callback, so the four can be passed around as one object.
        /// </summary>
        public int  BrowserID;
        public CefSharp.Wpf.ChromiumWebBrowser m_Browser;
        public CefSharp.DownloadItem           item;
        public CefSharp.IDownloadItemCallback  DownloadCallback;
    }
    //*************************************************************
    // browser load event handler
    public class BrowserLoadHandler : CefSharp.ILoadHandler
    {
        /// <summary>
        /// The tab whose IsLoading flag OnLoadingStateChange keeps in step with the browser; it is
        /// set once in the constructor and never replaced.
        /// </summary>
        private MainWindow.WebBrowserTab m_ParentTab;

        /// <summary>
        /// Binds this handler to one tab. The tab is not checked here, so a null tab surfaces only
        /// when the first loading-state change dereferences it.
        /// </summary>
        public BrowserLoadHandler(MainWindow.WebBrowserTab browser_tab)
        {
            m_ParentTab = browser_tab;
        }

        /// <summary>
        /// Frame load start and end need no work here; the empty bodies only satisfy the
        /// ILoadHandler interface.
        /// </summary>
        public void OnFrameLoadEnd(CefSharp.IWebBrowser browserControl, CefSharp.FrameLoadEndEventArgs frameLoadEndArgs)
        {
        }

        public void OnFrameLoadStart(CefSharp.IWebBrowser browserControl, CefSharp.FrameLoadStartEventArgs frameLoadStartArgs)
        {
        }

        /// <summary>
        /// A load failure is only written to the console; the tab itself is not touched by this
        /// method.
        /// </summary>
        public void OnLoadError(CefSharp.IWebBrowser browserControl, CefSharp.LoadErrorEventArgs loadErrorArgs)
        {
            Console.WriteLine(loadErrorArgs.ErrorText);
        }

        /// <summary>
        /// Copies Chromium's loading flag onto the parent tab each time loading starts or stops, so
        /// the tab reflects the browser's current state.
        /// </summary>
        public void OnLoadingStateChange(CefSharp.IWebBrowser browserControl, CefSharp.LoadingStateChangedEventArgs loadingStateChangedArgs)
        {
            m_ParentTab.IsLoading = loadingStateChangedArgs.IsLoading;
        }
    }
    //*************************************************************
    // browser context menu event handler
    public class BrowserContextMenuHandler : CefSharp.IContextMenuHandler
    {
        /// <summary>
        /// Custom command ids for this handler's own entries, numbered one after another.
        /// OnBeforeContextMenu adds them to the model and RunContextMenu's switch matches them by
        /// value, so each must stay distinct from the others and from the built-in CefMenuCommand
        /// values in that switch, or the switch will not compile.
        /// </summary>
        const CefSharp.CefMenuCommand CefMenuImageAsVideoThumb     = (CefSharp.CefMenuCommand)26510;
        const CefSharp.CefMenuCommand CefMenuImageNewActorPortrait = (CefSharp.CefMenuCommand)26511;
        const CefSharp.CefMenuCommand CefMenuActorFirst            = (CefSharp.CefMenuCommand)26512;
        const CefSharp.CefMenuCommand CefMenuActorLast             = (CefSharp.CefMenuCommand)26513;
        const CefSharp.CefMenuCommand CefMenuActorBio              = (CefSharp.CefMenuCommand)26514;
        const CefSharp.CefMenuCommand CefMenuActorLink             = (CefSharp.CefMenuCommand)26515;
        const CefSharp.CefMenuCommand CefMenuActorKeywords         = (CefSharp.CefMenuCommand)26516;
        const CefSharp.CefMenuCommand CefMenuSaveAs                = (CefSharp.CefMenuCommand)26517;
        const CefSharp.CefMenuCommand CefMenuSaveVideoAs           = (CefSharp.CefMenuCommand)26518;
        const CefSharp.CefMenuCommand CefMenuOpenTab              = (CefSharp.CefMenuCommand)26519;
        const CefSharp.CefMenuCommand CefMenuCloseTab              = (CefSharp.CefMenuCommand)26520;
        const CefSharp.CefMenuCommand CefMenuSearchVideos          = (CefSharp.CefMenuCommand)26521;
        const CefSharp.CefMenuCommand CefMenuSearchActors          = (CefSharp.CefMenuCommand)26522;
        const CefSharp.CefMenuCommand CefMenuSaveVideoAsAndClose   = (CefSharp.CefMenuCommand)26523;
        const CefSharp.CefMenuCommand CefMenuSaveAsAndClose        = (CefSharp.CefMenuCommand)26524;
        const CefSharp.CefMenuCommand CefMenuSaveVideoAndClose     = (CefSharp.CefMenuCommand)26525;
        const CefSharp.CefMenuCommand CefMenuSaveAndClose          = (CefSharp.CefMenuCommand)26526;
        const CefSharp.CefMenuCommand CefMenuSaveVideo             = (CefSharp.CefMenuCommand)26527;
        const CefSharp.CefMenuCommand CefMenuSave                  = (CefSharp.CefMenuCommand)26528;
        const CefSharp.CefMenuCommand CefMenuSaveLink              = (CefSharp.CefMenuCommand)26529;
        const CefSharp.CefMenuCommand CefMenuSaveLinkAs            = (CefSharp.CefMenuCommand)26530;

        /// <summary>
        /// The context of the last right-click, written by OnBeforeContextMenu. The command lambdas
        /// read these fields when an item is clicked, not when the menu is built, so a command acts
        /// on whatever the most recent OnBeforeContextMenu stored.
        /// </summary>
        private string m_SourceUrl;
        private string m_Text;
        private string m_Link;
        private string m_Page;
        /// <summary>
        /// Default download folder from DownloadHandler.GetSaveFolder. When it is null or empty,
        /// the "Save link" entries that save straight into a folder are left out of the menu.
        /// </summary>
        private string m_SaveFolder;

        /// <summary>
        /// Rebuilds the CEF menu model for one right-click. It clears the default entries, then
        /// adds a selection or navigation/link group, an image group and a link-save group, in that
        /// order. Each group is chosen from the click parameters, whether the actor dialog is open,
        /// the save folder and the tab count.
        /// </summary>
        public void OnBeforeContextMenu(CefSharp.IWebBrowser browserControl, CefSharp.IBrowser browser, CefSharp.IFrame frame, CefSharp.IContextMenuParams parameters, CefSharp.IMenuModel model)
        {
            m_SourceUrl = parameters.SourceUrl;
            m_Text      = parameters.SelectionText;
            m_Link      = parameters.LinkUrl;
            m_Page      = parameters.PageUrl;
            m_SaveFolder = DownloadHandler.GetSaveFolder();
            bool has_save_folder  = !String.IsNullOrEmpty(m_SaveFolder);
            // The "Close Tab" variants of the video save entries are offered only when more than
            // one tab is open.
            bool has_tabs         = MainWindow.HasMultipleTabsOpen();

            // context menu entries
            model.Clear();
            // Index of the next entry. SetEnabledAt works by position, so every AddItem and
            // AddSeparator is followed by exactly one increment, keeping the index on the entry
            // just added. Example: a click on plain page background puts Back at 0, Forward at 1
            // and Reload at 2.
            int menu_index = 0;
            // A selection of only whitespace counts as no selection, so it gets the link/page
            // entries rather than search entries.
            if (String.IsNullOrWhiteSpace(parameters.SelectionText))
            {
                // no text selected

                if (!String.IsNullOrEmpty(m_Link))
                {
                    // link menu
                    model.AddItem(CefMenuOpenTab, Application.Current.TryFindResource("Menu_OpenInNewTab") as String ?? "Open in new tab");
                    model.SetEnabledAt(menu_index++, true);
                }

                bool page_menu = false;
                // The navigation group appears only when the click hit neither a link nor an
                // element with a source url, such as an image.
                if (String.IsNullOrEmpty(m_Link) && String.IsNullOrEmpty(m_SourceUrl))
                {
                    // page menu
                    model.AddItem(CefSharp.CefMenuCommand.Back, Application.Current.TryFindResource("Menu_Back") as String ?? "Back");
                    // Back and Forward are enabled from the browser's history state; Reload is
                    // always enabled.
                    model.SetEnabledAt(menu_index++, browser.CanGoBack);
                    model.AddItem(CefSharp.CefMenuCommand.Forward, Application.Current.TryFindResource("Menu_Forward") as String ?? "Forward");
                    model.SetEnabledAt(menu_index++, browser.CanGoForward);
                    model.AddItem(CefSharp.CefMenuCommand.Reload, Application.Current.TryFindResource("Menu_Reload") as String ?? "Reload");
                    model.SetEnabledAt(menu_index++, true);

                    // Remembered so that a separator goes between the navigation group and the
                    // actor entry, and only when that group exists.
                    page_menu = true;
                }

                // Actor entries are offered only while the actor dialog on the main window is
                // open, because their commands write into that dialog.
                if (MainWindow.m_MainWindow.actors.IsActorDialogOpen())
                {
                    if (page_menu)
                    {
                        model.AddSeparator();
                        model.SetEnabledAt(menu_index++, true);
                    }
                    // Both branches add the same command id with different labels. The command
                    // handler repeats the same choice, link first and then page, when it sets the
                    // actor link.
                    if (!String.IsNullOrEmpty(m_Link))
                    {
                        model.AddItem(CefMenuActorLink, Application.Current.TryFindResource("Menu_ActorLink") as String ?? "Actor Link");
                        model.SetEnabledAt(menu_index++, true);
                    }
                    else if (!String.IsNullOrEmpty(m_Page))
                    {
                        model.AddItem(CefMenuActorLink, Application.Current.TryFindResource("Menu_ActorLinkThisPage") as String ?? "Actor Link (This page)");
                        model.SetEnabledAt(menu_index++, true);
                    }
                }
            }
            else
            {
                // With text selected, the selection can fill the actor's first name, last name,
                // bio or keywords, followed by a separator before the search entries.
                if (MainWindow.m_MainWindow.actors.IsActorDialogOpen())
                {
                    // text selected
                    model.AddItem(CefMenuActorFirst, Application.Current.TryFindResource("Menu_ActorFirstName") as String ?? "Actor First Name");
                    model.SetEnabledAt(menu_index++, true);
                    model.AddItem(CefMenuActorLast, Application.Current.TryFindResource("Menu_ActorLastName") as String ?? "Actor Last Name");
                    model.SetEnabledAt(menu_index++, true);
                    model.AddItem(CefMenuActorBio, Application.Current.TryFindResource("Menu_ActorBio") as String ?? "Actor Bio");
                    model.SetEnabledAt(menu_index++, true);
                    model.AddItem(CefMenuActorKeywords, Application.Current.TryFindResource("Menu_ActorKeywords") as String ?? "Actor Keywords");
                    model.SetEnabledAt(menu_index++, true);
                    model.AddSeparator();
                    model.SetEnabledAt(menu_index++, true);
                }
                // Builds a short label only: newlines are removed and the text is trimmed. The
                // search commands later use the full trimmed m_Text, not this label.
                string search = parameters.SelectionText.Replace("\n", "").Trim();
                if (search.Length > 0)
                {
                    // Caps the label at 10 characters and adds an ellipsis when the trimmed
                    // selection is longer. Example: "Hello big world" is cut to "Hello big ",
                    // trimmed to "Hello big" and shown as "Hello big..."; "cats" stays "cats".
                    int count = search.Length;
                    const int max_count = 10;
                    if (count > max_count) count = max_count;
                    search = search.Substring(0, count);
                    if (parameters.SelectionText.Trim().Length > max_count) search = search.Trim()+"...";
                    string tmpl;
                    // Labels come from application resources with English fallbacks; the {0}
                    // placeholder receives the shortened selection.
                    tmpl = Application.Current.TryFindResource("Menu_SearchVideosFor") as String ?? "Search Videos for: {0}";
                    model.AddItem(CefMenuSearchVideos, string.Format(tmpl, search));
                    model.SetEnabledAt(menu_index++, true);
                    tmpl = Application.Current.TryFindResource("Menu_SearchActorsFor") as String ?? "Search Actors for: {0}";
                    model.AddItem(CefMenuSearchActors, string.Format(tmpl, search));
                    model.SetEnabledAt(menu_index++, true);
                }
                // Copy is offered for every non-blank selection after a separator, whether or not
                // the search entries were added.
                model.AddSeparator();
                model.SetEnabledAt(menu_index++, true);
                model.AddItem(CefSharp.CefMenuCommand.Copy, Application.Current.TryFindResource("Menu_Copy") as String ?? "Copy");
                model.SetEnabledAt(menu_index++, true);
            }
            // Every save entry below is added enabled; this variable only names that choice at
            // each call.
            bool always_enabled = true;
            // Image entries are added after whatever was built above. For example, an image that
            // is also a link gets "Open in new tab", then the image group, then the link-save
            // group.
            if (parameters.HasImageContents)
            {
                // The separator is skipped when nothing precedes the image group, so that group
                // does not open the menu with a separator.
                if (model.Count>0)
                {
                    model.AddSeparator();
                    model.SetEnabledAt(menu_index++, true);  
                }
                model.AddItem(CefMenuSaveAs, Application.Current.TryFindResource("Menu_SaveAs") as String ?? "Save as...");
                model.SetEnabledAt(menu_index++, always_enabled);
                // The thumbnail and portrait entries require FileUtilities.IsImageFile to accept
                // the source url; other image contents only get "Save as...".
                if (FileUtilities.IsImageFile(m_SourceUrl))
                {
                    model.AddItem(CefMenuImageAsVideoThumb, Application.Current.TryFindResource("Menu_SaveAsVideoThumbnail") as String ?? "Save as.. Video Thumbnail");
                    model.SetEnabledAt(menu_index++, always_enabled);
                    model.AddItem(CefMenuImageNewActorPortrait, Application.Current.TryFindResource("Menu_SaveAsActorPortrait") as String ?? "Save as.. Actor portrait");
                    model.SetEnabledAt(menu_index++, always_enabled);
                }
            }

            // Link-save group: direct saves into the save folder when one is set, then "Save link
            // as..." entries. The video entries appear only when FileUtilities.IsVideoFile accepts
            // the link.
            if (!String.IsNullOrEmpty(m_Link))
            {
                if (has_save_folder)
                {
                    model.AddSeparator();
                    model.SetEnabledAt(menu_index++, true);
                    string tmpl = Application.Current.TryFindResource("Menu_SaveLink") as String ?? "Save link: {0}";
                    model.AddItem(CefMenuSaveLink, string.Format(tmpl, m_SaveFolder));
                    model.SetEnabledAt(menu_index++, always_enabled);
                    if (FileUtilities.IsVideoFile(m_Link))
                    {
                        model.AddItem(CefMenuSaveVideo, Application.Current.TryFindResource("Menu_SaveLinkAddVideo") as String ?? "Save link, Add Video");
                        model.SetEnabledAt(menu_index++, always_enabled);
                        if (has_tabs)
                        {
                            model.AddItem(CefMenuSaveVideoAndClose, Application.Current.TryFindResource("Menu_SaveLinkAddVideoCloseTab") as String ?? "Save link, Add Video, Close Tab");
                            model.SetEnabledAt(menu_index++, always_enabled);
                        }
                    }
                }

                // This separator and "Save link as..." are added for every link, whether or not a
                // save folder exists.
                model.AddSeparator();
                model.SetEnabledAt(menu_index++, true);
                model.AddItem(CefMenuSaveLinkAs, Application.Current.TryFindResource("Menu_SaveLinkAs") as String ?? "Save link as...");
                model.SetEnabledAt(menu_index++, always_enabled);
                if (FileUtilities.IsVideoFile(m_Link))
                {
                    model.AddItem(CefMenuSaveVideoAs, Application.Current.TryFindResource("Menu_SaveLinkAsAddVideo") as String ?? "Save link as... Add Video");
                    model.SetEnabledAt(menu_index++, always_enabled);
                    if (has_tabs)
                    {
                        model.AddItem(CefMenuSaveVideoAsAndClose, Application.Current.TryFindResource("Menu_SaveLinkAsAddVideoCloseTab") as String ?? "Save link as... Add Video, Close Tab");
                        model.SetEnabledAt(menu_index++, always_enabled);
                    }
                }
            }
        }

        /// <summary>
        /// Handles only the built-in Find command here. It opens a Bing search for the selection in
        /// a new window through page JavaScript and returns true; for any other id it returns
        /// false, leaving the command to CEF. The WPF menu built in RunContextMenu runs its own
        /// commands, including its own Find case.
        /// </summary>
        public bool OnContextMenuCommand(CefSharp.IWebBrowser browserControl, CefSharp.IBrowser browser, CefSharp.IFrame frame, CefSharp.IContextMenuParams parameters, CefSharp.CefMenuCommand commandId, CefSharp.CefEventFlags eventFlags)
        {
            if (commandId == CefSharp.CefMenuCommand.Find)
            {
                // A null selection becomes an empty query, and the text is percent-encoded so it
                // fits inside the query string.
                string url = "https://www.bing.com/search?q=" + Uri.EscapeDataString(parameters.SelectionText ?? "");
                frame.ExecuteJavaScriptAsync("window.open('" + url + "', '_blank')");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Invoke runs the change on the main window's dispatcher, where WPF controls must be
        /// touched. It detaches the WPF menu that RunContextMenu assigned to the browser control.
        /// </summary>
        public void OnContextMenuDismissed(CefSharp.IWebBrowser browserControl, CefSharp.IBrowser browser, CefSharp.IFrame frame)
        {
            MainWindow.m_MainWindow.Dispatcher.Invoke((Action)(() =>
            {
                ((CefSharp.Wpf.ChromiumWebBrowser)browserControl).ContextMenu = null;
            }));
        }

        /// <summary>
        /// Replaces Chromium's native menu. Returning true tells CEF that this handler shows the
        /// menu itself. The WPF menu built here shows the entries OnBeforeContextMenu put in the
        /// model, and Dispatcher.Invoke blocks until the menu is built on the UI thread.
        /// </summary>
        public bool RunContextMenu(CefSharp.IWebBrowser browserControl, CefSharp.IBrowser browser, CefSharp.IFrame frame, CefSharp.IContextMenuParams parameters, CefSharp.IMenuModel model, CefSharp.IRunContextMenuCallback callback)
        {
            // ToList reads every entry's label, command id and enabled flag now, before the thread
            // switch, so the UI-thread code works on a plain list instead of calling into the CEF
            // model.
            var menuItems = GetMenuItems(model).ToList();  // Convert all the model values into our own Tuple

            MainWindow.m_MainWindow.Dispatcher.Invoke(() =>
            {
             // The menu is created with IsOpen already set. The "browser_menu_item" style is
             // looked up on the main window with FindResource, which throws if the key is missing,
             // and is applied to every item except separators.
             var menu       = new System.Windows.Controls.ContextMenu { IsOpen = true };
             var menu_style = MainWindow.m_MainWindow.FindResource("browser_menu_item") as Style;

             //If the menu is closed (user didn't select anything) then
             //we need to call `Cancel`
             RoutedEventHandler closedHandler = null;
             // The handler removes itself first so it runs only once per menu, and it checks
             // IsDisposed before calling Cancel. It runs on every close, including after an item
             // is clicked, so the CEF callback is never continued; a clicked item does its work
             // through its RelayCommand instead.
             closedHandler = (s, e) =>
                            {
                                menu.Closed -= closedHandler;

                                if (!callback.IsDisposed)
                                {
                                    callback.Cancel();
                                }
                            };
             menu.Closed += closedHandler;

             // generate our own custom context menu
             foreach (var item in menuItems)
             {
                // Separators come back from the model with command id -1 and a blank label; every
                // other entry becomes a MenuItem.
                if ((int)item.Item2 == (-1) && String.IsNullOrWhiteSpace(item.Item1))   // separator?
                {
                    menu.Items.Add(new System.Windows.Controls.Separator());
                }
                else                                                                    // menu item
                {
                    // CEF labels mark access keys with "&" and WPF uses "_", so the marker is
                    // converted for the header.
                    var menuItem = new System.Windows.Controls.MenuItem { Header = item.Item1.Replace("&", "_") };
                    // The enabled flag set in OnBeforeContextMenu carries over to the item, while
                    // the command's can-execute predicate always returns true.
                    menuItem.IsEnabled = item.Item3;
                    // The lambda captures this entry's tuple, so each item switches on its own
                    // command id, and it reads the m_ fields at click time. Declaring it async
                    // lets the actor search be awaited.
                    menuItem.Command = new Command.RelayCommand(async x =>
                    {
                        switch (item.Item2)
                        {
                            // The built-in editing commands act on the browser's focused frame,
                            // not on the frame that was right-clicked.
                            case CefSharp.CefMenuCommand.Undo:
                            {
                                browser.FocusedFrame.Undo();
                                break;
                            }
                            case CefSharp.CefMenuCommand.Redo:
                            {
                                browser.FocusedFrame.Redo();
                                break;
                            }
                            case CefSharp.CefMenuCommand.Cut:
                            {
                                browser.FocusedFrame.Cut();
                                break;
                            }
                            case CefSharp.CefMenuCommand.Copy:
                            {
                                browser.FocusedFrame.Copy();
                                break;
                            }
                            case CefSharp.CefMenuCommand.Paste:
                            {
                                browser.FocusedFrame.Paste();
                                break;
                            }
                            case CefSharp.CefMenuCommand.Print:
                            {
                                // Print, Find, spell-check dictionary and DevTools go through the
                                // browser host rather than a frame.
                                browser.GetHost().Print();
                                break;
                            }
                            case CefSharp.CefMenuCommand.ViewSource:
                            {
                                browser.FocusedFrame.ViewSource();
                                break;
                            }
                            case CefSharp.CefMenuCommand.Back:
                            {
                                browser.GoBack();
                                break;
                            }
                            case CefSharp.CefMenuCommand.Forward:
                            {
                                browser.GoForward();
                                break;
                            }
                            case CefSharp.CefMenuCommand.StopLoad:
                            {
                                browser.StopLoad();
                                break;
                            }
                            case CefSharp.CefMenuCommand.SelectAll:
                            {
                                browser.FocusedFrame.SelectAll();
                                break;
                            }
                            case CefSharp.CefMenuCommand.Find:
                            {
                                // Searches the page for the selected text, forward and not
                                // case-sensitive, as a new search rather than a find-next.
                                browser.GetHost().Find(parameters.SelectionText, true, false, false);
                                break;
                            }
                            case CefSharp.CefMenuCommand.AddToDictionary:
                            {
                                browser.GetHost().AddWordToDictionary(parameters.MisspelledWord);
                                break;
                            }
                            case CefSharp.CefMenuCommand.Reload:
                            {
                                // Reload(false) may use the cache; the ReloadNoCache case passes
                                // true to ignore it.
                                browser.Reload(false);
                                break;
                            }
                            case CefSharp.CefMenuCommand.ReloadNoCache:
                            {
                                browser.Reload(true);
                                break;
                            }
                            case CefSharp.CefMenuCommand.ShowDevTools:
                            {
                                browser.GetHost().ShowDevTools();
                                break;
                            }
                            case CefSharp.CefMenuCommand.CloseDevTools:
                            {
                                browser.GetHost().CloseDevTools();
                                break;
                            }
                            // Both image entries register the image's source url with
                            // DownloadHandler. The thumbnail case passes only the action kind; the
                            // portrait case wraps it in ActionData and records the page url the
                            // image came from.
                            case CefMenuImageAsVideoThumb:
                            {
                                DownloadHandler.RegisterDownloadAction(browser, m_SourceUrl, DownloadHandler.url_action.ActionVideoThumbnail);
                                break;
                            }
                            case CefMenuImageNewActorPortrait:
                            {
                                DownloadHandler.ActionData action = new DownloadHandler.ActionData();
                                action.action = DownloadHandler.url_action.ActionActorPortrait;
                                action.url    = m_Page;
                                action.desc   = "";
                                DownloadHandler.RegisterDownloadAction(browser, m_SourceUrl, action);
                                break;
                            }
                            // The actor text commands send the selection to the actor dialog;
                            // names and bio are trimmed, while keywords are passed exactly as
                            // selected.
                            case CefMenuActorFirst:
                            {
                                MainWindow.m_MainWindow.actors.SetFirstName(m_Text.Trim());
                                break;
                            }
                            case CefMenuActorLast:
                            {
                                MainWindow.m_MainWindow.actors.SetLastName(m_Text.Trim());
                                break;
                            }
                            case CefMenuActorBio:
                            {
                                MainWindow.m_MainWindow.actors.SetBio(m_Text.Trim());
                                break;
                            }
                            // Uses the clicked link if there is one, otherwise the page url,
                            // matching the label chosen in OnBeforeContextMenu; with neither,
                            // nothing is set.
                            case CefMenuActorLink:
                            {
                                if (m_Link != "")
                                {
                                    MainWindow.m_MainWindow.actors.SetLink(m_Link);
                                }
                                else if (m_Page != "")
                                {
                                    MainWindow.m_MainWindow.actors.SetLink(m_Page);
                                }
                                break;
                            }
                            case CefMenuActorKeywords:
                            {
                                MainWindow.m_MainWindow.actors.SetKeywords(m_Text);               
                                break;
                            }
                            // The save cases share one pattern: choose the download url, fill an
                            // ActionData with the action kind, the page url, an empty description
                            // and the two key flags, then register it. They differ only in where
                            // the url comes from, whether save_folder is filled, and the flag
                            // values.
                            case CefMenuSave:
                            {
                                // The element's source url is used before the link; if both are
                                // empty, an empty url is registered.
                                String url = "";
                                if (m_SourceUrl != "") url = m_SourceUrl;
                                else if (m_Link != "") url = m_Link;
                                bool shift_down = true;
                                bool ctrl_down  = false;
                                DownloadHandler.ActionData action_data = new DownloadHandler.ActionData();
                                action_data.action      = DownloadHandler.url_action.ActionNone;
                                action_data.url         = m_Page;
                                action_data.desc        = "";
                                action_data.save_folder = m_SaveFolder;
                                action_data.shift_down  = shift_down;
                                action_data.ctrl_down   = ctrl_down;
                                DownloadHandler.RegisterDownloadAction(browser, url, action_data);
                                break;
                            }
                            case CefMenuSaveLink:
                            {
                                // Saves the link into the save folder with shift_down set and
                                // ctrl_down clear.
                                String url = m_Link;
                                bool shift_down = true;
                                bool ctrl_down  = false;
                                DownloadHandler.ActionData action_data = new DownloadHandler.ActionData();
                                action_data.action      = DownloadHandler.url_action.ActionNone;
                                action_data.url         = m_Page;
                                action_data.desc        = "";
                                action_data.save_folder = m_SaveFolder;
                                action_data.shift_down  = shift_down;
                                action_data.ctrl_down   = ctrl_down;
                                DownloadHandler.RegisterDownloadAction(browser, url, action_data);
                                break;
                            }
                            case CefMenuSaveLinkAs:
                            {
                                // Unlike "Save link", no save_folder is filled in and both flags
                                // are false.
                                String url = m_Link;
                                bool shift_down = false;
                                bool ctrl_down = false;
                                DownloadHandler.ActionData action_data = new DownloadHandler.ActionData();
                                action_data.action      = DownloadHandler.url_action.ActionNone;
                                action_data.url         = m_Page;
                                action_data.desc        = "";
                                action_data.shift_down  = shift_down;
                                action_data.ctrl_down   = ctrl_down;
                                DownloadHandler.RegisterDownloadAction(browser, url, action_data);
                                break;
                            }
                            case CefMenuSaveAs:
                            {
                                // Same url choice as CefMenuSave, with no save folder and both
                                // flags false; the file_name variable supplies ctrl_down.
                                bool shift_down = false;
                                bool file_name  = false;
                                String url = "";
                                if      (m_SourceUrl != "") url = m_SourceUrl;
                                else if (m_Link != "")      url = m_Link;
                                DownloadHandler.ActionData action_data = new DownloadHandler.ActionData();
                                action_data.action      = DownloadHandler.url_action.ActionNone;
                                action_data.url         = m_Page;
                                action_data.desc        = "";
                                action_data.shift_down  = shift_down;
                                action_data.ctrl_down   = file_name;
                                DownloadHandler.RegisterDownloadAction(browser, url, action_data);
                                break;
                            }
                            case CefMenuSaveAndClose:
                            {
                                // Same url choice as the other image saves, with ctrl_down set,
                                // shift_down clear and no save folder.
                                String url = "";
                                if (m_SourceUrl != "") url = m_SourceUrl;
                                else if (m_Link != "") url = m_Link;
                                bool shift_down = false;
                                bool ctrl_down  = true;
                                DownloadHandler.ActionData action_data = new DownloadHandler.ActionData();
                                action_data.action      = DownloadHandler.url_action.ActionNone;
                                action_data.url         = m_Page;
                                action_data.desc        = "";
                                action_data.shift_down  = shift_down;
                                action_data.ctrl_down   = ctrl_down;
                                DownloadHandler.RegisterDownloadAction(browser, url, action_data);
                                break;
                            }
                            case CefMenuSaveVideo:
                            {
                                // Video saves download the link with action kind ActionVideo and
                                // do nothing when the link is empty.
                                bool shift_down = true;
                                bool ctrl_down  = false;
                                if (m_Link != "")
                                {
                                    DownloadHandler.ActionData action_data = new DownloadHandler.ActionData();
                                    action_data.action      = DownloadHandler.url_action.ActionVideo;
                                    action_data.url         = m_Page;
                                    action_data.desc        = "";
                                    action_data.save_folder = m_SaveFolder;
                                    action_data.shift_down  = shift_down;
                                    action_data.ctrl_down   = ctrl_down;
                                    DownloadHandler.RegisterDownloadAction(browser, m_Link, action_data);
                                }
                                break;
                            }
                            case CefMenuSaveVideoAs:
                            {
                                // Unlike the other entries, these flags come from the Shift and
                                // Ctrl keys actually held when the item is clicked, read from
                                // WPF's keyboard state.
                                bool shift_down = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                                bool ctrl_down  = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
                                if (m_Link != "")
                                {
                                    DownloadHandler.ActionData action_data = new DownloadHandler.ActionData();
                                    action_data.action      = DownloadHandler.url_action.ActionVideo;
                                    action_data.url         = m_Page;
                                    action_data.desc        = "";
                                    action_data.shift_down  = shift_down;
                                    action_data.ctrl_down   = ctrl_down;
                                    DownloadHandler.RegisterDownloadAction(browser, m_Link, action_data);
                                }
                                break;
                            }
                            case CefMenuSaveAsAndClose:
                            {
                                // Registers the same data as CefMenuSaveAndClose: the same url
                                // choice, ctrl_down set and shift_down clear.
                                String url = "";
                                if (m_SourceUrl != "") url = m_SourceUrl;
                                else if (m_Link != "") url = m_Link;
                                bool shift_down = false;
                                bool ctrl_down  = true;
                                DownloadHandler.ActionData action_data = new DownloadHandler.ActionData();
                                action_data.action      = DownloadHandler.url_action.ActionNone;
                                action_data.url         = m_Page;
                                action_data.desc        = "";
                                action_data.shift_down  = shift_down;
                                action_data.ctrl_down   = ctrl_down;
                                DownloadHandler.RegisterDownloadAction(browser, url, action_data);
                                break;
                            }
                            case CefMenuSaveVideoAndClose:
                            {
                                // Sets both flags and fills in the save folder, whereas the "as"
                                // variant below sets only ctrl_down and no folder.
                                if (m_Link != "")
                                {
                                    DownloadHandler.ActionData action_data = new DownloadHandler.ActionData();
                                    action_data.action      = DownloadHandler.url_action.ActionVideo;
                                    action_data.url         = m_Page;
                                    action_data.desc        = "";
                                    action_data.shift_down  = true;
                                    action_data.ctrl_down   = true;
                                    action_data.save_folder = m_SaveFolder;
                                    DownloadHandler.RegisterDownloadAction(browser, m_Link, action_data);
                                }
                                break;
                            }
                            case CefMenuSaveVideoAsAndClose:
                            {
                                if (m_Link != "")
                                {
                                    DownloadHandler.ActionData action_data = new DownloadHandler.ActionData();
                                    action_data.action     = DownloadHandler.url_action.ActionVideo;
                                    action_data.url        = m_Page;
                                    action_data.desc       = "";
                                    action_data.shift_down = false;
                                    action_data.ctrl_down  = true;
                                    DownloadHandler.RegisterDownloadAction(browser, m_Link, action_data);
                                }
                                break;
                            }
                            case CefMenuOpenTab:
                            {
                                // Opens the link in a new tab through MainWindow; nothing happens
                                // when there is no link.
                                if (m_Link != "")
                                {
                                    MainWindow.m_MainWindow.NewBrowserTab(m_Link);
                                }
                                break;
                            }
                            case CefMenuCloseTab:
                            {
                                // No tab is passed, so MainWindow.CloseBrowserTab decides which
                                // tab closes.
                                MainWindow.m_MainWindow.CloseBrowserTab();
                                break;
                            }
                            case CefMenuSearchActors:
                            {
                                // Both searches use the full trimmed selection, not the shortened
                                // menu label; the actor search is awaited and the video search is
                                // not.
                                await MainWindow.m_MainWindow.SetActorSearchText(m_Text.Trim());
                                break;
                            }
                            case CefMenuSearchVideos:
                            {
                                MainWindow.m_MainWindow.SetVideoSearchText(m_Text.Trim());
                                break;
                            }
                        }
                    }, x => true);

                    var oItem = menuItem;
                    // Each item gets the shared style and is added in model order, so the WPF menu
                    // keeps the order OnBeforeContextMenu built.
                    oItem.Style = menu_style;
                    menu.Items.Add(oItem);
                }
             }

             ((CefSharp.Wpf.ChromiumWebBrowser)browserControl).ContextMenu = menu;
            });

            // Always returns true, so CEF never shows its native menu here; the WPF menu assigned
            // to the browser control takes its place.
            return true;
        }

        /// <summary>
        /// Lazy iterator that walks the model by index and yields each entry's label, command id
        /// and enabled flag. Nothing is read until it is enumerated, which is why RunContextMenu
        /// calls ToList before switching threads.
        /// </summary>
        private static IEnumerable<Tuple<string, CefSharp.CefMenuCommand, bool>> GetMenuItems(CefSharp.IMenuModel model)
        {
            for (var i = 0; i < model.Count; i++)
            {
                var label     = model.GetLabelAt(i);
                var commandId = model.GetCommandIdAt(i);
                var enabled   = model.IsEnabledAt(i);

                yield return new Tuple<string, CefSharp.CefMenuCommand, bool>(label, commandId, enabled);
            }
        }
    }
}
