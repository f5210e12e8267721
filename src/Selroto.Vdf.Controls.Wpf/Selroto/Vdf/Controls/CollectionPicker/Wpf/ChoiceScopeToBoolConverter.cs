namespace Selroto.Vdf.Controls.CollectionPicker.Wpf
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Selroto.Vdf.Modeling;

    /// <summary>
    /// Converter between ChoiceScope value and a bool value.
    /// This converter can be used for example when we need a bool value to bind as IsChecked values of CheckBoxes.
    /// </summary>
    public class ChoiceScopeToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Convert method that can convert a <see cref="ChoiceScope"/> value to a bool.
        /// </summary>
        /// <param name="value">A value to convert to bool</param>
        /// <param name="targetType">The type of binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Returns true if value of <paramref name="value"/> equal to <see cref="ChoiceScope.Limit"/>, otherwise false.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed ChoiceScope.Limit yields true; null, Suggest or any value of another
            // type yields false.
            return ChoiceScope.Limit.Equals(value);
        }
        
        /// <summary>
        /// Convert method that can convert value to <see cref="ChoiceScope"/> value.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The type of binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>The converted value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a boxed true, including null or false from an indeterminate
            // CheckBox, maps back to Suggest.
            return true.Equals(value) ? ChoiceScope.Limit : ChoiceScope.Suggest;
        }
    }
}
