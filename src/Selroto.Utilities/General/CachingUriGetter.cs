/*
 * Puts a dictionary keyed by the exact URI string in front of UriGetter; both download paths look
 * there first and store whatever the base class returns, and OnlyLookInCache turns a miss into a
 * NotFound result instead of a fetch.
 */
using System.Collections.Generic;
using static System.Environment;
using Selroto.Utilities.Logging;

namespace Selroto.Utilities.General
{
    public class CachingUriGetter : UriGetter
    {
        public CachingUriGetter() : base(false)
        {
        }

        public bool OnlyLookInCache { get; set; }

        private readonly IDictionary<string, IUriGetterResult> cache = new Dictionary<string, IUriGetterResult>();

        public void AddToCache(string uri, IUriGetterResult data)
        {
            cache[uri] = data;
        }

        public void AddToCache(string uri, string data)
        {
            AddToCache(uri, new UriGetterResult() {Content = data, Status = System.Net.HttpStatusCode.OK});
        }

        public void Empty()
        {
            cache.Clear();
        }

        public override IUriGetterResult DownloadData(string absoluteUri)
        {
            var uri = absoluteUri;
            IUriGetterResult ret;
            // Downloads only when the URI is missing and cache-only mode is off.
            if (!cache.TryGetValue(uri, out ret) && !OnlyLookInCache)
            {
                ret = base.DownloadData(uri);
                // Results are stored whatever their status, so a failed response is served from
                // the cache on later calls until Empty is called.
                AddToCache(uri, ret);
            }
            else
            {
                // Runs whenever no download happens, listing every cached key.
                AppLog.Debug("CachingUriGetter.DownloadData: Unable to find uri:{0}{1}{0}Available uris:{0}{2}", NewLine, absoluteUri, string.Join(NewLine, cache.Keys));
            }
            // Covers a cache-only miss and also a null stored for the URI.
            return ret ?? new UriGetterResult { Status = System.Net.HttpStatusCode.NotFound };
        }

        protected override IUriGetterResult FetchUri(string absoluteUri)
        {
            var uri = absoluteUri;
            IUriGetterResult ret;
            if (!cache.TryGetValue(uri, out ret) && !OnlyLookInCache)
            {
                ret = base.FetchUri(uri);
                AddToCache(uri, ret);
            }
            return ret ?? new UriGetterResult {Status = System.Net.HttpStatusCode.NotFound};
        }
    }
}
