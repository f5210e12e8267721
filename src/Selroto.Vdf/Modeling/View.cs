using System;
using System.Collections.Generic;

namespace Selroto.Vdf.Modeling {
    /// <summary>
    /// Represents a Viz Data Format View. A View is a collection of field
    /// definitions, that has a human-readable name, an internal name
    /// (code/type), and a collection of Field Views.  Views are used to define
    /// editor layout so that every group of Field Instances in a Payload can
    /// be edited by a generic GUI-based editor or by Selroto Trio/Engine. Both
    /// Templates and Frame Buffers have among other properties, a set of Views.
    /// </summary>
    public sealed class View {
        private readonly ReadOnlyDictionary<string, FieldDef> fieldDefinitions;

        /// <summary>
        /// Initializes a new instance of the <see cref="View"/> class.
        /// </summary>
        /// <param name="fieldDefinitions">The field definitions.</param>
        /// <param name="type">The type of the view.</param>
        /// <param name="name">The name of the view. May not be combined with a type.</param>
        /// <param name="label">The human-readable name of the view. May not be combined with a name.</param>
        public View(IDictionary<string, FieldDef> fieldDefinitions, string type = null, string name = null, string label = null) {
            if (fieldDefinitions == null) {
                // A null collection gives the shared empty map rather than throwing.
                this.fieldDefinitions = ReadOnlyDictionary<string, FieldDef>.Empty;
            } else {
                // Copies the caller's entries, so later changes to their dictionary cannot alter
                // this view.
                var newDictionary = new Dictionary<string, FieldDef>(fieldDefinitions);
                foreach (KeyValuePair<string, FieldDef> pair in newDictionary) {
                    if (pair.Value == null) {
                        throw new ArgumentException("The collection of field definitions must not contain null items.", "fieldDefinitions");
                    }
                    // Each key must equal its definition's Name, so a lookup by name finds the
                    // matching definition.
                    if (pair.Key != pair.Value.Name) {
                        throw new ArgumentException("The keys of the fieldDefinitions dictionary must match the names of field definitions.", "fieldDefinitions");
                    }
                }
                this.fieldDefinitions = new ReadOnlyDictionary<string, FieldDef>(newDictionary);
            }
            // Only type and name are checked against each other; label is accepted with either.
            // This runs after the definitions are validated, so those errors surface first.
            if (type != null && name != null) {
                throw new ArgumentException("The name and type attributes of a view cannot be defined at the same time.", "type, name");
            }
            Type = type;
            Name = name;
            Label = label;
        }

        /// <summary>
        /// Gets the field definitions.
        /// </summary>
        /// <value>
        /// The field definitions.
        /// </value>
        public IDictionary<string, FieldDef> FieldDefinitions {
            get {
                // Returns the read-only wrapper built in the constructor.
                return fieldDefinitions;
            }
        }

        /// <summary>
        /// Gets the type of the view.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public string Type { get; private set; }

        /// <summary>
        /// Gets the name of the view.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the human readable name of the view.
        /// </summary>
        /// <value>
        /// The label.
        /// </value>
        public string Label { get; private set; }
    }
}
