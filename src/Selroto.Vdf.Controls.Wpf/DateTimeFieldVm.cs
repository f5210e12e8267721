using System;
using System.Xml;

namespace Selroto.Vdf.Controls.Wpf
{
    /// <summary>
    /// Represents a view model to a field which belongs to the XSD-dateTime type.
    /// </summary>       
    public class DateTimeFieldVm : FieldVm
    {
        /// <summary>
        /// Creates a new instance of this view model using the specified field.
        /// </summary>
        public DateTimeFieldVm(FieldVmContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Indicator if the date and time has a value.
        /// </summary>
        public bool DateNotSpecified
        {
            get
            {
                // Any exception while reading DateTime counts as no value, so the Date, Time and
                // DisplayDateTime getters return null instead of throwing on a stored string that
                // does not parse.
                try
                {
                    return !DateTime.HasValue;
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }


        /// <summary>
        /// Gets the display format.
        /// </summary>
        public string DisplayDateTime
        {
            get
            {
                var dt = DateNotSpecified ? (DateTime?)null : DateTime;
                return dt == null ? null : dt.Value.ToString("G");
            }
        }
        
        /// <summary>
        /// Sets or gets the field's value as a nullable <see cref="DateTime"/> value.
        /// </summary>
        public DateTime? DateTime
        {
            get
            {
                DateTime? dt = null;
                // An invalid or empty stored value reads as null, the same as an unset date.
                if (IsValid && !string.IsNullOrEmpty(Value))
                {
                    // This reads the value back as local time, while the setter writes UTC. For
                    // example, 14:00 local at UTC+2 is stored as "...T12:00:00Z" and reads back as
                    // 14:00.
                    return XmlConvert.ToDateTime(Value, XmlDateTimeSerializationMode.Local);
                }
                return dt;
            }
            set
            {
                // Null clears the field; the Value setter then stores it as null.
                if (value == null)
                    Value = string.Empty;
                else
                    Value = XmlConvert.ToString(value.Value, XmlDateTimeSerializationMode.Utc);

                // The Value setter only announces Value and IsValid, so the properties derived
                // from it are raised here.
                FirePropertyChanged("DateTime");
                FirePropertyChanged("Date");
                FirePropertyChanged("Time");
                FirePropertyChanged("DateNotSpecified");
            }
        }

        /// <summary>
        /// Sets or gets the time part of the field's value as a nullable TimeSpan value.
        /// </summary>
        public TimeSpan? Time
        {
            get
            {
                if (DateNotSpecified)
                    return null;
                return DateTime.Value.TimeOfDay;
            }
            set
            {
                // Setting a time needs an existing date. A null time is ignored and never clears
                // the value.
                if (Date == null)
                    throw new Exception("Can't set time if date is unspecified.");

                if (value == null) return;

                if (DateTime != null)
                {
                    // Only the time's hours, minutes, seconds and milliseconds are used. A day
                    // part and sub-millisecond ticks are dropped, so 1.02:30 becomes 02:30 on the
                    // current date.
                    DateTime = new DateTime(Date.Value.Year, 
                        Date.Value.Month, 
                        Date.Value.Day, 
                        value.Value.Hours,
                        value.Value.Minutes,
                        value.Value.Seconds,
                        value.Value.Milliseconds, DateTimeKind.Local);
                }
            }
        }

        /// <summary>
        /// Sets or gets the date part of the field's value as a nullable DateTime value.
        /// </summary>
        public DateTime? Date
        {
            get { return DateNotSpecified ? (DateTime?)null : DateTime.Value.Date; }
            set
            {
                if (value != null)
                {
                    // The current time of day is kept, and it is read before DateTime is replaced.
                    // A null date is ignored, so clearing has to go through DateTime.
                    DateTime = new DateTime(
                        value.Value.Year,
                        value.Value.Month,
                        value.Value.Day,
                        Time == null
                            ? 0
                            : Time.Value.Hours,
                        Time == null
                            ? 0
                            : Time.Value.Minutes,
                        Time == null
                            ? 0
                            : Time.Value.Seconds,
                        Time == null
                            ? 0
                            : Time.Value.Milliseconds,
                        DateTimeKind.Local);
                }
            }
        }

        /// <summary>
        /// Performs validation logic specific for date properties on this instance.
        /// Always return string.Empty for properties not being date related.
        /// </summary>
        /// <param name="columnName">The date property to validate. Valid date properties
        /// are: Date, Time and DateTime.</param>
        /// <returns>Error string if validation failed, otherwise string.Empty.</returns>
        public override string this[string columnName]
        {
            get
            {
                // The three date properties report the base validation of Value, so bindings to
                // any of them show the field's errors.
                return columnName != "Date" && columnName != "Time" && columnName != "DateTime"
                    ? string.Empty
                    : base["Value"];
            }
        }
        /// <summary>
        /// Verifies whether a field is recognized by the field view model.
        /// </summary>
        /// <param name="field">The field to check for.</param>
        /// <returns>True if field is recognized, otherwise false.</returns>
        public static bool Check(Field field)
        {
            // This needs a definition and an exact, case-sensitive "dateTime" XSD type name.
            return field.Definition != null && field.Definition.TypeDef.XsdType == "dateTime";
        }

        public override void Refresh(Field field)
        {
            if (!Check(field)) return;
            base.Refresh(field);

            // After a successful base refresh, notifications are raised for every scalar field,
            // whether or not its value changed.
            if (!(field is ScalarField) && !ShouldFirePropertyChanges) return;
            FirePropertyChanged("DateTime");
            FirePropertyChanged("Date");
            FirePropertyChanged("Time");
            FirePropertyChanged("DisplayDateTime");
            FirePropertyChanged("DateNotSpecified"); 
        }
    }
}
