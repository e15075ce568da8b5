/*
 * Draws one star per unit of Maximum, filled while its index is below Value, and sets Value from
 * the clicked star. Layout, drawing and hit testing all use the same StarSize cell.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ZalnoNia
{
    /// <summary>
    /// Star rating from 0 to 5. Clicking the n-th star sets Value to n (RangeBase raises
    /// ValueChanged); 0 means unrated. A disabled control ignores clicks.
    /// </summary>
    public class Rating : RangeBase
    {
        const double StarSize = 18;

        static Rating()
        {
            MaximumProperty.OverrideMetadata(typeof(Rating), new FrameworkPropertyMetadata(5.0));
            // AffectsRender makes every change of Value repaint the stars.
            ValueProperty.OverrideMetadata(typeof(Rating), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        public Rating()
        {
            Cursor = Cursors.Hand;
            // The transparent fill drawn in OnRender lets clicks between glyphs still hit the
            // control.
            Background = Brushes.Transparent;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The constraint is ignored; five stars give 90 by 18.
            return new Size(StarSize * Maximum, StarSize);
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background, null, new Rect(RenderSize));
            Brush on = Foreground ?? Brushes.Gold;
            double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            for (int i = 0; i < (int)Maximum; i++)
            {
                // Star i is filled when i < Value, so Value 3 fills stars 0, 1 and 2.
                var star = new FormattedText(i < Value ? "\u2605" : "\u2606", CultureInfo.CurrentUICulture,
                    FlowDirection.LeftToRight, new Typeface("Segoe UI Symbol"), StarSize - 2,
                    IsEnabled ? on : Brushes.Gray, dpi);
                dc.DrawText(star, new Point(i * StarSize, 0));
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (!IsEnabled)
                return;
            // X 40 gives 40 / 18 = 2.2, truncated to 2, plus 1, so Value becomes 3. Clamping makes
            // a click past the last star give Maximum.
            int star = (int)(e.GetPosition(this).X / StarSize) + 1;
            Value = Math.Max(Minimum, Math.Min(Maximum, star));
            e.Handled = true;
        }
    }
}
