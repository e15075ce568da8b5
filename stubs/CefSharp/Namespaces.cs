// Stand-in for CefSharp namespaces the client imports but uses nothing from
// (CefSharp.Internals, CefSharp.ResponseFilter, CefSharp.DevTools.CacheStorage): these internal
// classes only make the namespaces exist.
namespace CefSharp.Internals
{
    internal static class NamespaceMarker
    {
    }
}

namespace CefSharp.ResponseFilter
{
    internal static class NamespaceMarker
    {
    }
}

namespace CefSharp.DevTools.CacheStorage
{
    internal static class NamespaceMarker
    {
    }
}
