using System;
using System.IO.Pipes;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
   /// <summary>Scripting <see cref="IGUI"/> implementation. Exposes window state queries,
   /// query/refresh commands, command invocation, and thread-safe progress reporting to the
   /// console's progress bar from background script work.</summary>
   public class GUIImpl : IGUI
   {
      // Owning window; used to refresh views, query window visibility, and report
      // progress to the global progress bar (dispatcher-marshalled).
      MainWindow m_MainWindow;
      // Script console; echoes progress/cancel state and per-command error messages.
      static ScriptConsole m_Console;

      /// <summary>Constructs the GUI service for the given window and console.</summary>
      public GUIImpl(MainWindow in_main_window, ScriptConsole console)
      {
         m_MainWindow = in_main_window;
         // m_Console is static, so each new GUIImpl overwrites the console used by every instance
         // and by SetProgressFromDispatcher.
         m_Console = console;
      }

      // Refresh - refresh the window based on a hint
      // To refresh everything hint=null, other hints are playlist, bin, companion
      public void Refresh(string hint)
      {
         // Null or empty refreshes everything; an unrecognised hint does nothing at all, with no
         // message.
         if (String.IsNullOrEmpty(hint)) {
            m_MainWindow.DispatchedRefreshAll();
         } else if (string.Equals(hint, "playlist")) {
            m_MainWindow.DispatchedRefreshPlaylist();
         } else if (string.Equals(hint, "bin")) {
            m_MainWindow.DispatchedRefreshBin();
         } else if (string.Equals(hint, "companion")) {
            m_MainWindow.DispatchedRefreshCompanion();
         }
      }

      // RunCommand - run a command by invariant name
      public void RunCommand(string command_name)
      {
         // Matches the invariant command name, so script calls keep working whatever the UI
         // language.
         System.Windows.Input.ICommand cmd = HotKeyEditor.GetCommandByInvariantName(command_name);
         if (cmd != null) {
            try {
               // A command that cannot execute now is skipped silently; only exceptions and
               // unknown names reach the console.
               if (cmd.CanExecute(null)) {
                  cmd.Execute(null);
               }
            } catch (Exception ex) {
               m_Console.Write(ex.Message);
            }
         }
         else {
            m_Console.Write("Failed to find command with name " + command_name);
         }
      }

      // Apply a full video/scene query pair to the main window. Failures are written
      // to the standard output.
      public void SetQuery(RemoteCatalogService.VideoQuery video_query, RemoteCatalogService.SceneQuery scene_query)
      { 
         try
         {
            MainWindow.m_MainWindow.SetQuery(video_query, scene_query);
         }
         catch (Exception ex)
         {
            // Goes to standard output, not the script console, so a script user will not see this
            // failure in the console.
            Console.WriteLine("SetQuery failed: " + ex.Message);
         }
      }

      // IsWindowOpened - check if a specific window is open
      public bool IsWindowOpened(string WindowName)
      {
         try {
            // Names are matched exactly and case-sensitively; any unknown name returns false, as
            // does a failing check.
            if (WindowName == "VideoDetail") {
               return MainWindow.m_MainWindow.IsVideoDetailsVisible();
            }
            if (WindowName == "Attract") {
               return MainWindow.m_MainWindow.IsAttractWindowVisible();
            }
            if (WindowName == "AttractCover") {
               return MainWindow.m_MainWindow.IsAttractCoverWindowVisible();
            }
            if (WindowName == "VideoWall") {
               return MainWindow.m_MainWindow.IsVideoWallWindowVisible();
            }
            if (WindowName == "AttractWall") {
               return MainWindow.m_MainWindow.IsAttractWallWindowVisible();
            }
            if (WindowName == "Player") {
               return MainWindow.m_MainWindow.IsPlayerVisible();
            }
            if (WindowName == "SelectedVideo") {
               return MainWindow.m_MainWindow.IsSelectedVisible();
            }
            if (WindowName == "Help") {
               return MainWindow.m_MainWindow.IsHelpVisible();
            }
            if (WindowName == "Scene") {
               return MainWindow.m_MainWindow.IsSceneVisible();
            }
            if (WindowName == "Console") {
               return MainWindow.m_MainWindow.IsConsoleVisible();
            }
            if (WindowName == "CompanionImages") {
               return MainWindow.m_MainWindow.IsCompanionImagesVisible();
            }
            if (WindowName == "CompanionImageBrowser") {
               return MainWindow.m_MainWindow.IsCompanionImageBrowserVisible();
            }
            if (WindowName == "Covers") {
               return MainWindow.m_MainWindow.IsCoversVisible();
            }
            if (WindowName == "Preview") {
               return MainWindow.m_MainWindow.IsPreviewVisible();
            }
            if (WindowName == "Keywording") {
               return MainWindow.m_MainWindow.IsKeywordingVisible();
            }
            if (WindowName == "Documentation") {
               return MainWindow.m_MainWindow.IsDocumentationVisible();
            }
            if (WindowName == "Actions") {
               return MainWindow.m_MainWindow.IsActionsVisible();
            }
            if (WindowName == "Cast") {
               return MainWindow.m_MainWindow.IsCastVisible();
            }
            if (WindowName == "Folder") {
               return MainWindow.m_MainWindow.IsFolderVisible();
            }
            if (WindowName == "Search") {
               return MainWindow.m_MainWindow.IsSearchVisible();
            }
            if (WindowName == "Videos") {
               return MainWindow.m_MainWindow.IsVideosVisible();
            }
            if (WindowName == "Bins") {
               return MainWindow.m_MainWindow.IsBinsVisible();
            }
            if (WindowName == "AddVideos") {
               return MainWindow.m_MainWindow.IsAddVideoVisible();
            }
            if (WindowName == "Actors") {
               return MainWindow.m_MainWindow.IsActorsVisible();
            }
            if (WindowName == "Playlist") {
               return MainWindow.m_MainWindow.IsPlaylistVisible();
            }
         }
         catch (Exception ex) {
            System.Console.WriteLine(ex.Message);
         }

         return false;
      }

      // SetCancelSupported - enable/disable cancel button on progress bar
      public void SetCancelSupported(bool can_cancel)
      {
         m_Console.SetCancelSupported(can_cancel);
      }

      // IsCancelRequested - check if user has requested cancellation
      public bool IsCancelRequested()
      {
         return m_Console.IsCancelRequested();
      }

      /// <summary>Marshalled body for <see cref="SetProgress"/>; updates both the script
      /// console progress bar (if visible) and the main window's global progress bar. A
      /// negative value hides the global bar; min &gt;= max (indeterminate) suppresses the
      /// comparative label on the global bar.</summary>
      private static void SetProgressFromDispatcher(Object in_arg)
      {
         ProgressArguments args = (ProgressArguments)in_arg;
         int value = args.value;
         int min = args.min;
         int max = args.max;
         String message = args.message;

         // The console bar is only updated while the console is shown; the global bar below is
         // always updated.
         if (MainWindow.m_MainWindow.IsConsoleVisible()) {
            m_Console.SetProgress(value, min, max, message);
         }

         // Order matters: a negative value hides the bar even when min and max are valid.
         if (value < 0) {
            MainWindow.m_MainWindow.HideProgress();
         } else if (min >= max) {
            // min >= max marks the work as indeterminate; -1, -1 is the form UpdateGlobalProgress
            // receives for that.
            MainWindow.m_MainWindow.UpdateGlobalProgress(-1, -1, message);
         } else {
            // Rebased to start at zero, e.g. value 30 with min 10 and max 110 gives 20 of 100.
            MainWindow.m_MainWindow.UpdateGlobalProgress(value - min, max - min, message);
         }
      }

      // DTO that packages progress arguments for marshalling through the WPF dispatcher.
      public class ProgressArguments
      {
         public int value;
         public int min;
         public int max;
         public string message;
      }

      // SetProgress - update progress bar (thread-safe via dispatcher)
      public void SetProgress(int value, int min, int max, string message)
      {
         ProgressArguments p = new ProgressArguments();
         p.value = value;
         p.min = min;
         p.max = max;
         p.message = message;

         // Invoke blocks the calling script thread until the UI thread has applied the update;
         // calling it from the UI thread runs it directly.
         MainWindow.m_MainWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ParameterizedThreadStart(SetProgressFromDispatcher), p);
      }
   }
}
