using System;
using System.IO.Pipes;
using System.Text;

namespace ZalnoNia
{
   /// <summary>Named-pipe implementation of <see cref="IActionPipe"/>. Writes UTF-8 text to
   /// the main window's open action pipe; if no pipe is currently
   /// open, the line is logged to the console instead.</summary>
   public class ActionPipeImpl : IActionPipe
   {
      // The script console is used to surface diagnostics (and missing-pipe notices) when
      // the action pipe is not currently open.
      ScriptConsole m_Console;
      // Owning window, queried for the currently open action pipe.
      MainWindow m_MainWindow;

      /// <summary>Constructs the action-pipe service for the given window and console.</summary>
      public ActionPipeImpl(MainWindow in_main_window, ScriptConsole in_console)
      {
         m_MainWindow = in_main_window;
         m_Console = in_console;
      }

      /// <summary>Writes a single line to the action pipe (terminated with a newline).</summary>
      public void WriteLine(string line)
      {
         // Appends LF only, so readers on the other end of the pipe must split on LF.
         Write(line + "\n");
      }

      /// <summary>Writes raw text (UTF-8 encoded) to the action pipe. If the pipe is not
      /// currently open, the text is logged to the script console instead.</summary>
      public void Write(string line)
      {
         // The pipe is fetched on every write, so a pipe opened or closed between calls is picked
         // up without recreating this object.
         NamedPipeServerStream pipe = m_MainWindow.GetActionPipe();
         if (pipe != null) {
            try {
               byte[] encoded_str = Encoding.UTF8.GetBytes(line);
               pipe.Write(encoded_str, 0, encoded_str.Length);
               // Flushes per write so the reader sees each message at once instead of when the
               // buffer fills.
               pipe.Flush();
            }
            catch (Exception ex) {
               // A write failure, for example a disconnected reader, is reported to the console
               // and not rethrown to the script.
               m_Console.Write("ActionPipe Write error " + ex.Message);
            }
         } else {
            // No action pipe currently open
            m_Console.Write("No open action pipe for:" + line + "\n");
         }
      }
   }
}
