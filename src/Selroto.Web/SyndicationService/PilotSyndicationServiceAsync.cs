/*
 * Converts PILOT data elements and templates to syndication items, sends them through the injected
 * syndication service, and converts the returned items back. Overwrites PUT to the element's
 * EditUri and template saves POST to the template's SaveElementUri. Reads map either a single item
 * or a whole feed.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Selroto.Data.Models;
using Selroto.Vdf;
using Selroto.Web.Converters;

namespace Selroto.Web.SyndicationService
{
    /// <summary>
    /// Adapter class for Atom pub protocol usage with PILOT.
    /// </summary>
    public class PilotSyndicationServiceAsync : IPilotSyndicationService
    {
        private readonly ISyndicationServiceAsync service;
        public PilotSyndicationServiceAsync(ISyndicationServiceAsync service)
        {
            this.service = service;
        }

        public IObservable<DataElement> OverwriteDataElement(DataElement elementToSave)
        {
            var syndicationItem = elementToSave.ToSyndicationItem();

            var dataElementUri = elementToSave.EditUri;

            return service.PutItem(syndicationItem, dataElementUri).Select(item => item.ToDataElement());
        }

        public IObservable<DataElement> SaveTemplateAsDataElement(Template templateToSave, Payload payload, string saveName)
        {
            var dataElement = DataElement.FromTemplate(templateToSave);
            // The save name is stored as the description, which ToSyndicationItem writes as the
            // entry summary.
            dataElement.Description = saveName;
            dataElement.Payload = payload;
            var syndicationItem = dataElement.ToSyndicationItem();

            var saveDataElementUri = templateToSave.SaveElementUri;

            return service.PostItem(syndicationItem, saveDataElementUri).Select(item => item.ToDataElement());
        }

        public IObservable<DataElement> GetDataElement(Uri dataElementUri)
        {
            var syndicationItem = service.GetItem(dataElementUri);
            // Take(1) completes after the first item, so only one element is converted.
            return syndicationItem.Take(1).Select(item => item.ToDataElement());
        }

        public IObservable<DataElementInfo> GetDataElements(Uri feedUri)
        {
            // GetFeed is synchronous: the whole feed is downloaded and parsed on the calling
            // thread before the observable is returned. The items are then emitted in feed order.
            var syndicationFeed = service.GetFeed(feedUri);
            return syndicationFeed.Items.ToObservable().Select(item => item.ToDataElementInfo());
        }
    }

}
