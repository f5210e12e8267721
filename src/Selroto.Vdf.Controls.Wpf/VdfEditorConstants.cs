namespace Selroto.Vdf.Controls.Wpf
{
    /// <summary>
    /// Contains common constant values used in rendering the payload.
    /// </summary>
    internal static class VdfEditorConstants
    {
        /// <summary>
        /// Widths and indentions are in WPF device-independent units, used when laying out field
        /// markers and nested sub-fields.
        /// </summary>
        public const double StarIconWidth = 6;
        public const double FieldControlMinWidth = 60;
        public const double SubFieldsLeftIndention = 15;

        /// <summary>
        /// The number of options that are considered "few". Relevant when deciding whether
        /// an enumeration field should be displayed as a <see cref="RadioButton"/> or a
        /// <see cref="ComboBox"/>.
        /// Used in <see cref="EnumEditorProvider.Match"/>
        /// </summary>
        public const int FewItemsThreshold = 3;
    }
}
