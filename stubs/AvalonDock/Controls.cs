// Stand-in for AvalonDock's controls (AvalonDock.Controls): TabControlEx, the tab control a pane is
// shown with, and LayoutFloatingWindowControl, the window of a floated pane (never created here,
// since panes are not floated).
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock.Controls
{
    public class TabControlEx : TabControl
    {
    }

    public abstract class LayoutFloatingWindowControl : Window
    {
    }
}
