/*
 * A modal rating window that stores the chosen value in its rating control. OK only closes the
 * window. "Not now" and Enter clear the rating before closing, so afterwards the caller reads
 * GetRating and gets -1 for no rating.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for FvcRateDialog.xaml
    /// </summary>
    public partial class FvcRateDialog : Window
    {
        public FvcRateDialog()
        {
            InitializeComponent();
        
            // WPF throws if Owner is set to a window that has never been shown, so the owner is
            // linked only while the main window is visible.
            if (MainWindow.m_MainWindow != null && MainWindow.m_MainWindow.IsVisible)
            {
                base.Owner = MainWindow.m_MainWindow;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Enter declines the rating instead of confirming it. Marking the event handled stops
            // it from also triggering a default button.
            if (!e.Handled && e.Key == Key.Enter)
            {
                e.Handled = true;

                OnNotNow(this, null);
            }
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// OK stays disabled until the rating control reports its first value change.
        /// </summary>
        private void OnRatingSet(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ok_btn.IsEnabled = true;
        }
        
        /// <summary>
        /// A value of 0 means no rating and returns -1. Any other value is truncated, so 4.0
        /// returns 4 and 3.5 returns 3.
        /// </summary>
        public int GetRating()
        {
            if (rating.Value == 0)
            {
                return -1;
            }

            return (int)rating.Value;
        }

        private void OnNotNow(object sender, RoutedEventArgs e)
        {
            // Resetting to 0 makes a later GetRating return -1, even if a star had been picked
            // first.
            rating.Value = 0;
            Close();
        }
    }
}
