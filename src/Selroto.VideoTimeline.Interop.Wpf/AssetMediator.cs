/*
 * Moves Atom XML between this client and HTTP endpoints. It reads one Atom entry by GET and wraps
 * it as an AssetItem, and it sends a timeline XElement by POST or PUT with the media type
 * "application/atom+xml;type=feed". There are two upload paths. The observable path uses
 * WebRequest's Begin/End pattern: it opens the request stream, writes the XML into it, and then
 * waits for the response. The task path uses HttpClient and returns the parsed response body.
 * Fetching runs Fetch and then ParseAssetItemInWebResponse; cancelling a fetch aborts the
 * WebRequest, and the resulting WebException is rethrown as OperationCanceledException.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.ServiceModel.Syndication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Selroto.Web.OpenSearch;

namespace Selroto.VideoTimeline.Interop.Wpf
{
	class AssetMediator : IAssetMediator
	{
		public static AssetItem ParseAssetItem(XmlReader reader)
		{
			// SyndicationItem.Load reads a single item from the reader, so the reader must be on,
			// or just before, one entry element.
			return new AssetItem(SyndicationItem.Load(reader));
		}

		public IObservable<WebResponse> SavePlayableRelativeTimeline(Uri uri, XElement playableRelativeTimeline)
		{
			return UploadPlayableRelativeTimeline(uri, playableRelativeTimeline, "PUT");
		}

		public IObservable<WebResponse> PostPlayableRelativeTimeline(Uri uri, XElement playableRelativeTimeline)
		{
			return UploadPlayableRelativeTimeline(uri, playableRelativeTimeline, "POST");
		}

		public async Task<XElement> PostPlayableRelativeTimelineAsync(Uri uri, XElement playableRelativeTimeline, CancellationToken cancel)
		{
			return await UploadPlayableRelativeTimelineAsync(uri, playableRelativeTimeline, "POST", cancel);
		}

		public async Task<XElement> SavePlayableRelativeTimelineAsync(Uri uri, XElement playableRelativeTimeline, CancellationToken cancel)
		{
			return await UploadPlayableRelativeTimelineAsync(uri, playableRelativeTimeline, "PUT", cancel);
		}

		public async Task<AssetItem> FetchAssetEntryAsync(Uri uri)
		{
			return await FetchAssetEntryAsync(uri, CancellationToken.None).ConfigureAwait(false);
		}

		public async Task<AssetItem> FetchAssetEntryAsync(Uri uri, CancellationToken cancellationToken)
		{
			if (uri == null)
			{
				throw new ArgumentNullException("uri");
			}
			try
			{
				// If the token is cancelled, the request is aborted through the registration in
				// Fetch, and the abort surfaces below as a WebException.
				var response = await Fetch(uri, cancellationToken).ConfigureAwait(false);

				return await ParseAssetItemInWebResponse(response, cancellationToken).ConfigureAwait(false);
			}
			catch (WebException ex)
			{
				// The abort is mapped to OperationCanceledException so callers handle cancellation
				// as they would for any task; every other status is rethrown with its original
				// stack.
				if (ex.Status == WebExceptionStatus.RequestCanceled)
				{
					throw new OperationCanceledException();
				}

				throw;
			}
		}

		static async Task<AssetItem> ParseAssetItemInWebResponse(WebResponse response, CancellationToken cancellationToken)
		{
			// Parsing the body runs on the thread pool so the caller's thread does not block on
			// network reads. The token is only checked before the work starts, not while it runs.
			return await Task.Run(() =>
			{
				using (var responseStream = response.GetResponseStream())
				{
					var settings = new XmlReaderSettings
					{
						IgnoreWhitespace = true,
						IgnoreComments = true
					};
					using (var xmlReader = XmlReader.Create(responseStream, settings))
					{
						return ParseAssetItem(xmlReader);
					}
				}
			}, cancellationToken).ConfigureAwait(false);
		}

		static void StreamTimelineToRequest(Stream stream, XElement playableRelativeTimeline)
		{
			// UTF8Encoding(false) writes no byte order mark. CloseOutput makes disposing the
			// writer also close the request stream, which ends the request body before the
			// response is requested.
			var writerSettings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = true };
			using (var writer = XmlWriter.Create(stream, writerSettings))
			{
				playableRelativeTimeline.Save(writer);
			}
		}

		static Task<WebResponse> Fetch(Uri uri, CancellationToken cancellationToken)
		{
			var webRequest = WebRequest.Create(uri);
			webRequest.Method = "GET";
			// If the token is already cancelled, the callback runs at once and the request is
			// aborted before it is sent.
			cancellationToken.Register(() => webRequest.Abort());
			// FromAsync turns the Begin/End pair into a task that completes with the response or
			// faults with the WebException.
			return Task<WebResponse>.Factory.FromAsync(webRequest.BeginGetResponse, webRequest.EndGetResponse, null);
		}

		static async Task<XElement> UploadPlayableRelativeTimelineAsync(Uri uri, XElement playableRelativeTimeline, string method, CancellationToken cancel)
		{
			using (var httpClient = new HttpClient())
			{
				// XElement.ToString() gives indented XML without a declaration. Setting
				// ContentType replaces StringContent's default text/plain type.
				var content = new StringContent(playableRelativeTimeline.ToString()) { Headers = { ContentType= System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/atom+xml;type=feed") } };
				HttpResponseMessage response;
				switch (method)
				{
					case "POST":
						response = await httpClient.PostAsync(uri, content, cancel);
						break;

					case "PUT":
						response = await httpClient.PutAsync(uri, content, cancel);
						break;

					default:
						// An unknown method is rejected before any request is sent.
						throw new ArgumentException("Parameter method must be POST or PUT", method);
				}
				// A cancellation that arrives after the response is received still throws rather
				// than returning a result.
				cancel.ThrowIfCancellationRequested();
				// A non-success status throws HttpRequestException, so only success bodies are
				// parsed.
				response.EnsureSuccessStatusCode();
				var responseStream = await response.Content.ReadAsStreamAsync();
				// The body must be a well-formed XML document. It is read inside the using block,
				// before the client is disposed.
				return XElement.Load(responseStream);
			}
		}

		IObservable<WebResponse> UploadPlayableRelativeTimeline(Uri uri, XElement playableRelativeTimeline, string method)
		{
			var webRequest = WebRequest.Create(uri);
			webRequest.Method = method;
			webRequest.ContentType = "application/atom+xml;type=feed";
			// Calling the function returned by FromAsyncPattern starts BeginGetRequestStream
			// immediately. On subscription, Do writes and closes the stream, then SelectMany
			// requests the response, and the result selector discards the stream so only the
			// response is emitted.
			return Observable.FromAsyncPattern<Stream>(webRequest.BeginGetRequestStream, webRequest.EndGetRequestStream)()
				.Do(stream => StreamTimelineToRequest(stream, playableRelativeTimeline))
				.SelectMany(reqStream => Observable
					.FromAsyncPattern<WebResponse>(webRequest.BeginGetResponse, webRequest.EndGetResponse)(), (reqStream, response) => response);
		}
	}
}
