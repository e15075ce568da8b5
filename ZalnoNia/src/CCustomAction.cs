/*
 * Defines a user-made action that is stored in the settings file, shown as a button and run by
 * ExecuteAction according to its Type. Before launching, ExpandArguments fills the argument line,
 * URL or service values with the current selection: it reads the WPF selection on the UI thread
 * and hands the values to ExpandTags. Output from result-producing actions and all errors go to
 * the script console, or to standard output when there is none. Colours are serialized through
 * text properties because Color itself is excluded from the XML.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
    /// <summary>
    /// A user-defined action: a program, document, web page, script or web service run from a
    /// button in the Actions pane. Stored with the application settings.
    /// </summary>
    public partial class CCustomAction
    {
        /// <summary>
        /// These enum members are serialized by name in the settings file.
        /// </summary>
        public enum action_context { NONE, Misc, SelectedVideo, Actor, FileExtension }
        public enum ActionType { ExecuteProgram, ShellExecute, ExecuteUrl, ExecuteScript, ExecuteProgramWithResult, ExecuteWebService }
        public enum button_type { Normal, Small, Link, ColorButton }

        /// <summary>
        /// Sets the defaults the XmlSerializer keeps for any element absent from the file. The
        /// ShortcutID has already been taken from the static counter by the field initializer.
        /// </summary>
        public CCustomAction()
        {
            Title = "";
            Filename = "";
            Url = "";
            Arguments = "";
            VideoExtensions = "";
            Context = action_context.Misc;
            Type = ActionType.ExecuteProgram;
            ButtonType = button_type.Normal;
            ButtonColor = Colors.SteelBlue;
            ButtonTextColor = Colors.White;
            m_ServiceArguments = new ObservableCollection<ServiceArgument>();
        }

        /// <summary>Restarts the shortcut numbering just past the stored actions; called once when the Actions pane is built.</summary>
        public static void Init()
        {
            // Resets the counter, then raises it past the highest stored ID; for stored IDs 0, 3
            // and 7 the next new action gets 8. This needs the settings already loaded and
            // MainWindow.m_MainWindow set.
            s_NextShortcutID = 0;
            foreach (CCustomAction action in MainWindow.m_MainWindow.GetApplicationSettings().CustomActions)
                s_NextShortcutID = Math.Max(s_NextShortcutID, action.ShortcutID + 1);
        }

        public string Title { get; set; }
        public action_context Context { get; set; }
        public ActionType Type { get; set; }
        public button_type ButtonType { get; set; }
        public string Filename { get; set; }
        public string Url { get; set; }
        public string Arguments { get; set; }
        /// <summary>Pattern list such as "*.mp4;*.mkv" for the FileExtension context.</summary>
        public string VideoExtensions { get; set; }
        /// <summary>
        /// A public property, so the arguments are written to and read from the settings file with
        /// the action.
        /// </summary>
        public ObservableCollection<ServiceArgument> m_ServiceArguments { get; set; }

        /// <summary>
        /// Excluded from XML; the two *Text properties below carry these colours instead.
        /// </summary>
        [XmlIgnore] public Color ButtonColor { get; set; }
        [XmlIgnore] public Color ButtonTextColor { get; set; }
        /// <summary>The colours as "#AARRGGBB" text in the settings file.</summary>
        public string ButtonColorText { get { return ButtonColor.ToString(); } set { ButtonColor = (Color)ColorConverter.ConvertFromString(value); } }
        /// <summary>
        /// ConvertFromString also accepts colour names such as "White". Text it cannot parse throws
        /// during deserialization, which Load catches by returning default settings.
        /// </summary>
        public string ButtonTextColorText { get { return ButtonTextColor.ToString(); } set { ButtonTextColor = (Color)ColorConverter.ConvertFromString(value); } }

        /// <summary>
        /// Each call returns a new Button, so every pane that shows the action owns its own
        /// instance. Only ColorButton uses the stored colours.
        /// </summary>
        public Button CreateButton()
        {
            Button btn;
            switch (ButtonType)
            {
                case button_type.Small:
                    btn = new FvcSmallTextButton();
                    break;
                case button_type.Link:
                    btn = new Button { Background = Brushes.Transparent, BorderThickness = new System.Windows.Thickness(0), Foreground = Brushes.DeepSkyBlue };
                    break;
                case button_type.ColorButton:
                    btn = new Button { Background = new SolidColorBrush(ButtonColor), Foreground = new SolidColorBrush(ButtonTextColor) };
                    break;
                default:
                    btn = new FvcTextButton();
                    break;
            }
            btn.Content = Title;
            btn.ToolTip = Title;
            return btn;
        }

        /// <summary>
        /// Replaces the command tags with the selected video, thumbnail, image and actor.
        /// </summary>
        string ExpandArguments(string text, string output_file)
        {
            // Null or empty text gives "", so unset arguments launch a program with no arguments.
            if (String.IsNullOrEmpty(text))
                return "";
            MainWindow main = MainWindow.m_MainWindow;
            // The selection lives in WPF controls, which may only be read on their dispatcher's
            // thread. Invoke runs the lambda there and waits for it, running it directly when
            // already on that thread.
            text = main.Dispatcher.Invoke(() =>
            {
                var video = main.video_view.SelectedItem as CVideoFileEntry;
                var thumb = main.scene_view.SelectedItem as CThumbnailEntry;
                Actor actor = main.actors.GetSelectedActor();
                // With no thumbnail selected, -1 is passed, which makes both thumb-time tags
                // empty.
                return ExpandTags(text, main.actions.GetSelectedVideoPath(), video?.Title, video?.Link, thumb != null ? thumb.FrameTimeS : -1,
                    main.GetSelectedVideo()?.GetSelectedCompanion()?.Path, actor?.FirstName, actor?.LastName, output_file);
            });
            // Handled here rather than in ExpandTags because it needs a dialog. If the user
            // cancels, the tag becomes "".
            if (text.Contains("{pick_file}"))
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                text = text.Replace("{pick_file}", dlg.ShowDialog() == true ? dlg.FileName : "");
            }
            return text;
        }

        /// <summary>
        /// Falls back to standard output when there is no main window or no script console.
        /// </summary>
        static void WriteToConsole(string text)
        {
            ScriptConsole console = MainWindow.m_MainWindow?.GetScriptConsole();
            if (console != null)
                console.Write(text);
            else
                Console.WriteLine(text);
        }

        /// <summary>
        /// Every exception, including process start, file and HTTP failures, is caught and reported
        /// to the console. An awaiting caller never sees a failure.
        /// </summary>
        public async Task ExecuteAction()
        {
            try
            {
                switch (Type)
                {
                    case ActionType.ExecuteProgram:
                        // Without shell execute, Filename must be an executable file. ShellExecute
                        // below lets a document open in its associated program.
                        Process.Start(new ProcessStartInfo(Filename, ExpandArguments(Arguments, null)) { UseShellExecute = false });
                        break;
                    case ActionType.ShellExecute:
                        Process.Start(new ProcessStartInfo(Filename, ExpandArguments(Arguments, null)) { UseShellExecute = true });
                        break;
                    case ActionType.ExecuteUrl:
                        Process.Start(new ProcessStartInfo(ExpandArguments(Url, null)) { UseShellExecute = true });
                        break;
                    case ActionType.ExecuteScript:
                        // With no main window or console the script is silently not run.
                        MainWindow.m_MainWindow?.GetScriptConsole()?.RunScript(Filename, ExpandArguments(Arguments, null));
                        break;
                    case ActionType.ExecuteProgramWithResult:
                        {
                            // GetTempFileName creates an empty file whose path replaces
                            // {output_file}. The program is expected to write its result there;
                            // after it exits, the text is shown and the file is removed.
                            string output_file = Path.GetTempFileName();
                            Process p = Process.Start(new ProcessStartInfo(Filename, ExpandArguments(Arguments, output_file)) { UseShellExecute = false });
                            await p.WaitForExitAsync();
                            WriteToConsole(File.ReadAllText(output_file));
                            File.Delete(output_file);
                            break;
                        }
                    case ActionType.ExecuteWebService:
                        {
                            string url = ExpandArguments(Url, null);
                            string query = "";
                            // Builds the query string from the arguments. For example,
                            // q="{video_title}" with a title of "Summer Trip" followed by n="2"
                            // gives "?q=Summer%20Trip&n=2". Each value is tag-expanded and then
                            // escaped.
                            foreach (ServiceArgument arg in m_ServiceArguments)
                                query += (query.Length == 0 ? "?" : "&") + Uri.EscapeDataString(arg.Name ?? "") + "=" + Uri.EscapeDataString(ExpandArguments(arg.Value, null));
                            // A non-success HTTP status throws, and the exception handler below
                            // reports it.
                            using (HttpClient http = new HttpClient())
                                WriteToConsole(await http.GetStringAsync(url + query));
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Reports the failure with the action's title so it can be traced back.
                WriteToConsole("Action " + Title + " failed: " + ex.Message + "\n");
            }
        }
    }

    /// <summary>One name/value argument sent to a web service action.</summary>
    public class ServiceArgument
    {
        public string Name { get; set; } = "";
        public string Value { get; set; } = "";

        /// <summary>
        /// Gives "Name = Value", e.g. "q = {video_title}".
        /// </summary>
        public override string ToString()
        {
            return Name + " = " + Value;
        }
    }

    /// <summary>A tag the action wizard can insert into the argument line.</summary>
    public class CommandTag
    {
        public CommandTag(string name, string tag, string description)
        {
            Name = name;
            Tag = tag;
            Description = description;
        }

        public string Name { get; set; }
        public string Tag { get; set; }
        public string Description { get; set; }
    }

    /// <summary>A named group of actions shown in its own expander.</summary>
    public class ActionPack
    {
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The pack owns its actions; these are separate from the settings' CustomActions
        /// collection.
        /// </summary>
        public Collection<CCustomAction> m_Actions = new Collection<CCustomAction>();
    }
}
