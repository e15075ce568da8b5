// Stand-in for CefSharp's handler base classes (CefSharp.Handler): the client overrides the
// protected members below. Without Chromium they are never called.
namespace CefSharp.Handler
{
    /// <summary>
    /// Nothing calls these virtuals here, because IRequestHandler is empty; CefSharp's
    /// RequestHandler implements that interface by forwarding to them.
    /// </summary>
    public class RequestHandler : IRequestHandler
    {
        protected virtual IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request,
                                                                            bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            return null;
        }

        protected virtual bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            return false;
        }

        protected virtual bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port,
                                                  string realm, string scheme, IAuthCallback callback)
        {
            return false;
        }
    }

    public class ResourceRequestHandler : IResourceRequestHandler
    {
        protected virtual CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            return CefReturnValue.Continue;
        }
    }
}
