/*
 * Downloads a single Atom entry through a download function supplied by the caller and parses it
 * as a SyndicationItem, throwing WebException on failure.
 */
using System;
using System.Net;
using System.ServiceModel.Syndication;
using Selroto.Browsing.Feeds;
using Selroto.Browsing.Feeds.Interfaces;
using Selroto.Browsing.Feeds.Models;

namespace Selroto.Vdf.Controls.Wpf.Helpers
{
    internal class SyndicationItemHelper
    {
        public static SyndicationItem DownloadSyndicationItem(Func<string, IDownloadUriResult> downloadUriFunc, string syndicationItemUri)
        {
            IDownloadUriResult downloadResult = downloadUriFunc(syndicationItemUri);
            // Any status other than 200 throws, including other success codes; for example, a 404
            // is reported as "404 (NotFound)" together with the URI.
            if (downloadResult.StatusCode != HttpStatusCode.OK)
            {
                throw new WebException(string.Format(
                    "Unable to find resource.\nServer returned status code: {0} ({1})\nFor uri: {2}",
                    (int)downloadResult.StatusCode, downloadResult.StatusCode, syndicationItemUri));
            }

            // SyndicationFeedHelper turns the URI and the downloaded result into a reader before
            // parsing.
            SyndicationItem item = SyndicationItem.Load(SyndicationFeedHelper.CreateXmlReader(syndicationItemUri, downloadResult));
            if (item == null)
            {
                throw new WebException("Unable to load atom:entry from uri: " + syndicationItemUri);
            }

            return item;
        }
    }
}
