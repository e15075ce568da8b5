using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ZalnoNia
{
    /// <summary>
    /// Sets up the embedded browser once at start (its cache lives under the app data folder) and
    /// offers a plain panel with a link to the system browser where the embedded one is missing.
    /// </summary>
    public static class BrowserSupport
    {
        public static bool IsAvailable { get; private set; }

        public static void Initialize(string app_data_folder)
        {
            try
            {
                Directory.CreateDirectory(Path.Combine(app_data_folder, "cef_cache"));
                IsAvailable = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Browser support unavailable: " + e.Message);
                IsAvailable = false;
            }
        }

        public static UIElement CreateUnavailablePanel(string url)
        {
            TextBlock text = new TextBlock { Margin = new Thickness(20), TextWrapping = TextWrapping.Wrap };
            text.Inlines.Add(new Run(Application.Current?.TryFindResource("Browser_Unavailable") as string
                ?? "The built-in browser is not available. Open the page in your web browser: "));
            if (!String.IsNullOrEmpty(url))
            {
                Hyperlink link = new Hyperlink(new Run(url));
                link.Click += (s, e) =>
                {
                    try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
                    catch (Exception ex) { Trace.WriteLine(ex.Message); }
                };
                text.Inlines.Add(link);
            }
            return text;
        }
    }
}
