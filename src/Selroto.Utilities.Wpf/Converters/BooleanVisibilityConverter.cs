using System;
using System.Globalization;
using System.Windows;
using Selroto.Utilities.Wpf.Converters.Base;

namespace Selroto.Utilities.Wpf.Converters
{
	/// <summary>
	/// Shows an element for true and collapses it for false or null.
	/// </summary>
	public class BooleanVisibilityConverter : ValueConverterBase<BooleanVisibilityConverter>
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}
