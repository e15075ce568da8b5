/*
 * A WCF dispatch inspector that adds a fixed set of HTTP headers to every reply the service sends
 * and leaves requests unchanged.
 */
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel;

namespace ZalnoNia
{
    // Custom message inspector to add headers to responses
    public class CustomHeaderMessageInspector : IDispatchMessageInspector
    {
        private Dictionary<string, string> requiredHeaders;

        public CustomHeaderMessageInspector(Dictionary<string, string> headers)
        {
            // A null dictionary becomes empty, so BeforeSendReply then adds nothing.
            this.requiredHeaders = headers ?? new Dictionary<string, string>();
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // No correlation state is needed, since BeforeSendReply does not read it.
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            // Add headers through the HTTP response property, creating it when absent
            var httpResponse = reply.Properties["httpResponse"] as HttpResponseMessageProperty;
            if (httpResponse == null)
            {
                // A reply without an HTTP response property gets a new one, so the headers still
                // reach the client.
                httpResponse = new HttpResponseMessageProperty();
                reply.Properties["httpResponse"] = httpResponse;
            }
            foreach (var header in requiredHeaders)
            {
                httpResponse.Headers.Add(header.Key, header.Value);
            }
        }
    }
}
