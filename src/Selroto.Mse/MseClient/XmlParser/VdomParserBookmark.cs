/*
 * Records a parser's position, current element start, depth and a copy of its path elements. Only
 * the parser that created it can return there, which GotoBookmark checks by reference.
 */
namespace Selroto.Mse.MseClient.XmlParser {
    public class VdomParserBookmark {
        private readonly VdomParser parser;

        internal VdomParserBookmark(VdomParser parser) {
            this.parser = parser;
        }
        internal VdomParser Parser {
            get {
                return this.parser;
            }
        }
        internal int Position {
            get;
            set;
        }
        internal int ElementStartPosition {
            get;
            set;
        }
        internal int Depth {
            get;
            set;
        }
        internal string[] PathElements {
            get;
            set;
        }
    }
}
