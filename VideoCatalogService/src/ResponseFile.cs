using System;
using System.IO;
using CoreWCF.Channels;
using CoreWCF;

namespace VideoCatalogService
{
    /// <summary>
    /// With a Stream as the body, every other member has to travel as a header.
    /// </summary>
    [MessageContract]
    public class ResponseFile : IDisposable
    {
        [MessageHeader]
        public Int64 byteStart = 0;     // This is used to tell client from where to start upload. This will be part of SOAP header.
        [MessageHeader]
        public string FileName;                 // This will be part of SOAP Header and is going to be filled by client.
        [MessageHeader]
        public Int64 UploadID;         // This will be part of SOAP header and informs the service that incoming request belongs to particular upload.
        [MessageHeader]
        public Int64 Length;
        [MessageBodyMember]
        public Stream FileByteStream;  // Actual physical file.

        /// <summary>
        /// Closes the file stream; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (FileByteStream != null)
            {
                FileByteStream.Close();
                FileByteStream = null;
            }
        }
    }
}
