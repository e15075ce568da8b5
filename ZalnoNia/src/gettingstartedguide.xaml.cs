/*
 * A step-by-step guide window that shows a fixed sequence of local HTML pages in a WebBrowser. One
 * index selects the current page. Next moves forward or closes the window after the last page, and
 * Previous moves back. After each change, the button labels and enabled state are refreshed and
 * then the page is loaded. When each page finishes loading, a script hides the page's scrollbars.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for GettingStartedGuide.xaml
    /// </summary>
    public partial class GettingStartedGuide : Window
    {
        /// <summary>
        /// Paths relative to the application folder, and the order they are added is the order the
        /// steps are shown.
        /// </summary>
        private List<string> m_AllMessages = new List<string>();
        /// <summary>
        /// Index into m_AllMessages. OnNext and OnPrev keep it between 0 and Count-1.
        /// </summary>
        private int m_CurrentMessage = 0;

        public GettingStartedGuide()
        {
            InitializeComponent();

            m_AllMessages.Add(@"tutorial\start.htm");
            m_AllMessages.Add(@"tutorial\create_catalog.htm");
            m_AllMessages.Add(@"tutorial\create_catalog_dlg.htm");
            m_AllMessages.Add(@"tutorial\add_videos_to_catalog.htm");
            m_AllMessages.Add(@"tutorial\view_catalog.htm");
            m_AllMessages.Add(@"tutorial\view_catalog_thumbs.htm");
            m_AllMessages.Add(@"tutorial\play_video.htm");
            m_AllMessages.Add(@"tutorial\add_tags.htm");
            m_AllMessages.Add(@"tutorial\add_actor.htm");
            m_AllMessages.Add(@"tutorial\filter_videos.htm");
            m_AllMessages.Add(@"tutorial\done.htm");

            // The list must be filled before these calls, because ShowHtmlPage indexes into it.
            UpdateButtonStates();
            ShowHtmlPage();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnNext(object sender, RoutedEventArgs e)
        {
            ShowNextMessage();
        }

        private void UpdateButtonStates()
        {
            // With the 11 pages added above, indexes 0 to 9 show Next and index 10 shows Finish.
            if (m_CurrentMessage < (m_AllMessages.Count - 1))
            {
                // TryFindResource returns null for a missing key, and "as string" also gives null
                // for a non-string value. Either way the English literal is used.
                btn_next.Content = Application.Current.TryFindResource("Button_Next") as string ?? "Next";
            }
            else
            {
                btn_next.Content = Application.Current.TryFindResource("Button_Finish") as string ?? "Finish";
            }

            if (m_CurrentMessage >= 1)
            {
                btn_prev.IsEnabled = true;
            }
            else
            {
                btn_prev.IsEnabled = false;
            }
        }

        private void ShowNextMessage()
        {
            // This uses the same bound as UpdateButtonStates, so clicking while the label reads
            // Finish closes the window instead of advancing.
            if (m_CurrentMessage < (m_AllMessages.Count - 1))
            {
                m_CurrentMessage++;
            }
            else
            {
               // finish clicked
                Close();
                return;
            }

            UpdateButtonStates();
            ShowHtmlPage();
        }

        private void OnPrev(object sender, RoutedEventArgs e)
        {
            // The guard keeps the index at 0 or above even if this handler is reached while
            // already on the first page.
            if (m_CurrentMessage > 0)
            {
                m_CurrentMessage--;
            }


             UpdateButtonStates();
             ShowHtmlPage();
        }

        private void ShowHtmlPage()
        {
            // The page path is appended directly to the base directory, for example giving
            // <base>tutorial\start.htm. new Uri then turns this absolute path into a file URI.
            string url = AppDomain.CurrentDomain.BaseDirectory;

            url += m_AllMessages[m_CurrentMessage];

            browser.Navigate(new Uri(url));
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // Focus goes back to the owning window, but only when the guide was opened with an
            // owner.
            if (Owner != null)
            {
                Owner.Focus();
            }
        }

        private void OnLoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            var d = sender as System.Windows.Controls.WebBrowser;

            string str = "document.body.style.overflow ='hidden'";
            // execScript is called through InvokeScript with the code and its language. Setting
            // the body's overflow to hidden removes the loaded page's scrollbars.
            d.InvokeScript("execScript", new Object[2] { str, "JavaScript" });
        }

    }
}
