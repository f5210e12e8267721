using System;
using System.Globalization;
using Selroto.Utilities.General;
using Selroto.Utilities.Wpf.Converters.Base;

namespace Selroto.Mse.Controls.Wpf.Playlist.Converters
{
    /// <summary>
    /// Parses the stamp and treats its ticks as UTC, whatever Kind the parse produced, before
    /// formatting with the "T" (long time) pattern. Unparseable or null input gives an empty
    /// string.
    /// </summary>
    public class LocalTimeConverter : ValueConverterBase<LocalTimeConverter>
    {
        #region Overrides

        /// <summary>
        /// Transforms a UTC date time stamp into a human readable time in the local time zone.
        /// </summary>
        /// <param name="value">The UTC date time stamp as a string in the format yyyy-MM-ddThh:mm:ss.fff</param>
        /// <returns><see cref="string"/> - Date time string converted from UTC to the local time zone.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime utcDateTime;
            if( !DateTime.TryParse(value as string, out utcDateTime) )
                return string.Empty;
            return new DateTime(utcDateTime.Ticks, DateTimeKind.Utc).ToHumanReadableDateTime(culture, "T");
        }

        #endregion Overrides
    }
}
