/*
 * Defines a docking theme whose resources come from the Theme.xaml component of another assembly.
 */
using System;

namespace Xceed.Wpf.AvalonDock.Themes
{
    public class SELVIROTheme : Theme
    {
        public override Uri GetResourceUri()
        {
            return new Uri("/Xceed.Wpf.AvalonDock.Themes.SELVIRO;component/Theme.xaml", UriKind.Relative);
        }
    }
}
