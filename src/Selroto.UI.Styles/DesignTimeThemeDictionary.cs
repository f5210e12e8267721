namespace Selroto.UI.Styles
{
  /// <summary>
  /// Loads all theme dictionaries for use during design-time Cider editing.
  /// </summary>
  public class DesignTimeThemeDictionary : ThemeDictionary
  {
    /// <summary>
    /// Passes true to the base, which this type uses to load all theme dictionaries for the
    /// designer.
    /// </summary>
    public DesignTimeThemeDictionary()
      : base(true)
    {
    }
  }
}
