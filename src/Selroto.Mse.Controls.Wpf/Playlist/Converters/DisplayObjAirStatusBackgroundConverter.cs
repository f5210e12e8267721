using System;
using System.Globalization;
using System.Windows.Media;
using Selroto.Utilities.Wpf.Converters.Base;
using ExtObjAir = Selroto.Mse.Playlist.ExtObjAir;

namespace Selroto.Mse.Controls.Wpf.Playlist.Converters
{
    /// <summary>
    /// Looks at an ExtObjAir value and returns a red or transparent "Brush" accordingly
    /// </summary>
    public class DisplayObjAirStatusBackgroundConverter : ValueConverterBase<DisplayObjAirStatusBackgroundConverter>
    {
        #region Overrides of ValueConverterBase<DisplayObjAirStatusBackgroundConverter>

        /// <summary>
        /// Returns Brushes.Red for ExtObjAir.NotReady, otherwise Brushes.Transparent.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed directly, so a value that is not an ExtObjAir throws here.
            if ((ExtObjAir)value == ExtObjAir.NotReady)
            {
                return Brushes.Red;
            }

            // Every state other than Red, including Ready, gives a transparent background.
            return Brushes.Transparent;
        }

        #endregion
    }
}
