/*
 * Fetches text or raw bytes from a URI and returns a result carrying the content, HTTP status,
 * requested URI and any caught exception.
 */
using System;
using System.Net;

namespace Selroto.Utilities.General
{
    public interface IUriGetter
    {
        string BaseUri { get; set; }
        IUriGetterResult GetUri(string uri);
        IUriGetterResult DownloadData(string uri);
    }
  
    public interface IUriGetterResult
    {
        string Content { get; }
        byte[] ByteContent { get; set; }
        System.Net.HttpStatusCode Status { get; }
        string RequestUri { get; }
        Exception Exception { get; set; }

    }       
}
