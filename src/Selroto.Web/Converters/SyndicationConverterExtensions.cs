using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Text.RegularExpressions;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Selroto.Data.Models;
using Selroto.Utilities;
using Selroto.Vdf;
using Selroto.Vdf.Serializing;

namespace Selroto.Web.Converters
{
    public static class SyndicationConverterExtensions
    {
        private static readonly XNamespace VcpNamespace = "http://www.selroto.com/vcp";
        private static readonly XNamespace VaExt = XNamespace.Get("http://www.selroto.com/atom-ext");

        /// <summary>
        /// Makes a syndication item of the external ID.
        /// </summary>
        /// <param name="externalId">The external ID.</param>
        /// <param name="baseUri">The base Uri.</param>
        /// <returns>The syndication item.</returns>
        public static SyndicationItem ToSyndicationItem(this ExternalId externalId, Uri baseUri)
        {
            var item = new SyndicationItem();
            Uri modelUri;
            // The id joins three parts with "-". For example, TemplateId 7, concept "A" and
            // variant "B" give "urn:external:dbid:7-A-B". Parts that contain "-" cannot be split
            // apart again.
            item.Id = new StringBuilder("urn:external:dbid:").Append(externalId.TemplateId).Append("-").Append(externalId.ConceptName).Append("-").Append(externalId.VariantName).ToString();
            item.Title = new TextSyndicationContent(externalId.Description);
            // With the Uri(Uri, string) constructor, relative resolution drops the last path
            // segment of baseUri unless baseUri ends with "/". Because of this, the base must end
            // with a slash to keep its full path.
            modelUri = new Uri(baseUri, string.Format("templates/{0}/model/{1}/{2}", externalId.TemplateId, externalId.ConceptName, externalId.VariantName));
            item.Links.Add(new SyndicationLink(modelUri) { RelationshipType = "alternate", MediaType = "application/vnd.selroto.model+xml" });
            // The external id and continue count go in the vcp namespace. The pilotdbid extension,
            // which uses atom-ext, is not written for external IDs.
            item.ElementExtensions.Add(new XElement(VcpNamespace + "external_id", externalId.ExtId));
            item.ElementExtensions.Add(GetContinueCountElementExtension(externalId.ContinueCount));
            return item;
        }

        /// <summary>
        /// Makes a syndication item of the DataElement.
        /// </summary>
        /// <param name="element">The dataelement.</param>
        /// <param name="baseUri">The base Uri.</param>
        /// <returns>The syndication item.</returns>
        public static SyndicationItem ToSyndicationItem(this DataElement element, Uri baseUri)
        {
            var linkManager = new LinkManager(baseUri);
            List<SyndicationLink> linkList = linkManager.GetElementLinks(element);
            SyndicationItem item = GetItemWithLinks("urn:dataelement:dbid:" + element.InstanceId, element.Description, element.SavedDate, linkList, linkManager.GetMedia(element));

            // These extensions must be added after GetItemWithLinks has put the media extension in
            // place. That keeps media first, which is where GetThumbnailUri looks for it.
            item.ElementExtensions.Add(GetContinueCountElementExtension(element.ContinueCount));
            item.ElementExtensions.Add(new XElement(VaExt + "pilotdbid", element.InstanceId));
            
            if (element.Payload != null)
            {
                // This sets ModelUri on the caller's Payload object before it is serialized, so
                // the change stays on the element after this call. The URI points at
                // "templates/{id}/model", and ToDataElement parses the template id back out of it.
                element.Payload.ModelUri = new Uri(baseUri, string.Format("templates/{0}/model", element.TemplateId));
                XElement payloadXElement = XElement.Parse(element.Payload.ToString());
                item.Content = new XmlSyndicationContent("application/vnd.selroto.payload+xml", new SyndicationElementExtension(payloadXElement));
            }
            return item;
        }

        /// <summary>
        /// Converts the dataelement.
        /// </summary>
        /// <param name="element">The dataelement.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">The dataelement is missing neccessary links.</exception>
        public static SyndicationItem ToSyndicationItem(this DataElement element)
        {
            if (element.EditUri != null)
            {
                return element.ToSyndicationItem(new Uri(element.EditUri.AbsoluteUri.Replace(element.EditUri.AbsolutePath, "/")));
            }
            if (element.SaveAsNewUri != null)
            {
                return element.ToSyndicationItem(new Uri(element.SaveAsNewUri.AbsoluteUri.Replace(element.SaveAsNewUri.AbsolutePath, "/")));
            }

            // Without either URI no base can be derived, so callers must set at least one of them.
            throw new ArgumentException("The dataelement is missing neccessary links.");
        }

