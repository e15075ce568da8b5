using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.IO;
using System.Resources;
using System.Threading.Tasks;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
    class FileUtilities
    {
        /// <summary>
        /// Flag values passed to PathMatchSpecExW; Multiple and DontStripSpaces can be combined
        /// with a bitwise OR.
        /// </summary>
        [Flags]
        public enum MatchPatternFlags : uint
        {
            Normal = 0,
            Multiple = 0x00000001,
            DontStripSpaces = 0x00010000
        }

        /// <summary>
        /// Shlwapi wildcard matching of a file name against a spec such as "*.mp4". The Win32
        /// function returns an HRESULT-style int rather than a bool.
        /// </summary>
        [DllImport("Shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int PathMatchSpecExW([MarshalAs(UnmanagedType.LPWStr)] string file, [MarshalAs(UnmanagedType.LPWStr)] string spec, MatchPatternFlags flags);

        #region Properties and SendTo Menu
        /// <summary>
        /// Managed mirror of the Win32 SHELLEXECUTEINFO structure. The field order and types must
        /// match the native layout because the struct is passed by reference to ShellExecuteEx.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHELLEXECUTEINFO
        {
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpVerb;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpParameters;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpClass;
            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }
        private const int SW_SHOW = 5;
        /// <summary>
        /// SEE_MASK_INVOKEIDLIST makes the shell run the verb through the item's context-menu
        /// handler, which is how the "properties" verb reaches the Properties dialog.
        /// </summary>
        private const uint SEE_MASK_INVOKEIDLIST = 12;

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);


        /// <summary>
        /// Opens the shell Properties dialog for the given path and returns ShellExecuteEx's
        /// success flag. cbSize must hold the marshaled size of the struct, or the call is
        /// rejected.
        /// </summary>
        public static bool ShowFileProperties(string Filename)
        {
            SHELLEXECUTEINFO info = new SHELLEXECUTEINFO();
            info.cbSize = Marshal.SizeOf(info);
            info.lpVerb = "properties";
            info.lpFile = Filename;
            info.nShow = SW_SHOW;
            info.fMask = SEE_MASK_INVOKEIDLIST;
            return ShellExecuteEx(ref info);
        }

        #endregion

        /// <summary>
        /// Extra extensions accepted by IsVideoFile and IsImageFile. They are compared with the
        /// lower-cased text after the last dot, so they must be given in lower case and without the
        /// dot. With the empty defaults, a name that ends in a dot yields an empty extension and
        /// matches.
        /// </summary>
        static string m_UserVideoFormat = "";
        static string m_UserPhotoFormat = "";
        public static void SetExtraKnownFilesTypes(string video_pattern, string photo_pattern)
        {
            m_UserVideoFormat = video_pattern;
            m_UserPhotoFormat = photo_pattern;
        }


        /// <summary>
        /// Treats any path that contains no dot anywhere as a folder. For example, "C:\\clips"
        /// gives true, while "C:\\my.clips\\raw" gives false because of the dot in the parent
        /// folder name.
        /// </summary>
        public static bool IsFolder(string path)
        {
            if (path.LastIndexOf(".") == -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the text after the last backslash. A path without a backslash comes back whole,
        /// and a path ending in a backslash gives "".
        /// </summary>
        public static string GetFolderNameFromPath(string path)
        {
            int index = path.LastIndexOf("\\");
            string name = path.Substring(index + 1);
            return name;
        }

        /// <summary>
        /// Gives the lower-cased text after the last dot, without the dot, or "" when there is no
        /// dot. The dot may belong to a folder name: "C:\\a.b\\file" gives "b\\file".
        /// </summary>
        public static string GetFileExtension(string path)
        {
            int index = path.LastIndexOf(".");
            if (index == -1)
            {
                return "";
            }
            index++;
            string ext = path.Substring(index);
            ext = ext.ToLower();
            return ext;
        }
        public static bool IsVdhMeta(string filename)
        {
            if (GetFileExtension(filename) == "vdh")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Unlike GetFileExtension, a name with no dot is compared as a whole, because
        /// LastIndexOf's -1 plus one starts the substring at 0. For example, "mp4" on its own
        /// counts as a web video.
        /// </summary>
        public static bool IsVideoWebFile(string filename)
        {
            int index = filename.LastIndexOf(".");
            index += 1;
            string file_type = filename.Substring(index);
            file_type = file_type.ToLower();
            if (file_type == "mp4")
            {
                return true;
            }
            if (file_type == "m4p")
            {
                return true;
            }
            if (file_type == "mp41")
            {
                return true;
            }
            if (file_type == "webm")
            {
                return true;
            }
            if (file_type == "ogm")
            {
                return true;
            }
            if (file_type == "ogv")
            {
                return true;
            }
            if (file_type == "ogg")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Recognises a fixed list of extensions plus m_UserVideoFormat. The list includes "vdh",
        /// so a file that passes IsVdhMeta also passes this check. RenameVideo uses this check to
        /// decide whether a new title already carries an extension.
        /// </summary>
        public static bool IsVideoFile(string filename)
        {
            int index = filename.LastIndexOf(".");
            index += 1;
            string file_type = filename.Substring(index);
            file_type = file_type.ToLower();
            if (file_type == "avi")
            {
                return true;
            }
            if (file_type == "wmv")
            {
                return true;
            }
            if (file_type == "asf")
            {
                return true;
            }
            if (file_type == "mp4")
            {
                return true;
            }
            if (file_type == "m4p")
            {
                return true;
            }
            if (file_type == "mp41")
            {
                return true;
            }
            if (file_type == "m4v")
            {
                return true;
            }
            if (file_type == "mpeg")
            {
                return true;
            }
            if (file_type == "mpg")
            {
                return true;
            }
            if (file_type == "vob")
            {
                return true;
            }
            if (file_type == "qt")
            {
                return true;
            }
            if (file_type == "divx")
            {
                return true;
            }
            if (file_type == "mpeg2")
            {
                return true;
            }
            if (file_type == "rm")
            {
                return true;
            }
            if (file_type == "3gp")
            {
                return true;
            }
            if (file_type == "flv")
            {
                return true;
            }
            if (file_type == "f4v")
            {
                return true;
            }
            if (file_type == "flv")
            {
                return true;
            }
            if (file_type == "mkv")
            {
                return true;
            }
            if (file_type == "mov")
            {
                return true;
            }
            if (file_type == "mxf")
            {
                return true;
            }
            if (file_type == "ogm")
            {
                return true;
            }
            if (file_type == "ogv")
            {
                return true;
            }
            if (file_type == "ogg")
            {
                return true;
            }
            if (file_type == "rmvb")
            {
                return true;
            }
            if (file_type == "ram")
            {
                return true;
            }
            if (file_type == "swf")
            {
                return true;
            }
            if (file_type == "mts")
            {
                return true;
            }
            if (file_type == "m2ts")
            {
                return true;
            }
            if (file_type == "m2t")
            {
                return true;
            }
            if (file_type == "mxf")
            {
                return true;
            }
            if (file_type == "lxf")
            {
                return true;
            }
            if (file_type == "gxf")
            {
                return true;
            }
            if (file_type == "ts")
            {
                return true;
            }
            if (file_type == "tp")
            {
                return true;
            }
            if (file_type == "trp")
            {
                return true;
            }
            if (file_type == "vdh")
            {
                return true;
            }
            if (file_type == "divx")
            {
                return true;
            }
            if (file_type == "vdh")
            {
                return true;
            }
            if (file_type == "webm")
            {
                return true;
            }
            if (file_type == "bdmv")
            {
                return true;
            }
            if (file_type == "mpls")
            {
                return true;
            }
            if (file_type == "bin")
            {
                return true;
            }
            if (file_type == "braw")
            {
                return true;
            }
            if (file_type == "dv")
            {
                return true;
            }
            if (file_type == m_UserVideoFormat)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same extension test as IsVideoFile, against image types plus m_UserPhotoFormat.
        /// </summary>
        public static bool IsImageFile(string filename)
        {
            int index = filename.LastIndexOf(".");
            index += 1;
            string file_type = filename.Substring(index);
            file_type = file_type.ToLower();
            if (file_type == "jpg")
            {
                return true;
            }
            if (file_type == "jpe")
            {
                return true;
            }
            if (file_type == "png")
            {
                return true;
            }
            if (file_type == "gif")
            {
                return true;
            }
            if (file_type == "jpeg")
            {
                return true;
            }
            if (file_type == m_UserPhotoFormat)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// No user-defined extension is consulted here. "ogg" also passes IsVideoFile and
        /// IsVideoWebFile.
        /// </summary>
        public static bool IsAudioFile(string filename)
        {
            int index = filename.LastIndexOf(".");
            index += 1;
            string file_type = filename.Substring(index);
            file_type = file_type.ToLower();
            if (file_type == "wav")
            {
                return true;
            }
            if (file_type == "mp3")
            {
                return true;
            }
            if (file_type == "flac")
            {
                return true;
            }
            if (file_type == "aax")
            {
                return true;
            }
            if (file_type == "aa")
            {
                return true;
            }
            if (file_type == "bw64")
            {
                return true;
            }
            if (file_type == "ogg")
            {
                return true;
            }
            if (file_type == "pcm")
            {
                return true;
            }
            return false;
        }

        public static string FilePathToFileUrl(string filePath)
        {
            StringBuilder uri = new StringBuilder();
            foreach (char v in filePath)
            {
                if ((v >= 'a' && v <= 'z') || (v >= 'A' && v <= 'Z') || (v >= '0' && v <= '9') ||
                  v == '+' || v == '/' || v == ':' || v == '.' || v == '-' || v == '_' || v == '~' ||
                  v > '\xFF')
                {
                    uri.Append(v);
                }
                else 
                if (v == Path.DirectorySeparatorChar || v == Path.AltDirectorySeparatorChar)
                {
                    uri.Append('/');
                }
                else
                {
                    foreach (byte b in Encoding.UTF8.GetBytes(v.ToString()))
                        uri.Append(String.Format("%{0:X2}", b));
                }
            }
            if (uri.Length >= 2 && uri[0] == '/' && uri[1] == '/') // UNC path
                uri.Insert(0, "file:");
            else
                uri.Insert(0, "file:///");
            return uri.ToString();
        }
        /// <summary>
        /// Takes a file path and tests the folder part up to and including the last backslash. With
        /// no backslash, the folder part is "" and the test file is created in the current
        /// directory. Returns false only when creating the test file throws. Once the create
        /// succeeds, a failed close or delete still returns true.
        /// </summary>
        public static bool CanWriteToFolder(string file_path)
        {
            bool re_raise = false;
            int start_id = file_path.LastIndexOf('\\');
            string folder_path = file_path.Substring(0, start_id + 1);
            try
            {
                // Attempt to create a test file in the folder. 
                // This will raise an exception if the folder is read only or can not be accessed. 
                re_raise = true;
                Guid rnd_dir_name = Guid.NewGuid();
                string rnd_path = folder_path + rnd_dir_name.ToString();
                FileStream test_file = File.Create(rnd_path);
                re_raise = false;
                test_file.Close();
                File.Delete(rnd_path);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return !re_raise;
        }
        /// <summary>
        /// Null or empty paths are ignored. The path is converted from its cloud form to a local
        /// path before it is opened.
        /// </summary>
        public static void ViewImage(string video_path)
        {
            if (video_path == null)
            {
                return;
            }
            if (video_path == "")
            {
                return;
            }
            try
            {

                string respath = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(video_path, false);

                ApplicationSettings app_settings = MainWindow.m_MainWindow.GetApplicationSettings();
                try
                {
                    // An empty ExternalPhotoViewer setting opens the image through the shell's
                    // file association. Otherwise the viewer executable is started with the quoted
                    // path as its argument.
                    if (app_settings.ExternalPhotoViewer == "")
                    {
                        Process.Start(new ProcessStartInfo(respath) { UseShellExecute = true });
                    }
                    else
                    {
                        Process.Start(app_settings.ExternalPhotoViewer, " \"" + respath + "\"");
                    }
                }
                catch (System.ComponentModel.Win32Exception win)
                {
                    // With an empty viewer setting, File.Exists("") is false, so a failed shell
                    // open also shows the "failed to find photo viewer" dialog. Exceptions other
                    // than Win32Exception reach the outer catch and are only written to the
                    // console.
                    if (!File.Exists(app_settings.ExternalPhotoViewer))
                    {
                        // user may have moved or uninstalled their photo viewer
                        string failed_msg = System.Windows.Application.Current.TryFindResource("Dialog_FailedFindPhotoViewer_Title") as string;
                        if (failed_msg == null) failed_msg = "Failed to find photo viewer";
                        string please_check_msg = System.Windows.Application.Current.TryFindResource("Dialog_FailedFindPhotoViewer_Message") as string ?? "Please check the path to your photo viewer in File / Preferences...";
                        FvcDialog fvc_dlg = new FvcDialog(failed_msg, please_check_msg);
                        fvc_dlg.ShowDialog();
                    }
                    else
                    {
                        string failed_caption = System.Windows.Application.Current.TryFindResource("Dialog_FailedOpenPhotoViewer_Title") as string ?? "Failed to open photo viewer";
                        System.Windows.MessageBox.Show(win.Message, failed_caption);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed to view image file:" + ex.Message);
            }
        }


        /// <summary>
        /// Drops everything up to the last backslash and the text from the last dot onward. For
        /// example, "C:\\v\\clip.final.mp4" gives "clip.final". Because the test is find &gt; 0, a
        /// name like ".hidden" keeps its leading dot.
        /// </summary>
        public static string MakeTitleFromPath(string escaped_video_path)
        {
            string title = escaped_video_path;
            int find = title.LastIndexOf('\\') + 1;
            title = title.Substring(find);
            find = title.LastIndexOf(".");
            if (find > 0)
            {
                title = title.Substring(0, find);
            }
            return title;
        }

        /// <summary>
        /// A file counts as locked if it cannot be opened for reading with no sharing. Any
        /// IOException returns true, including a missing file, because FileNotFoundException
        /// derives from IOException. Other exceptions, such as access denied, are not caught here.
        /// </summary>
        public static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;
            try
            {
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException e)
            {
                System.Console.WriteLine(e.Message);
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }
        // video_id is long (Sqlite INTEGER PRIMARY KEY)
        public static async Task<bool> RenameVideo(string new_title, CVideoFileEntry entry, IVideoCatalogService video_catalog)
        {
            try
            {
                if (entry == null)
                {
                    return false;
                }
                long video_id = entry.ID;
                if (video_id < 0)
                {
                    return false;
                }

                // The catalog stores cloud-style paths, so the entry is converted to a local path
                // before any file system call.
                string file_path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(entry.FilePath, false);
                if (file_path == null)
                {
                    return false;
                }
                file_path = file_path.Trim();
                if (new_title.Length == 0)
                {
                    return false;
                }

                FileInfo info = new FileInfo(file_path);
                int seconds = 0;
                // Blocks the calling thread in one-second sleeps. A file that stays locked is
                // checked at 0, 1 and 2 seconds; after the third sleep seconds reaches 3, the user
                // is told the file is in use, and the method gives up.
                while (IsFileLocked(info))
                {
                    System.Threading.Thread.Sleep(1000);
                    seconds++;
                    if (seconds > 2)
                    {
                        // file is probably open in external program (VLC?), so don't rename it
                        System.Windows.MessageBox.Show(System.Windows.Application.Current.TryFindResource("Dialog_SourceFileInUse_Message") as string ?? "Source file is in use and can not be renamed");
                        return false;
                    }
                }
                try
                {

                    int last_path_id = file_path.LastIndexOf('\\');
                    string folder_path = file_path.Substring(0, last_path_id + 1);


                    // A title that already ends in a known video extension is used as the whole
                    // file name. Otherwise the original extension, including its dot, is appended.
                    // For example, "C:\\v\\old.mp4" with "New" becomes "C:\\v\\New.mp4", with
                    // "New.mkv" becomes "C:\\v\\New.mkv", and with "New.txt" becomes
                    // "C:\\v\\New.txt.mp4".
                    if (IsVideoFile(new_title))
                    {
                        folder_path += new_title;
                    }
                    else
                    {
                        folder_path += new_title;
                        int ext_index = file_path.LastIndexOf('.');
                        string v_ext = file_path.Substring(ext_index, file_path.Length - ext_index);
                        folder_path += v_ext;
                    }

                    // The rename happens before any catalog change. If the move throws, the
                    // catalog is left untouched and the error is shown in a message box.
                    System.IO.File.Move(file_path, folder_path);

                    // With no catalog service, only the file is renamed and true is still
                    // returned. Otherwise the row gets the cloud form of the new path, and its
                    // Title is set to new_title exactly as typed, including any extension.
                    if (video_catalog != null)
                    {
                        folder_path = CloudStorage.m_GlobalCloudStorage.ConvertToCloudPath(folder_path);
                        // update the catalog row by its id
                        await video_catalog.SetVideoPropertyAsync(video_id, "FilePath", folder_path);
                        await video_catalog.SetVideoPropertyAsync(video_id, "Title", new_title);
                    }

                    return true;
                }
                catch (System.Exception e)
                {
                    string failed_caption = System.Windows.Application.Current.TryFindResource("Dialog_FailedRenameVideo_Title") as string ?? "Failed to rename video file";
                    System.Windows.MessageBox.Show(e.Message, failed_caption);
                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            return false;
        }
    }
}
