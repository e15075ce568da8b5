// Stand-in for ShellBrowser's ShellListView: a WinForms list of the files and folders of the folder
// the connected controls show (name, size, date). AddItem lets the client leave items out.
// Double-clicking a folder goes into it, a file opens with its program. Delete and F2 (or the
// context menu, when ShowContextMenu is set) raise BeforeShellCommand and then, unless stopped,
// send the selected items to the recycle bin or start renaming the item. A drop raises
// BeforeShellDrop and, unless stopped, moves the dropped files into the folder dropped on.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;

namespace Jam.Shell
{
    public class ShellListView : ListView, IShellControl
    {
        ShellControlConnector m_Connector;
        string m_Folder;
        bool m_ShowContextMenu = true;
        ViewState m_ViewState = ViewState.Details;

        public ShellListView()
        {
            View = View.Details;
            FullRowSelect = true;
            HideSelection = false;
            Columns.Add("Name", 260);
            Columns.Add("Size", 90, HorizontalAlignment.Right);
            Columns.Add("Date modified", 140);

            var menu = new ContextMenuStrip();
            menu.Items.Add("Delete", null, (s, e) => RunCommand(ShellCommand.Delete));
            menu.Items.Add("Rename", null, (s, e) => RunCommand(ShellCommand.Rename));
            ContextMenuStrip = menu;
        }

        public event EventHandler<AddItemEventArgs> AddItem;
        public event EventHandler<BeforeShellCommandEventArgs> BeforeShellCommand;
        public event EventHandler<BeforeShellDropEventArgs> BeforeShellDrop;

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

        public bool ShowContextMenu
        {
            get { return m_ShowContextMenu; }
            set
            {
                m_ShowContextMenu = value;
                ContextMenuStrip.Enabled = value;
            }
        }

        public ViewState ViewState
        {
            get { return m_ViewState; }
            set
            {
                m_ViewState = value;
                switch (value)
                {
                    case ViewState.Details: View = View.Details; break;
                    case ViewState.SmallIcon: View = View.SmallIcon; break;
                    case ViewState.List: View = View.List; break;
                    case ViewState.Tile: View = View.Tile; break;
                    default: View = View.LargeIcon; break;
                }
            }
        }

        /// <summary>Kept for the settings; the items show no thumbnails.</summary>
        public int ThumbnailSize { get; set; }

        public new List<ShellListItem> SelectedItems
        {
            get
            {
                var items = new List<ShellListItem>();
                foreach (ListViewItem item in base.SelectedItems)
                    items.Add((ShellListItem)item);
                return items;
            }
        }

        /// <summary>The names of the selected items, in the order of SelectedItems.</summary>
        public List<string> SelectedFiles
        {
            get
            {
                var names = new List<string>();
                foreach (ShellListItem item in SelectedItems)
                    names.Add(item.Text);
                return names;
            }
        }

        /// <summary>Reads the folder again.</summary>
        public new void Refresh()
        {
            Fill();
        }

        public void FullRefresh()
        {
            Fill();
        }

        /// <summary>Goes to the parent of the folder shown.</summary>
        public void GoUp()
        {
            string parent = string.IsNullOrEmpty(m_Folder) ? null : Path.GetDirectoryName(m_Folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            if (!string.IsNullOrEmpty(parent))
                GoTo(parent);
        }

        void GoTo(string folder)
        {
            ShowFolder(folder);
            m_Connector?.Navigate(folder, this);
        }

        void IShellControl.ShowFolder(string path)
        {
            ShowFolder(path);
        }

        void ShowFolder(string path)
        {
            m_Folder = path;
            Fill();
        }

        void Fill()
        {
            BeginUpdate();
            try
            {
                Items.Clear();
                if (string.IsNullOrEmpty(m_Folder) || !Directory.Exists(m_Folder))
                    return;
                var folder = new DirectoryInfo(m_Folder);
                foreach (DirectoryInfo dir in folder.EnumerateDirectories())
                    Add(new ShellItem(dir.FullName, true), string.Empty, dir.LastWriteTime);
                foreach (FileInfo file in folder.EnumerateFiles())
                    Add(new ShellItem(file.FullName, false), (file.Length + 1023) / 1024 + " KB", file.LastWriteTime);
            }
            catch (Exception)
            {
                // An unreadable folder (no access, drive not ready) shows what was read so far.
            }
            finally
            {
                EndUpdate();
            }
        }

        void Add(ShellItem shellItem, string size, DateTime modified)
        {
            var args = new AddItemEventArgs(shellItem);
            AddItem?.Invoke(this, args);
            if (!args.CanAdd)
                return;
            var item = new ShellListItem(shellItem);
            item.SubItems.Add(size);
            item.SubItems.Add(modified.ToString("g"));
            Items.Add(item);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (!(GetItemAt(e.X, e.Y) is ShellListItem item))
                return;
            if (item.IsFolder)
                GoTo(item.FullPath);
            else
                Process.Start(new ProcessStartInfo(item.FullPath) { UseShellExecute = true });
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Delete)
                RunCommand(ShellCommand.Delete);
            else if (e.KeyCode == Keys.F2)
                RunCommand(ShellCommand.Rename);
        }

        void RunCommand(string verb)
        {
            List<ShellListItem> selected = SelectedItems;
            if (selected.Count == 0)
                return;
            var args = new BeforeShellCommandEventArgs(verb);
            BeforeShellCommand?.Invoke(this, args);
            if (args.Cancel || !args.ExecuteShellCommand)
                return;

            if (verb == ShellCommand.Delete)
            {
                foreach (ShellListItem item in selected)
                {
                    if (item.IsFolder)
                        FileSystem.DeleteDirectory(item.FullPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                    else
                        FileSystem.DeleteFile(item.FullPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                }
                Fill();
            }
            else if (verb == ShellCommand.Rename)
            {
                LabelEdit = true;
                selected[0].BeginEdit();
            }
        }

        protected override void OnAfterLabelEdit(LabelEditEventArgs e)
        {
            base.OnAfterLabelEdit(e);
            LabelEdit = false;
            if (e.CancelEdit || string.IsNullOrEmpty(e.Label) || !(Items[e.Item] is ShellListItem item))
                return;
            string target = Path.Combine(Path.GetDirectoryName(item.FullPath), e.Label);
            if (item.IsFolder)
                Directory.Move(item.FullPath, target);
            else
                File.Move(item.FullPath, target);
            // The list is read again once the edit has ended, so the row carries its new path.
            BeginInvoke(new Action(Fill));
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            System.Drawing.Point point = PointToClient(new System.Drawing.Point(e.X, e.Y));
            ListViewItem hit = GetItemAt(point.X, point.Y);
            ShellItem target = hit is ShellListItem item && item.IsFolder ? new ShellItem(item.FullPath, true) : null;
            var args = new BeforeShellDropEventArgs(e.Data, target);
            BeforeShellDrop?.Invoke(this, args);
            if (args.ExecuteShellDrop)
            {
                ShellDrop.MoveInto(e.Data, target?.FullPath ?? m_Folder);
                Fill();
            }
        }
    }
}
