/*
 * A modal-style message window that shows a title and body text, and clears the full-screen view
 * and the startup splash before it appears.
 */
using System.Windows;

namespace ZalnoNia
{
    public partial class FvcDialog : Window
    {
        public FvcDialog(string title, string body_text)
        {
            InitializeComponent();
            Title = title;

            txt_content.Text = body_text;
            txt_title.Content = title;

            if (MainWindow.m_MainWindow != null)
            {
                if (MainWindow.m_MainWindow.IsVisible)
                {
                    Owner = MainWindow.m_MainWindow;
                }

                // Full-screen mode is closed so that the dialog is not hidden behind the topmost
                // video.
                MainWindow.m_MainWindow.CloseFullscreen();
                MainWindow.m_MainWindow.HideStartupSplash();
            }
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
