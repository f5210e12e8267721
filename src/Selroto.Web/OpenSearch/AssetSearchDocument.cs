/*
 * Holds the namespaces and names used by the asset OpenSearch code, and a description document
 * that extends the base OpenSearch document. The extension is a list of supported media types and
 * an optional link to a tag service. ParseDocument reads both after the base parse, and
 * ToXDocument writes them back after the base output, using the same names so the two round-trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Selroto.Web.Utilities;

namespace Selroto.Web.OpenSearch
{
    /// <summary>
    /// Both const strings and static readonly XNamespace values appear here; the XNamespace ones
    /// are built from their strings by implicit conversion.
    /// </summary>
    public class AssetSearchConstants
    {
        public const string OpenSearchNs = "http://a9.com/-/spec/opensearch/1.1/";
        public const string ArdomeCoreNs = "http://ns.selroto.com/ardome/core";

        public static readonly string MediaTypeExtensionNs = "http://www.selroto.com/opensearch/mediatype";
        public static readonly string TimeExtensionNs = "http://a9.com/-/opensearch/extensions/time/1.0/";
        public static readonly string TagExtensionNs = "http://www.selroto.com/opensearch/tags";
        public static readonly string YahooMediaRssNs = "http://search.yahoo.com/mrss/";
        public static readonly XNamespace ArdomeSessionNs = "http://ns.selroto.com/ardome/access/session";
        public static readonly XNamespace AtomNs = "http://www.w3.org/2005/Atom";
        public static readonly string VosExtensionNs = "http://www.selroto.com/opensearch/vosextensions";
        

        /// <summary>
        /// Local names of the OpenSearch result count elements.
        /// </summary>
        public static readonly string TotalResultString = "totalResults";
        public static readonly string StartIndexString = "startIndex";
        public static readonly string ItemsPerPageString = "itemsPerPage";

        /// <summary>
        /// Names read by <see cref="BaseItem"/>: the rel of the media link, the attribute names of
        /// the rules and location extensions, and the namespaces of the visual info extension, the
        /// item categories and the "deleted" marker.
        /// </summary>
        public const string EditMedia = RelationTypes.EditMedia;
        public static readonly string VizRulesName = "vizrules";
        public static readonly string GeoLocationName = "geolocation";
        public static readonly XNamespace VisualInfoNamespace = "http://www.selroto.com/visualinfo";
        public static readonly XNamespace CategoriesNamespace = "http://www.selroto.com/types";
        public static readonly string Opstate = "http://www.selroto.com/opstate";
    }

    public sealed class AssetSearchDocument : OpenSearchDocument
    {
        public AssetSearchDocument()
        {
        }

        public AssetSearchDocument(XDocument document) : this()
        {
            ParseDocument(document);
        }

        public IEnumerable<string> Media { get; set; }

        public Uri TagUri { get; set; }

        public override void ParseDocument(XDocument document)
        {
            base.ParseDocument(document);

            // The root must carry a "media" element in the media type namespace; when it is
            // absent, the next line dereferences null.
            XElement mediaSupportsElements =
                document.Root.Element(XName.Get("media",AssetSearchConstants.MediaTypeExtensionNs));
                
            // This is a deferred query over the parsed elements, so it is evaluated on each
            // enumeration and keeps the document alive.
            Media = mediaSupportsElements.Elements(XName.Get("supports", AssetSearchConstants.MediaTypeExtensionNs)).Select(item => item.Value);

            // Only the first link with rel "viztags" counts; a link without an href leaves TagUri
            // unchanged.
            var linkElement = document.Root.GetAtomLinks().FirstOrDefault(x => (x.Attribute("rel") != null) && x.Attribute("rel").Value == "viztags");
            if (linkElement != null && linkElement.Attribute("href") != null)
            {
                // The href must be an absolute URI, or the Uri constructor throws.
                TagUri = new Uri(linkElement.Attribute("href").Value);
            }
        }

        public override XDocument ToXDocument()
        {
            XDocument opensearch = base.ToXDocument();

            XNamespace assetmedianamespace = AssetSearchConstants.MediaTypeExtensionNs;
            XNamespace atomNamespace = AssetSearchConstants.AtomNs;

            var mediaElement = new XElement(assetmedianamespace + "media");
            // Media must be set before this call; an empty list still writes an empty media
            // element.
            foreach (var media in Media)
            {
                mediaElement.Add(new XElement(assetmedianamespace + "supports", media));
            }

            if (TagUri != null)
            {
                opensearch.Root.Add(new XElement(atomNamespace + "link", new XAttribute("rel", "viztags"), new XAttribute("href", TagUri.ToString()), new XAttribute("type", "application/atomcat+xml")));
            }

            // The media element is added after the optional tag link, so it is always the root's
            // last child.
            opensearch.Root.Add(mediaElement);
            return opensearch;
        }

        /// <summary>
        /// Adds to the base class's template list, so the template is included when the base writes
        /// its URL elements.
        /// </summary>
        public void AddTemplate(OpenSearchUrlTemplate template)
        {
            Urls.Add(template);
        }
    }
}