        /// <summary>
        /// Makes a syndication item of the template.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="baseUri">The base Uri.</param>
        /// <returns>The syndication item.</returns>
        public static SyndicationItem ToSyndicationItem(this Template template, Uri baseUri)
        {
            var linkManager = new LinkManager(baseUri);
            SyndicationItem syndicationItem = GetItemWithLinks("urn:template:dbid:" + template.TemplateId, template.Description, template.SavedDate, linkManager.GetTemplateLinks(template), linkManager.GetMedia(template));

            syndicationItem.ElementExtensions.Add(new XElement(VaExt + "pilotdbid", template.TemplateId));
            AddTagsToSyndicationItem(syndicationItem, template.Tags);

            if (template.Model != null)
            {
                var sBuilder = new StringBuilder();
                // The model goes through a StringBuilder and is parsed again, so the content can
                // be wrapped as an XElement extension.
                using (XmlWriter writer = XmlWriter.Create(sBuilder))
                {
                    Uri masterTemplate = linkManager.GetMasterTemplateUri(template);

                    // A "master_template" link is written into the model alongside its own links.
                    VdfSerializer.WriteModelWithExtraLinks(template.Model, writer, new KeyValuePair<string, Uri>("master_template", masterTemplate));
                    // The writer is closed before the builder is read so all buffered output is
                    // flushed. Otherwise Parse could see incomplete XML.
                    writer.Close();
                    var xmldata = XElement.Parse(sBuilder.ToString());

                    syndicationItem.Content = new XmlSyndicationContent("application/vnd.selroto.model+xml", new SyndicationElementExtension(xmldata));
                }
            }
            return syndicationItem;
        }

        /// <summary>
        /// Makes a syndication item of the template.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <returns>
        /// A syndication item.
        /// </returns>
        public static SyndicationItem ToSyndicationItem(this Template template)
        {
            // This uses the same derivation as for data elements. TemplateUri must be set, because
            // there is no fallback URI.
            return template.ToSyndicationItem(new Uri(template.TemplateUri.AbsoluteUri.Replace(template.TemplateUri.AbsolutePath, "/")));
        }

        /// <summary>
        /// Makes a syndication item of the dataelementinfo.
        /// </summary>
        /// <param name="element">The dataelementinfo.</param>
        /// <param name="baseUri">The base Uri.</param>
        /// <returns>The syndication item.</returns>
        public static SyndicationItem ToSyndicationItem(this DataElementInfo element, Uri baseUri)
        {
            var linkManager = new LinkManager(baseUri);
            
            List<SyndicationLink> linkList = linkManager.GetElementLinks(element);
            SyndicationItem item = GetItemWithLinks("urn:dataelement:dbid:" + element.InstanceId, element.Description, element.SavedDate, linkList, linkManager.GetMedia(element));

            item.ElementExtensions.Add(new XElement(VaExt + "pilotdbid", element.InstanceId));
            // The payload is linked rather than embedded. Readers get it through GetPayloadUri.
            item.Content = SyndicationContent.CreateUrlContent(new Uri(baseUri, string.Format("dataelements/{0}/payload", element.InstanceId)), "application/vnd.selroto.payload+xml");

            return item;
        }

        /// <summary>
        /// Makes a syndication item of the template.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="baseUri">The base URI.</param>
        /// <param name="conceptId">The concept identifier.</param>
        /// <returns>
        /// The syndication item.
        /// </returns>
        public static SyndicationItem ToSyndicationItem(this TemplateInfo template, Uri baseUri, string conceptId)
        {
            var linkManager = new LinkManager(baseUri);

            List<SyndicationLink> linkList = linkManager.GetTemplateInfoLinks(template, conceptId);
            SyndicationItem item = GetItemWithLinks("urn:template:dbid:" + template.TemplateId, template.Description, template.SavedDate, linkList, linkManager.GetMedia(template));

            item.ElementExtensions.Add(new XElement(VaExt + "pilotdbid", template.TemplateId));
            // Only object-based templates get model content. Other templates have no content at
            // all.
            item.Content = template.IsObjectBased ? SyndicationContent.CreateUrlContent(new Uri(baseUri, string.Format("templates/{0}/model", template.TemplateId)), "application/vnd.selroto.model+xml") : null;

            AddTagsToSyndicationItem(item, template.Tags);

            return item;
        }

