namespace Selroto.Vdf
{
    /// <summary>
    /// Presentation hints of a field: tip, visibility and whether it may be edited. A value set
    /// explicitly wins over the default that the field definition gives.
    /// </summary>
    public class FieldAnnotation
    {
        private string tip;
        private string defaultTip;
        private FieldVisibility? visibility;
        private FieldVisibility defaultVisibility = FieldVisibility.Visible;
        private bool? editable;
        private bool defaultEditable = true;

        /// <summary>
        /// A longer help text for the field, or null.
        /// </summary>
        public string Tip
        {
            get { return tip ?? defaultTip; }
            set { tip = value; }
        }

        /// <summary>
        /// How the field is shown.
        /// </summary>
        public FieldVisibility Visibility
        {
            get { return visibility ?? defaultVisibility; }
            set { visibility = value; }
        }

        /// <summary>
        /// Whether the user may change the field's value.
        /// </summary>
        public bool Editable
        {
            get { return editable ?? defaultEditable; }
            set { editable = value; }
        }

        /// <summary>
        /// True when any of the hints was set explicitly rather than taken from a default.
        /// </summary>
        internal bool IsSpecified
        {
            get { return tip != null || visibility.HasValue || editable.HasValue; }
        }

        internal bool TipSpecified { get { return tip != null; } }

        internal bool VisibilitySpecified { get { return visibility.HasValue; } }

        internal bool EditableSpecified { get { return editable.HasValue; } }

        internal void ChangeDefaultTip(string newTip)
        {
            defaultTip = newTip;
        }

        internal void ChangeDefaultEditable(bool newEditable)
        {
            defaultEditable = newEditable;
        }

        internal void ChangeDefaultVisibility(FieldVisibility newVisibility)
        {
            defaultVisibility = newVisibility;
        }
    }
}
