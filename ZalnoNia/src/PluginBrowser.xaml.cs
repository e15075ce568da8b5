/*
 * Lists the loaded extensions and lets the user install one from a zip archive, uninstall the
 * selected one, open its help or edit its settings. Installing extracts every archive entry under
 * the plugins folder named in the application settings. Each target path is checked by
 * GetPathInsideFolder before anything is written. After extraction the main window reloads
 * extensions and Init rebuilds the list. Per-row buttons find their Extension through
 * GetExtension, which walks up the visual tree to the enclosing ListBoxItem. Failures are written
 * to a console, and install and uninstall failures are also shown in a dialog.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using VideoPlayer;
using Microsoft.Win32;

namespace ZalnoNia
{
	/// <summary>
	/// Interaction logic for PluginBrowser.xaml
	/// </summary>
	public partial class PluginBrowser : System.Windows.Controls.UserControl
	{
        private ObservableCollection<Extension> m_Collection;
            /// <summary>
            /// Known-folder ID passed by reference to SHGetKnownFolderPath in OnInstall; the folder
            /// it resolves to becomes the open dialog's starting directory.
            /// </summary>
            private static Guid FolderDownloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");

            /// <summary>
            /// Shell call that returns a known folder's path as a COM-allocated string in ppszPath,
            /// which the caller must release with Marshal.FreeCoTaskMem.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Auto)]
            private static extern int SHGetKnownFolderPath(
                ref Guid rfid, int dwFlags, IntPtr hToken, out IntPtr ppszPath);

        public PluginBrowser()
		{
			this.InitializeComponent();
                m_Collection = new ObservableCollection<Extension>();
                plugin_list_view.ItemsSource = m_Collection;
        }
            /// <summary>
            /// Builds a new collection from Extensions.GetLoadedExtensions and binds it. The source
            /// is cleared first so the list view drops its old rows before the new collection is
            /// attached.
            /// </summary>
            public void Init( Extensions all_extensions )
            {
                plugin_list_view.ItemsSource = null;
                m_Collection = new ObservableCollection<Extension>();
                plugin_list_view.ItemsSource = m_Collection;
                foreach (Extension extension in Extensions.GetLoadedExtensions())
                {
                    m_Collection.Add( extension );
                }
                InvalidateVisual();
            }
        private void plugin_view_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
            private void OnInstall(object sender, RoutedEventArgs e)
            {
                IntPtr pPath;
                // The buffer belongs to the caller, so it is freed right after PtrToStringAuto has
                // copied the text into a managed string.
                SHGetKnownFolderPath(ref FolderDownloads, 0, IntPtr.Zero, out pPath);
                String path = Marshal.PtrToStringAuto(pPath);
                Marshal.FreeCoTaskMem(pPath);

                OpenFileDialog dlg = new OpenFileDialog();

                dlg.Multiselect = false;
                dlg.InitialDirectory = path;
                dlg.FileName = "plugin";
                dlg.DefaultExt = ".zip";
                dlg.Filter = "zip file (.zip)|*.zip|All files (.*)|*.*";
                // Errors raised while showing the dialog are only logged here; InstallPlugin
                // reports its own failures.
                try
                {
                    if (dlg.ShowDialog( MainWindow.m_MainWindow ) == true)
                    {
                        InstallPlugin( dlg.FileName );
                    }
                }
                catch ( Exception err )
                {
                    Console.WriteLine( err.Message );
                }
            }

            /// <summary>
            /// Extracts the whole archive into the plugins folder, overwriting existing files, then
            /// reloads extensions and rebuilds the list. An exception, including a rejected entry
            /// path, stops extraction at that entry, so files written before it stay on disk. The
            /// error is then logged and shown in a dialog.
            /// </summary>
            private void InstallPlugin( string zipPath )
            {
                string plugins_path = MainWindow.m_MainWindow.GetApplicationSettings().m_PluginsFolder;
                try
                {
                    using ( ZipArchive myZip = System.IO.Compression.ZipFile.OpenRead(zipPath) )
                    {
                        foreach ( ZipArchiveEntry entry in myZip.Entries )
                        {
                            // An entry containing a slash sits in a subfolder, so the part before
                            // the last slash is created first and ExtractToFile has a directory to
                            // write into. For example "myplugin/lib/a.dll" creates myplugin/lib
                            // under the plugins folder.
                            if ( entry.FullName.Contains( "/" ) )
                            {
                                //need to create folder
                                int last = entry.FullName.LastIndexOf( "/" );
                                string entry_path = entry.FullName.Substring( 0, last );
                                string folder_path = GetPathInsideFolder( plugins_path, entry_path );
                                if ( System.IO.Directory.Exists( folder_path ) == false )
                                {
                                    System.IO.Directory.CreateDirectory( folder_path );
                                }
                            }
                            // Directory entries have an empty Name, so only file entries are
                            // extracted.
                            if ( entry.Name.Length > 0 )
                            {
                                // Zip entry names use forward slashes, which are turned into
                                // backslashes before being combined with the plugins folder.
                                string file_path = entry.FullName.Replace( '/', '\\' );
                                string fullpath = GetPathInsideFolder( plugins_path, file_path );

                                entry.ExtractToFile( fullpath, true );
                            }
                        }
                    }
                    // The reload runs only after every entry is written, and Init then rebuilds
                    // the list from the freshly loaded set.
                    MainWindow.m_MainWindow.LoadExtensions();
                    Init( null );
                }
                catch ( Exception err )
                {
                    MainWindow.m_MainWindow.WriteToConsole( err.Message );
                    new FvcDialog( Application.Current.TryFindResource("Dialog_FailedInstall_Title") as string ?? "Failed to install", err.Message ).ShowDialog();
                }
            }

            /// <summary>
            /// Resolves relativePath against baseFolder, or against the current directory when
            /// baseFolder is null or empty, and returns the full path. It throws IOException unless
            /// the result is the root itself or lies below it. With root C:\P, "a\b.dll" gives
            /// C:\P\a\b.dll, while "..\x.dll" resolves to C:\x.dll and is rejected.
            /// </summary>
            private static string GetPathInsideFolder( string baseFolder, string relativePath )
            {
                string root = System.IO.Path.GetFullPath( string.IsNullOrEmpty( baseFolder ) ? "." : baseFolder );
                string full = System.IO.Path.GetFullPath( System.IO.Path.Combine( root, relativePath ) );
                // Without the trailing separator, a sibling such as C:\PluginsOld would pass the
                // prefix test against C:\Plugins.
                string rootWithSeparator = System.IO.Path.EndsInDirectorySeparator( root ) ? root : root + System.IO.Path.DirectorySeparatorChar;
                // The case-insensitive comparison matches Windows paths. Trimming trailing
                // separators lets a path equal to the root itself pass.
                if ( !full.StartsWith( rootWithSeparator, StringComparison.OrdinalIgnoreCase ) &&
                     !string.Equals( System.IO.Path.TrimEndingDirectorySeparator( full ), System.IO.Path.TrimEndingDirectorySeparator( root ), StringComparison.OrdinalIgnoreCase ) )
                {
                    throw new IOException( "Archive entry '" + relativePath + "' lies outside the plugins folder." );
                }
                return full;
            }
            /// <summary>
            /// Deletes the selected extension's work folder recursively and removes it from the
            /// list. Extensions are reloaded afterwards even when the deletion failed.
            /// </summary>
            private void OnUninstall(object sender, RoutedEventArgs e)
            {
                if ( plugin_list_view.SelectedItem != null )
                {
                    Extension item = (Extension)plugin_list_view.SelectedItem;
                    if ( item != null )
                    {
                        try
                        {
                            System.IO.Directory.Delete( item.WorkFolder, true );
                            m_Collection.Remove( item );
                        }
                        catch ( Exception err )
                        {
                            MainWindow.m_MainWindow.WriteToConsole( err.Message );
                            new FvcDialog( Application.Current.TryFindResource("Dialog_FailedUninstall_Title") as string ?? "Failed to uninstall", err.Message ).ShowDialog();
                        }
                    }

                    MainWindow.m_MainWindow.LoadExtensions();
                }
            }

            /// <summary>
            /// Maps an element inside a list row, such as a clicked button, to the Extension bound
            /// to that row by climbing parents until a ListBoxItem is found. Returns null when no
            /// row is found or the lookup throws.
            /// </summary>
            private Extension GetExtension( DependencyObject dep )
            {
                while ( (dep != null) && !(dep is ListBoxItem) )
                {
                    dep = VisualTreeHelper.GetParent( dep );
                }

                if ( dep == null )
                    return null;

                try
                {
                    ListBoxItem lbi = dep as ListBoxItem;
                    return (Extension)(ItemsControl.ItemsControlFromItemContainer( lbi ) as ListBox).ItemContainerGenerator.ItemFromContainer( lbi );
                }
                catch ( Exception err )
                {
                    Console.WriteLine( "Failed to find item:" + err.Message );
                }

                return null;
            }
            /// <summary>
            /// Shows the clicked row's help URL in the main window with localized title and header,
            /// falling back to English text when the resources are missing, then closes the file
            /// screen. Rows without help do nothing.
            /// </summary>
            private void OnHelp(object sender, RoutedEventArgs e)
            {
                Extension item = GetExtension((System.Windows.DependencyObject)e.OriginalSource);
                try
                {
                    if ( item != null && !string.IsNullOrEmpty(item.Help) )
                    {
                        string title = Application.Current.TryFindResource("HelpTab_Help") as string ?? "Help";
                        string header = Application.Current.TryFindResource("HelpTab_PluginHelp") as string ?? "Plugin help";
                        MainWindow.m_MainWindow.ShowHelpUrl( item.Help, title, header );
                        MainWindow.m_MainWindow.CloseFileScreen();
                    }
                }
                catch ( Exception err )
                {
                    Console.WriteLine( "Failed to find item:" + err.Message );
                }
            }
        /// <summary>
        /// Edits the row's settings in a modal dialog owned by the main window. The result is
        /// stored and saved only when the dialog was confirmed with OK.
        /// </summary>
        private void OnSettings(object sender, RoutedEventArgs e)
        {
            Extension item = GetExtension((System.Windows.DependencyObject)e.OriginalSource);
            try
            {
                if ( item != null && item.Settings != null )
                {
                    PluginSettingsDlg dlg = new PluginSettingsDlg(item.Settings);
                    dlg.Owner = MainWindow.m_MainWindow;
                    dlg.ShowDialog();
                    if ( dlg.WasOK)
                    {
                        item.Settings = dlg.GetSettings();
                        item.SaveSettings();
                    }
                }
            }
            catch ( Exception err )
            {
                Console.WriteLine( "Failed to find item:" + err.Message );
            }

        }
        /// <summary>
        /// UseShellExecute lets Process.Start hand the address to the shell, which opens it in the
        /// default browser.
        /// </summary>
        private void OnDownload(object sender, RoutedEventArgs e)
        {
            string site = "https://plugin-library.example/plugins/";
            ProcessStartInfo sInfo = new ProcessStartInfo(site);
            sInfo.UseShellExecute = true;

            Process.Start(sInfo);
        }
    }

}
