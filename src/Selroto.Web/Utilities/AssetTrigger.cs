using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Syndication;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Selroto.Web.OpenSearch;

namespace Selroto.Web.Utilities
{
    /// <summary>
    /// Triggers transfer jobs of atom entries from a source server to the transfer destinations
    /// which are associated with a certain collection term.
    /// </summary>
    public class AssetTrigger : ITrigger
    {
        /// <summary>
        /// Validates syndication feed which is the response of HTTP GET request send to the destination server to get the information about transfer.
        /// </summary>
        /// <param name="feed">SyndicationFeed which is response of HTTP GET request.</param>
        /// <returns>True if valid else False.</returns>
        public static bool IsTransferDestinationValid(SyndicationFeed feed)
        {
            // A feed counts as a transfer destination only when at least one category has exactly
            // this scheme and name; the match is case-sensitive and a null feed yields false
            // rather than throwing.
            return feed != null && feed.Categories.Count(i => i.Scheme == "http://www.selroto.com/types" &&
                                                              i.Name == "transfer-destination")
                                > 0;
        }

        /// <summary>
        /// Validates syndication item which is the response of HTTP POST request send to the destination server.
        /// </summary>
        /// <param name="item">SyndicationItem which is response of HTTP POST request.</param>
        /// <returns>True if valid else False.</returns>
        public static bool IsTransferRequestValid(SyndicationItem item)
        {
            // Same rule as for destinations but for the "transfer-request" name; a null item
            // yields false so a missing POST response reads as invalid.
            return item != null && item.Categories.Count(i => i.Scheme == "http://www.selroto.com/types" &&
                                                              i.Name == "transfer-request")
                                > 0;
        }

        /// <summary>
        /// Triggers the job of transfer atom entry from source server to the destination server.
        /// </summary>
        /// <param name="data">Transfer request which is to be send to the destination server.</param>
        /// <param name="uri">Transfer destination Uri (of the destination server).</param>
        /// <returns>HTTP POST response of Transfer entry (SyndicationItem).</returns>
        public SyndicationItem TriggerJob(string data, Uri uri)
        {
            // Without a token the waits below never stop early, so this call runs until the web
            // request itself completes or fails.
            return TriggerJob(data, uri, CancellationToken.None);
        }

        /// <summary>
        /// Triggers the job of transfer atom entry from source server to the destination server.
        /// </summary>
        /// <param name="data">Transfer request which is to be send to the destination server.</param>
        /// <param name="uri">Transfer destination Uri (of the destination server).</param>
        /// <param name="token">CancellationToken.</param>
        /// <returns>HTTP POST response of Transfer entry (SyndicationItem).</returns>
        public SyndicationItem TriggerJob(string data, Uri uri, CancellationToken token)
        {
            // Create HttpWebRequest from Uri.
            var request = WebRequest.Create(uri);

            // Set Method to Post.
            request.Method = "POST";

            // Create async result associated to weather GetRequestStream is used (to complete the async operation).
            var asyncResultRequest = request.BeginGetRequestStream(null, null);

            // Wait until it is completed, support task cancellation.
            WaitForAsyncOperation(token, request, asyncResultRequest);

            // After it is completed then get the request stream.
            Stream reqStream = request.EndGetRequestStream(asyncResultRequest);

            // Encode the transfer request into UTF8.
            byte[] sendData = Encoding.UTF8.GetBytes(data);

            // Write request stream.
            reqStream.Write(sendData, 0, sendData.Length);

            // Close request stream.
            reqStream.Close();

            // Create async to get response (to complete the async operation).
            var asyncResultResponse = request.BeginGetResponse(null, null);

            // Wait until Response (Response Operation) is completed, support task cancellation.
            WaitForAsyncOperation(token, request, asyncResultResponse);

            // Get Response of an HttpRequest.
            using (WebResponse response = request.EndGetResponse(asyncResultResponse))
            {
                // Get Stream from Response.
                using (Stream stream = response.GetResponseStream())
                {
                    // A null response stream and a response that parses but lacks the
                    // transfer-request category both end in InvalidDataException, so callers see
                    // one exception type for any unusable reply.
                    if (stream != null)
                    {
                        // Get Xml from Response Stream.
                        using (XmlReader reader = XmlReader.Create(stream))
                        {
                            // Load throws XmlException on a body that is not an Atom entry, before
                            // the category check runs.
                            SyndicationItem feed = SyndicationItem.Load(reader);
                            if (IsTransferRequestValid(feed))
                            {
                                // The parsed entry is returned as it is; the reader and streams
                                // are disposed on the way out of the using blocks.
                                return feed;
                            }
                            throw new InvalidDataException("The transfer request is invalid format.");
                        }
                    }
                    throw new InvalidDataException("The transfer request cannot be null.");
                }
            }
        }

