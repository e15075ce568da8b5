// Stand-in for CefSharp's context-menu API: the handler interface the client implements, the menu
// model it fills and reads, the parameters it reads and the command ids it uses. The ids of CEF's
// own commands follow CEF's numbering; the client's own ids start at 26510.
namespace CefSharp
{
    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public interface IContextMenuParams
    {
        string SourceUrl { get; }
        string SelectionText { get; }
        string LinkUrl { get; }
        string PageUrl { get; }
        string MisspelledWord { get; }
        bool HasImageContents { get; }
    }

    public interface IMenuModel
    {
        int Count { get; }
        bool Clear();
        bool AddItem(CefMenuCommand commandId, string label);
        bool AddSeparator();
        bool SetEnabledAt(int index, bool enabled);
        string GetLabelAt(int index);
        CefMenuCommand GetCommandIdAt(int index);
        bool IsEnabledAt(int index);
    }

    public interface IRunContextMenuCallback : System.IDisposable
    {
        bool IsDisposed { get; }
        void Cancel();
    }

    public enum CefMenuCommand
    {
        NotFound = -1,
        Back = 100,
        Forward = 101,
        Reload = 102,
        ReloadNoCache = 103,
        StopLoad = 104,
        Undo = 110,
        Redo = 111,
        Cut = 112,
        Copy = 113,
        Paste = 114,
        Delete = 115,
        SelectAll = 116,
        Find = 130,
        Print = 131,
        ViewSource = 132,
        AddToDictionary = 206,
        ShowDevTools = 26501,
        CloseDevTools = 26502,
    }

    [System.Flags]
    public enum CefEventFlags
    {
        None = 0,
    }
}
