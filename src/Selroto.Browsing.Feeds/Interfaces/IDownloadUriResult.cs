/*
 * Contract for a download result: the HTTP status and the response body as text.
 */
using System.Net;

namespace Selroto.Browsing.Feeds.Interfaces
{
  public interface IDownloadUriResult
  {
    HttpStatusCode StatusCode { get; }

    string Content { get; }
  }
}
