using System.Collections.Generic;
using System.Linq;
using Selroto.Collections;

namespace Selroto.Vdf.Controls.Wpf.Choice
{
    /// <summary>
    /// View model of the choice of a field: its alternatives and the one that the field's value
    /// selects.
    /// </summary>
    public class ChoiceVm : NotifyPropertyChangedBase
    {
        private readonly List<AlternativeVmBase> choices;

        /// <summary>
        /// The alternatives are built once, from the choice of the field's type. A choice that
        /// takes its items from a feed has no alternatives, and Choices is then empty.
        /// </summary>
        public ChoiceVm(FieldVm parentField)
        {
            ParentField = parentField;
            var alternatives = parentField.FieldDef.TypeDef.Choice.Alternatives;
            choices = alternatives == null
                ? new List<AlternativeVmBase>()
                : alternatives.Select(a => AlternativeFactory.CreateAlternativeVm(a, parentField)).ToList();
        }

        /// <summary>
        /// The field view model this choice belongs to.
        /// </summary>
        public FieldVm ParentField { get; private set; }

        /// <summary>
        /// The top level alternatives, in the order of the model.
        /// </summary>
        public IEnumerable<AlternativeVmBase> Choices
        {
            get { return choices; }
        }

        /// <summary>
        /// The first selected leaf alternative, searched depth first through the sub-choices; null
        /// when the field's value matches none.
        /// </summary>
        public AlternativeVmBase SelectedAlternativeVm
        {
            get { return FindSelected(choices); }
        }

        /// <summary>
        /// Tells bindings that the selection may have changed.
        /// </summary>
        public void PropagateChanges()
        {
            FirePropertyChanged("SelectedAlternativeVm");
        }

        private static AlternativeVmBase FindSelected(IEnumerable<AlternativeVmBase> alternatives)
        {
            foreach (var alternative in alternatives)
            {
                var subChoice = alternative as SubChoiceAlternativeVm;
                var selected = subChoice != null ? FindSelected(subChoice.SubChoices) : (alternative.IsSelected ? alternative : null);
                if (selected != null)
                    return selected;
            }
            return null;
        }
    }
}
