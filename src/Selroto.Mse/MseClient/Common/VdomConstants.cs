/*
 * Shared string constants for vdom tag names, attribute names and relative paths, used when
 * reading and writing nodes.
 */
namespace Selroto.Mse.MseClient.Common
{
    /// <summary>Commony used vdom paths, names, tag names</summary>
    public class VdomConstants
    {
        #region variables

        /// <summary>
        /// RefTag is also the default tag written for a reference when no tag was parsed.
        /// </summary>
        public static readonly string EntryTag = "entry";
        public static readonly string ElementTag = "element";
        public static readonly string GroupTag = "group";
        public static readonly string RefTag = "ref";
        public static readonly string XmlTag = "xml";
        public static readonly string NameAttr = "name";
        public static readonly string CustomAttr = "customattribute";

        /// <summary>
        /// These paths have no leading slash, so they are relative rather than rooted.
        /// </summary>
        public static readonly string TabFieldDataPath = "data";
        public static readonly string TabFieldSettingsPath = "settings/tabfields";

        public static readonly string MasterTemplateLayersPath = "layers";
        public static readonly string SceneSelectorVariantsPath = "one_of";

        #endregion variables
    }
}
