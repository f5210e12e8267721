using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Selroto.Utilities.Wpf.Extensions
{
    /// <summary>
    /// Adds convenience methods for setting up or rendering a visual using RenderTargetBitmap
    /// </summary>
    public static class RenderTargetBitmapConvenienceRenderingExtensions
    {
        /// <summary>
        /// Prepares the bitmap for rendering by materializing, measuring and arranging the FrameworkElement. 
        /// </summary>
        /// <param name="renderer">RenderTargetBitmap to prepare.</param>
        /// <param name="target">The FrameworkElement to prepare, e.g. by performing a Measure and Arrange.</param>
        public static void PrepareDetachedFrameworkElement(this RenderTargetBitmap renderer, FrameworkElement target)
        {
            if (target == null)
                throw new System.ArgumentNullException("target");

            // A target that has not been initialized is put through Begin/EndInit so that its
            // template and styles apply before layout. An element that is never shown on screen
            // needs this.
            if (!target.IsInitialized)
            {
                target.BeginInit();
                target.EndInit();
            }

            var size = new Size(renderer.Width, renderer.Height);
            var bounds = new Rect(size);
            // The element is measured and arranged at the bitmap's DIP size, so it fills the
            // bitmap exactly.
            target.Measure(size);
            target.Arrange(bounds);
            target.UpdateLayout();
        }

        /// <summary>
        /// Renders the bitmap using local drawing code regardless of whether
        /// the visual uses a custom draw or not.
        /// </summary>
        /// <param name="renderer">The RenderTargetBitmap</param>
        /// <param name="target">The Visual or UIElement to render.</param>
        public static void RenderLocal(this RenderTargetBitmap renderer, Visual target)
        {
            if (target == null)
                throw new System.ArgumentNullException("target");

            DoExtendedRender(renderer, target, false);
        }

        /// <summary>
        /// Prepares and renders the bitmap with local drawing code regardless
        /// of whether the visual uses a custom draw or not.  This method
        /// should only be called for visual or UIElement that are not yet rendered or created support.
        /// It should not be called if it is already loaded in a running application.
        /// </summary>
        /// <param name="renderer">The RenderTargetBitmap</param>
        /// <param name="target">The Visual or UIElement to render.</param>
        public static void PrepareAndRenderLocal(this RenderTargetBitmap renderer, Visual target)
        {
            if (target == null)
                throw new System.ArgumentNullException("target");

            DoExtendedRender(renderer, target, true);
        }

        private static void DoExtendedRender(this RenderTargetBitmap renderer, Visual target, bool prepare)
        {
            // Only FrameworkElements get layout. A plain Visual is drawn as it stands.
            if (prepare && target is FrameworkElement)
                PrepareDetachedFrameworkElement(renderer, target as FrameworkElement);

            //retrieve the bounds of the visual object.
            var bounds = VisualTreeHelper.GetDescendantBounds(target);

            // use a VisualBrush to draw the target object in a DrawingVisual context.
            var drawingVisual = new DrawingVisual();

            using (var drawingContext = drawingVisual.RenderOpen())
            {
                // Drawing through a VisualBrush into a separate DrawingVisual renders the target
                // at its own bounds, whatever its offset or transform within a parent.
                var visualBrush = new VisualBrush(target);
                drawingContext.DrawRectangle(visualBrush, null, bounds);
            }

            //render the bitmap with the local drawing code.
            renderer.Render(drawingVisual);
        }
    }
}
