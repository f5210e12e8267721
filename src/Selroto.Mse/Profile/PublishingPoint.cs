/*
 * Finds the publishing points offered by an Atom service. The service document is loaded and the
 * link of the collection listing publishing points is picked from it. That feed is then loaded,
 * and each feed item with exactly one self link becomes a PublishingPoint carrying its URI, title
 * and id. Empty stands for having no storage and has an empty Uri.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using System.ServiceModel.Syndication;
using System.Xml;

namespace Selroto.Mse.Profile {
    public class PublishingPoint {
        public static readonly PublishingPoint Empty = new PublishingPoint { Title = "(No storage)", Uri = string.Empty };

        public string Uri { get; set; }
        public string Title { get; set; }
        public string Id { get; set; }

        public static Uri GetPublishingPointsUriFromServiceDocument(ServiceDocument serviceDocument) {
            // Fallback match: any collection titled "Undocumented: getPublishingPoints" inside a
            // workspace titled PUBLISH. The queries are deferred, so this one runs only if the
            // primary match yields nothing.
            var fallbackLinkXPaths = from workspace in serviceDocument.Workspaces
                where workspace.Title.Text == "PUBLISH"
                from collection in workspace.Collections
                select new {workspace, collection}
                into both
                where both.collection.Title.Text == "Undocumented: getPublishingPoints"
                select both.collection.Link;

            // Primary match: a collection whose inline categories include the publishing-point
            // category in the given scheme, searched across every workspace. Out-of-line category
            // documents are skipped by OfType.
            var primaryLinkXPaths = from workspace in serviceDocument.Workspaces
                from collection in workspace.Collections
                from categoryDocument in collection.Categories.OfType<InlineCategoriesDocument>()
                from category in categoryDocument.Categories
                let a = new {workspace, collection, categoryDocument, category}
                where a.category.Name == "publishing-point" && a.category.Scheme == "http://www.selroto.com/types"
                select a.collection.Link;
            //Backup in case item is not resolved: FirstOrDefault needs to provide default value, which will be FirstOrDefault of "fallbackLinkXPaths"
            return primaryLinkXPaths.FirstOrDefault() ?? fallbackLinkXPaths.FirstOrDefault();
        }

        public static IList<PublishingPoint> GetPublishingPointsFromFeed(SyndicationFeed feed) {
            // Items with no self link or with several are dropped, which lets Single below succeed
            // for every remaining item.
            var pubPointsLinks = from item in feed.Items
                select new {item, links = from link in item.Links where link.RelationshipType == "self" select link}
                into a
                where a.links.Count() == 1
                select a;

            var nonEmpty =
                from a in pubPointsLinks
                select new PublishingPoint { Uri = a.links.Single().Uri.AbsoluteUri, Title = a.item.Title.Text, Id = a.item.Id };

            // ToArray runs the query once. The returned array is fixed-size, so callers cannot add
            // to or remove from the list.
            return nonEmpty.ToArray();
        }

        public static IList<PublishingPoint> GetPublishingPointsFromServiceDocumentUri( Uri serviceDocumentUri, Func<Uri, XmlReader> uriToXml ) {
            ServiceDocument dc;
            // uriToXml is called twice, once for the service document and once for the feed URI
            // found in it. Each reader is disposed right after loading.
            using ( var dataReader = uriToXml( serviceDocumentUri ) )
                dc = ServiceDocument.Load( dataReader );

            var ppUri = GetPublishingPointsUriFromServiceDocument( dc );
            // When neither match is found, this throws with the service document URI in the
            // message, and no feed request is made.
            if ( ppUri == null )
                throw new NullReferenceException( "Unable to find publishing points uri in service document at: " + serviceDocumentUri );

            SyndicationFeed fd;
            using ( var dataReader = uriToXml( ppUri ) )
                fd = SyndicationFeed.Load( dataReader );

            return GetPublishingPointsFromFeed( fd );
        }
    }
}
