// Stand-in for the Windows API Code Pack's CommonOpenFileDialog (Microsoft.WindowsAPICodePack.Shell,
// not served by NuGet for net10.0): hands on to WPF's Microsoft.Win32.OpenFolderDialog when
// IsFolderPicker is set, else to Microsoft.Win32.OpenFileDialog.
using System.Windows;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
    }

    public class CommonOpenFileDialog
    {
        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public bool RestoreDirectory { get; set; }
        public bool AddToMostRecentlyUsedList { get; set; } = true;
        /// <summary>
        /// AllowNonFileSystemItems and ShowPlacesList are stored but passed to neither WPF dialog,
        /// so here they change nothing.
        /// </summary>
        public bool AllowNonFileSystemItems { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool Multiselect { get; set; }
        public bool ShowPlacesList { get; set; } = true;
        /// <summary>
        /// Before a successful ShowDialog this reads null, where the Code Pack's dialog throws
        /// InvalidOperationException; with Multiselect only one name comes back.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            return ShowDialog(null);
        }

        public CommonFileDialogResult ShowDialog(Window ownerWindow)
        {
            bool? ok;
            if (IsFolderPicker)
            {
                var dialog = new OpenFolderDialog
                {
                    Title = Title,
                    Multiselect = Multiselect,
                    AddToRecent = AddToMostRecentlyUsedList,
                    ValidateNames = EnsureValidNames,
                };
                ok = ownerWindow != null ? dialog.ShowDialog(ownerWindow) : dialog.ShowDialog();
                if (ok == true)
                    FileName = dialog.FolderName;
            }
            else
            {
                var dialog = new OpenFileDialog
                {
                    Title = Title,
                    Multiselect = Multiselect,
                    AddToRecent = AddToMostRecentlyUsedList,
                    ValidateNames = EnsureValidNames,
                    CheckFileExists = EnsureFileExists,
                    CheckPathExists = EnsurePathExists,
                    RestoreDirectory = RestoreDirectory,
                    ReadOnlyChecked = EnsureReadOnly,
                };
                ok = ownerWindow != null ? dialog.ShowDialog(ownerWindow) : dialog.ShowDialog();
                if (ok == true)
                    FileName = dialog.FileName;
            }
            return ok == true ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }
    }
}
