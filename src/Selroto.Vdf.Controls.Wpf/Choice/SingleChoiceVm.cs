using System;

namespace Selroto.Vdf.Controls.Wpf.Choice
{
    /// <summary>
    /// View model for choice type
    /// </summary>
    public class SingleChoiceVm : FieldVm
    {
        public SingleChoiceVm(FieldVmContext context)
            : base(context)
        {            
        }

        /// <inheritdoc />
        public override string this[string columnName]
        {
            get
            {
                // Validation errors for both the "Value" and "Choice" columns come from the base
                // "Value" check, so a binding on either path shows the same error.
                if (columnName == "Value" || columnName == "Choice")
                    return base["Value"];
                return string.Empty;
            }
        }

        /// <summary>
        /// Static Check
        /// </summary>
        public static bool Check(Field field)
        {
            // Every level of the chain must be non-null before Refresh does anything; a field with
            // no alternatives is left untouched.
            return field.Definition != null 
                && field.Definition.TypeDef.Choice != null 
                && field.Definition.TypeDef.Choice.Alternatives != null;
        }

        /// <summary>
        /// Fire change event for <see cref="SelectedAlternativeVmChanged"/>
        /// </summary>
        public void FireSelectedAlternativeVmChanged(AlternativeVmBase newAlternativeVm)
        {
            // The event is always raised with a null old value, so handlers can only rely on
            // NewValue.
            if (SelectedAlternativeVmChanged != null)
                SelectedAlternativeVmChanged(this, new PropertyValueChangedEventArgs<AlternativeVmBase>(null, newAlternativeVm));
            PropagateChanges();
        }

        /// <summary>
        /// Method to fire the property changed event in this class
        /// </summary> 
        public void PropagateChanges()
        {
            FirePropertyChanged("Choice");
        }

        /// <inheritdoc />
        public override void Refresh(Field field)
        {
            if (Check(field))
            {

                // The previous selection is read before the base refresh replaces it, so it can
                // still be notified if the new selection is null.
                var oldVal = Choice.SelectedAlternativeVm;
                base.Refresh(field);

                // Notifications go out only for scalar fields and only while property changes are
                // enabled.
                if (field is ScalarField && ShouldFirePropertyChanges)
                {
                    var newVal = Choice.SelectedAlternativeVm;
                    if (SelectedAlternativeVmChanged != null)
                        SelectedAlternativeVmChanged(this, new PropertyValueChangedEventArgs<AlternativeVmBase>(null, newVal));

                    // Whichever alternative is current is notified; if the selection was cleared,
                    // the old one is notified so it can drop its selected state. Without an
                    // earlier selection there is none to notify.
                    if (newVal != null)
                        newVal.PropagateChanges();
                    else if (oldVal != null)
                        oldVal.PropagateChanges();

                    Choice.PropagateChanges();

                    PropagateChanges();
                }

            }
        }

        /// <summary>
        /// Event is triggered whenever the selected alternativevm is changed
        /// </summary>
        public event EventHandler<PropertyValueChangedEventArgs<AlternativeVmBase>> SelectedAlternativeVmChanged;
    }
}
