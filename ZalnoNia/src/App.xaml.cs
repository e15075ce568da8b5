/*
 * Starts the WPF application, enforces a single running instance and routes command-line input to
 * the main window. Application_Startup reads the configuration, sets up error reporting and
 * redirects TEMP/TMP, then takes a named mutex; a second instance sends its arguments over a named
 * pipe and exits, while the first runs a background listener that passes them to
 * ProcessPassedCmdLine on the UI thread. Dash-prefixed arguments go to m_Arguments through
 * AddArgument, and other tokens go to SetStartCatalog, which opens catalogs or runs scripts. The
 * shutdown filters for Exceptionless, the dispatcher and unobserved tasks all rely on
 * MainWindow.IsShutdownException, and ApplicationExit undoes the mutex and pipe setup.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Runtime;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using CefSharp;
using System.Diagnostics;
using System.ServiceModel;
using System.IO.IsolatedStorage;
using CefSharp.Wpf;
using Exceptionless;
using System.IO.Pipes;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Serializable holder for an argument array.
        /// </summary>
        [Serializable]
        public class NewEventData
        {
            public string[] Args;
        }

        /// <summary>
        /// Used both as the mutex name (wrapped in braces) and as the pipe name, so the first and
        /// later instances meet on the same objects.
        /// </summary>
        const string SingleInstanceGuid = "3CCF6D17-E18D-421B-8095-DD579B793C25";

        /// <summary>
        /// Splash window shown during startup; hidden before any modal dialog and handed to the
        /// MainWindow constructor.
        /// </summary>
        private LoadScreen m_LoadScreen;

        /// <summary>
        /// Holds the most recent server stream the listener created; ApplicationExit uses a
        /// non-null value to tell that a listener is running.
        /// </summary>
        NamedPipeServerStream m_SingleInstanceStream;
        Task m_SingleInstanceTask;
        /// <summary>
        /// Set by ApplicationExit on the UI thread and read by the listener thread to end its loop
        /// and ignore the wake-up message.
        /// </summary>
        bool m_EndPipeThread = false;
        /// <summary>
        /// Static lock that serializes argument parsing in ProcessPassedCmdLine, which can be
        /// entered once per message the listener receives.
        /// </summary>
        static object m_NewInstanceLock = new object();
        /// <summary>
        /// Non-null only in the instance that created and owns the mutex; the listener loop also
        /// stops once it is cleared.
        /// </summary>
        static System.Threading.Mutex SingleInstanceMutex = null;
        // Assembly that defines this App class.
        static readonly System.Reflection.Assembly s_HostAssembly = typeof(App).Assembly;
        /// <summary>
        /// Last catalog path accepted by SetStartCatalog, used to skip reopening the same path;
        /// starts empty.
        /// </summary>
        private string m_StartCatalog = "";
        // Sets argument and value
        private List<CmdLineParameter> m_Arguments = new List<CmdLineParameter>();
        /// <summary>
        /// One parsed option: the text before the first colon and the text after it, both
        /// lowercased.
        /// </summary>
        private struct CmdLineParameter
        {
            public string Argument;
            public string Value;
        }

        // Cancels unhandled-error events that are caused by the server shutting down.
        private static void OnExceptionlessSubmitting(object sender, EventSubmittingEventArgs e)
        {
            // Only unhandled errors are filtered; events submitted explicitly pass through
            // untouched.
            if (!e.IsUnhandledError)
                return;
            try
            {
                // Check attached exceptions in plugin context data first
                bool isShutdownError = false;
                // Exceptions attached directly to the plugin context are checked first because the
                // typed check can inspect them without reflection.
                foreach (var kv in e.PluginContextData)
                {
                    if (kv.Value is Exception ex && ZalnoNia.MainWindow.IsShutdownException(ex))
                    {
                        isShutdownError = true;
                        break;
                    }
                }

                // Also check the serialized error data in the event payload
                if (!isShutdownError && e.Event.Data != null && e.Event.Data.ContainsKey("@@error"))
                {
                    isShutdownError = IsShutdownErrorData(e.Event.Data["@@error"]);
                }

                if (isShutdownError)
                {
                    // Clears the unhandled flag as well as cancelling, so the event is not counted
                    // as unhandled anywhere it is still seen.
                    e.PluginContextData["@@_IsUnhandledError"] = false;
                    e.Cancel = true;
                }
            }
            catch (Exception)
            {
                // ignore — if our filter crashes we want the event to go through normally
            }
        }

        // Check if the serialized exception data indicates a server shutdown error.
        // Walks the Type/Inner chain of the error object.
        private static bool IsShutdownErrorData(object errorObj)
        {
            // Works on Exceptionless's serialized error shape by reflection, reading a string Type
            // property and an Inner property, so it does not depend on that type at compile time.
            if (errorObj == null)
                return false;

            // Nothing counts as a shutdown error unless the main window reports the server is
            // shutting down, even for live exceptions.
            if (!ZalnoNia.MainWindow.IsServerShuttingDown)
                return false;

            // Fast path: if it's actually a live exception instance, use the typed check
            if (errorObj is Exception ex)
                return ZalnoNia.MainWindow.IsShutdownException(ex);

            try
            {
                Type t = errorObj.GetType();

                // Check Type property (string like "System.Net.Sockets.SocketException")
                var typeProp = t.GetProperty("Type");
                if (typeProp != null)
                {
                    string typeName = typeProp.GetValue(errorObj) as string;
                    // Only these four type names match; any other type continues to the Inner
                    // check.
                    if (typeName == "System.Net.Sockets.SocketException" ||
                        typeName == "System.IO.IOException" ||
                        typeName == "System.OperationCanceledException" ||
                        typeName == "System.ObjectDisposedException")
                        return true;
                }

                // Recurse into Inner exception
                var innerProp = t.GetProperty("Inner");
                // Recursion follows the Inner chain until a matching type or a null inner; for
                // example, a wrapper whose Inner has Type "System.IO.IOException" returns true.
                if (innerProp != null)
                {
                    var innerObj = innerProp.GetValue(errorObj);
                    if (innerObj != null)
                        return IsShutdownErrorData(innerObj);
                }
            }
            catch
            {
                // ignore reflection errors
            }
            // Reached when no level matched or reflection threw.
            return false;
        }

        /// <summary>
        /// Any exception not marked handled here falls through to WPF's default handling of
        /// unhandled dispatcher exceptions.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Ignore InvalidOperationExceptions raised from the HwndSubclass
            if (e.Exception is System.InvalidOperationException &&
                e.Exception.StackTrace != null &&
                e.Exception.StackTrace.Contains("MS.Win32.HwndSubclass"))
            {
                // Matches only InvalidOperationException whose stack trace contains the
                // HwndSubclass frame.
                e.Handled = true;
                return;
            }

            // Suppress exceptions caused by the server shutting down.
            if (ZalnoNia.MainWindow.IsShutdownException(e.Exception))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Chooses an action from the file extension: both catalog extensions open the catalog,
        /// "cs" runs a script in the script console, and anything else is logged as unknown.
        /// </summary>
        async Task SetStartCatalog(string catalog_path)
        {
            String extension = FileUtilities.GetFileExtension(catalog_path);

            if (extension == "vcat")
            {
                // A catalog path equal to the last accepted one is ignored, so sending the same
                // file twice opens it once; scripts have no such check and run every time.
                if (m_StartCatalog != catalog_path)
                {
                    m_StartCatalog = catalog_path;
                    // During initial parsing the main window does not exist yet, so only
                    // m_StartCatalog is recorded and can be read later through GetStartCatalog.
                    if (ZalnoNia.MainWindow.m_MainWindow != null)
                        await ZalnoNia.MainWindow.m_MainWindow.OpenCatalog(catalog_path, "");
                }
            }
            else if (extension == "vcatp")
            {
                if (m_StartCatalog != catalog_path)
                {
                    m_StartCatalog = catalog_path;
                    if (ZalnoNia.MainWindow.m_MainWindow != null)
                        await ZalnoNia.MainWindow.m_MainWindow.OpenCatalog(catalog_path, "");
                }
            }
            else if (extension == "cs")
            {
                if (ZalnoNia.MainWindow.m_MainWindow != null)
                {
                    ScriptConsole sc = ZalnoNia.MainWindow.m_MainWindow.GetScriptConsole();
                    if (sc != null)
                        sc.RunScript(catalog_path, "");
                }
            }
            else
            {
                if (ZalnoNia.MainWindow.m_MainWindow != null)
                {
                    var scriptConsole = ZalnoNia.MainWindow.m_MainWindow.GetScriptConsole();
                    if (scriptConsole != null)
                        scriptConsole.Write("Unknown filetype:" + catalog_path + "\n");
                }
                // Logged to the console as well because the script console may not exist yet at
                // startup.
                Console.WriteLine("Unknown filetype" + catalog_path);
            }
        }

        public string GetStartCatalog() { return m_StartCatalog; }

        /// <summary>
        /// Lowercases the whole argument and splits at the first colon; for example
        /// "-Open:C:\A.vcat" becomes Argument "-open" and Value "c:\a.vcat", while "-Reset" becomes
        /// "-reset" with an empty Value.
        /// </summary>
        private void AddArgument(string arg)
        {
            CmdLineParameter parameter = new CmdLineParameter();
            arg = arg.ToLower();

            int valuePos = arg.IndexOf(':');
            if (valuePos == -1)
            {
                parameter.Argument = arg;
                parameter.Value = "";
            }
            else
            {
                parameter.Argument = arg.Substring(0, valuePos);
                parameter.Value = arg.Substring(valuePos + 1);
            }
            // Duplicates are kept; lookups return the first match.
            m_Arguments.Add(parameter);
        }

        /// <summary>
        /// Compares exactly against stored lowercased names, so callers must pass lowercase text
        /// including the dash; returns "" both when the argument is absent and when it had no
        /// value.
        /// </summary>
        public string GetArgumentValue(string arg)
        {
            foreach (CmdLineParameter parameter in m_Arguments)
            {
                if (parameter.Argument == arg)
                    return parameter.Value;
            }
            return "";
        }

        /// <summary>
        /// Use this rather than GetArgumentValue to tell an absent argument from one given without
        /// a value.
        /// </summary>
        public bool HasArgument(string arg)
        {
            foreach (CmdLineParameter parameter in m_Arguments)
            {
                if (parameter.Argument == arg)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Probes the temp folder by creating a file; it runs after TEMP/TMP are redirected, so the
        /// probe lands in the folder the process will actually use.
        /// </summary>
        private void WarnUserIfTempFolderFull()
        {
            string tempFile = null;
            try
            {
                // GetTempFileName creates a zero-byte file in %TEMP%.
                tempFile = Path.GetTempFileName();
            }
            catch (IOException)
            {
                // Disk is full (or otherwise unwritable). Tell the user.
                string title = TryFindResource("Error_TempFolderFull_Title") as string
                               ?? "The Temporary Folder is full.";
                // Localized strings are preferred, with built-in English text when the resource is
                // missing.
                string message = TryFindResource("Error_TempFolderFull_Message") as string 
                                 ?? "We have detected that the Windows Temporary Folder is full. \nThis may prevent the software from functioning correctly.\nPlease delete old files in your temporary folder (%TEMP%) and try again.";
                // The splash screen is hidden first so the dialog is not hidden behind it.
                m_LoadScreen.Hide();
                FvcDialog fd = new FvcDialog(title, message);
                fd.ShowDialog();
            }
            finally
            {
                // Removes the probe file whenever one was created, so the check leaves nothing
                // behind.
                if (tempFile != null)
                    File.Delete(tempFile);
            }
        }

        /// <summary>
        /// Handles arguments forwarded from a second instance: brings the window forward, reparses
        /// options, opens the passed files, then lets the main window act on the new options.
        /// </summary>
        async Task ProcessPassedCmdLine(String [] args)
        {
            // Bring the main window forward.
            if (ZalnoNia.MainWindow.m_MainWindow != null)
            {
                try
                {
                    MainWindow freshWindow = ZalnoNia.MainWindow.m_MainWindow;
                    // A minimized window must be restored first, because activating it alone
                    // leaves it minimized.
                    if (freshWindow.WindowState == WindowState.Minimized)
                        freshWindow.WindowState = WindowState.Normal;
                    freshWindow.Activate();
                }
                catch (Exception appActEx)
                {
                    Console.WriteLine("Activate failed: " + appActEx.Message);
                }
            }

            List<string> passedCatalogs = new List<string>();
            // Parsing happens under the lock, but files are opened only after it is released,
            // because C# does not allow await inside a lock block.
            lock (m_NewInstanceLock)
            {
                if (ZalnoNia.MainWindow.m_MainWindow != null)
                {
                    ScriptConsole sc = ZalnoNia.MainWindow.m_MainWindow.GetScriptConsole();
                    if (sc != null)
                    {
                        // Existing options are cleared only when the script console exists;
                        // without a main window or console, nothing is parsed and earlier options
                        // stay in place.
                        sc.Clear();
                        sc.Write("Passed cmd line:");
                        m_Arguments.Clear();

                        if (args != null)
                        {
                            foreach (String s in args)
                            {
                                // Skip empty tokens.
                                if (string.IsNullOrEmpty(s))
                                    continue;

                                sc.Write(s + " ");
                                // Same rule as at startup: a leading dash marks an option,
                                // anything else is a file to open.
                                if (s[0] == '-')
                                    AddArgument(s);
                                else
                                    passedCatalogs.Add(s);
                            }
                        }
                        sc.Write("\n");
                    }
                }
            }
            foreach (string passedCatalog in passedCatalogs)
                await SetStartCatalog(passedCatalog);
            // Runs after the catalogs are opened so the main window sees the freshly parsed
            // m_Arguments.
            if (ZalnoNia.MainWindow.m_MainWindow != null)
                await ZalnoNia.MainWindow.m_MainWindow.ProcessCmdArguments();
        }

        /// <summary>
        /// Runs as async void on the UI thread; all single-instance setup happens before the first
        /// await, so the mutex is acquired on the UI thread that later releases it in
        /// ApplicationExit.
        /// </summary>
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            // Registered before anything else so later assembly loads can fall back to this
            // assembly.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveHostAssembly;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s,args) =>
            {
                // SetObserved keeps shutdown-related task faults from being escalated; other
                // unobserved exceptions are left alone.
                if (args.Exception != null && ZalnoNia.MainWindow.IsShutdownException (args.Exception)) {
                  // Shutdown noise, show nothing
                  args.SetObserved();
                }
            };

            // Uses the executable's folder rather than the launch folder, so relative paths and
            // config.xml resolve beside the program whatever directory it was started from.
            string startup_path = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            try { System.Environment.CurrentDirectory = startup_path; } catch { /* IOException / UnauthorizedAccessException acceptable */ }
            ProgramConfiguration.ReadConfig(startup_path + @"\config.xml");

            // Initialize localization for the OS language, then the theme (Dark by default).
            ZalnoNia.Localization.LocalizationManager.Instance.Initialize(
                ZalnoNia.Localization.LocalizationManager.DetectOSLanguage());
            // Localization is initialized before the theme and before any dialog, so the
            // TryFindResource lookups below can find localized strings.
            ThemeManager.Instance.Initialize(AppTheme.Dark);

            // Exceptionless error reporting, configured per product.
            if (ProgramConfiguration.m_Config.Configname == "fvc")
            {
                Console.WriteLine("Starting exceptionless for FVC.");
                ExceptionlessClient.Default.Configuration.ApiKey = "YOUR_EXCEPTIONLESS_API_KEY_FVC";
                ExceptionlessClient.Default.Configuration.IncludeIpAddress = false;
                ExceptionlessClient.Default.Configuration.IncludePrivateInformation = true;
                // The two configuration names set different Exceptionless options; any other name
                // leaves the client defaults and only adds the filter and registration below.
                ExceptionlessClient.Default.Configuration.UpdateSettingsWhenIdleInterval = TimeSpan.Zero;
                ExceptionlessClient.Default.Configuration.SessionsEnabled = false;
                ExceptionlessClient.Default.Configuration.UseSessions(false, null, false);
            }

            if (ProgramConfiguration.m_Config.Configname == "vidine")
            {
                Console.WriteLine("Starting exceptionless for Vidine.");
                ExceptionlessClient.Default.Configuration.ApiKey = "YOUR_EXCEPTIONLESS_API_KEY_VIDINE";
                ExceptionlessClient.Default.Configuration.IncludeIpAddress = false;
                ExceptionlessClient.Default.Configuration.UseSessions(true, null, false);
            }
            // The shutdown filter is attached for every configuration before Register starts
            // capturing unhandled errors.
            ExceptionlessClient.Default.SubmittingEvent += OnExceptionlessSubmitting;
            ExceptionlessClient.Default.Register(true);

            // Raises the thread pool's minimum worker and I/O completion thread counts to 60 each,
            // so the pool can grow to that many threads without its usual gradual ramp-up.
            ThreadPool.SetMinThreads(60, 60);

            // Check if the service library is present.
            if (!System.IO.File.Exists(startup_path + @"\VideoCatalogService.dll"))
            {
                string installErrorMessage = TryFindResource("Error_VideoCatalogServiceMissing") as string
                    ?? "VideoCatalogService.dll is missing!\nThis is an essential component of Fast ZalnoNia.\n1. Restart your computer\n2. Ensure no antivirus software hinders the installation\n3. Run the installer again.";
                string installErrorTitle = TryFindResource("Title_InstallationFailed") as string
                    ?? "Installation Failed";
                // Shutdown(-1) only queues the exit; the return stops the rest of startup from
                // running.
                MessageBox.Show(installErrorMessage, installErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                Current.Shutdown(-1);
                return;
            }

            m_LoadScreen = new LoadScreen();
            m_LoadScreen.Show();
            m_LoadScreen.SetStatus(System.Windows.Application.Current.TryFindResource("Status_ConfiguringGC") as string ?? "Configuring GC");
            // Log the active garbage collector and latency mode.
            if (GCSettings.IsServerGC)
            {
                Console.WriteLine("server garbage collector is running.");
            }
            else
            {
                Console.WriteLine("workstation garbage collector is running.");
            }
            // Only the latency mode is logged; modes other than the four listed print nothing.
            if (GCSettings.LatencyMode == GCLatencyMode.Batch)
            {
                Console.WriteLine("GC Batch latency.");
            }
            else if (GCSettings.LatencyMode == GCLatencyMode.Interactive)
            {
                Console.WriteLine("GC Interactive latency.");
            }
            else if (GCSettings.LatencyMode == GCLatencyMode.LowLatency)
            {
                Console.WriteLine("GC Low latency.");
            }
            else if (GCSettings.LatencyMode == GCLatencyMode.SustainedLowLatency)
            {
                Console.WriteLine("GC SustainedLowLatency latency.");
            }

            try
            {
                // When FIPS-only mode is on, registers the CryptoServiceProvider implementations
                // under the SHA-256 and SHA-512 names so lookups by those names resolve to them.
                if (CryptoConfig.AllowOnlyFipsAlgorithms)
                {
                    CryptoConfig.AddAlgorithm(typeof(SHA256CryptoServiceProvider),
                        "SHA256", "SHA256CryptoServiceProvider",
                        "System.Security.Cryptography.SHA256CryptoServiceProvider",
                        "System.Security.Cryptography.SHA256");
                    CryptoConfig.AddAlgorithm(typeof(SHA512CryptoServiceProvider),
                        "SHA512", "SHA512CryptoServiceProvider",
                        "System.Security.Cryptography.SHA512CryptoServiceProvider",
                        "System.Security.Cryptography.SHA512");
                }
            }
            catch (Exception exFips)
            {
                // FIPS-algorithm registration is best-effort.
                Console.WriteLine(exFips.Message);
            }

            try
            {
                // Create temporary folders in isolated storage and point TEMP/TMP at them.

                m_LoadScreen.SetStatus(System.Windows.Application.Current.TryFindResource("Status_ConfiguringIsoStorage") as string ?? "Configuring IsoStorage");

                IsolatedStorageFile isoStorage = null;
                try {
                    // The store is scoped by user, domain and assembly, so each user gets separate
                    // Tmp and Temp directories.
                    isoStorage = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly, null, null);
                    isoStorage.CreateDirectory("Tmp");
                    isoStorage.CreateDirectory("Temp");
                } catch {
                    // Isolated storage may be unavailable; continue with defaults.
                }


                // Reads the store's root path from the private _rootDirectory field by reflection;
                // if the store could not be opened or the field is absent, this throws and the
                // outer catch logs it, leaving TEMP and TMP unchanged.
                string isoPath = isoStorage.GetType().GetField("_rootDirectory", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(isoStorage).ToString();
                isoStorage.Close();

                // Assumes the root path ends with a separator; for a root of "X\" the results are
                // "X\temp\" and "X\tmp\".
                string isoTempFolderPath = isoPath + @"temp\";
                string isoTmpFolderPath = isoPath + @"tmp\";

                // Only this process's environment changes, and child processes it starts inherit
                // it.
                Environment.SetEnvironmentVariable("TEMP", isoTempFolderPath);
                Environment.SetEnvironmentVariable("TMP", isoTmpFolderPath);
            }
            catch (Exception ex2)
            {
                Console.WriteLine(ex2.Message);
            }

            // Single instance handling.
            if (ProgramConfiguration.m_Config.Configname != "vidine_ws"
                && ProgramConfiguration.m_Config.Configname != "fvc_ws")
            {
                // Keeps dialogs and the splash screen from ending the application when they close
                // before the main window exists; restored to OnLastWindowClose once the main
                // window is ready.
                this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                try
                {
                    Boolean appOpen = false;
                    // createdNew comes back false when another process already holds this named
                    // mutex, which marks this process as a second instance.
                    SingleInstanceMutex = new System.Threading.Mutex(true, "{" + SingleInstanceGuid + "}", out appOpen);
                    if (appOpen == false)
                    {
                        SingleInstanceMutex = null;
                        // With no arguments there is nothing to forward, so the user is just told
                        // the program is already running.
                        if (e.Args == null || e.Args.Length == 0)
                        {
                            m_LoadScreen.Hide();
                            FvcDialog d = new FvcDialog(ZalnoNia.Properties.app_resources.app_title, String.Format(TryFindResource("Error_AlreadyRunning") as string ?? "{0} is already running", ZalnoNia.Properties.app_resources.app_title));
                            d.ShowDialog();
                        }
                        else
                        {
                            try
                            {
                                NamedPipeClientStream npcs = new NamedPipeClientStream(".", SingleInstanceGuid, PipeDirection.InOut, PipeOptions.CurrentUserOnly);
                                // Waits at most 2000 ms for the running instance; a timeout lands
                                // in the catch and shows the same already-running dialog.
                                npcs.Connect(2000);
                                using (StreamWriter sw = new StreamWriter(npcs))
                                {
                                    // Arguments are tab-joined and the listener splits on tabs, so
                                    // ["-x", "a.vcat"] travels as "-x\ta.vcat"; disposing the
                                    // writer closes the pipe, which ends the listener's ReadToEnd.
                                    sw.Write(string.Join("\t", e.Args));
                                }
                            }
                            catch (Exception)
                            {
                                m_LoadScreen.Hide();
                                FvcDialog d = new FvcDialog(ZalnoNia.Properties.app_resources.app_title, String.Format(TryFindResource("Error_AlreadyRunning") as string ?? "{0} is already running", ZalnoNia.Properties.app_resources.app_title));
                                d.ShowDialog();
                            }
                        }
                        System.Windows.Application.Current.Shutdown(-1);
                        Current.Shutdown();
                        return;
                    }

                    // Runs only in the first instance, once it holds the mutex.
                    AddVideos.KillIndexingProcess();

                    // Background listener that receives arguments from new instances
                    // and forwards them to the main window.
                    m_SingleInstanceTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // The loop ends once the mutex is cleared or m_EndPipeThread is set, both
                        // done by ApplicationExit.
                        while (SingleInstanceMutex != null && !m_EndPipeThread)
                        {
                            // Each connection uses a fresh NamedPipeServerStream.
                            try
                            {
                                // One server instance at a time; CurrentUserOnly limits
                                // connections to the same user. Assigning to the field lets
                                // ApplicationExit see that a listener exists.
                                using (NamedPipeServerStream pipeServerStream = m_SingleInstanceStream = new NamedPipeServerStream(SingleInstanceGuid, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly))
                                {
                                    // Blocks this long-running thread until a client connects,
                                    // which is why exit has to connect once to wake it.
                                    m_SingleInstanceStream.WaitForConnection();
                                    using (StreamReader sr = new StreamReader(m_SingleInstanceStream))
                                    {
                                        String args = sr.ReadToEnd();
                                        // The "close" message from ApplicationExit arrives after
                                        // the flag is set, so it is read and dropped here.
                                        if (m_EndPipeThread == false)
                                        {
                                            String[] argsSplit = args.Split('\t');
                                            if (ZalnoNia.MainWindow.m_MainWindow != null)
                                            {
                                                // Marshals to the UI thread; the listener does not
                                                // wait for the asynchronous processing to finish, so
                                                // errors are caught and logged inside the lambda.
                                                ZalnoNia.MainWindow.m_MainWindow.Dispatcher.Invoke(async () =>
                                                {
                                                    try
                                                    {
                                                        await ProcessPassedCmdLine(argsSplit);
                                                    }
                                                    catch (Exception sdErr)
                                                    {
                                                        Console.WriteLine("ProcessPassedCmdLine failed: " + sdErr.Message);
                                                    }
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception pipeIterEx)
                            {
                                // Log and keep listening.
                                Console.WriteLine("Pipe iteration error (continuing): " + pipeIterEx.Message);
                                // Pauses one second after an error so a failing pipe does not spin
                                // the loop.
                                Thread.Sleep(1000);
                            }
                        }
                        Console.WriteLine("Closed Argument ");
                    }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
                }
                catch (System.Threading.AbandonedMutexException ex)
                {
                    // When acquiring the mutex reports it as abandoned, the application logs and
                    // exits rather than running without single-instance control.
                    Console.WriteLine(ex.Message);
                    System.Windows.Application.Current.Shutdown(-1);
                    Current.Shutdown();
                    return;
                }
            }

            // Warn if the temp folder is full.
            WarnUserIfTempFolderFull();

            // command line args
            if (e.Args != null)
            {
                // A leading dash marks an option; any other non-empty token is treated as a file.
                // Options therefore need to be parsed before the main window reads them in
                // ProcessCmdArguments.
                foreach (String s in e.Args)
                {
                    if (string.IsNullOrEmpty(s))
                        continue;

                    if (s[0] == '-')
                        AddArgument(s);
                    else
                        await SetStartCatalog(s);
                }
            }

            // Initialize the browser support; failures are logged and reported.
            try
            {
                m_LoadScreen.SetStatus(System.Windows.Application.Current.TryFindResource("Status_ConfiguringCef") as string ?? "Configuring Cef");

                // The browser data folder sits under the user's local application data and is
                // created if missing before being passed to BrowserSupport.Initialize.
                string appData = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "FastZalnoNia");
                if (!Directory.Exists(appData))
                    Directory.CreateDirectory(appData);

                BrowserSupport.Initialize(appData);
            }
            catch (Exception cefInitEx)
            {
                Trace.WriteLine($"CefSharp init failed: {cefInitEx}");
                // A failed browser setup is traced and reported, but startup continues without it.
                try { ExceptionlessClient.Default.SubmitException(cefInitEx); } catch { /* best-effort */ }
            }

            // Stopped again in ApplicationExit.
            DocumentationServer.Start();

            m_LoadScreen.SetStatus(System.Windows.Application.Current.TryFindResource("Status_ConfiguringMainWindow") as string ?? "Configuring MainWindow");
            // The splash screen is handed to the main window, which takes it over from here.
            MainWindow mainWindow = new MainWindow(m_LoadScreen);
            System.Windows.Application.Current.MainWindow = mainWindow;
            // Use software rendering for the UI if requested in the settings.
            if (mainWindow.GetApplicationSettingsRef().ForceSoftwareUIRendering)
            {
                // Must be set before the main window is shown for software rendering to apply to
                // it.
                System.Windows.Media.RenderOptions.ProcessRenderMode =
                    System.Windows.Interop.RenderMode.SoftwareOnly;
            }

            await mainWindow.StartupInit();

            // A failed initialization closes the window and exits with -1 instead of showing it.
            if (mainWindow.m_InitFailed)
            {
                mainWindow.Close();
                System.Windows.Application.Current.MainWindow = null;
                System.Windows.Application.Current.Shutdown(-1);
                Current.Shutdown();
                return;
            }

            // Restore normal shutdown policy now that we have a main window.
            System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnLastWindowClose;

            mainWindow.Show();
        }

        // Assembly resolver fallback that maps references to the ZalnoNia
        // assembly back to this assembly.
        private static System.Reflection.Assembly ResolveHostAssembly(
            object sender, ResolveEventArgs args)
        {
            try
            {
                var name = new System.Reflection.AssemblyName(args.Name);
                if (string.Equals(name.Name, "ZalnoNia", StringComparison.OrdinalIgnoreCase))
                    return s_HostAssembly;
            }
            catch { /* best-effort - a mismatch in Name formatting shouldn't crash the hook */ }
            return null;
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            ApplicationExit();
            // Sets the exit code to 0 here, which replaces any code passed to Shutdown earlier.
            e.ApplicationExitCode = 0;
        }

        /// <summary>
        /// Tears down in the order the listener needs: the end flag is set before the wake-up
        /// message, so the listener ignores that message and leaves its loop.
        /// </summary>
        private void ApplicationExit()
        {
            DocumentationServer.Stop();
            m_EndPipeThread = true;

            if (SingleInstanceMutex != null)
            {
                // Releasing a mutex only works on its owning thread; here that is the UI thread
                // that created it during startup.
                SingleInstanceMutex.ReleaseMutex();
                SingleInstanceMutex.Close();
                SingleInstanceMutex = null;
            }
            if (m_SingleInstanceStream != null)
            {
                try
                {
                    // Connects to its own pipe only to unblock WaitForConnection on the listener
                    // thread; Connect has no timeout here, so it waits until a server instance is
                    // available.
                    NamedPipeClientStream npcs = new NamedPipeClientStream(".", SingleInstanceGuid, PipeDirection.InOut, PipeOptions.CurrentUserOnly);
                    npcs.Connect();
                    using (StreamWriter sw = new StreamWriter(npcs))
                    {
                        sw.Write("close");
                    }
                    npcs.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                Console.WriteLine("Closed");
            }
            // Clears the main window reference so nothing else treats the closing window as the
            // application's main window.
            System.Windows.Application.Current.MainWindow = null;
        }
    }
}
