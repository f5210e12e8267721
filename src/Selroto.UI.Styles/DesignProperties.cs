using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Selroto.UI.Styles
{
  public static class DesignProperties
  {
    /// <summary>
    /// Used for design-time only.
    /// Has no effect when assigned from code or from within an executing application.
    /// Use this property to apply specific Selroto.UI theme styles within a Cider design-time environment.
    /// </summary>
    public static readonly DependencyProperty ThemeProperty = DependencyProperty.RegisterAttached("Theme", typeof(Theme), typeof(DesignProperties), new PropertyMetadata(Theme.Default, DesignThemeChanged));

    /// <summary>
    /// Handles property change only if in Design mode.
    /// </summary>
    /// <param name="d">The attached object</param>
    /// <param name="e">The property value changed event args</param>
    private static void DesignThemeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // Outside the designer the change is ignored, so setting the property at run time does
      // nothing.
      if (DesignerProperties.GetIsInDesignMode(d))
      {
        // Only execute resource dictionary loading logic when in Design mode
        var element = d as FrameworkElement;
        // Only FrameworkElements can hold the merged dictionaries and resource references.
        if (e.NewValue == null || element == null)
          return;

        var newTheme = (Theme)e.NewValue;

        if (newTheme != Theme.Default)
        {
          // Load new design theme
          var dictionaryManager = new InternalThemeManager(element);
          dictionaryManager.Theme = newTheme;

          // Only fills Foreground and Background where nothing was set explicitly or bound.
          ApplyDefaultValue(element, Control.ForegroundProperty, Selroto.UI.Styles.Brushes.ForegroundBrushKey);
          ApplyDefaultValue(element, Control.BackgroundProperty, Selroto.UI.Styles.Brushes.ContentBackgroundBrushKey);
        }
        else
        {
          // Values are cleared before the theme dictionary is removed, because ClearValue compares
          // against a resource lookup that still needs that dictionary.
          ClearValue(element, Control.ForegroundProperty, Selroto.UI.Styles.Brushes.ForegroundBrushKey);
          ClearValue(element, Control.BackgroundProperty, Selroto.UI.Styles.Brushes.ContentBackgroundBrushKey);
          InternalThemeManager.RemoveThemeDictionary(element);
        }
      }
    }

    /// <summary>
    /// Useful for setting properties such as Foreground and Background to themed default values
    /// without delving into Templates, if those values are not overridden by explicit assignment.
    /// </summary>
    /// <param name="element">UI element on which to set default value.</param>
    /// <param name="dp">Dependency property identifier.</param>
    /// <param name="key">Resource key used to look up default value.</param>
    private static void ApplyDefaultValue(FrameworkElement element, DependencyProperty dp, ResourceKey key)
    {
      var bindingExpr = element.GetBindingExpression(dp);
      var valueSource = DependencyPropertyHelper.GetValueSource(element, dp);

      // A binding or any non-default value source counts as an explicit choice and is left alone.
      if (bindingExpr == null && valueSource.BaseValueSource == BaseValueSource.Default)
      {
        // A resource reference rather than a value, so the property follows later theme dictionary
        // changes.
        element.SetResourceReference(dp, key);
      }
    }

    /// <summary>
    /// Instead of setting the value to DependencyProperty.UnsetValue, we check if
    /// the current value is the same as the value found by the theme resource lookup. In that
    /// case we clear the value.
    /// </summary>
    /// <param name="element">UI element on which to clear value.</param>
    /// <param name="dp">Dependency property identifier.</param>
    /// <param name="key">Resource key used to look up default value.</param>
    private static void ClearValue(FrameworkElement element, DependencyProperty dp, ResourceKey key)
    {
      var value = element.GetValue(dp);
      var fromTheme = element.TryFindResource(key);

      // Reference comparison: only a value that is the theme's own resource is cleared, leaving
      // user-set values in place.
      if (value != null && value == fromTheme)
        element.ClearValue(dp);
    }

    /// <summary>
    /// Getter for the theme property value.
    /// </summary>
    /// <param name="obj">Object to get theme value from.</param>
    /// <returns>The theme value.</returns>
    [Category("Selroto.UI")]
    [Description("Provides Design-Time Theme")]
    [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
    public static Theme GetTheme(DependencyObject obj)
    {
      return (Theme)obj.GetValue(ThemeProperty);
    }

    /// <summary>
    /// Setter for the theme property value.
    /// </summary>
    /// <param name="obj">Object to set theme value to.</param>
    /// <param name="value">The theme value to set.</param>
    public static void SetTheme(DependencyObject obj, Theme value)
    {
      obj.SetValue(ThemeProperty, value);
    }
  }
}
