using System.Windows;

namespace ZalnoNia
{
    /// <summary>
    /// Asks for a user name and password (a site's HTTP login in the browser pane); the caller
    /// reads user_login and user_pw after ShowDialog.
    /// </summary>
    public partial class EnterLogin : Window
    {
        public EnterLogin(string user_name)
        {
            InitializeComponent();
            user_login.Text = user_name ?? "";
        }

        void onOK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
