using System;
using Selroto.Browsing.Core.Interfaces;

namespace Selroto.Browsing.Feeds.Interfaces
{
  public interface IFeedRefreshContext : IRefreshContext
  {
    /// <summary>
    /// Gets or sets a function that returns an IDownloadUriResult based on a given uri  string. This
    /// can by used by user to implement custom get logic. The default implementation is not credtials safe.
    /// Use <see cref="T:Selroto.Web.Authentication.AuthenticatingWebRequestCreate"/> to make it credential safe.
    /// </summary>
    Func<string, IDownloadUriResult> DownloadUriFunc { get; set; }
  }
}
