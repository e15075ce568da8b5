using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ZalnoNia
{
    /// <summary>
    /// Column-header sort for a list of CVideoFileEntry (GridViewSort passes the column's property
    /// name). Clicking the sorted column again flips the direction. CVideoFileEntry's own
    /// {Property}_Sorter comparers are used where there is one.
    /// </summary>
    public class SortCommand : ICommand
    {
        readonly ListView m_View;
        string m_Property;
        ListSortDirection m_Direction = ListSortDirection.Ascending;

        public SortCommand(ListView view)
        {
            m_View = view;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return parameter is string;
        }

        public void Execute(object parameter)
        {
            string property = (string)parameter;
            m_Direction = (property == m_Property && m_Direction == ListSortDirection.Ascending)
                ? ListSortDirection.Descending : ListSortDirection.Ascending;
            m_Property = property;
            Sort(m_View, m_Property, m_Direction);
        }

        /// <summary>Sorts the view's items by the property in the given direction.</summary>
        public static void Sort(ItemsControl view, string property, ListSortDirection direction)
        {
            if (view.ItemsSource == null || String.IsNullOrEmpty(property))
                return;
            ICollectionView collection_view = CollectionViewSource.GetDefaultView(view.ItemsSource);
            string sorter_name = property + (direction == ListSortDirection.Descending ? "_Sorter_Descending" : "_Sorter");
            Type sorter_type = typeof(CVideoFileEntry).GetNestedType(sorter_name);
            if (collection_view is ListCollectionView list_view && sorter_type != null)
            {
                list_view.CustomSort = (IComparer)Activator.CreateInstance(sorter_type);
                return;
            }
            using (collection_view.DeferRefresh())
            {
                collection_view.SortDescriptions.Clear();
                collection_view.SortDescriptions.Add(new SortDescription(property, direction));
            }
        }
    }

    /// <summary>Column-header sort of the bins view: the sort is kept by the BinsView.</summary>
    public class BinsSortCommand : ICommand
    {
        readonly ListView m_View;
        readonly BinsView m_BinsView;
        string m_Property;
        ListSortDirection m_Direction = ListSortDirection.Ascending;

        public BinsSortCommand(ListView view, BinsView bins_view)
        {
            m_View = view;
            m_BinsView = bins_view;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return parameter is string;
        }

        public void Execute(object parameter)
        {
            string property = (string)parameter;
            m_Direction = (property == m_Property && m_Direction == ListSortDirection.Ascending)
                ? ListSortDirection.Descending : ListSortDirection.Ascending;
            m_Property = property;
            m_BinsView.SetVideoSort(m_Property, m_Direction);
            m_BinsView.SortVideos();
        }
    }

    public partial class BinsView
    {
        /// <summary>Sorts the bin's videos by the stored sort property and direction.</summary>
        public void SortVideos()
        {
            SortCommand.Sort(bins_view, m_BinsCatalogSortProperty, m_BinsCatalogSortDirection);
        }
    }
}
