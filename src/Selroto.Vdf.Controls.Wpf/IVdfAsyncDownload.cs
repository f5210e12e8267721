/*
 * Asynchronous downloads of payloads and models, each returned as an observable that yields the
 * Payload or Model.
 */
using System;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf
{
    public interface IVdfAsyncDownload
    {
        IObservable<Payload> DownloadPayloadAndModelAsync(Uri payloadUri);
        IObservable<Model> DownloadModelAsync(Uri modelUri);
        IObservable<Payload> EnsurePayloadHasModelAsync(Payload payload, Uri payloadUri);
    }
}
