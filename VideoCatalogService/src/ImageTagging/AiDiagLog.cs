using System;
using System.IO;

namespace VideoCatalogService.ImageTagging
{
	/// <summary>
	/// Timestamped diagnostics for the catalog AI code, written to ai-diag.log under the local application
	/// data folder. Each line is appended on its own, so the log is readable while a run is in flight.
	/// </summary>
	public static class AiDiagLog
	{
		private static readonly object Lock = new object();

		private static string _path;

		public static string Path
		{
			get
			{
				// Worked out once; an empty string caches the failure, so it is not retried.
				if (_path == null)
				{
					try
					{
						string dir = System.IO.Path.Combine(
							Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
							"FastZalnoNia", "logs");
						Directory.CreateDirectory(dir);
						_path = System.IO.Path.Combine(dir, "ai-diag.log");
					}
					catch
					{
						_path = string.Empty;
					}
				}
				return _path;
			}
		}

		/// <summary>Appends one line; never throws.</summary>
		public static void Write(string message)
		{
			try
			{
				string path = Path;
				if (string.IsNullOrEmpty(path)) return;
				lock (Lock)
				{
					// The lock keeps lines from interleaving between threads within this process.
					File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + Environment.CurrentManagedThreadId + "] " + message + Environment.NewLine);
				}
			}
			catch
			{
			}
		}
	}
}
