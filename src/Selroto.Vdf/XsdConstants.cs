namespace Selroto.Vdf
{
    /// <summary>
    /// A selection of constants for some commonly used XSD/XML types.
    /// </summary>
    public static class XsdConstants
    {
        /// <summary>
        /// An un-limited character string.
        /// </summary>
        public const string XsdStringType = "string";

        /// <summary>
        /// A string that contains no line feeds, carriage returns, or tabs.
        /// </summary>
        public const string XsdNormalizedStringType = "normalizedString";

        /// <summary>
        /// Decimal number. XSD Decimal is arbitrary precision
        /// </summary>
        public const string XsdDecimalType = "decimal";

        /// <summary>
        /// Integer number.
        /// </summary>
        public const string XsdIntegerType = "integer";

        /// <summary>
        /// Boolean (true or false).
        /// </summary>
        public const string XsdBooleanType = "boolean";

        /// <summary>
        /// ISO 8601 compatible defintion of the combination of a absolute date and time.
        /// </summary>
        public const string XsdDatetimeType = "dateTime";

        /// <summary>
        /// ISO 8601 compatible defintion of a absolute date.
        /// </summary>
        public const string XsdDateType = "date";

        /// <summary>
        /// Selroto-specific type for storing time information relative to the current time. 
        /// </summary>
        public const string XsdRelativeDatetimeType = "relativedatetime";

        /// <summary>
        /// Selroto-specific type for storing mathematical expressions. A mathematical expression can contain variable 
        /// references in the form of property names. These are evaluated once the template is rendered.
        /// </summary>
        public const string XsdNumericExpressionType = "numericexpression";
    }
}
