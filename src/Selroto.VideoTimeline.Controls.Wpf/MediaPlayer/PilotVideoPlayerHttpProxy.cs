/*
 * Runs a local HTTP proxy on a free loopback port that forwards only the URLs registered through
 * GetProxyUrl. A registered URL is escaped into the query of a "get" URL on the proxy. The
 * listener accepts connections asynchronously, and each callback queues the next accept before
 * serving its own request. Requests whose decoded query is not registered get a 404. Registered
 * ones are re-sent with HttpWebRequest, copying a whitelist of headers and the Range header, and
 * the upstream status, whitelisted headers and body are streamed back. Expected failures on either
 * side become OperationCanceledException and the request is dropped; Dispose closes the listener,
 * which ends the accept chain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using JetBrains.Annotations;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    /// <summary>
    /// Public face of the proxy; constructing it starts listening at once, and Dispose stops it.
    /// </summary>
    internal sealed class PilotVideoPlayerHttpProxy : IDisposable
    {
        [NotNull] private readonly RealPilotVideoPlayerHttpProxy realProxy;

        public PilotVideoPlayerHttpProxy()
        {
            realProxy = new RealPilotVideoPlayerHttpProxy();
        }

        public void Dispose()
        {
            CloseProxy();
        }

        [NotNull]
        public Uri GetProxyUrl([NotNull] Uri originalUrl)
        {
            return realProxy.GetProxyUrl(originalUrl);
        }

        private void CloseProxy()
        {
            realProxy.Close();
        }

        private sealed class RealPilotVideoPlayerHttpProxy
        {
            /// <summary>
            /// Error codes from HttpListener.Start that make CreateAndConfigureListener retry on
            /// another port instead of failing.
            /// </summary>
            private const int ErrorAlreadyExists = 183;
            private const int ErrorSharingViolation = 32;
            /// <summary>
            /// Taken by Close and by the accept callback, so a callback either sees the listener
            /// already closed or finishes queuing the next accept and EndGetContext before Close
            /// runs.
            /// </summary>
            [NotNull] private readonly object listenerLock;
            /// <summary>
            /// Original URL strings registered by GetProxyUrl, compared ordinally; locked on itself
            /// because registration and the accept callbacks can run on different threads.
            /// </summary>
            [NotNull] private readonly HashSet<string> proxiedUrls;
            /// <summary>
            /// Assigned only after Start succeeds in CreateAndConfigureListener.
            /// </summary>
            [NotNull] private HttpListener listener;
            private int port;
            [NotNull] private string urlPrefix;

            /// <summary>
            /// The lock object and URL set must exist before the first accept is queued, because
            /// the callback uses both.
            /// </summary>
            public RealPilotVideoPlayerHttpProxy()
            {
                listenerLock = new object();
                proxiedUrls = new HashSet<string>(StringComparer.Ordinal);
                CreateAndConfigureListener();
                AcceptNextRequest();
            }

            public void Close()
            {
                lock (listenerLock)
                {
                    listener.Close();
                }
            }

            [NotNull]
            public Uri GetProxyUrl([NotNull] Uri originalUrl)
            {
                var uriBuilder = new UriBuilder(urlPrefix) {Path = "get"};

                // Registered before the URL is handed out, so a request made with it passes
                // IsProxiedUrl.
                lock (proxiedUrls)
                    proxiedUrls.Add(originalUrl.OriginalString);

                // The whole original is escaped so its own '?', '&' and '/' stay inside one query
                // value; IsProxiedUrl and SendRequest undo this by trimming '?' and unescaping.
                string originalUrlAsString = Uri.EscapeDataString(originalUrl.OriginalString);
                uriBuilder.Query = originalUrlAsString;

                return uriBuilder.Uri;
            }

            /// <summary>
            /// The inner catch drops requests that SendRequest or SendResponse cancel; the outer
            /// catch covers the response dispose or write failing after the client disconnected or
            /// the listener closed. The response is disposed in every case, which ends the client's
            /// connection.
            /// </summary>
            private static void HandleRequest([NotNull] HttpListenerContext context)
            {
                try
                {
                    using (context.Response)
                    {
                        try
                        {
                            HttpWebResponse webResponse = SendRequest(context.Request);
                            SendResponse(webResponse, context.Response);
                        }
                        catch (OperationCanceledException)
                        {
                            // Do noting: simply ignore the request.
                        }
                    }
                }
                catch (HttpListenerException)
                {
                    // Listener is closed or client request ended abruptly
                    // Do noting: simply ignore the request.
                }
            }

            [NotNull]
            private static HttpWebResponse SendRequest([NotNull] HttpListenerRequest proxyRequest)
            {
                // Reverses the encoding done by GetProxyUrl to recover the upstream URL.
                var requestUri = new Uri(Uri.UnescapeDataString(proxyRequest.Url.Query.TrimStart('?')));

                HttpWebRequest webRequest;
                // WebRequest.Create throws NotSupportedException for unknown schemes, and the cast
                // yields null for non-HTTP request types; both cases cancel the request.
                try
                {
                    webRequest = WebRequest.Create(requestUri) as HttpWebRequest;
                }
                catch (NotSupportedException exception)
                {
                    throw new OperationCanceledException("Invalid request URL.", exception);
                }

                if (webRequest == null)
                    throw new OperationCanceledException("Invalid request URL.");

                // Copy the settings you want to copy:
                webRequest.UserAgent = proxyRequest.UserAgent;
                // Carries the client's protocol version, method, referrer, accept types and
                // keep-alive setting over to the upstream request.
                webRequest.ProtocolVersion = proxyRequest.ProtocolVersion;
                webRequest.Method = proxyRequest.HttpMethod;
                if (proxyRequest.UrlReferrer != null)
                    webRequest.Referer = proxyRequest.UrlReferrer.OriginalString;
                if (proxyRequest.AcceptTypes != null && proxyRequest.AcceptTypes.Length > 0)
                    webRequest.Accept = string.Join(",", proxyRequest.AcceptTypes);
                webRequest.KeepAlive = proxyRequest.KeepAlive;

                // Range is passed through AddRange because HttpWebRequest does not accept Range
                // through Headers.Add.
                TransferRangeHeader(proxyRequest, webRequest);

                // Only headers passing ShouldCopyRequestHeader are copied; a header with several
                // values is added once per value.
                for (int i = 0; i < proxyRequest.Headers.Count; i++)
                {
                    string key = proxyRequest.Headers.GetKey(i);

                    if (ShouldCopyRequestHeader(key))
                    {
                        string[] values = proxyRequest.Headers.GetValues(i);

                        foreach (string value in values)
                            webRequest.Headers.Add(key, value);
                    }
                }

                // A body is forwarded only for methods other than GET and HEAD, since
                // HttpWebRequest refuses a request body for those.
                if (webRequest.Method != "GET" && webRequest.Method != "HEAD" && proxyRequest.InputStream != null)
                {
                    try
                    {
                        using (Stream requestStream = webRequest.GetRequestStream())
                        {
                            using (proxyRequest.InputStream)
                            {
                                proxyRequest.InputStream.CopyTo(requestStream);
                            }
                        }
                    }
                    catch (HttpListenerException exception)
                    {
                        // No more clients
                        throw new OperationCanceledException("Client is gone.", exception);
                    }
                    catch (WebException exception)
                    {
                        throw new OperationCanceledException("Network problem while writing.", exception);
                    }
                    catch (IOException exception)
                    {
                        throw new OperationCanceledException("IO error.", exception);
                    }
                }

                // HttpWebRequest throws WebException for error statuses such as 404 or 416; its
                // attached response is returned so the client sees the upstream status. With no
                // response at all (for example a name or connection failure) the request is
                // cancelled.
                try
                {
                    return webRequest.GetResponse() as HttpWebResponse;
                }
                catch (WebException exception)
                {
                    if (exception.Response == null)
                        throw new OperationCanceledException("No response received.");

                    return exception.Response as HttpWebResponse;
                }
            }

            /// <summary>
            /// Status, content type, length and headers are set before anything is written to
            /// OutputStream, since HttpListener sends the headers on the first write.
            /// </summary>
            private static void SendResponse([NotNull] HttpWebResponse webResponse,
                                             [NotNull] HttpListenerResponse proxyResponse)
            {
                using (webResponse)
                {
                    // Copy the settings you want to copy:
                    proxyResponse.ProtocolVersion = webResponse.ProtocolVersion;
                    proxyResponse.StatusCode = (int) webResponse.StatusCode;
                    proxyResponse.StatusDescription = webResponse.StatusDescription;
                    proxyResponse.ContentType = webResponse.ContentType;
                    // ContentLength is -1 when the upstream length is unknown; then
                    // ContentLength64 is left unset.
                    if (webResponse.ContentLength >= 0)
                        proxyResponse.ContentLength64 = webResponse.ContentLength;

                    // Only headers passing ShouldCopyResponseHeader are copied to the client.
                    for (int i = 0; i < webResponse.Headers.Count; i++)
                    {
                        string key = webResponse.Headers.GetKey(i);

                        if (ShouldCopyResponseHeader(key))
                            proxyResponse.AddHeader(key, webResponse.Headers.Get(i));
                    }

                    Stream proxyResponseStream = proxyResponse.OutputStream;

                    try
                    {
                        // Streams the upstream body straight into the client's response without
                        // buffering it whole.
                        using (Stream responseStream = webResponse.GetResponseStream())
                            responseStream.CopyTo(proxyResponseStream);
                    }
                    catch (HttpListenerException exception)
                    {
                        // No more clients
                        throw new OperationCanceledException("Client is gone.", exception);
                    }
                    catch (WebException exception)
                    {
                        throw new OperationCanceledException("Network problem while reading.", exception);
                    }
                    catch (IOException exception)
                    {
                        throw new OperationCanceledException("IO error.", exception);
                    }
                    finally
                    {
                        // Closing the output stream completes the response; if it was already
                        // closed, the InvalidOperationException is ignored.
                        try
                        {
                            proxyResponseStream.Close();
                        }
                        catch (InvalidOperationException)
                        {
                            // Stream closed already: ignoring error.
                        }
                    }
                }
            }

            /// <summary>
            /// Case-insensitive whitelist; any name containing "dlna.org" passes, and everything
            /// else not listed (including Range, handled separately) is dropped.
            /// </summary>
            private static bool ShouldCopyRequestHeader([NotNull] string key)
            {
                string keyInLowercase = key.ToLowerInvariant();

                if (keyInLowercase.Contains("dlna.org"))
                    return true;
                if (keyInLowercase == "pragma")
                    return true;
                if (keyInLowercase == "accept-language" || keyInLowercase == "accept-encoding")
                    return true;
                if (keyInLowercase == "authorization")
                    return true;
                if (keyInLowercase == "if-unmodified-since" || keyInLowercase == "if-match")
                    return true;

                return false;
            }

            /// <summary>
            /// Case-insensitive whitelist of headers returned to the client; DLNA headers, content
            /// and range metadata, caching validators and authentication challenges pass, and all
            /// others are dropped.
            /// </summary>
            private static bool ShouldCopyResponseHeader([NotNull] string key)
            {
                string keyInLowercase = key.ToLowerInvariant();

                if (keyInLowercase.Contains("dlna.org"))
                    return true;

                if (keyInLowercase == "content-disposition" || keyInLowercase == "content-encoding")
                    return true;

                if (keyInLowercase == "accept-ranges" || keyInLowercase == "content-range")
                    return true;

                if (keyInLowercase == "etag" || keyInLowercase == "last-modified" || keyInLowercase == "date")
                    return true;

                if (keyInLowercase == "www-authenticate")
                    return true;

                if (keyInLowercase == "transfer-encoding")
                    return false;

                return false;
            }

            /// <summary>
            /// Parses "bytes=" specs separated by commas and replays each one through AddRange. For
            /// example "bytes=100-199" gives AddRange(100, 199), "bytes=-500" gives AddRange(-500)
            /// for the last 500 bytes, and "bytes=100-" gives AddRange(100, long.MaxValue). Any
            /// part that does not parse, is negative, is empty on both sides or has from greater
            /// than to ends processing; ranges added for earlier parts stay on the request.
            /// </summary>
            private static void TransferRangeHeader(
                [NotNull] HttpListenerRequest proxyRequest,
                [NotNull] HttpWebRequest webRequest)
            {
                string rangeHeader = proxyRequest.Headers["Range"];
                if (string.IsNullOrEmpty(rangeHeader))
                    return;

                if (!rangeHeader.StartsWith("bytes="))
                    return;

                string[] rangeParts = rangeHeader.Substring("bytes=".Length).Split(',');

                foreach (string rangePart in rangeParts)
                {
                    // Each part must split into exactly one "from" and one "to" side, either of
                    // which may be empty.
                    string[] from_to = rangePart.Split('-');
                    if (from_to.Length != 2)
                        return;

                    // -1 marks a missing side; parsed values below zero are rejected, so a real
                    // bound never equals the marker.
                    long from = -1;
                    long to = -1;

                    if (string.IsNullOrEmpty(from_to[0]))
                    {
                    }
                    else
                    {
                        if (!long.TryParse(from_to[0], out from))
                            return;
                        if (from < 0)
                            return;
                    }

                    if (string.IsNullOrEmpty(from_to[1]))
                    {
                    }
                    else
                    {
                        if (!long.TryParse(from_to[1], out to))
                            return;
                        if (to < 0)
                            return;
                    }

                    if (from == -1 && to == -1)
                        return;

                    if (from != -1 && to != -1)
                    {
                        if (from > to)
                            return;
                        webRequest.AddRange(from, to);
                    }
                    else if (from == -1 && to != -1)
                    {
                        // Only an end value means a suffix range, so the negative value asks for
                        // the last "to" bytes.
                        webRequest.AddRange(-to);
                    }
                    else if (from != -1 && to == -1)
                    {
                        // Only a start value means an open range running to the end of the
                        // resource.
                        webRequest.AddRange(from, long.MaxValue);
                    }
                }
            }

            /// <summary>
            /// Binding to port 0 lets the system pick a free loopback port, which is read and then
            /// released. Another process can take it before HttpListener starts, which is why
            /// CreateAndConfigureListener retries.
            /// </summary>
            private static int FindAvailablePort()
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();

                try
                {
                    return ((IPEndPoint) listener.LocalEndpoint).Port;
                }
                finally
                {
                    listener.Stop();
                }
            }

            /// <summary>
            /// Queues the next accept before serving this request, so other requests (such as
            /// further range requests from the player) are accepted while a long body is still
            /// streaming. After Close, the pending accept still calls back; the IsListening check
            /// under the lock makes it return without calling EndGetContext.
            /// </summary>
            private void AsyncCallback([NotNull] IAsyncResult asyncResult)
            {
                HttpListenerContext context;

                lock (listenerLock)
                {
                    if (!listener.IsListening)
                        return;

                    AcceptNextRequest();
                    context = listener.EndGetContext(asyncResult);
                }

                // Only URLs registered through GetProxyUrl are forwarded; anything else is
                // answered with 404.
                if (!IsProxiedUrl(context.Request))
                {
                    RejectRequest(context);
                    return;
                }

                HandleRequest(context);
            }

            /// <summary>
            /// Decodes the query the same way as SendRequest and compares it exactly with the
            /// registered original strings.
            /// </summary>
            private bool IsProxiedUrl([NotNull] HttpListenerRequest request)
            {
                string requestedUrl = Uri.UnescapeDataString(request.Url.Query.TrimStart('?'));

                lock (proxiedUrls)
                    return proxiedUrls.Contains(requestedUrl);
            }

            /// <summary>
            /// Disposing the response after setting the status sends an empty 404; a client already
            /// gone or a closed listener is ignored.
            /// </summary>
            private static void RejectRequest([NotNull] HttpListenerContext context)
            {
                try
                {
                    using (context.Response)
                        context.Response.StatusCode = (int) HttpStatusCode.NotFound;
                }
                catch (HttpListenerException)
                {
                    // Listener is closed or client request ended abruptly
                }
            }

            private void AcceptNextRequest()
            {
                listener.BeginGetContext(AsyncCallback, null);
            }

            /// <summary>
            /// Up to 100 attempts, each on a newly picked port. An already-exists or
            /// sharing-violation error means the port was taken in the meantime, so another port is
            /// tried; any other listener error propagates. The fields are set only once Start
            /// succeeds, and after all attempts fail an HttpListenerException with the
            /// already-exists code is thrown.
            /// </summary>
            private void CreateAndConfigureListener()
            {
                const string urlPrefixTemplate = "http://localhost:{0}/";

                const int maximumRetry = 100;
                for (int i = 0; i < maximumRetry; i++)
                {
                    int currentPort = FindAvailablePort();
                    string currentUrlPrefix = string.Format(urlPrefixTemplate, currentPort);

                    try
                    {
                        var currentListener = new HttpListener();
                        currentListener.Prefixes.Add(currentUrlPrefix);
                        currentListener.Start();

                        port = currentPort;
                        urlPrefix = currentUrlPrefix;
                        listener = currentListener;
                    }
                    catch (HttpListenerException exception)
                    {
                        if (exception.ErrorCode == ErrorAlreadyExists || exception.ErrorCode == ErrorSharingViolation)
                            continue;
                        throw;
                    }

                    return;
                }

                throw new HttpListenerException(ErrorAlreadyExists);
            }
        }
    }
}
