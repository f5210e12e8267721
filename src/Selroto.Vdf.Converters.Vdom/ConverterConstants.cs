using System;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Selroto.Vdf.Serializing;

namespace Selroto.Vdf.Converters.Vdom
{
    /// <summary>
    /// Constants related to converter.
    /// </summary>
    public static class ConverterConstants
    {
        /// <summary>
        /// Constant prefix used in layer names.
        /// </summary>
        public const string LayerPrefix = "-vizlayer";

        /// <summary>
        /// Name of the field used for concept variant selections.
        /// </summary>
        public const string ConceptVariantFieldName = "-concept-variant-choice";

        /// <summary>
        /// Name of the concept field.
        /// </summary>
        public const string ConceptFieldName = "concept";

        /// <summary>
        /// Name of the variant field.
        /// </summary>
        public const string VariantFieldName = "variant";

        /// <summary>
        /// Name of the name of the regualar publishing variable for alternative concepts.
        /// </summary>
        public const string ConceptPublishingVariableName = "alternative_concept";

        /// <summary>
        /// Name of the publishing variable for alternative variants.
        /// </summary>
        public const string VariantPublishingVariableName = "alternative_variant";

        /// <summary>
        /// Prefix for the vdf layer based publishing variables.
        /// </summary>
        public const string LayerPublishingVariablePrefix = "layer_alternative_";

        /// <summary>
        /// Full path to the alternative concept selection field.
        /// </summary>
        public const string ConceptPath = ConceptVariantFieldName+"/"+ConceptFieldName;

        /// <summary>
        /// Full path to the alternative variant selection field.
        /// </summary>
        public const string VariantPath = ConceptVariantFieldName+"/"+VariantFieldName;

        /// <summary>
        /// Lowercases the name and joins each run of digits, letters, dots and hyphens with a
        /// single hyphen, dropping everything else. Example: "My Name!" gives "my-name".
        /// </summary>
        internal static string EscapeName(string name)
        {
            name = name.ToLowerInvariant();
            var regex = new Regex("(\\d|[a-z]|\\.|-)+");
            var matches = regex.Matches(name);

            // Throws when the name has no allowed character at all, such as an empty string,
            // because matches[0] does not exist.
            name = matches[0].Value;
            for (int i = 1; i < matches.Count; i++)
            {
                name += "-" + matches[i].Value;
            }
            
            return name;
        }

        internal static XAttribute CreateVdfLayerNameAttribute(string originalname)
        {
            return new XAttribute(VdfConstants.NameAttr, CreateVdfLayerName(originalname));
        }

        internal static string CreateVdfLayerName(string originalname)
        {
            // Example: "Logo" gives "-vizlayer-Logo"; the name is appended unescaped.
            return LayerPrefix + "-" + originalname;
        }
    }
}
