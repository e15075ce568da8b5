// Stand-in for Josh Smith's ListViewDragDropManager<T> (WPF.JoshSmith, not served by NuGet): lets the
// user reorder a ListView by dragging its items. The ListView's ItemsSource must be an
// ObservableCollection<T>; an item dropped on another row of the same list moves to that row.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPF.JoshSmith.ServiceProviders.UI
{
    /// <summary>
    /// Unlike the WPF.JoshSmith manager, this one has no drag adorner following the mouse and no
    /// ProcessDrop event, so a drop always moves the item inside the collection.
    /// </summary>
    public class ListViewDragDropManager<ItemType> where ItemType : class
    {
        readonly ListView m_ListView;
        Point m_DragStart;
        ItemType m_DragItem;

        public ListViewDragDropManager(ListView listView)
        {
            m_ListView = listView;
            m_ListView.AllowDrop = true;
            m_ListView.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            m_ListView.PreviewMouseMove += OnPreviewMouseMove;
            m_ListView.DragOver += OnDragOver;
            m_ListView.Drop += OnDrop;
        }

        public ListView ListView
        {
            get { return m_ListView; }
        }

        void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_DragStart = e.GetPosition(m_ListView);
            m_DragItem = ItemAt(e.OriginalSource as DependencyObject, out _);
        }

        void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (m_DragItem == null || e.LeftButton != MouseButtonState.Pressed)
                return;

            Vector moved = e.GetPosition(m_ListView) - m_DragStart;
            if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            ItemType item = m_DragItem;
            m_DragItem = null;
            DragDrop.DoDragDrop(m_ListView, new DataObject(typeof(ItemType), item), DragDropEffects.Move);
        }

        void OnDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ItemType)))
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
        }

        void OnDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(ItemType)))
                return;

            var items = m_ListView.ItemsSource as ObservableCollection<ItemType>;
            var dropped = e.Data.GetData(typeof(ItemType)) as ItemType;
            if (items == null || dropped == null)
                return;

            int oldIndex = items.IndexOf(dropped);
            // An item that is not already in this list is ignored here, whereas the library's
            // manager inserts items dragged in from elsewhere.
            if (oldIndex < 0)
                return;

            ItemAt(e.OriginalSource as DependencyObject, out int newIndex);
            if (newIndex < 0)
                newIndex = items.Count - 1;
            if (newIndex != oldIndex)
                items.Move(oldIndex, newIndex);

            m_ListView.SelectedItem = dropped;
            e.Effects = DragDropEffects.Move;
            e.Handled = true;
        }

        ItemType ItemAt(DependencyObject element, out int index)
        {
            index = -1;
            if (element == null)
                return null;
            var container = ItemsControl.ContainerFromElement(m_ListView, element) as ListViewItem;
            if (container == null)
                return null;
            index = m_ListView.ItemContainerGenerator.IndexFromContainer(container);
            return m_ListView.ItemContainerGenerator.ItemFromContainer(container) as ItemType;
        }
    }
}
