using System;
using System.Globalization;
using System.Windows.Data;

namespace ZalnoNia
{
    /// <summary>
    /// Turns an icon path into the path of its highlight variant, for the
    /// HoverIcon.Highlight binding.  Both separator spellings are recognized.
    /// </summary>
    public sealed class HighlightIconPathConverter : IValueConverter
    {
        private const string Base = "icons2026/";
        private const string Highlight = "icons2026_highlight/";

        /// <summary>
        /// For example "icons2026\\tool\\play.png" becomes "icons2026_highlight/tool/play.png"; a
        /// path outside the base folder gives null, which leaves the icon without a highlight.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string path = value as string;
            if (string.IsNullOrEmpty(path)) return null;

            string normal = path.Replace('\\', '/');
            // Prefix matching ignores case, but the remainder is copied exactly as it was written.
            if (!normal.StartsWith(Base, StringComparison.OrdinalIgnoreCase))
                return null;

            return Highlight + normal.Substring(Base.Length);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
