/*
 * A WPF modal dialog that collects a trimmed name, a role and an expiry in days, reading the role
 * and days from the selected combo items' Tag strings. OnOK keeps the dialog open while the name
 * is blank. The caller reads the three properties once DialogResult is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZalnoNia.RemoteUserAuthService;

namespace ZalnoNia
{
    // Modal dialog that asks for a name, role and expiry to mint a new
    // API key.
    public partial class ApiKeyDialog : Window
    {
        public string KeyName => txt_name.Text.Trim();

        public UserRole SelectedRole
        {
            get
            {
                // The Tag is parsed as a UserRole name. If no item is selected or the Tag doesn't
                // parse, the role falls back to Viewer.
                if (cmb_role.SelectedItem is ComboBoxItem item &&
                    Enum.TryParse<UserRole>(item.Tag as string, out UserRole role))
                    return role;
                return UserRole.Viewer;
            }
        }

        public int ExpiresInDays
        {
            get
            {
                // The Tag is parsed as an integer day count. The property returns 0 when nothing
                // is selected or the Tag isn't a number.
                if (cmb_expires.SelectedItem is ComboBoxItem item &&
                    int.TryParse(item.Tag as string, out int days))
                    return days;
                return 0;
            }
        }

        public ApiKeyDialog()
        {
            InitializeComponent();
            cmb_role.SelectedIndex = 0;     // Viewer
            cmb_expires.SelectedIndex = 3;  // 1 year
            txt_name.Focus();
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace-only names are rejected. Text comes from app resources with
            // English fallbacks.
            if (String.IsNullOrWhiteSpace(txt_name.Text))
            {
                string msg = Application.Current.TryFindResource("ApiKey_NameRequired") as string
                             ?? "A name is required.";
                string title = Application.Current.TryFindResource("Dialog_Error_Title") as string
                               ?? "Error";
                MessageBox.Show(this, msg, title, MessageBoxButton.OK, MessageBoxImage.Warning);
                txt_name.Focus();
                return;
            }
            DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
