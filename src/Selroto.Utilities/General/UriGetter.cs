/*
 * Fetches URI content. GetUri prefixes relative paths with BaseUri and reads the response through
 * FetchUri as UTF-8 text along with its status. DownloadData fetches raw bytes with WebClient and
 * reports failure in the result rather than throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Selroto.Utilities.General
{
    public class UriGetter : IUriGetter
    {
        protected readonly bool ReturnErrorContent;

        public UriGetter(bool returnErrorContent = false)
        {
            this.ReturnErrorContent = returnErrorContent;
        }

        public string BaseUri { get; set; }

        public IUriGetterResult GetUri(string uri)
        {
            // No separator is added: BaseUri api/ with items gives api/items, and an empty BaseUri
            // or a uri containing :// leaves the uri as given.
            uri = ExpandUri(this.BaseUri, uri);
            return FetchUri(uri);
        }

        public virtual IUriGetterResult DownloadData(string uri)
        {
        	var result = new UriGetterResult();
            try
            {
            	var client = new WebClient();
                result.ByteContent = client.DownloadData(uri);
            	result.Status = HttpStatusCode.OK;
				return result;
            }
            catch(Exception ex)
            {
            	// Any exception maps to BadRequest, with the exception kept and ByteContent left
            	// null; BaseUri is never applied on this path.
            	result.Status = HttpStatusCode.BadRequest;
            	result.Exception = ex;
            	return result;
            }
        }
        
        protected virtual IUriGetterResult FetchUri(string absoluteUri)
        {
            HttpStatusCode status;
            string result = HttpTools.FetchUrlAndProcess<string>(absoluteUri, null, true, delegate(Stream inStream)
            {

                using (StreamReader sr = new StreamReader(inStream, Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }

            }, ReturnErrorContent, out status);
            return new UriGetterResult { Content = result, Status = status, RequestUri = absoluteUri };
        }

        private static string ExpandUri(string baseUri, string uri)
        {

            if (!(String.IsNullOrEmpty(baseUri) || String.IsNullOrEmpty(uri) || uri.Contains("://")))
            {
                return baseUri + uri;
            }

            return uri;
        }
    }
}
