using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Windows.Data;
using Selroto.Utilities.Wpf.Converters.Base;

namespace Selroto.Mse.Controls.Wpf.Playlist.Converters
{
    /// <summary>
    /// Formats cron patterns with the current culture instead of the culture passed in by the binding.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class CronPatternConverterWithCultureWorkaround : ValueConverterBase<CronPatternConverterWithCultureWorkaround>
    {
        private readonly CronPatternConverter realConverter = new CronPatternConverter();

        #region Overrides of ValueConverterBase<CronPatternConverterWithCultureWorkaround>

        /// <summary>
        /// Transforms a cron pattern to a more user friendly string.
        /// </summary>
        /// <returns>A human readable representation of a cron pattern.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The culture argument from the binding is ignored; the wrapped converter always gets
            // CultureInfo.CurrentCulture, so day and month names and time patterns follow the
            // thread culture.
            return realConverter.Convert(value, targetType, parameter, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Transforms a cron pattern to a user friendly string using the user interface culture.
        /// </summary>
        /// <returns>A human readable representation of a cron pattern.</returns>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack does not parse anything back. It formats again through the wrapped
            // converter's Convert, using CurrentUICulture instead of CurrentCulture.
            return realConverter.Convert(value, targetType, parameter, CultureInfo.CurrentUICulture);
        }

        #endregion
    }
}