        /// <summary>
        /// Gets list of collections of transfer entries which are marked with certain term.
        /// </summary>
        /// <param name="transferMediaUri">The actual response of an Asset represents all the links associated with it. Please check atom feed from DD by hitting a query "{searchTerms}" for that <transfer-media> node is the above mentioned term.</param>
        /// <param name="term">Actual term which is mentioned on CAS. This term helps to link two different instance of CAS (i.e source and destination server).</param>
        /// <returns>List containing collection of transfer destination entries.</returns>
        public IEnumerable<Uri> GetTriggerUris(Uri transferMediaUri, string term)
        {
            // Passes CancellationToken.None, so the request can only end by completing or failing.
            return GetTriggerUris(transferMediaUri, term, CancellationToken.None);
        }

        /// <summary>
        /// Gets list of collections of transfer entries which are marked with certain term.
        /// </summary>
        /// <param name="transferMediaUri">The actual response of an Asset represents all the links associated with it. Please check atom feed from DD by hitting a query "{searchTerms}" for that <transfer-media> node is the above mentioned term.</param>
        /// <param name="term">Actual term which is mentioned on CAS. This term helps to link two different instance of CAS (i.e source and destination server).</param>
        /// <param name="token">CancellationToken.</param>
        /// <returns>List containing collection of transfer destination entries.</returns>
        public IEnumerable<Uri> GetTriggerUris(Uri transferMediaUri, string term, CancellationToken token)
        {
            // Create HttpWebRequest.
            var request = WebRequest.Create(transferMediaUri);

            // Set Method to Get.
            request.Method = "GET";

            // Set ContentType to describe the feed to the server.
            request.ContentType = "application/atom+xml;type=feed";

            // Create async result associated to get response (to complete the async operation).
            var asyncResultResponse = request.BeginGetResponse(null, null);

            // Wait until Response (Response Operation) is completed, support task cancellation.
            WaitForAsyncOperation(token, request, asyncResultResponse);

            // Get Response of an HttpRequest.
            using (var response = request.EndGetResponse(asyncResultResponse))
            {
                // The result is fully built as a list before the response is disposed, so callers
                // never read from a closed stream.
                return GetEntryCollectionUriWithCategoryTerm(response, term);
            }
        }

