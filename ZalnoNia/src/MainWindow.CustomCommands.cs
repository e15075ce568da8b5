/*
 * Declares the application's shared routed commands as static fields, so that menus, buttons, key
 * bindings and handlers can all refer to the same command objects. Each RoutedCommand holds only a
 * name and an owner type and does no work itself. Invoking one routes a request up the WPF element
 * tree until it reaches a CommandBinding for that exact instance, and that binding supplies the
 * CanExecute and Executed logic. Each class creates its fields in its type initializer, in
 * declaration order, the first time the class is used. PlaylistCommands keeps a separate set of
 * three commands.
 */
using System.Windows.Input;

namespace ZalnoNia
{
    /// <summary>
    /// Container class which defines all the custom commands to the application.
    /// the only results in this is that the standard interface for a command is presented, the command must
    /// be implemented by the user.
    /// </summary>
    public static class CustomCommands
    {
        /// <summary>
        /// A RoutedCommand is matched by object identity, not by its name string. A binding
        /// registered for NewProject therefore fires only for this instance, and the string passed
        /// to the constructor is only exposed through the Name property.
        /// </summary>
        public static RoutedCommand NewProject = new RoutedCommand("NewProject", typeof(CustomCommands));
        public static RoutedCommand OpenProject = new RoutedCommand("OpenProject", typeof(CustomCommands));
        /// <summary>
        /// The RoutedCommand constructor rejects a null or empty name and a null owner type. Such a
        /// failure here would break the type initializer, and every later use of CustomCommands
        /// would then throw TypeInitializationException.
        /// </summary>
        public static RoutedCommand Connect = new RoutedCommand("Connnect", typeof(CustomCommands));
        public static RoutedCommand AddVideo = new RoutedCommand("AddVideo", typeof(CustomCommands));

        /// <summary>
        /// NextVideo and PrevVideo are a pair of independent instances. Each gets its own
        /// CanExecute query, so one direction can be disabled while the other stays enabled.
        /// </summary>
        public static RoutedCommand NextVideo = new RoutedCommand("NextVideo", typeof(CustomCommands));
        public static RoutedCommand PrevVideo = new RoutedCommand("PrevVideo", typeof(CustomCommands));

        /// <summary>
        /// The playlist pair is kept separate from the video pair above. A binding for NextVideo
        /// never answers NextPlaylistVideo, even if both end up doing similar work.
        /// </summary>
        public static RoutedCommand NextPlaylistVideo = new RoutedCommand("NextPlaylistVideo", typeof(CustomCommands));
        public static RoutedCommand PrevPlaylistVideo = new RoutedCommand("PrevPlaylistVideo", typeof(CustomCommands));
        public static RoutedCommand AddToPlaylist = new RoutedCommand("AddToPlaylist", typeof(CustomCommands));

        /// <summary>
        /// Each direction has single and double jump commands. A RoutedCommand carries no step
        /// size, so the size of a jump comes from the handler that binds it or from a
        /// CommandParameter on the invoking source.
        /// </summary>
        public static RoutedCommand JumpForward = new RoutedCommand("JumpForward", typeof(CustomCommands));
        public static RoutedCommand JumpDoubleForward = new RoutedCommand("JumpDoubleForward", typeof(CustomCommands));

        public static RoutedCommand JumpBackward = new RoutedCommand("JumpBackward", typeof(CustomCommands));
        public static RoutedCommand JumpDoubleBackward = new RoutedCommand("JumpDoubleBackward", typeof(CustomCommands));

        /// <summary>
        /// The two-argument constructor used throughout this class attaches no InputGestures. Any
        /// keyboard shortcut for frame stepping or any other command here must come from
        /// InputBindings or from gestures added to the command elsewhere.
        /// </summary>
        public static RoutedCommand StepFrameForward = new RoutedCommand("StepFrameForward", typeof(CustomCommands));
        public static RoutedCommand StepFrameBackward = new RoutedCommand("StepFrameBackward", typeof(CustomCommands));

