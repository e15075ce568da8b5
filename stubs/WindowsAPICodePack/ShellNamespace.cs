// Stand-in for the Windows API Code Pack's Microsoft.WindowsAPICodePack.Shell namespace: the client
// (Host/ServerConfiguration.cs) only imports it and calls nothing in it, so this internal class
// only makes the namespace exist.
namespace Microsoft.WindowsAPICodePack.Shell
{
    internal static class NamespaceMarker
    {
    }
}
