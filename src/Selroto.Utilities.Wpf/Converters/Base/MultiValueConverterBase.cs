using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Selroto.Utilities.Wpf.Converters.Base
{
	/// <summary>
	/// Base of the multi-value converters, the twin of <see cref="ValueConverterBase{T}"/>.
	/// </summary>
	/// <typeparam name="T">The converter class itself.</typeparam>
	public abstract class MultiValueConverterBase<T> : MarkupExtension, IMultiValueConverter where T : class, new()
	{
		private static T instance;

		/// <summary>
		/// The shared instance, created on first use.
		/// </summary>
		public static T Instance
		{
			get { return instance ?? (instance = new T()); }
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return Instance;
		}

		public abstract object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

		/// <summary>
		/// Most converters only convert one way, so the default throws.
		/// </summary>
		public virtual object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException(GetType().Name + " converts one way only.");
		}
	}
}
