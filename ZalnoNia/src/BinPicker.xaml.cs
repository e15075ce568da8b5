/*
 * A modal bin chooser: InitTree fetches every bin from the catalog service and rebuilds the tree.
 * Add and remove call the service and then rebuild the tree again, so the tree always mirrors the
 * catalog. OK and Cancel store the result in m_SelectedBinID, which the caller reads through
 * GetSelectedBinID after the window closes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
    /// <summary>
    /// Shows the catalog's bins as a tree; bins can be added under the selected one or removed.
    /// GetSelectedBinID gives the bin picked, -1 when none was or the dialog was cancelled.
    /// </summary>
    public partial class BinPicker : Window
    {
        IVideoCatalogService m_VideoCatalog;
        int m_SelectedBinID = -1;

        public BinPicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before add or remove can act, because it stores the service they use. It clears
        /// the tree first, so calling it again after a change rebuilds the tree rather than
        /// duplicating it.
        /// </summary>
        public async Task InitTree(IVideoCatalogService video_catalog)
        {
            m_VideoCatalog = video_catalog;
            bin_tree.Items.Clear();
            Bin[] bins = await m_VideoCatalog.GetAllBinsAsync();
            // With no bins returned, the tree stays empty.
            if (bins == null)
                return;

            // Two passes: every item exists before any parent link is made, so bins may arrive in
            // any order.
            Dictionary<int, TreeViewItem> items = new Dictionary<int, TreeViewItem>();
            foreach (Bin bin in bins)
                items[bin.BinID] = new TreeViewItem { Header = bin.Label, Tag = bin, IsExpanded = true };
            // A bin whose parent is not in the catalog is shown at the top level.
            foreach (Bin bin in bins)
            {
                // A bin listed as its own parent is treated as a root, which avoids adding an item
                // to itself.
                if (bin.ParentID != bin.BinID && items.TryGetValue(bin.ParentID, out TreeViewItem parent))
                    parent.Items.Add(items[bin.BinID]);
                else
                    bin_tree.Items.Add(items[bin.BinID]);
            }
        }

        public int GetSelectedBinID()
        {
            return m_SelectedBinID;
        }

        Bin SelectedBin()
        {
            return (bin_tree.SelectedItem as TreeViewItem)?.Tag as Bin;
        }

        private async void OnAddBin(object sender, RoutedEventArgs e)
        {
            string label = new_bin_name.Text.Trim();
            // A blank name or an uninitialised dialog makes the button do nothing.
            if (label == "" || m_VideoCatalog == null)
                return;
            Bin parent = SelectedBin();
            // With nothing selected the new bin is created with parent -1, at the top level.
            await m_VideoCatalog.CreateBinAsync(label, parent != null ? parent.BinID : -1, 0, null);
            new_bin_name.Text = "";
            await InitTree(m_VideoCatalog);
        }

        private async void OnRemoveBin(object sender, RoutedEventArgs e)
        {
            Bin bin = SelectedBin();
            if (bin == null || m_VideoCatalog == null)
                return;
            await m_VideoCatalog.RemoveBinAsync(bin.BinID);
            await InitTree(m_VideoCatalog);
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            Bin bin = SelectedBin();
            // OK with nothing selected gives -1, the same result as Cancel.
            m_SelectedBinID = bin != null ? bin.BinID : -1;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            m_SelectedBinID = -1;
            Close();
        }
    }
}