        public static RoutedCommand Preferences = new RoutedCommand("Preferences", typeof(CustomCommands));
        public static RoutedCommand NewActor = new RoutedCommand("NewActor", typeof(CustomCommands));
        public static RoutedCommand EditActor = new RoutedCommand("EditActor", typeof(CustomCommands));

        public static RoutedCommand Help = new RoutedCommand("Help", typeof(CustomCommands));
        public static RoutedCommand Refresh = new RoutedCommand("Refresh", typeof(CustomCommands));
        public static RoutedCommand Filter = new RoutedCommand("Filter", typeof(CustomCommands));
        public static RoutedCommand Keywording = new RoutedCommand("Keywording", typeof(CustomCommands));

        /// <summary>
        /// Play, Stop and Pause are three separate instances. A control bound to one of them is
        /// enabled or disabled according to that command's own CanExecute answer, not the others'.
        /// </summary>
        public static RoutedCommand Play = new RoutedCommand("Play", typeof(CustomCommands));
        public static RoutedCommand Stop = new RoutedCommand("Stop", typeof(CustomCommands));
        public static RoutedCommand Pause = new RoutedCommand("Pause", typeof(CustomCommands));

        /// <summary>
        /// CaptureFrame, like every command here, reports CanExecute as false when no element on
        /// its route has a matching binding. In that case any button or menu item pointing at it is
        /// shown disabled.
        /// </summary>
        public static RoutedCommand CaptureFrame = new RoutedCommand("CaptureFrame", typeof(CustomCommands));

        public static RoutedCommand ToggleFullscreen = new RoutedCommand("ToggleFullscreen", typeof(CustomCommands));
        public static RoutedCommand CloseFullscreen = new RoutedCommand("CloseFullscreen", typeof(CustomCommands));

        public static RoutedCommand CopyPreviewImage = new RoutedCommand("CopyPreviewImage", typeof(CustomCommands));
        public static RoutedCommand PastePreviewImage = new RoutedCommand("PastePreviewImage", typeof(CustomCommands));
        public static RoutedCommand PlayFaster = new RoutedCommand("PlayFaster", typeof(CustomCommands));
        public static RoutedCommand PlaySlower = new RoutedCommand("PlaySlower", typeof(CustomCommands));

        /// <summary>
        /// There are ten numbered layout slots, each a distinct instance. A handler that serves
        /// several of them tells them apart only by comparing the incoming command with these
        /// fields. For example, UserLayout3 is recognised by reference equality with UserLayout3
        /// and not by parsing the trailing number from its name.
        /// </summary>
        public static RoutedCommand UserLayout1 = new RoutedCommand("UserLayout1", typeof(CustomCommands));
        public static RoutedCommand UserLayout2 = new RoutedCommand("UserLayout2", typeof(CustomCommands));
        public static RoutedCommand UserLayout3 = new RoutedCommand("UserLayout3", typeof(CustomCommands));
        public static RoutedCommand UserLayout4 = new RoutedCommand("UserLayout4", typeof(CustomCommands));
        public static RoutedCommand UserLayout5 = new RoutedCommand("UserLayout5", typeof(CustomCommands));
        public static RoutedCommand UserLayout6 = new RoutedCommand("UserLayout6", typeof(CustomCommands));
        public static RoutedCommand UserLayout7 = new RoutedCommand("UserLayout7", typeof(CustomCommands));
        public static RoutedCommand UserLayout8 = new RoutedCommand("UserLayout8", typeof(CustomCommands));
        public static RoutedCommand UserLayout9 = new RoutedCommand("UserLayout9", typeof(CustomCommands));
        public static RoutedCommand UserLayout10 = new RoutedCommand("UserLayout10", typeof(CustomCommands));
        /// <summary>
        /// UserLayoutSave and UserLayoutReset carry no slot number. Which slot they affect is not
        /// fixed by the command and must come from the handler's state or a CommandParameter.
        /// </summary>
        public static RoutedCommand UserLayoutSave = new RoutedCommand("UserLayoutSave", typeof(CustomCommands));
        public static RoutedCommand UserLayoutReset = new RoutedCommand("UserLayoutReset", typeof(CustomCommands));

