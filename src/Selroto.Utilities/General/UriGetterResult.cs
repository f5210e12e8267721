/*
 * Settable result: GetUri fills Content, Status and RequestUri, while DownloadData fills
 * ByteContent, Status and, on failure, Exception.
 */
using System;
using System.Net;

namespace Selroto.Utilities.General
{
    public class UriGetterResult : IUriGetterResult
    {
        public string Content { get; set; }
        public byte[] ByteContent { get; set; }
        public HttpStatusCode Status { get; set; }
        public string RequestUri { get; set;}
        public Exception Exception { get; set; }
    }
}
