namespace Selroto.Controls.Wpf
{
  /// <summary>
  /// Formats and parses objects of a given type for text representation.
  /// </summary>
  /// <typeparam name="TValue">The type of objects to present.</typeparam>
  public interface IValuePresenter<TValue>
  {
    /// <summary>
    /// Converts a string to the object of type <typeparamref name="TValue"/>
    /// that it represents.
    /// </summary>
    /// <param name="s">The string to parse.</param>
    /// <returns>The converted object.</returns>
    TValue Parse(string s);

    /// <summary>
    /// Gets a string with the textual presentation of the specified value.
    /// </summary>
    /// <param name="value">The value to format.</param>
    string Format(TValue value);

    /// <summary>
    /// Converts a string to an object of type <typeparamref name="TValue"/>
    /// it represents.
    /// </summary>
    /// <param name="s">The string to parse.</param>
    /// <param name="result">The resultant object.</param>
    /// <returns>A value indicating whether the conversion succeeded.</returns>
    bool TryParse(string s, out TValue result);
  }
}
