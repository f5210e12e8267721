/*
 * Asks the executor to notify the "transfer-media" link of an Atom entry and turns the task's
 * result into transfer-request records for the registered callback. When the task completes, a
 * continuation on the caller's synchronization context reads the result. It maps each returned
 * syndication item into a TransferRequest, taking the title, the self link and the state, error,
 * warning and progress values from the MAM-namespace extensions. The whole list goes to
 * ReportJobExecutingResult, and any exception goes to ReportError. Nothing is reported while no
 * callback is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using Selroto.Interop.Wpf;
using Selroto.Utilities.Logging;
using Selroto.Web.Utilities;

namespace Selroto.Web.Interop
{
    public class AssetJobExecutorGuestModule : IAssetJobExecutor
    {
        /// <summary>
        /// The MAM job states (mam:state, any case) as the COM-visible states report them; an
        /// unknown or missing state fails the result like a parse error.
        /// </summary>
        private static readonly Dictionary<string, RequestState> MamStates = new Dictionary<string, RequestState>(StringComparer.OrdinalIgnoreCase)
        {
            { "Scheduling", RequestState.Pending }, { "Pending", RequestState.Pending }, { "Waiting", RequestState.Waiting },
            { "Preparing", RequestState.Processing }, { "Active", RequestState.Processing }, { "Completed", RequestState.Done },
            { "Fatal", RequestState.Error }, { "Failed", RequestState.Error }, { "Cancel", RequestState.Cancelled },
            { "Canceling", RequestState.Cancelled }, { "Canceled", RequestState.Cancelled }
        };

        private readonly AssetJobExecutor executor;
        /// <summary>
        /// Null until SetCallbackListener is called, and every report checks it, so results that
        /// arrive before a listener is set are dropped. The continuation reads the field when it
        /// runs, so a listener swapped in mid-request gets the result.
        /// </summary>
        private IAssetExecutingCallback callback;

        public AssetJobExecutorGuestModule()
            : this(new AssetTrigger())
        {
            // NotifyTheMediaWillSoonBeUsed schedules its continuation with
            // TaskScheduler.FromCurrentSynchronizationContext, which throws
            // InvalidOperationException on a thread without a context; this only covers the thread
            // that constructs the module.
            if (SynchronizationContext.Current == null)
            {
                // some vendors use this in UI thread so we need this synchronization context
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            }
        }
        /// <summary>
        /// Installs no synchronization context, so the thread that later calls
        /// NotifyTheMediaWillSoonBeUsed must already have one.
        /// </summary>
        public AssetJobExecutorGuestModule(ITrigger trigger)
        {
            executor = new AssetJobExecutor(trigger);
        }

        public void SetCallbackListener(IAssetExecutingCallback listener)
        {
            callback = listener;
        }
        
        private class TransferRequest : ITransferRequest
        {
            public string Title { get; set; }
            public string SelfLink { get; set; }
            public RequestState State { get; set; }
            public string Warning { get; set; }
            public string Error { get; set; }
            public int Progress { get; set; }
        }
       
        private class TransferRequestList : ITransferRequestList
        {
            readonly IList<ITransferRequest> list;

            public TransferRequestList(IList<ITransferRequest> transferRequest)
            {
                list = transferRequest;
            }

            public int Count()
            {
                return list.Count;
            }

            /// <summary>
            /// ElementAtOrDefault returns null for an index out of range, for example ElementAt(3)
            /// on three entries, rather than throwing.
            /// </summary>
            public ITransferRequest ElementAt(int index)
            {
                return list.ElementAtOrDefault(index);
            }
        }

        /// <summary>
        /// Notifies server that the media will soon be used.
        /// </summary>
        /// <param name="xml">The transfer media xml.</param>
        public void NotifyTheMediaWillSoonBeUsed(string xml)
        {
            string transferMediaLlink;
            using (var reader = new StringReader(xml))
            {
                using (var feedReader = XmlReader.Create(reader))
                {
                    // Malformed XML or a non-entry document throws here, synchronously, before any
                    // task is started.
                    transferMediaLlink = GetLinkWithRelation(SyndicationItem.Load(feedReader), "transfer-media");
                }
            }

            // GetLinkWithRelation returns an empty string when no link matches, so the call ends
            // silently without contacting the executor or the callback.
            if (string.IsNullOrWhiteSpace(transferMediaLlink))
            {
                return;
            }

            // The Uri constructor needs an absolute link; a relative one throws UriFormatException
            // here.
            var task = executor.NotifyMediaWillSoonBeUsed(new Uri(transferMediaLlink));

            task.ContinueWith(antecedent =>
            {
                try
                {
                    // Reading Result of a faulted task throws AggregateException, which the
                    // general catch below handles; exceptions from converting the items, such as
                    // an unknown state, land there too.
                    SendResultCallback(task.Result);
                }
                catch (OperationCanceledException)
                {
                    //cancel
                }
                catch (Exception ex)
                {
                    // For an AggregateException from Result, the inner exception carries the real
                    // message. A direct exception such as KeyNotFoundException from the state
                    // lookup has no inner exception, so its own message is used.
                    var message = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                    if (callback != null)
                    {
                        callback.ReportError(message);
                    }
                }
            },
                CancellationToken.None,
                TaskContinuationOptions.None,
                TaskScheduler.FromCurrentSynchronizationContext());
        }

        internal ITransferRequest GetTransferRequest(SyndicationItem item)
        {
            var progress = 0;
            // A missing title becomes an empty string and a missing self link also becomes empty,
            // while a missing error or warning stays null.
            var result = new TransferRequest
                {
                    Title = item.Title != null ? item.Title.Text : string.Empty,
                    SelfLink = GetLinkWithRelation(item, "self"),
                    State = MamStates[GetValueOfMamElement(item, "state")],
                    Error = GetValueOfMamElement(item, "error"),
                    Warning = GetValueOfMamElement(item, "warning")
                };
            // Progress stays 0 when the element is absent or not an integer; "45" gives 45, while
            // "12.5" or "" gives 0.
            if (int.TryParse(GetValueOfMamElement(item, "progress"), out progress))
            {
                result.Progress = progress;
            }
            return result;
        }

        private string GetValueOfMamElement(SyndicationItem item, string elementName)
        {
            // Only elements in this namespace match; an element with the same local name in
            // another namespace is ignored.
            var name = XName.Get(elementName, "http://www.selroto.com/2010/mam");
            // Searches every extension and all of its descendants in document order, so the first
            // matching element wins, even a nested one.
            var element = item.ElementExtensions
                              .Select(extension => extension.GetObject<XElement>())
                              .DescendantsAndSelf(name)
                              .FirstOrDefault();
            if (element == null)
            {
                return null;
            }
            return element.Value;
        }
        
        void SendResultCallback(IEnumerable<SyndicationItem> items)
        {
            if (callback != null)
            {
                var transferRequest = new List<ITransferRequest>();
                foreach (var item in items)
                {
                    transferRequest.Add(GetTransferRequest(item));
                }
                // Items keep the feed's order in the list handed to the listener.
                callback.ReportJobExecutingResult(new TransferRequestList(transferRequest));
            }
        }

        private string GetLinkWithRelation(SyndicationItem item, string rel)
        {
            // The relation must match exactly, case included; when several links share it, the
            // first one is used.
            var link = item.Links.FirstOrDefault(l => l.RelationshipType == rel);
            if (link == null)
            {
                return string.Empty;
            }
            return link.Uri.ToString();
        }
    }
}
