using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia {
    public partial class AboutWindow : Window {
        
        /// <summary>
        /// Created and started in Init; the tick handler stops it and sets it to null.
        /// </summary>
        private DispatcherTimer m_DispatcherTimer;
        /// <summary>
        /// Started in Init and awaited in the tick handler; the tasks run at the same time but are
        /// awaited one after another.
        /// </summary>
        private Task<long> m_VideosTask;
        private Task<long> m_ActorsTask;
        private Task<long> m_CompanionsTask;
        private Task<string> m_MappingTask;
        private Task<VideoFileEntry[]?>? m_AllVideosTask;

        public AboutWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// Stopping the timer before the first await makes it fire once, so no second tick can
        /// start while this one is suspended. If starting the tasks in Init failed, a field stays
        /// null, the await throws, and the outer catch writes the message to the console. Any
        /// labels not yet filled then stay empty.
        /// </summary>
        private async void dispatcherTimer_Tick(object sender, EventArgs e) 
        {
            m_DispatcherTimer.Stop();
            m_DispatcherTimer = null;

            try
            {
                long nof_videos = await m_VideosTask;
                string vcFormat = Application.Current.TryFindResource("Label_VideosCount") as string ?? "{0} videos";
                this.nof_video_files.Content = String.Format(vcFormat, nof_videos);

                long nof_companions = await m_CompanionsTask;
                string icFormat = Application.Current.TryFindResource("Label_ImagesCount") as string ?? "{0} images";
                this.nof_images.Content = String.Format(icFormat, nof_companions);
            
                long nof_actors = await m_ActorsTask;
                string acFormat = Application.Current.TryFindResource("Label_ActorsCount") as string ?? "{0} actors";
                this.nof_actors.Content = String.Format(acFormat, nof_actors);

                // Null from the search is treated as an empty catalog: zero bytes and zero length.
                VideoFileEntry[]? all_videos = await m_AllVideosTask;
                long nof_bytes = 0;
                // The total length is built by adding seconds to year 1, January 1. Each calendar
                // part minus its starting value is then the count shown.
                DateTime dt = new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Unspecified);
                if ( all_videos != null )
                {
                    foreach ( VideoFileEntry video in all_videos )
                    {
                        // Non-positive sizes and lengths are skipped, so a bad entry cannot lower
                        // the totals.
                        if ( video.FileSize > 0 )
                            nof_bytes += video.FileSize;

                        if ( video.LengthSeconds > 0 )
                        {
                            double seconds = Convert.ToDouble(video.LengthSeconds);
                            // Each video's length has 0.5 added before it goes into the sum.
                            seconds += 0.5;
                            dt = dt.AddSeconds( seconds );
                        }
                    }
                }
                // Example: 90000 seconds gives 0001-01-02 01:00:00. That is 0 years and 0 months,
                // so both parts are left out, then 1 Days, 1 Hours, 0 Minutes, 0 Seconds. Months
                // are counted as calendar months from January, so their length varies.
                long nofYears = dt.Year - 1;
                long nofMonths = dt.Month - 1;
                long nofDays = dt.Day - 1;

                string vc_time_str = "";
                string yearsStr = Application.Current.TryFindResource("Time_Years") as string ?? "Years";
                string monthStr = Application.Current.TryFindResource("Time_Months") as string ?? "Months";
                string daysStr = Application.Current.TryFindResource("Time_Days") as string ?? "Days";
                string hoursStr = Application.Current.TryFindResource("Time_Hours") as string ?? "Hours";
                string minutesStr = Application.Current.TryFindResource("Time_Minutes") as string ?? "Minutes";
                string secondsStr = Application.Current.TryFindResource("Time_Seconds") as string ?? "Seconds";
                if ( nofYears > 0 )
                    vc_time_str += nofYears + " " + yearsStr + ", ";
                if ( nofMonths > 0 )
                    vc_time_str += nofMonths + " " + monthStr + ", ";
                if ( nofDays > 0 )
                    vc_time_str += nofDays + " " + daysStr + ", ";
                // Hours, minutes and seconds are always shown, even when zero.
                vc_time_str += dt.Hour + " " + hoursStr + ", " + dt.Minute + " " + minutesStr + ", " + dt.Second + " " + secondsStr;
                this.size_video_files.Content = vc_time_str;
            
                // Decimal units. Example: 2,345,678,901 bytes gives vc_kbytes 2345, which is shown
                // as 2 GB and 345 MB.
                long vc_kbytes = nof_bytes / 1000000; 
                long vc_gigabyte = vc_kbytes / 1000;
                long vc_megabyte = vc_kbytes % 1000;
                string gbFormat = Application.Current.TryFindResource("About_VideoContentSize") as string ?? "{0} GB - {1} MB of video content";
                string vc_size_str = String.Format(gbFormat, vc_gigabyte, vc_megabyte);
                this.length_video_files.Content = vc_size_str;

                string mapping = await m_MappingTask;
                // An empty setting adds no mapping line.
                if ( mapping != "" ) 
                {
                    string srvFormat = Application.Current.TryFindResource("About_ServingVideosFrom") as string ?? "Serving videos from [WebServer=]: {0}";
                    copyright_text.AppendText(String.Format(srvFormat, mapping) + "\n");
                }

                try
                {
                    IsolatedStorageFile storageFile = null;
                    // Reads the isolated-storage root folder through reflection on a non-public
                    // field. Any failure here is swallowed by the empty catch, so the storage line
                    // is dropped and the lines after it are still appended.
                    storageFile = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly, null, null);
                    string root_dir = storageFile.GetType().GetField("m_RootDir", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(storageFile).ToString();
                    string storageFormat = Application.Current.TryFindResource("About_Storage") as string ?? "Storage: {0}";
                    copyright_text.AppendText(String.Format(storageFormat, root_dir) + "\n");
                    storageFile.Close();
                }
                catch
                { }

                string copyright_long = ZalnoNia.Properties.app_resources.dlg_about_copyright_long.ToString();
                copyright_text.AppendText(copyright_long + "\n");

                // Admin rights are read from the current Windows identity; the warning is appended
                // only when it is in the Administrators role.
                WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                bool is_admin = principal.IsInRole(WindowsBuiltInRole.Administrator);
                if ( is_admin == true )
                {
                    string adminMsg = Application.Current.TryFindResource("Warning_AdminMode") as string ?? "OBS: Running in Admin mode. Drag'n drop will only work with other apps in admin mode. You can only pass cmd line arguments from other apps running as admin";
                    copyright_text.AppendText(adminMsg + "\n");
                }
            
                // The same two variables are reused for the max, min and available thread-pool
                // figures. Each pair is formatted before the next call overwrites it.
                int worker_threads = 0, completion = 0;

                ThreadPool.GetMaxThreads(out worker_threads, out completion);
                string maxFormat = Application.Current.TryFindResource("About_SystemInfoMaxThreads") as string ?? "System info: max_worker_threads:{0} max_port_threads:{1}";
                copyright_text.AppendText(String.Format(maxFormat, worker_threads, completion) + "\n");

                ThreadPool.GetMinThreads(out worker_threads, out completion);
                string minFormat = Application.Current.TryFindResource("About_SystemInfoMinThreads") as string ?? "System info: min_worker_threads:{0} min_port_threads:{1}";
                copyright_text.AppendText(String.Format(minFormat, worker_threads, completion) + "\n");
            
                ThreadPool.GetAvailableThreads(out worker_threads, out completion);
                string availFormat = Application.Current.TryFindResource("About_SystemInfoAvailableThreads") as string ?? "System info: available_threads:{0} available max_port_threads:{1}";
                copyright_text.AppendText(String.Format(availFormat, worker_threads, completion) + "\n");
            }
            catch(System.Exception exc)
            {
                Console.WriteLine(exc.Message);
            }
        }
        
        private string GetFileVersion() 
        {
            // Reads the Win32 file version of the running assembly, not its assembly version.
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string version = versionInfo.FileVersion;
            return version;
        }

        /// <summary>
        /// Only the service calls are inside the try; a failure there leaves the later task fields
        /// unset. The labels and the timer are set up whatever happens.
        /// </summary>
        public void Init(ApplicationSettings application_settings, RemoteCatalogService.IVideoCatalogService video_catalog, string server_url) 
        {
            try
            {
                this.m_VideosTask = video_catalog.GetNofVideosAsync();
                m_ActorsTask = video_catalog.GetNofActorsAsync();
                this.m_CompanionsTask = video_catalog.GetNofCompanionImagesAsync();
                this.m_MappingTask = video_catalog.GetSettingAsync("website_mapping");
                m_AllVideosTask = video_catalog.SearchVideosAsync( null );
            }
            catch(System.Exception exc)
            {
                Console.WriteLine(exc.Message);
            }

            string versionPrefix = Application.Current.TryFindResource("About_Version") as string ?? "Version ";
            this.version.Content = versionPrefix + GetFileVersion();

            DateTime linker_time = RetrieveLinkerTimestamp();
            string buildPrefix = Application.Current.TryFindResource("About_Build") as string ?? "Build:";
            this.txt_build.Content = buildPrefix + linker_time.ToString();

            // Appends the configuration name in parentheses after the build time.
            this.txt_build.Content = txt_build.Content?.ToString() + " ("+ProgramConfiguration.m_Config.Configname+")";

            // Only an exact empty string selects the local database path; any other value, null
            // included, is shown as given.
            if ( server_url != "" )
            {
                this.selected_database.Text = server_url;
            }
            else
            {
                this.selected_database.Text = application_settings.DatabasePath;
            }

            this.m_DispatcherTimer = new DispatcherTimer();
            this.m_DispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            this.m_DispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            m_DispatcherTimer.Start();
        }

        private void onClose(object sender, RoutedEventArgs e)
        {
            if ( Keyboard.IsKeyDown(Key.LeftCtrl) == true && Keyboard.IsKeyDown(Key.LeftShift) == true ) 
            {
                e = null;
                e.Handled = true;
            }

            Close();
        }

        /// <summary>
        /// Reads the PE header of the calling assembly's file to get its link time. The first 2048
        /// bytes must be present, or ReadExactly throws.
        /// </summary>
        private DateTime RetrieveLinkerTimestamp()
        {
            string filePath = System.Reflection.Assembly.GetCallingAssembly().Location;
            byte[] b = new byte[2048];
            System.IO.Stream s = null;

            try
            {
                s = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                s.ReadExactly(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }

            // Offset 60 holds the PE header offset (e_lfanew), and the link timestamp lies 8 bytes
            // past it, in Unix seconds.
            int i = System.BitConverter.ToInt32(b, 60);
            int secondsSince1970 = System.BitConverter.ToInt32(b, i + 8);
            DateTime linkTimeDateTime = new DateTime(1970, 1, 1, 0, 0, 0);
            linkTimeDateTime = linkTimeDateTime.AddSeconds(secondsSince1970);
            // Only the whole-hour part of the local UTC offset at that instant is added to the UTC
            // time.
            linkTimeDateTime = linkTimeDateTime.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(linkTimeDateTime).Hours);
            return linkTimeDateTime;
        }
    }
}
