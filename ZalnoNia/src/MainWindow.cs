/*
 * Runs the main window's startup and shutdown and routes keyboard shortcuts to it.
 * OnSourceInitialized hooks raw thread messages and key-downs in floating dock windows, and both
 * paths feed TryExecuteWindowShortcut, so the window's KeyBindings also fire from docked panes,
 * floating panes and the fullscreen player. StartupInit sets the menus for a local connection,
 * runs the license check, then starts the local catalog service on its own thread;
 * CatalogHostThread stays blocked on m_CloseHostEvent until it is signalled and then stops the
 * service. ProcessCmdArguments applies command-line switches in a fixed order once the window is
 * up. UpdateMenusForRemoteConnection and UpdateMenusForLocalConnection switch the same controls
 * between role-limited and fully enabled states.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading;
using ZalnoNia.RemoteCatalogService;
using ZalnoNia.RemoteUserAuthService;
using FileOpDialogs;
using SubtitleDownloaderLib;
using ZalnoNia.Input;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The hooks are attached here and not in the constructor because this is the earliest
            // point at which the window's HWND exists.
            base.OnSourceInitialized(e);
            // ThreadPreprocessMessage sees every Win32 message of the UI thread before WPF
            // dispatches it, which is where Alt combinations arriving as WM_SYSKEYDOWN can be
            // caught.
            System.Windows.Interop.ComponentDispatcher.ThreadPreprocessMessage += OnThreadPreprocessMessage;
            // A class handler fires for every LayoutFloatingWindowControl instance, including
            // floating windows that are created later, so no per-window subscription is needed.
            EventManager.RegisterClassHandler(typeof(AvalonDock.Controls.LayoutFloatingWindowControl), Keyboard.KeyDownEvent, new KeyEventHandler(OnFloatingWindowKeyDown));
            Closed += OnMainWindowClosed;
        }

        private static bool IsAltSwallowedKey(Key key)
        {
            // Numeric keypad keys (NumPad0 → Divide) or navigation keys (PageUp → Down).
            if ((int)key >= (int)Key.NumPad0 && (int)key <= (int)Key.Divide) return true;
            // Subtracting PageUp and casting to uint tests the range in one comparison: a key
            // below PageUp gives a negative difference, and -1 as uint becomes 4294967295, which
            // is far above the width of the range and so returns false.
            if ((uint)((int)key - (int)Key.PageUp) <= (uint)(Key.Down - Key.PageUp)) return true;
            return false;
        }

        private bool IsFvcDockWindow(IntPtr hwnd)
        {
            // The WPF window handles are compared against the message's hwnd so that only this
            // window, its floating dock windows and the fullscreen player count; Alt keys sent to
            // any other window are left alone.
            var mainHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            if (mainHandle == hwnd) return true;
            if (dockManager != null)
            {
                foreach (var fw in dockManager.FloatingWindows)
                {
                    if (new System.Windows.Interop.WindowInteropHelper(fw).Handle == hwnd) return true;
                }
            }
            // Each step is null-checked because the player or its fullscreen window may not exist
            // yet. When either is missing, this check is skipped.
            var wpfPlayer = video_player != null ? video_player.GetWpfPlayer() : null;
            var fsWindow = wpfPlayer != null ? wpfPlayer.GetFullscreenWindow() : null;
            if (fsWindow != null && new System.Windows.Interop.WindowInteropHelper(fsWindow).Handle == hwnd) return true;
            return false;
        }

        /// <summary>
        /// Returns true only when a binding matched and its command ran. A false return tells both
        /// callers to leave the key to normal processing.
        /// </summary>
        internal bool TryExecuteWindowShortcut(Key key, ModifierKeys modifiers)
        {
            foreach (InputBinding binding in InputBindings)
            {
                // Bindings must match the key and the exact modifier set, so Alt+Left does not
                // match a binding for Ctrl+Alt+Left. Bindings without a command are skipped.
                if (!(binding is KeyBinding kb) || kb.Key != key || kb.Modifiers != modifiers || kb.Command == null) continue;
                // The first matching binding decides the result. If it cannot execute, the method
                // returns false and does not try later bindings with the same gesture.
                if (kb.Command is RoutedCommand rc)
                {
                    if (rc.CanExecute(kb.CommandParameter, this))
                    {
                        // A RoutedCommand is executed with this window as the target, so the
                        // window's CommandBindings handle it even when keyboard focus is inside a
                        // floating window.
                        rc.Execute(kb.CommandParameter, this);
                        return true;
                    }
                    return false;
                }
                // A plain ICommand has no target and is invoked directly with the binding's
                // parameter.
                if (kb.Command.CanExecute(kb.CommandParameter))
                {
                    kb.Command.Execute(kb.CommandParameter);
                    return true;
                }
                return false;
            }
            return false; // nothing in our set — let OS DefWindowProc do its thing
        }

        private void OnThreadPreprocessMessage(ref System.Windows.Interop.MSG msg, ref bool handled)
        {
            // Win32 sends a key pressed together with Alt as WM_SYSKEYDOWN instead of WM_KEYDOWN,
            // so only that message is of interest here.
            const int WM_SYSKEYDOWN = 0x0104;
            // Any other message returns at once without touching handled, so normal message
            // processing is unaffected.
            if (msg.message != WM_SYSKEYDOWN) return;

            // wParam carries the Win32 virtual-key code, which KeyInterop maps to the WPF Key enum
            // used by the bindings.
            var key = KeyInterop.KeyFromVirtualKey(msg.wParam.ToInt32());
            if (!IsAltSwallowedKey(key)) return;
            if (!IsFvcDockWindow(msg.hwnd)) return;

            // Previous key state bit of lParam. Skip autorepeat for the
            // numeric keypad keys so a command is not executed twice.
            // Let it through for the navigation keys so Alt+arrow
            // navigation in the video list still works.
            bool wasDown = (msg.lParam.ToInt64() & KEY_PREV_STATE_BIT) != 0;
            // Example: holding Alt+NumPad5 repeats WM_SYSKEYDOWN with the previous-state bit set,
            // so only the first message runs the command. Holding Alt+Down keeps repeating because
            // Down is not a keypad key.
            bool isKeypadKey = (int)key >= (int)Key.NumPad0 && (int)key <= (int)Key.Divide;
            if (wasDown && isKeypadKey) return;

            // Keyboard.Modifiers is read live and includes Alt while it is held, so it matches
            // bindings declared with the Alt modifier.
            if (TryExecuteWindowShortcut(key, Keyboard.Modifiers)) handled = true;
            // Don't set handled on miss — let DefWindowProc run as usual.
        }

        private void OnFloatingWindowKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Handled) return;
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey, so
            // this unwraps it before matching against bindings.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            // Marking the event handled stops it from also reaching controls inside the floating
            // window.
            if (TryExecuteWindowShortcut(key, Keyboard.Modifiers)) e.Handled = true;
        }

        /// <summary>
        /// A dependency property so that list item templates can bind to it. It is recomputed from
        /// the preview column's width by UpdatePreviewThumbMaxHeight.
        /// </summary>
        public double PreviewThumbMaxHeight
        {
            get { return (double)GetValue(PreviewThumbMaxHeightProperty); }
            set { SetValue(PreviewThumbMaxHeightProperty, value); }
        }

        void TrackPreviewColumnWidth()
        {
            // Once the column is cached, the method returns here, which also keeps the width
            // listener below from being attached more than once.
            if (m_PreviewColumn != null) return; // Done
            GridView gv = GetGridView() as GridView;
            if (gv == null) return;    // Wrong view or nothing loaded
            // The preview column is recognised by comparing its header with the localized resource
            // text, so the lookup depends on the header being set from that same resource string.
            string hdr = Application.Current.TryFindResource("Column_Preview") as string;
            foreach (GridViewColumn gvc in gv.Columns)
            {
                if (gvc.Header as string == hdr)
                {
                    m_PreviewColumn = gvc;
                    break;
                }
            }
            if (m_PreviewColumn == null) return; // Preview column not found
            UpdatePreviewThumbMaxHeight();
            ((INotifyPropertyChanged)m_PreviewColumn).PropertyChanged += (s, ev) =>
            {
                if (ev.PropertyName == "ActualWidth")
                {
                    UpdatePreviewThumbMaxHeight();
                }
            };
        }

        void UpdatePreviewThumbMaxHeight()
        {
            // A width of 0 means the column has not been laid out yet; skipping it avoids
            // collapsing the thumbnails to zero height.
            if (m_PreviewColumn != null && m_PreviewColumn.ActualWidth > 0)
            {
                // The height is proportional to the column width. For instance, were the factor
                // 0.5, a 200-pixel column would give a maximum height of 100.
                PreviewThumbMaxHeight = m_PreviewColumn.ActualWidth * PreviewThumbHeightToWidthFactor;
            }
        }

        public async Task<long> GetNofVideos()
        {
            // Without an open catalog the count is 0 rather than an error.
            long nofVideos = 0;
            if (m_VideoCatalog != null)
            {
                nofVideos = await m_VideoCatalog.GetNofVideosAsync();
            }
            return nofVideos;
        }

        public async Task ProcessCmdArguments()
        {
            /* Allow for setting initial play and search info from command line */

            WaitForWindowsMessages();
            // GetArgumentValue returns an empty string for a missing switch, which is what every
            // check below compares against.
            string vid = ((App)Application.Current).GetArgumentValue("-video");
            if (vid != "")
            {
                // Convert.ToInt64 throws FormatException on a non-numeric value, and only the -run
                // step below sits inside a try.
                long vidid = Convert.ToInt64(vid);
                await SelectVideoID(vidid, true);
            }

            string search_string = ((App)Application.Current).GetArgumentValue("-search");
            if (search_string != "" && search_window != null)
            {
                search_window.SetSearchText(search_string);
            }

            string playlist = ((App)Application.Current).GetArgumentValue("-playlist");
            if (playlist != "")
            {
                SelectPlaylist(playlist);

                FvcListView? plv = playlist_view;
                if (plv != null)
                    plv.Refresh();
            }

            playlist = ((App)Application.Current).GetArgumentValue("-playplaylist");
            if (playlist != "")
            {
                // The current playlist playback is stopped before switching, so the new playlist
                // starts from a fresh state.
                StopPlaylist();

                SelectPlaylist(playlist);
                if (playlist_view != null)
                {
                    if (playlist_combo.SelectedItem != null)
                    {
                        long playlistId = ((VideoPlaylist)playlist_combo.SelectedItem).ID;
                        // Items are loaded explicitly before playback starts, so the view and the
                        // player see the selected playlist's contents.
                        await PopulatePlaylistItems(playlistId, -1);
                    }
                    playlist_view.Refresh();
                }

                // Lets the refresh and layout finish before playback is started.
                WaitForWindowsMessages();
                await PlayPlaylistAsync();
            }

            string play = ((App)Application.Current).GetArgumentValue("-play");
            if (play != "")
            {
                long vidid = Convert.ToInt64(play);
                // Playback starts only if the video was found and selected.
                if (await SelectVideoID(vidid, true))
                {
                    ShowPlayerWindow();
                    video_player?.Play();
                }
            }

            // -fullscreen takes no value, which is why it is tested with HasArgument instead of
            // GetArgumentValue.
            if (((App)Application.Current).HasArgument("-fullscreen"))
            {
                ShowPlayerWindow();
                if (video_player != null)
                    await video_player.ToggleFullscreen();
            }

            string addvideo = ((App)Application.Current).GetArgumentValue("-addvideo");
            if (addvideo != "")
            {
                string filename = addvideo;
                // Keeps only the part after the last slash or backslash. Example: "D:\clips\a.mp4"
                // becomes "a.mp4"; with no separator, i is -1 and Substring(0) keeps the whole
                // string.
                int i = filename.LastIndexOfAny(new char[] { '/', '\\' });
                filename = filename.Substring(i + 1);

                Service_AddVideoFile(addvideo, filename, "", "", false);
            }

            try
            {
                string action_run = ((App)Application.Current).GetArgumentValue("-run");
                if (action_run != "")
                {
                    // An unknown action name gives a negative index and is silently ignored.
                    int action_idx = actions.FindCustomAction(action_run.Trim());
                    if (action_idx >= 0)
                    {
                        actions.RunCustomAction(action_idx);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the custom action are only logged, so a failing -run does not abort
                // startup.
                Console.WriteLine(ex.Message);
            }
        }

        public void WaitForWindowsMessages()
        {
            try
            {
                // Invoke blocks until the empty delegate runs. Because Background priority is
                // below input, layout and render, all of that pending work is processed first.
                Dispatcher.Invoke(DispatcherPriority.Background, new ParameterizedThreadStart(DoNothing), null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void DoNothing(object? arg)
        {
        }

        void StartCatalogServer()
        {
            // A second call while starting or running does nothing. m_LocalServerStartInProgress
            // stays true until CatalogHostThread ends, so it covers the service's whole lifetime.
            if (m_LocalServerStartInProgress || m_LocalServerIsRunning)
                return;
            m_LocalServerStartInProgress = true;
            try {
                // Auto-reset event that CatalogHostThread blocks on; signalling it once makes the
                // host thread stop the service.
                m_CloseHostEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
                Thread host_thread = new Thread(new ThreadStart(CatalogHostThread));
                // The host thread runs in the multithreaded apartment rather than the UI thread's
                // STA, and it blocks for the whole service lifetime.
                host_thread.TrySetApartmentState(ApartmentState.MTA);
                host_thread.Priority = ThreadPriority.Normal;
                host_thread.Start();
            }
            catch (Exception ex)
            {
                // Only thread creation or start failures land here; failures inside the service
                // are handled by CatalogHostThread itself.
                m_LocalServerStartInProgress = false;
                MessageBox.Show(string.Format(
                    Application.Current.TryFindResource("Dialog_FailedStartLocalServerThread_Message") as string
                        ?? "Failed to start local server thread\n{0}",
                    ex.Message));
            }
        }

        public static bool IsLocalServerRunning { get { return m_LocalServerIsRunning; } }
        public static bool IsServerShuttingDown { get { return m_ServerShuttingDown; } }
        /// <summary>
        /// Runs on its own thread. It binds the service to a loopback port, marks the server as
        /// running, waits for m_CloseHostEvent, then stops and disposes the service. Whatever the
        /// outcome, it clears m_LocalServerStartInProgress on exit.
        /// </summary>
        void CatalogHostThread()
        {
            try
            {
                // Initialize CoreWCF service
                string baseAddress = "net.tcp://127.0.0.1/" + m_LocalServideGuid + "/";

                // Try up to 5 ports before giving up — avoids permanent "service busy" if a port is taken.
                Exception? bindError = null;
                // Only bind failures are retried with a new port. Any other exception leaves the
                // loop and reaches the outer catch. After five bind failures the last one is
                // rethrown.
                for (int attempt = 0; attempt < 5; attempt++)
                {
                    int candidatePort = PickFreeLoopbackPort();
                    try
                    {
                        // The port is recorded only after the service has started, so
                        // m_LocalNetTcpPort never holds a port that failed to bind.
                        m_WebApp = CoreWCFServiceHost.CreateAndStartService(baseAddress, candidatePort);
                        m_LocalNetTcpPort = candidatePort;
                        bindError = null;
                        break;
                    }
                    catch (Exception ex) when (IsPortBindException(ex))
                    {
                        bindError = ex;
                        Console.WriteLine($"CoreWCF bind to port {candidatePort} failed (attempt {attempt + 1}/5): {ex.Message}");
                    }
                }
                if (bindError != null)
                    throw bindError;

                m_LocalServerIsRunning = true;

                Console.WriteLine($"CoreWCF service started successfully on net.tcp://127.0.0.1:{m_LocalNetTcpPort}/{m_LocalServideGuid}/");
                // Blocks here for the service's whole lifetime until m_CloseHostEvent is
                // signalled.
                m_CloseHostEvent.WaitOne();

                // Stop CoreWCF service (bounded, so a stuck socket can't hang the app forever)
                m_ServerShuttingDown = true;
                // The field is cleared before stopping, so no one else sees a service that is
                // being torn down.
                var webApp = m_WebApp;
                m_WebApp = null;
                if (webApp != null)
                {
                    try
                    {
                        // Stopping is limited to 10 seconds. Cancellation or any stop error is
                        // swallowed so that shutdown continues to Dispose.
                        using (var stopCts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(10)))
                        {
                            webApp.StopAsync(stopCts.Token).Wait();
                        }
                    }
                    catch (Exception)
                    {
                        // Ignore shutdown errors - they are expected when closing the application
                    }

                    try { webApp?.Dispose(); } catch (Exception) {}

                    // Force garbage collection to release the service's resources
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }

                // Reached only after a normal stop; the catch blocks reset the flag on the error
                // paths.
                m_LocalServerIsRunning = false;
            }
            catch (Exception ex) when (IsShutdownException(ex))
            {
                // Socket, IO, cancellation and dispose errors raised after shutdown has begun are
                // expected and are dropped without a message.
                m_LocalServerIsRunning = false;
            }
            catch (Exception ex)
            {
                // Any other failure, including five failed bind attempts, shows the fatal dialog
                // with the stack trace and clears both flags so a new start is possible.
                m_LocalServerIsRunning = false;
                m_LocalServerStartInProgress = false;
                MessageBox.Show(string.Format(
                    Application.Current.TryFindResource("Dialog_FatalFailedStartLocalServerFull_Message") as string
                        ?? "FATAL ERROR: Failed to start local server\n{0}\n\nStack trace:\n{1}",
                    ex.Message, ex.StackTrace));

                Console.WriteLine("Failed to start CoreWCF service: " + ex.ToString());
            }
            // Runs on every path out of the try, since both catch blocks fall through to here.
            m_LocalServerStartInProgress = false;
            Console.WriteLine("Closed CatalogHostThread");
        }

        /// <summary>
        /// Returns false for any exception until m_ServerShuttingDown is set, so errors during
        /// startup are never hidden. The type checks are then handed to IsShutdownExceptionType,
        /// which does not look at the flag again.
        /// </summary>
        public static bool IsShutdownException(Exception ex)
        {
            // During shutdown, treat socket and IO exceptions as expected.
            if (!m_ServerShuttingDown)
                return false;

            if (ex is System.Net.Sockets.SocketException)
                return true;

            if (ex is System.IO.IOException)
                return true;

            if (ex is OperationCanceledException)
                return true;

            if (ex is ObjectDisposedException)
                return true;

            if (ex is AggregateException ae)
            {
                // Every inner exception must be a shutdown type. Example: SocketException plus
                // IOException gives true; adding an InvalidOperationException gives false. An
                // aggregate with no inner exceptions gives true, because All over an empty set is
                // true.
                return ae.InnerExceptions.All(inner => IsShutdownExceptionType(inner));
            }

            // For other wrapper exceptions, the inner chain is followed until a matching type or
            // the end of the chain.
            if (ex.InnerException != null)
                return IsShutdownExceptionType(ex.InnerException);

            return false;
        }

        /// <summary>
        /// The same type checks as IsShutdownException without the shutting-down test, used for the
        /// recursion into inner exceptions.
        /// </summary>
        static bool IsShutdownExceptionType(Exception ex)
        {
            if (ex is System.Net.Sockets.SocketException)
                return true;

            if (ex is System.IO.IOException)
                return true;

            if (ex is OperationCanceledException)
                return true;

            if (ex is ObjectDisposedException)
                return true;

            if (ex is AggregateException ae)
            {
                return ae.InnerExceptions.All(inner => IsShutdownExceptionType(inner));
            }

            if (ex.InnerException != null)
                return IsShutdownExceptionType(ex.InnerException);

            return false;
        }

        static int PickFreeLoopbackPort()
        {
            // TOCTOU window exists but is small. Retry loop in the caller mops up the rare case.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            // The finally block stops the listener after the port number has been read, freeing
            // the port for the service to bind.
            try { return ((System.Net.IPEndPoint)listener.LocalEndpoint).Port; }
            finally { listener.Stop(); }
        }

        /// <summary>
        /// Only address-in-use and access-denied socket errors count as a bind failure worth
        /// retrying with a different port.
        /// </summary>
        static bool IsPortBindException(Exception ex)
        {
            if (ex is System.Net.Sockets.SocketException se)
            {
                return se.SocketErrorCode == System.Net.Sockets.SocketError.AddressAlreadyInUse ||
                       se.SocketErrorCode == System.Net.Sockets.SocketError.AccessDenied;
            }
            // Unlike the shutdown check, a single matching inner exception is enough here (Any
            // rather than All).
            if (ex is AggregateException ae)
                return ae.InnerExceptions.Any(IsPortBindException);
            if (ex.InnerException != null)
                return IsPortBindException(ex.InnerException);
            return false;
        }

        /// <summary>
        /// Archive, file and folder features are hidden for every remote connection. The role
        /// checks apply only when a catalog is open; with no catalog the role-based controls keep
        /// their previous state.
        /// </summary>
        void UpdateMenusForRemoteConnection()
        {
            menu_archive.Visibility = Visibility.Collapsed;
            id_file_context_menu.Visibility = Visibility.Collapsed;
            id_index_context_menu.Visibility = Visibility.Collapsed;

            companion_image_view.SetFileMenuVisible(false);
            companion_image_browser_view.SetFileMenuVisible(false);

            menu_window_panes_folder.Visibility = Visibility.Collapsed;
            pane_folder.Hide();

            id_open_fileorganizer.Visibility = Visibility.Collapsed;
            id_wall_open_fileorganizer.Visibility = Visibility.Collapsed;
            id_attract_wall_open_fileorganizer.Visibility = Visibility.Collapsed;
            bins_window.SetFileOrganizerVisible(false);

            panel_setpassword.Visibility = Visibility.Collapsed;
            panel_check.Visibility = Visibility.Collapsed;
            panel_repair.Visibility = Visibility.Collapsed;
            panel_backup.Visibility = Visibility.Collapsed;
            panel_keywords.Visibility = Visibility.Collapsed;

            if (m_VideoCatalog != null)
            {
                // Only Admin unlocks sharing. Any role other than Viewer counts as able to modify,
                // so Editor and Admin get the editing controls.
                bool isAdmin = m_UserRole == UserRole.Admin;
                bool canModify = m_UserRole != UserRole.Viewer;

                // Share archive is admin-only
                share_btn.Visibility = isAdmin ? Visibility.Visible : Visibility.Collapsed;

                // Import / add video require at least Editor role
                import_btn.IsEnabled = canModify;
                file_addvideo.IsEnabled = canModify;
                menu_window_panes_addvideos.IsEnabled = canModify;
                _import_all.IsEnabled = canModify;

                // Thumbnail management requires Editor+
                id_remove.IsEnabled = canModify;
                id_same_folder_index.IsEnabled = canModify;
                id_tmb_remove.IsEnabled = canModify;
                id_tmb_burst_capture.IsEnabled = canModify;
                id_tmb_use_thumb.IsEnabled = canModify;
                id_tmb_keywording.IsEnabled = canModify;
                id_tmb_use_actor.IsEnabled = canModify;
                id_tmb_to_selected_bin.IsEnabled = canModify;
                id_thummb_use_actor.IsEnabled = canModify;
                show_thumb_buttons.Visibility = canModify ? Visibility.Visible : Visibility.Collapsed;
                // Unchecking as well as hiding stops a Viewer from keeping thumbnail buttons that
                // were switched on earlier.
                if (!canModify) show_thumb_buttons.IsChecked = false;

                // Delete requires Editor+
                id_delete.IsEnabled = canModify;

                // Playlist management requires Editor+
                id_add_to_playlist.IsEnabled = canModify;
                id_bins_menu.IsEnabled = canModify;
                id_bins_to_selected.IsEnabled = canModify;
                id_color.IsEnabled = canModify;
                id_wall_delete.IsEnabled = canModify;
                id_attract_wall_delete.IsEnabled = canModify;
                id_wall_bins_to_selected.IsEnabled = canModify;
                id_attract_wall_bins_to_selected.IsEnabled = canModify;
                id_playlist_item_remove.IsEnabled = canModify;

                // Playlist name edit require Editor+
                playlist_new.IsEnabled = canModify;
                playlist_delete.IsEnabled = canModify;
                playlist_create.IsEnabled = canModify;

                // Thumb remove action requires Editor+
                remove_action_btn.IsEnabled = canModify;

                // Add actor requires Editor+
                file_addactor.IsEnabled = canModify;

                // Video details editing requires Editor+
                video_details.SetEditingEnabled(canModify);

                // Keywording requires Editor+
                keywording.SetEditingEnabled(canModify);

                // Bins requires Editor+
                bins_window.SetEditingEnabled(canModify);

                // AddVideos requires Editor+
                addvideos.SetEditingEnabled(canModify);

                // Face recognition requires Editor+ for run and unmark actions
                cast.SetEditingEnabled(canModify);

                // Transcripts require Editor+
                video_transcript.SetEditingEnabled(canModify);

                // Actors control requires Editor+ for editing
                actors.SetEditingEnabled(canModify);

                // Image editing requires Editor+
                companion_image_view.SetEditingEnabled(canModify);
            }
        }

        /// <summary>
        /// Restores the controls turned off by UpdateMenusForRemoteConnection. A local connection
        /// gets every feature regardless of role.
        /// </summary>
        void UpdateMenusForLocalConnection()
        {
            panel_repair.Visibility = Visibility.Visible;

            menu_archive.Visibility = Visibility.Visible;
            id_file_context_menu.Visibility = Visibility.Visible;
            id_index_context_menu.Visibility = Visibility.Visible;

            companion_image_view.SetFileMenuVisible(true);
            companion_image_browser_view.SetFileMenuVisible(true);

            menu_window_panes_folder.Visibility = Visibility.Visible;

            id_open_fileorganizer.Visibility = Visibility.Visible;
            id_wall_open_fileorganizer.Visibility = Visibility.Visible;
            id_attract_wall_open_fileorganizer.Visibility = Visibility.Visible;
            bins_window.SetFileOrganizerVisible(true);

            panel_setpassword.Visibility = Visibility.Visible;
            panel_backup.Visibility = Visibility.Visible;
            panel_keywords.Visibility = Visibility.Visible;
            share_btn.Visibility = Visibility.Visible;

            import_btn.IsEnabled = true;
            file_addvideo.IsEnabled = true;
            menu_window_panes_addvideos.IsEnabled = true;
            _import_all.IsEnabled = true;

            id_remove.IsEnabled = true;
            id_same_folder_index.IsEnabled = true;
            id_tmb_remove.IsEnabled = true;
            id_tmb_burst_capture.IsEnabled = true;
            id_tmb_use_thumb.IsEnabled = true;
            id_tmb_keywording.IsEnabled = true;
            id_tmb_use_actor.IsEnabled = true;
            id_tmb_to_selected_bin.IsEnabled = true;
            id_thummb_use_actor.IsEnabled = true;
            show_thumb_buttons.Visibility = Visibility.Visible;

            id_delete.IsEnabled = true;

            id_add_to_playlist.IsEnabled = true;
            id_bins_to_selected.IsEnabled = true;
            id_wall_delete.IsEnabled = true;
            id_attract_wall_delete.IsEnabled = true;
            id_wall_bins_to_selected.IsEnabled = true;
            id_attract_wall_bins_to_selected.IsEnabled = true;
            id_playlist_item_remove.IsEnabled = true;

            playlist_new.IsEnabled = true;
            playlist_delete.IsEnabled = true;
            playlist_create.IsEnabled = true;

            remove_action_btn.IsEnabled = true;

            file_addactor.IsEnabled = true;
            // Video details editing enabled for local (admin) connections
            video_details.SetEditingEnabled(true);

            // Keywording enabled for local (admin) connections
            keywording.SetEditingEnabled(true);

            // Bins enabled for local (admin) connections
            bins_window.SetEditingEnabled(true);

            // AddVideos enabled for local (admin) connections
            addvideos.SetEditingEnabled(true);

            // Face recognition enabled for local (admin) connections
            cast.SetEditingEnabled(true);

            // Transcripts enabled for local (admin) connections
            video_transcript.SetEditingEnabled(true);

            // Actors control enabled for local (admin) connections
            actors.SetEditingEnabled(true);

            // Image editing enabled for local (admin) connections
            companion_image_view.SetEditingEnabled(true);
        }

        /// <summary>
        /// Order matters: the menus are reset first, the server mode is decided before the license
        /// check, and the catalog service starts only after the check passes. A failed check
        /// returns early, which also skips registering the window command bindings.
        /// </summary>
        public async Task StartupInit()
        {
            // Set initial state for menus for local connection
            UpdateMenusForLocalConnection();

            // Configure backend server based on system settings (local or remote)
            if (m_ApplicationSettings.RemoteServer != "")
            {
                // A non-empty RemoteServer setting selects remote mode. The remote URL and
                // streaming fields are only reset on the local branch.
                m_UseLocalServer = false;
            }
            else
            {
                m_UseLocalServer = true;
                m_UseIdBasedStreaming = false;
                m_RemoteServerBaseUrl = "";
            }

            // The same local/remote choice is pushed to the image and cover helpers, so they
            // follow the mode chosen above.
            CompanionImages.SetLocalServerUse(m_UseLocalServer);
            AttractCovers.SetLocalServerUse(m_UseLocalServer);
            Attract.SetLocalServerUse(m_UseLocalServer);

            // License validation happens here BEFORE database initialization
            m_LoadScreen.SetStatus(Application.Current.TryFindResource("Status_CheckingLicense") as string ?? "Checking License...");

            // Initialize license handler based on program configuration
            m_LicenseHandler = LicenseFactory.InitLicenseHandler(m_ProgramConfiguration.Configname);

            // Hide load screen before showing license dialog
            m_LoadScreen.Hide();

            // The load screen was hidden just before this check, so any license dialog is not
            // covered by it.
            if (!await m_LicenseHandler.StartupCheck(m_ProgramConfiguration, m_ApplicationSettings))
            {
                // User chose to exit or trial expired without registering
                m_InitFailed = true;
                return; // Exit gracefully (from Task, not void method)
            }

            // Show load screen again for database initialization
            m_LoadScreen.Show();
            m_LoadScreen.SetStatus(Application.Current.TryFindResource("Status_StartingDatabase") as string ?? "Starting database...");

            // m_InitFailed may already have been set before this method ran; the server then does
            // not start.
            if (m_InitFailed == false)
            {
                // Start the CoreWCF catalog service
                StartCatalogServer();
            }

            // Index filters missing?
            if (m_IndexSettings.UseDirectshowMerit == false)
            {
                CheckIndexFilters();
            }

            // Flag that indicates if previous run of program was closed without an error (for error trapping)
            m_PreviousRunClosedOk = m_ApplicationSettings.ClosedOk;

            if (m_ProgramConfiguration.Configname == "Adobe")
            {
                // Hide some menu that the Adobe version should not have
                menu_order.Visibility = Visibility.Collapsed;
                menu_activate.Visibility = Visibility.Collapsed;
            }

            // Show the portal menu only with the Fvc license, enabled when not in trial mode
            if (m_LicenseHandler is ZalnoNia.Licensing.FvcLicenseImpl fvcLicense)
            {
                menu_portal.Visibility = Visibility.Visible;
                menu_portal.IsEnabled = !fvcLicense.IsTrialMode();
            }

            // Setup Maximise/minimise/restore/close commands the window doesn't have a header
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow, OnCanResizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow));
        }

        public async Task InitialStartup()
        {
            // Builds "<LocalAppData>\videocatalog-" followed by a six-digit yyMMdd date and
            // ".vcat", so each day gets its own file name.
            string initial_catalog = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            initial_catalog += "\\videocatalog-";
            initial_catalog += DateTime.Now.ToString("yyMMdd");
            initial_catalog += ".vcat";

            // Settings, path and tutorial are updated only if the new catalog was actually
            // created.
            if (await NewProject(initial_catalog, null, false))
            {
                CloseFileScreen();

                m_ApplicationSettings.DatabasePath = initial_catalog;
                m_ApplicationSettings.ProjectFolder = initial_catalog;
                m_OpenedDatabasePath = initial_catalog;
                UpdateDataView();

                TutorialProgress(TutorialAction.Start);
            }
        }

        bool DoFilterFilesExist()
        {
            // If BaseDirectory fails, root stays empty and the filter paths are resolved relative
            // to the current directory.
            string root = "";
            try
            {
                // Get the base directory of the application
                root = AppDomain.CurrentDomain.BaseDirectory;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to get root: " + ex.Message);
            }

            // BaseDirectory ends with a directory separator, so the configured relative paths are
            // appended directly. Both files must exist.
            string file1 = root + m_IndexSettings.LAVSplitterPath;
            string file2 = root + m_IndexSettings.LAVDecoderPath;
            if (!File.Exists(file1) || !File.Exists(file2))
            {
                return false;
            }

            return true;
        }

        void CheckIndexFilters()
        {
            // The loop body runs at most once: answering yes switches indexing to DirectShow merit
            // and breaks, while answering no shows the reinstall notice and returns with the
            // setting unchanged.
            while (!DoFilterFilesExist())
            {
                string caption = Application.Current.TryFindResource("Dialog_MissingCodecs_Title") as string ?? "Missing codecs";
                string missingfiltersText = Application.Current.TryFindResource("Dialog_MissingCodecs_Message") as string
                    ?? "Local LAV Filters are missing.\n\nDo you want to use default filters instead?";
                FvcYesNoDialog dlg = new FvcYesNoDialog(caption, missingfiltersText);
                dlg.ShowDialog();
                if (dlg.m_WasYes == false)
                {
                    string filtersCaption = Application.Current.TryFindResource("Dialog_MissingFilters_Title") as string ?? "Missing filters";
                    string exitText = Application.Current.TryFindResource("Dialog_MissingFilters_Message") as string
                        ?? "Please close this program and re-run the installation program";
                    new FvcDialog(filtersCaption, exitText).ShowDialog();
                    return;
                }
                else
                {
                    m_IndexSettings.UseDirectshowMerit = true;
                }
                break;
            }
        }

        public void InitBoxedApp()
        {
            // Makes initialization idempotent. The flag is set before the SDK calls, so a failed
            // Init is not retried and OnMainWindowClosed still calls Exit.
            if (m_BoxedAppInitialized == true)
            {
                return;
            }
            m_BoxedAppInitialized = true;

            try
            {
                BoxedAppSDK.NativeMethods.BoxedAppSDK_SetContext("<boxedapp-context-id>");
                BoxedAppSDK.NativeMethods.BoxedAppSDK_Init();
            }
            catch (Exception ex)
            {
                Console.WriteLine("License problem(BoxedAppSDK): " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on the UI thread when the main window is closed.
        /// </summary>
        private void OnMainWindowClosed(object? sender, EventArgs e)
        {
            // Each shutdown step has its own try, so a failure in one does not skip the ones after
            // it.
            m_UNC?.NetUseDelete();
            // Read back by StartupInit as m_PreviousRunClosedOk on the next start.
            m_ApplicationSettings.ClosedOk = true;
            try
            {
                addvideos.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to close addvideos dialog" + ex.Message);
            }
            try
            {
                if (m_BoxedAppInitialized == true)
                {
                    BoxedAppSDK.NativeMethods.BoxedAppSDK_Exit();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Closing boxedappSDK exception:" + ex.Message);
            }

            // Unregister from RunningObjectTable
            UnRegisterAsRunning();
        }

        public void MarkIndexingStart(string path)
        {
            // Repeated starts on the same path add to the count, and a new path resets it to 1.
            // Example: A, A, B leaves path B with count 1, after A had reached 2.
            if (path == m_ApplicationSettings.m_CurrentlyIndexing)
            {
                m_ApplicationSettings.m_CurrentlyIndexingCount++;
                return;
            }

            m_ApplicationSettings.m_CurrentlyIndexing = path;
            m_ApplicationSettings.m_CurrentlyIndexingCount = 1;
        }

        public void MarkIndexingDone()
        {
            // Clears both the path and the count, whatever count had been reached.
            m_ApplicationSettings.m_CurrentlyIndexing = "";
            m_ApplicationSettings.m_CurrentlyIndexingCount = 0;
        }
    }
}
