/*
 * Runs the shared fast parser over an in-memory string input.
 */
namespace Selroto.Mse.MseClient.XmlParser {
    internal sealed class FastStringXmlParser : FastXmlParserBase {
        public FastStringXmlParser(string xml) : 
            base(new FastStringXmlParserInput(xml)) {
        }
    }
}
