/*
 * Maps download URLs to what should happen to the file, steers CefSharp's save step and acts when
 * a download finishes. A caller registers an ActionData for a URL and then either queues the
 * download on the tab holding a browser or starts it on that browser's host. OnBeforeDownload
 * looks the URL up to choose a path and whether to show a dialog. OnDownloadUpdated, once the item
 * completes, hands the file to the main window and drops the entry. The URL table and the last
 * save folder are static, so every handler instance shares them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CefSharp;
using CefSharp.Wpf;

namespace ZalnoNia
{
    //*************************************************************
    // browser download handler: url -> registered action, save path, action on completion
    public class DownloadHandler : IDownloadHandler
    {
        /// <summary>
        /// The kind of follow-up for a finished download; ActionNone is also used when a URL has no
        /// entry, and then only the folder is remembered.
        /// </summary>
        public enum url_action
        {
            ActionNone,
            ActionVideoThumbnail,
            ActionActorPortrait,
            ActionVideo,
        }

        /// <summary>
        /// What to do with one url: url/desc go with an added video or portrait (page url), the file
        /// goes to save_path, or into save_folder. shift_down saves without a dialog, ctrl_down closes
        /// the tab once the download is queued.
        /// </summary>
        public class ActionData
        {
            public url_action action;
            public string url;
            public string desc;
            public string save_folder;
            public string save_path;
            public bool shift_down;
            public bool ctrl_down;
        }

        /// <summary>
        /// Keyed by the exact download URL; registering the same URL again replaces the earlier
        /// entry. Every access locks the dictionary because registration and CEF's download
        /// callbacks both read or write it.
        /// </summary>
        private static Dictionary<string, ActionData> m_Actions = new Dictionary<string, ActionData>();
        /// <summary>
        /// Holds a folder with a trailing separator, set by each completed download that is not a
        /// thumbnail or portrait. While it is empty, a download with no folder of its own keeps the
        /// suggested file name and shows the dialog.
        /// </summary>
        private static string m_SaveFolder = "";
        private int m_BrowserID;

        public event EventHandler<BrowserProgressArgs> OnBeforeDownloadFired;
        public event EventHandler<BrowserProgressArgs> OnDownloadUpdatedFired;

        public DownloadHandler(int browser_id)
        {
            m_BrowserID = browser_id;
        }

        public static string GetSaveFolder() { return m_SaveFolder; }
        public static void SetSaveFolder(string folder) { m_SaveFolder = folder; }

        public static void RegisterDownloadAction(IBrowser browser, string url, url_action action)
        {
            // This short form leaves save_path and save_folder null, so apart from thumbnails and
            // portraits the file falls back to the last save folder.
            RegisterDownloadAction(browser, url, new ActionData { action = action, url = "", desc = "" });
        }

        /// <summary>
        /// Keeps the action for url and queues the download on the tab that holds browser.
        /// </summary>
        public static void RegisterDownloadAction(IBrowser browser, string url, ActionData action)
        {
            // The entry is stored before the download is queued so that OnBeforeDownload can
            // already find it.
            lock (m_Actions)
                m_Actions[url] = action;

            // Invoke runs synchronously on the UI thread, which owns the tab collection, so the
            // caller waits until the tab search ends.
            MainWindow.m_MainWindow.Dispatcher.Invoke(() =>
            {
                foreach (var item in MainWindow.m_MainWindow.browser_tabs.Items)
                {
                    var tab = item as MainWindow.WebBrowserTab;
                    // Only the first tab whose browser matches gets the download; if no tab
                    // matches, the action stays registered but nothing is queued.
                    if (tab == null || tab.Browser == null || tab.Browser.GetBrowserControl() == null || !tab.IsBrowser(browser))
                        continue;

                    tab.Browser.EnqueueDownload(url, action);
                    if (action.ctrl_down)
                        MainWindow.m_MainWindow.CloseBrowserTab();
                    return;
                }
            });
        }

        public static void UnRegisterDownloadAction(string url)
        {
            lock (m_Actions)
                m_Actions.Remove(url);
        }

        static ActionData GetDownloadAction(string url)
        {
            ActionData action;
            lock (m_Actions)
                m_Actions.TryGetValue(url, out action);
            return action;
        }

        /// <summary>
        /// Unlike RegisterDownloadAction, this starts the download straight on the given browser's
        /// host without looking for its tab.
        /// </summary>
        public static void DoDownload(IBrowser browser, string url, ActionData action)
        {
            lock (m_Actions)
                m_Actions[url] = action;

            browser.GetHost().StartDownload(url);
        }

        public bool OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            OnBeforeDownloadFired?.Invoke(this, MakeArgs(chromiumWebBrowser, downloadItem, null));

            // Images for a thumbnail or portrait go to the temp folder; other files to save_path,
            // or save_folder (else the last folder used), with a dialog unless shift was down.
            ActionData action = GetDownloadAction(downloadItem.Url);
            // Example: for ActionVideo with save_path and save_folder null and a remembered folder
            // C:\dl\, the suggested name a.mp4 becomes C:\dl\a.mp4, and the dialog shows unless
            // shift was held. With no entry at all, the bare suggested name and a dialog are used.
            string path = downloadItem.SuggestedFileName;
            bool show_dialog = true;
            if (action != null)
            {
                if (action.action == url_action.ActionVideoThumbnail || action.action == url_action.ActionActorPortrait)
                {
                    path = Path.Combine(Path.GetTempPath(), downloadItem.SuggestedFileName);
                    show_dialog = false;
                }
                else if (action.save_path != null)
                {
                    path = action.save_path;
                    show_dialog = false;
                }
                else
                {
                    string folder = action.save_folder ?? GetSaveFolder();
                    if (!String.IsNullOrEmpty(folder))
                    {
                        path = Path.Combine(folder, downloadItem.SuggestedFileName);
                        show_dialog = !action.shift_down;
                    }
                }
            }

            // The callback is disposed right after Continue, so it is used only once.
            if (!callback.IsDisposed)
            {
                using (callback)
                    callback.Continue(path, show_dialog);
            }
            return true;
        }

        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
            OnDownloadUpdatedFired?.Invoke(this, MakeArgs(chromiumWebBrowser, downloadItem, callback));

            // A cancelled item's entry is dropped here, and since the item is not complete the
            // method then returns.
            if (downloadItem.IsCancelled)
                UnRegisterDownloadAction(downloadItem.Url);
            if (!downloadItem.IsComplete)
                return;

            // The action is read before it is removed, so the switch still sees it, while a later
            // download of the same URL starts with no entry.
            ActionData action = GetDownloadAction(downloadItem.Url);
            UnRegisterDownloadAction(downloadItem.Url);
            string path = downloadItem.FullPath;
            var main = MainWindow.m_MainWindow;
            switch (action != null ? action.action : url_action.ActionNone)
            {
                case url_action.ActionVideoThumbnail:
                    main.Dispatcher.InvokeAsync(() => main.SetImageAsVideoThumbnail(path));
                    break;
                case url_action.ActionActorPortrait:
                    // The file bytes are read inside the lambda, on the UI thread, and action.url
                    // is passed on as the portrait's page url.
                    main.Dispatcher.InvokeAsync(() => main.ShowActorDialog(-1, File.ReadAllBytes(path), "", "", action.url));
                    break;
                case url_action.ActionVideo:
                    SetSaveFolder(Path.GetDirectoryName(path) + Path.DirectorySeparatorChar);
                    main.Service_AddVideoFile(path, Path.GetFileNameWithoutExtension(path), action.url, action.desc, false);
                    break;
                default:
                    // The folder the file went to is offered next time ("Save link: folder").
                    SetSaveFolder(Path.GetDirectoryName(path) + Path.DirectorySeparatorChar);
                    break;
            }
        }

        /// <summary>
        /// The before-download event gets a null callback, while update events carry the item
        /// callback.
        /// </summary>
        BrowserProgressArgs MakeArgs(IWebBrowser chromiumWebBrowser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
            return new BrowserProgressArgs
            {
                BrowserID = m_BrowserID,
                m_Browser = chromiumWebBrowser as ChromiumWebBrowser,
                item = downloadItem,
                DownloadCallback = callback,
            };
        }
    }
}
