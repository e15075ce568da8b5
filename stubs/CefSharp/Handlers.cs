// Stand-in for CefSharp's handler interfaces and their event arguments, with the members the
// client's handlers implement and read.
using System;
using System.Collections.Generic;

namespace CefSharp
{
    public interface ILifeSpanHandler
    {
        bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName,
                           WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo,
                           IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser);
        void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser);
        bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser);
        void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser);
    }

    public interface IDisplayHandler
    {
        void OnAddressChanged(IWebBrowser chromiumWebBrowser, AddressChangedEventArgs addressChangedArgs);
        bool OnAutoResize(IWebBrowser chromiumWebBrowser, IBrowser browser, Structs.Size newSize);
        void OnTitleChanged(IWebBrowser chromiumWebBrowser, TitleChangedEventArgs titleChangedArgs);
        void OnFaviconUrlChange(IWebBrowser chromiumWebBrowser, IBrowser browser, IList<string> urls);
        void OnFullscreenModeChange(IWebBrowser chromiumWebBrowser, IBrowser browser, bool fullscreen);
        void OnLoadingProgressChange(IWebBrowser chromiumWebBrowser, IBrowser browser, double progress);
        bool OnTooltipChanged(IWebBrowser chromiumWebBrowser, ref string text);
        void OnStatusMessage(IWebBrowser chromiumWebBrowser, StatusMessageEventArgs statusMessageArgs);
        bool OnConsoleMessage(IWebBrowser chromiumWebBrowser, ConsoleMessageEventArgs consoleMessageArgs);
        bool OnCursorChange(IWebBrowser chromiumWebBrowser, IBrowser browser, IntPtr cursor, Enums.CursorType type, Structs.CursorInfo customCursorInfo);
    }

    public interface ILoadHandler
    {
        void OnFrameLoadStart(IWebBrowser chromiumWebBrowser, FrameLoadStartEventArgs frameLoadStartArgs);
        void OnFrameLoadEnd(IWebBrowser chromiumWebBrowser, FrameLoadEndEventArgs frameLoadEndArgs);
        void OnLoadError(IWebBrowser chromiumWebBrowser, LoadErrorEventArgs loadErrorArgs);
        void OnLoadingStateChange(IWebBrowser chromiumWebBrowser, LoadingStateChangedEventArgs loadingStateChangedArgs);
    }

    /// <summary>
    /// Declares no members in this stub, unlike CefSharp's IRequestHandler, whose callbacks
    /// (OnBeforeBrowse, GetAuthCredentials, GetResourceRequestHandler and others) the browser
    /// calls.
    /// </summary>
    public interface IRequestHandler
    {
    }

    /// <summary>
    /// Empty here, while CefSharp's IResourceRequestHandler declares OnBeforeResourceLoad and the
    /// other per-request callbacks.
    /// </summary>
    public interface IResourceRequestHandler
    {
    }

    public interface IDownloadHandler
    {
        bool OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
        void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
    }

    public interface IBeforeDownloadCallback : IDisposable
    {
        bool IsDisposed { get; }
        void Continue(string downloadPath, bool showDialog);
    }

    public interface IDownloadItemCallback : IDisposable
    {
        bool IsDisposed { get; }
        void Cancel();
        void Pause();
        void Resume();
    }

    public class DownloadItem
    {
        public int Id { get; set; }
        public bool IsValid { get; set; }
        public bool IsComplete { get; set; }
        public bool IsCancelled { get; set; }
        public int PercentComplete { get; set; }
        public string Url { get; set; }
        public string SuggestedFileName { get; set; }
        public string FullPath { get; set; }
    }

    public interface IAuthCallback : IDisposable
    {
        void Continue(string username, string password);
    }

    /// <summary>
    /// Empty in this stub, unlike CefSharp's IRequestCallback, which has Continue and Cancel.
    /// </summary>
    public interface IRequestCallback : IDisposable
    {
    }

    public interface IRequest
    {
        TransitionType TransitionType { get; }
        System.Collections.Specialized.NameValueCollection Headers { get; set; }
    }

    public enum TransitionType
    {
        LinkClicked = 0,
        Explicit = 1,
        AutoSubFrame = 3,
        ManualSubFrame = 4,
        FormSubmit = 7,
        Reload = 8,
    }

    public enum CefReturnValue
    {
        Cancel = 0,
        Continue = 1,
        ContinueAsync = 2,
    }

    public class AddressChangedEventArgs : EventArgs
    {
        public AddressChangedEventArgs(IBrowser browser, string address)
        {
            Browser = browser;
            Address = address;
        }

        public IBrowser Browser { get; }
        public string Address { get; }
    }

    public class TitleChangedEventArgs : EventArgs
    {
        public TitleChangedEventArgs(IBrowser browser, string title)
        {
            Browser = browser;
            Title = title;
        }

        public IBrowser Browser { get; }
        public string Title { get; }
    }

    public class StatusMessageEventArgs : EventArgs
    {
        public StatusMessageEventArgs(IBrowser browser, string value)
        {
            Browser = browser;
            Value = value;
        }

        public IBrowser Browser { get; }
        public string Value { get; }
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public ConsoleMessageEventArgs(IBrowser browser, string message, string source, int line)
        {
            Browser = browser;
            Message = message;
            Source = source;
            Line = line;
        }

        public IBrowser Browser { get; }
        public string Message { get; }
        public string Source { get; }
        public int Line { get; }
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public FrameLoadStartEventArgs(IBrowser browser, IFrame frame)
        {
            Browser = browser;
            Frame = frame;
        }

        public IBrowser Browser { get; }
        public IFrame Frame { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IBrowser browser, IFrame frame, int httpStatusCode)
        {
            Browser = browser;
            Frame = frame;
            HttpStatusCode = httpStatusCode;
        }

        public IBrowser Browser { get; }
        public IFrame Frame { get; }
        public int HttpStatusCode { get; }
    }

    /// <summary>
    /// Has no ErrorCode, unlike CefSharp's LoadErrorEventArgs, which carries a CefErrorCode along
    /// with the error text and failed URL.
    /// </summary>
    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(IBrowser browser, IFrame frame, string errorText, string failedUrl)
        {
            Browser = browser;
            Frame = frame;
            ErrorText = errorText;
            FailedUrl = failedUrl;
        }

        public IBrowser Browser { get; }
        public IFrame Frame { get; }
        public string ErrorText { get; }
        public string FailedUrl { get; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(IBrowser browser, bool canGoBack, bool canGoForward, bool isLoading)
        {
            Browser = browser;
            CanGoBack = canGoBack;
            CanGoForward = canGoForward;
            IsLoading = isLoading;
        }

        public IBrowser Browser { get; }
        public bool CanGoBack { get; }
        public bool CanGoForward { get; }
        public bool IsLoading { get; }
    }
}

namespace CefSharp.Structs
{
    public struct Size
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    /// <summary>
    /// Empty in this stub, while CefSharp's CursorInfo carries the custom cursor's bitmap buffer,
    /// hotspot, scale factor and size.
    /// </summary>
    public struct CursorInfo
    {
    }
}

namespace CefSharp.Enums
{
    public enum CursorType
    {
        Pointer = 0,
        Cross,
        Hand,
        IBeam,
        Wait,
        Help,
        /// <summary>
        /// Custom is 6 here, but CefSharp's CursorType lists many more kinds (resize, move, drag
        /// and others) before Custom, so its number there is larger.
        /// </summary>
        Custom,
    }
}
