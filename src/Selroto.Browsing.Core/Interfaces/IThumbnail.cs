/*
 * Exposes an item's thumbnail as an untyped object value.
 */
namespace Selroto.Browsing.Core.Interfaces
{
  public interface IThumbnail
  {
    object Thumbnail { get; }
  }
}
