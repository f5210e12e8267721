/*
 * Shows a double holding a percentage amount, where 25 means 25 percent, as culture-formatted
 * percent text, and parses such text back by dropping the percent symbol.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Selroto.Controls.Wpf
{
    public class PercentageValuePresenter :
        IValuePresenter<double>
    {
        /// <summary>
        /// Percent symbol taken once from the current culture when the type is initialized.
        /// </summary>
        private static string[] percentSymbolDelimiterArray =
            new[] { CultureInfo.CurrentCulture.NumberFormat.PercentSymbol };

        public int FormattingPrecision { get; set; }

        public double Parse(string s)
        {
            if (s == null)
                throw(new ArgumentNullException("s"));

            // Drops the first percent symbol: "25 %" splits to "25 " and parses as 25.
            var parts = s.Split(percentSymbolDelimiterArray, 2, StringSplitOptions.RemoveEmptyEntries);
            return double.Parse(string.Concat(parts));
        }

        public string Format(double value)
        {
            // The "p" format multiplies by 100, so dividing first keeps 25 shown as 25 percent;
            // FormattingPrecision sets the decimal places and is 0 by default.
            return (value / 100.0).ToString("p" + FormattingPrecision);
        }

        public bool TryParse(string s, out double result)
        {
            // Null throws here too, instead of returning false.
            if (s == null)
                throw (new ArgumentNullException("s"));

            var parts = s.Split(percentSymbolDelimiterArray, 2, StringSplitOptions.RemoveEmptyEntries);
            var concatenation = string.Concat(parts);
            return double.TryParse(concatenation, out result);
        }
    }
}