        /// <summary>
        /// Makes a syndication item of the template.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="baseUri">The base Uri.</param>
        /// <returns>The syndication item.</returns>
        public static SyndicationItem ToSyndicationItem(this TemplateInfo template, Uri baseUri)
        {
            // An empty concept id is passed to the link builder when no concept applies.
            return template.ToSyndicationItem(baseUri, string.Empty);
        }

        /// <summary>
        /// Converts template concept info into a syndication item.
        /// </summary>
        /// <param name="templateConcept">The template concept.</param>
        /// <param name="baseUri">The base URI.</param>
        /// <returns>The syndication item.</returns>
        public static SyndicationItem ToSyndicationItem(this TemplateConceptInfo templateConcept, Uri baseUri)
        {
            var linkManager = new LinkManager(baseUri);

            List<SyndicationLink> linkList = linkManager.GetTemplateConceptLinks(templateConcept);
            
            // A concept info has no saved date, so the current UTC time is used as the updated
            // time.
            SyndicationItem item = GetItemWithLinks("urn:concept:dbid:" + templateConcept.ConceptId, templateConcept.ConceptName, DateTime.UtcNow, linkList, linkManager.GetMedia(templateConcept));

            item.ElementExtensions.Add(new XElement(VaExt + "pilotdbid", templateConcept.ConceptId));

            return item;
        }

        /// <summary>
        /// Converts a syndication item into a template concept.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public static TemplateConceptInfo ToTemplateConceptInfo(this SyndicationItem item)
        {
            var templateConcept = new TemplateConceptInfo
                                      {
                                          ConceptId = GetDbIdFromElementExtension(item),
                                          ConceptName = item.Title.Text,
                                          ThumbnailUri = GetThumbnailUri(item)
                                      };

            // The template link is the "alternate" relation. The template id is filled in only
            // when that link exists. Otherwise TemplateId stays unset.
            var templateLink = item.Links.FirstOrDefault(link => link.RelationshipType == "alternate");
            templateConcept.TemplateUri = templateLink != null ? templateLink.Uri : null;

            if (templateConcept.TemplateUri != null)
            {
                templateConcept.TemplateId = GetTemplateIdFromTemplateUri(templateConcept.TemplateUri.ToString());
            }

            return templateConcept;
        }

        /// <summary>
        /// Converts the syndication item to a DataElement.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public static DataElement ToDataElement(this SyndicationItem item)
        {
            var element = new DataElement
            {
                InstanceId = GetDbIdFromElementExtension(item),
                Description = item.Title.Text,
                SavedDate = item.LastUpdatedTime.DateTime,
            };
            // Missing links leave the matching URIs null instead of throwing.
            SyndicationLink selfLink = item.Links.FirstOrDefault(link => link.RelationshipType == "self");
            SyndicationLink templateLink = item.Links.FirstOrDefault(link => link.RelationshipType == "template");
            SyndicationLink thumbnailFeedLink = item.Links.FirstOrDefault(link => link.RelationshipType == "thumbnailfeed");

            element.ThumbnailUri = GetThumbnailUri(item);
            element.EditUri = selfLink != null ? selfLink.Uri : null;
            element.TemplateUri = templateLink != null ? templateLink.Uri : null;
            element.ThumbnailsUri = thumbnailFeedLink != null ? thumbnailFeedLink.Uri : null;

            if (item.Content is XmlSyndicationContent && item.Content.Type.Equals("application/vnd.selroto.payload+xml"))
            {
                // The content reader is placed on the content wrapper, so FirstNode is the payload
                // element inside it. If the wrapper is empty, no payload is set and TemplateId
                // stays unset.
                XNode xnode = XElement.Load((item.Content as XmlSyndicationContent).GetReaderAtContent()).FirstNode;
                if (xnode != null)
                {
                    XmlReader reader = xnode.CreateReader();

                    element.Payload = VdfSerializer.ReadPayload(reader);
                    // The template id comes from the payload's model URI. It is empty if that URI
                    // has no "/templates/{id}/model" part.
                    element.TemplateId = GetTemplateIdFromPayloadModelUri(element.Payload.ModelUri.ToString());
                }
            }

            return element;
        }

