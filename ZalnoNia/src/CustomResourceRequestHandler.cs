/*
 * When a token is supplied, adds an "Authorization: Bearer" header with that token to each
 * resource request passing through, then always lets loading continue.
 */
using CefSharp;
using CefSharp.Handler;
using CefSharp.ResponseFilter;
using System;

namespace ZalnoNia
{
    public class CustomResourceRequestHandler : ResourceRequestHandler
    {
        String m_Token;
        public CustomResourceRequestHandler(String token)
        {
            m_Token = token;
        }
        protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            if (m_Token != null)
            {
                var headers = request.Headers;
                // Setting the entry overwrites any Authorization value already present. The
                // changed collection is then written back to the request.
                headers["Authorization"] = "Bearer " + m_Token;
                request.Headers = headers;
            }
            return CefReturnValue.Continue;
        }
    }
}
