using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using VideoCatalogService;
using ZalnoNia.RemoteCatalogAdminService;

namespace ZalnoNia
{
  // Shows the progress of a catalog backup: starts it on the catalog service, then polls the
  // service for its phase, progress and time left until it is done, has failed or was cancelled.
  public partial class BackupProgress : Window
  {
    // The result and any error are reported through these once the dialog closes
    public bool WasCancelled { get; private set; }
    public string BackupPath { get; private set; }
    public string Error { get; private set; }
    public string Warning { get; private set; }

    private readonly ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService m_Admin;
    private readonly DispatcherTimer m_Timer;
    private bool m_Finished;
    private bool m_CancelRequested;
    private bool m_Polling;

    private string m_Phase = "";
    private DateTime m_PhaseStart = DateTime.UtcNow;

    public BackupProgress(ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService admin)
    {
      InitializeComponent();
      m_Admin = admin;

      m_Timer = new DispatcherTimer();
      m_Timer.Interval = TimeSpan.FromMilliseconds(500);
      m_Timer.Tick += OnTick;

      // The backup is started by this dialog once it is shown
      Loaded += OnLoaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // False means the service already has a backup running, which is reported as an error
        // instead of polled.
        if (!await m_Admin.StartBackupAsync())
        {
          Finish(((string)Application.Current.TryFindResource("Error_BackupAlreadyRunning")) ?? "A backup is already running");
          return;
        }
      }
      catch (Exception error)
      {
        Finish(error.Message);
        return;
      }

      SetPhase("check", -1, -1);
      // Polling starts only after the service has accepted the start, so the first status belongs
      // to this backup.
      m_Timer.Start();
    }

    private async void OnTick(object sender, EventArgs e)
    {
      // Ticks keep firing while a request awaits, so this flag stops status requests from
      // overlapping.
      if (m_Polling || m_Finished)
        return;
      m_Polling = true;
      try
      {
        BackupStatus status = await m_Admin.GetBackupStatusAsync();
        // The dialog may have finished, through cancelling or an error, while the request was
        // awaiting; the late status is then dropped.
        if (m_Finished)
          return;

        switch (status.State)
        {
          case "running":
            if (m_CancelRequested)
              return; // Show 'Cancelling...' until the server actually confirms it stopped
            SetPhase(status.Phase, status.Percent, status.EtaSeconds);
            break;
          case "done":
            BackupPath = status.Result;
            Warning = string.IsNullOrEmpty(status.Warning) ? null : status.Warning;
            Finish(null);
            break;
          case "cancelled":
            WasCancelled = true;
            Finish(null);
            break;
          // An unknown state ends the dialog as a failure, so it can never poll forever on a state
          // it cannot handle.
          default: // "failed", or any state this dialog does not know
            Finish(string.IsNullOrEmpty(status.Result)
                     ? (((string)Application.Current.TryFindResource("Error_FailedBackupDatabase")) ?? "Failed to backup database")
                     : status.Result);
            break;
        }
      }
      catch (Exception error)
      {
        Finish(error.Message);
      }
      finally
      {
        m_Polling = false;
      }
    }

    // Describes what is happening rather than just "Please wait"
    private void SetPhase(string phase, int percent, int eta)
    {
      // Time each new phase from its own start
      if (phase != m_Phase)
      {
        m_Phase = phase;
        m_PhaseStart = DateTime.UtcNow;
      }

      string text;
      switch (phase)
      {
        case "copy":
          text = ((string)Application.Current.TryFindResource("Status_BackupCopying")) ?? "Copying the catalog to the backup file...";
          break;
        case "copy_pages":
          text = ((string)Application.Current.TryFindResource("Status_BackupCopyingPages")) ?? "The catalog could not be rebuilt, copying it page by page instead...";
          break;
        case "verify":
          // A negative percent makes the bar indeterminate further down.
          percent = -1; // There is no verify progress to show
          // A positive eta shows time left, zero shows time spent in this phase, and a negative
          // eta shows neither.
          if (eta > 0)
            text = string.Format(((string)Application.Current.TryFindResource("Status_BackupVerifyingEta")) ?? "Verifying the backup, about {0} left", FormatDuration(eta));
          else if (eta == 0)
          {
            // No time left is expected, so say that verifying is taking longer than the copy did,
            // and how long it has been going
            int elapsed = (int)(DateTime.UtcNow - m_PhaseStart).TotalSeconds;
            text = string.Format(((string)Application.Current.TryFindResource("Status_BackupVerifyingLong")) ?? "Verifying the backup, taking longer than the copy did ({0} so far)", FormatDuration(elapsed));
          }
          else
            text = ((string)Application.Current.TryFindResource("Status_BackupVerifying")) ?? "Verifying the backup...";
          break;
        default:
          text = ((string)Application.Current.TryFindResource("Status_BackupChecking")) ?? "Preparing the backup...";
          break;
      }
      status_text.Content = text;

      if (percent < 0)
      {
        progress_bar.IsIndeterminate = true;
      }
      else
      {
        progress_bar.IsIndeterminate = false;
        progress_bar.Value = percent;
      }
    }

    private static string FormatDuration(int seconds)
    {
      if (seconds < 60)
        return string.Format(((string)Application.Current.TryFindResource("Status_BackupSeconds")) ?? "{0} s", Math.Max(1, seconds));
      // Minutes round up, so 61 seconds shows as 2 min and 120 seconds as 2 min.
      int minutes = (seconds + 59) / 60;
      return string.Format(((string)Application.Current.TryFindResource("Status_BackupMinutes")) ?? "{0} min", minutes);
    }

    private void Finish(string error)
    {
      // Several paths can finish the dialog (tick, cancel error, load); only the first result is
      // kept.
      if (m_Finished)
        return;
      m_Finished = true;
      m_Timer.Stop();
      Error = error;
      // m_Finished is set before Close, so OnClosing lets this close through instead of turning it
      // into a cancel.
      Close();
    }

    // Asks the service to cancel the backup; also reachable from the keyboard (Escape) and by closing the window
    private async Task RequestCancel()
    {
      // A second cancel or a cancel after finishing sends nothing more to the service.
      if (m_CancelRequested || m_Finished)
        return;
      m_CancelRequested = true;
      btnCancel.IsEnabled = false;
      status_text.Content = ((string)Application.Current.TryFindResource("Status_BackupCancelling")) ?? "Cancelling, please wait...";
      progress_bar.IsIndeterminate = true;
      try
      {
        // The dialog stays open after this; it closes only once polling sees the "cancelled"
        // state.
        await m_Admin.CancelBackupAsync();
      }
      catch (Exception error)
      {
        Finish(error.Message);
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
        // Not awaited; errors inside are turned into Finish by RequestCancel itself.
        RequestCancel();
      }
    }

    // Closing before the backup has finished asks it to cancel instead
    protected override void OnClosing(CancelEventArgs e)
    {
      if (!m_Finished)
      {
        // The window stays open while the cancel goes to the service; Finish closes it later.
        e.Cancel = true;
        RequestCancel();
      }
      base.OnClosing(e);
    }
  }
}
