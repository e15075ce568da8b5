/*
 * Shows a prepared list of file moves, creates the target folders and then runs each move against
 * the video catalog in list order. OnMove disables both buttons, calls CreateFolders and then
 * MoveFilesAsync, and closes with true only when every attempted move succeeded and nothing threw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
    /// <summary>
    /// Lists the files dropped on a folder and moves them: the folders to create first, then each
    /// file with its catalog entry (and the auto tag). Moving only the main video files unless
    /// all files are to be moved.
    /// </summary>
    public partial class DropMoveFileDlg : Window
    {
        readonly IVideoCatalogService m_VideoCatalog;
        readonly string m_AutoTag;
        readonly bool m_MoveAllFiles;
        readonly List<CFileMoveOperation> m_Files;
        readonly List<string> m_FoldersToCreate;

        public DropMoveFileDlg(IVideoCatalogService video_catalog, string auto_tag, bool move_all_files,
                               List<CFileMoveOperation> files, List<string> folders_to_create)
        {
            InitializeComponent();
            m_VideoCatalog = video_catalog;
            m_AutoTag = auto_tag;
            m_MoveAllFiles = move_all_files;
            m_Files = files;
            m_FoldersToCreate = folders_to_create;
            file_list.ItemsSource = m_Files;
        }

        public void CreateFolders()
        {
            foreach (string folder in m_FoldersToCreate)
            {
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
            }
        }

        /// <summary>True when every file was moved.</summary>
        public async Task<bool> MoveFilesAsync()
        {
            bool all_moved = true;
            foreach (CFileMoveOperation op in m_Files)
            {
                // Companion files that are left out are not counted as failures, so they cannot
                // turn the result false.
                if (op.IsCompanionFile && !m_MoveAllFiles)
                    continue;
                // Companion files get an empty tag, so only the main video files receive the auto
                // tag.
                if (!await op.MoveFileAsync(m_VideoCatalog, op.VideoID, op.IsCompanionFile ? "" : m_AutoTag))
                    all_moved = false;
                // The list is refreshed after each file so it redraws the operations as their
                // state changes.
                file_list.Items.Refresh();
            }
            return all_moved;
        }

        private async void OnMove(object sender, RoutedEventArgs e)
        {
            move_button.IsEnabled = false;
            cancel_button.IsEnabled = false;
            bool ok = false;
            try
            {
                CreateFolders();
                ok = await MoveFilesAsync();
            }
            catch (Exception ex)
            {
                // Any exception, whether from creating a folder or from a move, is written out,
                // and the dialog still closes with false.
                Console.WriteLine(ex.Message);
            }
            DialogResult = ok;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
