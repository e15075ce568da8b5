// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit, not served by NuGet): the toolkit's
// XAML namespace URI maps to this assembly's control namespace, and the control templates come
// from Themes/Generic.xaml.
using System.Windows;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/toolkit", "xctk")]
