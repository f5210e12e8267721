using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Selroto.UI.Styles.Adorners
{
    /// <summary>
    /// Shows a painted copy of an element in the adorner layer of a canvas, at a position given in
    /// canvas coordinates; the copy (a ghost) moves while the element itself stays put.
    /// </summary>
    public class ElementAdorner : Adorner
    {
        readonly Rectangle ghost;
        readonly TranslateTransform translate;

        /// <summary>
        /// Copies <paramref name="element"/> at its current size and places the copy at
        /// (<paramref name="x"/>, <paramref name="y"/>) of <paramref name="canvas"/>.
        /// </summary>
        public ElementAdorner(Canvas canvas, UIElement element, double x, double y)
            : base(canvas)
        {
            translate = new TranslateTransform(x, y);
            ghost = new Rectangle
            {
                Width = element.RenderSize.Width,
                Height = element.RenderSize.Height,
                Fill = new VisualBrush(element) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top },
                RenderTransform = translate,
                IsHitTestVisible = false
            };
            IsHitTestVisible = false;
            AddVisualChild(ghost);
        }

        /// <summary>
        /// Left of the copy on the canvas.
        /// </summary>
        public double X
        {
            get { return translate.X; }
        }

        /// <summary>
        /// Top of the copy on the canvas.
        /// </summary>
        public double Y
        {
            get { return translate.Y; }
        }

        /// <summary>
        /// The copy; its render transform (a TranslateTransform) holds the position.
        /// </summary>
        public UIElement GetElement()
        {
            return ghost;
        }

        public void SetPosition(double x, double y)
        {
            translate.X = x;
            translate.Y = y;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return ghost;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            ghost.Measure(constraint);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            ghost.Arrange(new Rect(ghost.DesiredSize));
            return finalSize;
        }
    }
}
