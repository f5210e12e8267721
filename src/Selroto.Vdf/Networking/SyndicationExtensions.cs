using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml.Linq;

namespace Selroto.Vdf.Networking {
    /// <summary>
    /// Implements SyndicationInstance extension methods.
    /// </summary>
    public static class SyndicationExtensions {
        /// <summary>
        /// Tries to convert a syndication content to it's string representation. Supports TextSyndicationContent,
        /// UrlSyndicationContent (gets the Url) and finally XmlSyndicationContent (gets the content). In the XmlSyndicationContent
        /// case it can skip the outer/root element of the content if it has child elements. For instance, if you got a
        /// 'div' XmlSyndicationContent containing a 'b' element with a Value of 'ABC' the method would return
        /// '&lt;b&gt;ABC&lt;/b&gt;'.  If the 'b' element had an empty value, only the 'b' element would be returned.
        /// </summary>
        /// <param name="content">Content that should be turned into a string.</param>
        /// <returns>Content as a string.</returns>
        public static string ContentToString(this SyndicationContent content) {
            var result = content as TextSyndicationContent;

            if (result != null) {
                return result.Text;
            }

            var urlSyndicationContent = content as UrlSyndicationContent;

            if (urlSyndicationContent != null) {
                return urlSyndicationContent.Url.ToString();
            }

            var xmlSyndicationContent = content as XmlSyndicationContent;

            if (xmlSyndicationContent != null) {
                XElement xmlContent = XElement.Load(xmlSyndicationContent.GetReaderAtContent());

                if (!xmlContent.HasElements) {
                    return xmlContent.Value;
                }

                return string.Concat(xmlContent.Elements().Select(e => e.ToString()));
            }

            return null;
        }

        /// <summary>
        /// Gets the author from the syndication item element and, if empty, from the feed.
        /// </summary>
        /// <param name="item">The syndication item used to get the author.</param>
        /// <returns>The author or null if no author was found.</returns>
        internal static SyndicationPerson GetAuthor(this SyndicationItem item) {
            SyndicationPerson author = item.Authors.FirstOrDefault();

            if (author == null) {
                if (item.SourceFeed == null) {
                    return null;
                }
                author = item.SourceFeed.Authors.FirstOrDefault();
            }

            return author;
        }

        /// <summary>
        /// Gets the thumbnail links (thumbnail.@url) from a syndication item by utilizing the http://search.yahoo.com/mrss namespace.
        /// </summary>
        /// <param name="item">The syndication item to parse thumbnail links from.</param>
        /// <returns>An enumeration of thumbnail urls.</returns>
        internal static IEnumerable<string> GetThumbnailUrls(this SyndicationItem item) {
            return
                item.ElementExtensions.ReadElementExtensions<XElement>("thumbnail", "http://search.yahoo.com/mrss/")
                    .Select(e => (string)e.Attribute("url"));
        }

        /// <summary>
        /// Gets the locator elements in a syndication item where the locator element was under the "http://www.selroto.com/atom-ext" namespace.
        /// </summary>
        /// <param name="item">The syndication item to retrieve locators from.</param>
        /// <param name="mediaType">The media type of the locators to return.</param>
        /// <returns>Locator values.</returns>
        internal static IEnumerable<string> GetLocatorElements(this SyndicationItem item, string mediaType) {
            var locators = from x in item.ElementExtensions
                           where x.OuterName == "locator" && x.OuterNamespace == "http://www.selroto.com/atom-ext"
                           select x;

            foreach (var locator in locators) {
                var xElement = XNode.ReadFrom(locator.GetReader()) as XElement;
                if (xElement != null) {
                    var typeAttribute = xElement.Attribute("type");
                    if (typeAttribute != null) {
                        if (typeAttribute.Value == mediaType) {
                            yield return xElement.Value;
                        }
                    }
                }
            }
        }

        internal static bool IsAtomEntrySelfLink(this SyndicationLink link) {
            return !string.IsNullOrWhiteSpace(link.MediaType) && link.MediaType.StartsWith("application/atom+xml") && link.MediaType.Contains("type=entry") && link.RelationshipType == "self";
        }
    }
}
