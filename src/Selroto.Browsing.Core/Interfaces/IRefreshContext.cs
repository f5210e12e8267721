/*
 * Per-request settings handed to IFolder.Refresh and IPaging.LoadNextPage; only Path, SearchText
 * and PreviousCount can be set through this interface.
 */
using System.Net;
using System.Threading;

namespace Selroto.Browsing.Core.Interfaces
{
  public interface IRefreshContext
  {
    ICredentials Credentials { get; }
    CancellationToken Token { get; }
    string Path { get; set; }
    string SearchText { get; set; }
    bool MustLoadPath { get; }
    bool MustLoadRelatedPath { get; }
    long PreviousCount { get; set; }
  }
}
