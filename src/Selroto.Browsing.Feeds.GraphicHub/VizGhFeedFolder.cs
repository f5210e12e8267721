using System;
using Selroto.Browsing.Core.Interfaces;
using Selroto.Browsing.Feeds.Models;

namespace Selroto.Browsing.Feeds.GraphicHub
{
    public class VizGhFeedFolder : FeedFolder
    {
        /// <summary>Creates an instance of Selroto.Browsing.Feeds.GraphicHub.VizGhFeedFolder.</summary>
        public VizGhFeedFolder(string filterTerm = null, FeedFolderMetaData metaData = null) : base(metaData)
        {
            // Null becomes empty so no query term is appended.
            FilterTerm = filterTerm ?? string.Empty;
            OpenSearchIsEnabled = false;
            FolderCount = FeedLinkCount;
            EntryCount = RelatedFeedLinkCount;
        }

        /// <summary>
        /// The filter term
        /// </summary>
        public string FilterTerm { get; private set; }

        protected override FeedFolder CreateFolder(FeedFolderMetaData metaData)
        {
            // Child folders inherit the filter term, so the whole tree is filtered the same way.
            return new VizGhFeedFolder(FilterTerm, metaData);
        }

        protected override string CreateTitle(string entryTitle, string feedTitle, string feedSubtitle)
        {
            if (!string.IsNullOrEmpty(entryTitle))
            {
                return entryTitle;
            }

            return base.CreateTitle(entryTitle, feedTitle, feedSubtitle);
        }

        protected override string AppendQueryOptionsToSubLeafRequest(string uri)
        {
            if (!string.IsNullOrEmpty(FilterTerm))
            {
                // The term is appended escaped, after '&' if a query already exists; a trailing slash is removed first, e.g. "a/b/"
                // with "x" gives "a/b?term=x".
                var trimmed = uri.TrimEnd('/');
                return $"{trimmed}{(trimmed.Contains("?") ? "&" : "?")}term={Uri.EscapeDataString(FilterTerm)}";
            }
            return uri;
        }
    }
}
