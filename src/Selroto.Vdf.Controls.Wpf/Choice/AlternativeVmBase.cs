using Selroto.Collections;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf.Choice
{
    /// <summary>
    /// Base of the view models of the alternatives of a choice; each wraps one
    /// <see cref="Modeling.Alternative"/> of the field it belongs to.
    /// </summary>
    public abstract class AlternativeVmBase : NotifyPropertyChangedBase
    {
        protected AlternativeVmBase(Alternative alternative, FieldVm parentField)
        {
            Alternative = alternative;
            ParentField = parentField;
        }

        /// <summary>
        /// The alternative of the model that this view model shows.
        /// </summary>
        public Alternative Alternative { get; private set; }

        /// <summary>
        /// The field view model whose value this alternative sets.
        /// </summary>
        public FieldVm ParentField { get; private set; }

        /// <summary>
        /// The text shown for this alternative.
        /// </summary>
        public abstract string Label { get; }

        /// <summary>
        /// Whether the parent field's value is this alternative's value. Only a leaf alternative
        /// can be selected; one holding a sub-choice never is.
        /// </summary>
        public virtual bool IsSelected
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Tells bindings that the selection may have changed.
        /// </summary>
        public void PropagateChanges()
        {
            FirePropertyChanged("IsSelected");
            FirePropertyChanged("Label");
        }

        public override string ToString()
        {
            return Label;
        }
    }
}
