using System;
using System.ServiceModel.Syndication;
using System.Threading;
using System.Threading.Tasks;

namespace Selroto.Web.SyndicationService
{
    /// <summary>
    /// Interface for the Atom Syndication Protocol que LiveDesign Web exposes.
    /// It has two responsibilities: Lookup and CRUD operations on Atom Feeds.
    /// 
    /// The Atom Syndication Protocol is used for sending and receiving scenes, images, and timelines along with any referenced
    /// assets. The XML data set that objects are sent and received from contains more data than what the Atom Protocol calls
    /// SyndicationItems, so a trick is used: the data is contained in an extension element.
    /// This applies for both the input and the output from the Atom service. 
    /// 
    /// This is an interface which can be mocked for testing purposes.
    /// Do not call on the FeedCollectionService from anywhere starting from the GUI project folder later than layer 4.
    /// There it may not be landing in the expected thread and thus calling and setting graphical properties from it will most likely
    /// raise an exception. Place at the lowest every time - close to Model.
    /// 
    /// Usage: Create an instance thru the factory <see cref="SyndicationServiceAsyncFactory"/>.
    /// </summary>
    public interface ISyndicationServiceAsync
    {
        /// <summary>
        /// Gets the service document from the default Base Uri.
        /// </summary>
        IObservable<ServiceDocument> GetServiceDocument();

        /// <summary>
        /// Gets the service document from the provided Uri.
        /// </summary>
        IObservable<ServiceDocument> GetServiceDocument(Uri uri);

        /// <summary>
        /// This method will take a unique uri of an element and will return an item containing one or more Syndication Items.
        /// </summary>
        /// <param name="collection">
        /// The subpath to append to the base server's href of the syndication services.
        /// That is, something like this: localhost:18177/UserModelPropertyModel.atom/collection such that the collection can be
        /// "Controllers", "Templates", "DataSelections" etc.
        /// </param>
        /// <returns>Awaitable <see cref="SyndicationFeed"/> response for parsing and native .NET datatype wrapping.</returns>
        /// <exception cref="InvalidOperationException">Thrown by .NET on a syndication protocol error.</exception>
        /// <exception cref="XmlSchemaValidationException">Thrown by .NET when validation against the schema when loading it fails.</exception>
        /// <exception cref="XmlException">Thrown by .NET when an xml error occurs while parsing the return stream.</exception>
        /// <exception cref="ObjectDisposedException">Thrown by .NET if the stream was closed while parsing the return stream.</exception>
        /// <exception cref="WebException">Thrown if the url is not correct or wrong document.</exception>
        Task<SyndicationFeed> GetFeedAsync(string collection);

        /// <summary>
        /// This method will take a unique uri of an element and will return an item containing one or more Syndication Items.
        /// </summary>
        /// <param name="uri">The full uri for the <see cref="SyndicationFeed"/>.</param>
        /// <returns>Awaitable <see cref="SyndicationFeed"/> response for parsing and native .NET datatype wrapping.</returns>
        /// <exception cref="InvalidOperationException">Thrown by .NET on a syndication protocol error.</exception>
        /// <exception cref="XmlSchemaValidationException">Thrown by .NET when validation against the schema when loading it fails.</exception>
        /// <exception cref="XmlException">Thrown by .NET when an xml error occurs while parsing the return stream.</exception>
        /// <exception cref="ObjectDisposedException">Thrown by .NET if the stream was closed while parsing the return stream.</exception>
        /// <exception cref="WebException">Thrown if the url is not correct or wrong document.</exception>
        Task<SyndicationFeed> GetFeedAsync(Uri uri);


        /// <summary>
        /// This method will take a unique uri of an element and will return an item containing one or more Syndication Items.
        /// </summary>
        /// <param name="uri">The full uri for the <see cref="SyndicationFeed"/>.</param>
        /// <param name="cancellationToken">To cancel the called method and bail out early. Very usefull for timeouts.</param>
        /// <returns>Awaitable <see cref="SyndicationFeed"/> response for parsing and native .NET datatype wrapping.</returns>
        /// <exception cref="InvalidOperationException">Thrown by .NET on a syndication protocol error.</exception>
        /// <exception cref="XmlSchemaValidationException">Thrown by .NET when validation against the schema when loading it fails.</exception>
        /// <exception cref="XmlException">Thrown by .NET when an xml error occurs while parsing the return stream.</exception>
        /// <exception cref="ObjectDisposedException">Thrown by .NET if the stream was closed while parsing the return stream.</exception>
        /// <exception cref="WebException">Thrown if the url is not correct or wrong document.</exception>
        Task<SyndicationFeed> GetFeedAsync(Uri uri, CancellationToken cancellationToken);

