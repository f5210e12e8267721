/*
 * Builds a read-only map from scalar fields to string values, taken from a field definition's
 * defaults or from an alternative, and later writes those values into the fields.
 * CreateFromValueAndMap puts the given value on the field itself and resolves each sub-field key
 * against that field. Keys that cannot be resolved, that are not scalar, or that repeat a field
 * are skipped, and each of these sets the conflict flag. Apply sets Value on every mapped field,
 * while ApplyAsDefaults only changes default values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selroto.Vdf.Modeling
{
    internal class CompoundValueUpdate
    {
        private static readonly IDictionary<string, string> EmptyStringMap = new ReadOnlyDictionary<string, string>(new Dictionary<string, string>());
        private static readonly IDictionary<ScalarField, string> EmptyMap = new ReadOnlyDictionary<ScalarField, string>(new Dictionary<ScalarField, string>());
        /// <summary>
        /// Shared results for the two empty outcomes of CreateFromFirstAlternative. The first is
        /// when no alternative is reached. The second is a choice with no alternatives, which
        /// counts as a conflict.
        /// </summary>
        private static readonly CompoundValueUpdate Empty = new CompoundValueUpdate(EmptyMap, false);
        private static readonly CompoundValueUpdate EmptyWithConflict = new CompoundValueUpdate(EmptyMap, true);

        private readonly IDictionary<ScalarField, string> map;
        private readonly bool createdFromConflictingDefinition;

        private CompoundValueUpdate(IDictionary<ScalarField, string> map, bool createdFromConflictingDefinition)
        {
            this.map = map;
            this.createdFromConflictingDefinition = createdFromConflictingDefinition;
        }

        public IDictionary<ScalarField, string> Map { get { return map; } }

        public bool CreatedFromConflictingDefinition { get { return createdFromConflictingDefinition; } }

        public bool IsEmpty { get { return Map.Count == 0; } }

        public static CompoundValueUpdate CreateFromDefaults(ScalarField field, FieldDef definition)
        {
            if (field == null) { throw new ArgumentNullException("field"); }
            if (definition == null) { throw new ArgumentNullException("definition"); }
            // When SubFieldDefaultValueMap is null, the empty map yields an update holding only
            // the default value, or nothing at all if that value is null too.
            return CreateFromValueAndMap(field, definition.DefaultValue, definition.SubFieldDefaultValueMap ?? EmptyStringMap);
        }

        public static CompoundValueUpdate CreateFromAlternative(ScalarField field, Alternative alternative)
        {
            if (field == null) { throw new ArgumentNullException("field"); }
            if (alternative == null) { throw new ArgumentNullException("alternative"); }
            return CreateFromValueAndMap(field, alternative.Value, alternative.FieldMap);
        }

        public static CompoundValueUpdate CreateFromFirstAlternative(ScalarField field, ChoiceBase choice)
        {
            if (field == null) { throw new ArgumentNullException("field"); }
            if (choice == null) { throw new ArgumentNullException("choice"); }

            Alternative alternative = null;
            // Follows the first alternative's SubChoice down until it reaches an alternative
            // without a sub-choice. For example, if A's first alternative has sub-choice B, and
            // B's first alternative has Value "x" and no sub-choice, the update is built from B's
            // alternative.
            while (choice != null && choice.Alternatives != null)
            {
                // An empty alternatives list at any depth ends the walk with an empty, conflicting
                // update.
                if (choice.Alternatives.Count == 0) { return EmptyWithConflict; }
                alternative = choice.Alternatives[0];
                choice = alternative.SubChoice;
            }
            // Still null only when the starting choice has null Alternatives, as a Choice built
            // from a collection source does.
            if (alternative == null)
            {
                // A null choice has occurred.
                return Empty;
            }
            return CreateFromAlternative(field, alternative);
        }

        public void Apply()
        {
            foreach (var pair in Map)
            {
                pair.Key.Value = pair.Value;
            }
        }

        /// <summary>
        /// Apply the update as defaults, i.e. only if all values in the update map are unspecified.
        /// </summary>
        internal void ApplyAsDefaults()
        {
            // If any mapped field already has a specified value, no default is changed.
            if (Map.Any(p => p.Key.ValueSpecified))
            {
                return;
            }
            foreach (var pair in Map)
            {
                pair.Key.ChangeDefaultValue(pair.Value);
            }
        }

        private static CompoundValueUpdate CreateFromValueAndMap(ScalarField field, string value, IEnumerable<KeyValuePair<string, string>> sourceMap)
        {
            var map = new Dictionary<ScalarField, string>();
            var conflict = false;
            // A null value adds no entry for the field itself, and only sub-field pairs apply.
            if (value != null)
            {
                map.Add(field, value);
            }
            foreach (var pair in sourceMap)
            {
                // Pairs with null values are skipped without raising a conflict.
                if (pair.Value == null) { continue; }
                ScalarField sf;
                try
                {
                    sf = field.Resolve(pair.Key) as ScalarField;
                }
                catch
                {
                    // Resolving the sub-field failed, i.e. ignore this sub-field and flag a conflict
                    conflict = true;
                    continue;
                }
                if (sf == null) { conflict = true; continue; }
                // The field's own value is added first, so a key resolving to that field, or to an
                // already-mapped sub-field, keeps the earlier value and flags a conflict.
                if (map.ContainsKey(sf)) { conflict = true; continue; }
                map.Add(sf, pair.Value);
            }
            return new CompoundValueUpdate(new ReadOnlyDictionary<ScalarField, string>(map), conflict);
        }
    }
}
