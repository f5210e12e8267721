/*
 * Declares the network operations the editor module needs: sending timeline XML to a URI by save
 * or by post, either as an observable of the raw web response or as a cancellable task that yields
 * XML, and fetching an asset entry with or without cancellation.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Selroto.Web.OpenSearch;

namespace Selroto.VideoTimeline.Interop.Wpf
{
    public interface IAssetMediator
    {
        IObservable<WebResponse> SavePlayableRelativeTimeline(Uri uri, XElement playableRelativeTimeline);
        IObservable<WebResponse> PostPlayableRelativeTimeline(Uri uri, XElement playableRelativeTimeline);
        
        Task<XElement> PostPlayableRelativeTimelineAsync(Uri uri, XElement playableRelativeTimeline, CancellationToken cancel);
        Task<XElement> SavePlayableRelativeTimelineAsync(Uri uri, XElement playableRelativeTimeline, CancellationToken cancel);
        
        Task<AssetItem> FetchAssetEntryAsync(Uri uri);
        Task<AssetItem> FetchAssetEntryAsync(Uri uri, CancellationToken cancellationToken);
    }
}
