// Stand-in for JAM Software's ShellBrowser .NET (Jam.Shell, not served by NuGet): the items and event
// arguments its shell controls hand to the client.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Jam.Shell
{
    /// <summary>The shell verbs the list raises BeforeShellCommand for.</summary>
    public static class ShellCommand
    {
        public const string Delete = "delete";
        public const string Rename = "rename";
    }

    /// <summary>How the list shows its items; the numbers are what the client stores in its settings.</summary>
    public enum ViewState
    {
        LargeIcon = 0,
        Details = 1,
        SmallIcon = 2,
        List = 3,
        Tile = 4,
        Thumbnails = 5,
    }

    /// <summary>A file or folder of the file system.</summary>
    public class ShellItem
    {
        public ShellItem(string fullPath, bool isFolder)
        {
            FullPath = fullPath;
            IsFolder = isFolder;
        }

        public string FullPath { get; }
        public bool IsFolder { get; }
    }

    /// <summary>A row of the ShellListView.</summary>
    public class ShellListItem : ListViewItem
    {
        public ShellListItem(ShellItem item)
            : base(System.IO.Path.GetFileName(item.FullPath))
        {
            FullPath = item.FullPath;
            IsFolder = item.IsFolder;
        }

        public string FullPath { get; }
        public bool IsFolder { get; }
    }

    /// <summary>Raised for each item before the list shows it; CanAdd = false leaves it out.</summary>
    public class AddItemEventArgs : EventArgs
    {
        public AddItemEventArgs(ShellItem item)
        {
            Item = item;
        }

        public ShellItem Item { get; }
        public bool CanAdd { get; set; } = true;
    }

    /// <summary>
    /// Raised before the list runs a shell verb on its selected items. Cancel or
    /// ExecuteShellCommand = false stops the list from running it.
    /// </summary>
    public class BeforeShellCommandEventArgs : CancelEventArgs
    {
        public BeforeShellCommandEventArgs(string verb)
        {
            Verb = verb;
        }

        public string Verb { get; }
        public bool ExecuteShellCommand { get; set; } = true;
    }

    /// <summary>
    /// Raised when something is dropped on a shell control. Target is the folder dropped on, or
    /// null for the folder the control shows. ExecuteShellDrop = false stops the control's own drop
    /// (moving the dropped files into the target folder).
    /// </summary>
    public class BeforeShellDropEventArgs : EventArgs
    {
        public BeforeShellDropEventArgs(IDataObject dataObject, ShellItem target)
        {
            DataObject = dataObject;
            Target = target;
        }

        public IDataObject DataObject { get; }
        public ShellItem Target { get; }
        public bool ExecuteShellDrop { get; set; } = true;
    }

    /// <summary>Raised before a control changes the folder it shows.</summary>
    public class PathChangeCancelEventArgs : CancelEventArgs
    {
        public PathChangeCancelEventArgs(string newPath)
        {
            NewPath = newPath;
        }

        public string NewPath { get; }
    }
}
