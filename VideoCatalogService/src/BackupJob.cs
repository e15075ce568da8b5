using System;
using System.Threading;
using System.Threading.Tasks;
using CoreWCF;

namespace VideoCatalogService
{
	/// <summary>
	/// A remote backup. Runs on a worker thread so the request returns at once; clients poll Status.
	/// One backup at a time.
	/// </summary>
	[GlobalErrorBehavior(typeof(GlobalErrorHandler))]
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
	internal static class BackupJob
	{
		private static readonly object s_Lock = new object();
		private static CancellationTokenSource s_Cancel = null;
		/// <summary>
		/// Percent and EtaSeconds of -1 mean unknown; Result and Warning start empty so clients
		/// never read null.
		/// </summary>
		private static BackupStatus s_Status = new BackupStatus { State = "idle", Phase = "", Percent = -1, EtaSeconds = -1, Result = "", Warning = "" };

		/// <summary>Queues a backup; returns false while one is already running.</summary>
		public static bool Start(VideoCatalog catalog, string backup_path)
		{
			lock (s_Lock)
			{
				// The check and the state change happen under one lock, so two concurrent Start
				// calls cannot both launch a run.
				if (s_Status.State == "running") return false;
				s_Cancel = new CancellationTokenSource();
				s_Status = new BackupStatus { State = "running", Phase = "check", Percent = -1, EtaSeconds = -1, Result = "", Warning = "" };
				CancellationToken token = s_Cancel.Token;
				// The token is taken before the worker starts, because Run sets s_Cancel to null
				// when it finishes.
				Task.Run(() => Run(catalog, backup_path, token));
				return true;
			}
		}

		/// <summary>Current snapshot; copied under the lock so readers never see a torn update.</summary>
		public static BackupStatus Status()
		{
			lock (s_Lock)
			{
				return new BackupStatus { State = s_Status.State, Phase = s_Status.Phase, Percent = s_Status.Percent, EtaSeconds = s_Status.EtaSeconds, Result = s_Status.Result, Warning = s_Status.Warning };
			}
		}

		/// <summary>Requests cooperative cancellation; no-op when nothing is running.</summary>
		public static void Cancel()
		{
			lock (s_Lock)
			{
				if (s_Status.State == "running" && s_Cancel != null) s_Cancel.Cancel();
			}
		}

		private static void Run(VideoCatalog catalog, string backup_path, CancellationToken token)
		{
			bool success = false;
			string error = null;
			string warning = "";
			try
			{
				// Locking the catalog keeps backup, optimize and recovery from running over the
				// same catalog at once.
				lock (catalog)
				{
					success = catalog.Backup(backup_path, token, (phase, percent, eta) =>
					{
						// Progress is written under the status lock so Status() never copies a
						// half-updated phase, percent and ETA.
						lock (s_Lock) { s_Status.Phase = phase; s_Status.Percent = percent; s_Status.EtaSeconds = eta; }
					});
					if (success) warning = catalog.GetLastBackupWarning() ?? "";
					else error = catalog.GetLastError();
				}
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}
			// Success is checked before cancellation, so a cancel that arrives too late to stop
			// the work still reports "done".
			lock (s_Lock)
			{
				if (success) s_Status = new BackupStatus { State = "done", Phase = "", Percent = 100, Result = backup_path, Warning = warning };
				else if (token.IsCancellationRequested) s_Status = new BackupStatus { State = "cancelled", Phase = "", Percent = -1, Result = "", Warning = "" };
				else s_Status = new BackupStatus { State = "failed", Phase = "", Percent = -1, Result = string.IsNullOrEmpty(error) ? "Unknown backup failure" : error, Warning = "" };
				// Cleared so Cancel cannot touch a finished run's source. The source is not
				// disposed here.
				s_Cancel = null;
			}
		}
	}
}
