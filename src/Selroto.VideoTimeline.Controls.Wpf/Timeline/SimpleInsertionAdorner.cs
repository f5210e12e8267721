using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Selroto.VideoTimeline.Controls.Wpf.Timeline
{
    /// <summary>
    /// Marks where a dragged item would land: a band of the given width starting at the mouse x,
    /// over the full height of the adorned element. It takes no hits, so the drop still reaches
    /// the element below.
    /// </summary>
    public class SimpleInsertionAdorner : Adorner
    {
        private static readonly Brush FillBrush = CreateFillBrush();
        private readonly Point position;
        private readonly double width;

        public SimpleInsertionAdorner(UIElement adornedElement, Point position, double width)
            : base(adornedElement)
        {
            this.position = position;
            this.width = width;
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var height = AdornedElement.RenderSize.Height;
            drawingContext.DrawRectangle(FillBrush, new Pen(Brushes.White, 1), new Rect(position.X, 0, width, height));
        }

        private static Brush CreateFillBrush()
        {
            var brush = new SolidColorBrush(Color.FromArgb(0x60, 0xFF, 0xFF, 0xFF));
            brush.Freeze();
            return brush;
        }
    }
}
