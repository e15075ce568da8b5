/*
 * Runs catalog copy-recovery on a background task and keeps the latest progress snapshot for
 * polling. Progress arrives as whole RecoverStatus objects that replace the shared status. The
 * final state is built from a copy of the last one, so table and row counts carry into the done,
 * cancelled and failed results. Locking of the catalog and the status follows the same pattern as
 * the other background jobs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace VideoCatalogService
{
	/// <summary>
	/// Runs catalog copy-recovery inside the service on a worker thread; clients poll Status.
	/// </summary>
	internal static class RecoverJob
	{
		private static readonly object s_Lock = new object();
		private static CancellationTokenSource s_Cancel = null;
		private static RecoverStatus s_Status = new RecoverStatus { State = "idle", Phase = "", Percent = -1, EtaSeconds = -1, Table = "", Result = "", Details = "" };

		/// <summary>
		/// Queues recovery to <paramref name="target_path"/> (service-machine path).
		/// </summary>
		public static bool Start(VideoCatalog catalog, string target_path)
		{
			lock (s_Lock)
			{
				if (s_Status.State == "running") return false;
				s_Cancel = new CancellationTokenSource();
				s_Status = new RecoverStatus { State = "running", Phase = "check", Percent = -1, EtaSeconds = -1, Table = "", Result = "", Details = "" };
				CancellationToken token = s_Cancel.Token;
				Task.Run(() => Run(catalog, target_path, token));
				return true;
			}
		}

		public static RecoverStatus Status()
		{
			lock (s_Lock)
			{
				// Clone is shallow, so the Tables array is shared with the stored status rather
				// than copied.
				return s_Status.Clone();
			}
		}

		/// <summary>Cooperative cancel; no-op when nothing is running.</summary>
		public static void Cancel()
		{
			lock (s_Lock)
			{
				if (s_Status.State == "running" && s_Cancel != null) s_Cancel.Cancel();
			}
		}

		private static void Run(VideoCatalog catalog, string target_path, CancellationToken token)
		{
			string summary = null;
			string error = null;
			try
			{
				lock (catalog)
				{
					summary = catalog.RecoverCatalog(target_path, token, (RecoverStatus status) =>
					{
						lock (s_Lock)
						{
							// The reported object is stored as it is, so its state is forced to
							// running until Run writes the final one.
							status.State = "running";
							s_Status = status;
						}
					});
					// A null summary signals failure, and the catalog's last error becomes the
					// result text.
					if (summary == null) error = catalog.GetLastError();
				}
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}
			lock (s_Lock)
			{
				RecoverStatus done = s_Status.Clone();
				done.EtaSeconds = -1;

				if (summary != null)
				{
					done.State = "done";
					done.Phase = "";
					done.Percent = 100;
					done.Result = target_path;
					done.Details = summary;
				}
				else if (token.IsCancellationRequested)
				{
					done.State = "cancelled";
					done.Phase = "";
					done.Percent = -1;
					done.Result = "";
				}
				else
				{
					done.State = "failed";
					done.Phase = "";
					done.Percent = -1;
					done.Result = string.IsNullOrEmpty(error) ? "Unknown recovery failure" : error;
				}

				s_Status = done;
				s_Cancel = null;
			}
		}
	}
}
