using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Selroto.Utilities.Logging;
using Selroto.Web.OpenSearch;
using Selroto.Web.SyndicationService;

namespace Selroto.Web.Interop
{
    /// <summary>
    /// The asset search the host runs over one or more OpenSearch asset providers: each search or
    /// page is sent to every provider, and the results are reported to the callback listener on the
    /// caller's thread, the total first, then each asset or person.
    /// </summary>
    [Guid("5EF64EA2-04E6-41E9-8F56-6A8669433520")]
    [ComVisible(true)]
    public class AssetSearchGuestModule : IAssetSearch
    {
        private readonly List<IAssetSearchProvider> providers = new List<IAssetSearchProvider>();
        private IAssetSearchCallbackListener listener;
        private CancellationTokenSource tokenSource = new CancellationTokenSource();
        private IDuplicateItemRemover duplicateItemRemover;
        private int maximumCount;

        public bool HasNextResult { get { return providers.Any(p => p.Next != null); } }
        public bool HasPreviousResult { get { return providers.Any(p => p.Previous != null); } }
        public bool HasFirstResult { get { return providers.Any(p => p.First != null); } }
        public bool HasLastResult { get { return providers.Any(p => p.Last != null); } }

        /// <summary>
        /// Wraps an asset for COM clients.
        /// </summary>
        public static IAssetSearchItem GetAssetSearchItem(AssetItem item)
        {
            return new AssetSearchItem(item);
        }

        public bool CheckIfProvidersSupportMediaType(SearchType type)
        {
            return providers.Any(p => p.IsMediaTypesSupported(new[] { type.GetMedia() }));
        }

        /// <summary>
        /// Adds the provider of an OpenSearch description (or AtomPub service document); each call
        /// adds one more. The description is read now.
        /// </summary>
        public void Configure(string uri, string username, string password)
        {
            try
            {
                providers.Add(new AssetSearchProvider(new Uri(uri), username ?? string.Empty, password ?? string.Empty));
            }
            catch (UriFormatException e)
            {
                throw new UriFormatException("Invalid URL specified for Asset Search provider (" + uri + "). Please check Pilot Data Server Search Provider settings", e);
            }
        }

        public void SetCallbackListener(IAssetSearchCallbackListener callbackListener)
        {
            var previous = listener;
            listener = callbackListener;
            if (previous != null && previous != callbackListener && Marshal.IsComObject(previous))
            {
                Marshal.ReleaseComObject(previous);
            }
        }

        /// <summary>
        /// Searches every provider that serves one of the requested media types. The keywords are
        /// all required or any one of them, as MustHaveAllTags says; the disallowed ones are denied.
        /// At most Count items are reported (all when 0), and items the duplicate remover has seen
        /// at another provider are left out.
        /// </summary>
        public void Search(ISearchParams interopSearchParams)
        {
            var terms = (interopSearchParams.Keywords.GetKeywordsList() ?? Enumerable.Empty<AssetTag>()).Select(t => t.Term).ToList();
            var searchParam = new SearchParam(interopSearchParams.SearchText, interopSearchParams.GetMediaList().ToList())
            {
                MaxResults = interopSearchParams.MaxResults,
                DenyTags = (interopSearchParams.DisallowedKeywords.GetKeywordsList() ?? Enumerable.Empty<AssetTag>()).Select(t => t.Term).ToList()
            };
            if (interopSearchParams.MustHaveAllTags)
            {
                searchParam.AllTags = terms;
            }
            else
            {
                searchParam.AnyTags = terms;
            }
            duplicateItemRemover = interopSearchParams.DuplicateItemRemover;
            maximumCount = interopSearchParams.Count;

            Run(providers, (p, token) => p.Search(searchParam, token));
        }

        public IAssetKeywordList GetKeywords()
        {
            return new AssetKeywordList(providers.SelectMany(p => p.Tags).GroupBy(t => t.Term).Select(g => g.First()));
        }

        /// <summary>
        /// Reads the document an invoker link (of an editor such as Easycut) points to.
        /// </summary>
        public string GetInvoker(string uri)
        {
            var request = WebRequest.Create(uri);
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        public void GetNext() { RunPage(p => p.Next); }
        public void GetPrevious() { RunPage(p => p.Previous); }
        public void GetFirst() { RunPage(p => p.First); }
        public void GetLast() { RunPage(p => p.Last); }

        /// <summary>
        /// Stops the running search; nothing more of it is reported.
        /// </summary>
        public void Canceled()
        {
            tokenSource.Cancel();
        }

        private void RunPage(Func<IAssetSearchProvider, Uri> link)
        {
            Run(providers.Where(p => link(p) != null), (p, token) => p.Search(link(p), token));
        }

        /// <summary>
        /// Cancels the search before, starts the providers' searches and reports them all once they
        /// have finished, on the scheduler of the calling thread.
        /// </summary>
        private void Run(IEnumerable<IAssetSearchProvider> searchedProviders, Func<IAssetSearchProvider, CancellationToken, Task<OpenSearchResult>> search)
        {
            tokenSource.Cancel();
            tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            var scheduler = GetMainThreadScheduler();
            var targets = searchedProviders.ToList();
            var searches = targets.Select(p => search(p, token)).ToList();
            Task.WhenAll(searches).ContinueWith(_ => Report(searches, targets, token), token, TaskContinuationOptions.None, scheduler);
        }

        private void Report(List<Task<OpenSearchResult>> searches, List<IAssetSearchProvider> searchedProviders, CancellationToken token)
        {
            foreach (var failed in searches.Where(s => s.IsFaulted))
            {
                Trace.TraceError(Logger.ExceptionToMessage(failed.Exception.GetBaseException()));
            }
            var results = searches.Select((s, i) => new { Search = s, Location = (object)searchedProviders[i] })
                                  .Where(r => r.Search.Status == TaskStatus.RanToCompletion)
                                  .ToList();
            if (listener == null || token.IsCancellationRequested)
            {
                return;
            }

            var total = results.Sum(r => r.Search.Result.TotalResults);
            listener.ReportInitialResult(total);

            var current = 0;
            foreach (var result in results)
            {
                foreach (var item in result.Search.Result.ResultSet ?? Enumerable.Empty<BaseItem>())
                {
                    if (token.IsCancellationRequested || (maximumCount > 0 && current >= maximumCount))
                    {
                        return;
                    }
                    if (duplicateItemRemover != null && duplicateItemRemover.HasBeenSeen(item.AtomId, result.Location))
                    {
                        continue;
                    }
                    var asset = item as AssetItem;
                    var person = item as PersonItem;
                    if (asset != null)
                    {
                        listener.ReportPartialResultProgress(GetAssetSearchItem(asset), ++current, total);
                    }
                    else if (person != null)
                    {
                        listener.ReportPersonSearchResultProgress(new Person(person), ++current, total);
                    }
                }
            }
        }

        private static TaskScheduler GetMainThreadScheduler()
        {
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            }
            return TaskScheduler.FromCurrentSynchronizationContext();
        }
    }
}
