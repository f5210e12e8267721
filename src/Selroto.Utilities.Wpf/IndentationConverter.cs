using System;
using System.Globalization;
using Selroto.Utilities.Wpf.Converters.Base;

namespace Selroto.Utilities.Wpf
{
	/// <summary>
	/// Used to calculate indentation defined by its name/property.
	/// </summary>
	public class IndentationConverter : ValueConverterBase<IndentationConverter>
	{
		public const Double Indentation = 20;

		override public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Int32 intVal = System.Convert.ToInt32(value);
			// Level 1 gives no indent, and each deeper level adds 20. For example, level 3 gives
			// (3 - 1) * 20 = 40.
			return (intVal - 1) * Indentation;
		}
	}
}
