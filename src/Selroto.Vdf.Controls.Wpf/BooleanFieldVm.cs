namespace Selroto.Vdf.Controls.Wpf
{
    using System.Xml;

    using Selroto.Vdf.Modeling;

    /// <summary>
    /// BooleanFieldVm is the view model of a <see cref="ScalarField"/> with a <see cref="ScalarFieldDef"/> of type "boolean" backing it.
    /// </summary>
    public class BooleanFieldVm : FieldVm
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BooleanFieldVm"/> class.
        /// </summary>
        /// <param name="context">
        /// context gives access to all settings related to the graphical data manipulation
        /// including the <see cref="Field"/> the FieldVm will represent.
        /// </param>
        public BooleanFieldVm(FieldVmContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Gets or sets the <see cref="Field.Value"/> as a nullable bool takes in account the validity of the <see cref="Field"/> if the <see cref="Field"/> is a ScalarField.
        /// In order to be thread safe call IsValidScalar Method prior to this method and only use this method if IsValidScalar was used.
        /// </summary>
        public bool? BoolValue
        {
            get
            {
                // Invalid fields read as null, valid fields with no value read as false, and
                // otherwise the text is parsed with XML rules, so "1" and "true" both give true.
                return this.IsValid ? !string.IsNullOrEmpty(this.Value) ? XmlConvert.ToBoolean(this.Value) : false : (bool?)null;
            }

            set
            {
                // Clearing to null stores an empty string rather than null; XmlConvert writes
                // "true" or "false".
                this.Value = value.HasValue ? XmlConvert.ToString(value.Value) : string.Empty;
                this.FirePropertyChanged("BoolValue");
            }
        }

        /// <summary>
        /// Gets BoolValue value or error string in case of error - to be used by validation triggers when input controls are bound to BoolValue
        /// </summary>
        /// <param name="columnName">Column(propery) name.</param>
        /// <returns>Returns value of BoolValue.</returns>
        public override string this[string columnName]
        {
            get
            {
                if (columnName == "BoolValue")
                {
                    // Validation errors for BoolValue are those of the underlying Value, so a
                    // bound CheckBox shows the same error text.
                    return base["Value"];
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns true if the FieldDef of the Field is of type boolean
        /// </summary>
        /// <param name="field">A Field of a VDF tree.<param>
        /// <returns>true or false.</returns>
        public static bool Check(Field field)
        {
            return field.Definition != null && field.Definition.TypeDef.XsdType == "boolean";
        }

        /// <summary>
        /// refresh this view model ensure proper value synchronization.
        /// </summary>
        /// <param name="field">See <see cref="ScalarFieldVm.Refresh" /> method.</param>
        public override void Refresh(Field field)
        {
            // Fields that are not boolean are ignored, so this view model never takes on a field
            // of another type.
            if (!Check(field))
            {
                return;
            }

            ScalarField sf = field as ScalarField;
            base.Refresh(field);

            // fire property change only if we are in scalar mode to ensure proper event ordering.
            if (sf != null && this.ShouldFirePropertyChanges)
            {
                this.FirePropertyChanged("BoolValue");
            }
        }
    }
}
