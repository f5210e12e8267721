/*
 * Maps a bound string to Visibility: Visible only when non-empty, otherwise Collapsed, including
 * for DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using Selroto.Utilities.Wpf.Converters.Base;

namespace Selroto.Mse.Controls.Wpf.TimeCodeUserControl
{
	public class EmptyStringVisibilityConverter : ValueConverterBase<EmptyStringVisibilityConverter>
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == DependencyProperty.UnsetValue)
				return Visibility.Collapsed;

			var visibility = Visibility.Collapsed;

			// Null passes the cast and gives Collapsed; a non-string value makes the cast throw.
			if (!string.IsNullOrEmpty((string)value))
				visibility = Visibility.Visible;

			return visibility;
		}
	}
}
