using System;
using System.IO;
using Selroto.Vdf;
using Selroto.Web.OpenSearch;

namespace Selroto.Web.SyndicationService
{
    public interface IAssetSyndicationServiceAsync
    {
        IObservable<AssetItem> GetAssetItem(Uri assetUri);
        IObservable<AssetItem> PostImage(Stream image, Uri uri);
        IObservable<AssetItem> PostImage(Stream image, Uri uri, string slugHeaderValue);
        IObservable<Unit> PutPayload(Payload payload, Uri uri);
        IObservable<Payload> GetPayload(Uri uri);
    }
}