        /// <summary>
        /// Waits to continue further until the asyncronous task is completed.
        /// </summary>
        /// <param name="token">CancellationToken</param>
        /// <param name="request">WebRequest. This request will be cancelled in case of task abortion.</param>
        /// <param name="resultResponse">IAsyncResult represents if the task is completed.</param>
        private void WaitForAsyncOperation(CancellationToken token, WebRequest request, IAsyncResult resultResponse)
        {
            // Wait until Response (Response Operation) is completed, support task cancellation.
            while (!resultResponse.IsCompleted)
            {
                // If Request is cancelled then abort the request.
                if (token.IsCancellationRequested)
                {
                    // Aborting makes the pending Begin operation complete with a WebException;
                    // throwing here instead means callers see cancellation rather than that
                    // network error.
                    request.Abort();
                    // Cancellation is checked only while the operation is still pending; a token
                    // cancelled after completion does not stop the caller.
                    throw new OperationCanceledException(token);
                }

                // Sleep for 1 millisecond, then retry.
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Gets all the transfer destination collections which are marked with certain term, from the syndication feed.
        /// </summary>
        /// <param name="response">Response of HttpRequest.</param>
        /// <param name="term">Term which is mentioned in CAS to link two different instance of Selroto CAS.</param>
        /// <returns>Group of collection list.</returns>
        private IEnumerable<Uri> GetEntryCollectionUriWithCategoryTerm(WebResponse response, string term)
        {
            // The caller owns the response; this method owns and disposes only the stream and
            // reader it opens.
            using (Stream stream = response.GetResponseStream())
            {
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    // Load Feed.
                    SyndicationFeed feed = SyndicationFeed.Load(reader);

                    // Check if given Response of DD is containing following category or not.
                    // <atom:category scheme="http://www.selroto.com/types" term="transfer-destination" />
                    if (!IsTransferDestinationValid(feed))
                    {
                        // If Response syndication feed is not valid then return empty sequence.
                        return new List<Uri>();
                    }

                    // Select the transfer destination atom entries whose collection extension contains the given term.
                    var selectedItems = feed.Items.Where(i => IsEntryHasCollectAttributeTerm(i, term));

                    // Count() runs the filter over all items once, and GetCollectionUris runs it
                    // again; both passes must see the same feed items.
                    if (selectedItems.Count() == 0)
                    {
                        // If Transfer Entry is not associated with any category terms then return empty sequence. (No Collections found)
                        return new List<Uri>();
                    }
                    
                    // Get Uri associated with each item (Uri which contains entries).
                    return GetCollectionUris(selectedItems);
                }
            }
        }

        /// <summary>
        /// Determines whether entries has collect attribute term in its extension.
        /// </summary>
        /// <param name="entry">Atom entry to get the entry information from.</param>
        /// <param name="term">Term which is to be looked into entry.</param>
        /// <returns>True if the particular term is associated with this entry else false.</returns>
        private bool IsEntryHasCollectAttributeTerm(SyndicationItem entry, string term)
        {
            // An entry without a "collection" extension, or whose collection has no category
            // carrying the term, yields false.
            var result = false;

            // Select extension which has the name "collection".
            SyndicationElementExtension element = entry.ElementExtensions.FirstOrDefault(j => j.OuterName == "collection");

            // Categories are matched at any depth inside the collection element and only in the
            // Atom namespace; a category without a term attribute is skipped rather than throwing.
            if (element != null && element.GetObject<XElement>()
                .Descendants(XNamespace.Get("http://www.w3.org/2005/Atom") + "category")
                .Where(x => x.Attribute("term") != null ? x.Attribute("term").Value == term : false)
                .Count() > 0)
            {
                // If Collection has specific term associate with it then this entry should be marked this specific collection.
                result = true;
            }

            // Matching is exact and case-sensitive on the term string.
            return result;
        }

        /// <summary>
        /// Generate a list of Uri from the group of transfer destinatin atom entries.
        /// </summary>
        /// <param name="items">Group of transfer destination atom entries, to get collection uri from.</param>
        /// <returns>List of Uris.</returns>
        private IEnumerable<Uri> GetCollectionUris(IEnumerable<SyndicationItem> items)
        {
            // Relies on every item having passed IsEntryHasCollectAttributeTerm, so First() finds
            // the "collection" extension; a collection without an href, or with a relative or
            // malformed one, throws here. ToList materializes the URIs before the feed goes out of
            // scope.
            return items.Select(item => item.ElementExtensions.First(i => i.OuterName == "collection").GetObject<XElement>()).Select(element => new Uri(element.Attribute("href").Value)).ToList();
        }
    }
}
