// Verbs of Selroto.Browsing.Feeds: an Atom/RSS feed browsed as a folder.
using System;
using Selroto.Browsing.Core.Interfaces;
using Selroto.Browsing.Core.Models;
using Selroto.Browsing.Feeds.Models;

namespace Host
{
  internal static class BrowsingFeedsVerbs
  {
    /// <summary>Lists a feed as a folder (sub-folders first), searching it when terms are given, and its next page.</summary>
    [Verb("browse", "<feed-url> [search terms]")]
    static int Browse(string[] args)
    {
      var folder = new FeedFolder { Path = args[0] };
      var context = new RefreshContext { Path = args[0] };
      var entries = folder.Refresh(context);
      if (args.Length > 1)
      {
        context.SearchText = args[1];
        entries = folder.Refresh(context);
      }
      Console.WriteLine("{0} (start {1}, total {2}, search {3})", folder.Title, folder.StartIndex, folder.TotalCount, folder.CanSearch);
      Print(entries);
      if (folder.CanLoadNextPage)
      {
        context.PreviousCount = entries.Count;
        Console.WriteLine("next page:");
        Print(folder.LoadNextPage(context));
      }
      return 0;
    }

    private static void Print(System.Collections.Generic.IEnumerable<IEntry> entries)
    {
      foreach (var entry in entries)
      {
        var folder = entry as FeedFolder;
        Console.WriteLine(folder != null ? "[{0}] {1} ({2})" : "{0} {1}", folder != null ? "folder" : "-", entry.Title, folder != null ? folder.Count : null);
      }
    }
  }
}
