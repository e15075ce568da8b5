/*
 * Adapts the script console to the IConsole scripting interface: every call forwards to the
 * wrapped ScriptConsole, with WriteLine appending a newline and GetScriptFolder normalising the
 * last folder.
 */
using System;
namespace ZalnoNia
{
   // Primitive Console
   public class ConsoleImpl : IConsole
   {
      ScriptConsole m_Console;

      public ConsoleImpl(ScriptConsole in_console)
      {
         m_Console = in_console;
      }

      public void WriteLine(string line)
      {
         m_Console.Write(line + "\n");
      }

      public void Write(string line)
      {
         m_Console.Write(line);
      }

      public void Clear()
      {
         m_Console.Clear();
      }

      public void RunScript(string script, string arguments)
      {
         m_Console.RunScript(script, arguments);
      }

      public void RunScript(string script)
      {
         string arguments = "";
         m_Console.RunScript(script, arguments);
      }


      /// <summary>
      /// Adds a backslash only to a non-empty folder that lacks one, so "C:\Scripts" becomes
      /// "C:\Scripts\" while an empty result stays empty.
      /// </summary>
      public string GetScriptFolder()
      {
         string folder = m_Console.GetLastFolder();
         if (folder.Length > 0 && folder[folder.Length - 1] != '\\')
            folder += "\\";

         return folder;
      }
   }
}
