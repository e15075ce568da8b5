/*
 * Gives the Chromium browser a resource handler for each request, which attaches a shared bearer
 * token, and answers HTTP authentication challenges. Credentials live in a list in memory, keyed
 * by host and realm. On the first challenge for a pair, a login dialog runs on the UI thread and
 * its answer is stored. On the next challenge for that pair, the stored entry is used once and
 * then removed, so a third challenge prompts the user again. SetToken only affects handlers
 * created after it is called.
 */
using CefSharp;
using CefSharp.Internals;
using System;
using System.Collections.Generic;
using System.Windows;
using ZalnoNia.PreviewPlayer;

namespace ZalnoNia
{
    public class BrowserRequestHandler : CefSharp.Handler.RequestHandler
    {
        /// <summary>
        /// Static, so every instance of this handler shares one token. A null token means no header
        /// is added.
        /// </summary>
        private static String m_Token;
        class CCredential
        {
            public String host;
            public String realm;
            public String username;
            public String password;
        }
        List<CCredential> m_AllCredentials = new List<CCredential>();

        public BrowserRequestHandler() : base()
        {
        }
        public static void SetToken(String token)
        {
            m_Token = token;
        }
        /// <summary>
        /// A new handler is built for each request and captures the token as it is at that moment.
        /// </summary>
        protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            return new CustomResourceRequestHandler(m_Token);
        }
        protected override bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            var transitionType = request.TransitionType;

            // Returning false lets every navigation and redirect proceed.
            return false;
        }

        protected override bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, String originUrl, Boolean isProxy, String host, Int32 port, String realm, String scheme, IAuthCallback callback)
        {
            // With no callback, no prompt is shown and true is still returned.
            if (callback != null)
            {
                String username = "";
                String password = "";

                bool bCancelled = false;
                // A stored entry is removed as it is used. With the same host and realm, the
                // sequence is prompt, then stored entry, then prompt again.
                if (GetCredential(host, realm, out username, out password))
                {
                    m_AllCredentials.Remove(FindCredential(host, realm));
                }
                else
                {
                    // The dialog must run on the UI thread. Invoke blocks this thread until the
                    // dialog closes, so the username and password written inside the lambda are
                    // set by the time it returns.
                    MainWindow.m_MainWindow.Dispatcher.Invoke(() =>
                    {
                        EnterLogin loginDlg = new EnterLogin(null);
                        // If the localized title resource is missing, the title falls back to
                        // "Login:".
                        string dlg_login_title = Application.Current.TryFindResource("Dialog_Login_Title") as string ?? "Login:";
                        loginDlg.Title = dlg_login_title + host;
                        loginDlg.Owner = MainWindow.m_MainWindow;
                        loginDlg.Activate();

                        bool? bResult = loginDlg.ShowDialog();
                        // A dialog result of false or null counts as cancelled.
                        if (bResult != true)
                        {
                            bCancelled = true;
                            return;
                        }

                        username = loginDlg.user_login.Text;
                        password = loginDlg.user_pw.Password;
                    });

                    if (bCancelled)
                    {
                        // Returning false cancels the authentication request, and nothing is
                        // stored.
                        return false;
                    }

                    SetCredential(host, realm, username, password);
                }

                // The credentials go to CEF through the callback. Returning true tells CEF the
                // request is being handled.
                callback.Continue(username, password);
            }

            return true;
        }

        /// <summary>
        /// When no entry matches, both outputs are empty strings and the method returns false.
        /// </summary>
        private Boolean GetCredential(String host, String realm, out String m_username, out String m_password)
        {
            CCredential cred = FindCredential(host, realm);
            if(cred == null)
            {
                m_username = "";
                m_password = "";
                return false;
            }

            m_password = cred.password;
            m_username = cred.username;
            return true;
        }
        private CCredential CreateCredental(String host, String realm, String username, String password)
        {
            CCredential cred = new CCredential();
            cred.host = host;
            cred.realm = realm;
            cred.username = username;
            cred.password = password;
            m_AllCredentials.Add(cred);
            return cred;
        }
        /// <summary>
        /// Updates an existing entry in place, so the list holds at most one entry per host and
        /// realm pair.
        /// </summary>
        private void SetCredential(String host, String realm, String username, String password)
        {
            CCredential cred = FindCredential(host, realm);
            if(cred != null)
            {
                cred.password = password;
                cred.username = username;
                return;
            }

            CreateCredental(host, realm, username, password);
        }
        /// <summary>
        /// Linear scan with an exact, case-sensitive comparison of both host and realm. The first
        /// match wins.
        /// </summary>
        private CCredential FindCredential(String host, String realm)
        {
            foreach (CCredential cred in m_AllCredentials)
            {
                if(host == cred.host && realm == cred.realm)
                {
                    return cred;
                }
            }

            return null;
        }
    }
}
