using System;
using System.Collections.Generic;
using System.ServiceModel.Syndication;
using System.Xml.Linq;
using Selroto.Data.Models;
using Selroto.Web.Utilities;

namespace Selroto.Web.Converters
{
    public class LinkManager
    {
        /// <summary>
        /// Both prefixes are fixed at construction and end in '/', so methods append ids without
        /// adding a separator.
        /// </summary>
        private readonly string elementPath;
        private readonly string templatePath;

        public LinkManager(System.Uri baseUri)
        {
            templatePath = baseUri + "templates/";
            elementPath = baseUri + "dataelements/";
        }

        /// <summary>
        ///     get the available links for a data element
        /// </summary>
        /// <param name="element">the data element</param>
        /// <returns>a list of links</returns>
        public List<SyndicationLink> GetElementLinks(DataElement element)
        {
            // The full link set for a saved element: self, the payload as alternate, its template,
            // and its thumbnail feed. The DataElement is accepted by the DataElementInfo overload
            // of GetThumbnailFeedLink.
            return new List<SyndicationLink>
                       {
                           new SyndicationLink(new Uri(elementPath + element.InstanceId), "self", string.Empty,
                                               MimeTypes.AtomEntry, 0),
                           new SyndicationLink(new Uri(elementPath + element.InstanceId + "/payload"), "alternate",
                                               string.Empty, MimeTypes.Payload, 0),
                           new SyndicationLink(new Uri(templatePath + element.TemplateId), "template", string.Empty,
                                               MimeTypes.AtomEntry, 0),
                           GetThumbnailFeedLink(element)
                       };
        }

        /// <summary>
        ///     get the media element
        /// </summary>
        /// <param name="element">the data element</param>
        /// <returns>a media element</returns>
        public XElement GetMedia(DataElementInfo element)
        {
            // The thumbnail sits under the element itself, e.g. id 42 gives
            // ".../dataelements/42/thumb".
            return YahooMediaRssHelper.CreateThumbnail(elementPath + element.InstanceId + "/thumb");
        }

        /// <summary>
        ///     get the media element
        /// </summary>
        /// <param name="template">the template</param>
        /// <returns>a media element</returns>
        public XElement GetMedia(TemplateInfo template)
        {
            return YahooMediaRssHelper.CreateThumbnail(templatePath + template.TemplateId + "/thumb");
        }

        /// <summary>
        ///     get the media element
        /// </summary>
        /// <param name="templateConceptInfo">the template concept</param>
        /// <returns>a media element</returns>
        public XElement GetMedia(TemplateConceptInfo templateConceptInfo)
        {
            // The concept is passed as a query parameter on the template thumbnail; TemplateId
            // "t1" and ConceptId "c2" give ".../templates/t1/thumb?concept=c2".
            return
                YahooMediaRssHelper.CreateThumbnail(templatePath + string.Format("{0}/thumb?concept={1}",
                                                                                 templateConceptInfo.TemplateId,
                                                                                 templateConceptInfo.ConceptId));
        }

        /// <summary>
        ///     get the data element links (without template links and payload)
        /// </summary>
        /// <param name="element">the data element</param>
        /// <returns>the links</returns>
        public List<SyndicationLink> GetElementLinks(DataElementInfo element)
        {
            // A lighter set for summaries, holding only the self link and the thumbnail feed, with
            // no payload or template link.
            return new List<SyndicationLink>
                       {
                           new SyndicationLink(new Uri(elementPath + element.InstanceId), "self", string.Empty,
                                               MimeTypes.AtomEntry, 0), GetThumbnailFeedLink(element)
                       };
        }

        /// <summary>
        ///     get the template links, excluding master template uri
        /// </summary>
        /// <param name="template">the template</param>
        /// <param name="conceptId">the id of the concept</param>
        /// <returns>a list of links</returns>
        public List<SyndicationLink> GetTemplateInfoLinks(TemplateInfo template, string conceptId)
        {
            // Returns only the self link and the thumbnail feed link; the result does not depend
            // on conceptId.
            return new List<SyndicationLink>
                       {
                           new SyndicationLink(new Uri(templatePath + template.TemplateId), "self", string.Empty,
                                               MimeTypes.AtomEntry, 0),
                           GetThumbnailFeedLink(template)
                       };
        }

