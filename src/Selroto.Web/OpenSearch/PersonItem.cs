/*
 * Adds person data to BaseItem: the self, images, describedby and transfer-media links, the raw
 * XML content as a string and an image count. All of these are read after the base constructor has
 * filled the common fields.
 */
using System;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml;
using Selroto.Data;

namespace Selroto.Web.OpenSearch
{
    public class PersonItem : BaseItem
    {
        public PersonItem()
        {
        }

        public PersonItem(SyndicationItem item)
            : base(item)
        {
            PersonUri = GetLink(item, "self");
            ImagesUri = GetLink(item, "images");
            DescribedByUri = GetLink(item, "describedby");
            TransferMediaUri = GetLink(item, "transfer-media");
            PayloadString = GetPayload(item);
            TotalImages = GetTotalImages(item);
        }

        public Uri DescribedByUri { get; private set; }
        public Uri PersonUri { get; private set; }
        public Uri ImagesUri { get; set; }
        public Uri TransferMediaUri { get; set; }
        public int TotalImages { get; set; }
        public string PayloadString { get; private set; }

        private static int GetTotalImages(SyndicationItem item)
        {
            var imagesCount = 0;
            if (item.Links.Any(link => link.RelationshipType == "images")) {
                var qualifiedName = new XmlQualifiedName("totalResults", "http://a9.com/-/spec/opensearch/1.1/");
                // Reads the OpenSearch totalResults attribute on the images link. Two images
                // links, a missing attribute or a non-numeric value throw; with no images link the
                // count stays 0.
                imagesCount = Convert.ToInt32(item.Links.Single(link => link.RelationshipType == "images").AttributeExtensions.Single(i => i.Key == qualifiedName).Value);
            }
            return imagesCount;
        }

        private static string GetPayload(SyndicationItem item)
        {
            // Returns the inner XML of the content; content that is not XmlSyndicationContent
            // makes the cast null and the call throw.
            return (item.Content as XmlSyndicationContent)
                .GetReaderAtContent().ReadInnerXml();
        }
    }
}
