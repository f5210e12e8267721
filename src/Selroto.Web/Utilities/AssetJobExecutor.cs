/*
 * Tells the trigger that a transfer medium will soon be used. On a background task it asks the
 * trigger for the URIs that match the "soon-used" term, then calls TriggerJob once per URI with
 * empty data. It collects the resulting SyndicationItems in URI order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Threading;
using System.Threading.Tasks;

namespace Selroto.Web.Utilities
{
    public class AssetJobExecutor
    {
        private readonly ITrigger trigger;

        public AssetJobExecutor(ITrigger trigger)
        {
            this.trigger = trigger;
        }

        public Task<List<SyndicationItem>> NotifyMediaWillSoonBeUsed(Uri transferMediaUri, CancellationToken token = default(CancellationToken))
        {
            return TriggerJobWithTerm(string.Empty, transferMediaUri, "soon-used", token);
        }

        private Task<List<SyndicationItem>> TriggerJobWithTerm(string data, Uri transferMediaUri, string term, CancellationToken token)
        {
            return Task
                .Factory
                .StartNew(() =>
                    {
                        var uris = trigger.GetTriggerUris(transferMediaUri, term, token);
                        // When no URIs come back, the task yields an empty list rather than null.
                        if (uris.Count() > 0)
                        {
                            return uris
                                .Select(url => trigger.TriggerJob(data, url, token))
                                .ToList();
                        }
                        return new List<SyndicationItem>();
                    }
                );
        }
    }
}
