/*
 * View model for one condition row of a filter editor, wrapping a FieldExpression and the
 * FieldDefinition chosen for it. Setting Property rebuilds the offered comparison types and, for
 * "alternatives" definitions, the list of Alternative items. Type, Value, Negated and
 * CaseSensitive write straight through to the expression and refresh IsValid. In multi-selection
 * mode, each toggled alternative updates the private Values map. That map is turned into an OR
 * FilterCondition tagged with the property name and placed in the owning GenericFilterViewModel's
 * PlaylistFilter, and ValuesString shows the checked keys.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Selroto.Collections;
using Selroto.Mse.Playlist.Filters;
using System;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Controls.Wpf.Playlist.Filter.ViewModel
{
    public class FieldViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// One selectable key of an alternatives definition; in multi-selection mode the owner
        /// subscribes to its PropertyChanged to rebuild the condition.
        /// </summary>
        public class Alternative : NotifyPropertyChangedBase
        {
            private FieldViewModel vm;
            private bool isChecked;
            public Alternative(FieldViewModel vm) {
                this.vm = vm;
            }

            public string Key { get; internal set; }

            public bool Value {
                get {
                    return isChecked;
                }
                set {
                    Set(ref isChecked, value, "Value");
                }
            }
            /// <summary>
            /// Every alternative renders as the owner's ValuesString rather than its own Key, so
            /// any item shown as text displays the joined list of all checked keys.
            /// </summary>
            public override string ToString()
            {
                return vm.ValuesString;
            }
        }

        private FieldExpression field;
        private FieldDefinition definition;
        private string valuesString;

        public FieldViewModel(GenericFilterViewModel filter, FieldExpression field) {
            Filter = filter;
            this.field = field;
            Values = new Dictionary<string, bool>();
            AvailableTypes = new ObservableCollection<ComparisonType>();
            AvailableAlternatives = new ObservableCollection<Alternative>();
            // Assigning through the Property setter means a matched definition immediately fills
            // AvailableTypes and the alternatives.
            Property = filter.FieldDefinitions.Where(fd => fd.Name == field.Property).FirstOrDefault();
        }

        public FieldDefinition Property
        {
            get { return definition; }
            set
            {
                // Read before Set replaces the definition, because AllowsMultiSelection looks at
                // the current definition.
                bool oldAllowsMultiSelection = AllowsMultiSelection;
                if (Set(ref definition, value, "Property")) {
                    // Field.Property still holds the old name at this point, so leaving a
                    // multi-selection property removes the condition tagged with the old name.
                    if (value.Name != Field.Property && oldAllowsMultiSelection) {
                        // The alternatives have changed. Remove the condition.
                        Filter.RemoveCondition(Field.Property, Filter.PlaylistFilter);
                    }
                    definition = value;
                    Field.Property = value.Name;
                    ResetAvailableTypes();
                    FirePropertyChanged("IsValid");
                    FirePropertyChanged("AllowsMultiSelection");
                }
            }
        }

        public ObservableCollection<ComparisonType> AvailableTypes { get; private set; }

        public ObservableCollection<Alternative> AvailableAlternatives { get; private set; }

        public bool AllowsMultiSelection
        {
            get {
                // Only the first alternatives group decides; later groups are not consulted, and a
                // definition with no groups never allows multi-selection.
                return null != definition &&
                    0 < definition.Alternatives.Count &&
                    definition.Alternatives[0].AllowsMultiSelection;
            }
        }

        public GenericFilterViewModel Filter { get; private set; }

        public string ValuesString
        {
            get { return valuesString; }
            set { Set(ref valuesString, value, "ValuesString"); }
        }

        public ComparisonType Type
        {
            get { return Field.Type; }
            set
            {
                Field.Type = value;
                FirePropertyChanged("Type");
                FirePropertyChanged("IsValid");
            }
        }

        public string Value
        {
            get { return Field.Value ?? string.Empty; }
            set
            {
                Field.Value = value;
                FirePropertyChanged("Value");
                FirePropertyChanged("IsValid");
            }
        }

        public bool Negated
        {
            get { return Field.Negated; }
            set
            {
                Field.Negated = value;
                FirePropertyChanged("Negated");
                FirePropertyChanged("IsValid");
            }
        }

        public bool CaseSensitive
        {
            get { return Field.CaseSensitive; }
            set
            {
                Field.CaseSensitive = value;
                FirePropertyChanged("CaseSensitive");
                FirePropertyChanged("IsValid");
            }
        }

        public bool IsValid
        {
            get
            {
                // A row needs both a property and a comparison type; after that, any checked
                // alternative makes it valid regardless of Value.
                if (string.IsNullOrEmpty(Field.Property) || string.IsNullOrEmpty(Field.TypeString)) {
                    return false;
                }
                if (Values.Any(val => val.Value)) {
                    return true;
                }
                // Equals accepts an empty string (only null fails), while other comparisons need
                // non-empty text, e.g. Value "" is valid for Equals but not for Contains-style
                // types.
                if (Field.Type == ComparisonType.Equals) {
                    return null != Field.Value;
                }
                return !string.IsNullOrEmpty(Field.Value);
            }
        }

        internal FieldExpression Field
        {
            get {
                if (null == field) {
                    field = new FieldExpression();
                }
                return field;
            }
        }

        /// <summary>
        /// Maps alternative key to checked state; unchecked keys stay in the map with false.
        /// </summary>
        private IDictionary<string, bool> Values { get; set; }

        /// <summary>
        /// Rebuilds the whole OR condition from Values and tags it with the property name so it can
        /// be found again. If no existing condition was replaced, it is appended to the first
        /// top-level condition, which is created with the filter's ConditionType when the list is
        /// empty.
        /// </summary>
        internal void UpdateInValues(string key, bool value)
        {
            Values[key] = value;
            var condition = FilterCondition.BuildCondition(ConditionType.Or, field.Property, Values);
            condition.ConditionTag = field.Property;
            if (!Filter.ReplaceCondition(condition, Filter.PlaylistFilter.Conditions)) {
                if (0 == Filter.PlaylistFilter.Conditions.Count) {
                    Filter.PlaylistFilter.Conditions.Add(new FilterCondition(Filter.ConditionType));
                }
                Filter.PlaylistFilter.Conditions[0].Filters.Add(condition);
            }
        }

        /// <summary>
        /// Clears types, alternatives and checked values, then refills them according to the
        /// definition type string; unknown types are only logged and leave the lists empty.
        /// </summary>
        private void ResetAvailableTypes()
        {
            AvailableTypes.Clear();
            AvailableAlternatives.Clear();
            Values.Clear();

            switch (definition.Type)
            {
                // "text" offers every comparison type except those whose names start with
                // GreaterThan or LessThan; "alphanumeric" offers all of them.
                case "text":
                    foreach (ComparisonType t in Enum.GetValues(typeof(ComparisonType))) {
                        if (!t.ToString().StartsWith("GreaterThan") && !t.ToString().StartsWith("LessThan")) {
                            AvailableTypes.Add(t);
                        }
                    }
                    break;
                case "alphanumeric":
                    foreach (ComparisonType t in Enum.GetValues(typeof(ComparisonType))) {
                        AvailableTypes.Add(t);
                    }
                    break;
                case "alternatives":
                    // Multi-selection offers only In and clears Value. Checked states are restored
                    // from the existing condition by LoadValues, and one Alternative is made per
                    // key across all groups. The handler is attached after the initializer sets
                    // Value, so restoring states does not rewrite the condition.
                    if (AllowsMultiSelection) {
                        AvailableTypes.Add(ComparisonType.In);
                        Field.Value = string.Empty;
                        LoadValues();
                        foreach (var fa in definition.Alternatives) {
                            foreach (var alt in fa.Alternatives.Keys) {
                                bool val = false;
                                Values.TryGetValue(alt, out val);
                                var alternative = new Alternative(this) {
                                    Key = alt,
                                    Value = val
                                };
                                alternative.PropertyChanged += Alternative_PropertyChanged;
                                AvailableAlternatives.Add(alternative);
                            }
                        }
                    } else {
                        // Single selection offers only Equals, and these alternatives get no
                        // change handler. If the current Value is not one of the keys, it falls
                        // back to the first key, e.g. keys "A","B" with Value "C" gives Value "A".
                        AvailableTypes.Add(ComparisonType.Equals);
                        {
                            bool setToDefault = true;
                            foreach (var fa in definition.Alternatives) {
                                foreach (var alt in fa.Alternatives.Keys)
                                {
                                    if (Value == alt)
                                    {
                                        setToDefault = false;
                                    }
                                    var alternative = new Alternative(this) { Key = alt };
                                    AvailableAlternatives.Add(alternative);
                                }
                            }
                            if (AvailableAlternatives.Count > 0 && setToDefault)
                            {
                                Value = AvailableAlternatives[0].Key;
                            }
                        }
                    }
                    break;
                default:
                    AppLog.Error(string.Format("FieldViewModel.ResetAvailableTypes(): Unknown definition type: {0}", definition.Type));
                    break;
            }
            // A single offered type is assigned, which also writes Field.Type; otherwise only a
            // notification is raised so a bound selector re-reads the current type.
            if (1 == AvailableTypes.Count) {
                Type = AvailableTypes[0];
            } else {
                FirePropertyChanged("Type");
            }
        }

        /// <summary>
        /// Rebuilds Values from the condition already stored for this property, marking each
        /// FieldExpression child's value as checked; children of other kinds are skipped.
        /// </summary>
        private void LoadValues()
        {
            Values.Clear();
            string propertyName = Property.Name;
            if (string.IsNullOrEmpty(propertyName)) {
                return;
            }
            var existing = Filter.FindCondition(propertyName, Filter.PlaylistFilter);
            if (null != existing) {
                foreach (var fe in existing.Filters) {
                    if (fe is FieldExpression) {
                        var fieldExpression = fe as FieldExpression;
                        Values[fieldExpression.Value] = true;
                    }
                }
            }
            UpdateValuesString();
        }

        private void Alternative_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var alternative = sender as Alternative;
            if (null == alternative) {
                return;
            }
            UpdateInValues(alternative.Key, alternative.Value);
            UpdateValuesString();
        }

        /// <summary>
        /// Collects the checked keys in the dictionary's enumeration order and joins them with
        /// CommaText.
        /// </summary>
        private void UpdateValuesString()
        {
            var tmp = new List<string>();
            foreach (var val in Values) {
                if (val.Value) {
                    tmp.Add(val.Key);
                }
            }
            ValuesString = tmp.CommaText();
        }
    }
}
