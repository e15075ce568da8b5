// Stand-in for ShellBrowser's other namespaces: the client (MainWindow.xaml.cs) imports ShellBrowser,
// ShellBrowser.Core and ShellBrowser.Web but uses nothing from them, so these internal classes
// only make the namespaces exist.
namespace ShellBrowser
{
    internal static class NamespaceMarker
    {
    }
}

namespace ShellBrowser.Core
{
    internal static class NamespaceMarker
    {
    }
}

namespace ShellBrowser.Web
{
    internal static class NamespaceMarker
    {
    }
}
