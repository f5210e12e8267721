// Verbs of Selroto.Browsing.Feeds.GraphicHub: the Graphic Hub REST feeds browsed as folders.
using System;
using Selroto.Browsing.Core.Models;
using Selroto.Browsing.Feeds.GraphicHub;

namespace Host
{
  internal static class BrowsingFeedsGraphicHubVerbs
  {
    /// <summary>Finds the Graphic Hub root under the service feed and lists it, then each sub-folder (with the filter term).</summary>
    [Verb("gh-browse", "<service-feed-url> [filter term]")]
    static int GhBrowse(string[] args)
    {
      var root = new VizGhRootFeedFolder(args.Length > 1 ? args[1] : null) { Path = args[0] };
      var context = new RefreshContext { Path = args[0] };
      var entries = root.Refresh(context);
      Console.WriteLine("{0} at {1}", root.Title, context.Path);
      foreach (var entry in entries)
      {
        var folder = entry as VizGhFeedFolder;
        Console.WriteLine("{0} {1}", folder != null ? "[folder]" : "-", entry.Title);
        if (folder == null)
          continue;
        foreach (var sub in folder.Refresh(new RefreshContext { Path = folder.Path }))
          Console.WriteLine("    {0} {1}", sub is VizGhFeedFolder ? "[folder]" : "-", sub.Title);
      }
      return 0;
    }
  }
}
