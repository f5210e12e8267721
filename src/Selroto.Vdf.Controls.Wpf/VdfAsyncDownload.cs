using System;
using System.Net;
using System.Reactive.Linq;
using System.Xml;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;

namespace Selroto.Vdf.Controls.Wpf
{
    /// <summary>
    /// Fetches payloads and models over the web requests of a caller-given factory; each download
    /// starts when the returned observable is subscribed to and delivers one value.
    /// </summary>
    public class VdfAsyncDownload : IVdfAsyncDownload
    {
        private readonly Func<Uri, WebRequest> createWebRequest;

        /// <summary>
        /// Initializes a new instance that creates every request through <paramref name="createWebRequest"/>.
        /// </summary>
        public VdfAsyncDownload(Func<Uri, WebRequest> createWebRequest)
        {
            if (createWebRequest == null)
                throw new ArgumentNullException("createWebRequest");
            this.createWebRequest = createWebRequest;
        }

        /// <summary>
        /// Downloads the payload, then the model its <c>model</c> attribute names, and binds the
        /// payload to it.
        /// </summary>
        public IObservable<Payload> DownloadPayloadAndModelAsync(Uri payloadUri)
        {
            return Download(payloadUri, VdfSerializer.ReadPayload)
                .SelectMany(payload => EnsurePayloadHasModelAsync(payload, payloadUri));
        }

        public IObservable<Model> DownloadModelAsync(Uri modelUri)
        {
            return Download(modelUri, VdfSerializer.ReadModel);
        }

        /// <summary>
        /// A bound payload, or one that names no model, is returned as it is. A relative model
        /// address is resolved against <paramref name="payloadUri"/>, else against the payload's
        /// base address.
        /// </summary>
        public IObservable<Payload> EnsurePayloadHasModelAsync(Payload payload, Uri payloadUri)
        {
            if (payload.IsBound || payload.ModelUri == null)
                return Observable.Return(payload);

            var modelUri = payload.ModelUri;
            var baseUri = payloadUri ?? payload.BaseUri;
            if (!modelUri.IsAbsoluteUri && baseUri != null)
                modelUri = new Uri(baseUri, modelUri);

            return DownloadModelAsync(modelUri).Select(model =>
                {
                    payload.Bind(model);
                    return payload;
                });
        }

        private IObservable<T> Download<T>(Uri uri, Func<XmlReader, T> read)
        {
            return Observable.FromAsync(async () =>
                {
                    var request = createWebRequest(uri);
                    using (var response = await request.GetResponseAsync())
                    using (var stream = response.GetResponseStream())
                    using (var reader = XmlReader.Create(stream, new XmlReaderSettings(), response.ResponseUri.AbsoluteUri))
                    {
                        return read(reader);
                    }
                });
        }
    }
}
