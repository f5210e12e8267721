/*
 * Defines an attached string property, "Text". Its only accessors are GetText and SetText, and the
 * designer offers it on TextBox, DatePicker and ComboBox.
 */
using System.Windows;

namespace Selroto.UI.Styles
{
  public class HintText
  {
    /// <summary>
    /// There is no default beyond null and no change callback, so templates or styles must read the
    /// value themselves.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached("Text", typeof(string), typeof(HintText), new PropertyMetadata());

    [AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.TextBox))]
    [AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.DatePicker))]
    [AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.ComboBox))]
    [System.ComponentModel.Category("Common")]
    public static string GetText(DependencyObject obj)
    {
      return (string)obj.GetValue(TextProperty);
    }

    public static void SetText(DependencyObject obj, string value)
    {
      obj.SetValue(TextProperty, value);
    }
  }
}
