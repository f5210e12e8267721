// Verbs of Selroto.Web.Interop: the web guest modules the host creates for downloads, the VME
// check and the asset search; callbacks arrive through the host's synchronization context.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Selroto.Web.Interop;

namespace Host
{
  internal static class WebInteropVerbs
  {
    /// <summary>
    /// The host's UI thread: callbacks posted to it run on the thread that pumps it.
    /// </summary>
    private sealed class HostLoop : SynchronizationContext
    {
      private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
      /// <summary>
      /// Only Post is queued for the pumping thread. Send and CreateCopy keep
      /// SynchronizationContext's own behaviour: Send runs the callback at once on the calling
      /// thread, and a copy posts to the thread pool. A UI thread's context would run both on that
      /// thread.
      /// </summary>
      public override void Post(SendOrPostCallback d, object state) { queue.Add(() => d(state)); }
      public bool PumpUntil(Func<bool> done)
      {
        Action action;
        while (!done())
        {
          // A UI loop keeps waiting, but this one gives up and returns false once ten seconds pass
          // with nothing posted, even if the awaited answer would arrive later.
          if (!queue.TryTake(out action, 10000))
            return false;
          action();
        }
        return true;
      }
    }

    private sealed class Listener : IVmeAvailabilityCallback, IAssetSearchCallbackListener
    {
      public readonly SemaphoreSlim Signal = new SemaphoreSlim(0);
      public int Total = -1;
      public void VmeAvailable(bool available) { Console.WriteLine("VME available: {0}", available); Signal.Release(); }
      public void ReportInitialResult(int totalResult) { Total = totalResult; Console.WriteLine("total: {0}", totalResult); Signal.Release(); }
      public void ReportPartialResultProgress(IAssetSearchItem item, int currentCount, int totalCount)
      {
        Console.WriteLine("{0}/{1}\t{2}\t{3}\t{4}", currentCount, totalCount, item.MediaType, item.Title, item.MediaUri);
      }
      public void ReportPersonSearchResultProgress(IPerson item, int currentCount, int totalCount)
      {
        Console.WriteLine("{0}/{1}\tperson\t{2}\t{3}", currentCount, totalCount, item.Description, item.ImagesUri);
      }
    }

    /// <summary>Downloads a resource, with credentials for its address when a user is given.</summary>
    [Verb("download", "<url> [<user> <password>]")]
    static int Download(string[] args)
    {
      using (var web = new DotNetWebGuestModule())
      {
        if (args.Length > 2)
          web.UpdateUriAuthentication(args[0], args[1], args[2]);
        var result = web.Download(args[0], false);
        if (result.ErrorMessage != null)
        {
          Console.WriteLine("error: {0}", result.ErrorMessage);
          return 1;
        }
        Console.WriteLine("{0} bytes", result.GetBytes().Length);
        Console.WriteLine(result.GetString());
      }
      return 0;
    }

    /// <summary>Asks whether the VME service document answers within five seconds.</summary>
    [Verb("vme", "<service-url>")]
    static int Vme(string[] args)
    {
      var loop = new HostLoop();
      SynchronizationContext.SetSynchronizationContext(loop);
      var listener = new Listener();
      new VmeUtilsGuestModule().CheckVmeAvailability(args[0], 5000, listener);
      return loop.PumpUntil(() => listener.Signal.CurrentCount > 0) ? 0 : 1;
    }

    /// <summary>Searches the asset providers (comma-separated description addresses) and prints each item.</summary>
    [Verb("asset-search", "<description-url>[,<description-url>...] <terms> [count]")]
    static int AssetSearch(string[] args)
    {
      var listener = new Listener();
      var search = new AssetSearchGuestModule();
      search.SetCallbackListener(listener);
      foreach (var uri in args[0].Split(','))
        search.Configure(uri, string.Empty, string.Empty);
      // Configure blocks while it reads the description; the loop is only pumped from here on.
      var loop = new HostLoop();
      SynchronizationContext.SetSynchronizationContext(loop);
      search.Search(new Params { SearchText = args[1], MaxResults = args.Length > 2 ? int.Parse(args[2]) : 0 });
      if (!loop.PumpUntil(() => listener.Total >= 0))
        return 1;
      Console.WriteLine("next page: {0}", search.HasNextResult);
      return 0;
    }

    private sealed class Params : ISearchParams
    {
      public string SearchText { get; set; }
      public DateTime FromDate { get { return DateTime.MinValue; } }
      public DateTime ToDate { get { return DateTime.MaxValue; } }
      public ISearchTypeList SearchTypes { get { return new NoTypes(); } }
      public IAssetKeywordList Keywords { get { return null; } }
      public IAssetKeywordList DisallowedKeywords { get { return null; } }
      public bool MustHaveAllTags { get { return false; } }
      public bool SearchForPortraits { get { return false; } }
      public int MaxResults { get; set; }
      public int StartIndex { get { return 1; } }
      public bool IgnoreStartIndex { get { return true; } }
      public int Count { get { return 0; } }
      public int PersonId { get { return 0; } }
      public IDuplicateItemRemover DuplicateItemRemover { get { return new DuplicateItemRemoverFactory().CreateDuplicateItemRemover(); } }
    }

    private sealed class NoTypes : ISearchTypeList
    {
      public int Count() { return 0; }
      public SearchType ElementAt(int index) { throw new ArgumentOutOfRangeException("index"); }
    }
  }
}
