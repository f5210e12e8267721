using System;
using System.Globalization;
using Selroto.Utilities.Wpf.Converters.Base;

namespace Selroto.Mse.Controls.Wpf.Playlist.Converters
{
    /// <summary>
    /// Converts a double to a formatted timestring "hh:mm:ss.ff"
    /// </summary>
    public class FloatTimeSpanConverter : ValueConverterBase<FloatTimeSpanConverter>
    {
        #region Overrides of ValueConverterBase<FloatTimeSpanConverter>

        /// <summary>
        /// Formats the given value as a TIMESTRING
        /// </summary>
        /// <param name="value">A float-on-string value representing seconds.</param>
        /// <returns>A formatted time span string.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Only a decimal point is allowed, with no sign, thousands separator or exponent.
                // "-1.5" therefore fails to parse and is returned unchanged. A null value also
                // lands in the catch.
                var seconds = double.Parse((string) value, NumberStyles.AllowDecimalPoint,
                                           CultureInfo.InvariantCulture);
                var ts = TimeSpan.FromSeconds(seconds);
                // The format has no days field, so durations of 24 hours or more wrap around. For
                // example, 90061.5 seconds shows as "01:01:01.50".
                return ts.ToString(@"hh\:mm\:ss\.ff");
            }
            catch
            {
                // Parse error - just return what we got.
            }

            return value;
        }

        /// <summary>
        /// Converts a @"hh\:mm\:ss\.ff" string back to a float-on-string value.
        /// </summary>
        /// <returns>A string containing a double value parsable by an NLE.</returns>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var strValue = value as string;
                if (strValue != null)
                {
                    // First case: We have a Float value from the Playlist Model as a string,
                    //             we can return it as is.
                    var dummyDouble = double.MinValue;
                    // A plain decimal seconds value such as "12.5" is kept as is, so values that
                    // are already stored are not rounded.
                    if (double.TryParse(strValue, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture,
                                        out dummyDouble))
                        return strValue;

                    // Second case: We have a string representing either a TimeSpan or a
                    //              limited float, like 123.456 --- convert to TimeSpan.
                    var timeSpan = TimeSpan.MinValue;
                    // This fallback accepts "hh:mm:ss.ff" text. For example, "00:01:05.50" becomes
                    // 65.5, which is written as "65.5". A zero result is written as "0".
                    if (TimeSpan.TryParse(strValue, out timeSpan))
                        return Math.Round(timeSpan.TotalSeconds, 2).ToString("#####0.##",
                                                                             CultureInfo.InvariantCulture);
                }
            }
            catch
            {
                // Parse error - just return what we got.
            }
            // Unparseable or non-string input is returned unchanged.
            return value;
        }

        #endregion
    }
}
