/*
 * Declares the read-only COM view of one search result: identity, title and description, media
 * type and duration, and the URIs for media, asset, preview, crop ingest, transfer and each
 * invoker. It also exposes the linked person, keywords, categories, publish and update times,
 * media info, content type and the raw asset XML.
 */
using System;
using System.Runtime.InteropServices;

namespace Selroto.Web.Interop
{
    [Guid("0AF8B6CF-331F-4FD3-B390-5C3534A86C1E")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAssetSearchItem
    {
        string ID { get; }
        string Title { get; }
        string Description { get; }
        string MediaUri { get; }
        string MediaType { get; }
        string AssetUri { get; }
        string PreviewUri { get; }
        string CropIngestUri { get; }
        string TransferMediaUri { get; }
        IPerson LinkedPerson { get; }
        string EasycutInvokerUri { get; }
        string PrecutInvokerUri { get; }
        string MediaStudioInvokerUri { get; }
        string Duration { get; }
        IAssetKeywordList Keywords { get; }
        IAssetCategoryList Categories { get; }
        string AssetXml { get; }
        DateTime Published { get; }
        DateTime Updated { get; }
        IMediaInfo MediaInfo { get; }
        string LocalPreviewVizEngineSendValue { get; }
        string ContentType { get; }
    }
}
