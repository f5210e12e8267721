/*
 * An Entry that also carries its syndication item and feed, and finds a thumbnail for the item on
 * first request. A Media RSS thumbnail element is preferred; otherwise image links, then the first
 * img tag in the text content or summary, are tried.
 */
using System;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml.Linq;
using Selroto.Browsing.Core.Interfaces;
using Selroto.Browsing.Core.Models;
namespace Selroto.Browsing.Feeds.Models
{
   public class FeedEntry : Entry, IThumbnailUri
   {
      private Uri thumbnailUri;
      private bool hasTriedToFindThumbnailUri;

      public Uri ThumbnailUri
      {
         get
         {
            // The flag, not a null check, marks the search as done, so an item without a thumbnail
            // is not searched again on later reads.
            if (!hasTriedToFindThumbnailUri)
            {
               thumbnailUri = GetThumbnailUri();
               hasTriedToFindThumbnailUri = true;
            }

            return thumbnailUri;
         }
      }

      public SyndicationItem Item
      {
         get; 
         internal set;
      }

      public SyndicationFeed Feed
      {
         get; 
         internal set;
      }

      private static Uri TryToGetNonStandardThumbnailUri(SyndicationItem item)
      {
         // Any failure, such as content that is not well-formed XML, is swallowed and yields no
         // thumbnail.
         try
         {
            var uri = item.Links
                      .Where(l => l.MediaType != null && l.MediaType.StartsWith("image/"))
                      .Where(l => l.RelationshipType == "image" || l.RelationshipType == "enclosure")
                      .Select(l => l.GetAbsoluteUri())
                      .FirstOrDefault();

            if (uri == null && item.Content is TextSyndicationContent)
            {
               var content = item.Content as TextSyndicationContent;
               // Wrapping in an html element gives the fragment a single root, so text with
               // several top-level tags or plain text around them can be parsed.
               uri = GetImgSrcUri("<html>" + content.Text + "</html>");
            }

            if (uri == null && item.Summary != null)
            {
               uri = GetImgSrcUri("<html>" + item.Summary.Text + "</html>");
            }

            return uri;
         }
         catch
         {
         }

         return null;
      }

      private static Uri GetImgSrcUri(string text)
      {
         Uri uri = null;
         var url = XDocument
            .Parse(text)
            .Descendants("img")
            .Select(img => new
            {
               img,
               uriString = (string)img.Attribute("src")
            })
            .Where(e => !string.IsNullOrEmpty(e.uriString))
            .Select(e => e.uriString)
            .FirstOrDefault();

         // Only absolute URIs are accepted, so a relative src such as "/img/a.png" yields null.
         if (!string.IsNullOrEmpty(url) && Uri.IsWellFormedUriString(url, UriKind.Absolute))
         {
            uri = new Uri(url);
         }

         return uri;
      }

      private Uri GetThumbnailUri()
      {
         var extension = Item.ElementExtensions
            .FirstOrDefault(e => e.OuterName == "thumbnail" && e.OuterNamespace == "http://search.yahoo.com/mrss/");

         if (extension == null)
         {
            return TryToGetNonStandardThumbnailUri(Item);
         }

         var element = extension.GetObject<XElement>();
         // Only the first url attribute is read; an empty value means no thumbnail, and the
         // fallbacks are not tried then.
         var urlToThumbnail = element.Attributes("url").First().Value;

         if (string.IsNullOrEmpty(urlToThumbnail))
         {
            return null;
         }

         return new Uri(urlToThumbnail);
      }
   }
}
