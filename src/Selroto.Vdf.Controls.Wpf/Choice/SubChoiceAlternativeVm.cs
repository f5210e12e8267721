/*
 * Wraps an alternative that opens a nested choice: it exposes its own label, the nested choice's
 * label, and view models for the nested alternatives. SubChoices is a deferred LINQ query, so each
 * enumeration calls AlternativeFactory.CreateAlternativeVm again and yields new view model
 * instances. Both labels are null when the matching DisplayAttributes is null.
 */
using System.Collections.Generic;
using System.Linq;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf.Choice
{
    public class SubChoiceAlternativeVm : AlternativeVmBase
    {
        public SubChoiceAlternativeVm(Alternative alternative, FieldVm parentField) : base(alternative, parentField)
        {
            SubChoices =
                from a in alternative.SubChoice.Alternatives select AlternativeFactory.CreateAlternativeVm(a, parentField);
        }

        public override string Label
        {
            get
            {
                return Alternative.DisplayAttributes == null ?
                    null : Alternative.DisplayAttributes.Label;
            }
        }

        public string SubChoiceLabel
        {
            get
            {
                return Alternative.SubChoice.DisplayAttributes == null ?
                    null : Alternative.SubChoice.DisplayAttributes.Label;
            }
        }

        public IEnumerable<AlternativeVmBase> SubChoices { get; private set; }
    }
}
