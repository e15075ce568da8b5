using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZalnoNia
{
    /// <summary>
    /// List view of the bins pane whose multi-selection survives a plain click on one of the
    /// selected rows, so the whole selection can be dragged. The click selects just that row only
    /// when the button comes up without a drag.
    /// </summary>
    public class PersistentMultiSelectListBox : ListView
    {
        object m_PendingSingleSelect;

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            m_PendingSingleSelect = null;
            var container = ItemsControl.ContainerFromElement(this, e.OriginalSource as DependencyObject) as ListViewItem;
            if (container != null && container.IsSelected && SelectedItems.Count > 1 && Keyboard.Modifiers == ModifierKeys.None)
            {
                m_PendingSingleSelect = ItemContainerGenerator.ItemFromContainer(container);
                e.Handled = true;
                return;
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (m_PendingSingleSelect != null)
            {
                SelectedItems.Clear();
                SelectedItem = m_PendingSingleSelect;
                m_PendingSingleSelect = null;
            }
            base.OnPreviewMouseLeftButtonUp(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            // A drag has started: keep the selection as it is.
            if (e.LeftButton == MouseButtonState.Pressed)
                m_PendingSingleSelect = null;
            base.OnPreviewMouseMove(e);
        }

        /// <summary>
        /// Brings item into view and scrolls so that it sits in the middle of the list.
        /// </summary>
        public void ScrollToCenterOfView(object item)
        {
            if (item == null)
                return;
            ScrollIntoView(item);
            UpdateLayout();
            var container = ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            ScrollViewer viewer = FindScrollViewer(this);
            if (container == null || viewer == null)
                return;
            Point top = container.TranslatePoint(new Point(0, 0), viewer);
            double offset = viewer.VerticalOffset;
            // With item scrolling (virtualised panels) offsets count items, not pixels.
            if (ScrollViewer.GetCanContentScroll(this))
                offset += Items.IndexOf(item) - viewer.VerticalOffset - viewer.ViewportHeight / 2;
            else
                offset += top.Y - (viewer.ViewportHeight - container.ActualHeight) / 2;
            viewer.ScrollToVerticalOffset(offset);
        }

        static ScrollViewer FindScrollViewer(DependencyObject root)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                if (child is ScrollViewer sv)
                    return sv;
                ScrollViewer found = FindScrollViewer(child);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
