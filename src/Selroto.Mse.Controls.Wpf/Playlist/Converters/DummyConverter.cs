using System;
using System.Globalization;
using Selroto.Utilities.Wpf.Converters.Base;

namespace Selroto.Mse.Controls.Wpf.Playlist.Converters
{
    /// <summary>
    /// Performs no action on value.
    /// </summary>
    public class DummyConverter : ValueConverterBase<DummyConverter>
    {
        #region Overrides of ValueConverterBase<DummyConverter>

        /// <summary>
        /// Mock-conversion to satisfy MultiBinding. Uses identity as transformation function internally.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Passes the value through unchanged, so a binding that needs a converter can use it
            // without changing the data.
            return value;
        }

        /// <summary>
        /// Mock-conversion to satisfy MultiBinding. Uses identity as transformation function internally.
        /// </summary>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
