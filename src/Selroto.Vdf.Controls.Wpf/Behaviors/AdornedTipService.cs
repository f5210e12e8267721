/*
 * Adds a hint adorner to a TextBox whenever the attached AdornedTip string is set to a non-empty
 * value. The adorner holds an italic, dark-gray TextBlock that ignores hit testing and copies the
 * text box's font. Changing the value first removes the text box's TextBlockAdorner instances and
 * then adds a new one for the new text.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Selroto.Vdf.Controls.Wpf.Behaviors;

namespace Selroto.Vdf.Controls.Wpf.Behaviors
{
	public class AdornedTipService
	{
		public static readonly DependencyProperty AdornedTipProperty =
			DependencyProperty.RegisterAttached(
				"AdornedTip",
				typeof(string),
				typeof(AdornedTipService),
				new PropertyMetadata(null, OnAdornedTipChanged));

		public static void SetAdornedTip( TextBox textBox, string value )
		{
			textBox.SetValue( AdornedTipProperty, value );
		}

		public static string GetAdornedTip( TextBox textBox )
		{
			return (string)textBox.GetValue( AdornedTipProperty );
		}

		private static void OnAdornedTipChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			var textBox = d as TextBox;
			if( textBox == null )
				return;

			// GetAdornerLayer returns null when no ancestor supplies an adorner layer, for example
			// before the text box is in a visual tree. The change is then dropped, and this code
			// does not reapply it later.
			var layer = AdornerLayer.GetAdornerLayer( textBox );
			if( layer == null )
				return;

			var oldText = e.OldValue as string;
			// Removal runs only when the old value was non-empty, since only then was an adorner
			// added here. It removes every TextBlockAdorner on the text box, whoever added it.
			if( !string.IsNullOrEmpty( oldText ) )
			{
				var adorners = layer.GetAdorners( textBox );
				if( adorners != null )
				{
					foreach( var adorner in adorners.OfType<TextBlockAdorner>() )
						layer.Remove( adorner );
				}
			}

			var newText = e.NewValue as string;
			if( !string.IsNullOrEmpty( newText ) )
			{
				// Font size and family are copied once, not bound, so later font changes on the
				// text box do not reach the hint.
				var block = new TextBlock
				{
					TextTrimming = TextTrimming.CharacterEllipsis,
					FontSize = textBox.FontSize,
					FontStyle = FontStyles.Italic,
					FontFamily = textBox.FontFamily,
					Foreground = Brushes.DarkGray,
					IsHitTestVisible = false,
					Text = newText,
					HorizontalAlignment = HorizontalAlignment.Left,
					VerticalAlignment = VerticalAlignment.Center
				};

				TextBlockService.SetCalculateTrimming( block, true );
				layer.Add( new TextBlockAdorner( textBox, block ) );
			}
		}
	}
}