        public static RoutedCommand CloseAllPanes = new RoutedCommand("CloseAllPanes", typeof(CustomCommands));
        public static RoutedCommand AutoLayoutPlayVideo = new RoutedCommand("AutoLayoutPlayVideo", typeof(CustomCommands));
        public static RoutedCommand AutoLayoutSelectVideo = new RoutedCommand("AutoLayoutSelectVideo", typeof(CustomCommands));
        public static RoutedCommand AutoLayoutSelectActor = new RoutedCommand("AutoLayoutSelectActor", typeof(CustomCommands));
        public static RoutedCommand RemoveThumbnail = new RoutedCommand("RemoveThumbnail", typeof(CustomCommands));
        public static RoutedCommand ScaleUp = new RoutedCommand("ScaleUp", typeof(CustomCommands));
        public static RoutedCommand ScaleDown = new RoutedCommand("ScaleDown", typeof(CustomCommands));
        public static RoutedCommand MatchAnySearch = new RoutedCommand("MatchAnySearch", typeof(CustomCommands));
        public static RoutedCommand BinPicker = new RoutedCommand("BinPicker", typeof(CustomCommands));
        public static RoutedCommand SetToPickedBin = new RoutedCommand("SetToPickedBin", typeof(CustomCommands));
        /// <summary>
        /// CustomAction1 to CustomAction10 follow the same numbered pattern as the layout slots.
        /// Adding an eleventh action needs both a new field here and a binding of its own, because
        /// nothing in this class turns a number into a command.
        /// </summary>
        public static RoutedCommand CustomAction1 = new RoutedCommand("CustomAction1", typeof(CustomCommands));
        public static RoutedCommand CustomAction2 = new RoutedCommand("CustomAction2", typeof(CustomCommands));
        public static RoutedCommand CustomAction3 = new RoutedCommand("CustomAction3", typeof(CustomCommands));
        public static RoutedCommand CustomAction4 = new RoutedCommand("CustomAction4", typeof(CustomCommands));
        public static RoutedCommand CustomAction5 = new RoutedCommand("CustomAction5", typeof(CustomCommands));
        public static RoutedCommand CustomAction6 = new RoutedCommand("CustomAction6", typeof(CustomCommands));
        public static RoutedCommand CustomAction7 = new RoutedCommand("CustomAction7", typeof(CustomCommands));
        public static RoutedCommand CustomAction8 = new RoutedCommand("CustomAction8", typeof(CustomCommands));
        public static RoutedCommand CustomAction9 = new RoutedCommand("CustomAction9", typeof(CustomCommands));
        public static RoutedCommand CustomAction10 = new RoutedCommand("CustomAction10", typeof(CustomCommands));

        /// <summary>
        /// RefreshSearch and ResetSearch are independent of the general Refresh command above. A
        /// binding for Refresh does not respond to RefreshSearch.
        /// </summary>
        public static RoutedCommand RefreshSearch = new RoutedCommand("RefreshSearch", typeof(CustomCommands));
        public static RoutedCommand ResetSearch = new RoutedCommand("ResetSearch", typeof(CustomCommands));

        /// <summary>
        /// DummyCommand's name uses a different style from its neighbours. Since routing matches by
        /// instance, that naming has no effect on how it is handled.
        /// </summary>
        public static RoutedCommand DummyCommand = new RoutedCommand("dummy_command", typeof(CustomCommands));

        /*Documents Pane toggle commands*/
        public static RoutedCommand ToggleSearchPane = new RoutedCommand("ToggleSearchPane", typeof(CustomCommands));
        /// <summary>
        /// The pane toggles work like the other commands: each one is enabled only while some
        /// element on its route has a CommandBinding whose CanExecute says yes.
        /// </summary>
        public static RoutedCommand ToggleAddVideosPane = new RoutedCommand("ToggleAddVideosPane", typeof(CustomCommands));
        public static RoutedCommand ToggleVideoPane = new RoutedCommand("ToggleVideoPane", typeof(CustomCommands));
        public static RoutedCommand ToggleBins = new RoutedCommand("ToggleBins", typeof(CustomCommands));
        public static RoutedCommand ToggleVideoWallPane = new RoutedCommand("ToggleVideoWallPane", typeof(CustomCommands));
        public static RoutedCommand ToggleActorsPane = new RoutedCommand("ToggleActorsPane", typeof(CustomCommands));
        public static RoutedCommand ToggleFilesPane = new RoutedCommand("ToggleFilesPane", typeof(CustomCommands));
        public static RoutedCommand TogglePreviewImage = new RoutedCommand("TogglePreviewImage", typeof(CustomCommands));
        public static RoutedCommand TogglePlaylistPane = new RoutedCommand("TogglePlaylistPane", typeof(CustomCommands));

