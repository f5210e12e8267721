using System;

namespace Selroto.Browsing.Core.Interfaces
{
  /// <summary>
  /// Exposes the location of an item's thumbnail image as a Uri.
  /// </summary>
  public interface IThumbnailUri
  {
    Uri ThumbnailUri { get; }
  }
}
