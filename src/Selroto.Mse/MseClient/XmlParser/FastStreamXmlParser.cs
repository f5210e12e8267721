/*
 * Runs the shared fast parser logic over a stream wrapped as parser input.
 */
using System.IO;

namespace Selroto.Mse.MseClient.XmlParser {
    internal sealed class FastStreamXmlParser : FastXmlParserBase {
        public FastStreamXmlParser(Stream stream) : 
            base(new FastStreamXmlParserInput(stream)) {

        }
    }
}
