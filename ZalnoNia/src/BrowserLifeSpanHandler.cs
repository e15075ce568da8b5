/*
 * Opens every popup that the embedded Chromium browser requests as a new tab in the main window,
 * not as a separate native window. All other lifespan events keep their default behaviour.
 */
using CefSharp;
using System.Windows;

namespace ZalnoNia
{
    public class BrowserLifeSpanHandler : ILifeSpanHandler
    {
        public virtual bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName,
                                          WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo,
                                          IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            // Invoke moves tab creation onto the WPF UI thread, because this callback may arrive
            // on another thread. It blocks until the tab has been opened.
            Application.Current.Dispatcher.Invoke(() =>
            {
                MainWindow.m_MainWindow.NewBrowserTab(targetUrl);
            });

            // No browser object is handed back, because the popup is served by the new tab.
            newBrowser = null;
            noJavascriptAccess = false;

            //We havn't actually created the window yet, return true
            // to end the request here
            return true;
        }
        public virtual void OnBeforeClose(IWebBrowser browser)
        {

        }

        public virtual void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {

        }

        public virtual bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            // Returning false lets the browser carry on with its normal close.
            return false;
        }

        public void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
        }
    }
}
