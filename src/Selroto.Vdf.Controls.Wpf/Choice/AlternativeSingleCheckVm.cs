/*
 * A view-model for one alternative of a single-value choice field, giving its display label and
 * whether it is the parent field's current value. Selecting it writes its value into the parent
 * field and, when the parent is a SingleChoiceVm, tells that parent. DeselectValue only raises
 * change notifications so that bindings re-read the state.
 */
using System.Diagnostics;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf.Choice
{
    [DebuggerDisplay("{this} <{Value}>")]
    public class AlternativeSingleCheckVm : AlternativeVmBase
    {
        public AlternativeSingleCheckVm(Alternative alternative, FieldVm parentField)
            : base(alternative, parentField) { }

        public override string Label
        {
            get
            {
                // A null Value falls back to ToString, and a non-null display label overrides
                // both.
                var label = Alternative.Value ?? Alternative.ToString();
                return Alternative.DisplayAttributes != null ? 
                    (Alternative.DisplayAttributes.Label ?? label) : label;
            }
        }

        public override bool IsSelected
        {
            // Selection is not stored here but derived from the parent's value, so at most one
            // alternative with that value reads as selected.
            get => ParentField.Value != null && ParentField.Value.Equals(Alternative.Value);
            set
            {
                // Setting false leaves the parent value unchanged and only raises the
                // notification.
                if (value)
                {
                    ParentField.Value = Value;
                    if (ParentField is SingleChoiceVm)
                        ((SingleChoiceVm)ParentField).FireSelectedAlternativeVmChanged(this);
                }
                FirePropertyChanged("IsSelected");
            }
        }

        public string Value => Alternative.Value;
        
        public void DeselectValue()
        {
            FirePropertyChanged("IsSelected");
            FirePropertyChanged("ParentValue");
            if (ParentField is SingleChoiceVm)
                ((SingleChoiceVm) ParentField).FireSelectedAlternativeVmChanged(this);
        }
    }
}
