/*
 * Lets a source load results page by page, with start index, optional total and a more-available
 * flag.
 */
using System.Collections.Generic;

namespace Selroto.Browsing.Core.Interfaces
{
  public interface IPaging
  {
    long? TotalCount { get; }
    long StartIndex { get; }
    bool CanLoadNextPage { get; }
    ICollection<IEntry> LoadNextPage(IRefreshContext context);
  }
}
