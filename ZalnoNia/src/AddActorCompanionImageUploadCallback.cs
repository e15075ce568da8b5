/*
 * Reports import progress to the user through one WPF label: each status, error, success or
 * failure message replaces the label's text and makes it visible, while progress calls do nothing.
 */
using System.Windows;

namespace ZalnoNia
{
    public class AddActorCompanionImageUploadCallback : IFvcImportUpdateCallback
    {
        /// <summary>
        /// May be null, in which case every message method does nothing.
        /// </summary>
        System.Windows.Controls.Label m_StatusText = null;

        public AddActorCompanionImageUploadCallback(System.Windows.Controls.Label text)
        {
            m_StatusText = text;
        }

        /// <summary>
        /// The range is ignored, because this callback keeps no progress display.
        /// </summary>
        public void InitProgress(int min, int max)
        {
            
        }

        public void ProgressUpdate()
        {
            
        }

        public void StatusUpdate(string new_status)
        {
            if (m_StatusText != null)
            {
                m_StatusText.Content = new_status;
                m_StatusText.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Errors go to the same label as status text, so whichever message arrived last is the one
        /// shown.
        /// </summary>
        public void ErrorUpdate(string new_error)
        {
            if (m_StatusText != null)
            {
                m_StatusText.Content = new_error;
                m_StatusText.Visibility = Visibility.Visible;
            }
        }

        public void HasSucceeded(string message)
        {
            if (m_StatusText != null)
            {
                m_StatusText.Content = message;
                m_StatusText.Visibility = Visibility.Visible;
            }
        }

        public void HasFailed(string message)
        {
            if (m_StatusText != null)
            {
                m_StatusText.Content = message;
                m_StatusText.Visibility = Visibility.Visible;
            }
        }
    }
}
