/*
 * Carries a child collection's title, timestamp, down and related links and their item counts into
 * the FeedFolder constructor.
 */
using System;

namespace Selroto.Browsing.Feeds.Models
{
  public class FeedFolderMetaData
  {
    public string Title { get; set; }
    public DateTime LastUpdated { get; set; }
    public string DownLink { get; set; }
    public int? DownLinkCount { get; set; }
    public string RelatedLink { get; set; }
    public int? RelatedLinkCount { get; set; }
  }
}
