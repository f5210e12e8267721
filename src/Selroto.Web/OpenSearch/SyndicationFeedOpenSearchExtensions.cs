/*
 * Writes the totalResults, startIndex and itemsPerPage of an OpenSearchResult onto a feed as
 * OpenSearch 1.1 elements, the counterpart of what the OpenSearchResult constructor reads. Paging
 * links are not written, and a second call adds duplicates, which Single in that constructor
 * rejects.
 */
using System.ServiceModel.Syndication;

namespace Selroto.Web.OpenSearch
{
    public static class SyndicationFeedOpenSearchExtensions
    {
        public static void AddOpenSearchResponse(this SyndicationFeed feed, OpenSearchResult openSearchResult)
        {
            feed.ElementExtensions.Add(AssetSearchConstants.TotalResultString,
                "http://a9.com/-/spec/opensearch/1.1/", openSearchResult.TotalResults);
            feed.ElementExtensions.Add(AssetSearchConstants.StartIndexString,
                "http://a9.com/-/spec/opensearch/1.1/", openSearchResult.StartIndex);
            feed.ElementExtensions.Add(AssetSearchConstants.ItemsPerPageString,
                "http://a9.com/-/spec/opensearch/1.1/", openSearchResult.ItemsPerPage);
        }
    }
}
