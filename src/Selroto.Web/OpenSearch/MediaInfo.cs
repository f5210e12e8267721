using System;

namespace Selroto.Web.OpenSearch
{
  /// <summary>
  /// Conatins media info for a given atom item.
  /// </summary>
  public class MediaInfo
  {
    public Uri Uri { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }

    /// <summary>
    /// For example Width 640 and Height 360 give "640 x 360"; unknown sizes show as "0 x 0".
    /// </summary>
    public string Dimensions
    {
      get { return string.Format("{0} x {1}", Width, Height); }
    }

    public bool HasDimensions
    {
      // Both sides must be positive, so a single known dimension still counts as none.
      get { return Width > 0 && 0 < Height; }
    }
  }
}
