using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Extensions
{
    /// <summary>
    /// Provides extension methods for Model
    /// </summary>
    public static class ModelExtensions
    {


        #region Merge

        /// <summary>
        /// Merge this Model with another Model based on some simple heuristics.
        /// </summary>
        /// <param name="self">The model that should be merged into.</param>
        /// <param name="other">The model to be merged.</param>
        /// <returns>The result of merging "other" into "model".</returns>
        /// Works like this:
        /// Get a collection of fields defined in both models. 
        /// Initialize the merged model with a combination of the fields in the two models, such that:
        ///    If a field is defined in both models, the field definition of the "this" model wins,
        ///    with its sub field definitions merged the same way
        ///    If a field is defined in just one of the models, the field is just added to the merged model 
        /// NOTE: Field conflicts may break the merging because of incompatible sub model definitions. 
        ///       This is not considered in the current implementation (this holds for other weakneseses as well so bear them in mind!)
        public static Model MergedWith(this Model self, Model other)
        {


            // Both models are required; a null on either side ends the merge before any field
            // definitions are read.
            if (self == null)
            {
                throw new ArgumentNullException("self");
            }

            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Do a bit of magic for all same named fields...
            var fields = MergeFieldDefinitionsRecursively(self.FieldDefinitions, other.FieldDefinitions);

            // And aggregate into a model from the resulting set of field definitions
            return self.Redefine(fields);
        }


        /// <summary>
        /// Merge the two sets of field definitions. The first definition wins, the seconds fieldDef is used if the first is not present. 
        /// Sub field definitions of same named fields are merged recursively.
        /// </summary>
        /// <param name="fieldDefs">The first collection of field definitions.</param>
        /// <param name="otherDefs">The second collection of field definitions.</param>
        /// <returns>Returns an aggregated collection of field definitions.</returns>
        private static IEnumerable<FieldDef> MergeFieldDefinitionsRecursively(ReadOnlyCollection<FieldDef> fieldDefs, ReadOnlyCollection<FieldDef> otherDefs)
        {
            // Find same named fields in "this" and the "other" fields definitions
            var fieldsInBoth = from a in fieldDefs join b in otherDefs on a.Name equals b.Name select new Tuple<FieldDef, FieldDef>(a, b);

            // Clone the fields definition into a list that possible can be changed while iterating fieldInBoth
            var result = new List<FieldDef>(fieldDefs);

            // Each pair from the join holds this model's field first and the other model's
            // same-named field second, so the first model's definition is the one kept.
            foreach (var fieldInBoth in fieldsInBoth)
            {
                var field = fieldInBoth.Item1;
                var otherField = fieldInBoth.Item2;
                
                // Sub field definitions of a shared field are merged by the same rule, so at every
                // depth the first model wins and fields only the other side has are added.
                var subModel = MergeFieldDefinitionsRecursively(field.SubFieldDefs, otherField.SubFieldDefs);

                // The kept field gets its own default value but the merged sub fields; nothing
                // from the other field except its sub definitions survives.
                var correctedField = new FieldDef(field, field.DefaultValue, subModel);
                // Take the field from this and replace its sub field definitions with the merged ones
                var index = result.IndexOf(field);
                // Replacing at the same index keeps the first model's field order in the result.
                // IndexOf matches the original instance, which is still in the list because each
                // name is replaced once.
                result.RemoveAt(index);
                result.Insert(index, correctedField);
            }

            // Unite the result fields with the other fields - fields with the same name is unique and only the first is taken
            // NOTE: It should be noted that comparing the types here may cause incompatible types (possible corrupting the merge)
            return result.Union(otherDefs, new FieldNameComparer());
        }
        /// <summary>
        /// Union with this comparer keeps the first occurrence of each name, so every result entry
        /// precedes same-named entries from the other list. Two nulls count as equal; a null never
        /// equals a field.
        /// </summary>
        private class FieldNameComparer : IEqualityComparer<FieldDef>
        {
            public Boolean Equals(FieldDef x, FieldDef y)
            {
                if (x != null && y != null)
                    return x.Name == y.Name;
                
                return (x == null && y == null);
            }

            public int GetHashCode(FieldDef obj)
            {
                if (obj == null)
                    return default(int);

                return obj.Name.GetHashCode();
            }
        }
        

        /// <summary>
        /// A field without a row model is compared on media type and XSD type only; a field with
        /// one is compatible only with another field that has a compatible row model.
        /// </summary>
        private static bool TypesAreCompatible(TypeDef t1, TypeDef t2)
        {
            // is MonoValueField?
            if (t1.RowModel == null)
            {
                return t2.RowModel == null && t1.MediaType == t2.MediaType && t1.XsdType == t2.XsdType;
            }
            
            return t2.RowModel != null && RowModelsAreCompatible(t1.RowModel, t2.RowModel);
        }

        private static bool RowModelsAreCompatible(Model m1, Model m2)
        {
            // Equal counts plus a same-named compatible match for every field means both sides
            // list the same names, assuming names within one model are unique.
            if (m1.FieldDefinitions.Count != m2.FieldDefinitions.Count)
            {
                return false;
            }

            return m1.FieldDefinitions.All(fieldDef1 =>
            {
                var fieldDef2 = m2.FieldDefinitions.FirstOrDefault(f => f.Name == fieldDef1.Name);
                return fieldDef2 != null && TypesAreCompatible(fieldDef1.TypeDef, fieldDef2.TypeDef);
            });
        }

        #endregion

        
    }
}
