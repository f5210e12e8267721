/*
 * Chooses a display header for a field definition: its display label when one is set and
 * non-empty, otherwise its Name.
 */
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf.Extensions
{
    public static class FieldDefExtensions
    {
        #region Methods

        public static string GetHeader(this FieldDef fieldDef)
        {
            if (fieldDef.DisplayAttributes != null && !string.IsNullOrEmpty(fieldDef.DisplayAttributes.Label))
            {
                return fieldDef.DisplayAttributes.Label;
            }

            return fieldDef.Name;
        }

        #endregion
    }
}
