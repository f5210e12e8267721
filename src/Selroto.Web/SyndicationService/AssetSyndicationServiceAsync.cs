/*
 * Asset access over HTTP. Items are fetched through the injected syndication service, images are
 * uploaded by POST, payloads are uploaded by PUT and downloaded by GET, and each result comes back
 * as an observable. Image uploads hand CopyStream and ParseResponse to
 * WebRequestUtils.UploadItemAsync, which writes the request body and turns the reply into an
 * AssetItem. Payloads cross the wire as XML through VdfSerializer in both directions.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using System.ServiceModel.Syndication;
using System.Xml;
using Selroto.Vdf;
using Selroto.Vdf.Serializing;
using Selroto.Web.OpenSearch;
using Selroto.Web.Utilities;

namespace Selroto.Web.SyndicationService
{
    public class AssetSyndicationServiceAsync : IAssetSyndicationServiceAsync 
    {
        private readonly ISyndicationServiceAsync syndicationServiceAsync;

        public AssetSyndicationServiceAsync(ISyndicationServiceAsync service)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }
            syndicationServiceAsync = service;
        }

        public IObservable<AssetItem> GetAssetItem(Uri assetUri)
        {
            return syndicationServiceAsync.GetItem(assetUri).Select(item => new AssetItem(item));
        }

        public IObservable<AssetItem> PostImage(Stream image, Uri uri)
        {
            // An empty slug means no Slug header is sent, because the overload below skips empty
            // values.
            return PostImage(image, uri, string.Empty);
        }

        public IObservable<AssetItem> PostImage(Stream image, Uri uri, string slugHeaderValue)
        {
            WebRequest webRequest = WebRequest.Create(uri);
            webRequest.Method = "POST";

            if (!string.IsNullOrEmpty(slugHeaderValue))
            {
                // The Slug header is added only for a non-empty value; null and empty both leave
                // it off.
                webRequest.Headers.Add("Slug", slugHeaderValue);
            }

            return WebRequestUtils.UploadItemAsync(webRequest, stream => CopyStream(image, stream), ParseResponse);
        }

        public IObservable<Unit> PutPayload(Payload payload, Uri uri)
        {
            WebRequest webRequest = WebRequest.Create(uri);
            webRequest.Method = "PUT";
            // The response body is ignored, and success is signalled by a single default Unit.
            return WebRequestUtils.UploadItemAsync(webRequest, stream => WritePayloadToStream(stream, payload), _ => default(Unit));
        }

        public IObservable<Payload> GetPayload(Uri uri)
        {
            WebRequest webRequest = WebRequest.Create(uri);
            // A response that is not an HttpWebResponse makes Cast raise an error in the
            // observable instead of reaching ParsePayload.
            return Observable.FromAsyncPattern<WebResponse>(webRequest.BeginGetResponse, webRequest.EndGetResponse)()
                .Cast<HttpWebResponse>()
                .Select(ParsePayload);
        }

        private static Payload ParsePayload(HttpWebResponse response)
        {
            // The response, its stream and the reader are all disposed once the payload is read,
            // including when VdfSerializer throws.
            using (response)
            using (var stream = response.GetResponseStream())
            using (var reader = XmlReader.Create(stream))
            {
                return VdfSerializer.ReadPayload(reader);
            }
        }

        private static void WritePayloadToStream(Stream stream, Payload payload)
        {
            using (XmlWriter writer = XmlWriter.Create(stream))
            {
                VdfSerializer.WritePayload(payload, writer);
                writer.Close();
            }
        }

        private static void CopyStream(Stream input, Stream output)
        {
            input.CopyTo(output);
            // The input is rewound after copying so the caller can read the same image stream
            // again. A stream that cannot seek is left where it is.
            if (input.CanSeek)
            {
                input.Position = 0;
            }
            // The output is closed here once the image is written, but the input stream stays open
            // for the caller.
            output.Close();
        }

        private AssetItem ParseResponse(WebResponse response)
        {

            using (var stream = response.GetResponseStream())
            using (var body = new MemoryStream())
            {
                // The stream is never null, so the body is read to tell an empty one.
                stream.CopyTo(body);
                // A reply body is parsed directly as an entry. An empty body falls back to
                // fetching the item from the Location header.
                if (body.Length > 0)
                {
                    body.Position = 0;
                    return new AssetItem(SyndicationItem.Load(XmlReader.Create(body)));
                }
            }
            var url = response.Headers[HttpResponseHeader.Location];
            // Single blocks until GetAssetItem yields, and it throws if no item or more than one
            // arrives. A missing Location header makes new Uri throw.
            return GetAssetItem(new Uri(url)).Single();
        }
    }
}
