// Stand-in for the maker's other assemblies, which are not in this repository and whose assembly
// names are not known. The client names them only in `using` lines and calls nothing in them, so
// each namespace holds an internal class that only makes it exist; VCFileInfoService.FileInfoService
// is named by an alias (MainWindow.xaml.cs: using file_info_service = ...) and ZalnoNia.UtilsNetCore
// by `using static` (MainWindow.xaml.cs), so both are empty classes.

// MainWindow.xaml.cs: using GalleryBox;
namespace GalleryBox
{
    internal static class NamespaceMarker
    {
    }
}

// MainWindow.cs: using FileOpDialogs;
namespace FileOpDialogs
{
    internal static class NamespaceMarker
    {
    }
}

// MainWindow.xaml.cs: using DiffFileList;
namespace DiffFileList
{
    internal static class NamespaceMarker
    {
    }
}

// MainWindow.xaml.cs: using StringLabel;
namespace StringLabel
{
    internal static class NamespaceMarker
    {
    }
}

// MainWindow.xaml.cs: using VideoExport;
namespace VideoExport
{
    internal static class NamespaceMarker
    {
    }
}

// Fullscreen.xaml.cs: using SpecialPurposeVideoControls;
namespace SpecialPurposeVideoControls
{
    internal static class NamespaceMarker
    {
    }
}

// Fullscreen.xaml.cs: using VideoPreviewPlayer;
namespace VideoPreviewPlayer
{
    internal static class NamespaceMarker
    {
    }
}

// MainWindow.cs: using SubtitleDownloaderLib;
namespace SubtitleDownloaderLib
{
    internal static class NamespaceMarker
    {
    }
}

// BrowserRequestHandler.cs: using ZalnoNia.PreviewPlayer;
namespace ZalnoNia.PreviewPlayer
{
    internal static class NamespaceMarker
    {
    }
}

// FolderTree.xaml.cs: using ZalnoNia.VideoDatabase;
namespace ZalnoNia.VideoDatabase
{
    internal static class NamespaceMarker
    {
    }
}

// FolderTree.xaml.cs: using ZalnoNia.InternetService;
namespace ZalnoNia.InternetService
{
    internal static class NamespaceMarker
    {
    }
}

// MainWindow.cs: using ZalnoNia.Input;
namespace ZalnoNia.Input
{
    internal static class NamespaceMarker
    {
    }
}

// MainWindow.xaml.cs: using VCFileInfoService; using file_info_service = VCFileInfoService.FileInfoService;
namespace VCFileInfoService
{
    public class FileInfoService
    {
    }
}

// MainWindow.xaml.cs: using static ZalnoNia.UtilsNetCore;
namespace ZalnoNia
{
    public static class UtilsNetCore
    {
    }
}
