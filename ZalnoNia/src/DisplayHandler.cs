/*
 * Handles Chromium display events for one browser tab. It loads the page's favicon into the tab,
 * and it moves the browser control into a borderless maximized window when the page enters
 * fullscreen. Favicon decoding runs on the UI thread, and the narrowest frame becomes the icon,
 * either at once or when the download finishes. The fullscreen state is static: one window and one
 * remembered parent Border for the whole application. F11, a page exit from fullscreen, or closing
 * the window puts the control back into its Border.
 */
using CefSharp;
using CefSharp.Structs;
using CefSharp.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalnoNia
{
    public class DisplayHandler : IDisplayHandler
    {
        MainWindow.WebBrowserTab m_ParentTab;

        public DisplayHandler(MainWindow.WebBrowserTab browser_tab)
        {
            m_ParentTab = browser_tab;
        }

        /// <summary>
        /// The setter moves the DownloadCompleted subscription from the old decoder to the new one,
        /// so a replaced download no longer changes the icon.
        /// </summary>
        private BitmapDecoder _decoder = null;
        private BitmapDecoder Decoder
        {
            get
            {
                return _decoder;
            }
            set
            {
                if (_decoder != null)
                {
                    _decoder.DownloadCompleted -= decoderDownloadCompleted;
                }

                _decoder = value;

                if (_decoder != null)
                {
                    if (_decoder.Frames != null)
                    {
                        // FirstOrDefault yields null if no frame has loaded yet. The
                        // DownloadCompleted handler then sets the icon later.
                        m_ParentTab.FavIcon = Decoder.Frames.OrderBy(f => f.Width).FirstOrDefault();
                    }
                    _decoder.DownloadCompleted += decoderDownloadCompleted;
                }
            }
        }

        private void decoderDownloadCompleted(object sender, EventArgs e)
        {
            m_ParentTab.FavIcon = Decoder.Frames.OrderBy(f => f.Width).FirstOrDefault();
            // Clearing Decoder unsubscribes this handler once the icon has been taken.
            this.Decoder = null;
        }

        void IDisplayHandler.OnAddressChanged(IWebBrowser browserControl, AddressChangedEventArgs addressChangedArgs)
        {
        }

        public bool OnAutoResize(IWebBrowser chromiumWebBrowser, IBrowser browser, CefSharp.Structs.Size newSize)
        {          
            // Returning false here and in the other handlers leaves Chromium's default handling in
            // place.
            return false;
        }

        public void OnTitleChanged(IWebBrowser browserControl, TitleChangedEventArgs titleChangedArgs)
        {
        }

        void IDisplayHandler.OnLoadingProgressChange(IWebBrowser chromiumWebBrowser, IBrowser browser, double progress)
        {
        }

        bool IDisplayHandler.OnCursorChange(IWebBrowser chromiumWebBrowser, IBrowser browser, IntPtr cursor, CefSharp.Enums.CursorType type, CursorInfo customCursorInfo)
        {
            return false;
        }

        void IDisplayHandler.OnFaviconUrlChange(IWebBrowser browserControl, IBrowser browser, IList<string> urls)
        {
            try
            {
                string url = null;
                if (urls.Count > 0)
                {
                    url = urls[0];
                }
                else
                {
                    string domain = new Uri(browser.MainFrame.Url).GetLeftPart(UriPartial.Authority);
                    url = domain + "/favicon.ico";
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    Decoder = BitmapDecoder.Create(new Uri(url), BitmapCreateOptions.None, BitmapCacheOption.Default);
                });
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Static, so only one browser can be fullscreen at a time.
        /// </summary>
        static Window fullScreenWindow;
        static private void OnFSKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(e.Key == System.Windows.Input.Key.F11)
            {
                RestoreFromFullscreen();
            }
        }
        static System.Windows.Controls.Border m_BrowserOwner;
        static public void GoToFullscreen(ChromiumWebBrowser chromiumWebBrowser)
        {
            // If a fullscreen window already exists, it is brought forward and this browser stays
            // in its tab.
            if(fullScreenWindow != null)
            {
                fullScreenWindow.Activate();
                return;
            }

            // Free chromium from its parent window...
            System.Windows.Controls.Border browserOwner = (System.Windows.Controls.Border)chromiumWebBrowser.Parent;
            {
                // The control must leave its Border before it can become the window's content,
                // because a WPF element can have only one parent. The Border is remembered so the
                // control can be put back.
                browserOwner.Child = null;
                m_BrowserOwner = browserOwner;

                fullScreenWindow = new Window();
                // Closed also covers windows shut by other means, so the browser is still returned
                // to its Border.
                fullScreenWindow.KeyDown += new KeyEventHandler(OnFSKeyDown);
                fullScreenWindow.Closed += new EventHandler(OnFSClosed);

                fullScreenWindow.BorderThickness = new System.Windows.Thickness(0.0);
                fullScreenWindow.WindowStyle = System.Windows.WindowStyle.None;
                fullScreenWindow.WindowState = System.Windows.WindowState.Maximized;

                chromiumWebBrowser.Width = fullScreenWindow.Width;
                chromiumWebBrowser.Height = fullScreenWindow.Height;

                fullScreenWindow.Content = chromiumWebBrowser;
                fullScreenWindow.Show();
                fullScreenWindow.Activate();
            }
        }
        static private void OnFSClosed(object sender, EventArgs e)
        {
            // RestoreFromFullscreen empties Content before it calls Close, so on that path only
            // the field is cleared. A window closed any other way still holds the browser and
            // hands it back.
            if (fullScreenWindow != sender)
                return;
            fullScreenWindow = null;
            Window closedWindow = (Window)sender;
            if (closedWindow.Content != null)
            {
                ChromiumWebBrowser chromiumWebBrowser = (ChromiumWebBrowser)closedWindow.Content;
                closedWindow.Content = null;
                m_BrowserOwner.Child = chromiumWebBrowser;
            }
        }
        static public void RestoreFromFullscreen()
        {
            // Does nothing when no fullscreen window is open.
            if(fullScreenWindow != null && fullScreenWindow.Content != null)
            {
                // Free chromium from its parent window...
                ChromiumWebBrowser chromiumWebBrowser = (ChromiumWebBrowser)fullScreenWindow.Content;
                fullScreenWindow.Content = null;

                // Restore it to the browser owner...
                m_BrowserOwner.Child = chromiumWebBrowser;

                fullScreenWindow.Close();
                fullScreenWindow = null;
            }
        }
        void IDisplayHandler.OnFullscreenModeChange(IWebBrowser browserControl, IBrowser browser, bool fullscreen)
        {
            ChromiumWebBrowser chromiumWebBrowser = (ChromiumWebBrowser)browserControl;

            // Window changes must happen on the UI thread, and this event may be raised on another
            // thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (fullscreen)
                {
                    GoToFullscreen(chromiumWebBrowser);
                }
                else
                {
                    RestoreFromFullscreen();
                }
            });
        }

        bool IDisplayHandler.OnTooltipChanged(IWebBrowser chromiumWebBrowser, ref string text)
        {
            return false;
        }

        void IDisplayHandler.OnStatusMessage(IWebBrowser browserControl, StatusMessageEventArgs statusMessageArgs)
        {
            
        }

        bool IDisplayHandler.OnConsoleMessage(IWebBrowser browserControl, ConsoleMessageEventArgs consoleMessageArgs)
        {
            return false;
        }
    }
}
