// Stand-in for CoreWCF.Http: SOAP 1.1 over HTTP as ASP.NET Core middleware. Requests (text or MTOM) are
// decoded with the WCF client package's encoders; replies go out as text/xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.Http;
using SSM = System.ServiceModel;

namespace CoreWCF.Configuration
{
    internal static class HttpTransport
    {
        private static readonly SSM.Channels.MessageEncoder s_Text = Encoder(new SSM.Channels.TextMessageEncodingBindingElement(SSM.Channels.MessageVersion.Soap11, Encoding.UTF8));
        private static readonly SSM.Channels.MessageEncoder s_Mtom = Encoder(new SSM.Channels.MtomMessageEncodingBindingElement(SSM.Channels.MessageVersion.Soap11, Encoding.UTF8));

        private static SSM.Channels.MessageEncoder Encoder(SSM.Channels.MessageEncodingBindingElement element)
        {
            XmlDictionaryReaderQuotas.Max.CopyTo(element is SSM.Channels.MtomMessageEncodingBindingElement mtom ? mtom.ReaderQuotas
                : ((SSM.Channels.TextMessageEncodingBindingElement)element).ReaderQuotas);
            return element.CreateMessageEncoderFactory().Encoder;
        }

        internal static async Task HandleAsync(List<ServiceEndpoint> endpoints, HttpContext context, Func<Task> next)
        {
            var endpoint = HttpMethods.IsPost(context.Request.Method) ? endpoints.FirstOrDefault(e => e.PathMatches(context.Request.Path.Value)) : null;
            if (endpoint == null)
            {
                await next();
                return;
            }
            // Read the whole body asynchronously first: the encoders read synchronously.
            string contentType = context.Request.ContentType ?? "text/xml";
            var encoder = contentType.StartsWith("multipart/related", StringComparison.OrdinalIgnoreCase) ? s_Mtom : s_Text;
            // Streamed transfer mode is buffered into a temporary file that is deleted on close,
            // so the service sees the message only after the whole body has arrived, unlike
            // CoreWCF, which reads a streamed request as it arrives.
            Stream body = ((BasicHttpBinding)endpoint.Binding).TransferMode == TransferMode.Buffered
                ? new MemoryStream()
                : new FileStream(Path.GetTempFileName(), FileMode.Open, FileAccess.ReadWrite, FileShare.None, 81920, FileOptions.DeleteOnClose);
            await using (body)
            {
                await context.Request.Body.CopyToAsync(body, context.RequestAborted);
                body.Position = 0;
                // No size limit applies here, and the reader quotas are raised to Max, unlike
                // CoreWCF, which rejects a request over the binding's MaxReceivedMessageSize or
                // reader quotas.
                var request = encoder.ReadMessage(body, int.MaxValue, contentType);
                string action = context.Request.Headers["SOAPAction"].ToString().Trim('"');
                // Over HTTP every call has its own instance, PerSession included.
                var reply = await endpoint.DispatchAsync(request, action, () => endpoint.CreateInstance(context.RequestServices));
                if (reply == null)
                {
                    context.Response.StatusCode = StatusCodes.Status202Accepted;
                    return;
                }
                reply.Headers.Action = null;   // SOAP 1.1 without addressing carries no Action header
                var output = new MemoryStream();
                s_Text.WriteMessage(reply, output);
                context.Response.StatusCode = reply.IsFault ? StatusCodes.Status500InternalServerError : StatusCodes.Status200OK;
                context.Response.ContentType = s_Text.ContentType;
                context.Response.ContentLength = output.Length;
                output.Position = 0;
                await output.CopyToAsync(context.Response.Body);
            }
        }
    }
}
