namespace Selroto.Vdf.Controls.Wpf
{
    using System;

    /// <summary>
    /// Describes a 'title' box for a <see cref="FieldVm"/> of type <see cref="ContainerFieldVm"/>.
    /// </summary>
    public class HeaderVm
    {
        /// <summary>
        /// The field vm.
        /// </summary>
        private readonly FieldVm fieldVm;

        /// <summary>
        /// Initializes a new instance of the <see cref="HeaderVm"/> class.
        /// </summary>
        /// <param name="fieldVm">
        /// The field VM.
        /// </param>
        public HeaderVm(FieldVm fieldVm)
        {
            if (fieldVm == null)
            {
                throw new ArgumentNullException("fieldVm");
            }

            this.fieldVm = fieldVm;
        }

        /// <summary>
        /// Gets the label.
        /// </summary>
        public String Label
        {
            get
            {
                return this.fieldVm.Label;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is mandatory.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is mandatory; otherwise, <c>false</c>.
        /// </value>
        public bool IsMandatory
        {
            get
            {
                return this.fieldVm.IsMandatory;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is editable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is editable; otherwise, <c>false</c>.
        /// </value>
        public bool IsEditable
        {
            get
            {
                return this.fieldVm.Editable;
            }
        }

        /// <summary>
        /// Gets the level of this Field Vm.
        /// </summary>
        public int HeaderLevel
        {
            get
            {
                return this.fieldVm.Level;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has subfields.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has subfields; otherwise, <c>false</c>.
        /// </value>
        public bool HasSubfields
        {
            get
            {
                return this.fieldVm.HasSubfields;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has feed choice.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has a feed Uri choice; otherwise, <c>false</c>.
        /// </value>
        public bool HasFeedChoice
        {
            get
            {
                // True only when the field has a definition that names a feed Uri.
                return this.fieldVm.FieldDef != null && this.fieldVm.FieldDef.FeedUri != null;
            }
        }
    }
}
