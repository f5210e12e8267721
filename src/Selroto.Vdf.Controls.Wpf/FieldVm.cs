using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Selroto.Collections;
using Selroto.Vdf.Controls.Wpf.APISuggestion;
using Selroto.Vdf.Controls.Wpf.Choice;
using Selroto.Vdf.Controls.Wpf.Settings;
using Selroto.Vdf.Modeling;


namespace Selroto.Vdf.Controls.Wpf
{
    /// <summary>
    /// Represents a view model which wraps a <see cref="Field"/> instance and
    /// notifies when it changes - defines common behavior and properties for
    /// all field view models.
    /// </summary>
    [DebuggerDisplay("{this} {SourceField}, Origin: {SourceField.Origin}, Id: {SourceField.Id}")]
    public class FieldVm : NotifyPropertyChangedBase, IDataErrorInfo
    {
        /// <summary>
        /// This is shared by all instances whose context supplies no settings.
        /// </summary>
        private static readonly EditorSettings DefaultEditorSettings = new EditorSettings();
        internal readonly Field SourceField;
        protected internal readonly IEditorResources Resources;
        protected readonly IEditorSettings Settings;
        private readonly FieldDef fieldDef;
        private readonly IEnumerable<FieldVm> subFields;

        private readonly ObservableCollection<string> warnings;
        private bool visible;

        /// <summary>
        /// Initializes a new <see cref="FieldVm"/> object which wraps the specified <see cref="Field"/> instance.
        /// </summary>
        public FieldVm(FieldVmContext context)
        {
            var field = context.Field;
            var resources = context.Resources;
            Level = context.Level;

            warnings = new ObservableCollection<string>();
            // HasWarnings is derived from the collection, so every change re-announces it.
            warnings.CollectionChanged += (sender, e) =>
                {
                    FirePropertyChanged("HasWarnings");
                    FirePropertyChanged("Warnings");
                };
            SourceField = field;
            Resources = resources;
            
            Settings = context.EditorSettings ?? DefaultEditorSettings;

            fieldDef = field.Definition;

            // Sub view models are built recursively through the factory, one level deeper. The raw
            // context settings are passed on, so each child falls back to the defaults itself.
            var fieldsVm = SourceField.Fields.Select(f => new FieldVmContext(f, resources, Level + 1, context.EditorSettings))
                .Select(FieldVmFactory.CreateFieldVm).ToList();
            // Children follow the order of the definition's sub field definitions, not the order
            // in the source field.
            if (fieldsVm.Count > 0 && FieldDef != null)
                fieldsVm.Sort(new FieldDefOrderFieldVmComparer(FieldDef.SubFieldDefs));
            subFields = fieldsVm;
            
            if (fieldDef != null)
            {
                // Choice is created only when the definition's type declares a choice. Without a
                // definition it stays null.
                Choice = fieldDef.TypeDef.Choice != null
                ? new ChoiceVm(this)
                : null;
            }

            // This is created last because it receives this instance after the sub fields and
            // Choice are set.
            Header = new HeaderVm(this);
        }

        public bool? ForceEditable { get; set; }

        /// <summary>
        /// Choice instance
        /// </summary>
        public ChoiceVm Choice { get; set; }

        public bool ContentWrapping
        {
            get { return Settings.ContentWrapping; }
        }

        public IEnumerable<FieldVm> SubFields
        {
            get { return subFields; }
        }

        public IEnumerable<KeyValuePair<string, string>> FieldMap
        {
            get
            {
                // Sub field names must be unique here; a duplicate name makes Add throw.
                var _fieldMapping = new Dictionary<string, string>();
                foreach (var sf in subFields)
                {
                    _fieldMapping.Add(sf.Name, sf.Value);
                    foreach (var kvp in sf.FieldMap)
                        _fieldMapping.Add(sf.Name + "/" + kvp.Key, kvp.Value);
                }
                return _fieldMapping;
            }
            set
            {
                // Keys are slash-separated sub field paths resolved by GetFieldVm, for example
                // "A/B". A null map changes nothing.
                if (value == null)
                    return;
                foreach (var kvp in value)
                {
                    GetFieldVm(kvp.Key).Value = kvp.Value;
                }
                FirePropertyChanged("FieldMap");
                FirePropertyChanged("SubFields");
                FirePropertyChanged("IsValid");
            }
        }
        /// <summary>
        /// Gets the name of this field and represents its fully qualified path.
        /// Short name in the following hierarchy:
        /// SubField0/SubField1/SubField2
        /// </summary>
        public string Name
        {
            get { return SourceField.Name; }
        }
        public string Language
        {
            get { return FieldDef == null ? null : FieldDef.Language; }
        }

        public HeaderVm Header { get; set; }

