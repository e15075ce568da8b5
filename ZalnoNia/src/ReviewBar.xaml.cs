/*
 * Forwards each of the review bar's four button clicks to the matching method on the shared main
 * window, keeping no state of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalnoNia
{
    public partial class ReviewBar : UserControl
    {
        public ReviewBar()
        {
            InitializeComponent();
        }

        void OnWriteReview(object sender, RoutedEventArgs e)
        {
            // The null-conditional call turns a click into a no-op while no main window instance
            // is set.
            MainWindow.m_MainWindow?.ReviewBarWriteReview();
        }

        void OnGetHelp(object sender, RoutedEventArgs e)
        {
            MainWindow.m_MainWindow?.ReviewBarGetHelp();
        }

        void OnLater(object sender, RoutedEventArgs e)
        {
            MainWindow.m_MainWindow?.ReviewBarLater();
        }

        void OnNoThanks(object sender, RoutedEventArgs e)
        {
            MainWindow.m_MainWindow?.ReviewBarNoThanks();
        }
    }
}
