using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using Selroto.Mse.Playlist;
using Selroto.Mse.Playlist.Model.Transformers;
using Selroto.Utilities.Logging;
using Selroto.Utilities.Wpf.Converters.Base;

namespace Selroto.Mse.Controls.Wpf.Playlist.Converters
{
    public class DisplayContextConverter : MultiValueConverterBase<DisplayContextConverter>
    {
        #region Overrides of MultiValueConverterBase<DisplayContextConverter>

        /// <summary>
        /// Checks that the context is valid and returns the correct value.
        /// </summary>
        /// <param name="values">
        /// The values to convert:
        /// [0] - context string in ClipData.AnimationVizLayer.
        /// [1] - whether AlwaysOverrideFields on ClipData.AnimationVizLayer is enabled.
        /// </param>
        /// <returns>The value to display in the playlist for ClipData.AnimationVizLayer field.</returns>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Any(obj => obj == DependencyProperty.UnsetValue))
            {
                AppLog.Error("One of the values in DisplayContextConverter is not set.");
                return string.Empty;
            }

            var contextString = values[0] as string;
            // Empty context text is never bracketed, and with the flag off the text is returned
            // unchanged.
            if (string.IsNullOrEmpty(contextString) || !(bool)values[1]) 
                return contextString;
            return "[" + contextString + "]";
        }

        /// <summary>
        /// Reverse conversion.
        /// </summary>
        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The second source gets true when the entered text is empty.
            return new[] {value, string.IsNullOrEmpty(value as string)};
        }

        #endregion
    }
}
