using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml;
using Selroto.Web.Extensions;

namespace Selroto.Web.OpenSearch
{
    /// <summary>
    /// Entry built from one result feed item; the item constructor fills every field from links,
    /// categories and extensions of that item.
    /// </summary>
    public class BaseItem
    {
        public BaseItem()
        {
        }

        /// <summary>
        /// Each link lookup here uses Single, so an item lacking exactly one "alternate", "edit"
        /// and "edit-media" link throws instead of yielding a partial entry.
        /// </summary>
        public BaseItem(SyndicationItem item)
        {
            // Both flags are read from the raw item before any field is set, so they do not depend
            // on the lookups below.
            IsDeleted = CheckForDeletedItem(item);
            IsNewOrUpdated = CheckForNewOrUpdatedItem(item);
            AssetId = item.Id;
            AssetUri = GetLink(item, "alternate");
            Authors = item.Authors.Select(a => a.Name).ToList();
            // Throws when the item has no category in the categories scheme named "asset".
            Category = GetCategory(item, "asset");
            ContentType = item.GetTypeOfContent();
            Contributors = item.Contributors.Select(c => c.Name).ToList();
            // The three image addresses share one edit-media link and differ only in the appended
            // query, so that link must not already carry a query string.
            ThumbnailUri = new Uri(item.Links.Single(l => l.RelationshipType == "edit-media").Uri.ToString() + "?format=jpg&width=100&height=100");
            ImageThumbnailUri = new Uri(item.Links.Single(l => l.RelationshipType == "edit-media").Uri.ToString() + "?format=jpg&width=300");
            ImageViewUri = new Uri(item.Links.Single(l => l.RelationshipType == "edit-media").Uri.ToString() + "?format=jpg&width=105");
            Links = item.Links.Select(l => l.Uri).ToList();
            // A missing summary becomes an empty string rather than null.
            Summary = GetSummary(item.Summary);
            Title = item.Title.Text;
            VizRules = GetAttributeExtensionValueAsString(item, AssetSearchConstants.VizRulesName);
            MetadataUri = GetLink(item, "edit");
            Geolocation = GetAttributeExtensionValueAsString(item, AssetSearchConstants.GeoLocationName);
        }

        public bool IsDeleted { get; set; }
        public bool IsNewOrUpdated { get; set; }

        public string Geolocation { get; set; }
        public string VizRules { get; set; }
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
        public string Summary { get; set; }
        public string Title { get; set; }

        public bool Checkout { get; set; }
        public bool CheckIn { get; set; }
        public bool CancelUpdate { get; set; }

        /// <summary>
        /// Throws when the item has no link of this relation or more than one.
        /// </summary>
        public static Uri GetLink(SyndicationItem item, string rel)
        {
            return item.Links.Single(l => l.RelationshipType == rel).Uri;
        }

        public static DateTimeOffset GetLastUpdated(SyndicationItem item)
        {
            return item.LastUpdatedTime;
        }

        /// <summary>
        /// New or updated only with an edit-media link and either a visual info extension or JPEG
        /// content.
        /// </summary>
        private static bool CheckForNewOrUpdatedItem(SyndicationItem item)
        {
            return item.Links.Any(link => link.RelationshipType == AssetSearchConstants.EditMedia) && 
                (item.ElementExtensions.Any(extension => extension.OuterNamespace == AssetSearchConstants.VisualInfoNamespace.NamespaceName) || 
                item.Content.Type.Contains("image/jpeg"));
        }

        /// <summary>
        /// Deleted when marked by an opstate "deleted" extension, or when the item has neither an
        /// edit-media link nor image content.
        /// </summary>
        private static bool CheckForDeletedItem(SyndicationItem item)
        {
            return item.ElementExtensions.Any(e => e.OuterName == "deleted" && e.OuterNamespace == AssetSearchConstants.Opstate) ||
                (!item.Links.Any(l => l.RelationshipType == AssetSearchConstants.EditMedia) &&
                !item.Content.Type.ToString().StartsWith("image/"));
        }

        private static string GetCategory(SyndicationItem item, string categoryToCheck)
        {
            return item.Categories.Where(category => category.Scheme == AssetSearchConstants.CategoriesNamespace.NamespaceName).First(c => c.Name == categoryToCheck).Label;
        }

        private static string GetSummary(TextSyndicationContent content)
        {
            if (content == null)
            {
                return string.Empty;
            }

            var summary = content.Text;
            return summary;
        }

        /// <summary>
        /// Returns null when no attribute of that local name exists; the namespace of the attribute
        /// is ignored.
        /// </summary>
        public static string GetAttributeExtensionValueAsString
            (SyndicationItem item, string attributeExtensionName)
        {
            return item.AttributeExtensions
                .Where(p => p.Key.Name == attributeExtensionName)
                .Select(p => p.Value)
                .FirstOrDefault();
        }
    }
}
