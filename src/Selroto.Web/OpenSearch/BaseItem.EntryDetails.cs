/*
 * Fills an item's common properties from a syndication entry: status flags, identity, links,
 * people, category, content kind and attribute extension values. Each static helper tests or looks
 * up one part of the entry (its links, element extensions, categories or attribute extensions),
 * and ReadEntryDetails assigns their results in one pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml;
using Selroto.Web.Extensions;

namespace Selroto.Web.OpenSearch
{
    public partial class BaseItem
    {
        /// <summary>
        /// Called by the item constructor. A link, category or content the item lacks leaves its
        /// property unset; two links of one relation throw, as in GetLink.
        /// </summary>
        private void ReadEntryDetails(SyndicationItem item)
        {
            // The two flags are computed independently, so an entry with the deleted marker plus
            // an edit-media link and a visual info extension sets both.
            IsDeleted = CheckForDeletedItem(item);
            IsNewOrUpdated = CheckForNewOrUpdatedItem(item);
            AssetId = item.Id;
            AssetUri = GetLink(item, "alternate");
            Authors = item.Authors.Select(a => a.Name).ToList();
            // Null when the item has no category in the categories scheme named "asset".
            Category = GetCategory(item, "asset");
            ContentType = item.GetTypeOfContent();
            Contributors = item.Contributors.Select(c => c.Name).ToList();
            var editMedia = GetLink(item, AssetSearchConstants.EditMedia);
            if (editMedia != null)
            {
                ThumbnailUri = new Uri(editMedia + "?format=jpg&width=100&height=100");
                ImageThumbnailUri = new Uri(editMedia + "?format=jpg&width=300");
                ImageViewUri = new Uri(editMedia + "?format=jpg&width=105");
            }
            // Keeps the URI of every link in entry order, whatever its relation.
            Links = item.Links.Select(l => l.Uri).ToList();
            VizRules = GetAttributeExtensionValueAsString(item, AssetSearchConstants.VizRulesName);
            MetadataUri = GetLink(item, "edit");
            Geolocation = GetAttributeExtensionValueAsString(item, AssetSearchConstants.GeoLocationName);
        }

        public bool IsDeleted { get; set; }
        public bool IsNewOrUpdated { get; set; }

        public string Geolocation { get; set; }
        public string VizRules { get; set; }
        /// <summary>
        /// ReadEntryDetails does not set ElementExtensions, LastUpdated or MediaUri; GetLastUpdated
        /// supplies the value for LastUpdated.
        /// </summary>
        public List<XmlElement> ElementExtensions { get; set; }
        public string AssetId { get; set; }
        public Uri AssetUri { get; set; }
        public List<string> Authors { get; set; }
        public string Category { get; set; }
        public ContentType ContentType { get; set; }
        public List<string> Contributors { get; set; }
        public DateTimeOffset LastUpdated { get; set; }
        public Uri MediaUri { get; set; }
        public Uri MetadataUri { get; set; }
        public List<Uri> Links { get; set; }
        public Uri ThumbnailUri { get; set; }
        public Uri ImageThumbnailUri { get; set; }
        public Uri ImageViewUri { get; set; }

        public bool Checkout { get; set; }
        public bool CheckIn { get; set; }
        public bool CancelUpdate { get; set; }

        public static DateTimeOffset GetLastUpdated(SyndicationItem item)
        {
            return item.LastUpdatedTime;
        }

        /// <summary>
        /// True only with an edit-media link and either an element extension in the visual info
        /// namespace or content whose type contains "image/jpeg". An edit-media entry with
        /// "image/png" content and no such extension gives false.
        /// </summary>
        private static bool CheckForNewOrUpdatedItem(SyndicationItem item)
        {
            return item.Links.Any(link => link.RelationshipType == AssetSearchConstants.EditMedia) && 
                (item.ElementExtensions.Any(extension => extension.OuterNamespace == AssetSearchConstants.VisualInfoNamespace.NamespaceName) || 
                (item.Content != null && (item.Content.Type ?? string.Empty).Contains("image/jpeg")));
        }

        private static bool CheckForDeletedItem(SyndicationItem item)
        {
            return item.ElementExtensions.Any(e => e.OuterName == "deleted" && e.OuterNamespace == AssetSearchConstants.Opstate) ||
                (!item.Links.Any(l => l.RelationshipType == AssetSearchConstants.EditMedia) &&
                !(item.Content != null && (item.Content.Type ?? string.Empty).StartsWith("image/")));
        }

        private static string GetCategory(SyndicationItem item, string categoryToCheck)
        {
            // Matches the category name within the categories-namespace scheme but returns its
            // Label; the first match wins, and no match gives null.
            return item.Categories.Where(category => category.Scheme == AssetSearchConstants.CategoriesNamespace.NamespaceName).Where(c => c.Name == categoryToCheck).Select(c => c.Label).FirstOrDefault();
        }

        private static string GetSummary(TextSyndicationContent content)
        {
            // Null content gives an empty string rather than null.
            if (content == null)
            {
                return string.Empty;
            }

            return content.Text;
        }

        public static string GetAttributeExtensionValueAsString
            (SyndicationItem item, string attributeExtensionName)
        {
            // Matches on the local name only and ignores the namespace. Of two same-named
            // attributes in different namespaces, whichever the dictionary enumerates first is
            // returned; none gives null.
            return item.AttributeExtensions
                .Where(p => p.Key.Name == attributeExtensionName)
                .Select(p => p.Value)
                .FirstOrDefault();
        }
    }
}
