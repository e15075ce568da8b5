// Stand-in for SubtitlesParser (not served by NuGet). The client imports SubtitlesParser.Classes and
// SubtitlesParser.Classes.Parsers (VideoDetails.xaml.cs, binsview.cs) but calls no parser or type
// from them (its SubtitleItem is its own class), so these internal classes only make the two
// namespaces exist.
namespace SubtitlesParser.Classes
{
    internal static class NamespaceMarker
    {
    }
}

namespace SubtitlesParser.Classes.Parsers
{
    internal static class NamespaceMarker
    {
    }
}
