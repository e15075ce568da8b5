// Stand-in for Dirkster's AvalonDock (not served by NuGet): its XAML namespace URI maps to the
// stand-in's namespaces, so a layout written for AvalonDock's xmlns loads.
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://github.com/Dirkster99/AvalonDock", "AvalonDock")]
[assembly: XmlnsDefinition("https://github.com/Dirkster99/AvalonDock", "AvalonDock.Layout")]
[assembly: XmlnsDefinition("https://github.com/Dirkster99/AvalonDock", "AvalonDock.Controls")]
[assembly: XmlnsPrefix("https://github.com/Dirkster99/AvalonDock", "avalonDock")]
