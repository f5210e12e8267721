/*
 * Gives keyboard focus to the element carrying the FocusOnLoad attached property. Changing the
 * value goes through the base AttachDetachBoolHandler, and activation focuses the owner.
 */
namespace Selroto.UI.Styles.Behaviors
{
    using System.Windows;
    using System.Windows.Controls.Primitives;

    public class FocusOnLoad : BehaviorBase<FocusOnLoad>
    {
        public static readonly DependencyProperty FocusOnLoadProperty =
            DependencyProperty.RegisterAttached(
                "FocusOnLoad",
                typeof (bool),
                typeof (FocusOnLoad),
                new PropertyMetadata(default(bool), AttachDetachBoolHandler));

        public static bool GetFocusOnLoad(DependencyObject obj)
        {
            return (bool) obj.GetValue(FocusOnLoadProperty);
        }

        public static void SetFocusOnLoad(DependencyObject obj, bool value)
        {
            obj.SetValue(FocusOnLoadProperty, value);
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // Focus is requested only after the base activation has completed.
            this.Owner.Focus();
        }
    }
    
}
