/*
 * Shows a title and a question with Yes and No buttons; each button records the choice and closes
 * the window.
 */
using System.Windows;

namespace ZalnoNia
{
    /// <summary>A question with Yes and No; m_WasYes tells which was chosen.</summary>
    public partial class FvcYesNoDialog : Window
    {
        /// <summary>
        /// Stays false when the window is closed any way other than through Yes.
        /// </summary>
        public bool m_WasYes = false;

        public FvcYesNoDialog(string title, string question)
        {
            InitializeComponent();
            Title = title;
            txt_title.Content = title;
            txt_content.Text = question;
            // The main window becomes the owner only while it is visible.
            if (MainWindow.m_MainWindow != null && MainWindow.m_MainWindow.IsVisible)
                Owner = MainWindow.m_MainWindow;
        }

        private void OnYes(object sender, RoutedEventArgs e)
        {
            m_WasYes = true;
            Close();
        }

        private void OnNo(object sender, RoutedEventArgs e)
        {
            m_WasYes = false;
            Close();
        }
    }
}
