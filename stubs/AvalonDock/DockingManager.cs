// Stand-in for AvalonDock's DockingManager: lays out its LayoutRoot as nested grids (one cell per
// panel child, with splitters between them) and shows each pane as tabs of its visible contents
// (anchorable panes with the tabs below). Hidden contents and empty panes take no room. Panes are
// not dragged, docked elsewhere or floated here, so FloatingWindows is always empty. The layout is
// built again, once, after any change to the model.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Threading;
using AvalonDock.Controls;
using AvalonDock.Layout;

namespace AvalonDock
{
    [ContentProperty("Layout")]
    public class DockingManager : ContentControl
    {
        readonly List<TabItem> m_Tabs = new List<TabItem>();
        bool m_LayoutQueued;
        bool m_Building;
        LayoutContent m_ActiveContent;

        public DockingManager()
        {
            Loaded += (s, e) => RequestLayout();
        }

        /// <summary>
        /// The layout defaults to null in this stub, so a manager whose layout is never set shows
        /// nothing, unlike AvalonDock, whose DockingManager creates a default layout of its own.
        /// </summary>
        public static readonly DependencyProperty LayoutProperty =
            DependencyProperty.Register("Layout", typeof(LayoutRoot), typeof(DockingManager), new PropertyMetadata(null, OnLayoutRootChanged));

        public LayoutRoot Layout
        {
            get { return (LayoutRoot)GetValue(LayoutProperty); }
            set { SetValue(LayoutProperty, value); }
        }

        /// <summary>Panes are never floated here, so there are no floating windows.</summary>
        public IEnumerable<LayoutFloatingWindowControl> FloatingWindows
        {
            get { return Array.Empty<LayoutFloatingWindowControl>(); }
        }

        internal LayoutContent ActiveLayoutContent
        {
            get { return m_ActiveContent; }
            set
            {
                m_ActiveContent = value;
                RequestLayout();
            }
        }

        static void OnLayoutRootChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var manager = (DockingManager)d;
            if (e.OldValue is LayoutRoot oldRoot)
                oldRoot.Manager = null;
            if (e.NewValue is LayoutRoot newRoot)
                newRoot.Manager = manager;
            manager.RequestLayout();
        }

        internal void RequestLayout()
        {
            if (m_LayoutQueued || m_Building)
                return;
            m_LayoutQueued = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(BuildLayout));
        }

        void BuildLayout()
        {
            m_LayoutQueued = false;
            m_Building = true;
            try
            {
                // Each content element may have one parent only, so the old tabs let go of theirs first.
                foreach (TabItem tab in m_Tabs)
                    tab.Content = null;
                m_Tabs.Clear();
                Content = Layout?.RootPanel != null ? Build(Layout.RootPanel) : null;
            }
            finally
            {
                m_Building = false;
            }

            if (m_ActiveContent?.Content is UIElement active)
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => active.Focus()));
        }

        UIElement Build(ILayoutPanelElement element)
        {
            if (element is LayoutPositionableGroup group)
                return BuildGroup(group);
            if (element is LayoutPane pane)
                return BuildPane(pane);
            return null;
        }

        UIElement BuildGroup(LayoutPositionableGroup group)
        {
            var cells = new List<(UIElement View, GridLength Size)>();
            foreach (ILayoutPanelElement child in group.Children)
            {
                UIElement view = Build(child);
                if (view != null)
                    cells.Add((view, SizeOf(child, group.Orientation)));
            }
            if (cells.Count == 0)
                return null;
            if (cells.Count == 1)
                return cells[0].View;

            bool horizontal = group.Orientation == Orientation.Horizontal;
            var grid = new Grid();
            for (int i = 0; i < cells.Count; i++)
            {
                if (i > 0)
                {
                    var splitter = new GridSplitter
                    {
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        ResizeBehavior = GridResizeBehavior.PreviousAndNext,
                    };
                    AddCell(grid, splitter, new GridLength(5), horizontal);
                }
                AddCell(grid, cells[i].View, cells[i].Size, horizontal);
            }
            return grid;
        }

        static void AddCell(Grid grid, UIElement view, GridLength size, bool horizontal)
        {
            if (horizontal)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = size });
                Grid.SetColumn(view, grid.ColumnDefinitions.Count - 1);
            }
            else
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = size });
                Grid.SetRow(view, grid.RowDefinitions.Count - 1);
            }
            grid.Children.Add(view);
        }

        static GridLength SizeOf(ILayoutPanelElement element, Orientation orientation)
        {
            bool horizontal = orientation == Orientation.Horizontal;
            if (element is LayoutPane pane)
                return horizontal ? pane.DockWidth : pane.DockHeight;
            if (element is LayoutPositionableGroup group)
                return horizontal ? group.DockWidth : group.DockHeight;
            return new GridLength(1, GridUnitType.Star);
        }

        UIElement BuildPane(LayoutPane pane)
        {
            var shown = new List<LayoutContent>();
            foreach (LayoutContent content in pane.Children)
            {
                if (content.IsShown)
                    shown.Add(content);
            }
            if (shown.Count == 0)
                return null;

            var tabs = new TabControlEx
            {
                MinWidth = pane.DockMinWidth,
                MinHeight = pane.DockMinHeight,
                TabStripPlacement = pane is LayoutAnchorablePane ? Dock.Bottom : Dock.Top,
            };
            TabItem selected = null;
            foreach (LayoutContent content in shown)
            {
                var tab = new TabItem { Tag = content };
                tab.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("Title") { Source = content });
                tab.SetBinding(ToolTipProperty, new Binding("ToolTip") { Source = content });
                tab.Content = content.Content;
                tabs.Items.Add(tab);
                m_Tabs.Add(tab);
                if (content.IsSelected && selected == null)
                    selected = tab;
            }
            tabs.SelectedItem = selected ?? tabs.Items[0];
            ((LayoutContent)((TabItem)tabs.SelectedItem).Tag).SelectFromView();
            tabs.SelectionChanged += (s, e) =>
            {
                if (e.OriginalSource == tabs && tabs.SelectedItem is TabItem tab && tab.Tag is LayoutContent content)
                    content.SelectFromView();
            };
            return tabs;
        }
    }
}
