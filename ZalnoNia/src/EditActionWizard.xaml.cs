/*
 * Runs a wizard window that edits one custom action. The constructor builds the list of insertable
 * command tags, makes the action the DataContext of every wizard page, and then calls
 * InitUIStateFromAction to set the radio buttons, page routing and button preview from the
 * action's saved values. After that, each option handler writes one setting back to the action
 * and, for the action type, picks which detail page comes after the action page. onOK checks the
 * path or URL for the type that needs one, clears the field the chosen type doesn't use, and only
 * then closes with DialogResult true.
 */
namespace ZalnoNia
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Microsoft.Win32;

    public partial class EditActionWizard : Window
    {
        /// <summary>
        /// The action being edited; every page binds to this one object, and all handlers write
        /// their choices straight into it.
        /// </summary>
        CCustomAction m_Action;
        /// <summary>
        /// Tags shown in the command_tags list; each pairs a display name, the literal placeholder
        /// text to insert and a description.
        /// </summary>
        System.Collections.ObjectModel.Collection<CommandTag> m_AllCommandTags;
        private int errorCount;
        /// <summary>
        /// Static, so its value is shared by every wizard instance for the life of the process; it
        /// starts null and is filled on the first script browse.
        /// </summary>
        static string m_LastFolder;

        public EditActionWizard(CCustomAction action)
        {
            InitializeComponent();

            // The owner is set only when the main window exists, so the wizard can still be built
            // when it is null.
            if (MainWindow.m_MainWindow != null)
                this.Owner = MainWindow.m_MainWindow;

            // The collection must exist before InitUIStateFromAction runs, because
            // OnOptionRunWithResult adds an output-file tag to it.
            m_AllCommandTags = new System.Collections.ObjectModel.Collection<CommandTag>();
            // Each label and description comes from application resources and falls back to the
            // English literal when the key is missing or not a string. Only the video-file
            // placeholder is wrapped in double quotes, so a path with spaces is passed as one
            // argument.
            m_AllCommandTags.Add(new CommandTag(System.Windows.Application.Current.TryFindResource("CommandTag_VideoFile") as string ?? "Video file", "\"{video_file}\"", System.Windows.Application.Current.TryFindResource("CommandTag_VideoFile_Desc") as string ?? "Insert currently selected video file"));
            m_AllCommandTags.Add(new CommandTag(System.Windows.Application.Current.TryFindResource("CommandTag_VideoTitle") as string ?? "Video title", "{video_title}", System.Windows.Application.Current.TryFindResource("CommandTag_VideoTitle_Desc") as string ?? "Insert currently selected video title"));
            m_AllCommandTags.Add(new CommandTag(System.Windows.Application.Current.TryFindResource("CommandTag_VideoTitleTrimmed") as string ?? "Video Title Trimmed", "{video_title_trimmed}", System.Windows.Application.Current.TryFindResource("CommandTag_VideoTitleTrimmed_Desc") as string ?? "Insert currently selected video title trimmed to not include anything after - or a number larger than 1000"));
            m_AllCommandTags.Add(new CommandTag(System.Windows.Application.Current.TryFindResource("CommandTag_VideoLink") as string ?? "Video Link", "{video_link}", System.Windows.Application.Current.TryFindResource("CommandTag_VideoLink_Desc") as string ?? "Insert currently selected video link"));
            m_AllCommandTags.Add(new CommandTag(System.Windows.Application.Current.TryFindResource("CommandTag_VideoFolder") as string ?? "Video Folder", "{video_folder}", System.Windows.Application.Current.TryFindResource("CommandTag_VideoFolder_Desc") as string ?? "Insert folder of selected video file"));
            m_AllCommandTags.Add(new CommandTag(System.Windows.Application.Current.TryFindResource("CommandTag_PickFile") as string ?? "Pick file", "{pick_file}", System.Windows.Application.Current.TryFindResource("CommandTag_PickFile_Desc") as string ?? "Pick a file path as argument"));
            m_AllCommandTags.Add(new CommandTag(System.Windows.Application.Current.TryFindResource("CommandTag_ThumbTime") as string ?? "Thumb time", "{thumb_time}", System.Windows.Application.Current.TryFindResource("CommandTag_ThumbTime_Desc") as string ?? "Insert time of first selected thumbnail"));
            m_AllCommandTags.Add(new CommandTag(System.Windows.Application.Current.TryFindResource("CommandTag_ThumbTimeSeconds") as string ?? "Thumb time seconds", "{thumb_time_seconds}", System.Windows.Application.Current.TryFindResource("CommandTag_ThumbTimeSeconds_Desc") as string ?? "Insert time of first selected thumbnail in seconds"));
            m_AllCommandTags.Add(new CommandTag(System.Windows.Application.Current.TryFindResource("CommandTag_SelectedImage") as string ?? "Selected image", "{preview_image}", System.Windows.Application.Current.TryFindResource("CommandTag_SelectedImage_Desc") as string ?? "Insert Selected image path"));
            m_AllCommandTags.Add(new CommandTag(System.Windows.Application.Current.TryFindResource("CommandTag_ActorFirstName") as string ?? "Actor First Name", "{actor_firstname}", System.Windows.Application.Current.TryFindResource("CommandTag_ActorFirstName_Desc") as string ?? "Insert currently selected actors first name"));
            m_AllCommandTags.Add(new CommandTag(System.Windows.Application.Current.TryFindResource("CommandTag_ActorLastName") as string ?? "Actor Last Name", "{actor_lastname}", System.Windows.Application.Current.TryFindResource("CommandTag_ActorLastName_Desc") as string ?? "Insert currently selected actors last name"));
            m_Action = action;

            // Every page gets the same action object as its DataContext, so values entered on any
            // page land on one shared instance.
            NamePage.DataContext = m_Action;
            ActionPage.DataContext = m_Action;
            ExecutablePage.DataContext = m_Action;
            UrlPage.DataContext = m_Action;
            ScriptPage.DataContext = m_Action;
            OptionsPage.DataContext = m_Action;
            command_tags.ItemsSource = m_AllCommandTags;

            WebservicePage.DataContext = m_Action;
            WebserviceResult.DataContext = m_Action;
            // The web-service argument grid shows the action's own collection, so OnAddArgument
            // and OnRemoveArgument change the action directly.
            service_arguments.ItemsSource = m_Action.m_ServiceArguments;

            // Validation.ErrorEvent is a routed event, so registering it on the window catches
            // validation errors raised by bound controls on any page.
            this.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(OnErrorEvent));

            // Runs last so the pages, their DataContexts and the tag list are all set up before
            // the saved state is applied.
            InitUIStateFromAction();
        }

        /// <summary>
        /// Copies the action's saved context, type and button style into the controls. The radio
        /// buttons are checked here rather than read from bindings, and the wizard routing for the
        /// type is set at the same time.
        /// </summary>
        void InitUIStateFromAction()
        {
            // A context outside the four listed values leaves every context radio unchecked.
            switch (m_Action.Context)
            {
                case CCustomAction.action_context.NONE:
                    context_none.IsChecked = true;
                    break;
                case CCustomAction.action_context.SelectedVideo:
                    context_video.IsChecked = true;
                    break;
                case CCustomAction.action_context.Actor:
                    context_actor.IsChecked = true;
                    break;
                case CCustomAction.action_context.FileExtension:
                    context_extension.IsChecked = true;
                    break;
            }

            switch (m_Action.Type)
            {
                // For these four types only NextPage is set and the matching radio is checked;
                // OptionsPage.PreviousPage keeps the value set in markup until the user picks a
                // type.
                case CCustomAction.ActionType.ExecuteProgram:
                    type_execute.IsChecked = true;
                    ActionPage.NextPage = ExecutablePage;
                    break;

                case CCustomAction.ActionType.ShellExecute:
                    type_shell.IsChecked = true;
                    ActionPage.NextPage = ExecutablePage;
                    break;

                case CCustomAction.ActionType.ExecuteUrl:
                    type_url.IsChecked = true;
                    ActionPage.NextPage = UrlPage;
                    break;

                case CCustomAction.ActionType.ExecuteScript:
                    type_script.IsChecked = true;
                    ActionPage.NextPage = ScriptPage;
                    break;

                case CCustomAction.ActionType.ExecuteProgramWithResult:
                    // For the result and web-service types the option handlers are called
                    // directly, which sets the routing on both pages, shows the Next button, and
                    // for the result type also appends the output-file tag. No radio button is
                    // checked in these two cases.
                    OnOptionRunWithResult(this, null);
                    break;

                case CCustomAction.ActionType.ExecuteWebService:
                    OnOptionRunWebService(this, null);
                    break;
            }

            // Each case makes its own preview visible and then calls the matching SetButton
            // method, which also collapses the other previews and writes ButtonType back to the
            // action.
            switch (m_Action.ButtonType)
            {
                case CCustomAction.button_type.Normal:
                    {
                        type_btn_normal.IsChecked = true;
                        type_button.Visibility = Visibility.Visible;
                        SetButtonNormal();
                        break;
                    }

                case CCustomAction.button_type.Small:
                    {
                        type_btn_small.IsChecked = true;
                        type_button_small.Visibility = Visibility.Visible;
                        SetButtonSmall();
                        break;
                    }

                case CCustomAction.button_type.Link:
                    {
                        type_btn_link.IsChecked = true;
                        type_button_link.Visibility = Visibility.Visible;
                        SetButtonLink();
                        break;
                    }

                case CCustomAction.button_type.ColorButton:
                    {
                        type_btn_color.IsChecked = true;
                        // The preview is filled from the saved background and text colors before
                        // SetButtonColor runs; SetButtonColor then assigns fresh brushes built
                        // from the same two colors.
                        var c = new SolidColorBrush();
                        c.Color = m_Action.ButtonColor;
                        type_button_color.Background = c;

                        var t = new SolidColorBrush();
                        t.Color = m_Action.ButtonTextColor;
                        type_button_color.Foreground = t;

                        type_button_color.Visibility = Visibility.Visible;
                        SetButtonColor();
                        break;
                    }
            }
        }

        /// <summary>
        /// Validates the fields that the chosen type needs and returns early, leaving the window
        /// open, after showing a message box. ShellExecute, ExecuteProgramWithResult and
        /// ExecuteWebService pass through with no check.
        /// </summary>
        private void onOK(object sender, RoutedEventArgs e)
        {
            if (m_Action.Type == CCustomAction.ActionType.ExecuteProgram)
            {
                // The trimmed program path must be at least 5 characters: "a.exe" has length 5 and
                // passes, while "a.ex" has length 4 and shows the missing-path dialog.
                if (m_Action.Filename.Trim().Length < 5)
                {
                    FvcDialog dia = new FvcDialog((System.Windows.Application.Current.TryFindResource("Dialog_MissingProgramPath_Title") as string) ?? "Missing Program path", System.Windows.Application.Current.TryFindResource("Dialog_MissingProgramPath_Message") as string ?? "Please enter a valid path to the executable");
                    dia.ShowDialog();
                    return;
                }

                // A program action has no use for a URL, so any URL typed before the type was
                // switched is cleared.
                m_Action.Url = "";
            }
            else if (m_Action.Type == CCustomAction.ActionType.ExecuteUrl)
            {
                // The trimmed URL must be at least 4 characters; "abc" fails and "http" passes.
                if (m_Action.Url.Trim().Length < 4)
                {
                    FvcDialog dia = new FvcDialog((System.Windows.Application.Current.TryFindResource("Dialog_MissingValidUrl_Title") as string) ?? "Missing valid url", System.Windows.Application.Current.TryFindResource("Dialog_MissingValidUrl_Message") as string ?? "Please enter a valid Url to the web page");
                    dia.ShowDialog();
                    return;
                }

                // A URL action clears Filename so a program path typed earlier is not kept.
                m_Action.Filename = "";
            }


            // This is a separate if, but the type can match only one branch, so at most one check
            // runs. The script path needs at least 4 trimmed characters, so "a.cs" passes.
            if (m_Action.Type == CCustomAction.ActionType.ExecuteScript)
            {
                if (m_Action.Filename.Trim().Length < 4)
                {
                    FvcDialog dia = new FvcDialog((System.Windows.Application.Current.TryFindResource("Dialog_MissingScriptPath_Title") as string) ?? "Missing script path", System.Windows.Application.Current.TryFindResource("Dialog_MissingScriptPath_Message") as string ?? "Please enter a valid path to the script");
                    dia.ShowDialog();
                    return;
                }

                m_Action.Url = "";
            }

            // Setting DialogResult to true is what tells the caller that the edits were accepted.
            this.DialogResult = true;

            this.Close();
        }

        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false for the caller.
        /// Changes already written into the action through bindings are not undone here.
        /// </summary>
        private void onCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region Program / run

        /// <summary>
        /// Opens a file picker that starts in Program Files and defaults to .exe. It stores the
        /// chosen full path as the action's Filename; cancelling leaves Filename unchanged.
        /// </summary>
        private void OnBrowseProgram(object sender, RoutedEventArgs e)
        {
            OpenFileDialog OpenDialog = new OpenFileDialog();
            OpenDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            OpenDialog.DefaultExt = ".exe";
            OpenDialog.Filter = "Program File (.exe)|*.exe|Batch File (.bat)|*.bat|All files (.*)|*.*";

            bool result = (bool)OpenDialog.ShowDialog(this);
            if (result == true)
            {
                m_Action.Filename = OpenDialog.FileName;
            }
        }

        #endregion

        #region Arguments

        /// <summary>
        /// Appends the raw placeholder at the end of Arguments, ignoring the caret and adding
        /// neither a space nor the quotes that the tag list uses.
        /// </summary>
        private void OnInsertSelectedVideo(object sender, RoutedEventArgs e)
        {
            m_Action.Arguments += "{video_file}";
        }

        /// <summary>
        /// Appends a space and the picked path in double quotes to the end of Arguments; cancelling
        /// the dialog adds nothing.
        /// </summary>
        private void OnInsertPath(object sender, RoutedEventArgs e)
        {
            OpenFileDialog OpenDialog = new OpenFileDialog();
            OpenDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
            OpenDialog.DefaultExt = "*.*";
            OpenDialog.Filter = "All files (.*)|*.*";

            bool result = (bool)OpenDialog.ShowDialog(this);
            if (result == true)
            {
                m_Action.Arguments += " \"" + OpenDialog.FileName + "\"";
            }
        }

        /// <summary>
        /// Inserts the placeholder, with a leading space, at the text box's caret. The new
        /// Arguments value is built from argument_box.Text rather than the action's current value.
        /// For example, text "-n " with the caret at 3 becomes "-n  {actor_firstname}".
        /// </summary>
        private void OnInsertSelectedActorFirstName(object sender, RoutedEventArgs e)
        {
            int current_pos = argument_box.CaretIndex;
            m_Action.Arguments = argument_box.Text.Insert(current_pos, " {actor_firstname}");
        }

        private void OnInsertSelectedActorLastName(object sender, RoutedEventArgs e)
        {
            int current_pos = argument_box.CaretIndex;
            m_Action.Arguments = argument_box.Text.Insert(current_pos, " {actor_lastname}");
        }

        private void OnInsertSelectedVideoLink(object sender, RoutedEventArgs e)
        {
            int current_pos = argument_box.CaretIndex;
            m_Action.Arguments = argument_box.Text.Insert(current_pos, " {video_link}");
        }

        private void OnInsertSelectedVideoTitle(object sender, RoutedEventArgs e)
        {
            int current_pos = argument_box.CaretIndex;
            m_Action.Arguments = argument_box.Text.Insert(current_pos, " {video_title}");
        }
        private void OnInsertSelectedVideoTitleTrimed(object sender, RoutedEventArgs e)
        {
            int current_pos = argument_box.CaretIndex;
            m_Action.Arguments = argument_box.Text.Insert(current_pos, " {video_title_trimmed}");
        }

        /// <summary>
        /// The clicked button's Tag must hold the placeholder string from a CommandTag; the cast
        /// needs a string. The text goes in at the caret with no extra space, which differs from
        /// the OnInsertSelected handlers.
        /// </summary>
        private void onClickedTag(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            int current_pos = argument_box.CaretIndex;
            string t = (string)b.Tag;
            m_Action.Arguments = argument_box.Text.Insert(current_pos, t);
            // Moves the caret past the inserted text, so repeated clicks add tags in order. With
            // the caret at 4 and "{video_title}" (13 characters), the caret ends at 17.
            argument_box.CaretIndex = current_pos + t.Length;
        }

        #endregion

        #region script

        /// <summary>
        /// On the first call in the process, m_LastFolder is set to the scripts\samples\ folder
        /// under the application base directory. The picker itself starts in the MyComputer special
        /// folder and filters for .cs files.
        /// </summary>
        private void OnBrowseScript(object sender, RoutedEventArgs e)
        {
            if (m_LastFolder == null)
            {
                m_LastFolder = AppDomain.CurrentDomain.BaseDirectory;
                m_LastFolder += "scripts\\samples\\";
            }

            OpenFileDialog OpenDialog = new OpenFileDialog();
            OpenDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
            OpenDialog.DefaultExt = "*.cs";
            OpenDialog.Filter = "Program File (.cs)|*.cs|All files (.*)|*.*";

            bool result = (bool)OpenDialog.ShowDialog(this);
            if (result == true)
            {
                // Stores the dialog's InitialDirectory in the shared static and the picked file as
                // Filename; nothing changes when the dialog is cancelled.
                m_LastFolder = OpenDialog.InitialDirectory;
                m_Action.Filename = OpenDialog.FileName;
            }
        }

        #endregion

        private void OnFinish(object sender, Xceed.Wpf.Toolkit.Core.CancelRoutedEventArgs e)
        {
        }

        private void OnNext(object sender, Xceed.Wpf.Toolkit.Core.CancelRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Each run-type handler follows the same pattern: set Type, send the Next button of the
        /// action page to the matching detail page, point the options page's Back button at that
        /// same page, and show Next. Keeping NextPage and PreviousPage in step is what makes Back
        /// from the options page return to the page the user came through.
        /// </summary>
        private void OnOptionRunCmdLine(object sender, RoutedEventArgs e)
        {
            m_Action.Type = CCustomAction.ActionType.ExecuteProgram;
            ActionPage.NextPage = ExecutablePage;

            OptionsPage.PreviousPage = ExecutablePage;
            ActionPage.NextButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Visible;
        }

        private void OnOptionRunExecutable(object sender, RoutedEventArgs e)
        {
            m_Action.Type = CCustomAction.ActionType.ShellExecute;
            ActionPage.NextPage = ExecutablePage;

            OptionsPage.PreviousPage = ExecutablePage;
            ActionPage.NextButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Visible;
        }

        private void OnOptionRunURL(object sender, RoutedEventArgs e)
        {
            m_Action.Type = CCustomAction.ActionType.ExecuteUrl;
            ActionPage.NextPage = UrlPage;

            OptionsPage.PreviousPage = UrlPage;
            ActionPage.NextButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Visible;
        }

        private void OnOptionRunScript(object sender, RoutedEventArgs e)
        {
            m_Action.Type = CCustomAction.ActionType.ExecuteScript;
            ActionPage.NextPage = ScriptPage;

            OptionsPage.PreviousPage = ScriptPage;
            ActionPage.NextButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Visible;
        }

        /// <summary>
        /// Each call appends another output-file tag to the list. The call from
        /// InitUIStateFromAction counts as one such call.
        /// </summary>
        private void OnOptionRunWithResult(object sender, RoutedEventArgs e)
        {
            m_Action.Type = CCustomAction.ActionType.ExecuteProgramWithResult;
            m_AllCommandTags.Add(new CommandTag(System.Windows.Application.Current.TryFindResource("CommandTag_OutputFile") as string ?? "Output file", "{output_file}", System.Windows.Application.Current.TryFindResource("CommandTag_OutputFile_Desc") as string ?? "Path to text file that will be parsed by FVC after the program has run"));

            ActionPage.NextPage = ExecutablePage;

            OptionsPage.PreviousPage = ExecutablePage;
            ActionPage.NextButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Visible;
        }

        private void OnOptionRunWebService(object sender, RoutedEventArgs e)
        {
            m_Action.Type = CCustomAction.ActionType.ExecuteWebService;
            // Web-service actions use their own page, which holds the argument grid bound to
            // m_ServiceArguments.
            ActionPage.NextPage = WebservicePage;

            OptionsPage.PreviousPage = WebservicePage;
            ActionPage.NextButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility.Visible;
        }

        #region button context

        /// <summary>
        /// These four handlers only set the action's Context; the matching radio is checked from
        /// the saved value in InitUIStateFromAction.
        /// </summary>
        private void OnEnableAlways(object sender, RoutedEventArgs e)
        {
            m_Action.Context = CCustomAction.action_context.NONE;
        }

        private void OnEnableWhenVideoSelected(object sender, RoutedEventArgs e)
        {
            m_Action.Context = CCustomAction.action_context.SelectedVideo;
        }

        private void OnEnableWhenActorSelected(object sender, RoutedEventArgs e)
        {
            m_Action.Context = CCustomAction.action_context.Actor;
        }

        private void OnEnableWhenExtensionSelected(object sender, RoutedEventArgs e)
        {
            m_Action.Context = CCustomAction.action_context.FileExtension;
        }

        #endregion

        #region button type

        private void OnButtonNormal(object sender, RoutedEventArgs e)
        {
            SetButtonNormal();
        }

        /// <summary>
        /// Each SetButton method makes one preview control visible, collapses the other three and
        /// records the style on the action. The color style shows color_button_panel rather than
        /// the type_button_color button itself.
        /// </summary>
        void SetButtonNormal()
        {
            type_button.Visibility = Visibility.Visible;
            type_button_small.Visibility = Visibility.Collapsed;
            type_button_link.Visibility = Visibility.Collapsed;
            color_button_panel.Visibility = Visibility.Collapsed;
            m_Action.ButtonType = CCustomAction.button_type.Normal;
        }

        private void OnButtonSmall(object sender, RoutedEventArgs e)
        {
            SetButtonSmall();
        }

        void SetButtonSmall()
        {
            type_button.Visibility = Visibility.Collapsed;
            type_button_small.Visibility = Visibility.Visible;
            type_button_link.Visibility = Visibility.Collapsed;
            color_button_panel.Visibility = Visibility.Collapsed;
            m_Action.ButtonType = CCustomAction.button_type.Small;
        }

        private void OnButtonLink(object sender, RoutedEventArgs e)
        {
            SetButtonLink();
        }

        void SetButtonLink()
        {
            type_button.Visibility = Visibility.Collapsed;
            type_button_small.Visibility = Visibility.Collapsed;
            type_button_link.Visibility = Visibility.Visible;
            color_button_panel.Visibility = Visibility.Collapsed;
            m_Action.ButtonType = CCustomAction.button_type.Link;
        }

        private void OnButtonColor(object sender, RoutedEventArgs e)
        {
            SetButtonColor();
        }

        /// <summary>
        /// Rebuilds the preview brushes from the action's stored colors, so switching back to the
        /// color style shows the last chosen colors.
        /// </summary>
        void SetButtonColor()
        {
            type_button.Visibility = Visibility.Collapsed;
            type_button_small.Visibility = Visibility.Collapsed;
            type_button_link.Visibility = Visibility.Collapsed;
            color_button_panel.Visibility = Visibility.Visible;

            m_Action.ButtonType = CCustomAction.button_type.ColorButton;

            type_button_color.Background = new SolidColorBrush(m_Action.ButtonColor);
            type_button_color.Foreground = new SolidColorBrush(m_Action.ButtonTextColor);
        }

        /// <summary>
        /// Only the preview becomes transparent; the action's ButtonColor keeps its last value.
        /// </summary>
        private void VideoColorNone(object sender, RoutedEventArgs e)
        {
            type_button_color.Background = Brushes.Transparent;
        }

        /// <summary>
        /// The clicked MenuItem's Background must be a SolidColorBrush, because its color is used
        /// as the chosen color; any other brush type makes the cast throw. The same brush instance
        /// is reused for the preview.
        /// </summary>
        private void VideoColorSelected(object sender, RoutedEventArgs e)
        {
            var b = (SolidColorBrush)((MenuItem)sender).Background;
            type_button_color.Background = b;
            m_Action.ButtonColor = b.Color;
        }

        /// <summary>
        /// As with the background, only the preview text becomes transparent; ButtonTextColor on
        /// the action is not changed.
        /// </summary>
        private void ForegroundVideoColorNone(object sender, RoutedEventArgs e)
        {
            type_button_color.Foreground = Brushes.Transparent;
        }

        /// <summary>
        /// Uses the same menu-item pattern as VideoColorSelected, but sets the text color of the
        /// preview and the action.
        /// </summary>
        private void ForegroundVideoColorSelected(object sender, RoutedEventArgs e)
        {
            var b = (SolidColorBrush)((MenuItem)sender).Background;
            type_button_color.Foreground = b;
            m_Action.ButtonTextColor = b.Color;
        }

        #endregion

        /// <summary>
        /// Adds a blank argument to the action's collection; the grid shows it because the grid's
        /// ItemsSource is that collection.
        /// </summary>
        private void OnAddArgument(object sender, RoutedEventArgs e)
        {
            m_Action.m_ServiceArguments.Add(new ServiceArgument());
        }

        /// <summary>
        /// Removes the grid's selected argument from the action; nothing happens when no row is
        /// selected.
        /// </summary>
        private void OnRemoveArgument(object sender, RoutedEventArgs e)
        {
            ServiceArgument m = (ServiceArgument)service_arguments.SelectedItem;
            if (m != null)
            {
                m_Action.m_ServiceArguments.Remove(m);
            }
        }
    }
}
