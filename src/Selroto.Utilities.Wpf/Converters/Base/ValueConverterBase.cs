using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Selroto.Utilities.Wpf.Converters.Base
{
	/// <summary>
	/// Base of the single-value converters. A converter is used in XAML as a markup extension
	/// ({conv:MyConverter}) or from code through Instance; both give the one shared instance.
	/// </summary>
	/// <typeparam name="T">The converter class itself.</typeparam>
	public abstract class ValueConverterBase<T> : MarkupExtension, IValueConverter where T : class, new()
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

		public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

		/// <summary>
		/// Most converters only convert one way, so the default throws.
		/// </summary>
		public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException(GetType().Name + " converts one way only.");
		}
	}
}