        /// <summary>
        ///     get the template links, excluding master template uri
        /// </summary>
        /// <param name="template">the template</param>
        /// <returns>a list of links</returns>
        public List<SyndicationLink> GetTemplateLinks(Template template)
        {
            // Links are added in a fixed order: elements feed, thumbnail feed, model if
            // object-based, self, update script if present, and finally the save link.
            var links = new List<SyndicationLink>();

            AddElementsFeedLink(links, template.TemplateId);

            links.Add(GetThumbnailFeedLink(template));

            // Only object-based templates expose a model, served at ".../templates/{id}/model".
            if (template.IsObjectBased)
            {
                links.Add(new SyndicationLink(new Uri(templatePath + template.TemplateId + "/model"), "alternate",
                                              string.Empty,
                                              MimeTypes.Model, 0));
            }

            links.Add(new SyndicationLink(new Uri(templatePath + template.TemplateId), "self", string.Empty,
                                          MimeTypes.AtomEntry, 0));
            // The update script link is only added when the template reports that it has one.
            if (template.HasUpdateScript)
            {
                links.Add(new SyndicationLink(new Uri(templatePath + template.TemplateId + "/updatescript"),
                                              "updatescript", string.Empty, MimeTypes.Updatescript, 0));
            }

            // Saving targets the data element collection itself, with the trailing slash trimmed,
            // e.g. ".../dataelements", and carries a human-readable title.
            links.Add(new SyndicationLink(new Uri(elementPath.TrimEnd('/')), RelationTypes.SaveDataElement,
                                          "Save a data element based on this template", MimeTypes.AtomFeed, 0));

            return links;
        }

        /// <summary>
        ///     get template concept links
        /// </summary>
        /// <param name="templateConcept">the template concept</param>
        /// <returns>a list of links</returns>
        public List<SyndicationLink> GetTemplateConceptLinks(TemplateConceptInfo templateConcept)
        {
            return new List<SyndicationLink>
                       {
                           new SyndicationLink(new Uri(templatePath + templateConcept.TemplateId), "alternate",
                                               string.Empty, MimeTypes.AtomEntry, 0)
                       };
        }

        /// <summary>
        ///     get the master template uri
        /// </summary>
        /// <param name="template">the template</param>
        /// <returns>the master template uri</returns>
        public Uri GetMasterTemplateUri(Template template)
        {
            // The master template URI is not part of GetTemplateLinks and is only returned from
            // here.
            return new Uri(templatePath + template.TemplateId + "/master_template");
        }

        private void AddElementsFeedLink(List<SyndicationLink> list, string templateId)
        {
            // Only one trailing slash is dropped so the query attaches to the collection;
            // ".../dataelements/" with template "t1" gives ".../dataelements?template=t1".
            string elementPathWithoutTrailingSlash = elementPath.EndsWith("/")
                                                         ? elementPath.Substring(0, elementPath.Length - 1)
                                                         : elementPath;
            list.Add(new SyndicationLink(new Uri(elementPathWithoutTrailingSlash + "?template=" + templateId),
                                         "elements", string.Empty,
                                         MimeTypes.AtomFeed, 0));
        }

        private SyndicationLink GetThumbnailFeedLink(DataElementInfo element)
        {
            // Points at the element's thumbnail collection, served as an Atom feed under the
            // thumbnailfeed relation.
            return new SyndicationLink(new Uri(elementPath + element.InstanceId + "/thumbnails"),
                                       RelationTypes.ThumbnailFeed, string.Empty, MimeTypes.AtomFeed, 0);
        }

        private SyndicationLink GetThumbnailFeedLink(TemplateInfo template)
        {
            // Template counterpart of the element thumbnail feed link, built under the templates
            // prefix instead.
            return new SyndicationLink(new Uri(templatePath + template.TemplateId + "/thumbnails"),
                                       RelationTypes.ThumbnailFeed, string.Empty, MimeTypes.AtomFeed, 0);
        }
    }
}
