using System;
using System.IO;
using System.Reactive;
using System.ServiceModel.Syndication;
using Selroto.Vdf;
using Selroto.Web.OpenSearch;

namespace Selroto.Web.SyndicationService
{
    /// <summary>
    /// Atom client operations for assets: reading entries, uploading images, and storing or loading
    /// payloads.
    /// </summary>
    public interface IAssetSyndicationServiceAsync
    {
        /// <summary>
        /// Gets the <see cref="AssetItem" /> for the assetUri
        /// </summary>
        /// <param name="assetUri">Asset uri</param>
        /// <returns>A <see cref="AssetItem" /> item that represents the asset</returns>
        IObservable<AssetItem> GetAssetItem(Uri assetUri);

        /// <summary>
        /// Posts an image to the server
        /// </summary>
        /// <param name="image"><see cref="Stream" /> for the image</param>
        /// <param name="uri">The url for the request</param>
        /// <returns>A <see cref="AssetItem" /> item that represents the image that was created.</returns>
        IObservable<AssetItem> PostImage(Stream image, Uri uri);

        /// <summary>
        /// Posts an image to the server
        /// </summary>
        /// <param name="image"><see cref="Stream" /> for the image</param>
        /// <param name="uri">The url for the request</param>
        /// <param name="slugHeaderValue">The slug header value - if not set a default value will be used</param>
        /// <returns>A <see cref="AssetItem" /> item that represents the image that was created.</returns>
        IObservable<AssetItem> PostImage(Stream image, Uri uri, string slugHeaderValue);

        /// <summary>
        /// Puts a <see cref="Payload"/>
        /// </summary>
        /// <param name="payload">The <see cref="Payload"/> to be put</param>
        /// <param name="uri">The url for the request</param>
        /// <returns>A unit result of the action</returns>
        IObservable<Unit> PutPayload(Payload payload, Uri uri);

        /// <summary>
        /// Gets the payload for the asset identified by <paramref name="uri"/>
        /// </summary>
        /// <param name="uri">Uri that identifies the payload</param>
        /// <returns>An observable containing <see cref="Payload"/></returns>
        IObservable<Payload> GetPayload(Uri uri);
    }
}
