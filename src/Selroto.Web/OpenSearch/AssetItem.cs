/*
 * Builds an asset view of one syndication item. The constructor hands the item to the base class,
 * then fills its properties from several places in the item: links by rel, Media RSS content and
 * group elements, namespaced extension elements and the item content. Most of the static readers
 * return null, zero or empty when their data is absent. The last two calls read properties that
 * earlier lines set. UpdatePropertiesAffectedByContent may replace MediaUri and PreviewUri, and it
 * may build a second AssetItem from the content text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Selroto.Web.OpenSearch
{
    public class AssetItem : BaseItem
    {
        /// <summary>
        /// Sets none of this class's properties; the ones with public setters can be filled in
        /// afterwards.
        /// </summary>
        public AssetItem()
        {
        }

        public AssetItem(SyndicationItem item)
            : base(item)
        {
            // The preview is the narrowest mp4 content element, so both preview values stay unset
            // when the item has none.
            var previewMediaElement = GetPreviewMediaElement(item);
            if (previewMediaElement != null)
            {
                PreviewUri = GetUrlAttribute(previewMediaElement);
                // A preview element with no duration attribute gets a zero duration rather than
                // null.
                PreviewDuration = GetDurationFromMediaContentElement(previewMediaElement) ?? TimeSpan.Zero;
            }

            // Falls back in order: URL content first, then the default Media RSS content url, then
            // the link whose rel is "media".
            MediaUri = GetMediaUri(item);
            AssetUri = GetLink(item, "self");
            PersonUri = GetLink(item, "person");
            PlayableRelativeTimelineUri = GetLink(item, "overlay-timeline");
            CropIngestUri = GetLink(item, "crop_ingest");
            DescribedByUri = GetLink(item, "describedby");
            TransferMediaUri = GetLink(item, "transfer-media");
            MediaType = GetMediaType(item);
            Duration = GetDuration(item);
            HasSoundChannels = GetHasSoundChannels(item);
            FrameRate = GetFrameRate(item);
            Categories = GetCategories(item);
            // Holds the whole item serialized as Atom 1.0, so the raw entry can be kept or passed
            // on without the parsed form.
            AssetXml = GetAssetXml(item);
            // These two run last because UpdatePropertiesAffectedByContent reads MediaUri,
            // MediaType and PreviewUri as assigned above.
            SetInvokerLinks(item);
            UpdatePropertiesAffectedByContent(item);
        }

        public double FrameRate { get; private set; }

        public Uri DescribedByUri { get; private set; }

        /// <summary>
        /// May be filled later from the low-res half of viz video content when no Media RSS preview
        /// was found.
        /// </summary>
        public Uri PreviewUri { get; set; }

        public TimeSpan PreviewDuration { get; set; }

        public Uri PersonUri { get; private set; }

        public string AssetXml { get; set; }

        public Uri PlayableRelativeTimelineUri { get; private set; }

        public Uri CropIngestUri { get; private set; }

        public Uri TransferMediaUri { get; private set; }

        public string MediaType { get; set; }

        public Uri EasycutInvokerUri { get; private set; }

        public Uri PrecutInvokerUri { get; private set; }

        public Uri MediaStudioInvokerUri { get; private set; }

        public TimeSpan Duration { get; private set; }

        public bool HasSoundChannels { get; private set; }

        /// <summary>
        /// For video this is a "|"-prefixed path or URI; for image or audio content it is the raw
        /// content text; it is null when nothing applies.
        /// </summary>
        public string LocalPreviewVizEngineSendValue { get; private set; }

        /// <summary>
        /// Stays null when the item has no content.
        /// </summary>
        public string ContentType { get; private set; }
        
        public Collection<AssetCategory> Categories { get; private set; }

        /// <summary>
        /// Checks the Media RSS groups in order. Within a group, the first child whose isDefault is
        /// "1" or "true" decides the result: channels="2" gives true, while channels="0" or a
        /// missing channels attribute gives false. When no group has such a child, the result is
        /// false.
        /// </summary>
        private static bool GetHasSoundChannels(SyndicationItem item)
        {
            foreach (SyndicationElementExtension element in item.ElementExtensions)
            {
                if (element.OuterName != "group" || element.OuterNamespace != "http://search.yahoo.com/mrss/")
                {
                    continue;
                }
                var xElements = element.GetObject<XElement>().Elements();
                foreach (var xElement in xElements)
                {
                    if(xElement.Attributes().Any(attr => attr.Name == "isDefault" && (attr.Value == "1" || attr.Value == "true")))
                    {
                        return xElement.Attributes().Any(attr => (attr.Name == "channels" && attr.Value != "0"));
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps content with both a width and a "video/mp4…" type and sorts it by ascending width.
        /// With widths 1920 and 640, the 640 element wins. A width that is not an integer string
        /// makes Convert.ToInt32 throw, and the constructor fails with it.
        /// </summary>
        private static XElement GetPreviewMediaElement(SyndicationItem item)
        {
            return GetMrssElements(item, "content")
                .Where(c => c.Attribute("width") != null && c.Attribute("type") != null && c.Attribute("type").Value.StartsWith("video/mp4"))
                .OrderBy(c => Convert.ToInt32(c.Attribute("width").Value))
                .FirstOrDefault();
        }

        private static string GetMediaType(SyndicationItem item)
        {
            // Uses the first extension element named "media" in the media type namespace; only
            // when none exists is the type guessed from the content type.
            var mediaTypeElement = item.ElementExtensions.Select(e => e.GetObject<XElement>()).FirstOrDefault(x => x.Name.Equals(XName.Get("media", AssetSearchConstants.MediaTypeExtensionNs)));
            if (mediaTypeElement == null)
            {
                return GetMediaTypeFromContent(item);
            }
            return mediaTypeElement.Value;
        }

        private static Uri GetMediaUri(SyndicationItem item)
        {
            return GetUrlContent(item) ?? GetMediaRssDefaultContentUrl(item) ?? GetLink(item, "media");
        }

        private static Uri GetUrlContent(SyndicationItem item)
        {
            if (item.Content is UrlSyndicationContent)
            {
                return (item.Content as UrlSyndicationContent).Url;
            }
            return null;
        }

        private static Uri GetMediaRssDefaultContentUrl(SyndicationItem item)
        {
            return GetUrlAttribute(GetMediaRssDefaultContentElement(item));
        }

        /// <summary>
        /// Parses with the invariant culture, so "29.97" reads as 29.97 whatever the server culture
        /// is. A missing attribute gives 0, and non-numeric text throws.
        /// </summary>
        private static double GetFrameRate(SyndicationItem item)
        {
            var mediaContentElement = GetMediaRssDefaultContentElement(item);
            if (mediaContentElement != null && mediaContentElement.Attribute("framerate") != null)
            {
                return double.Parse(mediaContentElement.Attribute("framerate").Value, CultureInfo.InvariantCulture);
            }
            return 0;
        }

        /// <summary>
        /// The Media RSS duration attribute is seconds and may be fractional ("12.5" gives 12.5 s).
        /// The core extension fallback must be whole seconds ("90" gives 1:30). Missing or
        /// unparsable values give zero.
        /// </summary>
        private static TimeSpan GetDuration(SyndicationItem item)
        {
            var originalGetDuration = GetDurationFromMediaContentElement(GetMediaRssDefaultContentElement(item));
            if (originalGetDuration != null)
            {
                return originalGetDuration.Value;
            }
            XName extensionDurationElementName = XName.Get("duration", AssetSearchConstants.ArdomeCoreNs);
            XElement durationElement = GetExtensionElements(item, extensionDurationElementName).FirstOrDefault();
            if (durationElement == null)
            {
                return TimeSpan.Zero;
            }
            int durationElementInSeconds;
            if (!int.TryParse(durationElement.Value, out durationElementInSeconds))
            {
                return TimeSpan.Zero;
            }
            return new TimeSpan(0, 0, durationElementInSeconds);
        }

        private static TimeSpan? GetDurationFromMediaContentElement(XElement mediaElement)
        {
            if (mediaElement != null && mediaElement.Attribute("duration") != null)
            {
                return TimeSpan.FromSeconds(double.Parse(mediaElement.Attribute("duration").Value,CultureInfo.InvariantCulture));
            }
            return null;
        }

        /// <summary>
        /// Viz video content of the form "high|low" fills both out values and returns "|" plus the
        /// low-res path; any other number of parts returns the text as is, with both outs left
        /// null. Image and audio return their raw text; other or non-XML content gives null.
        /// </summary>
        private static string GetLocalPreviewVizEngineSendValueFromContent(SyndicationItem item, out string highres, out string lowres)
        {
            highres = null;
            lowres = null;
            XmlSyndicationContent syndicationContent = item.Content as XmlSyndicationContent;
            if (syndicationContent != null)
            {
                switch (syndicationContent.Type)
                {
                    case "application/vnd.selroto.viz.video":
                        string contentString = syndicationContent.GetReaderAtContent().ReadString();
                        var uris = contentString.Split(new[] { '|' });
                        if (2 == uris.Length)
                        {
                            highres = uris[0];
                            lowres = uris[1];
                            // The leading "|" gives this the same shape as the value
                            // UpdatePropertiesAffectedByContent builds from a video URI.
                            return ("|" + ConvertSmbUri(lowres));
                        }
                        else return contentString;
                    case "application/vnd.selroto.viz.image":
                    case "application/vnd.selroto.viz.audio":
                        return syndicationContent.GetReaderAtContent().ReadString();
                    default:
                        break;
                }
            }
            return null;
        }

        private static string ConvertSmbUri(string uriString)
        {
            string converted = uriString;
            Uri uri;
            if (Uri.TryCreate(uriString, UriKind.Absolute, out uri))
            {
                if ("smb" == uri.Scheme)
                {
                    converted =  @"\\" + uri.Host + uri.AbsolutePath.Replace('/', '\\');
                }
            }
            return converted;
        }

        /// <summary>
        /// Maps the content type onto "video", "image" or "audio" by its prefix or its viz type;
        /// with no content, or no match, it gives an empty string.
        /// </summary>
        private static string GetMediaTypeFromContent(SyndicationItem item)
        {
            SyndicationContent content = item.Content;
            if (content != null)
            {
                var itemType = content.Type;
                if (itemType.StartsWith("video/") || itemType == "application/vnd.selroto.viz.video")
                {
                    return "video";
                }
                if (itemType.StartsWith("image/") || itemType == "application/vnd.selroto.viz.image")
                {
                    return "image";
                }
                if (itemType.StartsWith("audio/") || itemType == "application/vnd.selroto.viz.audio")
                {
                    return "audio";
                }
            }
            return string.Empty;
        }

        private static Collection<AssetCategory> GetCategories(SyndicationItem item)
        {
            Collection<AssetCategory> categoryCollection = new Collection<AssetCategory>();
            foreach (var category in item.Categories)
            {
                // Categories without a name are dropped; scheme and label are copied even when
                // null.
                if (null != category.Name)
                {
                    var assetCategory = new AssetCategory(category.Name, category.Scheme, category.Label);
                    categoryCollection.Add(assetCategory);
                }
            }
            return categoryCollection;
        }

        private static string GetAssetXml(SyndicationItem item)
        {
            using (var stream = new MemoryStream())
            using (var xmlWriter = XmlWriter.Create(stream, new XmlWriterSettings() { Encoding = new UTF8Encoding() }))
            {
                item.SaveAsAtom10(xmlWriter);
                // Flushing before ToArray puts the writer's buffered output into the stream;
                // without it the string could be cut short.
                xmlWriter.Flush();
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private void UpdatePropertiesAffectedByContent(SyndicationItem item)
        {
            var preferredMediaUri = MediaUri;
            if (MediaType == "video")
            {
                // hack: always use preview video (unless missing)
                preferredMediaUri = PreviewUri ?? MediaUri;
            }

            string highres = null;
            string lowres = null;
            // Content is parsed only when there is no URI, so highres and lowres stay null
            // whenever a URI was found.
            var localPreviewVizEngineSendValue =  preferredMediaUri != null ? preferredMediaUri.AbsoluteUri : GetLocalPreviewVizEngineSendValueFromContent(item, out highres, out lowres);

            if (MediaType == "video")
            {
                if (preferredMediaUri != null)
                {
                    // Prefixes the URI so it matches the "|low" shape that video content produces.
                    localPreviewVizEngineSendValue = "|" + localPreviewVizEngineSendValue;
                }
                else
                {
                    Uri uri;
                    AssetItem assetItem;
                    if (MediaUri == null)
                    {
                        // A highres that is not an absolute URI, including null, goes to the
                        // fallback below.
                        if (Uri.TryCreate(highres, UriKind.Absolute, out uri) && MediaUri == null && uri != null)
                        {
                            MediaUri = uri;
                        }
                        else
                        {
                            try
                            {
                                // Treats highres as the XML of a further syndication item and
                                // borrows its MediaUri, which runs that item's full constructor.
                                // Any failure, including a null highres, is swallowed, and
                                // MediaUri stays null.
                                assetItem = new AssetItem(SyndicationItem.Load(new XmlTextReader(new StringReader(highres))));
                                MediaUri = assetItem.MediaUri;
                            }
                            catch
                            { }
                        }
                    }
                    Uri lowRes;
                    if (PreviewUri == null && Uri.TryCreate(lowres, UriKind.Absolute, out lowRes) && PreviewUri == null && lowRes != null)
                    {
                        PreviewUri = lowRes;
                    }
                }
            }
            LocalPreviewVizEngineSendValue = localPreviewVizEngineSendValue;
            if (item.Content != null)
            {
                ContentType = item.Content.Type;
            }
        }

        /// <summary>
        /// Each invoker URI is the first "invoker" link whose type contains that substring, so
        /// "application/vnd.selroto.easycut+xml" also counts as easycut; with no such link the URI
        /// is null.
        /// </summary>
        private void SetInvokerLinks(SyndicationItem assetItem)
        {
            // Links without a rel value are skipped, and invoker links that lack a type match no
            // media-type filter below.
            IEnumerable<SyndicationLink> invokerLinks = assetItem.Links.Where(l => l.RelationshipType == "invoker");
            this.EasycutInvokerUri =
                invokerLinks.Where(l => l.MediaType != null && l.MediaType.Contains("application/vnd.selroto.easycut"))
                    .Select(l => l.Uri)
                    .FirstOrDefault();
            this.PrecutInvokerUri =
                invokerLinks.Where(l => l.MediaType != null && l.MediaType.Contains("application/vnd.selroto.precut"))
                    .Select(l => l.Uri)
                    .FirstOrDefault();
            this.MediaStudioInvokerUri =
                invokerLinks.Where(l => l.MediaType != null && l.MediaType.Contains("application/vnd.selroto.mediastudio+html"))
                    .Select(l => l.Uri)
                    .FirstOrDefault();
        }
    }
}
