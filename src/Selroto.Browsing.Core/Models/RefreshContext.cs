/*
 * Mutable IRefreshContext whose constructor sets no cancellation, an empty path and both load
 * flags to true.
 */
using System.Net;
using System.Threading;
using Selroto.Browsing.Core.Interfaces;

namespace Selroto.Browsing.Core.Models
{
  public class RefreshContext : IRefreshContext
  {
    public RefreshContext()
    {
      Token = CancellationToken.None;
      Path = string.Empty;
      MustLoadPath = true;
      MustLoadRelatedPath = true;
    }

    /// <summary>
    /// Credentials, SearchText and PreviousCount keep their type defaults: null, null and 0.
    /// </summary>
    public ICredentials Credentials { get; set; }
    public CancellationToken Token { get; set; }
    public string Path { get; set; }
    public string SearchText { get; set; }
    public bool MustLoadPath { get; set; }
    public bool MustLoadRelatedPath { get; set; }
    public long PreviousCount { get; set; }
  }
}
