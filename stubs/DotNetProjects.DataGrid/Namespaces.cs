// Stand-in for DotNetProjects' WPF DataGrid toolkit (not served by NuGet). The client only names the
// namespace in an alias (MainWindow.xaml.cs: using DTS = DotNetProjects.Wpf.DataGrid.ToolKit) and
// uses nothing through it, so this internal class only makes the namespace exist.
namespace DotNetProjects.Wpf.DataGrid.ToolKit
{
    internal static class NamespaceMarker
    {
    }
}
