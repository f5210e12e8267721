using System;
using System.Globalization;
using Selroto.Utilities.Wpf.Converters.Base;
using ExtObjAir = Selroto.Mse.Playlist.ExtObjAir;

namespace Selroto.Mse.Controls.Wpf.Playlist.Converters
{
    /// <summary>
    /// Translates an ExtObjAir value into a friendly text message
    /// </summary>
    public class DisplayObjAirStatusTextConverter : ValueConverterBase<DisplayObjAirStatusTextConverter>
    {
        #region Overrides of ValueConverterBase<DisplayObjAirStatusTextConverter>

        /// <summary>
        /// Converts the given enum value into something diisplay friendly
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A direct unboxing cast, so a null or non-ExtObjAir value throws.
            var val = (ExtObjAir)value;
            if (val == ExtObjAir.Ready)
            {
                return "Ready";
            }
            // Any state other than Ready or Red shows as empty text.
            return val == ExtObjAir.NotReady ? "Not Ready" : string.Empty;
        }

        #endregion
    }
}
