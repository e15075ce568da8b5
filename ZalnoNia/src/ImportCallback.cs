/*
 * Receives import progress through IFvcImportUpdateCallback and writes it straight onto the WPF
 * controls given to the constructor. InitProgress sets the bar's range and resets it, each
 * ProgressUpdate advances it, and every status, error or outcome message is appended as its own
 * text line.
 */
using FvcLicensing;
using System.Windows;
using System.Windows.Controls;

namespace ZalnoNia
{
    /// <summary>
    /// Implements IFvcImportUpdateCallback for the stage-2 WPF status panel.
    /// Updates the status text, progress bar and close button directly.
    /// </summary>
    public class ImportCallback : IFvcImportUpdateCallback
    {
        private TextBlock m_StatusText;
        private ProgressBar m_ProgressBar;
        private Button m_CloseButton;

        /// <summary>
        /// close_btn may be null; outcome messages are then still appended, but no button is
        /// relabelled.
        /// </summary>
        public ImportCallback(TextBlock text, ProgressBar progress, Button close_btn = null)
        {
            m_StatusText = text;
            m_ProgressBar = progress;
            m_CloseButton = close_btn;
        }

        public void InitProgress(int min, int max)
        {
            m_ProgressBar.Minimum = min;
            m_ProgressBar.Maximum = max;
            m_ProgressBar.Value = min;
        }

        public void ProgressUpdate()
        {
            // Moves one step per call, so InitProgress must come first; with range 0..5, five
            // calls fill the bar.
            m_ProgressBar.Value += 1.0;
        }

        public void StatusUpdate(string new_status)
        {
            // Appends rather than replaces, so the panel keeps the whole log.
            m_StatusText.Text += new_status + "\n";
        }

        public void ErrorUpdate(string new_error)
        {
            // Errors are appended exactly like status lines, with no separate styling.
            m_StatusText.Text += new_error + "\n";
        }

        public void HasSucceeded(string message)
        {
            m_StatusText.Text += message + "\n";
            // Success and failure both relabel the button with the "Button_Close" resource, or
            // "Close" if that resource is missing or not a string.
            if (m_CloseButton != null)
                m_CloseButton.Content = Application.Current.TryFindResource("Button_Close") as string ?? "Close";
        }

        public void HasFailed(string message)
        {
            m_StatusText.Text += message + "\n";
            if (m_CloseButton != null)
                m_CloseButton.Content = Application.Current.TryFindResource("Button_Close") as string ?? "Close";
        }
    }
}
