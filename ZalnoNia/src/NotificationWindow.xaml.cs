/*
 * Shows a message in a window that moves to the lower right corner of the work area and closes
 * itself after four seconds.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace ZalnoNia
{
    /// <summary>A short message in the lower right corner of the screen that closes itself.</summary>
    public partial class NotificationWindow : Window
    {
        readonly DispatcherTimer m_Timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };

        public NotificationWindow(string message)
        {
            InitializeComponent();
            txt_message.Text = message;
            // Placed on Loaded, once ActualWidth and ActualHeight are measured; a 1920-wide area
            // and a 300-wide window give Left 1610.
            Loaded += (s, e) =>
            {
                Rect area = SystemParameters.WorkArea;
                Left = area.Right - ActualWidth - 10;
                Top = area.Bottom - ActualHeight - 10;
            };
            // Stopping first keeps the timer from ticking again on a closed window.
            m_Timer.Tick += (s, e) => { m_Timer.Stop(); Close(); };
            m_Timer.Start();
        }
    }
}
