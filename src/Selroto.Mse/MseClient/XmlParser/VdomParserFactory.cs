/*
 * Picks the concrete fast parser for each input kind. VdomParser.Create forwards here, and a
 * replacement factory installed before first use can override these virtual methods.
 */
using System.IO;

namespace Selroto.Mse.MseClient.XmlParser {
    public class VdomParserFactory {
        public virtual VdomParser Create(string xmlString) {
            return new FastStringXmlParser(xmlString);
        }
        public virtual VdomParser Create(byte[] xmlUtf8Bytes) {
            return new FastByteArrayXmlParser(xmlUtf8Bytes);
        }
        public virtual VdomParser Create(Stream xmlUtf8Stream) {
            return new FastStreamXmlParser(xmlUtf8Stream);
        }
    }
}
