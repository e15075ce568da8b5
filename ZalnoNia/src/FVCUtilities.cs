/*
 * Gives scripts file masking and unmasking through the main window, with reports going to the
 * script console, and converts paths between local and cloud form through the global CloudStorage
 * instance.
 */
using System;
namespace ZalnoNia
{
   //  FVCUtilities
   public class FVCUtilities : IUtilities
   {
      MainWindow m_MainWindow;
      ScriptConsole m_Console;

      public FVCUtilities(MainWindow main, ScriptConsole console)
      {
         m_MainWindow = main;
         m_Console = console;
      }

      /// <summary>
      /// Being async void, this returns to the caller once EncryptFile first yields, so callers
      /// cannot await completion or catch its exceptions.
      /// </summary>
      public async void Mask(long video_id)
      {
         await m_MainWindow.EncryptFile(video_id, m_Console); 
      }

      public async void Unmask(long video_id)
      {
         await m_MainWindow.DecryptFile(video_id, m_Console); 
      }

      //  Helper functions to convert paths between local and cloud storage
      public string ConvertToLocalPath(string path)
      {
         return CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(path, false);
      }

      public string ConvertFromLocalPath(string path)
      {
         return CloudStorage.m_GlobalCloudStorage.ConvertToCloudPath(path);
      }
   }
}
