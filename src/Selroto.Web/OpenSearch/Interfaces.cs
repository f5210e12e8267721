/*
 * Declares the contracts for asset search: a resolver from XML prefixes to namespaces, a provider
 * that runs searches and exposes paging URIs and tags, and the URL parameter extensions a provider
 * supports.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace Selroto.Web.OpenSearch
{
    public interface IPrefixToNamespaceResolver
    {
        // Request the namespace for a given prefix.
        XNamespace Resolve(string prefix);
    }

    public interface IAssetSearchProvider
    {
        /// <summary>
        /// Each extension names a search URL parameter, gives its namespace, and says whether it
        /// may be left out.
        /// </summary>
        ReadOnlyCollection<IAssetSearchUrlParamExtension> UrlParamExtensions { get; }
        ReadOnlyCollection<AssetTag> Tags { get; }
        Uri First { get; }
        Uri Previous { get; }
        Uri Next { get; }
        Uri Last { get; }
        Task<OpenSearchResult> Search(SearchParam searchParam, CancellationToken cancellationToken);
        Task<OpenSearchResult> Search(Uri uri, CancellationToken cancellationToken);
        bool IsMediaTypesSupported(IEnumerable<string> mediaTypes);
        void Cleanup();
    }

    public interface IAssetSearchUrlParamExtension
    {
        string Name { get; }
        string Namespace { get; }
        bool Optional { get; }
    }
}
