/*
 * Lets an item report total, folder and entry counts, each possibly null.
 */
namespace Selroto.Browsing.Core.Interfaces
{
  public interface ICanCount
  {
    int? Count { get; }
    int? FolderCount { get; }
    int? EntryCount { get; }
  }
}
