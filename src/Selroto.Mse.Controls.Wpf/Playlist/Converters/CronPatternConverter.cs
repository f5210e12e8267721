/*
 * Turns a six-field cron string (seconds, minutes, hours, day of month, month, day of week) into
 * readable text in the given culture. For example, with the invariant culture "0 30 14 * * 1,3,5"
 * becomes "14:30:00 Mon, Wed, Fri". Convert parses the fields, then fills one StringBuilder in
 * order through AppendDate, AppendTime and AppendWeekdays, and each step's boolean return decides
 * whether the next one prefixes a space. Null or empty input gives an empty string, and text that
 * doesn't match is returned unchanged. Any exception while building yields an "Invalid pattern"
 * message.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Data;
using Selroto.Utilities.Logging;
using Selroto.Utilities.Wpf.Converters.Base;

namespace Selroto.Mse.Controls.Wpf.Playlist.Converters
{
    [ValueConversion(typeof (string), typeof (string))]
    public class CronPatternConverter : ValueConverterBase<CronPatternConverter>
    {
        /// <summary>
        /// Each of the first five fields is one or two digits or asterisks, and the sixth is up to
        /// 11 digits, commas or asterisks, with spaces or tabs between fields; a field like "**" or
        /// "1*" matches here but fails int.Parse below.
        /// </summary>
        private const string CronExpr = @"^([0-9\*]{1,2})[ \t]+([0-9\*]{1,2})[ \t]+([0-9\*]{1,2})[ \t]+([0-9\*]{1,2})[ \t]+([0-9\*]{1,2})[ \t]+([0-9,\*]{1,11})$";
        private readonly Regex cronRegEx;

        public CronPatternConverter()
        {
            // Built once per instance and reused for every Convert call.
            cronRegEx = new Regex(CronExpr);
        }

        #region Overrides of ValueConverterBase<CronPatternConverter>

        /// <summary>
        /// Transforms a cron pattern to a more user friendly string.
        /// </summary>
        /// <returns>A human readable representation of a cron pattern.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var cron = value as string;
            if (string.IsNullOrEmpty(cron))
            {
                return string.Empty;
            }
            var m = cronRegEx.Match(cron);
            object result;
            if (m.Success)
            {
                // (parse) trust that the cron pattern is valid
                try
                {
                    // A lone "*" becomes -1, the wildcard marker the Append helpers test for; any
                    // other text must parse as an integer or the catch below reports the pattern
                    // as invalid.
                    int seconds = m.Groups[1].Value == "*" ? -1 : int.Parse(m.Groups[1].Value);
                    int minutes = m.Groups[2].Value == "*" ? -1 : int.Parse(m.Groups[2].Value);
                    int hours = m.Groups[3].Value == "*" ? -1 : int.Parse(m.Groups[3].Value);
                    int dayOfMonth = m.Groups[4].Value == "*" ? -1 : int.Parse(m.Groups[4].Value);
                    int month = m.Groups[5].Value == "*" ? -1 : int.Parse(m.Groups[5].Value);
                    var dayOfWeek = m.Groups[6].Value;

                    var sb = new StringBuilder();
                    // Order matters: AppendDate's result tells AppendTime whether a space is
                    // needed, and AppendTime's result, not the date's, decides the space before
                    // the weekdays.
                    bool addSpace = AppendDate(culture, dayOfMonth, month, sb);
                    bool neededSpace = AppendTime(culture, seconds, minutes, hours, sb, addSpace);
                    AppendWeekdays(culture, dayOfWeek, sb, neededSpace);
                    result = sb.ToString();
                }
                catch (Exception e)
                {
                    AppLog.Warning("Failed to parse cron pattern: " + cron);
                    AppLog.Exception(e);
                    result = "Invalid pattern: " + cron;
                }
            } 
            else
            {
                // Text that isn't a six-field pattern is shown unchanged, without logging.
                return cron;
            }
            return result;
        }

        /// <summary>
        /// Appends the day-of-week field as comma-separated abbreviated day names from the culture,
        /// each digit run indexing AbbreviatedDayNames, where 0 is Sunday; "*" adds nothing. With
        /// the invariant culture "1,3,5" becomes "Mon, Wed, Fri"; a number above 7 indexes past the
        /// array and the exception surfaces in Convert's catch.
        /// </summary>
        private static void AppendWeekdays(CultureInfo culture, string weekdays, StringBuilder result, bool addSpace)
        {
            var wb = new StringBuilder();
            var first = true;
            if (weekdays != "*")
            {
                var re = new Regex("\\d+");
                var wm = re.Match(weekdays);
                while (wm.Success)
                {
                    if (!first)
                    {
                        wb.Append(", ");
                    }
                    var weekday = int.Parse(wm.Groups[0].Value);
                    if (weekday == 7)
                    {
                        // Sunday is 0, not 7 (only manual entries, GUI's will send 0)
                        weekday = 0;
                    }
                    wb.Append(culture.DateTimeFormat.AbbreviatedDayNames[weekday]);
                    wm = wm.NextMatch();
                    first = false;
                }
            }
            string weekdayString = wb.ToString();
            // A leading space is added only when the caller reports earlier output and there are
            // day names to follow.
            if (weekdayString != string.Empty)
            {
                if (addSpace)
                {
                    result.Append(" ");
                }
                result.Append(weekdayString);
            }
        }

        /// <summary>
        /// Formats the time with the culture's LongTimePattern, replacing each wildcard field's
        /// specifiers with a literal "__" and setting that field to 1 so a real DateTime can still
        /// be built. With "HH:mm:ss", hours 14, minutes * and seconds 0 give "14:__:00". Returns
        /// false, writing nothing, when the pattern reduces to "__:__:__"; otherwise true, which
        /// AppendWeekdays uses as its space flag.
        /// </summary>
        private static bool AppendTime(CultureInfo culture, int seconds, int minutes, int hours, StringBuilder result, bool addSpace)
        {
            var timePattern = culture.DateTimeFormat.LongTimePattern;
            if (minutes == -1)
            {
                // The two-letter form is replaced first; replacing "m" first would turn "mm" into
                // "____".
                timePattern = timePattern.Replace("mm", "__");
                timePattern = timePattern.Replace("m", "__");
                minutes = 1;
            }
            if (seconds == -1)
            {
                timePattern = timePattern.Replace("ss", "__");
                timePattern = timePattern.Replace("s", "__");
                seconds = 1;
            }
            if (hours == -1)
            {
                timePattern = timePattern.Replace("HH", "__");
                timePattern = timePattern.Replace("H", "__");
                timePattern = timePattern.Replace("hh", "__");
                timePattern = timePattern.Replace("h", "__");
                // With the hour unknown the AM/PM designator has no meaning, so it is dropped
                // rather than masked.
                timePattern = timePattern.Replace("tt", string.Empty);
                timePattern = timePattern.Replace("t", string.Empty);
                hours = 1;
            }
            if (timePattern != "__:__:__")
            {
                // Only the time of day is formatted; the date part just has to be valid.
                var testTime = new DateTime(2008, 1, 1, hours, minutes, seconds, culture.Calendar);
                if (timePattern.Trim() != string.Empty)
                {
                    if (addSpace)
                    {
                        result.Append(" ");
                    }
                    result.Append(testTime.ToString(timePattern, culture).Trim());
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Formats day and month with the culture's MonthDayPattern, deleting the specifiers of any
        /// wildcard field and setting that field to 1. A fixed day with a wildcard month is written
        /// as "Monthly " plus the day: with "MMMM dd" and day 15 the pattern shrinks to "dd" and
        /// the output is "Monthly 15". Two wildcards leave no specifier, so nothing is written and
        /// false is returned; the result tells AppendTime whether to prefix a space.
        /// </summary>
        private static bool AppendDate(CultureInfo culture, int dayOfMonth, int month, StringBuilder result)
        {
            var datePattern = culture.DateTimeFormat.MonthDayPattern;
            var isMonthlyTrigger = false;
            if (dayOfMonth == -1)
            {
                datePattern = datePattern.Replace("dd", string.Empty);
                datePattern = datePattern.Replace("d", string.Empty);
                isMonthlyTrigger = true;
                dayOfMonth = 1;
            }
            var isYearlyTrigger = false;
            if (month == -1)
            {
                isYearlyTrigger = true;
                datePattern = datePattern.Replace("MMMM", string.Empty);
                datePattern = datePattern.Replace("MM", string.Empty);
                datePattern = datePattern.Replace("M", string.Empty);
                month = 1;
            }
            if (dayOfMonth != -1 || month != -1)
            {
                bool wroteDate = false;
                // 2012 is a leap year, so 29 February is accepted; an impossible date such as day
                // 31 of month 4, day 0 or month 13 throws, and Convert reports the pattern as
                // invalid.
                var testDate = new DateTime(2012, month, dayOfMonth, 0, 0, 0, culture.Calendar);
                if (isYearlyTrigger && !isMonthlyTrigger)
                {
                    // A specific day with any month runs once every month.
                    wroteDate = true;
                    result.Append("Monthly ");
                }
                datePattern = datePattern.Trim();
                if (datePattern.Contains("M") || datePattern.Contains("d"))
                {
                    wroteDate = true;
                    // A one-character pattern such as "d" would be read as a standard format
                    // string, so "%" is prefixed to keep it a custom specifier.
                    result.Append(testDate.ToString(datePattern.Length == 1 ? "%" + datePattern : datePattern, culture));
                }
                return wroteDate;
            }
            return false;
        }

        #endregion
    }
}
