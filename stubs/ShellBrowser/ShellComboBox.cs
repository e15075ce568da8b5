// Stand-in for ShellBrowser's ShellComboBox: an editable WinForms combo box holding a folder path,
// listing the drives. Picking a drive or typing a path and pressing Enter goes to that folder.
using System.IO;
using System.Windows.Forms;

namespace Jam.Shell
{
    public class ShellComboBox : ComboBox, IShellControl
    {
        ShellControlConnector m_Connector;

        public ShellComboBox()
        {
            DropDownStyle = ComboBoxStyle.DropDown;
        }

        public ShellControlConnector ShellControlConnector
        {
            get { return m_Connector; }
            set
            {
                m_Connector?.Remove(this);
                m_Connector = value;
                m_Connector?.Add(this);
            }
        }

        public string SelectedPath
        {
            get { return Text; }
            set
            {
                ShowFolder(value);
                m_Connector?.Navigate(value, this);
            }
        }

        /// <summary>Lists the drives again.</summary>
        public void FullRefresh()
        {
            string text = Text;
            Items.Clear();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
                Items.Add(drive.RootDirectory.FullName);
            Text = text;
        }

        void IShellControl.ShowFolder(string path)
        {
            ShowFolder(path);
        }

        void ShowFolder(string path)
        {
            Text = path ?? string.Empty;
        }

        protected override void OnSelectionChangeCommitted(System.EventArgs e)
        {
            base.OnSelectionChangeCommitted(e);
            if (SelectedItem is string path)
                SelectedPath = path;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter && Directory.Exists(Text))
            {
                SelectedPath = Text;
                e.Handled = true;
            }
        }
    }
}
