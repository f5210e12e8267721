using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Selroto.Vdf.Controls.Wpf.Behaviors
{
    /// <summary>
    /// An adorner that lays a text block over the element it adorns, sized to that element.
    /// </summary>
    public class TextBlockAdorner : Adorner
    {
        private readonly TextBlock textBlock;

        public TextBlockAdorner(UIElement adornedElement, TextBlock textBlock)
            : base(adornedElement)
        {
            this.textBlock = textBlock;
            IsHitTestVisible = false;
            AddVisualChild(textBlock);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return textBlock;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            textBlock.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        /// <summary>
        /// The text starts a few units in, where a text box's own text starts.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var indent = new Thickness(4, 0, 4, 0);
            var width = System.Math.Max(0, finalSize.Width - indent.Left - indent.Right);
            textBlock.Arrange(new Rect(indent.Left, 0, width, finalSize.Height));
            return finalSize;
        }
    }
}
