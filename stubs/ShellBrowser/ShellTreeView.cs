// Stand-in for ShellBrowser's ShellTreeView: a WinForms tree of the file system's folders (drives at
// the top, subfolders read when a node is expanded). Selecting a folder shows it in the connected
// controls; a drop on a folder raises BeforeShellDrop and, unless stopped, moves the dropped files
// into that folder.
using System;
using System.IO;
using System.Windows.Forms;

namespace Jam.Shell
{
    public class ShellTreeView : TreeView, IShellControl
    {
        ShellControlConnector m_Connector;
        bool m_Showing;

        public ShellTreeView()
        {
            HideSelection = false;
        }

        public event EventHandler<BeforeShellDropEventArgs> BeforeShellDrop;

        /// <summary>Only file system folders are shown in any case.</summary>
        public bool FileSystemOnly { get; set; }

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
            get { return SelectedNode?.Tag as string ?? m_PendingPath; }
            set
            {
                ShowFolder(value);
                m_Connector?.Navigate(value, this);
            }
        }

        string m_PendingPath;

        /// <summary>Reads the drives and folders again and selects the folder shown before.</summary>
        public void FullRefresh()
        {
            string path = SelectedPath;
            m_Showing = true;
            try
            {
                Nodes.Clear();
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                    Nodes.Add(MakeNode(drive.RootDirectory.FullName, drive.RootDirectory.FullName));
            }
            finally
            {
                m_Showing = false;
            }
            if (!string.IsNullOrEmpty(path))
                ShowFolder(path);
        }

        void IShellControl.ShowFolder(string path)
        {
            ShowFolder(path);
        }

        void ShowFolder(string path)
        {
            m_PendingPath = path;
            if (string.IsNullOrEmpty(path))
                return;
            if (Nodes.Count == 0)
                FullRefresh();

            m_Showing = true;
            try
            {
                TreeNodeCollection level = Nodes;
                TreeNode found = null;
                string target = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                bool searching = true;
                while (searching)
                {
                    searching = false;
                    foreach (TreeNode node in level)
                    {
                        string nodePath = ((string)node.Tag).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                        if (string.Equals(nodePath, target, StringComparison.OrdinalIgnoreCase))
                        {
                            found = node;
                            break;
                        }
                        if (target.StartsWith(nodePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) ||
                            (nodePath.Length == 0 && target.Length > 0))
                        {
                            found = node;
                            node.Expand();
                            level = node.Nodes;
                            searching = true;
                            break;
                        }
                    }
                }
                if (found != null)
                {
                    SelectedNode = found;
                    found.EnsureVisible();
                }
            }
            finally
            {
                m_Showing = false;
            }
        }

        static TreeNode MakeNode(string text, string path)
        {
            var node = new TreeNode(text) { Tag = path };
            // A placeholder child gives the node its expander until its folders are read.
            node.Nodes.Add(new TreeNode());
            return node;
        }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            base.OnBeforeExpand(e);
            TreeNode node = e.Node;
            if (node.Nodes.Count == 1 && node.Nodes[0].Tag == null)
            {
                node.Nodes.Clear();
                try
                {
                    foreach (string folder in Directory.GetDirectories((string)node.Tag))
                        node.Nodes.Add(MakeNode(Path.GetFileName(folder), folder));
                }
                catch (Exception)
                {
                    // An unreadable folder (no access, drive not ready) shows as empty.
                }
            }
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            if (!m_Showing && e.Node?.Tag is string path)
            {
                m_PendingPath = path;
                m_Connector?.Navigate(path, this);
            }
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            TreeNode node = GetNodeAt(PointToClient(new System.Drawing.Point(e.X, e.Y)));
            var target = node?.Tag is string path ? new ShellItem(path, true) : null;
            var args = new BeforeShellDropEventArgs(e.Data, target);
            BeforeShellDrop?.Invoke(this, args);
            if (args.ExecuteShellDrop)
                ShellDrop.MoveInto(e.Data, target?.FullPath ?? SelectedPath);
        }
    }

    /// <summary>The controls' own drop: the dropped files and folders are moved into the target folder.</summary>
    internal static class ShellDrop
    {
        public static void MoveInto(IDataObject data, string folder)
        {
            if (string.IsNullOrEmpty(folder) || !(data.GetData(DataFormats.FileDrop) is string[] paths))
                return;
            foreach (string source in paths)
            {
                string target = Path.Combine(folder, Path.GetFileName(source));
                if (string.Equals(source, target, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (Directory.Exists(source))
                    Directory.Move(source, target);
                else if (File.Exists(source))
                    File.Move(source, target);
            }
        }
    }
}
