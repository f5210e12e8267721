/*
 * A result whose items are all PersonItem. The base constructor first parses the feed by category,
 * then ResultSet is replaced with a lazy sequence that builds new PersonItems on each enumeration.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Syndication;

namespace Selroto.Web.OpenSearch
{
    public class PersonSearchResult : OpenSearchResult
    {
        public PersonSearchResult(SyndicationFeed feed)
            : base(feed)
        {
            ResultSet = feed.Items.Select(item => new PersonItem(item));
        }

        public PersonSearchResult(IEnumerable<PersonItem> results)
        {
            ResultSet = results;
        }
    }
}
