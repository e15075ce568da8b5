using CoreWCF.Channels;
using CoreWCF.Dispatcher;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace VideoCatalogService
{
    /// <summary>
    /// Logs every unhandled service exception to the event log and a file, and turns it into a
    /// plain fault for the client.
    /// </summary>
    public class GlobalErrorHandler : IErrorHandler
    {

        public bool HandleError(Exception error)
        {
            // Full exception details: the message alone hides both the inner exception and the
            // stack line.  The full text goes to the Windows Event Log and to service-errors.log.
            string details = DescribeError(error);

            try
            {
                // Do not create the event source here: it requires local admin privilege and the
                // service runs as a normal user, which would throw SecurityException on every error.
                using (EventLog el = new EventLog("Application"))
                {
                    el.Source = "Application";
                    el.WriteEntry("Fast zalnonia service:" + details, EventLogEntryType.Error, 101, 1);
                }
            }
            catch (Exception)
            {
                // Writing the diagnostic itself must never take the service down.
            }

            LogToFile(details);

            // Returning true tells the dispatcher the error was handled, so the session and
            // instance are kept.
            return true;
        }

        private static string DescribeError(Exception error)
        {
            if (error == null)
            {
                return "(no exception)";
            }

            StringBuilder text = new StringBuilder();
            // The InnerException chain is walked outermost first, one block per exception.
            for (Exception current = error; current != null; current = current.InnerException)
            {
                if (text.Length > 0)
                {
                    text.AppendLine("--- inner exception ---");
                }

                text.AppendLine("Type: " + current.GetType().FullName);
                text.AppendLine("Method: " + (current.TargetSite != null ? current.TargetSite.Name : "(unknown)"));
                text.AppendLine("Message: " + current.Message);
                text.AppendLine("Stack: " + (current.StackTrace ?? "(none)"));
            }

            return text.ToString();
        }

        private static void LogToFile(string details)
        {
            try
            {
                string logDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "FastZalnoNia");
                // The folder is created on first use, under the profile of the account the service
                // runs as.
                Directory.CreateDirectory(logDir);

                // Each entry is stamped with local time and appended after the earlier ones.
                File.AppendAllText(Path.Combine(logDir, "service-errors.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine + details + Environment.NewLine);
            }
            catch (Exception)
            {
                // Writing the diagnostic itself must never take the service down.
            }
        }

        /// <summary>
        /// The fault text carries only the failing method name and the message; a null TargetSite
        /// shows as (unknown).
        /// </summary>
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // Sends the exception to the client as a fault object; the full details (inner
            // exceptions and stack) go only to the Event Log and service-errors.log.
            CoreWCF.FaultException exception = new CoreWCF.FaultException(string.Format("Exception caught at Service Application GlobalErrorHandler{0}Method: {1}{2}Message:{3}", Environment.NewLine, error.TargetSite != null ? error.TargetSite.Name : "(unknown)", Environment.NewLine, error.Message));

            CoreWCF.Channels.MessageFault messageFault = exception.CreateMessageFault();
            fault = Message.CreateMessage(version, messageFault, exception.Action);

        }
    }
}
