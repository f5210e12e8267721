namespace Selroto.Vdf.Controls.Wpf
{
    using System.Linq;

    using Selroto.Vdf.Modeling;

    /// <summary>
    /// EmptyFieldVm is the view model of an <see cref="EmptyField"/>.
    /// </summary>
    public class EmptyFieldVm : FieldVm
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EmptyFieldVm"/> class.
        /// </summary>
        /// <param name="context">
        /// context gives access to all settings related to the graphical data manipulation
        /// including the <see cref="Field"/> this EmptyFieldVm will represent.
        /// </param>
        public EmptyFieldVm(FieldVmContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Gets a value indicating whether this instance is an empty representation of a field 
        /// with children or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has subfields; otherwise, <c>false</c>.
        /// </value>
        public override bool Visible
        {
            get
            {
                // An empty container is shown only when at least one subfield is visible, and base
                // visibility also holds.
                return this.SubFields.Any(vm => vm.Visible) &&
                    base.Visible;
            }
        }

        /// <summary>
        /// Returns true if the FieldDef of the Field has a type without a media type.
        /// </summary>
        /// <param name="field">A Field of a VDF tree.<param>
        /// <returns>true or false.</returns>
        public static bool Check(Field field)
        {
            // Matches any defined field whose type has no media type, so this check is broad and
            // should be tried after narrower ones.
            return field.Definition != null && field.Definition.TypeDef.MediaType == null;
        }
    }
}
