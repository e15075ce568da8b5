using System;
using System.ServiceModel;
using System.Xml;

namespace ZalnoNia
{
	/// <summary>
	/// Client bindings for the server's four HTTP endpoints (Host Program.cs): the catalog, user auth
	/// and user management endpoints share one buffered MTOM binding, the upload endpoint streams.
	/// </summary>
	public static class ServiceBindings
	{
		/// <summary>
		/// Buffered MTOM with the server's one-minute timeouts and size limits, so whole catalog
		/// replies with preview images fit in one message.
		/// </summary>
		public static BasicHttpBinding CreateBasicHttpBinding()
		{
			return new BasicHttpBinding
			{
				OpenTimeout = TimeSpan.FromMinutes(1),
				SendTimeout = TimeSpan.FromMinutes(1),
				CloseTimeout = TimeSpan.FromMinutes(1),
				ReceiveTimeout = TimeSpan.FromMinutes(1),
				MaxBufferSize = int.MaxValue,
				MaxReceivedMessageSize = int.MaxValue,
				ReaderQuotas = XmlDictionaryReaderQuotas.Max,
				MessageEncoding = WSMessageEncoding.Mtom
			};
		}

		/// <summary>
		/// Streamed MTOM for file uploads: the request body is sent as it is read from disk.
		/// </summary>
		public static BasicHttpBinding CreateUploadHttpBinding()
		{
			return new BasicHttpBinding
			{
				TransferMode = TransferMode.Streamed,
				MessageEncoding = WSMessageEncoding.Mtom,
				MaxBufferSize = 65536,
				MaxReceivedMessageSize = long.MaxValue
			};
		}
	}
}
