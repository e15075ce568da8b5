/*
 * Receives import progress callbacks and shows each status, error, success or failure message in
 * one label, which it makes visible. InitProgress and ProgressUpdate do nothing, so no progress is
 * displayed. Each message is marshalled to the label's dispatcher, which lets the callbacks come
 * from a background thread.
 */
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ZalnoNia
{
    public class AddVideoUploadCallback : IFvcImportUpdateCallback
    {
        private Label m_StatusText;

        private Dispatcher m_Dispatcher;

        public AddVideoUploadCallback(Label text, Dispatcher dispatcher_object)
        {
            m_StatusText = text;
            m_Dispatcher = dispatcher_object;
        }

        public void InitProgress(int min, int max)
        {
        }

        public void ProgressUpdate()
        {
        }

        public void StatusUpdate(string new_status)
        {
            ShowStatus(new_status);
        }

        public void ErrorUpdate(string new_error)
        {
            ShowStatus(new_error);
        }

        public void HasSucceeded(string message)
        {
            ShowStatus(message);
        }

        public void HasFailed(string message)
        {
            ShowStatus(message);
        }

        private void ShowStatus(string message)
        {
            // Invoke is synchronous, so the caller waits until the label has been updated on the
            // dispatcher thread.
            m_Dispatcher.Invoke(DispatcherPriority.Normal, new ParameterizedThreadStart(SetText), message);
        }

        private void SetText(object arg1)
        {
            // The argument arrives as an object through ParameterizedThreadStart and is cast back
            // to the string passed in ShowStatus.
            m_StatusText.Content = (string)arg1;
            m_StatusText.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
