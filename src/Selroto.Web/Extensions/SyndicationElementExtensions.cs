/*
 * Reads Atom service documents and syndication items. It finds collections whose inline categories
 * include both "asset" and "search" and yields their OpenSearch description link hrefs. It also
 * sorts item content into ContentType kinds by media type. GetAssetSearchLinks filters collections
 * through IsAssetSearchCategory and passes each collection's element extensions to
 * GetOpenSearchLinks, which is GetAtomLinks fixed to rel "search" and the OpenSearch description
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml.Linq;
using Selroto.Web.OpenSearch;

namespace Selroto.Web.Extensions
{
    public static class SyndicationElementExtensions
    {
        public static IEnumerable<string> GetAssetSearchLinks(this ServiceDocument service)
        {
            var all = from workspace in service.Workspaces from col in workspace.Collections where IsAssetSearchCategory(col) select col;
            // The links of each matching collection are flattened into one lazy sequence; a
            // collection with no matching link adds nothing.
            return all.Select(r => r.ElementExtensions).SelectMany(seec => GetOpenSearchLinks(seec));
        }

        public static IEnumerable<string> GetOpenSearchLinks(this SyndicationElementExtensionCollection syndicationElementExtensionCollection)
        {
            return GetAtomLinks(syndicationElementExtensionCollection, "search", "application/opensearchdescription+xml");
        }

        public static IEnumerable<string> GetAtomLinks(this SyndicationElementExtensionCollection syndicationElementExtensionCollection, string rel, string type)
        {
            // Both attributes must equal the arguments exactly and case-sensitively. A missing
            // attribute casts to null and never matches, while a matching link without href yields
            // a null entry.
            return syndicationElementExtensionCollection
                .ReadElementExtensions<XElement>("link", AssetSearchConstants.AtomNs.NamespaceName)
                .Where(link => (string) link.Attribute("type") == type && (string) link.Attribute("rel") == rel)
                .Select(link => (string) link.Attribute("href"));
        }

        /// <summary>
        /// The kind of the item's content from its media type, e.g. "image/png" gives image and
        /// "text/html" gives web; no content or an unknown type gives unknown.
        /// </summary>
        public static ContentType GetTypeOfContent(this SyndicationItem item)
        {
            // Lower-casing lets "Image/PNG" match the lowercase enum names; missing content or a
            // missing type becomes an empty string and ends as unknown.
            var type = item.Content == null || item.Content.Type == null ? string.Empty : item.Content.Type.ToLowerInvariant();
            ContentType kind;
            // Only the part before the slash is parsed, so "video/mp4" gives video, while
            // "text/html" has no enum member and falls through to the later tests.
            if (Enum.TryParse(type.Split('/')[0], out kind) && kind != ContentType.unknown)
            {
                return kind;
            }
            // Tested before the document rule because "text/html" also starts with "text/"; "html"
            // and "xhtml" are the bare Atom content types.
            if (type == "html" || type == "xhtml" || type.StartsWith("text/html") || type.StartsWith("application/xhtml"))
            {
                return ContentType.web;
            }
            if (type.StartsWith("application/zip") || type.StartsWith("application/x-tar") || type.StartsWith("application/x-7z"))
            {
                return ContentType.archive;
            }
            if (type.StartsWith("text/") || type.StartsWith("application/pdf") || type.StartsWith("application/msword"))
            {
                return ContentType.document;
            }
            return ContentType.unknown;
        }

        /// <summary>
        /// Both names must occur in the same inline categories document; "asset" in one document
        /// and "search" in another does not qualify.
        /// </summary>
        private static bool IsAssetSearchCategory(ResourceCollectionInfo col)
        {
            // Only inline categories are inspected; referenced category documents are skipped.
            return col.Categories.OfType<InlineCategoriesDocument>().Any(cat => cat.Categories.Any(syncat => syncat.Name == "asset")
                && cat.Categories.Any(syncat => syncat.Name == "search"));
        }
    }
}
