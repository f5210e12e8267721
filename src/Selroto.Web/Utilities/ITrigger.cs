/*
 * Declares finding trigger URIs for a term under a transfer media URI and triggering a job with
 * string data on a URI, each offered with and without a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Syndication;
using System.Threading;

namespace Selroto.Web.Utilities
{
    /// <summary>
    /// Finds trigger uris and triggers jobs on them.
    /// </summary>
    public interface ITrigger
    {
        IEnumerable<Uri> GetTriggerUris(Uri transferMediaUri, string term);
        IEnumerable<Uri> GetTriggerUris(Uri transferMediaUri, string term, CancellationToken token);
        SyndicationItem TriggerJob(string data, Uri uri);
        SyndicationItem TriggerJob(string data, Uri uri, CancellationToken token);
    }
}
