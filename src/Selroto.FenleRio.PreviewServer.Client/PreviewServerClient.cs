/*
 * Fetches previews from the preview server for a PreviewRequest and delivers them as an
 * observable. Fetch builds the snapshot address, starts an asynchronous HTTP request and returns a
 * ReplaySubject. The response handler pushes an image reply as one Preview; for an Atom feed reply
 * it starts one further request per entry link and pushes each image as it arrives. RequestState
 * objects carry the subject and each entry's position, and child states share their root's
 * outstanding-request counter, so the subject completes only after the last image arrives. Error
 * statuses, unreadable or malformed replies and connection failures end the subject with a
 * PreviewException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Selroto.XmlWrappers;

namespace Selroto.FenleRio.PreviewServer.Client
{
    public class PreviewServerClient
    {
        /// <summary>
        /// Per-request context. A root state is created per Fetch with a count of 1; feed entry
        /// states point at the root as Parent and forward every count read and write to it, so all
        /// of one fetch's requests count down a single number.
        /// </summary>
        private class RequestState
        {
            private readonly int batchIndex;
            private readonly ISubject<Preview> subject;
            private readonly RequestState parent;
            private int outstandingRequestCount;

            public RequestState(ISubject<Preview> subject, RequestState parent = default(RequestState), int batchIndex = 0)
            {
                this.batchIndex = batchIndex;
                this.parent = parent;
                this.subject = subject;
                outstandingRequestCount = 1;
            }

            public int BatchIndex
            {
                get { return batchIndex; }
            }
            public RequestState Parent
            {
                get { return parent; }
            }

            public ISubject<Preview> Subject
            {
                get { return subject; }
            }

            public int OutstandingRequestCount
            {
                get
                {
                    if (Parent != null)
                    {
                        return Parent.OutstandingRequestCount;
                    }
                    // The barrier makes this read see the latest value written by another thread's
                    // Interlocked call.
                    Thread.MemoryBarrier();
                    return outstandingRequestCount;
                }
                set
                {
                    if (Parent != null)
                    {
                        Parent.OutstandingRequestCount = value;
                    }
                    else
                    {
                        Interlocked.Exchange(ref outstandingRequestCount, value);
                    }
                }
            }
            public void DecrementOutstandingRequestCount()
            {
                if (Parent != null)
                {
                    Parent.DecrementOutstandingRequestCount();
                    return;
                }
                // Atomic because image replies for different entries may be handled on different
                // threads at once.
                Interlocked.Decrement(ref outstandingRequestCount);
            }
        }

        private const string RequestUrlPath = "snapshot";

        /// <summary>
        /// Set to 1 once a first request has been started under proxyLookupLock; until then Fetch
        /// starts requests on a background task inside the lock, one at a time.
        /// </summary>
        private static int proxyLookupDoneFlag = 0;
        private static object proxyLookupLock = new object();

        private Uri previewServerUrl;

        public PreviewServerClient(Uri previewServerUrl)
        {
            if (previewServerUrl == null)
            {
                throw new ArgumentNullException("previewServerUrl");
            }
            this.previewServerUrl = previewServerUrl;
            StreamFromServer = false;
        }

        public Uri PreviewServerUrl
        {
            get { return previewServerUrl; }
        }

        public bool StreamFromServer { get; set; }

        /// <summary>
        /// When set, replaces WebRequest.Create for building every request.
        /// </summary>
        internal static Func<Uri, HttpWebRequest> HttpWebRequestFactory { get; set; }

        private static bool ProxyLookupDone
        {
            get
            {
                return proxyLookupDoneFlag == 1;
            }
            set
            {
                proxyLookupDoneFlag = value ? 1 : 0;
                Thread.MemoryBarrier();
            }
        }

        /// <summary>
        /// Checks the same three payload forms as the request's own query code, but throws
        /// ArgumentException here; the path is replaced by snapshot and the query by the request's
        /// query string, keeping the server address's scheme, host and port.
        /// </summary>
        public Uri BuildRequestUrl(PreviewRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            if (request.Payload == null && request.PayloadUri == null && string.IsNullOrEmpty(request.PayloadUriStringToBeUsedWithCaution))
            {
                throw new ArgumentException("Payload is not specified. Set either the Payload or the PayloadUri property on the request to a non-null value.", "request");
            }
            return new UriBuilder(PreviewServerUrl) { Path = RequestUrlPath, Query = request.BuildQueryString() }.Uri;
        }

        /// <summary>
        /// Blocks until the first preview arrives; with a feed reply that is whichever entry image
        /// comes back first, not necessarily index 0. An error that arrives before any preview is
        /// thrown.
        /// </summary>
        public Preview FetchSingleSync(PreviewRequest request)
        {
            return Fetch(request).First();
        }

        /// <summary>
        /// Blocks until the subject completes, then sorts by ImageSetIndex because entry images can
        /// arrive in any order.
        /// </summary>
        public IList<Preview> FetchSync(PreviewRequest request)
        {
            return Fetch(request).ToEnumerable().OrderBy(preview => preview.ImageSetIndex).ToList();
        }

        public virtual IObservable<Preview> Fetch(PreviewRequest request)
        {
            Uri requestUrl = BuildRequestUrl(request);
            // A ReplaySubject keeps every preview and the final outcome, so a subscriber that
            // arrives after the replies still sees them all.
            ReplaySubject<Preview> subject = new ReplaySubject<Preview>();
            RequestState firstState = new RequestState(subject);

            // Once the flag is set, requests start on the caller's thread; before that, the start
            // runs on a task under the lock, and a failure there reaches the subject through the
            // continuation below.
            if (ProxyLookupDone)
            {
                InitiateHttpWebRequest(requestUrl, firstState);
            }
            else
            {
                Task.Factory.StartNew(() =>
                {
                    lock (proxyLookupLock)
                    {
                        InitiateHttpWebRequest(requestUrl, firstState);
                        ProxyLookupDone = true;
                    }
                })
                .ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        // Task exceptions arrive wrapped in an AggregateException; the inner
                        // exception is the one the start threw.
                        firstState.Subject.OnError(t.Exception.InnerException);
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
            }

            return subject;
        }

        protected static HttpWebRequest CreateHttpWebRequest(Uri uri)
        {
            if (HttpWebRequestFactory != null)
            {
                return HttpWebRequestFactory(uri);
            }
            return WebRequest.Create(uri) as HttpWebRequest;
        }

        private void InitiateHttpWebRequest(Uri uri, RequestState state)
        {
            WebRequest request = CreateHttpWebRequest(uri);

            // The Begin/End pair is wrapped as an observable; a reply goes to ProcessResponse and
            // any failure to ProcessWebRequestException, both with this request's state.
            Observable.FromAsyncPattern<WebResponse>(request.BeginGetResponse, request.EndGetResponse)()
                      .Subscribe(response => ProcessResponse(response as HttpWebResponse, state),
                                 exception => ProcessWebRequestException(exception, state));
        }

        private void ProcessWebRequestException(Exception exception, RequestState state)
        {
            // WebException contains a Response property that allows one to
            // get information about network errors. We will try extract the
            // information if possible. We will pass the exception to the observers
            // un-modified if this is not possible (may not be a WebException, or
            // it might have a null Response, i.e. it did not get a response at all).

            WebException webException = exception as WebException;
            if (webException != null && webException.Response != null)
            {
                ProcessResponse(webException.Response as HttpWebResponse, state);
            }
            else
            {
                state.Subject.OnError(PreviewException.FromErrorCode(PreviewErrorCode.CommunicationError, exception));
            }
        }

        private void ProcessResponse(HttpWebResponse response, RequestState state)
        {
            try
            {
                // Only status 200 is treated as success; any other status, including one carried
                // by a WebException, is read as an error report.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The content type must equal application/atom+xml exactly to be read as a
                    // feed; any type starting with image/ is read as a picture.
                    if (response.ContentType == "application/atom+xml")
                    {
                        ProcessResponseWithFeed(response, state);
                    }
                    else if (response.ContentType.StartsWith("image/"))
                    {
                        ProcessResponseWithImage(response, state);
                    }
                    else
                    {
                        state.Subject.OnError(PreviewException.FromErrorCode(PreviewErrorCode.UnknownContentType));
                    }
                }
                else
                {
                    PreviewException error = ProcessResponseWithError(response);
                    state.Subject.OnError(error);
                }
            }
            catch (PreviewException ex)
            {
                // PreviewExceptions thrown while reading a reply, including those for later feed
                // entries, end the subject here; other exception types are not caught.
                state.Subject.OnError(ex);
            }
        }

        private void ProcessResponseWithImage(HttpWebResponse response, RequestState state)
        {
            Stream imageStream;
            if (StreamFromServer)
            {
                imageStream = response.GetResponseStream();
            }
            else
            {
                try
                {
                    // ContentLength is -1 when the server sends none, so only a positive length
                    // presizes the buffer; for example, a length of 4096 reserves 4096 bytes.
                    int capacity = (int)response.ContentLength;
                    imageStream = capacity > 0 ? new MemoryStream(capacity) : new MemoryStream();
                    using (Stream input = response.GetResponseStream())
                    {
                        input.CopyTo(imageStream);
                    }
                    // Rewind so the consumer reads the copied image from its start.
                    imageStream.Seek(0, SeekOrigin.Begin);
                }
                catch (IOException ex)
                {
                    throw PreviewException.FromErrorCode(PreviewErrorCode.IOErrorReadingImageStream, ex);
                }
                catch (Exception ex)
                {
                    throw PreviewException.FromErrorCode(PreviewErrorCode.Other, ex);
                }
            }

            var preview = new Preview(response.ResponseUri, imageStream, response.ContentType, StreamFromServer);
            // The root state has index 0, so a direct image reply gets 0; entry images get their
            // feed position.
            preview.ImageSetIndex = state.BatchIndex;

            state.Subject.OnNext(preview);
            // Count down before checking, so the last image, whichever entry it belongs to, is the
            // one that completes the subject.
            state.DecrementOutstandingRequestCount();

            if (state.OutstandingRequestCount == 0)
            {
                state.Subject.OnCompleted();
            }
        }

        private void ProcessResponseWithFeed(HttpWebResponse response, RequestState state)
        {
            XElement feed;
            try
            {
                // DTD content is refused and no external resources are resolved; a document
                // containing a DTD fails to load and is reported as a malformed feed.
                using (Stream stream = response.GetResponseStream())
                using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    feed = XElement.Load(reader);
                }
            }
            catch (IOException ex)
            {
                throw PreviewException.FromErrorCode(PreviewErrorCode.IOErrorReadingFeed, ex);
            }
            catch (Exception ex)
            {
                throw PreviewException.FromErrorCode(PreviewErrorCode.MalformedImageSetFeedReceived, ex);
            }

            int imageSetIndex = 0;
            XNamespace atomNamespace = XNamespace.Get("http://www.w3.org/2005/Atom");
            // Only direct entry children of the feed root, in the Atom namespace, are read.
            List<XElement> entries = feed.Elements(atomNamespace + "entry").ToList();
            // Set before any entry request starts, so early image replies count down from the full
            // total. An empty feed has nothing to wait for and completes the subject at once.
            state.OutstandingRequestCount = entries.Count;
            if (entries.Count == 0)
            {
                state.Subject.OnCompleted();
            }
            foreach (XElement entry in entries)
            {
                // Each entry needs a link with rel alternate, and its href is the image address
                // requested next; a missing link throws and stops the loop after requests for
                // earlier entries have begun.
                XElement linkElement = entry.Elements(atomNamespace + "link")
                                            .FirstOrDefault(el => (string)el.Attribute("rel") == "alternate");

                if (linkElement == null)
                {
                    throw PreviewException.FromErrorCode(PreviewErrorCode.MissingAlternateLink);
                }

                Uri uri;
                try
                {
                    // A missing href makes this read fail, which is reported as a malformed feed.
                    uri = new Uri(linkElement.Attribute("href").Value);
                }
                catch (Exception ex)
                {
                    throw PreviewException.FromErrorCode(PreviewErrorCode.MalformedImageSetFeedReceived, ex);
                }
                // The child state shares the subject and forwards counts to the feed's state;
                // imageSetIndex is the entry's zero-based position.
                RequestState requestState = new RequestState(state.Subject, state, imageSetIndex);
                InitiateHttpWebRequest(uri, requestState);
                imageSetIndex++;
            }
        }

        /// <summary>
        /// Returns rather than throws the server's reported error, so ProcessResponse can push it;
        /// failures while reading the report are thrown and caught there.
        /// </summary>
        private PreviewException ProcessResponseWithError(HttpWebResponse response)
        {
            try
            {
                using (Stream stream = response.GetResponseStream())
                {
                    if (stream == null)
                    {
                        return PreviewException.FromErrorCode(PreviewErrorCode.MissingStreamInErrorReport);
                    }

                    XmlReader xmlReader = XmlReader.Create(stream);
                    var errorReport = new ErrorReport(xmlReader);
                    return new PreviewException(errorReport);
                }
            }
            catch (IOException ex)
            {
                throw PreviewException.FromErrorCode(PreviewErrorCode.IOErrorReadingErrorReport, ex);
            }
            catch (Exception ex)
            {
                throw PreviewException.FromErrorCode(PreviewErrorCode.MalformedErrorReportReceived, ex);
            }
        }
    }
}