        public bool IsValidLanguage
        {
            get
            {
                return FieldDef != null && (FieldDef.Language != null
                    && CultureInfo.GetCultures(CultureTypes.AllCultures)
                    .Any(culture => culture.Name.Equals(FieldDef.Language)));
            }
        }
        /// <summary>
        /// An optional tooltip.
        /// </summary>
        public string Tip
        {
            get
            {
                return FieldDef != null && FieldDef.DisplayAttributes != null &&
                    !string.IsNullOrEmpty(FieldDef.DisplayAttributes.Tip)
                    ? FieldDef.DisplayAttributes.Tip
                    : null;
            }
        }
        /// <summary>
        /// Gets the label. If the FieldDef wasn't defined, the <see cref="FieldVm.Name"/> will be returned.
        /// </summary>
        public string Label
        {
            get
            {
                return FieldDef != null && FieldDef.DisplayAttributes != null &&
                    !string.IsNullOrEmpty(FieldDef.DisplayAttributes.Label)
                        ? FieldDef.DisplayAttributes.Label
                        : Name;
            }
        }
        /// <summary>
        /// Gets whether this field is mandatory.
        /// </summary>
        public bool IsMandatory
        {
            get { return FieldDef != null && FieldDef.Mandatory; }
        }
        /// <summary>
        /// Sets or gets the value of the field.
        /// </summary>
        public string Value
        {
            get
            {
                // Only scalar fields carry a value; every other field reads as null.
                if (!(SourceField is ScalarField))
                    return null;
                else
                    return (SourceField as ScalarField).Value;
            }
            set
            {
                var sf = SourceField as ScalarField;
                if (sf != null
                    && sf.Value != value)
                {
                    // An empty string is stored as null.
                    sf.Value = value == string.Empty
                                   ? null
                                   : value;

                    // A visible-if-changed field becomes visible on its first assignment and
                    // is never hidden again here.
                    if (!visible && SourceField.Annotation.Visibility == FieldVisibility.VisibleIfChanged)
                    {
                        visible = true;
                    }
                    FirePropertyChanged("Value");
                    FirePropertyChanged("IsValid");
                }
            }
        }

        /// <summary>
        /// Indicates whether the source field value is valid.
        /// </summary>
        public bool IsValid
        {
            // Passing null validates without collecting failure messages.
            get { return SourceField.IsValid(null); }
        }
        /// <summary>
        /// Holds the value of any validation errors from the source field.
        /// </summary>
        public Selroto.Vdf.Controls.Wpf.VdfValidation.ValidationFailureSink ValidationResult
        {
            get
            {
                // Each read creates a new sink and validates again.
                var sink = new Selroto.Vdf.Controls.Wpf.VdfValidation.ValidationFailureSink();
                SourceField.IsValid(sink);
                return sink;
            }
        }

        /// <summary>
        /// Indicates whether the source field value can be edited.
        /// </summary>
        public bool Editable
        {
            get
            {
                // A forced setting overrides the annotation in both directions.
                if (ForceEditable != null)
                    return ForceEditable.Value;
                return SourceField.Annotation.Editable;
            }
        }

        public virtual bool Visible
        {
            get
            {
                // Visible fields are always shown and Hidden fields never. Other fields are
                // shown only after a value has been assigned through Value.
                switch (SourceField.Annotation.Visibility)
                {
                    case FieldVisibility.Visible:
                        return true;
                    case FieldVisibility.Hidden:
                        return false;
                    default:
                        return visible;

                }
            }
        }

        public ObservableCollection<string> Warnings
        {
            get { return warnings; }
        }
        public bool HasWarnings
        {
            get { return warnings.Any(); }
        }

        public int Level { get; private set; }

        public bool HasSubfields
        {
            get { return SubFields.Any(); }
        }

        #region IDataError implementation

        public string Error
        {
            get { return IsValid ? string.Empty : "Not Valid"; }
        }

        #endregion

        internal FieldDef FieldDef
        {
            get { return fieldDef; }
        }
        /// <summary>
        /// Indicates whether property change notifications should be fired
        /// when refreshing a field view model.
        /// </summary>
        protected internal bool ShouldFirePropertyChanges { get; set; }
        /// <summary>
        /// Performs validation logic like field restrictions defined in the FieldDef.
        /// </summary>
        public virtual string this[string columnName]
        {
            get
            {
                // Only "Value" is validated. Failure messages are joined by newlines and the
                // trailing newline is trimmed, so "A" and "B" give "A", a newline, then "B". "Not
                // Valid" covers an invalid field that has no messages.
                if (columnName == "Value")
                {
                    if (IsValid)
                    {
                        return string.Empty;
                    }
                    if (ValidationResult.Failures.Count > 0)
                    {
                        return ValidationResult.Failures.Aggregate(string.Empty, (res, error) => res + error.ErrorMessage + Environment.NewLine).Trim();
                    }
                    return "Not Valid";
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Refreshes this view model with the contents of a specified field.
        /// </summary>
        public virtual void Refresh(Field field)
        {
            // The flag is set again only when a new value is copied. Subclasses read it after
            // calling this method.
            ShouldFirePropertyChanges = false;

            var f = field as ScalarField;
            // For a non-scalar field, nothing is refreshed, including Id and Origin.
            if (f == null)
                return;

            foreach (var subFieldVm in SubFields)
            {
                // Sub fields are matched by name. A sub view model with no match keeps its current
                // state.
                var subField = f.Fields.FirstOrDefault(x => x.Name.Equals(subFieldVm.Name));
                if(subField != null)
                    subFieldVm.Refresh(subField);
            }
            SourceField.Id = field.Id;
            SourceField.Origin = field.Origin;

            if (Value != f.Value)
            {
                // Going through the setter applies the empty-to-null rule and raises Value and
                // IsValid.
                Value = f.Value;
                ShouldFirePropertyChanges = true;
            }
        }

        private FieldVm GetFieldVm(string path)
        {
            // The path splits at the first slash only, so "A/B/C" gives "A" and the remainder
            // "B/C" for recursion. An unknown name yields null, and a longer path then throws.
            var parts = path.Split( new [] { '/' }, 2);
            var fieldName = parts[0];
            string rest = (parts.Length > 1) ? parts[1] : null;
            var fieldVm = SubFields.FirstOrDefault(f => f.Name.Equals(fieldName));
            return rest == null ? fieldVm : fieldVm.GetFieldVm(rest);
        }
        
    }
}
