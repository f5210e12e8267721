// Verbs of Selroto.Web: asset search over OpenSearch, AtomPub feeds and transfer jobs.
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Selroto.Web.OpenSearch;
using Selroto.Web.SyndicationService;
using Selroto.Web.Utilities;

namespace Host
{
  internal static class WebVerbs
  {
    /// <summary>Searches the provider of an OpenSearch description (or service document) and prints one line an item.</summary>
    [Verb("search", "<description-url> <terms> [count]")]
    static int Search(string[] args)
    {
      var searcher = new MultiHostAssetSearcher();
      var provider = new AssetSearchProvider(new Uri(args[0]));
      searcher.AddProvider(provider);
      var count = args.Length > 2 ? int.Parse(args[2]) : 20;
      foreach (var item in searcher.Search(new SearchParam(args[1]) { MaxResults = count }, count).ToEnumerable())
      {
        Console.WriteLine("{0}\t{1}\t{2}", item.MediaType, item.Title, item.MediaUri);
      }
      Console.WriteLine("tags: {0}; next: {1}", string.Join(", ", provider.Tags.Select(t => t.Label)), provider.Next);
      return 0;
    }

    /// <summary>Reads an AtomPub feed and prints its entries.</summary>
    [Verb("feed", "<feed-url>")]
    static int Feed(string[] args)
    {
      var feed = new SyndicationServiceAsync(null).GetFeedAsync(new Uri(args[0])).Result;
      foreach (var item in feed.Items)
      {
        Console.WriteLine("{0}\t{1}", item.Id, item.Title == null ? string.Empty : item.Title.Text);
      }
      return 0;
    }

    /// <summary>Tells the transfer destinations of a transfer-media link that the media will soon be used.</summary>
    [Verb("soon-used", "<transfer-media-url>")]
    static int SoonUsed(string[] args)
    {
      var jobs = new AssetJobExecutor(new AssetTrigger()).NotifyMediaWillSoonBeUsed(new Uri(args[0]), CancellationToken.None).Result;
      foreach (var job in jobs)
      {
        Console.WriteLine("{0}\t{1}", job.Id, job.GetSelfLink());
      }
      Console.WriteLine("{0} job(s)", jobs.Count);
      return 0;
    }
  }
}
