namespace ZalnoNia
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Navigation;
    using ZalnoNia.RemoteCatalogService;

    /// <summary>
    /// Actions.xaml's code behind.
    /// Performs background processing for Actions user control.
    /// </summary>
    public partial class Actions : UserControl
    {
        #region PRIVATE_MEMBERS

        /// <summary> Application settings </summary>
        private ApplicationSettings m_ApplicationSettings = null;

        /// <summary> Currently selected video's ID </summary>
        private long m_SelectedVideoID = -1;

        /// <summary> Currently selected actor's ID </summary>
        private int m_SelectedActorID = -1;

        private string m_SelectedVideoPath;
        private IVideoCatalogService m_VideoCatalog = null;

        /// <summary> YouTube Uploading: </summary>
        enum YouTubeState
        {
            START,
            GET_TOKENS
        }

        private YouTubeState m_YouTubeState = YouTubeState.START;

        /// <summary> Keep track of all buttons </summary>
        private Collection<Button> m_AllButtons = new Collection<Button>();

        #endregion

        #region PUBLIC_METHODS

        /// <summary> Constructor </summary>
        public Actions()
        {
            this.InitializeComponent();

            CCustomAction.Init();
        }

        /// <summary> Set information about current actions </summary>
        /// <param name="settings"> Application settings </param>
        /// <param name="selected_video_id"> Current video selection </param>
        public void SetActionInfo(IVideoCatalogService video_catalog,
                                  ApplicationSettings settings, long selected_video_id, string selected_video_path)
        {
            bool first_time = false;
            if( m_VideoCatalog == null )
            {
                first_time = true;
            }
            m_VideoCatalog = video_catalog;

            m_ApplicationSettings = settings;

            if( m_ApplicationSettings.ShowCommonActions )
            {
                common_action_expander.Visibility = Visibility.Visible;
            }
            else
            {
                common_action_expander.Visibility = Visibility.Collapsed;
            }

            // The selected path is kept in its local form, not the cloud form the catalog
            // supplies.
            m_SelectedVideoPath = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath( selected_video_path, false );

            //for the first time we load custom actions, this function is called several times before we have
            //properly found our default actions. We need to update the actions alot to make this work. Perhaps
            //we should instead look for certain user components.
            if( first_time)
            {
                // Custom action buttons are built only on the first call, the one that first
                // supplies a catalog. Later changes to the settings need an explicit call to
                // UpdateCustomActions.
                UpdateCustomActions();
            }

           // update button logic
           if( m_SelectedVideoID != selected_video_id )
           {
               m_SelectedVideoID = selected_video_id;
               UpdateButtonStates();
           }

        } // end PUBLIC method SetActionInfo

        /// <summary> Set the selected actor. If no actor is selected, pass in '-1' </summary>
        /// <param name="actor_id"> Actor id of selected actor or '-1' </param>
        public void SetSelectedActor(int actor_id)
        {
            m_SelectedActorID = actor_id;
            UpdateButtonStates();
        } // end PUBLIC method SetSelectedActor

        /// <summary> Returns the file path of the currently selected video </summary>
        public string GetSelectedVideoPath()
        {
            return m_SelectedVideoPath;
        }

        /// <summary> Find the shortcut id of the custom action matching the given title. Return -1 if none found </summary>
        /// <param name="title"> Title of custom action to find shortcut id for. </param>
        /// <returns> Shortcut id of the given custom action. Or '-1' if there was no matching action. </returns>
        public int FindCustomAction(string title)
        {
            // SetActionInfo must have run first, since m_ApplicationSettings is read without a
            // null check. With duplicate titles, the first match wins.
            foreach (CCustomAction action in m_ApplicationSettings.CustomActions)
            {
                if (action.Title == title)
                {
                    return action.ShortcutID;
                }
            }

            return -1;
        } // end PUBLIC method FindCustomAction

        /// <summary> Execute the custom action with the specified id. </summary>
        /// <param name="id"> ShortcutID property of the action we are trying to run. </param>
        public void RunCustomAction(int id)
        {
            // Only the first action with this id runs. An unknown id does nothing.
            foreach (CCustomAction action in m_ApplicationSettings.CustomActions)
            {
                if (action.ShortcutID == id)
                {
                    //ExecuteAction returns a task, but we are purposely not going to wait for it
                    action.ExecuteAction();
                    return;
                }
            }
        } // end PUBLIC method RunCustomAction

        public async Task RunCustomActionAndWait(int id)
        {
            foreach (CCustomAction action in m_ApplicationSettings.CustomActions)
            {
                if (action.ShortcutID == id)
                {
                    var task = action.ExecuteAction();
                    await task;
                    return;
                }
            }
        } // end PUBLIC method RunCustomActionAndWait

        public async Task RunCustomActionAndWaitOutputToStream(int id, NamedPipeServerStream OutputStream, string argument)
        {
            foreach (CCustomAction action in m_ApplicationSettings.CustomActions)
            {
                if (action.ShortcutID == id)
                {
                    // The argument is stored on the shared action object, so it stays set for
                    // later runs of the same action.
                    action.Arguments = argument;
                    var task = action.ExecuteAction();
                    await task;
                    return;
                }
            }
        }

        /// <summary> Update custom action buttons </summary>
        public void UpdateCustomActions()
        {
            // Nothing can be built until SetActionInfo has supplied the settings.
            if (m_ApplicationSettings == null)
            {
                return;
            }

            // The button list is rebuilt from scratch, and UpdateExtensions then appends the
            // extension buttons. Buttons from earlier AddPack calls leave this list, and their
            // expanders are removed, so packs have to be added again after this runs.
            m_AllButtons.Clear();

            custom_action_stack.Children.Clear();

            foreach (CCustomAction action in m_ApplicationSettings.CustomActions)
            {
                Button btn = CreateActionButton(action);
                UpdateStateForButton(btn);

                custom_action_stack.Children.Add(btn);
                m_AllButtons.Add(btn);
            }
            var loaded_extensions = Extensions.GetLoadedExtensions();
            UpdateExtensions(loaded_extensions);
        } // end PUBLIC method UpdateCustomActions

        private Button CreateActionButton(CCustomAction action)
        {
            Button btn = action.CreateButton();
            btn.Click += on_custom_action;
            // The click handler and UpdateStateForButton both read the action back from Tag.
            btn.Tag = action;

            return btn;
        } // end PRIVATE CreateActionButton

        public void UpdateExtensions(List<Extension> loaded_extensions )
        {

            //clearout any old expanders
            action_expanders.Children.RemoveRange(2, action_expanders.Children.Count - 2);

            foreach (Extension ext in loaded_extensions)
            {
                if (ext.Action != null)
                {
                    Expander group_expander = null;
                    // Extensions without a group put their buttons into the Custom Actions panel,
                    // next to the user's own custom actions.
                    WrapPanel panel = custom_action_stack;
                    if (ext.Group != null)
                    {
                        foreach (Expander expander in action_expanders.Children)
                        {
                            // An extension with a group gets its own expander, looked up by the
                            // extension's name. If several match, the last one wins. The cast in
                            // the loop requires action_expanders to hold nothing but Expanders.
                            if (expander.Header.ToString() == ext.Name)
                            {
                                group_expander = expander;
                                panel = (WrapPanel)expander.Content;
                            }
                        }

                        if (group_expander == null)
                        {
                            Expander NewExpander = new Expander();
                            action_expanders.Children.Add(NewExpander);

                            NewExpander.Header = ext.Name;
                            NewExpander.ToolTip = ext.Description;

                            WrapPanel ActionWrapPanel = new WrapPanel();
                            ActionWrapPanel.Orientation = Orientation.Horizontal;

                            NewExpander.Content = ActionWrapPanel;
                            panel = ActionWrapPanel;
                        }
                    }
                    
                    foreach (CCustomAction action in ext.Action)
                    {
                        Button btn = CreateActionButton(action);
                        UpdateStateForButton(btn);

                        panel.Children.Add(btn);
                        m_AllButtons.Add(btn);
                    }
                }
            }

        } // end PUBLIC method UpdateExtensions

        private void UpdateStateForButton(Button btn)
        {
            // Every button passed in must carry its CCustomAction in Tag, or the cast throws.
            CCustomAction action = (CCustomAction)btn.Tag;
            bool enable_action = false;
            // Any context not handled below leaves the button disabled. A selected id of -1 means
            // nothing is selected.
            if (action.Context == CCustomAction.action_context.Misc)
            {
                enable_action = true;// always available
            }
            else if (action.Context == CCustomAction.action_context.SelectedVideo)
            {
                if (m_SelectedVideoID >= 0) { enable_action = true; }
                else
                {
                    enable_action = false;
                }
            }
            else if (action.Context == CCustomAction.action_context.Actor)
            {
                if (m_SelectedActorID >= 0) { enable_action = true; }
                else
                {
                    enable_action = false;
                }
            }
            else if (action.Context == CCustomAction.action_context.FileExtension)
            {
                // Only enable button if selected videos ends with file extension specified in custom action
                if (m_SelectedVideoID >= 0)
                {
                    if (!String.IsNullOrEmpty(action.VideoExtensions))
                    {
                        var file_extension = FileUtilities.GetFileExtension(m_SelectedVideoPath);

                        FileUtilities.MatchPatternFlags match_pattern_flags = FileUtilities.MatchPatternFlags.Normal;
                        // Only the extension is matched against the action's pattern, not the full
                        // path.
                        if (FileUtilities.PathMatchSpecExW(file_extension, action.VideoExtensions,  match_pattern_flags) == 0) // this function returns '0' on a match
                        {
                            enable_action = true;
                        }
                    }
                    else
                    {
                        // If the extension filter is empty, then apply this custom action to all video types
                        enable_action = true;
                    }
                }
            }
            btn.IsEnabled = enable_action;
        }

        ///<summary> Updates the state of all custom action buttons according to the selected video, etc. </summary>
        public void UpdateButtonStates()
        {
            // Go through all buttons and update their focus state according to whether a video is selected etc.
            foreach (Button btn in m_AllButtons)
            {
                UpdateStateForButton(btn);
            }
        } // end PUBLIC method UpdateButtonStates

        /// <summary> Add the given action pack to screen and make buttons etc. </summary>
        /// <param name="pack"> Action pack to add. </param>
        public void AddPack(ActionPack pack)
        {
            if (null != pack)
            {
                Expander NewExpander = new Expander();
                action_expanders.Children.Add(NewExpander);
                NewExpander.ToolTip = pack.Description;
                NewExpander.Header = pack.Name;

                WrapPanel ActionWrapPanel = new WrapPanel();
                ActionWrapPanel.Orientation = Orientation.Vertical;

                NewExpander.Content = ActionWrapPanel;

                // An action whose button fails to build is skipped and its message written to the
                // console; the rest of the pack is still added. The states of all buttons, new
                // ones included, are set once at the end.
                foreach (CCustomAction action in pack.m_Actions)
                {
                    try
                    {
                        Button btn = action.CreateButton();
                        btn.Click += on_custom_action;
                        btn.Tag = action;
                        m_AllButtons.Add(btn);

                        ActionWrapPanel.Children.Add(btn);
                    }
                    catch (Exception e)
                    {
                        Console.Write(e.Message);
                    }
                }

                UpdateButtonStates();
            }
        } // end PUBLIC method AddPack

        private static bool IsConnectedToRemoteServer()
        {
            // With no main window, the control counts as not connected to a remote server.
            return MainWindow.m_MainWindow != null && MainWindow.m_MainWindow.IsConnectedToRemoteServer();
        }

        /// <summary> Enable or disable all actions such as playing, renaming, etc. </summary>
        /// <param name="set"> Enable (true) or disable (false). </param>
        public void SetIsEnabledAll(bool set)
        {
            // Certain functions like renaming/editing a file are not possible when
            // using a remote server because the server may be on a different machine.
            bool isEnabled = set && !IsConnectedToRemoteServer();

            play_external.IsEnabled = isEnabled;
            edit_external.IsEnabled = isEnabled;
            openfolder_external.IsEnabled = isEnabled;
            rename_btn.IsEnabled = isEnabled;
            // Removal only goes through the catalog service, so it ignores the remote check that
            // the file-based actions use.
            remove_btn.IsEnabled = set;

        } // end PUBLIC method SetIsEnabledAll

        /// <summary> Enables editing actions, such as renaming and deleting files </summary>
        /// <param name="enabled"> Enable (true) or disable (false). </param>
        public void SetEditingEnabled(bool enabled)
        {
            remove_btn.IsEnabled = enabled;
            // Renaming moves the file on the local disk, so it stays off while connected to a
            // remote server.
            rename_btn.IsEnabled = enabled && !IsConnectedToRemoteServer();
        } // end PUBLIC method SetEditingEnabled

        #endregion

        #region CUSTOM_ACTION_FUNCS

        public void on_extension_action(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // Buttons using this handler must carry an Extension in Tag.
            Extension ext = (Extension)(btn.Tag);
            ext.Run();
        }

        /// <summary> Run the given custom action. </summary>
        /// <param name="sender"> Button sender. </param>
        /// <param name="e"> Unused event arguments. </param>
        public void on_custom_action(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            CCustomAction action = (CCustomAction)(btn.Tag);
            action.ExecuteAction();
        } // end PUBLIC method on_custom_action

        #endregion

        #region EXTERNAL_ACTIONS

        /// <summary> Event handler for 'play_external' button.
        /// Opens the currently selected video in an extrnal player. </summary>
        /// <param name="sender"> Source of click event of `play_external' button. </param>
        /// <param name="e"> Unused event arguments. </param>
        public void play_external_Click(object sender, RoutedEventArgs e)
        {
            do_play_external(m_SelectedVideoPath);
        } // end PUBLIC method play_external_Click

        public void do_play_external(string path)
        {
            if (m_ApplicationSettings == null)
            {
                return;
            }
            try
            {
                path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(path, false);
                // The path is quoted so spaces survive as one argument. For example, C:\v\a b.mp4
                // becomes the argument " \"C:\v\a b.mp4\"".
                string param = " \"" + path + "\"";
                // With no player configured, the file is opened through the shell by its default
                // program.
                if (m_ApplicationSettings.ExternalVideoPlayer == "")
                {
                    Process.Start(new ProcessStartInfo(param.Trim()) {UseShellExecute = true});
                }
                else
                {
                    Process.Start(m_ApplicationSettings.ExternalVideoPlayer, param);
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // will happen if we cannot find the external player
                if( System.IO.File.Exists(m_ApplicationSettings.ExternalVideoPlayer ) == false)
                {
                    // Each text lookup falls back to English text when the resource is absent.
                    string title = Application.Current.TryFindResource("Dialog_FailedFindPlayer_Title") as string;
                    if( title == null )
                    {
                        title = "Failed to find video player";
                    }
                    string message = Application.Current.TryFindResource("Dialog_FailedFindPlayer_Message") as string;
                    if( message == null )
                    {
                        message = "Please check the path to your video player in File / Preferences...";
                    }
                    FvcDialog dlg = new FvcDialog(title, message);
                    dlg.ShowDialog();
                    return;
                }
                string title_failed_open = Application.Current.TryFindResource("Dialog_FailedOpenPlayer_Title") as string;
                if( title_failed_open == null )
                {
                    title_failed_open = "Failed to open video player";
                }
                MessageBox.Show(ex.Message, title_failed_open);
            }
        } // do_play_external

        public bool IsCommonExpanded()
        {
            return common_action_expander.IsExpanded;
        }

        public void SetCommonExpanded(bool expanded)
        {
            common_action_expander.IsExpanded = expanded;
        }

        public bool IsCustomExpanded()
        {
            return custom_action_expander.IsExpanded;
        }

        public void SetCustomExpanded(bool expanded)
        {
            custom_action_expander.IsExpanded = expanded;
        }

        /// <summary> Event handler for 'edit_external' button.
        /// Opens the currently selected video in an external editor. </summary>
        /// <param name="sender"> Source of click event of `edit_external' button. </param>
        /// <param name="e"> Unused event arguments. </param>
        public void edit_external_Click(object sender, RoutedEventArgs e)
        {
            do_edit_external(m_SelectedVideoPath);
        } // end PUBLIC method edit_external_Click

        public void do_edit_external(string path)
        {
            if (m_ApplicationSettings == null)
            {
                return;
            }
            try
            {
                path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(path, false);
                // With no editor configured, the shell's Edit verb is used. A file type without
                // that verb throws Win32Exception, which leads to the dialog below.
                if (m_ApplicationSettings.ExternalVideoEditor == "")
                {
                    var process = new Process()
                    {
                        StartInfo = new ProcessStartInfo()
                        {
                            FileName = path,
                            UseShellExecute = true,
                            Verb = "Edit",
                        }
                    };
                    process.Start();
                }
                else
                {
                    Process.Start(m_ApplicationSettings.ExternalVideoEditor, " \"" + path + "\"");
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                string title = Application.Current.TryFindResource("Dialog_FailedOpenEditor_Title") as string;
                if( title == null)
                {
                    title = "Failed to open video editor";
                }
                string message = Application.Current.TryFindResource("Dialog_FailedOpenEditor_Message") as string;
                if( message == null )
                {
                    message = "Please check the path to your video editor in File / Preferences...";
                }
                // The system error text is appended so the cause is visible in the dialog.
                message = message + "\n\n" + ex.Message;

                FvcDialog dlg = new FvcDialog(title, message);
                dlg.ShowDialog();
            }
        } // end PUBLIC method do_edit_external

        /// <summary> Event handler for `openfolder_external' button.
        /// Opens explorer and selects the currently selected video. </summary>
        /// <param name="sender"> Source of click event of `openfolder_external' button. </param>
        /// <param name="e"> Unused event arguments. </param>
        public void openfolder_external_Click(object sender, RoutedEventArgs e)
        {
            do_openfolder_external(m_SelectedVideoPath);
        } // end PUBLIC method openfolder_external_Click

        public void do_openfolder_external(string path)
        {
            // A null path means no video is selected.
            if (path == null) { return; }
            try
            {
                path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(path, false);
                int index = path.LastIndexOf('\\');
                // A path with no backslash after its first character opens nothing.
                if (index > 0)
                {
                    string result = path.Substring(0, index);
                    // The /select switch opens the folder with the file highlighted.
                    Process.Start("explorer.exe", "/select,\"" + path + "\"");
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                string title = Application.Current.TryFindResource("Dialog_OpenFolder_Title") as string;
                if (title == null)
                {
                    title = "Open Folder";
                }
                string message = Application.Current.TryFindResource("Dialog_CommandError_Message") as string;
                if (message == null)
                {
                    message = "Command: {0}";
                }
                FvcDialog dlg = new FvcDialog(title, String.Format(message, ex.Message));
                dlg.ShowDialog();
            }
        } // end PUBLIC method do_openfolder_external

        public async void RemoveVideo_Click(object sender, RoutedEventArgs e)
        {
            // Dont do operation if the operation is not allowed.
            if( MainWindow.m_MainWindow.CanEdit()== false)
            {
                return;
            }

            // -1 means no video is selected.
            if( m_SelectedVideoID < 0 )
            {
                return;
            }

            await m_VideoCatalog.RemoveVideoByIDAsync(m_SelectedVideoID);
            // The view is refreshed only after the removal has completed.
            MainWindow.m_MainWindow.UpdateDataView();
        } // end PUBLIC method RemoveVideo_Click

        private async void RenameVideo_Click(object sender, RoutedEventArgs e)
        {
            // Dont do operation if the operation is not allowed.
            if (MainWindow.m_MainWindow.CanEdit() == false)
            {
                return;
            }

            await RenameVideo(m_SelectedVideoID);
        } // end PRIVATE method RenameVideo_Click

        private async Task RenameVideo(long video_id)
        {
            if( m_VideoCatalog == null)
            {
                // The catalog is first set by SetActionInfo.
                return; // cannot rename if we havn't lodaed catalog
            }

            VideoFileEntry video = await m_VideoCatalog.GetVideoFileEntryAsync(video_id);
            string file_path = video.FilePath;
            file_path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(file_path, false);

            string  file_title = video.Title;

            // This runs before the dialog and the move, so the player no longer shows a file whose
            // path is about to change.
            if( VideoPlayerWindow.m_Instance != null)
            {
                VideoPlayerWindow.m_Instance.SetNoVideo();
            }

            RenameVideoDlg renDlg = new RenameVideoDlg(file_path, file_title);
            renDlg.Owner = Parent as Window;
            renDlg.ShowDialog();
            // An empty name leaves both the file and the catalog as they are.
            if (renDlg.m_Filename != "")
            {
                try
                {
                    // The new name is joined to the original folder. For example, C:\v\a.mp4 with
                    // b.mp4 gives C:\v\b.mp4. With no backslash, index is -1, and the result is
                    // the bare new name.
                    int index = file_path.LastIndexOf('\\');
                    string result = file_path.Substring(0, index + 1);
                    result += renDlg.m_Filename;

                    // An unchanged name skips both the move and the catalog write.
                    if (file_path != result)
                    {
                        System.IO.File.Move(file_path, result);
                        // The file is moved first, and the catalog then stores the new path in
                        // cloud form, the same form it supplied.
                        result = CloudStorage.m_GlobalCloudStorage.ConvertToCloudPath(result);
                        await m_VideoCatalog.SetVideoPropertyAsync(video_id, "FilePath", result);
                        MainWindow.m_MainWindow.UpdateDataView();
                    }
                }
                catch (Exception ex)
                {
                    string title = Application.Current.TryFindResource("Dialog_FailedRename_Title") as string;
                    if( title == null )
                    {
                        title = "Failed to rename";
                    }
                    MessageBox.Show(ex.Message, title);
                }
            } // end if renDlg.Filename != ""

         } // end PRIVATE method RenameVideo




        private void YoutubeUpload_Click(object sender, RoutedEventArgs e)
        {
            // The state is reset so that the next page load is treated as the step that carries
            // the sign-in code.
            m_YouTubeState = YouTubeState.START;

            string start_url = "https://accounts.google.com/o/oauth2/auth?client_id=<CLIENT_ID>.apps.googleusercontent.com&redirect_uri=urn:ietf:wg:oauth:2.0:oob&scope=https://www.googleapis.com/auth/youtube&response_type=code&access_type=offline";
            CefSharp.Wpf.ChromiumWebBrowser browser = MainWindow.m_MainWindow.GetBrowser();
            if (browser == null) { return; }
            browser.Address = start_url;
        }// end of YoutubeUpload_Click

        private void NavigationService_LoadCompleted(object sender, NavigationEventArgs e)
        {
            var browser = sender as WebBrowser;
            dynamic dom = browser.Document;
            // The title will be the code in the response. We need to parse this from the title.
            string response = dom.Title;

            // The code is taken from the text after the last space in the title. With no space,
            // index is -1 and the whole title is used.
            int index = response.LastIndexOf(' ');
            string argument_string = response.Substring(index + 1);
            switch (m_YouTubeState)
            {
                case YouTubeState.START: HandleStartCase(browser, argument_string); break;
                case YouTubeState.GET_TOKENS: HandleGetTokenCase(browser, argument_string); break;
            }
        }

        private void HandleStartCase(WebBrowser browser, string argument_string)
        {
            // The text is split into key=value pairs, and only the pair named "code" is used.
            var components = argument_string.Split('&').Select(component => component.Split('='));
            string code = "";
            foreach (var pair in components)
            {
                System.Console.WriteLine("arguments = {0}", pair[0]);
                if (pair[0] == "code")
                {
                    code = pair[1];
                }
            }
            // With no code, the state stays at START and nothing is sent.
            if (code != "")
            {
                // The state is advanced before navigating, so the next page load goes to the token
                // handler.
                m_YouTubeState = YouTubeState.GET_TOKENS;
                string uri = "https://accounts.google.com/o/oauth2/token";
                string headerText = "";
                string postDataText = "";
                postDataText += "code=" + code + "&";
                postDataText += "client_id=<CLIENT_ID>.apps.googleusercontent.com&";
                postDataText += "client_secret=<CLIENT_SECRET>&";
                postDataText += "redirect_uri=urn:ietf:wg:oauth:2.0:oob&";
                postDataText += "grant_type=authorization_code";

                // The form body is sent as ASCII bytes, together with a form-urlencoded
                // Content-Type header.
                byte[] postDataBytes = System.Text.Encoding.ASCII.GetBytes(postDataText);
                string headers = "Content-Type: application/x-www-form-urlencoded\r\n";
                browser.Navigate(uri, headerText, postDataBytes, headers);
            }
        }

        private void HandleGetTokenCase( WebBrowser browser, string argument_string)
        {
        }

        #endregion
    } // end PUBLIC CLASS Actions
} // end NAMESPACE ZalnoNia
