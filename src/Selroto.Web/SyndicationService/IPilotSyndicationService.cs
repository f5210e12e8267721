using System;
using Selroto.Data.Models;
using Selroto.Vdf;

namespace Selroto.Web.SyndicationService
{
    /// <summary>
    /// This is an interface which can be mocked for testing purposes only. Ensure this interface is placed
    /// in a global referenceable namespace.
    /// 
    /// Adapter class for IPilotSyndicationServiceAsync should be only used internally for sending and receiving PILOT specific elements to the server.
    /// Use <see cref="DataElementServiceAsync"/> to gain access to the provided operations.
    /// </summary>
    public interface IPilotSyndicationService
    {
        /// <summary>
        /// Takes the element to save and syndication service to use to save the element and saves it to the server.
        /// Overwrites the saved datastore element.
        /// </summary>
        /// <param name="dataElement">Element to save. It may have been downloaded from the server and the command wants it to
        /// be stored on the server again; and hence stored here in this parameter.</param>
        /// <returns>The data element including an updated entry id which is its individual identity on the server.</returns>
        IObservable<DataElement> OverwriteDataElement(DataElement dataElement);

        /// <summary>
        /// Saves a template as a data element on the server.
        /// </summary>
        /// <param name="templateToSave">The template that we want to save as a data element on the server.</param>
        /// <param name="payload">The payload of the template containing [optionally] script content and assigned assets.</param>
        /// <param name="saveName">The name that the element will be saved under. If not set it will inherit the current template description.</param>
        IObservable<DataElement> SaveTemplateAsDataElement(Template templateToSave, Payload payload, string saveName);

        /// <summary>
        /// Gets a data element from the server.
        /// </summary>
        /// <param name="dataElementUri">The Uri path of the <see cref="DataElement"/>.</param>
        IObservable<DataElement> GetDataElement(Uri dataElementUri);

        /// <summary>
        /// Gets a list of of data elements from the server.
        /// </summary>
        /// <param name="feedUri">The Uri path of the <see cref="DataElement"/> feed representing the collection.</param>
        IObservable<DataElementInfo> GetDataElements(Uri feedUri);
    }
}
