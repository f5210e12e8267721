namespace Selroto.Vdf.Controls.Wpf
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml;

    using Selroto.Vdf.Modeling;

    /// <summary>
    /// RelativeDateTimeFieldVm is the view model of a <see cref="ScalarField"/> with a <see cref="ScalarFieldDef"/> of type RelativeDateTime backing it.
    /// </summary>
    public class RelativeDateTimeFieldVm : FieldVm
    {
        /// <summary>
        /// The days offset as a relative string list.
        /// </summary>
        private static Dictionary<int, string> relativeDaysMap = new Dictionary<int, string>() 
        {         
             // 5 previous days to today.
             { -5, "Today - 5" },
             { -4, "Today - 4" },
             { -3, "Today - 3" },
             { -2, "Today - 2" },
             { -1, "Yesterday" },
             
             // Today item ...
             { 0, "Today" },
             
             // 5 following days 
             {1, "Tomorrow"},
             { 2, "Today + 2" },
             { 3, "Today + 3" },
             { 4, "Today + 4" },
             { 5, "Today + 5" }
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="RelativeDateTimeFieldVm"/> class.
        /// </summary>
        /// <param name="context">
        /// context gives access to all settings related to the graphical data manipulation
        /// including the <see cref="Field"/> this RelativeDateTimeFieldVm will represent.
        /// </param>
        public RelativeDateTimeFieldVm(FieldVmContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Gets a value indicating whether the date is not specified.
        /// </summary>
        public bool DateNotSpecified
        {
            get
            {
                // Both null and empty mean no date has been chosen.
                return string.IsNullOrEmpty(this.Value);
            }
        }

        /// <summary>
        /// Gets the list of available relative days.
        /// </summary>
        public IList<string> RelativeDaysList
        {
            get { return relativeDaysMap.Values.ToList(); }
        }

        /// <summary>
        /// Gets or sets the relative day associated with the relative date time.
        /// </summary>
        public string RelativeDay
        {
            get
            {
                string s = string.Empty;
                // An offset outside -5 to 5 leaves the result null.
                relativeDaysMap.TryGetValue(this.DayOffset, out s);

                return s;
            }

            set
            {
                // Text not in the map gives key 0, so it selects Today.
                this.DayOffset = relativeDaysMap.FirstOrDefault(x => x.Value == value).Key;
            }
        }

        /// <summary>
        /// Gets or sets the number of day that are encoded in day time.
        /// </summary>
        public int DayOffset
        {
            get
            {
                if (!this.IsValid || this.Value == null)
                {
                    return default(int);
                }

                var fullDay = XmlConvert.ToDecimal(this.Value);
                // The integer part is the day offset, for example -2.00030000 gives -2.
                return decimal.ToInt16(decimal.Truncate(fullDay));
            }
            set
            {
                this.Value = EncodeRelativeDaytime(value, this.DayTime);
                FirePropertyChanged("RelativeDay");
                FirePropertyChanged("DayOffset");
                FirePropertyChanged("DayTime");
                FirePropertyChanged("DateNotSpecified");
            }
        }

        /// <summary>
        /// Gets or sets the hour minute and second of the time.
        /// </summary>
        public TimeSpan DayTime
        {
            get
            {
                if (!this.IsValid || this.Value == null)
                {
                    return default(TimeSpan);
                }

                var fullDay = XmlConvert.ToDecimal(this.Value);
                // The fraction, as eight digits, holds milliseconds, for example 1.03600000 gives
                // 0.036 times 100000000 = 3600000 ms, one hour.
                return TimeSpan.FromMilliseconds(decimal.ToDouble(Math.Abs(fullDay - decimal.Truncate(fullDay))) * 100000000);
            }

            set
            {
                this.Value = EncodeRelativeDaytime(this.DayOffset, value);
                FirePropertyChanged("RelativeDay");
                FirePropertyChanged("DayOffset");
                FirePropertyChanged("DayTime");
                FirePropertyChanged("DateNotSpecified");
            }
        }

        /// <summary>
        /// Gets or sets the day time string.
        /// Short format is used when setting it.
        /// </summary>
        public string DayTimeString
        {
            get
            {
                return string.Format("{0:D2}:{1:D2}", this.DayTime.Hours, this.DayTime.Minutes);
            }

            set
            {
                // Parses with current culture rules; text that is not a time throws.
                // A bare number is taken as hours rather than days.
                TimeSpan time = TimeSpan.Parse(value);
                this.DayTime = value.IndexOf(':') < 0 ? TimeSpan.FromHours(time.Days) : time;
            }
        }

        /// <summary>
        /// Gets DayOffset, DayTime or DayTimeString value or error string in case of error - to be used
        /// by validation triggers when input controls are bound to DayOffset, DayTime or DayTimeString
        /// </summary>
        /// <param name="columnName">Column(propery) name.</param>
        /// <returns>Returns Value of RelativeDateTime.</returns>
        public override string this[string columnName]
        {
            get
            {
                if (columnName == "RelativeDay" ||
                    columnName == "DayOffset" ||
                    columnName == "DayTime" ||
                    columnName == "DayTimeString")
                {
                    return base["Value"];
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns true if the FieldDef of the Field is of type relativedatetime
        /// </summary>
        /// <param name="field">A Field of a VDF tree.<param>
        /// <returns>true or false.</returns>
        public static bool Check(Field field)
        {
            return field.Definition != null && field.Definition.TypeDef.XsdType == "relativedatetime";
        }

        /// <summary>
        /// Returns the invariant formatted string of the RelativeDayTime, used for serialization.
        /// </summary>
        /// <param name="dayOffset">Offset in time</param>
        /// <param name="dayTime">Time in the day.</param>
        /// <returns>formatted string.</returns>
        private static string EncodeRelativeDaytime(int dayOffset, TimeSpan dayTime)
        {
            // Milliseconds padded to eight digits form the fraction, for example offset 1 and
            // 01:00 give "1.03600000".
            return string.Concat(dayOffset, ".", ((long)dayTime.TotalMilliseconds).ToString("D8", CultureInfo.InvariantCulture));
        }
    }
}
