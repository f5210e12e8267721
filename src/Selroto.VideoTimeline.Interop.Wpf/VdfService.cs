/*
 * Fetches payload and model documents from the data server with one shared HttpClient and turns
 * their text into objects with VdfSerializer. Both public methods go through GetAsync, which turns
 * transport failures and error status codes into VdfServiceException. The two methods differ only
 * in the status used for a 404 and the serializer method called on the text. GetAsync returns the
 * whole body as a string, which is then parsed from memory.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Selroto.Vdf;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;
using Selroto.VideoTimeline.Controls.Wpf;

namespace Selroto.VideoTimeline.Interop.Wpf
{
	/// <summary>
	/// Loads payloads and models from the data server over HTTP GET. A 404 is reported as the
	/// document not existing, a 410 as the payload no longer existing and a timeout as such;
	/// an empty answer gives null.
	/// </summary>
	class VdfService : IVdfService
	{
		/// <summary>
		/// Static and shared by every instance and call, so the 30-second timeout applies to each
		/// request. When the timeout expires, the call ends in TaskCanceledException while the
		/// caller's token stays uncanceled.
		/// </summary>
		static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		public async Task<Payload> GetPayloadAsync(Uri uri, CancellationToken cancellationToken)
		{
			var document = await GetAsync(uri, VdfServiceExceptionStatus.PayloadDoesNotExist, cancellationToken).ConfigureAwait(false);
			if (string.IsNullOrEmpty(document))
			{
				return null;
			}
			// The document's address is given to the reader as its base URI.
			using (var reader = XmlReader.Create(new StringReader(document), new XmlReaderSettings(), uri.AbsoluteUri))
			{
				return VdfSerializer.ReadPayload(reader);
			}
		}

		public async Task<Model> GetModelAsync(Uri uri, CancellationToken cancellationToken)
		{
			var document = await GetAsync(uri, VdfServiceExceptionStatus.ModelDoesNotExist, cancellationToken).ConfigureAwait(false);
			if (string.IsNullOrEmpty(document))
			{
				return null;
			}
			using (var reader = XmlReader.Create(new StringReader(document), new XmlReaderSettings(), uri.AbsoluteUri))
			{
				return VdfSerializer.ReadModel(reader);
			}
		}

		static async Task<string> GetAsync(Uri uri, VdfServiceExceptionStatus notFoundStatus, CancellationToken cancellationToken)
		{
			if (uri == null)
			{
				throw new ArgumentNullException("uri");
			}

			HttpResponseMessage response;
			try
			{
				response = await Client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
			}
			catch (TaskCanceledException ex)
			{
				// The original cancellation passes through only when the caller's token was
				// canceled; otherwise the cancellation came from the client's timeout.
				if (cancellationToken.IsCancellationRequested)
				{
					throw;
				}
				throw new VdfServiceException(VdfServiceExceptionStatus.PayloadLoadingTimeout,
					string.Format("Loading {0} timed out.", uri), ex);
			}
			catch (HttpRequestException ex)
			{
				throw new VdfServiceException(VdfServiceExceptionStatus.Others,
					string.Format("Loading {0} failed: {1}", uri, ex.Message), ex);
			}

			using (response)
			{
				// 404 and 410 are checked before IsSuccessStatusCode, which would otherwise file
				// both under Others.
				if (response.StatusCode == HttpStatusCode.NotFound)
				{
					throw new VdfServiceException(notFoundStatus, string.Format("{0} does not exist.", uri));
				}
				if (response.StatusCode == HttpStatusCode.Gone)
				{
					throw new VdfServiceException(VdfServiceExceptionStatus.PayloadNoLongerExist, string.Format("{0} no longer exists.", uri));
				}
				if (!response.IsSuccessStatusCode)
				{
					throw new VdfServiceException(VdfServiceExceptionStatus.Others,
						string.Format("Loading {0} failed: {1} {2}", uri, (int)response.StatusCode, response.ReasonPhrase));
				}
				return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			}
		}
	}
}
