using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml;
namespace Selroto.Browsing.Feeds
{
   /// <summary>
   /// Provides a set of static methods for querying and manipulating SyndicationFeed and SyndicationItem instances.
   /// </summary>
   public static class Extensions
   {
      private static readonly XmlQualifiedName ThrCount = new XmlQualifiedName("count", "http://purl.org/syndication/thread/1.0");
      /// <summary>
      /// Order matters: the link query walks these types first to last, so an entry-typed up link
      /// wins over a feed-typed one, and the bare type matches any Atom link.
      /// </summary>
      private static readonly List<InternetMediaType> UpLinkMediaTypesOrderedByPriority = new List<InternetMediaType>
      {
         new InternetMediaType("application/atom+xml;type=entry"),
         new InternetMediaType("application/atom+xml;type=feed"),
         new InternetMediaType("application/atom+xml")
      };

      /// <summary>
      /// Entry-typed links are left out, so down and next links only point at feeds.
      /// </summary>
      private static readonly List<InternetMediaType> DownOrNextLinkMediatypesOrderedByPriority = new List<InternetMediaType>
      {
         new InternetMediaType("application/atom+xml;type=feed"),
         new InternetMediaType("application/atom+xml")
      };

      /// <summary>
      /// Tried in this order; the null entry matches links with no rel attribute, so those are used
      /// only when no "down" or "alternate" link fits.
      /// </summary>
      private static readonly IEnumerable<string> DownRelationshipTypesOrderedByPriority = new[]
      {
         "down",
         "alternate",
         null
      };

      private const string FeedMediaType = "application/atom+xml";

      /// <summary>
      /// Gets the up link providing one of the types defined in UpLinkMediaTypesOrderedByPriority
      /// </summary>
      /// <returns>The up link</returns>
      public static SyndicationLink GetUpLink(this ICollection<SyndicationLink> links)
      {
         return CreatePrioritizedLinkRelationshipQuery(links, UpLinkMediaTypesOrderedByPriority, "up").FirstOrDefault();
      }

      /// <summary>
      /// Gets the down link providing one of the types defined in DownOrNextLinkMediaTypesOrderedByPriority
      /// </summary>
      /// <returns>The down link</returns>
      public static SyndicationLink GetDownLink(this IEnumerable<SyndicationLink> links)
      {
         // Relationship priority is outer and media-type priority inner, so any "down" link beats
         // every "alternate" link whatever its type.
         return DownRelationshipTypesOrderedByPriority
            .SelectMany(relationshipType =>
                        CreatePrioritizedLinkRelationshipQuery(links, DownOrNextLinkMediatypesOrderedByPriority, relationshipType),
                        (relationshipType,link) => link)
            .FirstOrDefault();
      }

      /// <summary>
      /// Get the "next" link providing one of the types defined in DownOrNextLinkMediaTypesOrderedByPriority
      /// </summary>
      /// <returns>The next link</returns>
      public static SyndicationLink GetNextLink(this ICollection<SyndicationLink> links)
      {
         return CreatePrioritizedLinkRelationshipQuery(links, DownOrNextLinkMediatypesOrderedByPriority, "next").FirstOrDefault();
      }

      /// <summary>
      /// Determine if item represents a collection link 
      /// </summary>
      /// <param name="item">The syndication item</param>
      /// <param name="count">The count from the feed. Null if not found.</param>
      /// <returns>The collection uri or null if the item does not represent a collection</returns>
      public static Uri GetUriToCollection(this SyndicationItem item, out int? count)
      {
         count = null;
         var link = item.Links.GetDownLink();
         if (link != null)
         {
            return GetUriAndCountFromLink(out count, link);
         }

         // Fallback when no down link exists: content given by URL counts as a collection only if
         // its type is Atom and not an entry.
         var urlSyndicationContent = item.Content as UrlSyndicationContent;
         if (urlSyndicationContent != null && urlSyndicationContent.Type != null && urlSyndicationContent.Type.StartsWith(FeedMediaType)
             && !urlSyndicationContent.Type.Contains("entry"))
         {
            count = urlSyndicationContent.AttributeExtensions.GetCountValue();
            return urlSyndicationContent.Url;
         }

         return null;
      }

      /// <summary>
      /// Determine if item represents a link to a feed containing related items
      /// </summary>
      /// <param name="item">The syndication item</param>
      /// <param name="count">The count from the feed. Null if not found.</param>
      /// <returns>The uri to a feed containing related items or null if item does not represent a feed with related items</returns>
      public static Uri GetUriToRelated(this SyndicationItem item, out int? count)
      {
         // With no related link, GetUriAndCountFromLink returns null and sets count to null.
         var link = item.Links.FirstOrDefault(IsRelatedLink);

         return GetUriAndCountFromLink(out count, link);
      }

      /// <summary>
      /// Gets the a link with relationship "search" and media type "application/opensearchdescription+xml" if present
      /// </summary>
      /// <param name="feed">The syndication feed.</param>
      /// <returns>The link or null if not present</returns>
      public static SyndicationLink GetOpenSearchDocumentLink(this SyndicationFeed feed)
      {
         return feed
            .Links
            .FirstOrDefault(link => link.RelationshipType == "search" &&
                                    link.MediaType == "application/opensearchdescription+xml");
      }

