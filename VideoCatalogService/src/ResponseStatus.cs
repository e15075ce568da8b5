/*
 * Message contract carrying only an upload ID, with no body member.
 */
using CoreWCF;
using CoreWCF.Channels;
using System;

namespace VideoCatalogService
{
    [MessageContract]
    public class ResponseStatus
    {
        /// <summary>
        /// Sent as a SOAP header, not in the message body.
        /// </summary>
        [MessageHeader]
        public Int64 UploadID;
    }
}
