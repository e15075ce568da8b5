/*
 * Appends timestamped lines to a per-user player log, but only when the app was started with -log.
 * The switch and the file path are each worked out on first use and then cached. Write swallows
 * every failure, so logging cannot break its caller. MaskToken lets callers hide token values in
 * URLs before they log them.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;

namespace ZalnoNia
{
    /// <summary>
    /// Diagnostic log for the player.  Writes
    /// %LocalAppData%\FastZalnoNia\logs\player.log only when the app is
    /// started with -log.
    /// </summary>
    public static class PlayerDiagLog
    {
        private static readonly object Lock = new object();
        private static string _path;
        /// <summary>
        /// Null means the switch has not been checked yet.
        /// </summary>
        private static bool? _enabled;

        // Matches the session token value inside a stream URL.
        private static readonly Regex TokenPattern =
            new Regex(@"([?&]token=)[^&\s]*", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static bool Enabled
        {
            get
            {
                if (!_enabled.HasValue)
                {
                    // Any exception, or an Application that is not App, leaves logging off for the
                    // rest of the run.
                    try { _enabled = (Application.Current as App)?.HasArgument("-log") == true; }
                    catch { _enabled = false; }
                }
                return _enabled.Value;
            }
        }

        public static string Path
        {
            get
            {
                if (_path == null)
                {
                    try
                    {
                        string dir = System.IO.Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            "FastZalnoNia", "logs");
                        Directory.CreateDirectory(dir);
                        _path = System.IO.Path.Combine(dir, "player.log");
                    }
                    catch { _path = string.Empty; }
                }
                return _path;
            }
        }

        /// <summary>Hides the token value, keeping a log a user can paste back into a support thread.</summary>
        public static string MaskToken(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // The "?token=" or "&token=" prefix is kept, and the value is replaced up to the next
            // & or whitespace, so "a?token=abc&x=1" becomes "a?token=***&x=1".
            return TokenPattern.Replace(text, "$1***");
        }

        public static void Write(string message)
        {
            if (!Enabled) return;
            try
            {
                string path = Path;
                if (string.IsNullOrEmpty(path)) return;
                // The lock keeps appends from different threads from interleaving within the file.
                lock (Lock)
                {
                    File.AppendAllText(path,
                        $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Environment.CurrentManagedThreadId}] {message}{Environment.NewLine}");
                }
            }
            catch { }
        }
    }
}
