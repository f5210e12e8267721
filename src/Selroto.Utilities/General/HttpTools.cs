/*
 * Fetches a URL through WebRequest, optionally posting string data and asking for gzip or deflate,
 * then passes the decompressed response stream to a caller-supplied processor and returns what it
 * builds. The URL overloads pass into the WebRequest overload, which owns the POST body, the error
 * handling and the status out value. GetDataFromResponse unwraps compression and closes the stream
 * after the processor is done. A WebException or SocketException becomes a null result plus a
 * status. FetchUrlAsString treats that null as a reason to try again, pausing a little longer each
 * time, until it gets text or runs out of attempts.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Selroto.Utilities.Logging;

namespace Selroto.Utilities.General
{
    public static class HttpTools
    {
        /// <summary>
        /// Fetch a resource at a given URL and parse it as text, with only one download attempt.
        /// </summary>
        /// <param name="url">the content url.</param>
        /// <param name="postData"></param>
        /// <param name="allowGzip"></param>
        /// <param name="streamProcessor">This will receive the raw data as a stream. It does not need to bother with GZIP and deflating issues at all. Just parse the data.</param>
        /// <returns></returns>
        public static string FetchUrlAndProcess(string url, string postData, bool allowGzip, Func<Stream, string> streamProcessor)
        {
            HttpStatusCode responseStatus;
            
            // Error bodies are not requested here, so any HTTP error gives null and the status is
            // dropped.
            return FetchUrlAndProcess(url, postData, allowGzip, streamProcessor, false, out responseStatus);                
        }

        public static T FetchUrlAndProcess<T>(string url, string postData, bool allowGzip, Func<Stream, T> streamProcessor, bool returnErrorContent, out HttpStatusCode status) where T: class
        {
            // WebRequest.Create picks the request type from the URL scheme, and only an
            // HttpWebRequest gets the Accept-Encoding header below.
            var request = WebRequest.Create(url);

            return FetchUrlAndProcess(request, postData, allowGzip, streamProcessor, returnErrorContent, out status);
        }

        public static T FetchUrlAndProcess<T>(WebRequest request, string postData, bool allowGzip, Func<Stream, T> streamProcessor, bool returnErrorContent, out HttpStatusCode status) where T: class
        {
            if (allowGzip && request is HttpWebRequest)
            {
                // The header only asks for compression; GetDataFromResponse decides from the
                // response's Content-Encoding whether to unwrap it.
                request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip,deflate");
            }

            try
            {
                // A null or empty postData leaves the request method as it is. Any other value
                // switches to POST, and the body must be written before GetResponse is called.
                if (!string.IsNullOrEmpty(postData))
                {
                    request.Method = "POST";
                    // ContentLength is the number of bytes after encoding with Encoding.Default,
                    // which can differ from the number of characters.
                    byte[] postBytes = Encoding.Default.GetBytes(postData);
                    request.ContentLength = postBytes.Length; 
                    using (Stream postStream = request.GetRequestStream())
                    {
                        postStream.Write(postBytes, 0, postBytes.Length); 
                    } 
                }

                using (WebResponse response = request.GetResponse())
                {                    
                    return GetDataFromResponse(response, streamProcessor, out status);
                }
            }
            catch (WebException e)
            {
                var response = e.Response as HttpWebResponse;
                // When no HTTP response came back, status is reported as InternalServerError even
                // though no server sent that code.
                status = response != null ? response.StatusCode : HttpStatusCode.InternalServerError;                        

                AppLog.Info(e.Message + " (" + request.RequestUri + ")");

                // With returnErrorContent set, the error page, for example a 404 body, goes
                // through the processor, and status is re-read from that response.
                if (returnErrorContent && response != null)
                {
                    return GetDataFromResponse(response, streamProcessor, out status);
                }

                if (response != null)
                {
                    response.Close();
                }
            }
            catch (SocketException s)
            {
                AppLog.Exception(s);
                // A socket failure has no response at all, so it gets the same fallback status as
                // a WebException without one.
                status = HttpStatusCode.InternalServerError;
            }

            // Every failure that did not return error content ends here, and callers take null as
            // failure.
            return null;
        }

        /// <summary>
        /// Fetch an URL, decoding the content with the given encoding.
        /// </summary>
        /// <param name="url">the content URL</param>
        /// <param name="postData">post data to be sent through a http post request</param>
        /// <param name="allowGzip">true if we allow gzip encoding, false if not</param>
        /// <param name="verbose"> </param>
        /// <param name="maxRetries"></param>
        public static string FetchUrlAsString(string url, string postData, bool allowGzip, bool verbose, int maxRetries, Encoding encoding)
        {
            // A maxRetries of zero or less makes no attempt and returns null.
            int retries = 0;
            string result = null;

            while (retries < maxRetries && result == null)
            {
                if (verbose)
                {
                    AppLog.Info("Attempt " + retries + " at fetching " + url);
                }

                // The wait grows by 50 ms per attempt: three attempts wait 0, 50 and 100 ms, so
                // the first call starts at once.
                Thread.Sleep(retries * 50);
                // Each pass is one attempt through the single-try overload. An empty body is a
                // non-null string, so it counts as success and stops the loop.
                result = FetchUrlAndProcess(url, postData, allowGzip, inStream => new StreamReader(inStream, encoding).ReadToEnd());
                retries ++;
            }

            return result;
        }

        public static string FetchUrlAsString(string url, string postData, bool allowGzip)
        {
            // One attempt, decoded as UTF-8.
            return FetchUrlAsString(url, postData, allowGzip, false, 1, Encoding.UTF8);
        }

        public static string FetchUrlAsString(string url, string postData, bool allowGzip, int maxRetries)
        {
            return FetchUrlAsString(url, postData, allowGzip, false, maxRetries, Encoding.UTF8);
        }

        private static T GetDataFromResponse<T>(WebResponse webResponse, Func<Stream, T> streamProcessor, out HttpStatusCode status)
        {
            if (webResponse == null)
            {
                throw new ArgumentNullException("webResponse");
            }

            Stream stream = webResponse.GetResponseStream();
            
            if (webResponse is HttpWebResponse)
            {
                var response = webResponse as HttpWebResponse;

                // Content-Encoding is matched by substring, with gzip tested first. Any other
                // value leaves the stream as received.
                if (response.ContentEncoding.ToLower().Contains("gzip"))
                {
                    stream = new GZipStream(stream, CompressionMode.Decompress);
                }
                else if (response.ContentEncoding.ToLower().Contains("deflate"))
                {
                    stream = new DeflateStream(stream, CompressionMode.Decompress);
                }

                status = response.StatusCode;
            }
            else
            {
                // A non-HTTP response has no status code, so OK is reported.
                status = HttpStatusCode.OK;
            }
                                                
            var retVal = streamProcessor(stream);
            stream.Close(); // The stream processor may not close the stream, so it is closed here.
            return retVal; 
        }
    }
}
