using System;
using System.ComponentModel;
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
    /// Drives a recovery, modeless so the window stays alive the whole time, and
    /// for the same reasons as OptimizeProgress: the service owns the work and
    /// this window only starts it, polls it and forwards a cancel request.
    ///
    /// A recovery can run for a long time, so this window shows which step it is
    /// on, how many rows it has copied, any damage found, and how long it
    /// expects the rest to take.
    /// </summary>
    public partial class RecoverProgress : Window
    {
        private readonly IVideoCatalogAdminService m_Admin;
        private readonly string m_TargetPath;
        private readonly DispatcherTimer m_Timer;
        private bool m_Finished = false;
        private bool m_CancelRequested = false;
        private bool m_Polling = false;

        /// <summary>
        /// True when the recovery was cancelled.
        /// </summary>
        public bool WasCancelled { get; private set; } = false;

        /// <summary>
        /// The finished recovery's account of itself, for the window to report.
        /// Null on a failure or a cancel.
        /// </summary>
        public RecoverStatus Result { get; private set; } = null;

        /// <summary>Set when the recovery failed.</summary>
        public string Error { get; private set; } = null;

        /// <summary>
        /// The last status the service reported before Error was set, so the
        /// window can offer what was salvaged rather than only the reason it
        /// stopped.  Null when the service could not be reached.
        /// </summary>
        public RecoverStatus Failure { get; private set; } = null;

        public RecoverProgress(IVideoCatalogAdminService admin, string target_path)
        {
            InitializeComponent();
            m_Admin = admin;
            m_TargetPath = target_path;

            m_Timer = new DispatcherTimer();
            m_Timer.Interval = TimeSpan.FromMilliseconds(500);
            m_Timer.Tick += OnTick;

            Loaded += OnLoaded;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!await m_Admin.StartRecoverAsync(m_TargetPath))
                {
                    Finish(Application.Current.TryFindResource("Error_RecoverAlreadyRunning") as string ?? "A recovery is already running");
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

        /// <summary>
        /// m_Polling makes sure only one status call is in flight at a time; Finish during the
        /// await is checked for right after.
        /// </summary>
        private async void OnTick(object sender, EventArgs e)
        {
            if (m_Polling || m_Finished) return;
            m_Polling = true;

            try
            {
                RecoverStatus status = await m_Admin.GetRecoverStatusAsync();
                if (m_Finished) return;

                // Once a cancel has been asked for, status still reports the
                // recovery running until it notices, so those polls are skipped.
                switch (status.State)
                {
                    case "running":
                        if (m_CancelRequested) break;
                        Show(status);
                        break;
                    case "done":
                        Result = status;
                        Finish(null);
                        break;
                    case "cancelled":
                        WasCancelled = true;
                        Finish(null);
                        break;
                    default:
                        // The last status is kept so the caller can report what was salvaged next
                        // to the error.
                        Failure = status;
                        Finish(string.IsNullOrEmpty(status.Result) ? Application.Current.TryFindResource("Error_RecoverUnknown") as string ?? "The recovery stopped without a reason." : status.Result);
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

        private void Show(RecoverStatus status)
        {
            switch (status.Phase)
            {
                case "snapshot":
                    status_text.Content = Application.Current.TryFindResource("Status_RecoverSnapshot") as string ?? "Step 1 of 4: Taking a snapshot of the catalog...";
                    break;
                case "copy":
                    status_text.Content = string.Format(
                        Application.Current.TryFindResource("Status_RecoverCopying") as string ?? "Step 2 of 4: Copying table {0} ({1} of {2})...",
                        status.Table, Math.Min(status.TablesDone + 1, status.TablesTotal), status.TablesTotal);
                    break;
                case "indexes":
                    status_text.Content = Application.Current.TryFindResource("Status_RecoverIndexes") as string ?? "Step 3 of 4: Rebuilding indexes...";
                    break;
                case "verify":
                    status_text.Content = Application.Current.TryFindResource("Status_RecoverVerifying") as string ?? "Step 4 of 4: Verifying the recovered catalog...";
                    break;
                default:
                    status_text.Content = Application.Current.TryFindResource("Status_RecoverChecking") as string ?? "Checking free space...";
                    break;
            }

            string detail = "";
            // The row count stays visible after the copy step once any rows have been copied.
            if (status.Phase == "copy" || status.RowsCopied > 0)
                detail = string.Format(
                    Application.Current.TryFindResource("Status_RecoverRows") as string ?? "Rows copied: {0}",
                    status.RowsCopied.ToString("N0"));
            if (status.EtaSeconds > 0)
            {
                string eta = string.Format(
                    Application.Current.TryFindResource("Status_RecoverTimeLeft") as string ?? "about {0} left",
                    FormatDuration(status.EtaSeconds));
                detail = detail.Length > 0 ? detail + " · " + eta : eta;
            }
            rows_text.Content = detail;

            // Once shown, the damage line stays visible, even for polls that report no damage.
            if (status.DamagedAreas > 0 || status.RowsUnreadable > 0)
            {
                damage_text.Content = string.Format(
                    Application.Current.TryFindResource("Status_RecoverDamage") as string ?? "Damaged areas found: {0} · rows lost: up to {1} · recovered: {2} · unreadable: {3}",
                    status.DamagedAreas.ToString("N0"),
                    status.RowsInLostAreas.ToString("N0"),
                    status.RowsReclaimed.ToString("N0"),
                    status.RowsUnreadable.ToString("N0"));
                damage_text.Visibility = Visibility.Visible;
            }

            if (status.Percent < 0)
            {
                progress_bar.IsIndeterminate = true;
            }
            else
            {
                progress_bar.IsIndeterminate = false;
                progress_bar.Value = status.Percent;
            }
        }

        private static string FormatDuration(int seconds)
        {
            if (seconds < 60)
                return string.Format(Application.Current.TryFindResource("Status_BackupSeconds") as string ?? "{0} s", Math.Max(1, seconds));
            // From two hours up the estimate is in tenths of hours: 9000 s shows 2.5 h; below
            // that, minutes round up, as in OptimizeProgress.
            if (seconds < 2 * 3600)
            {
                int minutes = (seconds + 59) / 60;
                return string.Format(Application.Current.TryFindResource("Status_BackupMinutes") as string ?? "{0} min", minutes);
            }
            double hours = seconds / 3600.0;
            return string.Format(Application.Current.TryFindResource("Status_RecoverHours") as string ?? "{0} h", hours.ToString("0.0"));
        }

        private void Finish(string error)
        {
            if (m_Finished) return;
            m_Finished = true;
            m_Timer.Stop();
            Error = error;
            Close();
        }

        private async Task RequestCancel()
        {
            if (m_CancelRequested || m_Finished) return;
            m_CancelRequested = true;
            btnCancel.IsEnabled = false;
            status_text.Content = Application.Current.TryFindResource("Status_BackupCancelling") as string ?? "Cancelling, please wait...";
            progress_bar.IsIndeterminate = true;

            try
            {
                await m_Admin.CancelRecoverAsync();
                // The window closes on a later poll, once the service reports
                // the cancel.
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
                RequestCancel();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing asks for a cancel instead; the window closes once the
            // service reports that the recovery has stopped.
            if (!m_Finished)
            {
                e.Cancel = true;
                // Closing is refused until the service reports an end; cancel failures close the
                // window through Finish.
                RequestCancel();
            }
            base.OnClosing(e);
        }
    }
}
