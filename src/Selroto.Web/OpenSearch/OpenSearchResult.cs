/*
 * Turns an OpenSearch result feed into typed items and paging data. The constructor maps each
 * entry to AssetItem, PersonItem or BaseItem by category name and reads totalResults, startIndex
 * and itemsPerPage from OpenSearch 1.1 element extensions. It also takes the first, previous, next
 * and last link URIs. The parameterless constructor leaves all of these at their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Syndication;
using Selroto.Data;
using Selroto.Utilities;
using Selroto.Web.Extensions;

namespace Selroto.Web.OpenSearch
{
    public class OpenSearchResult
    {
        public OpenSearchResult(SyndicationFeed resultFeed)
        {
            // Materialized once so the three integer lookups share one filtered list.
            var openSearchElements = resultFeed.ElementExtensions
                .Where(ext => ext.OuterNamespace == "http://a9.com/-/spec/opensearch/1.1/").ToList();

            SetResult(resultFeed);
            TotalResults = ParseElementIntegerExtension(openSearchElements,
                AssetSearchConstants.TotalResultString);
            StartIndex = ParseElementIntegerExtension(openSearchElements,
                AssetSearchConstants.StartIndexString);
            ItemsPerPage = ParseElementIntegerExtension(openSearchElements,
                AssetSearchConstants.ItemsPerPageString);

            First = ParseElementLinks(resultFeed.Links, "first");
            Previous = ParseElementLinks(resultFeed.Links, "previous");
            Next = ParseElementLinks(resultFeed.Links, "next");
            Last = ParseElementLinks(resultFeed.Links, "last");
        }

        public OpenSearchResult() { }

        public static OpenSearchResult ParseOpenSearchResponse(SyndicationFeed resultFeed)
        {
            return new OpenSearchResult(resultFeed);
        }

        private static int ParseElementIntegerExtension(IEnumerable<SyndicationElementExtension> opensearchelements,
            string name)
        {
            // A missing element gives 0; a duplicate makes Single throw, and content that is not
            // an integer fails in GetObject.
            if (!opensearchelements.Any(element => element.OuterName == name))
            {
                return 0;
            }
            return opensearchelements.Single(element => element.OuterName == name)
                .GetObject<int>();
        }

        private static BaseItem ParseItem(SyndicationItem item)
        {
            // Asset is tested first, so an entry with both categories becomes an AssetItem; only
            // the name is compared, whatever the scheme.
            if (item.Categories.Any(c => c.Name == "asset"))
            {
                return new AssetItem(item);
            }

            if (item.Categories.Any(c => c.Name == "person"))
            {
                return new PersonItem(item);
            }

            return new BaseItem(item);
        }

        private Uri ParseElementLinks(IEnumerable<SyndicationLink> links, string relationType)
        {
            // An absent relation gives null; two links with the same relation make SingleOrDefault
            // throw.
            var existing = links.SingleOrDefault(l => l.RelationshipType == relationType);
            return existing != null ? existing.Uri : null;
        }

        private void SetResult(SyndicationFeed feed)
        {
            // ToList parses every entry inside the constructor, so one failing entry makes the
            // whole result fail to build.
            ResultSet = feed.Items.Select(ParseItem).ToList();
        }

        public IEnumerable<BaseItem> ResultSet { get; set; }

        public virtual int TotalResults { get; set; }
        public virtual int StartIndex { get; set; }
        public virtual int ItemsPerPage { get; set; }

        public virtual Uri First { get; set; }
        public virtual Uri Previous { get; set; }
        public virtual Uri Next { get; set; }
        public virtual Uri Last { get; set; }
    }
}
