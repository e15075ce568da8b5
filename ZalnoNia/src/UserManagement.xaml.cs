/*
 * Window for administering users, API keys and the server's authentication requirement through two
 * remote services. The constructor only binds the two grids to their observable collections.
 * InitializeAsync must then be awaited: it creates the service clients from the stored address,
 * port and session token, then loads the auth flag, the user list (which also refreshes the
 * allowance) and the key list. Change handlers call one service with the session token, then
 * reload the affected list and the allowance display, so the counts and button states follow the
 * server. m_IsInitializing keeps the checkbox handler from writing back the value it was just
 * loaded with.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using ZalnoNia.RemoteUserManagementService;
using ZalnoNia.RemoteUserAuthService;
using System.Threading.Tasks;
using System.ServiceModel;
using static ZalnoNia.ServiceBindings;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for UserManagement.xaml
    /// </summary>
    public partial class UserManagement : Window
    {
        /// <summary>
        /// Null until InitializeAsync creates it; OnAuthRequiredChanged checks for that before
        /// using it.
        /// </summary>
        IUserManagementService m_UserManagementService;
        IUserAuthService m_UserAuthService;
        /// <summary>
        /// These collections are bound as ItemsSource in the constructor, so the loaders clear and
        /// refill the same instances instead of replacing them, and the grids update in place.
        /// </summary>
        ObservableCollection<ApiKeyDisplayModel> m_Keys = new ObservableCollection<ApiKeyDisplayModel>();
        ObservableCollection<UserDisplayModel> m_Users = new ObservableCollection<UserDisplayModel>();
        /// <summary>
        /// Passed with every management call; the auth-required query is the only call made without
        /// it.
        /// </summary>
        string m_SessionToken;
        string m_ServerAddress;
        int m_ServerPort;
        /// <summary>
        /// Stays true until all three loads in InitializeAsync have run. If creating a client
        /// throws, it stays true and the checkbox never writes to the server.
        /// </summary>
        bool m_IsInitializing = true;

        public UserManagement(string serverAddress, int serverPort, string sessionToken)
        {
            InitializeComponent();

            m_ServerAddress = serverAddress;
            m_ServerPort = serverPort;
            m_SessionToken = sessionToken;

            dgUsers.ItemsSource = m_Users;
            dgKeys.ItemsSource = m_Keys;

            // No row is selected yet, so edit and delete start disabled.
            UpdateButtonStates();
        }

        // ---- API Keys ----

        async Task LoadApiKeysAsync()
        {
            // Replaces the key list with the server's list, and a null array leaves it empty. If
            // the call throws, Clear is never reached, so the old rows stay and the error is
            // shown.
            try
            {
                ApiKeyInfo[] keys = await m_UserManagementService.GetApiKeysAsync(m_SessionToken);
                m_Keys.Clear();
                if (keys != null)
                {
                    foreach (ApiKeyInfo key in keys)
                        m_Keys.Add(new ApiKeyDisplayModel
                        {
                            ID = key.ID,
                            Name = key.Name,
                            Role = key.Role,
                            CreatedAt = key.CreatedAt,
                            LastUsedAt = key.LastUsedAt,
                            ExpiresAt = key.ExpiresAt,
                            IsActive = key.IsActive
                        });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to load API keys:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Refilling the grid can change or drop the selection, so the revoke button is
            // recomputed here. It is enabled only while a selected key is still active, and no
            // selection gives false.
            btn_revoke_key.IsEnabled = (dgKeys.SelectedItem as ApiKeyDisplayModel)?.IsActive ?? false;
        }

        private void OnKeySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A revoked key stays in the list but cannot be revoked again.
            btn_revoke_key.IsEnabled = (dgKeys.SelectedItem as ApiKeyDisplayModel)?.IsActive ?? false;
        }

        private async void OnCreateApiKey(object sender, RoutedEventArgs e)
        {
            // Checking here keeps the dialog from collecting a name, role and expiry only to have
            // the server turn it down.
            try
            {
                // If the allowance query fails, the error is only logged and creation goes on to
                // the dialog. A null allowance also goes on.
                UserAllowance allowance = await m_UserManagementService.GetUserAllowanceAsync(m_SessionToken);
                if (allowance != null && allowance.AtKeyLimit)
                {
                    // Placeholder {0} is keys used and {1} is keys allowed, matching the argument
                    // order below. For example, 3 used of 3 allowed reads "allows 3 active API
                    // key(s) and 3 are in use".
                    string message = Application.Current.TryFindResource("ApiKey_LimitReached") as string
                        ?? "This server's license allows {1} active API key(s) and {0} are in use. Revoke one, or contact sales to raise the limit.";
                    MessageBox.Show(this, string.Format(message, allowance.KeysUsed, allowance.KeysAllowed),
                        Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("API key allowance: " + ex.Message);
            }

            ApiKeyDialog dialog = new ApiKeyDialog();
            dialog.Owner = this;
            // Cancelling or closing the dialog gives false or null, so nothing is sent.
            if (dialog.ShowDialog() != true)
                return;

            try
            {
                ApiKeyInfo created = await m_UserManagementService.CreateApiKeyAsync(
                    m_SessionToken, dialog.KeyName, dialog.SelectedRole, dialog.ExpiresInDays);

                // A reply without key text counts as failure, since there would be nothing to show
                // the user.
                if (created == null || string.IsNullOrEmpty(created.Key))
                {
                    string message = Application.Current.TryFindResource("ApiKey_CreateFailed") as string
                        ?? "The API key could not be created.";
                    MessageBox.Show(this, message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The lists and counts are refreshed before the key dialog opens. The key text is
                // shown only there, because the reload copies ID, name, role, dates and active
                // state but not Key.
                await LoadApiKeysAsync();
                await LoadAllowanceAsync();

                ApiKeyShowDialog showDialog = new ApiKeyShowDialog(created.Key);
                showDialog.Owner = this;
                showDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Failed to create API key:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void OnRevokeApiKey(object sender, RoutedEventArgs e)
        {
            // With no key selected, the pattern match fails and nothing happens.
            if (!(dgKeys.SelectedItem is ApiKeyDisplayModel key))
                return;

            // Texts come from application resources when present, with English fallbacks; {0} in
            // the question receives the key name.
            string title = Application.Current.TryFindResource("ApiKey_ConfirmRevokeTitle") as string ?? "Revoke API key";
            string question = Application.Current.TryFindResource("ApiKey_ConfirmRevokeMessage") as string
                ?? "Revoke the API key '{0}'? Anything using it stops working immediately.";

            FvcYesNoDialog dialog = new FvcYesNoDialog(title, string.Format(question, key.Name));
            dialog.Owner = this;
            dialog.ShowDialog();
            // Only an explicit yes continues; any other way of closing the dialog counts as no.
            if (!dialog.m_WasYes)
                return;

            try
            {
                // A false result is reported, but both reloads still run so the grid shows what
                // the server now holds.
                bool ok = await m_UserManagementService.RevokeApiKeyAsync(m_SessionToken, key.ID);
                if (!ok)
                {
                    string message = Application.Current.TryFindResource("ApiKey_RevokeFailed") as string
                        ?? "The API key could not be revoked.";
                    MessageBox.Show(this, message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                await LoadApiKeysAsync();
                await LoadAllowanceAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Failed to revoke API key:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Initialize service connections and load data.
        /// </summary>
        public async Task InitializeAsync()
        {
            try
            {
                // One binding instance is shared by both clients.
                var binding = CreateBasicHttpBinding();
                // Both endpoints use plain http on the same host and port and differ only in path.
                var userManagementAddress = new EndpointAddress($"http://{m_ServerAddress}:{m_ServerPort}/UserManagement/BasicHttpBinding_IUserManagementService/");
                m_UserManagementService = new UserManagementServiceClient(binding, userManagementAddress);

                var authAddress = new EndpointAddress($"http://{m_ServerAddress}:{m_ServerPort}/UserAuth/BasicHttpBinding_IUserAuthService/");
                m_UserAuthService = new UserAuthServiceClient(binding, authAddress);

                // Each loader catches its own errors, so a later load still runs when an earlier
                // one fails. Users come before keys, and the user load also fills the allowance
                // texts and buttons.
                await LoadAuthRequiredAsync();
                await LoadUsersAsync();
                await LoadApiKeysAsync();

                // Now that everything is loaded, allow events to trigger updates
                m_IsInitializing = false;
            }
            catch (Exception ex)
            {
                // Reached mainly when a client cannot be created, since the loaders report their
                // own failures.
                MessageBox.Show("Failed to connect to user management service:\n" + ex.Message,
                    "Connection Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        async Task LoadAuthRequiredAsync()
        {
            try
            {
                bool required = await m_UserAuthService.IsAuthenticationRequiredAsync();
                // Setting IsChecked raises the checkbox's change event, and m_IsInitializing keeps
                // OnAuthRequiredChanged from sending this same value back.
                chk_auth_required.IsChecked = required;
            }
            catch (Exception)
            {
                // Handle silently - the checkbox will remain in its default state
            }
        }

        async Task LoadUsersAsync()
        {
            try
            {
                // As with keys, a failed call leaves the old rows in place, and a null array
                // leaves the list empty.
                CatalogUser[] users = await m_UserManagementService.GetAllUsersAsync(m_SessionToken);
                m_Users.Clear();
                if (users != null)
                {
                    foreach (CatalogUser user in users)
                    {
                        m_Users.Add(new UserDisplayModel
                        {
                            ID = user.ID,
                            Username = user.Username,
                            Role = user.Role,
                            CreatedAt = user.CreatedAt,
                            LastLogin = user.LastLogin,
                            IsActive = user.IsActive
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to load users:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Runs even when loading the list failed, so every user reload also refreshes both
            // allowance lines and the add and create-key buttons.
            await LoadAllowanceAsync();
        }

        async Task LoadAllowanceAsync()
        {
            try
            {
                UserAllowance allowance = await m_UserManagementService.GetUserAllowanceAsync(m_SessionToken);

                // A null reply leaves the texts and buttons as they were.
                if (allowance == null)
                    return;

                string format = Application.Current.TryFindResource("UserManagement_UsersOfAllowed") as string ?? "{0} of {1} users";
                // For example, Used 4 and Allowed 5 give "4 of 5 users" with the default format.
                // The enabled state comes from the server's AtLimit flag, not from comparing these
                // numbers.
                txt_allowance.Text = string.Format(format, allowance.Used, allowance.Allowed);
                btn_add.IsEnabled = !allowance.AtLimit;

                string keyFormat = Application.Current.TryFindResource("ApiKey_KeysOfAllowed") as string ?? "{0} of {1} API keys on this server";
                txt_key_allowance.Text = string.Format(keyFormat, allowance.KeysUsed, allowance.KeysAllowed);
                btn_create_key.IsEnabled = !allowance.AtKeyLimit;
            }
            catch (Exception)
            {
                // Only the user allowance text is cleared; the key text and both buttons keep
                // their last state.
                txt_allowance.Text = "";
            }
        }

        /// <summary>
        /// Update button enabled states based on selection.
        /// </summary>
        void UpdateButtonStates()
        {
            bool hasSelection = dgUsers.SelectedItem != null;
            btn_edit.IsEnabled = hasSelection;
            btn_delete.IsEnabled = hasSelection;
        }

        /// <summary>
        /// Handle user selection change.
        /// </summary>
        void OnUserSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateButtonStates();
        }

        /// <summary>
        /// Handle authentication required checkbox change.
        /// </summary>
        async void OnAuthRequiredChanged(object sender, RoutedEventArgs e)
        {
            // Ignore changes during initialization
            if (m_UserManagementService == null || m_IsInitializing)
                return;

            try
            {
                // An indeterminate checkbox (null) is sent as not required.
                bool required = chk_auth_required.IsChecked ?? false;
                await m_UserManagementService.SetAuthenticationRequiredAsync(m_SessionToken, required);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to update authentication setting:\n" + ex.Message,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handle Add user button click.
        /// </summary>
        async void OnAddUser(object sender, RoutedEventArgs e)
        {
            var dialog = new UserEditDialog();
            dialog.Owner = this;

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // The returned number carries the outcome. A positive value is the new user's
                    // ID, -2 means the license limit, and any other value is shown as a likely
                    // duplicate username.
                    long userID = await m_UserManagementService.CreateUserAsync(m_SessionToken,
                        dialog.Username, dialog.Password, dialog.SelectedRole);

                    if (userID > 0)
                    {
                        await LoadUsersAsync();
                    }
                    else if (userID == -2)
                    {
                        MessageBox.Show(Application.Current.TryFindResource("UserManagement_LicenseLimitReached") as string
                            ?? "This server's license does not allow any more user accounts.",
                            "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // Refreshing lets the add button follow the server's AtLimit flag after
                        // this refusal.
                        await LoadAllowanceAsync();
                    }
                    else
                    {
                        MessageBox.Show("Failed to create user. Username may already exist.",
                            "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to create user:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Handle Edit user button click.
        /// </summary>
        async void OnEditUser(object sender, RoutedEventArgs e)
        {
            UserDisplayModel selected = dgUsers.SelectedItem as UserDisplayModel;
            if (selected == null)
                return;

            var dialog = new UserEditDialog(selected.Username, selected.Role, selected.IsActive);
            dialog.Owner = this;

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // An empty password field is sent as null instead of an empty string.
                    string password = string.IsNullOrEmpty(dialog.Password) ? null : dialog.Password;
                    // Role and active state are always sent, even if they were not changed in the
                    // dialog.
                    int? role = (int)dialog.SelectedRole;
                    bool? isActive = dialog.UserIsActive;

                    bool success = await m_UserManagementService.UpdateUserAsync(m_SessionToken,
                        selected.ID, password, role, isActive);

                    if (success)
                    {
                        await LoadUsersAsync();
                    }
                    else
                    {
                        MessageBox.Show("Failed to update user.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to update user:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Handle Delete user button click.
        /// </summary>
        async void OnDeleteUser(object sender, RoutedEventArgs e)
        {
            UserDisplayModel selected = dgUsers.SelectedItem as UserDisplayModel;
            if (selected == null)
                return;

            string title = Application.Current.TryFindResource("UserManagement_ConfirmDeleteTitle") as string ?? "Confirm Delete";
            string message = Application.Current.TryFindResource("UserManagement_ConfirmDeleteMessage") as string
                ?? "Are you sure you want to delete user '{0}'?";

            MessageBoxResult result = MessageBox.Show(
                string.Format(message, selected.Username),
                title, MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    // The list is reloaded only on success. A false result shows the delete-failed
                    // text, whose fallback names the last-administrator rule.
                    bool success = await m_UserManagementService.DeleteUserAsync(m_SessionToken, selected.ID);

                    if (success)
                    {
                        await LoadUsersAsync();
                    }
                    else
                    {
                        MessageBox.Show(Application.Current.TryFindResource("UserManagement_DeleteFailed") as string
                            ?? "Failed to delete user. Cannot delete the last administrator.",
                            "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to delete user:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Handle Close button click.
        /// </summary>
        void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
