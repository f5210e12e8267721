using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.ServiceModel.Syndication;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Selroto.Web.Utilities;

namespace Selroto.Web.SyndicationService
{
    /// <summary>
    /// Adapter class for Atom pub protocol usage.
    /// Must be placed into a global referencable namespace, or an outside layer, so it can be mocked for testing purposes.
    /// 
    /// To instantiate an instance of this class, you need to specify the operating service endpoint.
    /// this endpoint will be formated as a WebService.<PortNumber>/<optional prefix path>/<WebServiceName>.atom
    /// 
    /// Example: Can be used to service a syndication model called UserModel with the address of your webservice e.g 
    /// localhost and LiveDesign's standard service port 18177. We don't need to specify the service name since it is already 
    /// implicitly included in the Uri. Hence to instantiate the class, the address should be: localhost:18177/UserModel.atom.
    /// 
    /// Usage: new SyndicationServiceAsync(new Uri("localhost:18177/UserModel.atom")).
    /// </summary>
    public class SyndicationServiceAsync : ISyndicationServiceAsync
    {
        /// <summary>
        /// Base that collection names are resolved against, with standard relative Uri resolution.
        /// </summary>
        private readonly Uri baseServiceUri;

        public SyndicationServiceAsync(Uri baseServiceUri)
        {
            this.baseServiceUri = baseServiceUri;
        }

        /// <summary>
        /// Gets the base url service document from the server to bootstrap our knowledge about the existing collections and
        /// what types they represent.
        /// Parses it and initializes the dictionary of workspaces and collections to that representation.
        /// </summary>
        public IObservable<ServiceDocument> GetServiceDocument()
        {
            return GetServiceDocument(baseServiceUri);
        }

        public IObservable<ServiceDocument> GetServiceDocument(Uri uri)
        {
            return GetServiceDocumentAsync(uri);
        }

        public Task<SyndicationFeed> GetFeedAsync(string collection)
        {
            // Relative resolution replaces the last path segment of the base unless the base ends
            // in a slash.
            var requestUri = new Uri(baseServiceUri, collection);
            return GetFeedAsync(requestUri);
        }

        public Task<SyndicationFeed> GetFeedAsync(Uri uri)
        {
            return GetFeedAsync(uri, CancellationToken.None);
        }

        public Task<SyndicationFeed> GetFeedAsync(Uri uri, CancellationToken cancellationToken)
        {
            // The continuation reads parentTask.Result, so a failed request surfaces as an
            // AggregateException that wraps the WebException.
            return ((HttpWebRequest)WebRequest.Create(uri))
                .GetResponseAsync(cancellationToken)
                .ContinueWith(parentTask => ParseFeedResponse(parentTask.Result, cancellationToken), cancellationToken);
        }

        public SyndicationFeed GetFeed(Uri uri)
        {
            return ParseFeedResponse(((HttpWebRequest)WebRequest.Create(uri)).GetResponse() as HttpWebResponse);
        }

        public SyndicationFeed GetFeed(string collection)
        {
            var requestUri = new Uri(baseServiceUri, collection);
            return GetFeed(requestUri);
        }

        public IObservable<SyndicationItem> PostItem(SyndicationItem item, Uri postUri)
        {
            return UploadItemAsync(item, postUri, "POST");
        }

        public IObservable<SyndicationItem> PutItem(SyndicationItem item, Uri postUri)
        {
            return UploadItemAsync(item, postUri, "PUT");
        }

        /// <summary>
        /// Method for grabbing an element data.
        /// </summary>
        /// <param name="getUri">The Id which is the Uri to return an element by.</param>
        public IObservable<SyndicationItem> GetItem(Uri getUri)
        {
            return GetItemAsync(getUri);
        }

        private static IObservable<SyndicationItem> UploadItemAsync(SyndicationItem item, Uri uri, string method)
        {
            return WebRequestUtils.UploadItemAsync(uri, method,
                stream => UploadItem(stream, item),
                GetItem);
        }