        /// <summary>
        /// The three Attract toggles are separate instances grouped apart from the document panes.
        /// They follow the same binding and enabling rules.
        /// </summary>
        public static RoutedCommand ToggleAttractWallPane = new RoutedCommand("ToggleAttractWallPane", typeof(CustomCommands));
        public static RoutedCommand ToggleAttractPane = new RoutedCommand("ToggleAttractPane", typeof(CustomCommands));
        public static RoutedCommand ToggleAttractCoverPane = new RoutedCommand("ToggleAttractCoverPane", typeof(CustomCommands));


        /// <summary>
        /// These document toggles are independent commands. Showing or hiding one document does not
        /// change the CanExecute state of another unless a handler does so explicitly.
        /// </summary>
        public static RoutedCommand ToggleHelpDoc = new RoutedCommand("ToggleHelpDoc", typeof(CustomCommands));
        public static RoutedCommand ToggleVideoDoc = new RoutedCommand("ToggleVideoDoc", typeof(CustomCommands));
        public static RoutedCommand ToggleScenesDoc = new RoutedCommand("ToggleScenesDoc", typeof(CustomCommands));
        public static RoutedCommand TogglePlayerDoc = new RoutedCommand("TogglePlayerDoc", typeof(CustomCommands));
        public static RoutedCommand ToggleCompanionImagesDoc = new RoutedCommand("ToggleCompanionImagesDoc", typeof(CustomCommands));
        public static RoutedCommand ToggleCompanionImageBrowser = new RoutedCommand("ToggleCompanionImageBrowser", typeof(CustomCommands));
        public static RoutedCommand ToggleCovers = new RoutedCommand("ToggleCovers", typeof(CustomCommands));
        public static RoutedCommand ToggleConsolePane = new RoutedCommand("ToggleConsolePane", typeof(CustomCommands));


        /*Video Pane documents docked to the right*/
        public static RoutedCommand ToggleVideoDetailsPane = new RoutedCommand("ToggleVideoDetailsPane", typeof(CustomCommands));
        /// <summary>
        /// When a command is invoked from the keyboard or a menu without a CommandTarget, routing
        /// starts at the element with keyboard focus. A binding for one of these toggles must
        /// therefore sit on that element or one of its ancestors.
        /// </summary>
        public static RoutedCommand ToggleKeywordingPane = new RoutedCommand("ToggleKeywordingPane", typeof(CustomCommands));
        public static RoutedCommand ToggleDocumentationPane = new RoutedCommand("ToggleDocumentationPane", typeof(CustomCommands));
        public static RoutedCommand ToggleActionsPane = new RoutedCommand("ToggleActionsPane", typeof(CustomCommands));
        public static RoutedCommand ToggleCastPane = new RoutedCommand("ToggleCastPane", typeof(CustomCommands));



        /// <summary>
        /// HotKeyEditor is a plain routed command like the rest. Shortcut assignments for the other
        /// commands are not stored in this class.
        /// </summary>
        public static RoutedCommand HotKeyEditor = new RoutedCommand("HotKeyEditor", typeof(CustomCommands));
        /// <summary>
        /// AssignKeyword1 to AssignKeyword5 form a numbered family of five. As with the layout
        /// slots, a shared handler maps an incoming instance to its number by comparing it with
        /// these fields.
        /// </summary>
        public static RoutedCommand AssignKeyword1 = new RoutedCommand("AssignKeyword1", typeof(CustomCommands));
        public static RoutedCommand AssignKeyword2 = new RoutedCommand("AssignKeyword2", typeof(CustomCommands));
        public static RoutedCommand AssignKeyword3 = new RoutedCommand("AssignKeyword3", typeof(CustomCommands));
        public static RoutedCommand AssignKeyword4 = new RoutedCommand("AssignKeyword4", typeof(CustomCommands));
        public static RoutedCommand AssignKeyword5 = new RoutedCommand("AssignKeyword5", typeof(CustomCommands));

