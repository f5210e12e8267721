namespace Selroto.Vdf.Controls.Wpf
{
    using System;
    using System.Globalization;

    using Selroto.Vdf.Modeling;

    /// <summary>
    /// DateFieldVm is the view-model of a <see cref="ScalarField"/> with a <see cref="ScalarFieldDef"/> of type "date" backing it.
    /// </summary>
    public class DateFieldVm : FieldVm
    {
        /// <summary>
        /// The XML date time format.
        /// </summary>
        private const string XmlDateTimeFormat = "yyyy-MM-ddTHH:mm:ssZ";
        
        /// <summary>
        /// The XML date format.
        /// </summary>
        private const string XmlDateFormat = "yyyy-MM-dd";

        /// <summary>
        /// Initializes a new instance of the <see cref="DateFieldVm"/> class.
        /// </summary>
        /// <param name="context">
        /// context gives access to all settings related to the graphical data manipulation
        /// including the <see cref="Field"/> this DateFieldVm will represent.
        /// </param>
        public DateFieldVm(FieldVmContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Gets the display date in short date format.
        /// </summary>
        public string DisplayDate
        {
            get {
                var date = Date;
                if (date == null)
                    return null;
                // Formats with the current culture's short date pattern.
                return Date.Value.ToString("d");
            }
        }

        /// <summary>Gets or sets the <see cref="Field.Value" /> as a date and time if the <see cref="Field" /> is a ScalarField</summary>
        public DateTime? Date
        {
            get
            {
                if (string.IsNullOrEmpty(Value))
                    return null;
                DateTime result;
                // Only the date part is stored, so the plain date format is tried first; text in
                // neither format throws.
                if (!DateTime.TryParseExact(
                    this.Value,
                    XmlDateFormat,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out result))
                {
                    // Since both setter & getter only deals with date, the TryParse above shouldn't fail if format is correct.
                    // However, if  Value is set to another date format than XmlDateFormat, lets try use it anyway.
                    result = DateTime.ParseExact(this.Value, XmlDateTimeFormat, CultureInfo.InvariantCulture);
                }
                return result.Date;
            }

            set
            {
                // Only the date is kept in invariant yyyy-MM-dd form; clearing stores an empty
                // string.
                Value = value != null ?
                    value.Value.Date.ToString(XmlDateFormat, CultureInfo.InvariantCulture) : string.Empty;
                FirePropertyChanged("Date");
            }
        }

        /// <summary>
        /// Gets TimeValue value or error string in case of error - to be used by validation triggers when input controls are bound to TimeValue
        /// </summary>
        /// <param name="columnName">Column(propery) name.</param>
        /// <returns>Returns Value of DateTextValue.</returns>
        public override string this[string columnName]
        {
            get
            {
                if (columnName == "Value" || columnName == "Date")
                {
                    return base["Value"];
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns true if the FieldDef of the Field is of type date
        /// </summary>
        /// <param name="field">A Field of a VDF tree.<param>
        /// <returns>true or false.</returns>
        public static bool Check(Field field)
        {
            return field.Definition != null && field.Definition.TypeDef.XsdType == "date";
        }
        /// <summary>
        /// refresh this view model ensure proper value synchronization.
        /// </summary>
        /// <param name="field">See <see cref="ScalarFieldVm.Refresh" /> method.</param>
        public override void Refresh(Field field)
        {
            if (Check(field))
            {
                base.Refresh(field);
                // fire property change only if we are in scalar mode to ensure proper event ordering.
                if ((field as ScalarField) != null && this.ShouldFirePropertyChanges)
                {
                    this.FirePropertyChanged("Date");
                    this.FirePropertyChanged("DisplayDate");
                }
            }
        }
    }
}
