using System.ServiceModel.Syndication;
using Selroto.Data.Models;

namespace Selroto.Web.Converters
{
    /// <summary>
    /// Pilot specific converters for the common syndication service.
    /// </summary>
    public static partial class SyndicationConverterExtensions
    {
        /// <summary>
        /// Converts the entire element to syndication dito.
        /// </summary>
        public static SyndicationItem ToSyndicationItem(this DataElement element)
        {
            // The name is used both as the title and as the item id. The EditUri becomes the
            // alternate link, and ModificationDate sets the last-updated time.
            var syndicationItem = new SyndicationItem(element.Name, element.ToSyndicationContent(),
                element.EditUri, element.Name, element.ModificationDate);

            if(element.Description != null)
            {
                syndicationItem.Summary = SyndicationContent.CreatePlaintextContent(element.Description);
            }

            // Since the description on the DataElement is different on the display name, we need to set new names
            // representing the intended use.
            syndicationItem.Title = SyndicationContent.CreatePlaintextContent(element.Name);
            // SourceFeed is cleared so the item is serialized as a standalone entry.
            syndicationItem.SourceFeed = null;

            if (element.Payload != null)
            {
                addPayload(element.Payload, syndicationItem);
            }

            return syndicationItem;
        }

        /// <summary>
        /// Converts to <see cref="DataElement"/> - a domain specific Pilot object.
        /// </summary>
        public static DataElement ToDataElement(this SyndicationItem item)
        {
            // Title must not be null here or this throws; a missing summary maps to a null
            // description.
            var element = new DataElement
                          {
                              Name = item.Title.Text,
                              Description = item.Summary == null ? null : item.Summary.Text
                          };

            setupDataElementFromItem(item, element);
            addPayloadToDataElement(item, element);

            return element;
        }

        public static DataElementInfo ToDataElementInfo(this SyndicationItem item)
        {
            var element = new DataElementInfo()
                            {
                                Name = item.Title.Text,
                                Description = item.Summary == null ? null : item.Summary.Text
                            };

            setupDataElementFromItem(item, element);

            return element;
        }
    }
}
