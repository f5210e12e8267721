/*
 * Lets the UriGetter machinery use requests built by a caller-supplied factory; both fetch paths
 * pass the factory's request to HttpTools.FetchUrlAndProcess, one reading the body as raw bytes
 * and the other as UTF-8 text.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Selroto.Utilities.General
{
    // Used to make UriGetter accept other web requests than simple HTTP
    // Auth schemes by subclassing default HttpWebRequests in your path
    // for example and inject them with this class as a wrapper
public class CustomRequestUriGetter : UriGetter
    {
        /// <summary>
        /// Called once per request with the parsed absolute URI.
        /// </summary>
        private readonly Func<Uri, WebRequest> getWebRequest;
        public CustomRequestUriGetter(Func<Uri, WebRequest> getWebRequest) : base(false)
        {
            this.getWebRequest = getWebRequest;
        }

        public override IUriGetterResult DownloadData(string uri)
        {
            var ret = new UriGetterResult();
            HttpStatusCode status;
            try
            {
                // The cast requires the factory to return an HttpWebRequest; any other type, a
                // malformed URI or any download error ends in the catch with status BadRequest and
                // no content.
                var webReq = (HttpWebRequest)getWebRequest(new Uri(uri));
                // Download the data
                ret.ByteContent = HttpTools.FetchUrlAndProcess(webReq, null, false,
                          ReadFully, false, out status);
                ret.Status = status;
                return ret;
            }
            catch (Exception)
            {
                ret.Status = HttpStatusCode.BadRequest;
                return ret;
            }
        }

        /// <summary>
        /// Unlike DownloadData, nothing is caught here, so exceptions from the URI, the factory or
        /// the fetch reach the caller.
        /// </summary>
        protected override IUriGetterResult FetchUri(string absoluteUri)
        {
            HttpStatusCode status;
            var s = HttpTools.FetchUrlAndProcess(getWebRequest(new Uri(absoluteUri)), null, true,
                          inStream => new StreamReader(inStream, Encoding.UTF8).ReadToEnd(),
                          ReturnErrorContent, out status);
            return new UriGetterResult { Content = s, Status = status, RequestUri = absoluteUri };
        }

        /// <summary>
        /// Buffers the whole response stream in memory and returns it as an array.
        /// </summary>
        private static byte[] ReadFully(Stream input)
        {
            using (var ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
