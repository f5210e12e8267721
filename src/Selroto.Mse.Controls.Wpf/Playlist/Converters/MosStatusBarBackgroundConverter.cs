/*
 * Turns two bound booleans, the first read as alive and the second as active, into a status-bar
 * background: yellow when not alive, red when alive but inactive, and light green when both are
 * true.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using Selroto.Utilities.Wpf.Converters.Base;

namespace Selroto.Mse.Controls.Wpf.Playlist.Converters
{
	public class MosStatusBarBackgroundConverter : MultiValueConverterBase<MosStatusBarBackgroundConverter>
	{
		public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values[0] is bool && values[1] is bool)
			{
				var mosIsAlive = (bool)values[0];
				var mosIsActive = (bool)values[1];
				if (!mosIsAlive)
					return Brushes.Yellow;
				if (!mosIsActive)
					return new SolidColorBrush(Color.FromRgb(210, 80, 80));
				return Brushes.LightGreen;
			}
			// Any input other than two bools, such as a binding not yet set, gives white.
			return Brushes.White;
		}
	}
}
