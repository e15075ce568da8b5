using System;
using System.Windows;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
    /// <summary>Renames a genre in the catalog; m_WasRenamed is set once the catalog has done it.</summary>
    public partial class RenameGenre : Window
    {
        IVideoCatalogService m_VideoCatalog;
        string m_From;
        public bool m_WasRenamed = false;

        public RenameGenre()
        {
            InitializeComponent();
        }

        public void Init(string genre, IVideoCatalogService video_catalog)
        {
            m_From = genre;
            m_VideoCatalog = video_catalog;
            txt_from.Text = genre;
            txt_to.Text = genre;
            txt_to.Focus();
            txt_to.SelectAll();
        }

        private async void OnOK(object sender, RoutedEventArgs e)
        {
            string to = txt_to.Text.Trim();
            if (to != "" && to != m_From && m_VideoCatalog != null)
            {
                try
                {
                    await m_VideoCatalog.RenameGenreAsync(m_From, to);
                    m_WasRenamed = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
