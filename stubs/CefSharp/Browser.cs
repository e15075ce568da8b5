// Stand-in for CefSharp's core API (CefSharp.dll, not served by NuGet for net10.0 on these machines):
// the browser, frame and host interfaces the client's handlers are given. There is no Chromium
// here, so nothing implements them and no handler is ever called.
namespace CefSharp
{
    /// <summary>A browser control (in this stand-in, CefSharp.Wpf.ChromiumWebBrowser).</summary>
    public interface IWebBrowser
    {
        string Address { get; }
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
        IFrame FocusedFrame { get; }
        bool CanGoBack { get; }
        bool CanGoForward { get; }
        IBrowserHost GetHost();
        void GoBack();
        void GoForward();
        void StopLoad();
        void Reload(bool ignoreCache = false);
    }

    public interface IBrowserHost
    {
        void Print();
        void Find(string searchText, bool forward, bool matchCase, bool findNext);
        void AddWordToDictionary(string word);
        void ShowDevTools();
        void CloseDevTools();
        void StartDownload(string url);
    }

    public interface IFrame
    {
        string Url { get; }
        void ExecuteJavaScriptAsync(string code);
        void Undo();
        void Redo();
        void Cut();
        void Copy();
        void Paste();
        void SelectAll();
        void ViewSource();
    }

    public interface IPopupFeatures
    {
    }

    public interface IWindowInfo
    {
    }

    public interface IBrowserSettings
    {
    }

    public enum WindowOpenDisposition
    {
        Unknown,
        CurrentTab,
        SingletonTab,
        NewForegroundTab,
        NewBackgroundTab,
        NewPopup,
        NewWindow,
        SaveToDisk,
        OffTheRecord,
        IgnoreAction,
    }
}
