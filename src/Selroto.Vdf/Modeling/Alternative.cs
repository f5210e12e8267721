using System;
using System.Collections.Generic;
using System.Linq;

namespace Selroto.Vdf.Modeling
{
    /// <summary>
    /// Represents one alternative in a <see cref="Choice"/>, 
    /// or alternatively, a <see cref="SubChoice"/>.
    /// </summary>
    public sealed class Alternative : IDisplayable
    {
        /// <summary>
        /// Stays null for the value-only and sub-choice constructors; only the wrapper is read from
        /// outside.
        /// </summary>
        private readonly IDictionary<string, string> fieldMap;
        private readonly ReadOnlyDictionary<string, string> readOnlyFieldMapWrapper;

        /// <summary>
        /// Creates a new instance of the <see cref="Alternative"/> class.
        /// </summary>
        /// <param name="value">A value for the content field associated with this alternative.</param>
        /// <param name="displayAttributes">Display attributes.</param>
        public Alternative(string value, DisplayAttributes displayAttributes = null)
        {
            if (value == null) { throw new ArgumentNullException("value", "An alternative value must be given."); }
            // Value-only alternatives share the empty read-only map, so FieldMap is never null.
            readOnlyFieldMapWrapper = ReadOnlyDictionary<string, string>.Empty;
            Value = value;
            DisplayAttributes = displayAttributes;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Alternative"/> class.
        /// </summary>
        /// <param name="fields">Field values that should apply for this alternative.</param>
        /// <param name="value">An optional value for the content field associated with this alternative.</param>
        /// <param name="displayAttributes">Display attributes.</param>
        public Alternative(IEnumerable<Field> fields, string value = null, DisplayAttributes displayAttributes = null)
        {
            if (fields == null) { throw new ArgumentNullException("fields", "An alternative with fields must have fields supplied."); }
            // The wrapper is made over the live dictionary before it is filled, so entries added
            // by the next step show through it.
            fieldMap = new Dictionary<string, string>();
            readOnlyFieldMapWrapper = new ReadOnlyDictionary<string, string>(fieldMap);
            Value = value;
            // Flattens the field tree into path-to-value pairs, with the empty string as the root
            // prefix.
            FieldComposite.CreateFieldMapInternal(fields, string.Empty, true, fieldMap);
            DisplayAttributes = displayAttributes;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Alternative"/> class.
        /// </summary>
        /// <param name="fieldMap">Field-value pairs that should apply for this alternative.</param>
        /// <param name="value">An optional value for the content field associated with this alternative.</param>
        /// <param name="displayAttributes">Display attributes.</param>
        public Alternative(IEnumerable<KeyValuePair<string, string>> fieldMap, string value = null, DisplayAttributes displayAttributes = null)
        {
            if (fieldMap == null) { throw new ArgumentNullException("fieldMap", "An alternative with fields must have field values supplied."); }
            this.fieldMap = new Dictionary<string, string>();
            readOnlyFieldMapWrapper = new ReadOnlyDictionary<string, string>(this.fieldMap);
            Value = value;
            // Dictionary.Add throws on a duplicate key, so a source sequence that repeats a field
            // name is rejected.
            foreach (KeyValuePair<string, string> pair in fieldMap)
            {
                this.fieldMap.Add(pair);
            }
            DisplayAttributes = displayAttributes;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Alternative"/> class.
        /// </summary>
        /// <param name="subChoice">The sub-choice associated with this alternative.</param>
        /// <param name="displayAttributes">Display attributes.</param>
        public Alternative(SubChoice subChoice, DisplayAttributes displayAttributes = null)
        {
            if (subChoice == null) { throw new ArgumentNullException("subChoice", "Creating an alternative with a sub-choice must supply an instance."); }
            // Value stays null here, so ToString and callers fall back to the sub-choice.
            readOnlyFieldMapWrapper = ReadOnlyDictionary<string, string>.Empty;
            SubChoice = subChoice;
            DisplayAttributes = displayAttributes;
        }

        /// <summary>
        /// Gets the display attributes.
        /// </summary>
        public DisplayAttributes DisplayAttributes { get; private set; }

        /// <summary>
        /// Gets the sub-choice, or null if this alternative doesn't have one.
        /// </summary>
        public SubChoice SubChoice { get; private set; }

        /// <summary>
        /// If this alternative has a <see cref="SubChoice"/> 
        /// this value is null, and <see cref="FieldMap"/> is empty.
        /// If it has a value for the content field it is stored here.
        /// Else the alternative stores field-value pairs in 
        /// <see cref="FieldMap"/> (i.e. fields from the compound field structure).
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// A field-value-pair map containing all field-value-pairs that should apply for this alternative 
        /// if <see cref="SubChoice"/> is null.
        /// </summary>
        public IDictionary<string, string> FieldMap { get { return readOnlyFieldMapWrapper; } }

        public override string ToString()
        {
            // Shows the value when one exists. Otherwise it shows the sub-choice, or the field
            // pairs as "name <value>" joined by commas, for example "a <1>, b <2>".
            return Value ?? (SubChoice == null ? string.Join(", ", FieldMap.Select(pair => pair.Key + " <" + pair.Value + ">")) : SubChoice.ToString());
        }
    }
}
