/*
 * Runs the welcome window, whose buttons each pass the request on to the MainWindow instance held
 * in MainWindow.m_MainWindow. Constructor flags decide which buttons are shown, and SetVideo
 * points the tutorial player at a file beside the application.
 */
using System;
using System.Windows;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for welcome.xaml
    /// </summary>
    public partial class Welcome : Window
    {
        public Welcome(bool is_reader, bool show_connect)
        {
            InitializeComponent();
            // The flags only hide new_catalog and only reveal connect, so otherwise each button
            // keeps the visibility set in the XAML.
            if (is_reader)
                new_catalog.Visibility = System.Windows.Visibility.Collapsed;
            if (show_connect)
                connect.Visibility = System.Windows.Visibility.Visible;
        }


        public void SetVideo(string video_file)
        {
            string video_folder;
            video_folder = System.AppDomain.CurrentDomain.BaseDirectory;
            video_folder += "welcome\\";
            tutorial_video.Source = new System.Uri(video_folder + video_file);
        }

        private void OnNewCatalog(object sender, RoutedEventArgs e)
        {
            MainWindow.m_MainWindow.OnNewProject();
        }

        private async void OnOpenCatalog(object sender, RoutedEventArgs e)
        {
            await MainWindow.m_MainWindow.OnOpenProject();
        }
        private async void OnConnect(object sender, RoutedEventArgs e)
        {
            // Only this handler closes the window, and it does so before awaiting the server
            // connection.
            Close();
            await MainWindow.m_MainWindow.OnConnectToServer();
        }

        private async void OnOpenDemoCatalog(object sender, RoutedEventArgs e)
        {
            await MainWindow.m_MainWindow.OnOpenDemoProject();
        }
    }
}
