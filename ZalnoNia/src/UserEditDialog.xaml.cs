using System;
using System.Windows;
using System.Windows.Controls;
using ZalnoNia.RemoteUserAuthService;

namespace ZalnoNia
{
    /// <summary>
    /// Asks for a new user's name, password and role, or edits an existing user's password
    /// (left empty to keep it), role and active state.
    /// </summary>
    public partial class UserEditDialog : Window
    {
        readonly bool m_IsNewUser;

        /// <summary>
        /// Trimmed here; OnOK rejects a name that is only whitespace.
        /// </summary>
        public string Username => txt_username.Text.Trim();
        /// <summary>
        /// Not trimmed. When editing, an empty value means keep the current password.
        /// </summary>
        public string Password => txt_password.Password;
        public bool UserIsActive => chk_active.IsChecked == true;

        public UserRole SelectedRole
        {
            get
            {
                // The role comes from the selected item's Tag, which must be a UserRole name. With
                // no selection or an unparsable Tag the result is Viewer.
                if (cmb_role.SelectedItem is ComboBoxItem item &&
                    Enum.TryParse<UserRole>(item.Tag as string, out UserRole role))
                    return role;
                return UserRole.Viewer;
            }
        }

        public UserEditDialog()
        {
            InitializeComponent();
            m_IsNewUser = true;
            cmb_role.SelectedIndex = 0;     // Viewer
            // New users are created without an active flag, so the checkbox is hidden and
            // UserIsActive is not used for them.
            chk_active.Visibility = Visibility.Collapsed;
            txt_username.Focus();
        }

        public UserEditDialog(string username, UserRole role, bool is_active)
        {
            InitializeComponent();
            m_IsNewUser = false;
            txt_username.Text = username;
            // Read-only because updates go by the user's ID and the name is not sent.
            txt_username.IsReadOnly = true;
            // If no Tag matches the role, the combo keeps its default selection, and SelectedRole
            // may fall back to Viewer.
            foreach (ComboBoxItem item in cmb_role.Items)
            {
                if ((item.Tag as string) == role.ToString())
                    cmb_role.SelectedItem = item;
            }
            chk_active.IsChecked = is_active;
            txt_password.Focus();
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // A new user needs a name and a password; an edited one may keep its password.
            if (String.IsNullOrWhiteSpace(txt_username.Text) || (m_IsNewUser && String.IsNullOrEmpty(txt_password.Password)))
            {
                string msg = Application.Current.TryFindResource("UserEdit_NameAndPasswordRequired") as string
                             ?? "A user name and a password are required.";
                string title = Application.Current.TryFindResource("Dialog_Error_Title") as string
                               ?? "Error";
                MessageBox.Show(this, msg, title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
