/*
 * Hosts one offscreen Chromium browser per tab, with its address bar and buttons, and runs a
 * download queue shared by all tabs. Each instance takes an ID from a static counter and builds
 * its browser in the constructor, but puts it into the visual tree only once the control is
 * loaded. EnqueueDownload adds to a static wait queue. TryToDownload starts the first unstarted
 * entry while active downloads are below the configured maximum. SetBrowserProgress runs on the UI
 * thread for each handler update: it moves the entry into the active queue, updates it and removes
 * it when it ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Threading;
using System.Threading;
using CefSharp;
using CefSharp.Wpf;

namespace ZalnoNia
{
    public partial class BrowserControls : UserControl
    {
        /// <summary>
        /// Unique per instance. Used to find this control's tab in the main window and to tie
        /// downloads in both static queues back to this browser.
        /// </summary>
        private int m_BrowserID;
        /// <summary>
        /// Null when browser support is unavailable, when creation threw, and after CloseTab, so
        /// every handler that touches it checks for null first.
        /// </summary>
        private ChromiumWebBrowser m_Browser;
        private MainWindow.WebBrowserTab m_ParentTab;
        /// <summary>
        /// The address the browser opens with. SetBrowserUrl also stores here while no browser
        /// exists, so the unavailable panel built in OnLoaded shows the latest address.
        /// </summary>
        private string m_Starturl;
        private BrowserRequestHandler m_RequestHandler;

        public BrowserControls(MainWindow.WebBrowserTab new_tab, string url)
        {
            InitializeComponent();

            m_ParentTab = new_tab;
            // Post-increment, so the first control gets ID 0. The start URL must be stored before
            // CreateOffscreenBrowser runs, because that method reads it.
            m_BrowserID = m_GlobalNextBrowserID++;
            m_Starturl = url;

            CreateOffscreenBrowser();
        }

        private void
        CreateOffscreenBrowser()
        {
            // Without browser support the field stays null, and OnLoaded later shows the
            // unavailable panel in its place.
            if (BrowserSupport.IsAvailable == false)
            {
                m_Browser = null;
                return;
            }

            try
            {
                var hwnd = PresentationSource.FromVisual(MainWindow.m_MainWindow);

                // The browser renders offscreen against the main window's HwndSource, with an
                // initial 128 by 128 size.
                m_Browser =
                    new ChromiumWebBrowser((System.Windows.Interop.HwndSource)hwnd,
                                           m_Starturl,
                                           new System.Windows.Size(128, 128));

                m_Browser.MenuHandler = new BrowserContextMenuHandler();
                // The download handler carries this control's ID, which comes back in
                // BrowserProgressArgs so that progress can be matched to the right browser.
                var downloaderhandler = new DownloadHandler(m_BrowserID);
                downloaderhandler.OnBeforeDownloadFired += OnBeforeDownloadFired;
                // Download updates arrive through OnDownloadUpdatedFired, which forwards them to
                // SetBrowserProgress on this control's dispatcher.
                downloaderhandler.OnDownloadUpdatedFired += OnDownloadUpdatedFired;
                m_Browser.DownloadHandler = downloaderhandler;
                m_Browser.AddressChanged += Browser_AddressChanged;
                m_Browser.Loaded += Browser_Loaded;
                m_Browser.LoadError += Browser_LoadError;
                m_Browser.TitleChanged += Browser_TitleChanged;
                m_Browser.LoadingStateChanged += Browser_LoadingStateChanged;

                // The load and display handlers are given the parent tab rather than this control.
                var browserLoadHandler = new BrowserLoadHandler(m_ParentTab);
                m_Browser.LoadHandler = browserLoadHandler;

                var browserRequestHandler = new BrowserRequestHandler();
                m_RequestHandler = browserRequestHandler;
                m_Browser.RequestHandler = browserRequestHandler;

                m_Browser.LifeSpanHandler = new BrowserLifeSpanHandler();
                m_Browser.Name = "web_browser_control";
                m_Browser.DisplayHandler = new DisplayHandler(m_ParentTab);

                // The back and forward buttons are enabled only while the browser reports history
                // in that direction; the bindings read the browser's CanGoBack and CanGoForward.
                var back_binding = new Binding("CanGoBack");
                back_binding.Source = m_Browser;
                browser_back.SetBinding(IsEnabledProperty, back_binding);

                var forward_binding = new Binding("CanGoForward");
                forward_binding.Source = m_Browser;
                browser_forward.SetBinding(IsEnabledProperty, forward_binding);
            }
            catch (Exception e)
            {
                // Any failure while building or wiring the browser leaves the field null, so the
                // control falls back to the unavailable panel.
                m_Browser = null;
                Console.WriteLine(e.Message);
            }
        }

        public int GetBrowserID()
        {
            return m_BrowserID;
        }

        public static string MakeTitleFromUrl(string url)
        {
            string title;
            int sublen = url.IndexOf('/');
            if (sublen != -1)
            {
                // Skips the whole run of slashes after the scheme. A URL with no '/' is used
                // unchanged.
                while (sublen < url.Length && url[sublen] == '/')
                    sublen++;

                title = url.Substring(sublen);
            }
            else
                title = url;

            // Remove optional username:password info
            sublen = title.IndexOf('@');
            // The cut happens at the first '@' in whatever remains, including one that sits in the
            // path.
            if (sublen != -1)
                title = title.Substring(sublen + 1);

            // Titles longer than 99 characters are cut to 99 characters plus "...", so a title is
            // at most 102 characters long.
            int maxLen = 99;
            if (title.Length > maxLen)
            {
                title = title.Substring(0, maxLen);
                title += "...";
            }

            return title;
        }

        public ChromiumWebBrowser GetBrowserControl()
        {
            return m_Browser;
        }

        public void SetBrowserUrl(string url)
        {
            // With no browser the address is only remembered. It is used if OnLoaded builds the
            // unavailable panel after this call.
            if (m_Browser == null)
            {
                m_Starturl = url;
                return;
            }

            m_Browser.Address = url;
        }

        public string GetBrowserUrl()
        {
            // Returns an empty string when no browser exists. OnSetAsStartPage and
            // OnNewSystemBrowser both pass this value on unchanged.
            string url = "";
            ChromiumWebBrowser browser = GetBrowserControl();
            if (browser != null)
                url = browser.Address;

            return url;
        }

        void OnBrowserUrlKeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter commits the typed text; other keys just edit the box.
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                SetBrowserUrl(browser_url.Text);
            }
        }

        public bool BeforeAddressChange(string url)
        {
            return false;
        }

        public void DispatchedBeforeAddressChange(object in_url)
        {
            string url = (string)in_url;
        }


        public void Browser_LoadError(object sender, LoadErrorEventArgs e)
        {
            // The tooltip is set through the main window's dispatcher, because this control is a
            // WPF object owned by that thread.
            MainWindow.m_MainWindow.Dispatcher.Invoke(() =>
            {
                ToolTip = e.ErrorText;
            });

            Console.WriteLine("Load_Error" + e.ErrorText);
        }

        public void Browser_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateTitle();
        }

        private void Browser_AddressChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Keeps the address box in step with the browser, including navigations started by
            // links, back and forward.
            browser_url.Text = m_Browser.Address;
        }

        private void Browser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ParameterizedThreadStart(UpdateNavigationButtons), null);
        }

        void UpdateNavigationButtons(object obj)
        {
        }


        private void Browser_TitleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateTitle();
        }

        void UpdateTitle()
        {
            // Looks the tab up by ID. Nothing happens if the main window no longer holds a tab
            // with this ID.
            MainWindow.WebBrowserTab tab = MainWindow.m_MainWindow.GetTab(m_BrowserID);
            if (tab == null)
                return;

            // The tab must still hold this very browser instance before its title and tooltip are
            // changed.
            if (tab.Browser.m_Browser == m_Browser)
            {
                tab.ToolTip = m_Browser.Address;
                // Pages without a title get one derived from their address through
                // MakeTitleFromUrl.
                if (string.IsNullOrEmpty(m_Browser.Title))
                    tab.Title = MakeTitleFromUrl(m_Browser.Address);
                else
                    tab.Title = m_Browser.Title;
            }
            else
                Console.WriteLine("Failed to set title");
        }

        void OnBrowserBack(object sender, RoutedEventArgs e)
        {
            if (m_Browser != null)
                m_Browser.Back();
        }

        void OnBrowserNext(object sender, RoutedEventArgs e)
        {
            if (m_Browser != null)
                m_Browser.Forward();
        }

        void OnBrowserRefresh(object sender, RoutedEventArgs e)
        {
            if (m_Browser != null)
                m_Browser.Reload();
        }

        void OnBrowserGotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            // Together with BrowserSelectivelyIgnoreMouseButton, a click into an unfocused address
            // box selects all of its text instead of placing a caret.
            TextBox text_box = sender as TextBox;

            if (text_box != null)
            {
                text_box.SelectAll();
            }
        }

        void BrowserSelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            TextBox text_box = sender as TextBox;

            // The first click is marked handled and only gives the box focus, which selects
            // everything through OnBrowserGotKeyboardFocus. Once the box has focus, clicks behave
            // normally.
            if (text_box != null && text_box.IsKeyboardFocusWithin == false)
            {
                e.Handled = true;
                text_box.Focus();
            }
        }

        void BrowserContextShow(object sender, RoutedEventArgs e)
        {
            browser_context_menu.IsOpen = true;
        }

        void OnBeforeDownloadFired(object sender, BrowserProgressArgs args)
        {
        }

        void OnDownloadUpdatedFired(object sender, BrowserProgressArgs args)
        {
            // Invoke waits until SetBrowserProgress has run on the UI thread, which owns the bound
            // queue collections.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ParameterizedThreadStart(SetBrowserProgress), args);
        }

        /// <summary>
        /// Only active downloads count against the limit. Wait-queue items that are already
        /// starting but have had no progress update yet do not count.
        /// </summary>
        static public bool HasRoomForDownloads()
        {
            {
                int downloads = MainWindow.m_MainWindow.GetApplicationSettingsRef().BrowserMaxConcurrentDownloads;
                bool can_add = false;
                {
                    lock (m_DownloadQueue)
                    {
                        // With a maximum of 3 and 3 active downloads this gives false. A maximum
                        // of 0 or less never leaves room.
                        can_add = m_DownloadQueue.Count < downloads;
                    }
                }

                return can_add;
            }
        }
        /// <summary>
        /// Queues a download for this browser and tries to start it at once. The item keeps the
        /// browser reference, so the download can still start after the tab closes.
        /// </summary>
        public void EnqueueDownload(string url, DownloadHandler.ActionData action)
        {
            WaitingToDownloadItem item = new WaitingToDownloadItem();
            item.BrowserID = m_BrowserID;
            item.Browser = m_Browser;
            item.Url = url;
            item.Action = action;
            item.Path = action.save_path;
            if (item.Path != null)
            {
                // The save folder is the path up to and including the last backslash, so
                // "C:\dl\a.zip" sets "C:\dl\". With no backslash, pos is -1 and an empty folder is
                // passed.
                int pos = action.save_path.LastIndexOf('\\');
                DownloadHandler.SetSaveFolder(action.save_path.Substring(0, pos + 1));
            }
            else if (action.save_folder != null)
            {
                DownloadHandler.SetSaveFolder(action.save_folder);
            }

            // The queue is changed on the main window's dispatcher because the collection is bound
            // to its wait list.
            MainWindow.m_MainWindow.Dispatcher.Invoke(() =>
            {
                lock (m_WaitQueue)
                {
                    m_WaitQueue.Add(item);
                }
                TryToDownload();
            });
        }

        /// <summary>
        /// Starts at most one waiting download per call. It is called again on enqueue, on
        /// completion or cancellation in SetBrowserProgress, and on Cancel, so the queue drains one
        /// slot at a time.
        /// </summary>
        static public void TryToDownload()
        {
            {
                // A cheap check done before dispatching. The item is then chosen under the lock.
                if (m_WaitQueue.Count > 0 &&
                    HasRoomForDownloads())
                {
                    MainWindow.m_MainWindow.Dispatcher.Invoke(() =>
                    {
                        lock (m_WaitQueue)
                        {
                            WaitingToDownloadItem item = null;
                            int size = m_WaitQueue.Count;
                            int index = 0;
                            // Find unstarted item
                            while (item == null)
                            {
                                // Scans in queue order for the first item not yet started. Items
                                // already flagged stay in the queue until their first progress
                                // update removes them.
                                item = m_WaitQueue[index++];
                                if (item.IsWaitingToStartDownload)
                                {
                                    item = null;
                                    if (index >= size)
                                    {
                                        Console.WriteLine("Epic error, no waiting item to pick");
                                        return;
                                    }
                                }
                            }

                            // The flag is set before DoDownload, so a concurrent call skips this
                            // item, and SetBrowserProgress can match it by URL when the first
                            // update arrives.
                            item.IsWaitingToStartDownload = true;

                            try
                            {
                                DownloadHandler.DoDownload(item.Browser.GetBrowser(), item.Url, item.Action);
                            }
                            catch (Exception e)
                            {
                                // A failed start shows a dialog built from localized resources
                                // with built-in fallbacks, then drops the item from the wait
                                // queue.
                                string title_text = Application.Current.TryFindResource("Dialog_FailedDownload_Title") as string;
                                if (title_text == null) title_text = "Failed to download";
                                string message = Application.Current.TryFindResource("Dialog_FailedDownload_Message") as string ?? "Failed to download:";
                                new FvcDialog(title_text, message + item.Url + "\n" + e.Message).ShowDialog();
                                m_WaitQueue.Remove(item);
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Starts the given item without the room check, but only if the wait queue is not empty.
        /// The item stays queued until its first progress update or a failure removes it.
        /// </summary>
        static public void ForceDownload(WaitingToDownloadItem waiting_item)
        {
            if (m_WaitQueue.Count > 0)
            {
                MainWindow.m_MainWindow.Dispatcher.Invoke(() =>
                {
                    waiting_item.IsWaitingToStartDownload = true;
                    try
                    {
                        DownloadHandler.DoDownload(waiting_item.Browser.GetBrowser(),
                                                   waiting_item.Url, waiting_item.Action);
                    }
                    catch (Exception e)
                    {
                        string title_text = Application.Current.TryFindResource("Dialog_FailedDownload_Title") as string;
                        if (title_text == null) title_text = "Failed to download";
                        string message = Application.Current.TryFindResource("Dialog_FailedDownload_Message") as string ?? "Failed to download:";
                        new FvcDialog(title_text, message + waiting_item.Url + "\n" + e.Message).ShowDialog();

                        lock (m_WaitQueue)
                        {
                            m_WaitQueue.Remove(waiting_item);
                        }
                    }
                });
            }
        }


        /// <summary>
        /// Processes one download update: it finds or creates the active entry, refreshes its
        /// display, and clears it when the download ends or becomes invalid.
        /// </summary>
        void SetBrowserProgress(object obj)
        {
            BrowserProgressArgs args = (BrowserProgressArgs)obj;
            var item = args.item;
            DownloadItemProgress download = null;

            // The main window's lists are bound to the static queues on every update, so they show
            // the queues even before any other binding exists.
            MainWindow.m_MainWindow.download_progress.ItemsSource = m_DownloadQueue;
            MainWindow.m_MainWindow.wait_download_queue.ItemsSource = m_WaitQueue;

            // Find matching download
            lock (m_DownloadQueue)
            {
                foreach (var d in m_DownloadQueue)
                {
                    // An active entry is identified by both the download ID and the browser ID,
                    // since download IDs alone can repeat across browsers.
                    if (item.Id == d.Id && args.BrowserID == d.BrowserID)
                    {
                        download = d;
                        break;
                    }
                }
            }

            // Start download match on empty download
            if (download == null)
            {
                // Find waiting download and remove it
                int wait_index = -1;
                lock (m_WaitQueue)
                {
                    for (int i = 0; i < m_WaitQueue.Count; ++i)
                    {
                        // The first update for a download removes its wait-queue entry. The entry
                        // is matched by URL among started items, so with two identical URLs the
                        // first one goes.
                        if (m_WaitQueue[i].IsWaitingToStartDownload &&
                            m_WaitQueue[i].Url == item.Url)
                        {
                            wait_index = i;
                            break;
                        }
                    }

                    if (wait_index >= 0)
                        m_WaitQueue.RemoveAt(wait_index);
                }

                // A download that is already cancelled or complete at its first update gets no
                // active entry, so download stays null and the code below is skipped.
                if (item.IsCancelled || item.IsComplete)
                {
                    System.Console.WriteLine("Cancelled!");
                }
                else
                {
                    download = new DownloadItemProgress(item.Url);
                    download.Id = item.Id;
                    download.BrowserID = args.BrowserID;
                    download.Browser = args.m_Browser;
                    download.DownloadCallback = args.DownloadCallback;
                    if (string.IsNullOrEmpty(item.FullPath))
                    {
                        download.Indeterminate = true;
                    }
                    else
                    {
                        download.Indeterminate = true;
                    }

                    lock (m_DownloadQueue)
                    {
                        m_DownloadQueue.Add(download);
                    }
                }
            }

            // We might have cleared download
            if (download != null)
            {
                // Before the target path is known, the entry shows an indeterminate bar and a
                // waiting tooltip. Afterwards it shows percentage, path and URL.
                if (string.IsNullOrEmpty(item.FullPath))
                {
                    download.Indeterminate = true;
                    string waiting_to_start_text = Application.Current.TryFindResource("Tooltip_WaitingToStart") as string ?? "Waiting to start...\n{0}";
                    download.ToolTip = string.Format(waiting_to_start_text, item.Url);
                }
                else
                {
                    download.Indeterminate = false;
                    string download_progress_text = Application.Current.TryFindResource("Tooltip_DownloadProgress") as string ?? "( {0}% ) {1}\n{2}";
                    download.ToolTip = string.Format(download_progress_text,
                                                     item.PercentComplete, item.FullPath, item.Url);
                    download.TargetPath = args.item.FullPath;
                }


                bool cleared = false;
                // Progress is copied on every update, even for a download about to be removed.
                download.Progress = item.PercentComplete;

                // Ending a download frees a slot, so the next waiting item is started right away.
                if (item.IsCancelled || item.IsComplete)
                {
                    lock (m_DownloadQueue)
                    {
                        m_DownloadQueue.Remove(download);
                    }
                    cleared = true;
                    TryToDownload();
                }

                // Invalid items are dropped without starting another download.
                if (item.IsValid == false)
                {
                    lock (m_DownloadQueue)
                    {
                        m_DownloadQueue.Remove(download);
                    }
                    cleared = true;
                }

                // Only cleared downloads whose tab is already closed reach here. This is where a
                // browser that CloseTab kept alive for its downloads gets disposed.
                if (cleared &&
                    !MainWindow.m_MainWindow.IsBrowserOpen(download.BrowserID) &&
                    download.Browser != null)
                {
                    // Check if browser in use is the removed one
                    if (IsBrowserUsed(download.BrowserID) == false)
                    {
                        try
                        {
                            download.Browser.Dispose();
                        }
                        catch (System.Exception e)
                        {
                            System.Diagnostics.Trace.WriteLine("Browser dispose failed: " + e.Message);
                        }
                    }
                    // The reference is dropped even when disposal is skipped, so the same browser
                    // is not disposed twice through this entry.
                    download.Browser = null;
                }
            }
        }


        private void OnNewBrowserTab(object sender, RoutedEventArgs e)
        {
            // New tabs open at the configured start address, not at this tab's address.
            string url = MainWindow.m_MainWindow.GetApplicationSettingsRef().StartUrl;
            MainWindow.m_MainWindow.NewBrowserTab(url);
        }



        private void OnSetAsStartPage(object sender, RoutedEventArgs e)
        {
            // Stores the current address (empty when no browser exists) as the start page and
            // persists the settings at once.
            MainWindow.m_MainWindow.GetApplicationSettingsRef().StartUrl = GetBrowserUrl();
            MainWindow.m_MainWindow.SaveToStorage();
        }

        /// <summary>
        /// True if any active or waiting download refers to the browser ID. Both queues are scanned
        /// under their own locks.
        /// </summary>
        static public bool IsBrowserUsed(int browser_id)
        {
            bool result_used = false;
            lock (m_DownloadQueue)
            {
                foreach (var d in m_DownloadQueue)
                {
                    if (d.BrowserID == browser_id)
                    {
                        result_used = true;
                    }
                }
            }

            lock (m_WaitQueue)
            {
                foreach (var d in m_WaitQueue)
                {
                    if (d.BrowserID == browser_id)
                    {
                        result_used = true;
                    }
                }
            }

            return result_used;
        }

        /// <summary>
        /// Detaches the browser from the control and disposes it only if no download still uses it.
        /// Otherwise SetBrowserProgress disposes it when its last download is cleared.
        /// </summary>
        public void CloseTab()
        {
            if (m_Browser == null)
                return;

            // The browser is taken out of the visual tree first, whether or not it is disposed.
            browser_border.Child = null;

            if (IsBrowserUsed(m_BrowserID) == false)
            {
                try
                {
                    m_Browser.Dispose();
                }
                catch (System.Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("Browser dispose failed: " + e.Message);
                }
            }

            // Cleared in both cases, so the handlers on this control stop touching the browser.
            m_Browser = null;

            MainWindow.m_MainWindow.OnBrowserClosed();
        }

        void OnFullscreen(object sender, RoutedEventArgs e)
        {
            if (m_Browser == null)
                return;

            browser_context_menu.IsOpen = false;
            // The context menu is closed before switching, so it does not stay open over the
            // fullscreen view.
            DisplayHandler.GoToFullscreen(m_Browser);
        }

        void OnZoomLess(object sender, RoutedEventArgs e)
        {
            if (m_Browser == null)
                return;

            // A zoom level of 0 means 100 %; the level is the logarithm of the scale in base 1.2,
            // so stepping is done on the scale.
            double scale = Math.Pow(1.2, m_Browser.ZoomLevel);

            // The step is 0.5 at or above 2.0 and 0.1 below it. Nothing changes below 0.2, so the
            // lowest scale reached is about 0.1.
            if (scale >= 2.0)
                scale -= 0.5;
            else if (scale >= 0.2)
                scale -= 0.1;
            // Turns the new scale back into a zoom level. From level 0, the scale 1.0 becomes 0.9,
            // which gives a level of about -0.58.
            m_Browser.ZoomLevel = Math.Log(scale, 1.2);

            // The cast truncates rather than rounds the percentage shown.
            zoom_value.Text = ((int)(100 * scale)).ToString() + " %";
        }

        void OnZoomMore(object sender, RoutedEventArgs e)
        {
            if (m_Browser == null)
                return;

            double scale = Math.Pow(1.2, m_Browser.ZoomLevel);

            // The step is 0.1 below 2.0 and 0.5 up to 5.0, so the highest scale is about 5.0;
            // nothing changes above that.
            if (scale < 2.0)
                scale += 0.1;
            else if (scale < 5.0)
                scale += 0.5;
            // From a scale of 2.0 the step becomes 0.5, giving 2.5, which is stored as a level of
            // about 5.03.
            m_Browser.ZoomLevel = Math.Log(scale, 1.2);

            zoom_value.Text = ((int)(100 * scale)).ToString() + " %";
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The browser is attached only when the control loads. ApplyTemplate then runs so it
            // can start rendering at once.
            if (m_Browser != null)
            {
                browser_border.Child = m_Browser;
                m_Browser.ApplyTemplate();
            }
            else if (browser_border.Child == null)
            {
                // The unavailable panel is built only once, even if the control is loaded again.
                browser_border.Child = BrowserSupport.CreateUnavailablePanel(m_Starturl);
            }
        }

        void OnNewSystemBrowser(object sender, RoutedEventArgs e)
        {
            string url = GetBrowserUrl();
            try
            {
                // The shell opens the address with the system's default handler. Any failure, such
                // as an empty address, is ignored.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true,
                });
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// IDs are shared by all instances, and the two queues are shared by all tabs. Code here
        /// locks each queue while reading or changing it.
        /// </summary>
        private static int m_GlobalNextBrowserID = 0;
        private static ObservableCollection<DownloadItemProgress> m_DownloadQueue = new ObservableCollection<DownloadItemProgress>();
        private static ObservableCollection<WaitingToDownloadItem> m_WaitQueue = new ObservableCollection<WaitingToDownloadItem>();

        /// <summary>
        /// An active download as shown in the main window's progress list. Setters raise
        /// PropertyChanged so the bound list updates.
        /// </summary>
        public class DownloadItemProgress : INotifyPropertyChanged
        {
            private bool m_Paused;
            private int m_Progress;
            private bool m_Indeterminate;
            private string m_ToolTip;
            public IDownloadItemCallback DownloadCallback;

            public DownloadItemProgress(string in_url)
            {
                Url = in_url;
            }

            /// <summary>
            /// The finalizer also takes the entry out of the active queue and disposes the CEF
            /// callback.
            /// </summary>
            ~DownloadItemProgress()
            {
                lock (BrowserControls.m_DownloadQueue)
                {
                    BrowserControls.m_DownloadQueue.Remove(this);
                }

                if (DownloadCallback != null)
                    DownloadCallback.Dispose();

                DownloadCallback = null;
            }

            /// <summary>
            /// Cancels the download in CEF, drops the entry and its registered action, deletes the
            /// partial target file, and then starts the next waiting download.
            /// </summary>
            public void Cancel()
            {
                if (DownloadCallback != null)
                    DownloadCallback.Cancel();

                lock (BrowserControls.m_DownloadQueue)
                {
                    BrowserControls.m_DownloadQueue.Remove(this);
                }

                DownloadHandler.UnRegisterDownloadAction(Url);

                try
                {
                    // Errors from File.Delete are only printed, including the one for a TargetPath
                    // that was never set.
                    File.Delete(TargetPath);
                }
                catch (System.Exception e)
                {
                    Console.WriteLine(e.Message);
                }

                BrowserControls.TryToDownload();
            }

            /// <summary>
            /// Pause and Resume forward to the CEF callback when it exists and keep the Paused flag
            /// for the bound view.
            /// </summary>
            public void Pause()
            {
                if (DownloadCallback != null)
                    DownloadCallback.Pause();

                Paused = true;
            }

            public void Resume()
            {
                if (DownloadCallback != null)
                    DownloadCallback.Resume();

                Paused = false;
            }

            public bool Paused
            {
                get { return m_Paused; }
                set
                {
                    m_Paused = value;
                    OnPropertyChanged("Paused");
                }
            }

            public int Progress
            {
                get { return m_Progress; }
                set
                {
                    m_Progress = value;
                    OnPropertyChanged("Progress");
                }
            }

            public bool Indeterminate
            {
                get
                {
                    // A paused download always reports a determinate bar, whatever the stored flag
                    // holds.
                    if (m_Paused)
                        return false;

                    return m_Indeterminate;
                }
                set
                {
                    m_Indeterminate = value;
                    OnPropertyChanged("Indeterminate");
                }
            }

            public string ToolTip
            {
                get { return m_ToolTip; }
                set
                {
                    m_ToolTip = value;
                    OnPropertyChanged("ToolTip");
                }
            }

            public int Id { get; set; }
            public int BrowserID { get; set; }
            public string Url { get; set; }
            public string TargetPath { get; set; }
            public ChromiumWebBrowser Browser { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// The handler is copied first, so a subscriber removed meanwhile cannot cause a null
            /// call.
            /// </summary>
            private void OnPropertyChanged(string info)
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// A queued download that has not started, shown in the main window's wait list.
        /// IsWaitingToStartDownload marks that TryToDownload or ForceDownload has already asked CEF
        /// to start it.
        /// </summary>
        public class WaitingToDownloadItem : INotifyPropertyChanged
        {
            public ChromiumWebBrowser Browser;
            public int BrowserID;
            public DownloadHandler.ActionData Action;
            private string m_Path;
            private string m_Url;

            /// <summary>
            /// Removing the item from the wait queue is enough to keep it from starting, unless it
            /// has already been started.
            /// </summary>
            public void Cancel()
            {
                lock (BrowserControls.m_WaitQueue)
                {
                    BrowserControls.m_WaitQueue.Remove(this);
                }
            }

            public bool IsWaitingToStartDownload { get; set; }

            public string Path
            {
                get { return m_Path; }
                set
                {
                    m_Path = value;
                    OnPropertyChanged("Path");
                }
            }

            public string Url
            {
                get { return m_Url; }
                set
                {
                    m_Url = value;
                    OnPropertyChanged("Url");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string info)
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(info));
            }
        }
    }

}
