/*
 * Runs a catalog vacuum on a background task and exposes its progress for polling. Start switches
 * the status to running under s_Lock and passes Run the token. Run takes the catalog's own lock,
 * so it cannot overlap other code locking that catalog, copies Vacuum's progress into the shared
 * status, then writes one final state. Status hands out a copy, and Cancel only signals the token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace VideoCatalogService
{
	/// <summary>
	/// Remote optimize. Runs on a worker thread with progress polled through Status.
	/// </summary>
	internal static class OptimizeJob
	{
		private static readonly object s_Lock = new object();
		private static CancellationTokenSource s_Cancel = null;
		/// <summary>
		/// Percent and EtaSeconds of -1 mean not yet known.
		/// </summary>
		private static BackupStatus s_Status = new BackupStatus { State = "idle", Phase = "", Percent = -1, EtaSeconds = -1, Result = "", Warning = "" };

		public static bool Start(VideoCatalog catalog, bool indexes_only)
		{
			lock (s_Lock)
			{
				// Checking and setting the state inside one lock stops two callers from both
				// launching a run.
				if (s_Status.State == "running") return false;
				s_Cancel = new CancellationTokenSource();
				s_Status = new BackupStatus { State = "running", Phase = indexes_only ? "index" : "check", Percent = -1, EtaSeconds = -1, Result = "", Warning = "" };
				CancellationToken token = s_Cancel.Token;
				Task.Run(() => Run(catalog, indexes_only, token));
				return true;
			}
		}

		public static BackupStatus Status()
		{
			lock (s_Lock)
			{
				return new BackupStatus { State = s_Status.State, Phase = s_Status.Phase, Percent = s_Status.Percent, EtaSeconds = s_Status.EtaSeconds, Result = s_Status.Result, Warning = s_Status.Warning };
			}
		}

		public static void Cancel()
		{
			lock (s_Lock)
			{
				if (s_Status.State == "running" && s_Cancel != null) s_Cancel.Cancel();
			}
		}

		private static void Run(VideoCatalog catalog, bool indexes_only, CancellationToken token)
		{
			bool success = false;
			string error = null;
			try
			{
				lock (catalog)
				{
					// The callback takes s_Lock so Status never copies a half-written phase,
					// percent and eta.
					success = catalog.Vacuum(indexes_only, token, (phase, percent, eta) =>
					{
						lock (s_Lock) { s_Status.Phase = phase; s_Status.Percent = percent; s_Status.EtaSeconds = eta; }
					});
					if (!success) error = catalog.GetLastError();
				}
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}
			lock (s_Lock)
			{
				if (success) s_Status = new BackupStatus { State = "done", Phase = "", Percent = 100, Result = "", Warning = "" };
				else if (token.IsCancellationRequested || error == "cancelled") s_Status = new BackupStatus { State = "cancelled", Phase = "", Percent = -1, Result = "", Warning = "" };
				else s_Status = new BackupStatus { State = "failed", Phase = "", Percent = -1, Result = string.IsNullOrEmpty(error) ? "Unknown optimize failure" : error, Warning = "" };
				s_Cancel = null;
			}
		}
	}
}
