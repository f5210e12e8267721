/*
 * Parses UTF-8 bytes and treats a null array as empty input. Its GetOuterXmlAsBytes copies the
 * element's bytes straight from the input instead of encoding a string, using the input's
 * GetByteSequence. Like GetOuterXml, it restores position, depth and EmptyElement afterwards.
 */
namespace Selroto.Mse.MseClient.XmlParser {
    internal sealed class FastByteArrayXmlParser : FastXmlParserBase {
        public FastByteArrayXmlParser(byte[] utf8Data) : 
            base(new FastByteArrayXmlParserInput(utf8Data ?? new byte[0])) {

        }
        public override byte[] GetOuterXmlAsBytes() {
            int thisPosition = this.position;
            bool isEmpty = EmptyElement;

            this.AdvanceToNextSibling();
            this.position = input.IndexOfAscii(position, '>'); // End of closing tag
            if(this.position == -1) { position = input.InputLength; }

            int tagLength = this.position - this.currentElementStart + 1;
            byte[] outerXml = new byte[tagLength];
            this.input.GetByteSequence(this.currentElementStart, outerXml, 0, tagLength);

            this.EmptyElement = isEmpty;
            this.Depth++;
            this.position = thisPosition;
            return outerXml;
        }
    }
}
