using System;

namespace Selroto.Vdf
{
    /// <summary>
    /// Provide functions to create fields.
    /// </summary>
    public static class FieldFactory
    {
        /// <summary>
        /// Create a field from a field definition.
        /// </summary>
        /// <param name="fieldDef">Field Definition that this field is bounded to.</param>
        /// <returns>The created field instance.</returns>
        public static Field CreateField(Modeling.FieldDef fieldDef)
        {
            // Composition is decided only by the row model: a row model makes a list field, no row
            // model makes a scalar field.
            if (fieldDef == null) throw new ArgumentNullException("fieldDef", "A field definition must be supplied to create a field from it.");

            if (fieldDef.TypeDef.RowModel == null)
            {
                return new ScalarField(fieldDef);
            }

            return new ListField(fieldDef);
        }
    }
}