        /// <summary>
        /// SetRating1 to SetRating5 form a second family of five. For example, a handler receiving
        /// SetRating4 identifies it by reference to this field, and the value 4 comes from that
        /// match rather than from the command object.
        /// </summary>
        public static RoutedCommand SetRating1 = new RoutedCommand("SetRating1", typeof(CustomCommands));
        public static RoutedCommand SetRating2 = new RoutedCommand("SetRating2", typeof(CustomCommands));
        public static RoutedCommand SetRating3 = new RoutedCommand("SetRating3", typeof(CustomCommands));
        public static RoutedCommand SetRating4 = new RoutedCommand("SetRating4", typeof(CustomCommands));
        public static RoutedCommand SetRating5 = new RoutedCommand("SetRating5", typeof(CustomCommands));

        /// <summary>
        /// NextBrowserTab and PrevBrowserTab are an independent pair. Each can be bound to its own
        /// key gesture and answer CanExecute on its own.
        /// </summary>
        public static RoutedCommand NextBrowserTab = new RoutedCommand("NextBrowserTab", typeof(CustomCommands));
        public static RoutedCommand PrevBrowserTab = new RoutedCommand("PrevBrowserTab", typeof(CustomCommands));

        /// <summary>
        /// Code refers to these clip commands through their field names. Bindings compare
        /// instances, so the string given to the constructor plays no part in matching.
        /// </summary>
        public static RoutedCommand ChangeClipStart = new RoutedCommand("SetClipStart", typeof(CustomCommands));
        public static RoutedCommand ChangeClipEnd = new RoutedCommand("SetClipEnd", typeof(CustomCommands));
        public static RoutedCommand ScrollToSelection = new RoutedCommand("ScrollToSelection", typeof(CustomCommands));

        public static RoutedCommand ToggleSceneKeywording = new RoutedCommand("ToggleSceneKeywording", typeof(CustomCommands));


        /// <summary>
        /// Both scrubbed-thumbnail commands and OpenKeywordManager are independent instances. They
        /// need their own CommandBindings to become executable.
        /// </summary>
        public static RoutedCommand ScrubbedThumbToVideoThumb = new RoutedCommand("ScrubbedThumbToVideoThumb ", typeof(CustomCommands));
        public static RoutedCommand ScrubbedThumbRemove = new RoutedCommand("ScrubbedThumbRemove", typeof(CustomCommands));
        public static RoutedCommand OpenKeywordManager = new RoutedCommand("OpenKeywordManager", typeof(CustomCommands));

        /// <summary>
        /// DeleteFile is the last field created in CustomCommands. Initializers run top to bottom,
        /// so an exception in any earlier constructor call would stop initialization before this
        /// point.
        /// </summary>
        public static RoutedCommand DeleteFile = new RoutedCommand("DeleteFile", typeof(CustomCommands));
    }



    /// <summary>
    /// PlaylistCommands has its own type initializer, separate from CustomCommands. Its first use
    /// triggers only the three fields below.
    /// </summary>
    public static class PlaylistCommands
    {
        /// <summary>
        /// Cut, Copy and Paste here are new instances, distinct from the built-in
        /// ApplicationCommands of the same names. Bindings or built-in text handling for those
        /// commands do not respond to these, and bindings for these do not respond to them.
        /// </summary>
        public static RoutedCommand Cut = new RoutedCommand("Cut", typeof(CustomCommands));
        public static RoutedCommand Copy = new RoutedCommand("Copy", typeof(CustomCommands));
        public static RoutedCommand Paste = new RoutedCommand("Paste", typeof(CustomCommands));
    }



}
