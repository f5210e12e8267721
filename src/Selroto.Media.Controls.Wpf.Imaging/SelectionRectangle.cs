/*
 * Computes the rectangle a user drags out with the mouse over a target element. The rectangle is
 * kept inside that element's bounds and can be held to a fixed width-to-height ratio. The control
 * also exposes a stroke thickness for its template. Callers pass the press point and the current
 * pointer position on each move, then apply the returned Rect themselves. The method also sets the
 * control's own Visibility as a side effect.
 */
using System.Windows;
using System.Windows.Controls;

namespace Selroto.Media.Controls.Wpf.Imaging
{
    public class SelectionRectangle : Control
    {
        /// <summary>
        /// Registered as a dependency property so styles and templates can bind to it; it defaults
        /// to 10.0 when never set.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(SelectionRectangle), new UIPropertyMetadata(10.0));

        static SelectionRectangle()
        {
            // Points the default style key at this type, so WPF looks up the control's appearance
            // in a theme style keyed by SelectionRectangle instead of the one for Control.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectionRectangle),
                    new FrameworkPropertyMetadata(typeof(SelectionRectangle)));
        }

        /// <summary>
        /// Both points are expected in target's coordinate space, since they are compared against
        /// target.ActualWidth and ActualHeight. aspectRatio is width divided by height and is read
        /// only when hasAspectRatio is true.
        /// </summary>
        public Rect UpdateSelection(Point mouseDownPoint, Point currentMousePosition, FrameworkElement target, bool hasAspectRatio, double aspectRatio)
        {
            double left;
            double top;
            double width;
            double height;
            // The anchor is clamped into 0..ActualWidth and 0..ActualHeight, so a press outside
            // the element still starts the rectangle on its nearest edge.
            double startMousePosition_X = mouseDownPoint.X;
            if (startMousePosition_X > target.ActualWidth)
            {
                startMousePosition_X = target.ActualWidth;
            }

            if (startMousePosition_X < 0)
            {
                startMousePosition_X = 0;
            }

            double startMousePosition_Y = mouseDownPoint.Y;
            if (startMousePosition_Y > target.ActualHeight)
            {
                startMousePosition_Y = target.ActualHeight;
            }

            if (startMousePosition_Y < 0)
            {
                startMousePosition_Y = 0;
            }

            // The control is hidden when both the anchor and the current position lie on or beyond
            // the same edge, because the rectangle would have no area inside the target. Only
            // visibility changes here, and a Rect is still computed and returned.
            if ((startMousePosition_X <= 0 && currentMousePosition.X <= 0) ||
                (startMousePosition_Y <= 0 && currentMousePosition.Y <= 0) ||
                (startMousePosition_Y >= target.ActualHeight && currentMousePosition.Y >= target.ActualHeight) ||
                (startMousePosition_X >= target.ActualWidth && currentMousePosition.X >= target.ActualWidth))
            {
                this.Visibility = Visibility.Hidden;
            }
            else
            {
                this.Visibility = Visibility.Visible;
            }

            // The four cases compare the current position with the unclamped press point to find
            // the drag direction. This one is up and to the left, so the anchor is the
            // bottom-right corner. Example with ratio 2: anchor (100,30) and current (20,5) give
            // width 80, height 40 and top -10. Because top is negative, height becomes 30, top 0,
            // width 60 and left 40.
            if(currentMousePosition.X < mouseDownPoint.X && currentMousePosition.Y < mouseDownPoint.Y)
            {
                left = currentMousePosition.X;
                top = currentMousePosition.Y;
                if (left < 0) { left = 0; }
                if (top < 0) { top = 0; }
                width = startMousePosition_X - left;
                if (hasAspectRatio)
                {
                    height = width / aspectRatio;
                    top = startMousePosition_Y - height;
                    if (top < 0)
                    {
                        height = startMousePosition_Y;
                        top = 0;
                        width = height * aspectRatio;
                        left = startMousePosition_X - width;
                    }
                }
                else
                {
                    height = startMousePosition_Y - top;
                }
            }
            else if (currentMousePosition.X < mouseDownPoint.X && currentMousePosition.Y > mouseDownPoint.Y)
            {
                left = currentMousePosition.X;
                if (left < 0) { left = 0; }
                top = startMousePosition_Y;
                width = startMousePosition_X - left;
                if (hasAspectRatio)
                {
                    height = width / aspectRatio;
                    if (height + top > target.ActualHeight)
                    {
                        height = target.ActualHeight - top;
                        width = height * aspectRatio;
                        left = startMousePosition_X - width;
                    }
                }
                else
                {
                    height = currentMousePosition.Y - startMousePosition_Y;
                    if (top + height > target.ActualHeight)
                    {
                        height = target.ActualHeight - top;
                    }
                }
            }
            else if (currentMousePosition.X > mouseDownPoint.X && currentMousePosition.Y < mouseDownPoint.Y)
            {
                left = startMousePosition_X;
                top = currentMousePosition.Y;
                if (top < 0) { top = 0; }
                width = currentMousePosition.X - startMousePosition_X;
                if (left + width > target.ActualWidth)
                {
                    width = target.ActualWidth - left;
                }
                if (hasAspectRatio)
                {
                    height = width / aspectRatio;
                    top = startMousePosition_Y - height;
                    if (top < 0)
                    {
                        height = startMousePosition_Y;
                        top = 0;
                        width = height * aspectRatio;
                    }
                }
                else
                {
                    height = startMousePosition_Y - top;
                }
            }
            else
            {
                // Down and to the right, with the anchor as the top-left corner. This case also
                // catches a current position equal to the press point on either axis, which gives
                // a zero width or height here.
                left = startMousePosition_X;
                top = startMousePosition_Y;
                if (top > target.ActualHeight) { top = target.ActualHeight-1; }
                width = currentMousePosition.X - startMousePosition_X;
                if (left + width > target.ActualWidth)
                {
                    width = target.ActualWidth - left;
                }
                if (hasAspectRatio)
                {
                    height = width / aspectRatio;
                    if (height + top > target.ActualHeight)
                    {
                        height = target.ActualHeight - top;
                        width = height * aspectRatio;
                    }
                }
                else
                {
                    height = currentMousePosition.Y - startMousePosition_Y;
                    if (top + height > target.ActualHeight)
                    {
                        height = target.ActualHeight - top;
                    }
                }
            }

            // Width and height are raised to at least 1, so a click without movement still yields
            // a 1 by 1 rectangle at the anchor. The raise comes after the ratio step, so it can
            // break the ratio.
            if (width < 1)
            {
                width = 1;
            }

            if (height < 1)
            {
                height = 1;
            }
            return new Rect(left, top, width, height);
        }

        /// <summary>
        /// CLR wrapper over StrokeThicknessProperty; reads and writes go through the dependency
        /// property system, so styles and bindings see the same value.
        /// </summary>
        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }
    }
}
