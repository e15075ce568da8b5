/*
 * Starts an optimize run on the admin service once the window has loaded, then polls its status
 * every 500 ms and shows the phase, percentage and time estimate. The poll ends the window when
 * the service reports done, cancelled or any other state. Finish records the error and closes. The
 * cancel button, Escape and an attempt to close all go through RequestCancel. It asks the service
 * to stop, and the window then waits for a later poll to report the stop. m_Finished decides
 * whether OnClosing lets a close through.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ZalnoNia.RemoteCatalogAdminService;
using VideoCatalogService;
using IVideoCatalogAdminService = ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService;

namespace ZalnoNia
{
    /// <summary>
    /// Drives an optimize run, modeless, so the window stays alive while the
    /// user works around it.
    ///
    /// This window never does the work: it calls Service.StartOptimize and then
    /// polls GetOptimizeStatus.  The service owns the run and reports how much
    /// of it is done; this window only shows that and forwards a cancel request.
    /// </summary>
    public partial class OptimizeProgress : Window
    {
        /// <summary>
        /// m_Polling keeps ticks from overlapping while a status call is still awaited.
        /// m_CancelRequested hides running updates once a cancel has been asked for. m_Finished
        /// stops polling for good.
        /// </summary>
        private readonly IVideoCatalogAdminService m_Admin;
        private readonly bool m_IndexesOnly;
        private readonly DispatcherTimer m_Timer;
        private bool m_Finished = false;
        private bool m_CancelRequested = false;
        private bool m_Polling = false;

        // When the current phase started, for an estimate while the percentage
        // is still moving within it.
        private string m_Phase = "";
        /// <summary>
        /// Reset by SetPhase whenever the reported phase string changes.
        /// </summary>
        private DateTime m_PhaseStart = DateTime.UtcNow;

        /// <summary>
        /// True when the run was cancelled.
        /// </summary>
        public bool WasCancelled { get; private set; } = false;

        /// <summary>Set when the run failed.</summary>
        public string Error { get; private set; } = null;

        /// <summary>
        /// indexes_only is passed to StartOptimizeAsync and also drops the "step N of 3" numbering
        /// from the status text.
        /// </summary>
        public OptimizeProgress(IVideoCatalogAdminService admin, bool indexes_only)
        {
            InitializeComponent();
            m_Admin = admin;
            m_IndexesOnly = indexes_only;

            m_Timer = new DispatcherTimer();
            m_Timer.Interval = TimeSpan.FromMilliseconds(500);
            m_Timer.Tick += OnTick;

            Loaded += OnLoaded;
        }

        /// <summary>
        /// The timer starts only after the service has accepted the run. A false result or an
        /// exception closes the window with that message as Error.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!await m_Admin.StartOptimizeAsync(m_IndexesOnly))
                {
                    Finish(Application.Current.TryFindResource("Error_OptimizeAlreadyRunning") as string ?? "Optimize is already running");
                    return;
                }
            }
            catch (Exception ex)
            {
                Finish(ex.Message);
                return;
            }

            m_Timer.Start();
        }

        private async void OnTick(object sender, EventArgs e)
        {
            // DispatcherTimer keeps firing during the await, so a tick that arrives while a poll
            // is pending is skipped rather than queued.
            if (m_Polling || m_Finished) return;
            m_Polling = true;

            try
            {
                BackupStatus status = await m_Admin.GetOptimizeStatusAsync();
                // A failed cancel call can run Finish while this poll awaited, so the late status
                // is dropped.
                if (m_Finished) return;

                // Once cancel has been requested, status still reports the run
                // as running until it notices, so those polls are not shown.
                switch (status.State)
                {
                    case "running":
                        if (m_CancelRequested) break;
                        SetPhase(status.Phase, status.Percent, status.EtaSeconds);
                        break;
                    case "done":
                        Finish(null);
                        break;
                    case "cancelled":
                        WasCancelled = true;
                        Finish(null);
                        break;
                    // Any state other than running, done or cancelled counts as a failure. The
                    // service's Result text becomes Error, or a fallback text when it is empty.
                    default:
                        Finish(string.IsNullOrEmpty(status.Result) ? "Unknown optimize failure" : status.Result);
                        break;
                }
            }
            catch (Exception ex)
            {
                Finish(ex.Message);
            }
            finally
            {
                m_Polling = false;
            }
        }

        /// <summary>
        /// permille is in thousandths. A negative value means unmeasured, and the bar then goes
        /// indeterminate.
        /// </summary>
        private void SetPhase(string phase, int permille, int eta)
        {
            if (phase != m_Phase)
            {
                m_Phase = phase;
                m_PhaseStart = DateTime.UtcNow;
            }

            string text;
            int step;
            switch (phase)
            {
                case "check":
                    text = Application.Current.TryFindResource("Status_OptimizeChecking") as string ?? "Checking the catalog";
                    step = 1;
                    break;
                case "index":
                    text = Application.Current.TryFindResource("Status_OptimizeIndexing") as string ?? "Building the scene search index";
                    step = 2;
                    break;
                case "compact":
                    text = Application.Current.TryFindResource("Status_OptimizeCompacting") as string ?? "Compacting the catalog";
                    step = 3;
                    break;
                // An empty or unknown phase shows the preparing text and returns before any step
                // or percentage is added, although m_Phase has already been updated.
                default:
                    status_text.Content = Application.Current.TryFindResource("Status_OptimizeStarting") as string ?? "Preparing to optimize...";
                    progress_bar.IsIndeterminate = true;
                    return;
            }

            // The step numbering only makes sense when the whole of optimize
            // is running.
            if (!m_IndexesOnly)
                text = string.Format(Application.Current.TryFindResource("Status_OptimizeStep") as string ?? "{0} (step {1} of {2})", text, step, 3);

            if (permille >= 0.0)
            {
                // 425 becomes 0.425, which P1 formats as 42.5 % in the current culture's style.
                string pct = (permille / 1000.0).ToString("P1", CultureInfo.CurrentCulture);
                // The service's estimate is preferred. Without one, the text shows the time
                // elapsed since this phase began.
                if (eta > 0)
                    text = string.Format(
                        Application.Current.TryFindResource("Status_OptimizeTimeLeft") as string ?? "{0}: {1}, about {2} left",
                        text, pct, FormatDuration(eta));
                else
                    text = string.Format(
                        Application.Current.TryFindResource("Status_OptimizeSoFar") as string ?? "{0}: {1}, {2} so far",
                        text, pct, FormatDuration((int)(DateTime.UtcNow - m_PhaseStart).TotalSeconds));
            }

            status_text.Content = text;

            // A negative permille means the phase has nothing to measure yet.
            if (permille < 0)
            {
                progress_bar.IsIndeterminate = true;
            }
            else
            {
                progress_bar.IsIndeterminate = false;
                progress_bar.Value = permille;
            }
        }

        /// <summary>
        /// Under a minute the value shows as seconds with a floor of 1, so 0 shows as "1 s".
        /// Otherwise it rounds up to whole minutes: 61 gives (61 + 59) / 60 = 2 min, and 60 gives 1
        /// min.
        /// </summary>
        private static string FormatDuration(int seconds)
        {
            if (seconds < 60)
                return string.Format(Application.Current.TryFindResource("Status_BackupSeconds") as string ?? "{0} s", Math.Max(1, seconds));
            int minutes = (seconds + 59) / 60;
            return string.Format(Application.Current.TryFindResource("Status_BackupMinutes") as string ?? "{0} min", minutes);
        }

        /// <summary>
        /// Formats a byte count as gigabytes, or as whole megabytes below that.
        /// </summary>
        public static string FormatBytes(long bytes)
        {
            // At 1 GiB and above it shows one decimal, so 1.5 GiB gives "1.5 GB". Below that it
            // rounds up to whole MiB with a floor of 1, so 1,500,000 bytes gives 2 MB, and 0 gives
            // 1 MB.
            if (bytes >= 1024.0 * 1024.0 * 1024.0)
                return ((double)bytes / (1024.0 * 1024.0 * 1024.0)).ToString("0.0", CultureInfo.CurrentCulture) + " GB";
            return Math.Max(1L, (long)Math.Ceiling(bytes / (1024.0 * 1024.0))).ToString(CultureInfo.CurrentCulture) + " MB";
        }

        /// <summary>
        /// Only the first call counts. m_Finished is set before Close so that OnClosing lets this
        /// close through instead of turning it into a cancel request.
        /// </summary>
        private void Finish(string error)
        {
            if (m_Finished) return;
            m_Finished = true;
            m_Timer.Stop();
            Error = error;
            Close();
        }

        /// <summary>
        /// Only the first request counts. If the service rejects the cancel call, the window
        /// finishes with that message.
        /// </summary>
        private async Task RequestCancel()
        {
            if (m_CancelRequested || m_Finished) return;
            m_CancelRequested = true;
            btnCancel.IsEnabled = false;
            status_text.Content = Application.Current.TryFindResource("Status_BackupCancelling") as string ?? "Cancelling, please wait...";
            progress_bar.IsIndeterminate = true;

            try
            {
                await m_Admin.CancelOptimizeAsync();
            }
            catch (Exception ex)
            {
                Finish(ex.Message);
            }
        }

        private async void onCancel(object sender, RoutedEventArgs e)
        {
            await RequestCancel();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled && e.Key == Key.Escape)
            {
                e.Handled = true;
                // This call is not awaited. RequestCancel catches its own exceptions.
                RequestCancel();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing asks for a cancel instead; the window closes once the
            // service reports that the run has stopped.
            if (!m_Finished)
            {
                e.Cancel = true;
                RequestCancel();
            }
            base.OnClosing(e);
        }
    }
}
