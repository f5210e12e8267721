/*
 * Lets an item state whether searching is available for it.
 */
namespace Selroto.Browsing.Core.Interfaces
{
  public interface ISearchable
  {
    bool CanSearch { get; }
  }
}
