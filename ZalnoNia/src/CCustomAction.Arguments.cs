using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ZalnoNia
{
    // The parts of a custom action that use no WPF types: its shortcut numbering and the command
    // tags of its argument line.
    public partial class CCustomAction
    {
        static int s_NextShortcutID = 0;
        int m_ShortcutID = s_NextShortcutID++;

        /// <summary>
        /// The number hotkeys, menus and scripts run the action by. Setting one, as the settings
        /// file does, keeps the actions made after it numbered past it.
        /// </summary>
        public int ShortcutID
        {
            get { return m_ShortcutID; }
            set { m_ShortcutID = value; s_NextShortcutID = Math.Max(s_NextShortcutID, value + 1); }
        }

        /// <summary>
        /// Replaces each command tag the action wizard offers with the selection's value; a tag
        /// with nothing selected for it becomes empty. {pick_file} is left to the caller.
        /// </summary>
        public static string ExpandTags(string text, string video_file, string video_title, string video_link, double thumb_time,
                                        string preview_image, string actor_firstname, string actor_lastname, string output_file)
        {
            video_file = video_file ?? "";
            video_title = video_title ?? "";
            text = text.Replace("{video_file}", video_file);
            text = text.Replace("{video_folder}", video_file.Length > 0 ? Path.GetDirectoryName(video_file) : "");
            text = text.Replace("{video_title_trimmed}", TrimTitle(video_title));
            text = text.Replace("{video_title}", video_title);
            text = text.Replace("{video_link}", video_link ?? "");
            text = text.Replace("{thumb_time_seconds}", thumb_time >= 0 ? thumb_time.ToString("0.###", CultureInfo.InvariantCulture) : "");
            text = text.Replace("{thumb_time}", thumb_time >= 0 ? TimeSpan.FromSeconds(thumb_time).ToString(@"hh\:mm\:ss") : "");
            text = text.Replace("{preview_image}", preview_image ?? "");
            text = text.Replace("{actor_firstname}", actor_firstname ?? "");
            text = text.Replace("{actor_lastname}", actor_lastname ?? "");
            if (output_file != null)
                text = text.Replace("{output_file}", output_file);
            return text;
        }

        /// <summary>
        /// The title up to its first '-' and before any word that is a number above 1000 (a year,
        /// a resolution), e.g. "Summer Trip 2019 HD" gives "Summer Trip".
        /// </summary>
        static string TrimTitle(string title)
        {
            int dash = title.IndexOf('-');
            string[] words = (dash >= 0 ? title.Substring(0, dash) : title).Split(' ');
            int end = Array.FindIndex(words, w => int.TryParse(w, out int number) && number > 1000);
            return string.Join(" ", end >= 0 ? words.Take(end) : words).Trim();
        }
    }
}
