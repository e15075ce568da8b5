// Stand-in for Wpf.Util's GridViewSort (not served by NuGet): attached properties that sort a
// ListView with a GridView when a column header is clicked. The sort key is the column's
// GridViewSort.PropertyName, else the path of its DisplayMemberBinding. With a Command set, the
// command gets the key and does the sort; with AutoSort, the list's view is sorted by that
// property, ascending first and reversed on the next click of the same column.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Wpf.Util
{
    public static class GridViewSort
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(GridViewSort),
                new UIPropertyMetadata(null, OnSortSourceChanged));

        public static ICommand GetCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandProperty, value);
        }

        public static readonly DependencyProperty AutoSortProperty =
            DependencyProperty.RegisterAttached("AutoSort", typeof(bool), typeof(GridViewSort),
                new UIPropertyMetadata(false, OnSortSourceChanged));

        public static bool GetAutoSort(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoSortProperty);
        }

        public static void SetAutoSort(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoSortProperty, value);
        }

        public static readonly DependencyProperty PropertyNameProperty =
            DependencyProperty.RegisterAttached("PropertyName", typeof(string), typeof(GridViewSort),
                new UIPropertyMetadata(null));

        public static string GetPropertyName(DependencyObject obj)
        {
            return (string)obj.GetValue(PropertyNameProperty);
        }

        public static void SetPropertyName(DependencyObject obj, string value)
        {
            obj.SetValue(PropertyNameProperty, value);
        }

        static void OnSortSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is ItemsControl list)
            {
                // Removing first keeps one handler however often the properties are set.
                list.RemoveHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(OnColumnHeaderClick));
                if (GetCommand(list) != null || GetAutoSort(list))
                    list.AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(OnColumnHeaderClick));
            }
        }

        static void OnColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            var list = sender as ItemsControl;
            var header = e.OriginalSource as GridViewColumnHeader;
            if (list == null || header == null || header.Column == null)
                return;

            string propertyName = GetPropertyName(header.Column);
            if (string.IsNullOrEmpty(propertyName))
                propertyName = (header.Column.DisplayMemberBinding as Binding)?.Path?.Path;
            if (string.IsNullOrEmpty(propertyName))
                return;

            ICommand command = GetCommand(list);
            if (command != null)
            {
                if (command.CanExecute(propertyName))
                    command.Execute(propertyName);
            }
            else if (GetAutoSort(list))
            {
                ApplySort(list.Items, propertyName);
            }
        }

        static void ApplySort(ICollectionView view, string propertyName)
        {
            ListSortDirection direction = ListSortDirection.Ascending;
            if (view.SortDescriptions.Count > 0)
            {
                SortDescription current = view.SortDescriptions[0];
                if (current.PropertyName == propertyName && current.Direction == ListSortDirection.Ascending)
                    direction = ListSortDirection.Descending;
                view.SortDescriptions.Clear();
            }
            view.SortDescriptions.Add(new SortDescription(propertyName, direction));
        }
    }
}
