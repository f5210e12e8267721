using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf
{
    /// <summary>
    /// A field holding a single text value (plain or XML), and optionally sub fields that together
    /// with it form a compound value.
    /// </summary>
    public class ScalarField : Field
    {
        private static readonly Regex IntegerPattern = new Regex(@"^\s*[+-]?[0-9]+\s*$");

        private string value;
        private bool valueSpecified;
        private string defaultValue;
        private bool xmlValue;

        /// <summary>
        /// Creates a field bound to the definition, with its sub fields and default values.
        /// </summary>
        /// <param name="fieldDef">The definition of the field.</param>
        public ScalarField(FieldDef fieldDef) : base(fieldDef)
        {
            CompoundValueUpdate.CreateFromDefaults(this, fieldDef).ApplyAsDefaults();
        }

        /// <summary>
        /// Creates an unbound field without a value.
        /// </summary>
        /// <param name="name">The name of the field.</param>
        public ScalarField(string name) : base(name)
        {
        }

        /// <summary>
        /// Creates an unbound field with a value.
        /// </summary>
        /// <param name="name">The name of the field.</param>
        /// <param name="value">The value of the field.</param>
        public ScalarField(string name, string value) : base(name)
        {
            Value = value;
        }

        /// <summary>
        /// The value of the field; the default value while none has been set, which may be null.
        /// Setting null goes back to the default.
        /// </summary>
        /// <exception cref="ArgumentException">The value holds characters XML cannot carry (binary data).</exception>
        public string Value
        {
            get { return valueSpecified ? value : defaultValue; }
            set
            {
                if (value != null && !IsXmlText(value))
                    throw new ArgumentException("The value of field '" + Name + "' holds characters that are not allowed in XML.", "value");
                this.value = value;
                valueSpecified = value != null;
                xmlValue = false;
            }
        }

        /// <summary>
        /// Whether a value has been set, as opposed to the default value being in use.
        /// </summary>
        public bool ValueSpecified { get { return valueSpecified; } }

        /// <summary>
        /// Whether the value is an XML element rather than text: the definition's type says so, or
        /// the value was read as an element.
        /// </summary>
        public bool IsXml
        {
            get { return xmlValue || (Definition != null && Definition.TypeDef.IsXml); }
        }

        /// <summary>
        /// An empty field has no value or an empty one.
        /// </summary>
        public override bool IsEmpty()
        {
            return string.IsNullOrEmpty(Value);
        }

        /// <summary>
        /// Merges as <see cref="Field.Merge"/> does, and takes the other field's value (or its
        /// lack of one) when it is a scalar field.
        /// </summary>
        /// <param name="other">The field to merge with</param>
        public override void Merge(Field other)
        {
            base.Merge(other);

            var otherScalar = other as ScalarField;
            if (otherScalar != null)
            {
                value = otherScalar.value;
                valueSpecified = otherScalar.valueSpecified;
                xmlValue = otherScalar.xmlValue;
            }
        }

        public override string ToString()
        {
            return "Scalar Field: " + Name + " = " + Value;
        }

        /// <summary>
        /// Sets a value that was read as an XML element.
        /// </summary>
        internal void SetXmlValue(string xml)
        {
            Value = xml;
            xmlValue = true;
        }

        internal void ChangeDefaultValue(string newDefaultValue)
        {
            defaultValue = newDefaultValue;
        }

        internal override void BindInternal(FieldDef newDefinition)
        {
            base.BindInternal(newDefinition);
            CompoundValueUpdate.CreateFromDefaults(this, newDefinition).ApplyAsDefaults();
        }

        protected override Field CreateSameTypeInternal()
        {
            return Definition == null ? new ScalarField(Name) : new ScalarField(Definition);
        }

        /// <summary>
        /// Validates the sub fields, then the value against the definition: mandatory, and for a
        /// value that is not empty its maximum length, regular expression and XSD type; for a
        /// limited choice, that the value (with the sub field values) is one of the alternatives.
        /// </summary>
        protected override bool DoValidate(IValidationFailureSink sink)
        {
            var valid = base.DoValidate(sink);
            if (!valid && sink.StopValidating) return false;

            var typeDef = Definition.TypeDef;
            var current = Value;
            var empty = string.IsNullOrEmpty(current);
            if (empty && Definition.Mandatory)
            {
                valid = Fail(sink, string.Format("'{0}' field is mandatory.", Name));
                if (sink.StopValidating) return false;
            }

            if (!empty && typeDef.MaxLength != TypeDef.NoConstraintValueMaxLength && current.Length > typeDef.MaxLength)
            {
                valid = Fail(sink, string.Format("'{0}' field exceeds the maximum length which is '{1}'.", Name, typeDef.MaxLength));
                if (sink.StopValidating) return false;
            }

            if (!empty && typeDef.Regex != null && !typeDef.Regex.IsMatch(current))
            {
                valid = Fail(sink, string.Format("'{0}' field does not match the pattern '{1}'.", Name, typeDef.Regex));
                if (sink.StopValidating) return false;
            }

            if (!empty && !IsOfXsdType(current, typeDef.XsdType))
            {
                valid = Fail(sink, string.Format("'{0}' field is not a valid {1}.", Name, typeDef.XsdType));
                if (sink.StopValidating) return false;
            }

            // A compound field is checked against the alternatives even without a value of its own.
            var choice = typeDef.Choice;
            if (choice != null && choice.Scope == ChoiceScope.Limit && choice.Alternatives != null && (!empty || Fields.Count > 0) && !MatchesAnAlternative(choice))
            {
                valid = Fail(sink, string.Format("'{0}' field is not one of the alternatives of its choice.", Name));
            }

            return valid;
        }

        /// <summary>
        /// Reports the failure and returns false.
        /// </summary>
        private bool Fail(IValidationFailureSink sink, string message)
        {
            sink.ValidationFailed(new ValidationFailure { FieldName = Name, ErrorMessage = message, Value = Value });
            return false;
        }

        /// <summary>
        /// True when the value and sub field values are those of one alternative, looking through
        /// sub-choices down to the alternatives that hold values.
        /// </summary>
        private bool MatchesAnAlternative(ChoiceBase choice)
        {
            foreach (var alternative in choice.Alternatives)
            {
                if (alternative.SubChoice != null)
                {
                    if (MatchesAnAlternative(alternative.SubChoice)) return true;
                    continue;
                }

                var update = CompoundValueUpdate.CreateFromAlternative(this, alternative);
                if (!update.CreatedFromConflictingDefinition && update.Map.All(pair => pair.Key.Value == pair.Value))
                    return true;
            }
            return false;
        }

        private static bool IsOfXsdType(string text, string xsdType)
        {
            try
            {
                switch (xsdType)
                {
                    case XsdConstants.XsdBooleanType:
                        XmlConvert.ToBoolean(text);
                        return true;
                    case XsdConstants.XsdIntegerType:
                        return IntegerPattern.IsMatch(text);
                    case XsdConstants.XsdDecimalType:
                        decimal number;
                        return decimal.TryParse(text.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number);
                    case XsdConstants.XsdDatetimeType:
                    case XsdConstants.XsdDateType:
                        XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
                        return true;
                    case XsdConstants.XsdNormalizedStringType:
                        return text.IndexOfAny(new[] { '\r', '\n', '\t' }) < 0;
                    default:
                        return true;
                }
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static bool IsXmlText(string text)
        {
            for (var i = 0; i < text.Length; i++)
            {
                if (XmlConvert.IsXmlChar(text[i])) continue;
                if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], text[i]))
                {
                    i++;
                    continue;
                }
                return false;
            }
            return true;
        }
    }
}