        /// <summary>
        /// This method will take a unique uri of an element and will return an item containing one or more Syndication Items.
        /// </summary>
        /// <param name="uri">The full uri for the <see cref="SyndicationFeed"/>.</param>
        /// <returns>Awaitable <see cref="SyndicationFeed"/> response for parsing and native .NET datatype wrapping.</returns>
        /// <exception cref="InvalidOperationException">Thrown by .NET on a syndication protocol error.</exception>
        /// <exception cref="XmlSchemaValidationException">Thrown by .NET when validation against the schema when loading it fails.</exception>
        /// <exception cref="XmlException">Thrown by .NET when an xml error occurs while parsing the return stream.</exception>
        /// <exception cref="ObjectDisposedException">Thrown by .NET if the stream was closed while parsing the return stream.</exception>
        /// <exception cref="WebException">Thrown if the url is not correct or wrong document.</exception>
        SyndicationFeed GetFeed(Uri uri);

        /// <summary>
        /// This method will take a unique uri of an element and will return an item containing one or more Syndication Items.
        /// </summary>
        /// <param name="collection">
        /// The subpath to append to the base server's href of the syndication services.
        /// That is, something like this: localhost:18177/UserModelPropertyModel.atom/collection such that the collection can be
        /// "Controllers", "Templates", "DataSelections" etc.
        /// </param>
        /// <returns>Awaitable <see cref="SyndicationFeed"/> response for parsing and native .NET datatype wrapping.</returns>
        /// <exception cref="InvalidOperationException">Thrown by .NET on a syndication protocol error.</exception>
        /// <exception cref="XmlSchemaValidationException">Thrown by .NET when validation against the schema when loading it fails.</exception>
        /// <exception cref="XmlException">Thrown by .NET when an xml error occurs while parsing the return stream.</exception>
        /// <exception cref="ObjectDisposedException">Thrown by .NET if the stream was closed while parsing the return stream.</exception>
        /// <exception cref="WebException">Thrown if the url is not correct or wrong document.</exception>
        SyndicationFeed GetFeed(string collection);

        /// <summary>
        /// Mandates PUSH / POST of an XML document to a Data Element in order to save it somewhere.
        /// Use <see cref="PutItem"/> for overwriting existing data with new versions.
        /// 
        /// Will upload a syndication item (atom:entry in XML) to the uri location specified in the destinationAddress that was passed into the constructor.
        /// </summary>
        /// <param name="item">Element to save. It may have been downloaded from the server and the command wants it to be stored on the
        /// server again; and hence stored here in this parameter.</param>
        /// <param name="postUri">The uri for posting new items.</param>
        /// <returns>A stream observable containing the saved item.</returns>
        IObservable<SyndicationItem> PostItem(SyndicationItem item, Uri postUri);

        /// <summary>
        /// Mandates PUT / overwriting of an XML document to a Data Element in order to save it somewhere.
        /// Use <see cref="PostItem"/> for saving a new element.
        /// 
        /// Will upload a syndication item (atom:entry in XML) to the uri location specified in the destinationAddress that was
        /// passed into the constructor.
        /// </summary>
        /// <param name="item">Element to save. It may have been downloaded from the server and the command wants it to be stored on the
        /// server again; and hence stored here in this parameter.</param>
        /// <param name="postUri">The uri for updating an existing item.</param>
        /// <returns>A stream observable containing the updated item.</returns>
        IObservable<SyndicationItem> PutItem(SyndicationItem item, Uri postUri);

        /// <summary>
        /// Method for grabbing an element data.
        /// </summary>
        /// <param name="getUri">The Id which is the Uri to return an element by.</param>
        /// <returns>An observable containing the logical <see cref="SyndicationItem"/> which is the wrapper primitive .NET type of the FeedEntry <c>atom::entry</c> element in XML.</returns>
        IObservable<SyndicationItem> GetItem(Uri getUri);
    }
}
