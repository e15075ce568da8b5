using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZalnoNia
{
    /// <summary>
    /// Seek bar of the player panes: while the thumb is dragged, its tooltip shows the position
    /// as a time (h:mm:ss) instead of the raw slider value in seconds.
    /// </summary>
    public class FormattedSlider : Slider
    {
        readonly ToolTip m_TimeTip = new ToolTip { Placement = PlacementMode.Top };

        public static string FormatTime(double seconds)
        {
            if (double.IsNaN(seconds) || seconds < 0)
                seconds = 0;
            TimeSpan t = TimeSpan.FromSeconds(seconds);
            return t.TotalHours >= 1 ? t.ToString(@"h\:mm\:ss") : t.ToString(@"m\:ss");
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);
            m_TimeTip.PlacementTarget = e.OriginalSource as Thumb;
            m_TimeTip.Content = FormatTime(Value);
            m_TimeTip.IsOpen = true;
        }

        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            base.OnThumbDragDelta(e);
            m_TimeTip.Content = FormatTime(Value);
            // Nudging the offset makes the popup follow the moving thumb.
            m_TimeTip.HorizontalOffset += 0.001;
            m_TimeTip.HorizontalOffset -= 0.001;
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);
            m_TimeTip.IsOpen = false;
        }
    }
}
