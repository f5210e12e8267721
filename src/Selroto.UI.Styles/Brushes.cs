/*
 * Builds, once per type load, a table of theme resource keys for named brush slots and a small
 * cache of brushes created in code. The static constructor fills both arrays from the two private
 * enums, so every public getter is a plain array lookup indexed by an enum value. Theme
 * dictionaries must register their brushes under the same ComponentResourceKey, owned by this type
 * and carrying the matching generated name, for lookups through these keys to find anything. The
 * only code-built brush is a frozen transparent SolidColorBrush.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Selroto.UI.Styles
{
  /// <summary>
  /// Defines the collection of Brush resources used to style Selroto.UI controls and windows.
  /// </summary>
  public static class Brushes
  {
    /// <summary>
    /// Holds one key per BrushKey member, at the index equal to that member's numeric value. The
    /// array is filled by the static constructor before any getter can run, and only this class can
    /// replace it.
    /// </summary>
    public static ResourceKey[] BrushKeys { get; private set; }

    /// <summary>
    /// Each key getter below follows the same pattern: it returns the cached key for one BrushKey
    /// slot, so repeated calls give the same instance rather than a new key.
    /// </summary>
    public static ResourceKey ForegroundBrushKey { get { return GetBrushResourceKey(BrushKey.Foreground); } }
    public static ResourceKey ForegroundDisabledBrushKey { get { return GetBrushResourceKey(BrushKey.ForegroundDisabled); } }
    /// <summary>
    /// Returns the key built for the ForegroundSelected slot, whose resource name is
    /// "Selroto.UI.Styles.Brushes.ForegroundSelectedBrushKey", not one derived from this property's
    /// name.
    /// </summary>
    public static ResourceKey ForegroundHighlightBrushKey { get { return GetBrushResourceKey(BrushKey.ForegroundSelected); } }
    public static ResourceKey BorderBrushKey { get { return GetBrushResourceKey(BrushKey.Border); } }
    public static ResourceKey BorderDisabledBrushKey { get { return GetBrushResourceKey(BrushKey.BorderDisabled); } }
    public static ResourceKey BorderSelectedBrushKey { get { return GetBrushResourceKey(BrushKey.BorderSelected); } }
    public static ResourceKey BackgroundSelectedBrushKey { get { return GetBrushResourceKey(BrushKey.BackgroundSelected); } }
    public static ResourceKey TextSelectionBrushKey { get { return GetBrushResourceKey(BrushKey.TextSelection); } }

    public static ResourceKey TextInputBackgroundBrushKey { get { return GetBrushResourceKey(BrushKey.TextInputBackground); } }
    public static ResourceKey TextInputBorderHoverBrushKey { get { return GetBrushResourceKey(BrushKey.TextInputBorderHover); } }

    public static ResourceKey ButtonBackgroundBrushKey { get { return GetBrushResourceKey(BrushKey.ButtonBackground); } }
    public static ResourceKey ButtonBackgroundHoverBrushKey { get { return GetBrushResourceKey(BrushKey.ButtonBackgroundHover); } }
    public static ResourceKey ButtonBackgroundPressedBrushKey { get { return GetBrushResourceKey(BrushKey.ButtonBackgroundPressed); } }
    public static ResourceKey ButtonBackgroundDisabledBrushKey { get { return GetBrushResourceKey(BrushKey.ButtonBackgroundDisabled); } }
    public static ResourceKey ButtonInnerShadowBrushKey { get { return GetBrushResourceKey(BrushKey.ButtonInnerShadow); } }
    public static ResourceKey ButtonForegroundCheckedBrushKey { get { return GetBrushResourceKey(BrushKey.ButtonForegroundChecked); } }
    public static ResourceKey ButtonIsDefaultStrokeBrushKey { get { return GetBrushResourceKey(BrushKey.ButtonIsDefaultStroke); } }
    public static ResourceKey ButtonIsDefaultGlowBrushKey { get { return GetBrushResourceKey(BrushKey.ButtonIsDefaultGlow); } }

    public static ResourceKey FocusedStrokeBrushKey { get { return GetBrushResourceKey(BrushKey.FocusedStroke); } }
    public static ResourceKey FocusedGlowBrushKey { get { return GetBrushResourceKey(BrushKey.FocusedGlow); } }

    public static ResourceKey CheckmarkBackgroundBrushKey { get { return GetBrushResourceKey(BrushKey.CheckmarkBackground); } }
    public static ResourceKey ContentBackgroundBrushKey { get { return GetBrushResourceKey(BrushKey.ContentBackground); } }
    public static ResourceKey SelectorBackgroundBrushKey { get { return GetBrushResourceKey(BrushKey.SelectorBackground); } }
    public static ResourceKey SelectorItemHoverBackgroundBrushKey { get { return GetBrushResourceKey(BrushKey.SelectorItemHoverBackground); } }
    public static ResourceKey SelectorHeaderBackgroundBrushKey { get { return GetBrushResourceKey(BrushKey.SelectorHeaderBackground); } }

    public static ResourceKey TextInputBackgroundFocusBrushKey { get { return GetBrushResourceKey(BrushKey.TextInputBackgroundFocus); } }
    public static ResourceKey TextInputBackgroundDisabledBrushKey { get { return GetBrushResourceKey(BrushKey.TextInputBackgroundDisabled); } }
    public static ResourceKey ExpanderBackgroundBrushKey { get { return GetBrushResourceKey(BrushKey.ExpanderBackground); } }
    public static ResourceKey ButtonBackgroundCheckedBrushKey { get { return GetBrushResourceKey(BrushKey.ButtonBackgroundChecked); } }
    public static ResourceKey ToolBarBackgroundBrushKey { get { return GetBrushResourceKey(BrushKey.ToolBarBackground); } }
    public static ResourceKey MenuBackgroundBrushKey { get { return GetBrushResourceKey(BrushKey.MenuBackground); } }
    public static ResourceKey TabItemBackgroundInactiveBrushKey { get { return GetBrushResourceKey(BrushKey.TabItemBackgroundInactive); } }

    public static ResourceKey WindowBorderBrushKey { get { return GetBrushResourceKey(BrushKey.WindowBorder); } }
    public static ResourceKey WindowTitleBarBackgroundBrushKey { get { return GetBrushResourceKey(BrushKey.WindowTitleBarBackground); } }
    public static ResourceKey StatusBarBackgroundBrushKey { get { return GetBrushResourceKey(BrushKey.StatusBarBackground); } }
    public static ResourceKey DividerShadowBrushKey { get { return GetBrushResourceKey(BrushKey.DividerShadow); } }
    public static ResourceKey DividerHighlightBrushKey { get { return GetBrushResourceKey(BrushKey.DividerHighlight); } }

    public static ResourceKey ScrollbarThumbBackgroundBrushKey { get { return GetBrushResourceKey(BrushKey.ScrollbarThumbBackground); } }
    public static ResourceKey SliderThumbBackgroundBrushKey { get { return GetBrushResourceKey(BrushKey.SliderThumbBackground); } }
    public static ResourceKey HyperLinkForegroundBrushKey { get { return GetBrushResourceKey(BrushKey.HyperLinkForeground); } }

    public static ResourceKey PopupBorderBrushKey { get { return GetBrushResourceKey(BrushKey.PopupBorder); } }
    public static ResourceKey PopupBackgroundBrushKey { get { return GetBrushResourceKey(BrushKey.PopupBackground); } }

    /// <summary>
    /// Returns the Brush object itself rather than a resource key. Because the brush is frozen, the
    /// same instance can be shared by all callers and cannot be modified.
    /// </summary>
    public static Brush TransparentBrush { get { return GetBrush(LocalBrush.Transparent); } }

    /// <summary>
      /// Keys for brushes stored in resource dictionary.
      /// </summary>
    private enum BrushKey
    {
      /// <summary>
      /// Members take implicit values 0, 1, 2 and so on in declaration order, and those values are
      /// used as array indexes. Reordering the members moves keys between indexes but keeps each
      /// name paired with its own key.
      /// </summary>
      Foreground,
      ForegroundDisabled,
      ForegroundSelected,
      Border,
      BorderDisabled,
      BorderSelected,
      BackgroundSelected,
      TextInputBackground,
      TextInputBackgroundDisabled,
      TextInputBackgroundFocus,
      TextInputBorderHover,
      TextSelection,

      ButtonBackground,
      ButtonBackgroundHover,
      ButtonBackgroundPressed,
      ButtonBackgroundChecked,
      ButtonBackgroundDisabled,
      ButtonInnerShadow,
      ButtonForegroundChecked,
      ButtonIsDefaultStroke,
      ButtonIsDefaultGlow,

      FocusedStroke,
      FocusedGlow,

      CheckmarkBackground,
      ContentBackground,
      ExpanderBackground,
      ToolBarBackground,
      MenuBackground,
      TabItemBackgroundInactive,
      DividerShadow,
      DividerHighlight,

      WindowBorder,
      WindowTitleBarBackground,
      StatusBarBackground,

      ScrollbarThumbBackground,

      SelectorBackground,
      SelectorItemHoverBackground,
      SelectorHeaderBackground,

      SliderThumbBackground,

      HyperLinkForeground,

      PopupBorder,
      PopupBackground,
    }

    /// <summary>
    /// Keys for brushes stored locally in Brushes class.
    /// </summary>
    private enum LocalBrush
    {
      /// <summary>
      /// Each member here must be handled by the switch in CreateBrush.
      /// </summary>
      Transparent,
    }

    /// <summary>
    /// Indexed by LocalBrush value and filled once by the static constructor.
    /// </summary>
    private static readonly Brush[] InternalBrushes;

    static Brushes()
    {
      // Keys of brushes defined in the theme resource dictionary files
      var keyCount = Enum.GetNames(typeof(BrushKey)).Length;
      // The array is created as ComponentResourceKey[] and stored through the ResourceKey[]
      // property by array covariance, so every element written must be a ComponentResourceKey.
      BrushKeys = new ComponentResourceKey[keyCount];

      for (var i = 0; i < keyCount; ++i)
      {
        // The loop counter maps directly onto enum members because BrushKey has no explicit values
        // or gaps.
        var slot = (BrushKey)i;
        // For example, slot Foreground yields "Selroto.UI.Styles.Brushes.ForegroundBrushKey".
        var name = string.Format("Selroto.UI.Styles.Brushes.{0}BrushKey", slot);
        // ComponentResourceKey equality compares the owner type and the resource id. A XAML
        // dictionary entry keyed with typeof(Brushes) and this same string therefore matches this
        // key.
        BrushKeys[i] = new ComponentResourceKey(typeof(Brushes), name);
      }

      // Create local brush cache
      var brushCount = Enum.GetValues(typeof(LocalBrush)).Length;
      InternalBrushes = new Brush[brushCount];

      for (var i = 0; i < brushCount; ++i)
      {
        // Each brush is created and frozen once here, and then reused by every later read.
        InternalBrushes[i] = CreateBrush((LocalBrush)i);
      }
    }

    private static ResourceKey GetBrushResourceKey(BrushKey slot)
    {
      // The cast gives the slot's declared position, which matches the index used when the array
      // was filled.
      return BrushKeys[(int)slot];
    }

    private static Brush GetBrush(LocalBrush slot)
    {
      // Uses the same enum-to-index mapping as GetBrushResourceKey.
      return InternalBrushes[(int)slot];
    }

    private static Brush CreateBrush(LocalBrush localBrush)
    {
      Brush brush = null;

      switch (localBrush)
      {
      case LocalBrush.Transparent:
        brush = new SolidColorBrush(Colors.Transparent);
        break;
      }

      // Freezing makes the brush read-only and usable from any thread, which is what lets one
      // cached instance be handed out to every caller.
      if (brush.CanFreeze)
        brush.Freeze();

      return brush;
    }
  }
}
