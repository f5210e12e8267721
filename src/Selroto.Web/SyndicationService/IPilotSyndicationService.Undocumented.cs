/*
 * Declares save and fetch operations for data elements; each returns an observable that delivers
 * saved or fetched elements, or element summaries read from a feed URI.
 */
using System;
using Selroto.Data.Models;
using Selroto.Vdf;

namespace Selroto.Web.SyndicationService
{
    public interface IPilotSyndicationService
    {
        IObservable<DataElement> OverwriteDataElement(DataElement elementToSave);
        IObservable<DataElement> SaveTemplateAsDataElement(Template templateToSave, Payload payload, string saveName);
        IObservable<DataElement> GetDataElement(Uri dataElementUri);
        IObservable<DataElementInfo> GetDataElements(Uri feedUri);
    }
}
