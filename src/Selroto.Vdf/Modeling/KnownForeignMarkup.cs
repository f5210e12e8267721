/*
 * Defines qualified XML names by joining one foreign namespace with the local names singleline and
 * uppercase.
 */
using System.Xml.Linq;

namespace Selroto.Vdf.Modeling {
    internal static class KnownForeignMarkup {
        public static readonly XNamespace VizBgfxNs = "http://www.selroto.com/2011/bgfx";

        public static readonly XName SinglelineTag = VizBgfxNs + "singleline";

        public static readonly XName UppercaseTag = VizBgfxNs + "uppercase";
    }
}
