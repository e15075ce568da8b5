/*
 * Serves as the scripting entry point: Init stores the main window and its script console in
 * static fields shared by every Scripting instance. Each getter then hands out either a fresh
 * wrapper over those fields or a service taken from the window. Init must run before any getter,
 * since the wrappers capture whatever the fields hold at that moment.
 */
using CefSharp.Wpf;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
   public class Scripting : IScripting
   {
      public static MainWindow m_MainWindow;
      public static ScriptConsole m_Console;

      public static void Init(MainWindow in_main_window)
      {
         m_MainWindow = in_main_window;
         m_Console = in_main_window.script_console;
      }

      //  IScripting implementations
      public ISelection GetSelection()
      { return new Selection(m_MainWindow); }

      public IConsole GetConsole()
      { return new ConsoleImpl(m_Console); }

      public IGUI GetGUI()
      { return new GUIImpl(m_MainWindow, m_Console); }

      public IVideoIndexer GetVideoIndexer()
      { return new VideoIndexerImpl(m_MainWindow); }

      public IVideoCatalogService GetVideoCatalogService()
      { return m_MainWindow.GetVideoCatalog(); }

      public IUtilities GetUtilities()
      { return new FVCUtilities(m_MainWindow, m_Console); }

      /// <summary>
      /// Reads the window's static MainWindow.m_MainWindow rather than the instance passed to Init;
      /// GetVideoPlayer does the same.
      /// </summary>
      public ChromiumWebBrowser GetBrowser()
      { return MainWindow.m_MainWindow.GetBrowser(); }

      public IVideoPlayer GetVideoPlayer()
      { return MainWindow.m_MainWindow.GetVideoPlayer(); }

      public IActionPipe GetActionPipe()
      { return new ActionPipeImpl(m_MainWindow, m_Console); }

      public VideoCatalogService.FaceRecognition.IFaceRecognitionService GetFaceRecognition()
      {
         // Try to get the service
         var service = m_MainWindow.GetFaceRecognitionService();
         
         // If null or not initialized, try to initialize on-demand
         if (service == null || !service.IsInitialized)
         {
            // Makes one on-demand initialisation attempt per call. If the service is still missing
            // or uninitialised afterwards, the method returns null, so callers must handle null.
            m_MainWindow.TryInitializeFaceRecognitionOnDemand();
            service = m_MainWindow.GetFaceRecognitionService();
         }
         
         // Return the service if it's now initialized
         if (service != null && service.IsInitialized)
         {
            return service;
         }
         
         // Return null if not available
         return null;
      }


   }
}
