/*
 * Runs one asset search across several providers. Providers are added directly, from search
 * documents, or by downloading a document from a uri; a download also merges its media types and
 * tags into the shared observable collections. Search queries each provider that supports all
 * requested URL extension parameters, gathers their asset items into one list and keeps it so Get
 * can page through it. A new search cancels the token given to the previous one. Get returns null
 * until Search has run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using Selroto.Web.OpenSearch;

namespace Selroto.Web.SyndicationService
{
    public class MultiHostAssetSearcher
    {
        /// <summary>
        /// Combined results of the last search, replayed by Get. It stays null until Search runs.
        /// </summary>
        private IObservable<AssetItem> searchResultObservable;
        /// <summary>
        /// Replaced on each search after the previous one is cancelled.
        /// </summary>
        private CancellationTokenSource tokenSource;

        public MultiHostAssetSearcher()
        {
            this.AssetSearchProviders = new List<IAssetSearchProvider>();
            tokenSource = new CancellationTokenSource();
            Tags = new ObservableCollection<AssetTag>();
            MediaTypes = new ObservableCollection<string>();
        }

        public MultiHostAssetSearcher(params Uri[] searchDocuments)
            : this()
        {
            foreach (var document in searchDocuments)
            {
                AssetSearchProviders.Add(new AssetSearchProvider(document));
            }
        }

        public ObservableCollection<AssetTag> Tags { get; private set; }

        public ObservableCollection<string> MediaTypes { get; private set; }

        public IList<IAssetSearchProvider> AssetSearchProviders { get; set; }

        public IEnumerable<IAssetSearchUrlParamExtension> UrlParmaExtensions
        {
            // Union of every provider's extensions, with duplicates removed by their equality.
            get { return AssetSearchProviders.SelectMany(p => p.UrlParamExtensions).Distinct(); }
        }

        public IObservable<Unit> AddProvider(Uri providerUri)
        {
            return AddProvider(providerUri, string.Empty, string.Empty);
        }

        public IObservable<Unit> AddProvider(Uri providerUri, string username, string password)
        {
            var webRequest = WebRequest.Create(providerUri) as HttpWebRequest;

            var responseAsync = Observable.FromAsyncPattern<WebResponse>(webRequest.BeginGetResponse, webRequest.EndGetResponse)();
            // The provider is registered on the dispatcher because the download updates the
            // observable collections. Errors are swallowed on this subscription and reach the
            // caller only through the returned observable. That observable signals when the
            // response arrives, which can be before the provider has been added.
            responseAsync.ObserveOnDispatcher().Subscribe(response => ProviderDownloaded(response, username, password), ex => { });
            return responseAsync.Select(_ => default(Unit));
        }


        public void AddProvider(AssetSearchDocument searchDocument)
        {
            AddProvider(searchDocument, string.Empty, string.Empty);
        }

        public void AddProvider(AssetSearchDocument searchDocument, string username, string password)
        {
            AssetSearchProviders.Add(new AssetSearchProvider(searchDocument, username, password));
        }

        public void AddProvider(IAssetSearchProvider assetSearchProvider)
        {
            AssetSearchProviders.Add(assetSearchProvider);
        }

        public IObservable<AssetItem> Search(SearchParam searchParam, int count)
        {
            // Cancelling the old token lets provider searches still running from an earlier call
            // stop.
            tokenSource.Cancel();
            tokenSource = new CancellationTokenSource();
            var items = new List<AssetItem>();
            foreach (var provider in AssetSearchProviders)
            {
                // A provider is queried when no extension params are requested, or when it
                // declares every requested one, matched by namespace and name. For example, a
                // request for a and b skips a provider that offers only a.
                if (searchParam.UrlExtensionParams.IsEmpty() || searchParam.UrlExtensionParams.Keys
                    .All(e => provider.UrlParamExtensions.Any(s => s.Namespace.Equals(e.Namespace) && s.Name.Equals(e.Name))))
                {
                    var result = provider.Search(searchParam, tokenSource.Token);

                    // Providers return plain OpenSearchResults; their asset entries are kept. A
                    // provider without the requested media type returns a result with no set.
                    if (result.Result.ResultSet != null)
                    {
                        items.AddRange(result.Result.ResultSet.OfType<AssetItem>());
                    }
                }

            }

            // Results keep the order of the providers and are capped at count in total, not per
            // provider. Get pages through the whole list.
            searchResultObservable = items.ToObservable();
            return searchResultObservable.Take(count);
        }

        public IObservable<AssetItem> Get(int start, int count)
        {
            if (searchResultObservable == null)
            {
                // With no search yet there is nothing to page, so null is returned rather than an
                // empty observable.
                return null;
            }
            // Example: start 10 and count 5 yield items 10 through 14 of the combined list.
            return searchResultObservable.Skip(start).Take(count);
        }

        private void ProviderDownloaded(WebResponse response, string username, string password)
        {
            var httpResponse = response as HttpWebResponse;
            if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.OK)
            {
                // Media types from the document are appended only when they are not already
                // listed, so MediaTypes holds no duplicates across providers.
                var searchDoc = new AssetSearchDocument(System.Xml.Linq.XDocument.Load(response.GetResponseStream()));
                foreach (var mediaType in searchDoc.Media.Except(MediaTypes))
                {
                    MediaTypes.Add(mediaType);
                }
                var provider = new AssetSearchProvider(searchDoc, username, password);
                AssetSearchProviders.Add(provider);
                // Tags are merged the same way, using AssetTag equality.
                foreach (var tag in provider.Tags.Except(Tags))
                {
                    Tags.Add(tag);
                }
            }
            // The response is closed after a non-OK status as well, where nothing is added.
            response.Close();
        }
    }
}
