/*
 * Turns a feed, or a ready list, into a result whose set is a list of AssetItem objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Syndication;

namespace Selroto.Web.OpenSearch
{
    public class AssetSearchResult : OpenSearchResult
    {
        public AssetSearchResult(SyndicationFeed feed) : base(feed)
        {
            SetResult(feed);
        }

        public AssetSearchResult(IEnumerable<AssetItem> results)
        {
            ResultSet = results;
        }

        private void SetResult(SyndicationFeed feed)
        {
            // Items are converted in parallel, but AsOrdered keeps feed order; any constructor
            // exception comes out wrapped in an AggregateException.
            ResultSet = feed.Items.AsParallel().AsOrdered().Select(item => new AssetItem(item)).ToList();
        }
    }
}