        private static SyndicationItem GetItem(WebResponse response)
        {
            // Only the Atom entry content type is parsed, whatever the spacing and other
            // parameters (such as a charset); any other response yields null.
            var contentType = (response.ContentType ?? string.Empty).ToLowerInvariant().Split(';').Select(p => p.Trim()).ToList();
            if (contentType[0] != "application/atom+xml" || !contentType.Contains("type=entry"))
            {
                return null;
            }

            using (var stream = response.GetResponseStream())
            {
                if (stream == null)
                {
                    return null;
                }

                using (var reader = XmlReader.Create(stream))
                {
                    return SyndicationItem.Load(reader);
                }
            }
        }

        private static void UploadItem(Stream postStream, SyndicationItem item)
        {
            using (XmlWriter writer = XmlWriter.Create(postStream))
            {
                item.GetAtom10Formatter().WriteTo(writer);
                writer.Close();
            }

            // Closing the request stream completes the upload body.
            postStream.Close();
        }

        private static IObservable<SyndicationItem> GetItemAsync(Uri uri)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(uri);
            return Observable.FromAsyncPattern<WebResponse>(webRequest.BeginGetResponse, webRequest.EndGetResponse)()
                .Cast<HttpWebResponse>()
                .Select(ParseItemResponse);
        }

        private static IObservable<ServiceDocument> GetServiceDocumentAsync(Uri uri)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(uri);

            // Specifies the Atom service document response format
            webRequest.Accept = "application/atomsvc+xml";

            return Observable.FromAsyncPattern<WebResponse>(webRequest.BeginGetResponse, webRequest.EndGetResponse)()
                .Cast<HttpWebResponse>()
                .Select(ParseServiceDoc);
        }

        private static ServiceDocument ParseServiceDoc(HttpWebResponse response)
        {
            return ParseXmlResponse(ServiceDocument.Load, response, CancellationToken.None);
        }

        private static SyndicationFeed ParseFeedResponse(WebResponse response)
        {
            return ParseFeedResponse(response, CancellationToken.None);
        }

        private static SyndicationFeed ParseFeedResponse(WebResponse response, CancellationToken cancellationToken)
        {
            return ParseXmlResponse(SyndicationFeed.Load, response, cancellationToken);
        }

        private static SyndicationItem ParseItemResponse(WebResponse response)
        {
            return ParseItemResponse(response, CancellationToken.None);
        }

        private static SyndicationItem ParseItemResponse(WebResponse response, CancellationToken cancellationToken)
        {
            return ParseXmlResponse(SyndicationItem.Load, response, cancellationToken);
        }

        private static TResult ParseXmlResponse<TResult>(Func<XmlReader, TResult> parserFunction, WebResponse response, CancellationToken cancellationToken)
        {
            using (var stream = response.GetResponseStream())
            {
                // Cancellation is checked before parsing and again after it, so a result is never
                // returned once cancellation has been requested.
                cancellationToken.ThrowIfCancellationRequested();
                using (var reader = XmlReader.Create(stream))
                {
                    try
                    {
                        var res = parserFunction.Invoke(reader);
                        cancellationToken.ThrowIfCancellationRequested();
                        return res;
                    }
                    catch (ObjectDisposedException)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        throw;
                    }
                    catch (WebException)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        throw;
                    }
                    catch (IOException)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        throw;
                    }
                    catch (XmlException)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        throw;
                    }
                }
            }
        }
    }
    public static class SyndicationServiceExtensionMethods
    {
        /// <summary>
        /// Returns the link of the first collection, in any workspace, whose type attribute in the
        /// selroto types namespace equals selrotoCollectionType. Returns null when there is no
        /// match.
        /// </summary>
        public static Uri GetFeedLink(this ServiceDocument serviceDocument, string selrotoCollectionType)
        {
            if (serviceDocument == null)
            {
                return null;
            }

            foreach (var workspace in serviceDocument.Workspaces)
            {
                foreach (var collection in workspace.Collections)
                {
                    var typeQualifier = new XmlQualifiedName("type", "http://www.selroto.com/xmlns/types");
                    string selrotoCollection;
                    if (collection.AttributeExtensions.ContainsKey(typeQualifier) &&
                        collection.AttributeExtensions.TryGetValue(typeQualifier, out selrotoCollection) &&
                        selrotoCollection.Equals(selrotoCollectionType))
                    {
                        return collection.Link;
                    }
                }
            }

            return null;
        }
    }
}
