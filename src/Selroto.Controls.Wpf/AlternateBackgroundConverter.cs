namespace Selroto.Controls.Wpf
{
	using System;

	using System.Windows.Media;
	using System.Windows.Data;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Alternating background converter.
	/// </summary>
	public class AlternateBackgroundConverter : System.Windows.Markup.MarkupExtension, IMultiValueConverter
	{
		private static readonly AlternateBackgroundConverter Converter = new AlternateBackgroundConverter();

		/// <summary>
		/// Convert method.
		/// </summary>
		/// <param name="values">Values to bind to.</param>
		/// <param name="targetType">Target type to convert into.</param>
		/// <param name="parameter">Parameter to use in the convertion.</param>
		/// <param name="culture">culture to be used.</param>
		/// <returns>Returns the convert value.</returns>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// values[0] must be the ListViewItem itself; any other binding source throws an
			// InvalidCastException here.
			ListViewItem item = (ListViewItem)values[0];
			// An item not hosted in a ListView gives null here, and the next line then throws.
			ListView myListView = ItemsControl.ItemsControlFromItemContainer(item) as ListView;
			// Even indexes give white and odd ones give AliceBlue, so the rows start 0 white, 1
			// blue, 2 white; a container not yet indexed gives -1, and -1 % 2 is -1, so it turns
			// blue.
			int index = myListView.ItemContainerGenerator.IndexFromContainer(item);

			if (index % 2 == 0)
			{
				return Brushes.White;
			}

			return Brushes.AliceBlue;
		}

		/// <summary>
		/// Conversion back is not supported.
		/// </summary>
		/// <param name="value">Value to use in the conversion.</param>
		/// <param name="targetTypes">The target types to convert into.</param>
		/// <param name="parameter">Parameter to use in the conversion.</param>
		/// <param name="culture">The culture to be used.</param>
		/// <returns>Never returns.</returns>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Provide the static instance, to be used as a converter.
		/// </summary>
		/// <param name="serviceProvider">The provider.</param>
		/// <returns>Returns the alternate background converter.</returns>
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// Each markup use returns the one shared instance, which holds no state.
			return Converter;
		}
	}
}