      private const string OpenSearchNs10 = "http://a9.com/-/spec/opensearchrss/1.0/";
      private const string OpenSearchNs11 = "http://a9.com/-/spec/opensearch/1.1/";

      public static long? GetOpenSearchTotalResults(this SyndicationFeed feed)
      {
         // Both the OpenSearch 1.0 and 1.1 namespaces are accepted; the first matching element
         // wins. A missing or non-numeric value yields null.
         var text = feed
            .ElementExtensions
            .Where(e => (e.OuterNamespace == OpenSearchNs10 || e.OuterNamespace == OpenSearchNs11)
               && e.OuterName == "totalResults")
            .Select(e => e.GetObject<System.Xml.Linq.XElement>().Value)
            .FirstOrDefault();

         long result;
         if(text != null && long.TryParse(text, out result))
         {
            return result;
         }

         return null;
      }

      public static long?GetOpenSearchStartIndex(this SyndicationFeed feed)
      {
         // Same lookup as GetOpenSearchTotalResults, for the startIndex element.
         var text = feed
            .ElementExtensions
            .Where(e => (e.OuterNamespace == OpenSearchNs10 || e.OuterNamespace == OpenSearchNs11) 
               && e.OuterName == "startIndex")
            .Select(e => e.GetObject<System.Xml.Linq.XElement>().Value)
            .FirstOrDefault();

         long result;
         if (text != null && long.TryParse(text, out result))
         {
            return result;
         }

         return null;
      }

      /// <summary>
      /// Gets the count value.
      /// </summary>
      /// <param name="attributeExtensions">The attribute extensions.</param>
      public static int? GetCountValue(this Dictionary<XmlQualifiedName, string> attributeExtensions)
      {
         string value;
         int count;
         // Reads the thread extension's count attribute; a missing or unparsable value gives null,
         // never zero.
         if (attributeExtensions.TryGetValue(ThrCount, out value) && int.TryParse(value, out count))
         {
            return count;
         }

         return null;
      }

      /// <summary>
      /// Serializes the feed to a XML string.
      /// </summary>
      /// <param name="feed">The syndication feed.</param>
      /// <returns>The xml representation of the feed.</returns>
      public static string ToXmlAtom10(this SyndicationFeed feed)
      {
         using (var stringWriter = new StringWriter())
         using (var writer = new XmlTextWriter(stringWriter))
         {
            feed.SaveAsAtom10(writer);
            return stringWriter.ToString();
         }
      }

      /// <summary>
      /// Serializes the item to a XML string.
      /// </summary>
      /// <param name="item">The item.</param>
      /// <returns>The xml representation of the item.</returns>
      public static string ToXmlAtom10(this SyndicationItem item)
      {
         using (var stringWriter = new StringWriter())
         using (var writer = new XmlTextWriter(stringWriter))
         {
            item.SaveAsAtom10(writer);
            return stringWriter.ToString();
         }
      }

      /// <summary>
      /// Gets the last updated time stamp of the item in local time.
      /// </summary>
      /// <param name="item">The item.</param>
      /// <returns>Last updated or published time stamp in local time</returns>
      public static DateTime GetLastUpdated(this SyndicationItem item)
      {
         // MinValue means the item had no updated time, so the publish date is used instead.
         return item.LastUpdatedTime == DateTimeOffset.MinValue ? item.PublishDate.LocalDateTime : item.LastUpdatedTime.LocalDateTime;
      }

      /// <summary>
      /// Gets the last updated time stamp of the feed.
      /// </summary>
      /// <param name="feed">The feed.</param>
      public static DateTime GetLastUpdated(this SyndicationFeed feed)
      {
         return feed.LastUpdatedTime.LocalDateTime;
      }

      /// <summary>
      /// Both outputs are always set, so callers can pass a null link without checking first.
      /// </summary>
      private static Uri GetUriAndCountFromLink(out int? count, SyndicationLink link)
      {
         if (link == null)
         {
            count = null;
            return null;
         }

         count = link.AttributeExtensions.GetCountValue();
         return link.GetAbsoluteUri();
      }

      private static bool IsRelatedLink(SyndicationLink link)
      {
         // StartsWith plus the "entry" check accepts "application/atom+xml" with or without a feed
         // type, but not entry-typed links.
         return link.MediaType != null && link.MediaType.StartsWith(FeedMediaType) && !link.MediaType.Contains("entry") && link.RelationshipType == "related";
      }
      
      private static IEnumerable<SyndicationLink> CreatePrioritizedLinkRelationshipQuery(
         IEnumerable<SyndicationLink> links, IEnumerable<InternetMediaType> prioritizedMediaTypes, string relationshipType)
      {
         // For each media type in priority order, every link is scanned, so results come grouped
         // by media type, not by the links' own order. A link with no type parses as an empty type
         // and matches nothing.
         return prioritizedMediaTypes
            .SelectMany(mediaType => links, (mediaType, link) => new { mediaType, link })
            .Where(e => e.link.RelationshipType == relationshipType && e.mediaType.IsSubsetOf(new InternetMediaType(e.link.MediaType)))
            .Select(e => e.link);
      }
   }
}
