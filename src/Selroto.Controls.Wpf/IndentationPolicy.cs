namespace Selroto.Controls.Wpf
{
  /// <summary>
  /// Defines indentation policy for tree list view items.
  /// </summary>
  public enum IndentationPolicy
  {
    /// <summary>
    /// Indent each item as defined in the node tree.
    /// </summary>
    IndentAsUnderlyingStructure,

    /// <summary>
    /// Do not indent invisible groups at visual root.
    /// </summary>
    DontIndentInvisibleGroups,

    /// <summary>
    /// Do not indent each item at all.
    /// </summary>
    NoAutoIndentation
  }
}
