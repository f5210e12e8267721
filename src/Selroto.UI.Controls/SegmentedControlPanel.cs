using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Selroto.UI.Controls
{
    /// <summary>
    ///   Represents a panel that is suitable to present different items side
    ///   by side in a user inteface.  The SegmentedControlPanel does not provide
    ///   any boundaries itself, but rather adds special attached properties
    ///   to each UI element "wrapped" inside.  The item will then know if it's placed
    ///   at the end or in the front of a line.
    ///   
    ///   Suitable to types of "coloured tabs".
    /// </summary>
    public class SegmentedControlPanel : Panel
    {
        /// <summary>
        ///   Gets or sets whether a UI element is first in the list.  UI elements 
        ///   can consult with this property to cosmetically "wrap" themselves nicely.
        /// </summary>
        public static readonly DependencyProperty IsFirstItemProperty;

        /// <summary>
        ///   Gets or sets whether a UI element is last in the list.  UI elements can 
        ///   consult with this property to cosmetically "wrap" themselves nicely.
        /// </summary>
        public static readonly DependencyProperty IsLastItemProperty;

        static SegmentedControlPanel()
        {
            // Both flags default to false, so a child that is never arranged by this panel reads
            // as neither first nor last.
            IsFirstItemProperty = DependencyProperty.RegisterAttached("IsFirstItem", typeof (bool), typeof (SegmentedControlPanel), new UIPropertyMetadata(false));
            IsLastItemProperty = DependencyProperty.RegisterAttached("IsLastItem", typeof (bool), typeof(SegmentedControlPanel), new UIPropertyMetadata(false));

            // Without this override, the panel would not pick up a style keyed to its own type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SegmentedControlPanel),
                                                     new FrameworkPropertyMetadata(
                                                         typeof(SegmentedControlPanel)));
        }

        #region Getters/Setters

        /// <summary>
        ///   Helper for getting IsFirstItem attached property from a given DependencyObject.
        /// </summary>
        [Browsable(false)]
        public static bool GetIsFirstItem(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFirstItemProperty);
        }

        /// <summary>
        /// Helper for setting <see cref="IsFirstItemProperty"/> on a given UIElement.
        /// </summary>
        public static void SetIsFirstItem(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFirstItemProperty, value);
        }

        /// <summary>
        ///   Helper for getting IsLastItem attached property from a given DependencyObject.
        /// </summary>
        [Browsable(false)]
        public static bool GetIsLastItem(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsLastItemProperty);
        }

        /// <summary>
        /// Helper for setting <see cref="IsLastItemProperty"/> on a given UIElement.
        /// </summary>
        public static void SetIsLastItem(DependencyObject obj, bool value)
        {
            obj.SetValue(IsLastItemProperty, value);
        }
        #endregion

        /// <summary> 
        ///   Measures each child and requests a width of the widest child times the
        ///   number of children, and the height of the tallest child.
        /// </summary>
        /// <param name="availableSize">The size available to the panel.</param>
        /// <returns>Size </returns>
        /// <seealso cref="ArrangeOverride"/>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size requiredSize = new Size();

            // Every child is measured with the full available size, so each reports its natural
            // width and is not squeezed by the others.
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(availableSize);
                requiredSize.Width = System.Math.Max(requiredSize.Width, child.DesiredSize.Width);
                requiredSize.Height = System.Math.Max(requiredSize.Height, child.DesiredSize.Height);
            }
            // Requests room for every child at the widest child's width, so all segments can be
            // equal. For example, children 40, 60 and 50 wide request 3 × 60 = 180.
            return new Size(InternalChildren.Count * requiredSize.Width, requiredSize.Height);
        }

        /// <summary>
        ///   In the ArrangeOverride, a panel instance calls Arrange on each of its child elements 
        ///   to set their final size. This final size could have been smaller or larger than the desired size.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            double left = 0;
            double top = 0;
            int count = InternalChildren.Count;
            double itemHeight = finalSize.Height;
            // With no children this divides by zero, but the loop below never runs, so the result
            // is never used.
            double itemWidth = finalSize.Width / count;

            for (int i = 0; i < count; ++i)
            {
                FrameworkElement child = InternalChildren[i] as FrameworkElement;
                if (child == null)
                    continue;

                // The flags are reassigned on every arrange pass, so a child moved to another
                // position gets fresh values.
                SetIsFirstItem(child, i == 0);
                SetIsLastItem(child, i == count - 1);

                // Ensure the dimentions cannot be below 1px
                itemWidth = System.Math.Max(1, itemWidth);
                // The 1px floor keeps Arrange from getting a zero size. Because itemWidth keeps
                // this value, later children also get at least 1px.
                itemHeight = System.Math.Max(1, itemHeight);

                // Every segment gets the same width and the full height, whatever its desired
                // size, so a child may end up wider or narrower than it measured.
                child.Arrange(new Rect(left, top, itemWidth, itemHeight));
                left += itemWidth;
            }
            // Takes all the space offered rather than the measured size, so the segments together
            // fill the panel's width.
            return finalSize;
        }
    }
}
