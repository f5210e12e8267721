/*
 * Refresh context that also carries the function used to download a URI's content.
 */
using System;
using Selroto.Browsing.Core.Models;
using Selroto.Browsing.Feeds.Interfaces;

namespace Selroto.Browsing.Feeds.Controls.Wpf
{
    public class FeedRefreshContext : RefreshContext, IFeedRefreshContext
    {
        public Func<string,IDownloadUriResult> DownloadUriFunc {get; set;}
    }
}