        /// <summary>
        /// Converts the syndication item to a DataElementInfo.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public static DataElementInfo ToDataElementInfo(this SyndicationItem item)
        {
            SyndicationLink selfLink = item.Links.FirstOrDefault(link => link.RelationshipType == "self");
            SyndicationLink thumbnailFeedLink = item.Links.FirstOrDefault(link => link.RelationshipType == "thumbnailfeed");

            return new DataElementInfo
            {
                InstanceId = GetDbIdFromElementExtension(item),
                Description = item.Title.Text,
                SavedDate = item.LastUpdatedTime.DateTime,

                DataElementUri = selfLink != null ? selfLink.Uri : null,
                ThumbnailUri = GetThumbnailUri(item),
                ThumbnailsUri = thumbnailFeedLink != null ? thumbnailFeedLink.Uri : null,
                PayloadUri = GetPayloadUri(item)
            };
        }

        /// <summary>
        /// Convert the SyndicationItem to a List of DataElmentInfo's
        /// </summary>
        /// <param name="feed">The SyndicationFeed.</param>
        /// <returns></returns>
        public static List<DataElementInfo> ToDataElementInfoList(this SyndicationFeed feed)
        {
            return feed.Items.Select(item => item.ToDataElementInfo()).ToList();
        }

        /// <summary>
        /// Convert the SyndicationItem to a List of Concepts
        /// </summary>
        /// <param name="feed">The SyndicationFeed.</param>
        /// <returns></returns>
        public static List<Concept> ToConceptList(this SyndicationFeed feed)
        {
            return feed.Items.Select(item => item.ToConcept()).ToList();
        }

        /// <summary>
        /// Convert a SyndicationItem to a Concept
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public static Concept ToConcept(this SyndicationItem item)
        {
            return new Concept
            {
                Id = GetDbIdFromElementExtension(item),
                Name = item.Title.Text,
                TemplatesUri = (item.Links.First(link => link.RelationshipType == "template")).Uri
            };
        }

        /// <summary>
        /// Converts the syndication item to a TemplateInfo.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public static TemplateInfo ToTemplateInfo(this SyndicationItem item)
        {
            return new TemplateInfo
            {
                TemplateId = GetDbIdFromElementExtension(item),
                Description = item.Title.Text,
                SavedDate = item.LastUpdatedTime.DateTime,

                ThumbnailUri = GetThumbnailUri(item),
                TemplateUri = (item.Links.First(link => link.RelationshipType == "self")).Uri
            };
        }

        /// <summary>
        /// Converts the syndication item to a Template.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public static Template ToTemplate(this SyndicationItem item)
        {
            // First throws InvalidOperationException if any of the alternate, self or
            // saveDataElement links is missing. All three are required on a template entry; the
            // updatescript link is optional.
            SyndicationLink updateScriptLink = item.Links.FirstOrDefault(link => link.RelationshipType == "updatescript");
            var template = new Template
            {
                TemplateId = GetDbIdFromElementExtension(item),
                Description = item.Title.Text,
                SavedDate = item.LastUpdatedTime.DateTime,

                ThumbnailUri = GetThumbnailUri(item),
                UpdateScriptUri = updateScriptLink != null ? updateScriptLink.Uri : null,
                ModelUri = (item.Links.First(link => link.RelationshipType == "alternate")).Uri,
                TemplateUri = (item.Links.First(link => link.RelationshipType == "self")).Uri,
                SaveElementUri = (item.Links.First(link => link.RelationshipType == "saveDataElement")).Uri
            };
            // This is true only when an updatescript link exists.
            template.HasUpdateScript = template.UpdateScriptUri != null;

            if (item.Content is XmlSyndicationContent && item.Content.Type.Equals("application/vnd.selroto.model+xml"))
            {
                // First throws if the content has no child whose local name is "model". The
                // namespace is not checked here.
                XElement xml = (XElement.Load((item.Content as XmlSyndicationContent).GetReaderAtContent())).Elements().First(c => c.Name.LocalName.Equals("model"));
                if (xml != null)
                {
                    XmlReader reader = xml.CreateReader();
                    template.Model = VdfSerializer.ReadModel(reader);
                }
            }

            return template;
        }

