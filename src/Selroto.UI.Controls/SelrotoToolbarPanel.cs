/*
 * Declares a content control whose look comes from a theme style keyed to its own type.
 */
namespace Selroto.UI.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public class SelrotoToolbarPanel : ContentControl
    {
        static SelrotoToolbarPanel()
        {
            // Without this, WPF would apply the inherited ContentControl default style instead.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelrotoToolbarPanel), new FrameworkPropertyMetadata(typeof(SelrotoToolbarPanel)));
        }

        public SelrotoToolbarPanel()
        {

        }
    }
}
