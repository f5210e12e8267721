using System.Windows;
using System.Windows.Controls;

namespace Selroto.Vdf.Controls.Wpf.Behaviors
{
    /// <summary>
    /// Attached property for text blocks: with CalculateTrimming set, the full text is shown as
    /// the tool tip whenever the text is cut off.
    /// </summary>
    public class TextBlockService
    {
        public static readonly DependencyProperty CalculateTrimmingProperty =
            DependencyProperty.RegisterAttached("CalculateTrimming", typeof(bool), typeof(TextBlockService), new PropertyMetadata(false, OnCalculateTrimmingChanged));

        public static void SetCalculateTrimming(TextBlock element, bool value)
        {
            element.SetValue(CalculateTrimmingProperty, value);
        }

        private static void OnCalculateTrimmingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = d as TextBlock;
            if (textBlock == null)
                return;

            textBlock.SizeChanged -= OnTextBlockSizeChanged;
            if ((bool)e.NewValue)
                textBlock.SizeChanged += OnTextBlockSizeChanged;
        }

        /// <summary>
        /// The text is trimmed when, measured without a width limit, it is wider than the block.
        /// </summary>
        private static void OnTextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var textBlock = (TextBlock)sender;
            var untrimmed = new TextBlock
            {
                Text = textBlock.Text,
                FontFamily = textBlock.FontFamily,
                FontSize = textBlock.FontSize,
                FontStyle = textBlock.FontStyle,
                FontWeight = textBlock.FontWeight,
                FontStretch = textBlock.FontStretch
            };
            untrimmed.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            var isTrimmed = untrimmed.DesiredSize.Width > textBlock.ActualWidth;
            textBlock.ToolTip = isTrimmed ? textBlock.Text : null;
        }
    }
}
