using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Selroto.UI.Styles.Animations
{
    /// <summary>
    /// Short slide animations that end with the target value set as the element's own value, so
    /// later moves are not held back by a finished animation.
    /// </summary>
    public static class SlideAnimationHelper
    {
        static readonly Duration SlideDuration = new Duration(TimeSpan.FromMilliseconds(200));

        /// <summary>
        /// Slides a canvas child from its Canvas.Left/Top (an unset value counts as 0) to
        /// (<paramref name="x"/>, <paramref name="y"/>), then calls <paramref name="callback"/>.
        /// </summary>
        public static void AnimateCanvasElementTo(UIElement element, double x, double y, Action callback)
        {
            var left = Canvas.GetLeft(element);
            var top = Canvas.GetTop(element);
            Slide(element, Canvas.LeftProperty, Canvas.TopProperty, double.IsNaN(left) ? 0 : left, double.IsNaN(top) ? 0 : top, x, y, callback);
        }

        /// <summary>
        /// Slides an element's TranslateTransform (one is set when the element has none) to
        /// (<paramref name="x"/>, <paramref name="y"/>), then calls <paramref name="callback"/>.
        /// </summary>
        public static void AnimateRenderTransformTo(UIElement element, double x, double y, Action callback)
        {
            var translate = element.RenderTransform as TranslateTransform;
            if (translate == null || translate.IsFrozen)
            {
                translate = new TranslateTransform();
                element.RenderTransform = translate;
            }
            Slide(translate, TranslateTransform.XProperty, TranslateTransform.YProperty, translate.X, translate.Y, x, y, callback);
        }

        static void Slide(IAnimatable target, DependencyProperty xProperty, DependencyProperty yProperty, double fromX, double fromY, double x, double y, Action callback)
        {
            var ease = new QuadraticEase { EasingMode = EasingMode.EaseOut };
            var animationX = new DoubleAnimation(fromX, x, SlideDuration) { EasingFunction = ease };
            var animationY = new DoubleAnimation(fromY, y, SlideDuration) { EasingFunction = ease };
            animationY.Completed += (s, e) =>
            {
                var d = (DependencyObject)target;
                target.BeginAnimation(xProperty, null);
                target.BeginAnimation(yProperty, null);
                d.SetValue(xProperty, x);
                d.SetValue(yProperty, y);
                if (callback != null)
                    callback();
            };
            target.BeginAnimation(xProperty, animationX);
            target.BeginAnimation(yProperty, animationY);
        }
    }
}
