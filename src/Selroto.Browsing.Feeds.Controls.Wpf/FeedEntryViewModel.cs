/*
 * Exposes fields of the wrapped FeedEntry's SyndicationItem as bindable properties. The
 * constructor casts the entry to FeedEntry, so passing any other IEntry throws
 * InvalidCastException at construction.
 */
#region using

using Selroto.Browsing.Wpf.ViewModels;
using Selroto.Browsing.Core.Interfaces;
using Selroto.Browsing.Feeds.Models;
using System;
using System.Linq;
#endregion

namespace Selroto.Browsing.Feeds.Controls.Wpf
{
    /// <summary>
    /// A View Model for an Entry
    /// </summary>
    public class FeedEntryViewModel : EntryViewModel
    {
        private readonly FeedEntry feedEntry;

        public FeedEntryViewModel(IEntry entry) : base(entry)
        {
            feedEntry = (FeedEntry)entry;
        }

        public Uri DescribedByUri
        {
            get
            {
                // Returns the URI of the first link whose relationship type equals "describedby"
                // exactly (case-sensitive), or null if there is none.
                var descriptionByLink = feedEntry.Item.Links.FirstOrDefault(l => l.RelationshipType == "describedby");
                if (descriptionByLink != null)
                {
                    return descriptionByLink.Uri;
                }
                else
                {
                    return null;
                }
            }
        }
        public string Id
        {
            get
            {
                return feedEntry.Item.Id;
            }
        }
        public DateTime Updated
        {
            get
            {
                // Only the DateTime part of the DateTimeOffset is returned, so the offset is
                // dropped and the clock time is kept as written in the feed.
                return feedEntry.Item.LastUpdatedTime.DateTime;
            }
        }

        public DateTime Published
        {
            get
            {
                return feedEntry.Item.PublishDate.DateTime;
            }
        }

        public Uri ContentUri
        {
            get 
            {
                // Only URL content yields a URI; text, XML or null content gives null.
                if (feedEntry.Item.Content is System.ServiceModel.Syndication.UrlSyndicationContent)
                {
                    var content = (System.ServiceModel.Syndication.UrlSyndicationContent)feedEntry.Item.Content;
                    return content.Url;                
                }
                return null;
            }
        }

        public string ContentText
        {
            get 
            {
                // Only text content yields a string; URL, XML or null content gives null.
                if (feedEntry.Item.Content is System.ServiceModel.Syndication.TextSyndicationContent)
                {
                    var content = (System.ServiceModel.Syndication.TextSyndicationContent)feedEntry.Item.Content;
                    return content.Text;                                    
                }
                return null;
            }
        }
    }
}