        /// <summary>
        /// Convert the SyndicationItem to a List of TemplateInfo's
        /// </summary>
        /// <param name="feed">The SyndicationFeed.</param>
        /// <returns></returns>
        public static List<TemplateInfo> ToTemplateInfoList(this SyndicationFeed feed)
        {
            return feed.Items.Select(item => item.ToTemplateInfo()).ToList();
        }

        /// <summary>
        /// Gets the data of SyndicationItem with type of "application/vnd.selroto.payload+xml" 
        /// </summary>
        /// <param name="item">The SyndicationItem.</param>
        /// <returns>Payload.</returns>
        public static Payload GetPayloadContent(this SyndicationItem item)
        {
            if (item.Content is XmlSyndicationContent && item.Content.Type.Equals("application/vnd.selroto.payload+xml"))
            {
                // Unlike ToTemplate, the payload element must be in VdfConstants.VizNs. If it is
                // not found, null is returned.
                XElement xml = (XElement.Load((item.Content as XmlSyndicationContent).GetReaderAtContent())).Element(VdfConstants.VizNs + "payload");
                if (xml != null)
                {
                    return VdfSerializer.ReadPayload(xml.CreateReader());
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the payload to the syndication item as a syndication element extension.
        /// </summary>
        /// <param name="item">The syndication item.</param>
        /// <param name="payload">The payload.</param>
        public static void SetPayloadContent(this SyndicationItem item, Payload payload)
        {
            XElement payloadXElement = XElement.Parse(payload.ToString());
            item.Content = new XmlSyndicationContent("application/vnd.selroto.payload+xml", new SyndicationElementExtension(payloadXElement));
        }

        /// <summary>
        /// Makes a syndication item of the tag.
        /// </summary>
        /// <param name="tag">The Tag.</param>
        /// <param name="baseUri">The base Uri.</param>
        /// <param name="hasvaextNamespace">if set to <c>true</c> [hasvaext namespace].</param>
        /// <returns>
        /// The syndication item.
        /// </returns>
        public static SyndicationItem ToSyndicationItem(this Tag tag, Uri baseUri, bool hasvaextNamespace = false)
        {
            var item = new SyndicationItem();
            if (!hasvaextNamespace)
            {
                // This declares the "vaext" prefix for the atom-ext namespace on the entry.
                // Callers whose feed already declares it pass true so the declaration is not
                // repeated.
                item.AttributeExtensions.Add(new XmlQualifiedName("vaext", "http://www.w3.org/2000/xmlns/"), "http://www.selroto.com/atom-ext");
            }
            
            // The tag id is used unchanged as the entry id and also as the last segment of the
            // self link.
            item.Id = tag.Id;
            item.Title = new TextSyndicationContent(tag.Name);
            // The updated time is written in UTC regardless of the Kind of tag.UpdatedDate.
            item.LastUpdatedTime = tag.UpdatedDate.ToUniversalTime();

            // The template count is written as vaext:count.
            item.ElementExtensions.Add(new SyndicationElementExtension("count", "http://www.selroto.com/atom-ext", tag.TemplatesCount));

            // This is plain string concatenation, not URI resolution. baseUri must already end
            // with "/", or "tags/" gets joined straight onto its last segment.
            var selfLink = new Uri(baseUri + "tags/" + item.Id);
            item.Links.Add(new SyndicationLink(selfLink, "self", string.Empty, "application/atom+xml;type=entry", 0));

            return item;
        }

        #region private methods

        /// <summary>
        /// Gets the database id from the element extension.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The db id.</returns>
        internal static string GetDbIdFromElementExtension(SyndicationItem item)
        {
            // The extension is matched by both namespace and local name "pilotdbid". When it is
            // missing, the id falls back to the last colon-separated part of the entry id.
            var elementExtension = item.ElementExtensions.FirstOrDefault(ext => ext.OuterNamespace.Equals(VaExt.NamespaceName) && ext.OuterName.Equals("pilotdbid"));
                
            return elementExtension == null ? GetDbIdFromIdTag(item.Id) : elementExtension.GetObject<XElement>().Value;
        }

        /// <summary>
        /// Gets the template id from a payload model URI.
        /// </summary>
        /// <param name="uri">The URI</param>
        /// <returns>The template id.</returns>
        internal static string GetTemplateIdFromPayloadModelUri(string uri)
        {
            string regex = @".*?\/templates\/(.*?)\/model";
            return GetTemplateIdFromRegex(regex, uri);
        }

        /// <summary>
        /// Gets the template id from a template URI.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <returns>The template id.</returns>
        internal static string GetTemplateIdFromTemplateUri(string uri)
        {
            string regex = @".*?\/templates\/(\d+)";
            return GetTemplateIdFromRegex(regex, uri);
        }

        /// <summary>
        /// Gets the thumbnail URI of the syndication item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The thumbnail URI.</returns>
        private static Uri GetThumbnailUri(SyndicationItem item)
        {
            // Only the first element extension is read as the thumbnail. GetItemWithLinks adds the
            // media extension before any other extension, so it is first whenever media exists. If
            // there is no media, whatever extension comes first is read, and it gives a thumbnail
            // only if it has a "url" attribute.
            SyndicationElementExtension elementExtension = item.ElementExtensions.FirstOrDefault();
            if (elementExtension != null)
            {
                XElement media = elementExtension.GetObject<XElement>();
                if (media != null)
                {
                    XAttribute url = media.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals("url"));
                    return url == null ? null : new Uri(url.Value);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the payload URI.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        private static Uri GetPayloadUri(SyndicationItem item)
        {
            // Only URL (out-of-line) content gives a payload URI. Inline XML content gives null.
            return !(item.Content is UrlSyndicationContent) ? null : (item.Content as UrlSyndicationContent).Url;
        }

        /// <summary>
        /// Gets the template id from a regular expression.
        /// </summary>
        /// <param name="regex">The regular expression.</param>
        /// <param name="uri">The URI.</param>
        /// <returns>The template id.</returns>
        private static string GetTemplateIdFromRegex(string regex, string uri)
        {
            // The match ignores case, so "/Templates/" also matches.
            var r = new Regex(regex, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            Match m = r.Match(uri);

            // An empty string, not null, is returned when the URI does not match.
            string templateId = string.Empty;
            if (m.Success)
            {
                templateId = m.Groups[1].ToString();
            }

            return templateId;
        }

        /// <summary>
        /// Make a syndication item with a list of syndication links.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="description">The description.</param>
        /// <param name="date">The date.</param>
        /// <param name="linkList">The link list.</param>
        /// <param name="mediaExtension">The media extension.</param>
        /// <returns>The syndication item.</returns>
        private static SyndicationItem GetItemWithLinks(string id, string description, DateTime date, IEnumerable<SyndicationLink> linkList, XElement mediaExtension)
        {
            var item = new SyndicationItem
            {
                Id = id,
                Title = new TextSyndicationContent(description),
                LastUpdatedTime = date
            };

            // A null media element is skipped, so the item then has no thumbnail extension.
            if (mediaExtension != null)
            {
                item.ElementExtensions.Add(mediaExtension);
            }

            foreach (SyndicationLink link in linkList)
            {
                item.Links.Add(link);
            }

            return item;
        }

        /// <summary>
        /// Create the continue count element extension with a string.
        /// </summary>
        /// <param name="continueCount">The continue count.</param>
        /// <returns>
        /// The continue count element extension.
        /// </returns>
        private static XElement GetContinueCountElementExtension(string continueCount)
        {
            // A null continue count gives an empty element.
            return new XElement(VcpNamespace + "continue_count", continueCount);
        }

        /// <summary>
        /// Adds the tags to syndication item as categories.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="tags">The tags.</param>
        private static void AddTagsToSyndicationItem(SyndicationItem item, IEnumerable<Tag> tags)
        {
            if (tags == null)
            {
                return;
            }

            foreach (var tag in tags)
            {
                // Each tag becomes a category: its id is the term, this fixed URI is the scheme,
                // and its name is the label. A null tag list adds nothing.
                item.Categories.Add(new SyndicationCategory(tag.Id, "http://www.selroto.com/types/pilot/template/tag", tag.Name));
            }
        }

        /// <summary>
        /// Gets the database id from the id tag of the syndication item.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>The db id.</returns>
        private static string GetDbIdFromIdTag(string id)
        {
            // For example, "urn:template:dbid:42" gives "42". A null or empty id gives an empty
            // string.
            return string.IsNullOrEmpty(id) ? string.Empty : id.Split(':').Last();
        }

        #endregion
    }
}
