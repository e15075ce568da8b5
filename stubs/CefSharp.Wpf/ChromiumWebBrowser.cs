// Stand-in for CefSharp's WPF browser control (CefSharp.Wpf.ChromiumWebBrowser). There is no
// Chromium here, so it renders nothing: it is an empty ContentControl that keeps its Address,
// Title and ZoomLevel (raising AddressChanged and TitleChanged when they change) and the handlers
// it is given. It never loads a page, so it has no history, no IBrowser, and raises no load events.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl, IWebBrowser, IDisposable
    {
        public ChromiumWebBrowser(HwndSource parentWindowHwndSource, string initialAddress, Size size)
        {
            Width = size.Width;
            Height = size.Height;
            Address = initialAddress;
        }

        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register("Address", typeof(string), typeof(ChromiumWebBrowser),
                new PropertyMetadata(null, (d, e) => ((ChromiumWebBrowser)d).AddressChanged?.Invoke(d, e)));

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(ChromiumWebBrowser),
                new PropertyMetadata(null, (d, e) => ((ChromiumWebBrowser)d).TitleChanged?.Invoke(d, e)));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty ZoomLevelProperty =
            DependencyProperty.Register("ZoomLevel", typeof(double), typeof(ChromiumWebBrowser), new PropertyMetadata(0.0));

        public double ZoomLevel
        {
            get { return (double)GetValue(ZoomLevelProperty); }
            set { SetValue(ZoomLevelProperty, value); }
        }

        public bool CanGoBack
        {
            get { return false; }
        }

        public bool CanGoForward
        {
            get { return false; }
        }

        public event DependencyPropertyChangedEventHandler AddressChanged;
        public event DependencyPropertyChangedEventHandler TitleChanged;
        public event EventHandler<LoadErrorEventArgs> LoadError;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        public IContextMenuHandler MenuHandler { get; set; }
        public IDownloadHandler DownloadHandler { get; set; }
        public ILoadHandler LoadHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IDisplayHandler DisplayHandler { get; set; }

        /// <summary>No page was loaded, so there is no browser.</summary>
        public IBrowser GetBrowser()
        {
            return null;
        }

        public void Back()
        {
        }

        public void Forward()
        {
        }

        public void Reload()
        {
        }

        public void Dispose()
        {
        }
    }
}
