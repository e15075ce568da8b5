using System.IO;
using System.Windows;

namespace ZalnoNia
{
    /// <summary>
    /// Asks for a new file name. Called with a full path and a title, or with a folder and a file
    /// name; m_Filename is the new file name, empty when cancelled.
    /// </summary>
    public partial class RenameVideoDlg : Window
    {
        public string m_Filename = "";

        public RenameVideoDlg(string path, string title_or_name)
        {
            InitializeComponent();
            string file_name = Path.GetFileName(path);
            if (string.IsNullOrEmpty(file_name))
            {
                // A folder and a file name.
                txt_folder.Text = path;
                file_name = title_or_name;
            }
            else
            {
                txt_folder.Text = Path.GetDirectoryName(path);
                txt_title.Text = title_or_name;
            }
            txt_filename.Text = file_name;
            txt_filename.Focus();
            txt_filename.SelectAll();
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            m_Filename = txt_filename.Text.Trim();
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            m_Filename = "";
            Close();
        }
    }
}
