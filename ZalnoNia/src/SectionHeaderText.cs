using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalnoNia
{
    /// <summary>
    /// A section header displaying the section name, with the individual filter selections
    /// joined onto it, separated by commas, in round brackets. When the join does not fit the
    /// available width the trailing selections are dropped and replaced by an ellipsis.
    /// The full list is available as a tooltip.
    /// </summary>
    public class SectionHeaderText : Decorator
    {
        private readonly string m_Title;
        private readonly List<string> m_Criteria;
        private readonly TextBlock m_Text = new TextBlock();

        /// <summary>
        /// criteria must not be null; the list is kept by reference and only read.
        /// </summary>
        public SectionHeaderText(string title, List<string> criteria)
        {
            m_Title = title;
            m_Criteria = criteria;
            m_Text.Text = title;
            m_Text.TextTrimming = TextTrimming.CharacterEllipsis;
            Child = m_Text;

            // The tooltip is fixed at construction, so later changes to criteria do not reach it.
            if (criteria.Count > 0)
                ToolTip = string.Join(System.Environment.NewLine, criteria);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The text is rebuilt on every measure pass, so resizing re-fits the list.
            m_Text.Text = FitText(constraint.Width);
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// The widest "Title (a, b, …)" that fits the available width, always showing at least
        /// the first selection.
        /// </summary>
        string FitText(double width)
        {
            if (m_Criteria.Count == 0)
                return m_Title;

            // No width limit: show every selection.
            if (double.IsInfinity(width))
                return Compose(m_Criteria.Count);

            // The first selection is kept even when it overflows; TextTrimming then cuts it with
            // an ellipsis.
            string fitted = Compose(1);
            for (int shown = 2; shown <= m_Criteria.Count; shown++)
            {
                string candidate = Compose(shown);
                // Widths grow with each added selection, so the first overflow ends the search.
                if (TextWidth(candidate) > width)
                    break;
                fitted = candidate;
            }
            return fitted;
        }

        string Compose(int count)
        {
            string joined = string.Join(", ", m_Criteria.GetRange(0, count));
            // E.g. title "Genre", criteria a, b, c, count 2 gives "Genre (a, b, …)".
            if (count < m_Criteria.Count)
                joined += ", …";
            return m_Title + " (" + joined + ")";
        }

        double TextWidth(string text)
        {
            // Measured with the TextBlock's own font so the result matches what it will draw.
            var typeface = new Typeface(m_Text.FontFamily, m_Text.FontStyle, m_Text.FontWeight, m_Text.FontStretch);
            var formatted = new FormattedText(
                text,
                CultureInfo.CurrentUICulture,
                m_Text.FlowDirection,
                typeface,
                m_Text.FontSize,
                Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            return formatted.WidthIncludingTrailingWhitespace;
        }
    }
}
