namespace Selroto.Controls.Wpf
{
  /// <summary>
  /// Describes to use of direction in the tree view.
  /// </summary>
  public enum SearchDirection
  {
    /// <summary>None of the two</summary>
    None,

    /// <summary>Forwards the search</summary>
    Forwards,

    /// <summary>Backwards the search</summary>
    Backwards
  }
}
