/*
 * Wraps an Alternative for display and copies its Value, falling back to the field map's "variant"
 * entry when that Value is null. Display attributes are read live from the alternative.
 */
using System.Collections.Generic;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf.TemplateViewModels
{
    public class VariantSelection : IDisplayable
    {
        readonly Alternative alternative;
        List<string> hintPaths = new List<string>();

        public VariantSelection(Alternative alternative)
        {
            this.alternative = alternative;
            Value = alternative.Value;
            string fieldValue;
            // Only a null value triggers the fallback, so an empty string is kept. A missing
            // "variant" key leaves Value null.
            if (Value == null && alternative.FieldMap.TryGetValue("variant", out fieldValue))
            {
                Value = fieldValue;
            }
        }

        public string Name
        { get; set; }

        public string Value
        { get; set; }

        public List<string> HintPaths { get { return hintPaths; } }

        public DisplayAttributes DisplayAttributes { get { return alternative.DisplayAttributes; } }
    }
}
