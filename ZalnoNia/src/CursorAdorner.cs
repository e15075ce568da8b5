using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ZalnoNia
{
    /// <summary>Marks the drag cursor over a list: a green dot when a drop is allowed, red when not.</summary>
    public class CursorAdorner : Adorner
    {
        bool m_DropAllowed;

        public CursorAdorner(UIElement adorned_element) : base(adorned_element)
        {
            IsHitTestVisible = false;
        }

        public void SetDropAllowed(bool allowed)
        {
            m_DropAllowed = allowed;
        }

        protected override void OnRender(DrawingContext drawing_context)
        {
            Brush brush = m_DropAllowed ? Brushes.LimeGreen : Brushes.Red;
            drawing_context.DrawEllipse(brush, null, new Point(12, 12), 5, 5);
        }
    }
}
