/*
 * Parses XML forward-only by scanning an abstract input for delimiter characters and recording
 * start and end offsets instead of building nodes. GetChild reads one start tag into parallel
 * offset arrays, with slot 0 for the tag and slots 1 to AttributeCount for attributes. It then
 * pushes the element's name onto the path and sets EmptyElement for self-closing tags.
 * AdvanceToNextSibling skips the rest of the current element by counting start and end tags, and
 * NextSibling, NextElement, GetOuterXml and GetInnerXml build on it. The XML extractors restore
 * position, depth and EmptyElement afterwards so that navigation continues from the same spot.
 * Strings are created only on request, and are unescaped through XmlTextReader only when an '&'
 * was seen.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Selroto.Mse.MseClient.XmlParser {
    /// <summary>
    /// A non-validating VDOM parser implementation optimized for speed. It has the following restrictions: 
    /// 1. It doesn't validate the XML. Configure your XML servers to output valid XML or prepared for garbage in. 
    /// 2. It doesn't parse things inside comments.
    /// </summary>
    internal abstract class FastXmlParserBase : VdomParser {

        protected readonly FastXmlParserInput input; // The input data (string or byte array)
        protected readonly SubstringInfo[] attributeArray; // An array of the attributenames in the current element
        protected readonly SubstringInfo[] attributeValueArray; // an array of the attributevalues in the current element
        protected readonly string[] pathElements; // an array of the parent path elements (used for constructing Path)

        protected string cachedChildText; // caches the child text for faster lookup
        protected int position; // The index of the parser inside data
        protected int currentElementStart; // points to the "<" char used to start the current element
        private readonly char[] tempFourCharacterArray = new char[4]; // buffer used to detect the "name" attribute

        protected FastXmlParserBase(FastXmlParserInput input) {
            if(input == null) {
                throw new ArgumentNullException("input");
            }
            this.input = input;
            // Slot 0 of the attribute arrays holds the tag, so 100 slots fit the tag plus 99
            // attributes; pathElements holds one name per open element.
            this.attributeArray = new SubstringInfo[100];
            this.attributeValueArray = new SubstringInfo[100];
            this.pathElements = new string[100];
        }

        public sealed override string Path {
            get {
                // Joins the names of the first Depth open elements: for a root named a holding a
                // child named b, Depth is 2 and Path is "a/b".
                return string.Join("/", this.pathElements, 0, Depth);
            }
        }
        public override string ChildText {
            get {
                // Cached per element; GetChild resets the cache to null.
                if(this.cachedChildText == null) {
                    // A child tag, a self-closing element or the end of input leaves no text, so
                    // these give an empty string without scanning.
                    if(position >= input.InputLength || input[position] == '<' || this.EmptyElement) {
                        this.cachedChildText = string.Empty;
                    } else {
                        SubstringInfo text = new SubstringInfo();
                        // Moves position to the '<' that ends the text, so reading ChildText
                        // consumes that text.
                        position = this.IgnoreEmptyChildText ? text.InitWithEmptySearch(input, '<', position) : text.Init(input, '<', position);

                        this.cachedChildText = this.IgnoreEmptyChildText && text.Empty ? string.Empty : text.GetSubString(input);
                    }
                }
                return this.cachedChildText;
            }
        }

        public override string NodeTag {
            get {
                return this.attributeValueArray[0].GetSubString(input);
            }
        }
        public override string GetAttributeName(int index) {
            // Public indexes are zero-based while slot 0 holds the tag, hence the +1.
            return this.attributeArray[index + 1].GetSubString(input);
        }
        public override string GetAttributeValue(int index) {
            return this.attributeValueArray[index + 1].GetSubString(input);
        }
        public override string GetAttributeValue(string name) {
            for(int i = 1; i <= this.AttributeCount; i++) {
                int nameLength = this.attributeArray[i].End - this.attributeArray[i].Start;
                // Comparing lengths first avoids creating a substring for names that cannot match.
                if(name.Length == nameLength && name.Equals(this.attributeArray[i].GetSubString(input))) {
                    return this.attributeValueArray[i].GetSubString(input);
                }
            }
            return string.Empty;
        }
        public override string GetTrailingText(bool ignoreEmpty) {
            // Treats the current element as closed. It jumps past the next '>', which for an
            // element holding only text ends its closing tag, and sets EmptyElement so that later
            // navigation does not count that end tag again.
            if(!this.EmptyElement) {
                this.EmptyElement = true;
                position++;
                position = input.IndexOfAscii(position, '>'); // next tag
                if(position == -1) { position = input.InputLength; }
                position++; // jump over the '>' char
            }
            if(position >= input.InputLength || input[position] == '<') {
                // out of data
                return string.Empty;
            }
            SubstringInfo result = new SubstringInfo();
            position = result.InitWithEmptySearch(input, '<', position);
            return (ignoreEmpty && result.Empty) ? string.Empty : result.GetSubString(input);
        }
        public sealed override VdomParserBookmark SetBookmark() {
            VdomParserBookmark bookmark = new VdomParserBookmark(this) {
                Position = this.position,
                ElementStartPosition = this.currentElementStart,
                PathElements = new string[this.Depth]
            };
            // The path array is copied because later GetChild calls overwrite pathElements in
            // place.
            Array.Copy(this.pathElements, bookmark.PathElements, this.Depth);
            bookmark.Depth = this.Depth;
            return bookmark;
        }
        public sealed override bool NextElement(int stopDepth) {
            // Position 0 means nothing has been read yet, so the first call enters the loop even
            // at depth 0. Each pass tries to descend first; when GetChild stops at an end tag,
            // NextSibling consumes that tag and climbs one level, until Depth falls to stopDepth.
            while(this.Depth > stopDepth || (this.position == 0 && this.input.InputLength > 0)) { // 0 == GetChild() not done yet. 
                if(this.GetChild()) { return true; }
                if(this.NextSibling()) { return true; }
            }
            return false;
        }
        public override bool NextSibling() {
            // Skips the rest of the current element, then reads whatever start tag follows; an end
            // tag at that point makes it return false.
            AdvanceToNextSibling();
            return GetChild();
        }
        public override bool GetChild() {
            // A self-closing element has no children, so its EmptyElement flag stops descent.
            if(this.EmptyElement || position >= input.InputLength) {
                return false; // data exhausted
            }
            if(!FindTagStart()) {
                return false;
            }

            // An end tag is left unconsumed, with position on its '<', so that
            // AdvanceToNextSibling can count it.
            if(input[position + 1] == '/') {
                return false; // this is an end tag
            }

            this.currentElementStart = position;
            position++;
            // The tag name runs from the first non-blank character after '<' up to a space, '/' or
            // '>'.
            position = input.IndexOfNoneAscii(position, ' ', '\r', '\n');
            attributeValueArray[0].Start = position;
            position = input.IndexOfAnyAscii(position, ' ', '/', '>');
            attributeValueArray[0].End = position;
            AttributeCount = 0;

            int nameIndex = 0;

            // Each pass reads one name="value" pair. The loop ends when the scan for the next name
            // does not move, which means position already sits on '>' or '/'.
            while(true) {
                position = input.IndexOfNoneAscii(position, ' ', '\r', '\n');
                int lastPosition = position;
                position = input.IndexOfAnyAscii(position, '=', ' ', '>', '/');
                if(position == lastPosition) {
                    // Not a valid attribute
                    break;
                }
                this.attributeArray[++this.AttributeCount].Start = lastPosition;
                this.attributeArray[AttributeCount].End = position;

                // Only the first attribute named exactly "name" is recorded.
                if(nameIndex == 0) {
                    if(position - lastPosition == 4) {
                        input.GetAsciiCharacterSequence(lastPosition, tempFourCharacterArray, 0, 4);
                        if(tempFourCharacterArray[0] == 'n' && tempFourCharacterArray[1] == 'a' && tempFourCharacterArray[2] == 'm' && tempFourCharacterArray[3] == 'e') {
                            nameIndex = AttributeCount;
                        }
                    }
                }

                // The opening quote, double or single, is also the stop character for the value,
                // and position lands just past the closing quote.
                position = input.IndexOfAnyAscii(position, '"', '\'');
                position = this.attributeValueArray[AttributeCount].Init(input, input[position], position + 1) + 1;
            }
            // nameIndex - 1 converts back to a public index. Without a name attribute nameIndex
            // stays 0 and index -1 reads slot 0, so NodeName and the path fall back to the tag:
            // <item name="x"> gives "x" and <item> gives "item".
            this.pathElements[this.Depth++] = this.NodeName = this.GetAttributeValue(nameIndex - 1);
            // valid node tags must have a trailing whitespace, and are terminated with "/>"
            position = input.IndexOfNotAscii(position, ' ');
            // A '/' after the attributes marks a self-closing tag; position ends just past '>'.
            this.EmptyElement = input[position] == '/';
            position = input.IndexOfAscii(position, '>');
            position++;
            this.cachedChildText = null;
            return true;
        }
        public override string GetOuterXml() {
            // AdvanceToNextSibling consumes the element's end tag and lowers Depth, so position
            // and EmptyElement are saved here, and these two together with Depth are restored
            // afterwards to keep the caller on the same element.
            int thisPosition = position;
            bool isEmpty = EmptyElement;

            AdvanceToNextSibling();
            position = input.IndexOfAscii(position, '>'); // End of closing tag
            if(position == -1) { position = input.InputLength; }

            // The span runs from the element's '<' to the '>' of its end tag, both included.
            string result = input.Substring(this.currentElementStart, position - this.currentElementStart + 1);
            this.EmptyElement = isEmpty;
            this.Depth++;
            position = thisPosition;
            return result;
        }
        public override byte[] GetOuterXmlAsBytes() {
            // Round-trips through a string; FastByteArrayXmlParser overrides this to copy bytes
            // directly.
            string outerXml = this.GetOuterXml();
            return Encoding.UTF8.GetBytes(outerXml);
        }
        public override string GetInnerXml() {
            // Self-closing elements have no content.
            if(EmptyElement) {
                return string.Empty;
            }
            int thisPosition = position;
            bool isEmpty = EmptyElement;

            AdvanceToNextSibling();
            // After AdvanceToNextSibling, position sits on the '/' of the end tag, so subtracting
            // one more excludes its '<'. For "<a>xy</a>", content starts at 3 and the '/' is at 6,
            // so the length is 2 and the result is "xy".
            string result = input.Substring(thisPosition, position - thisPosition - 1);
            this.EmptyElement = isEmpty;
            this.Depth++;
            position = thisPosition;
            return result;
        }
        protected sealed override void GotoBookmarkCore(VdomParserBookmark bookmark) {
            // A different element start means that start tag must be read again to rebuild the
            // attribute offsets.
            if(this.currentElementStart != bookmark.ElementStartPosition) {
                // Go to a completely new location
                this.position = bookmark.ElementStartPosition;
                // EmptyElement is cleared so GetChild does not refuse to read the tag. GetChild
                // also pushes a path entry and raises Depth, which the next two lines overwrite
                // with the bookmarked values.
                this.EmptyElement = false;
                this.GetChild(); // Setup attributes
                Array.Copy(bookmark.PathElements, this.pathElements, bookmark.Depth);
                this.Depth = bookmark.Depth;
                this.position = bookmark.Position;
                return;
            }
            // we want to jump to a location where we are currently.
            if(this.Depth == bookmark.Depth) {
                // No action needed
            } else {
                // On the same element, only a change in depth triggers restoring the depth and
                // position.
                this.Depth = bookmark.Depth;
                this.position = bookmark.Position;
            }
        }
        protected void AdvanceToNextSibling() {
            // A self-closing element has no end tag to find, so only the depth it added is undone.
            if(EmptyElement) {
                EmptyElement = false;
                Depth--;
            } else {
                int originalDepth = Depth;
                // Counts nesting from the current depth: end tags lower Depth, and start tags that
                // are not self-closing raise it. The loop stops once the element's own end tag
                // brings Depth below where it started, leaving position on that tag's '/'.
                while(Depth >= originalDepth && FindTagStart()) {
                    if(input[++this.position] == '/') {
                        Depth--;
                    } else {
                        position = input.IndexOfAscii(position, '>');
                        if(input[position - 1] != '/') {
                            this.Depth++;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Locates the next element start tag character '&lt;', and skips comments
        /// </summary>
        /// <returns>true if the start tag was found, false if the end of the input was reached.</returns>
        private bool FindTagStart() {
            while(position < input.InputLength) {
                position = input.IndexOfAscii(position, '<');
                if(position == -1) {
                    position = input.InputLength;
                    return false;
                }
                if(input[position + 1] == '!' && input[position + 2] == '-' && input[position + 3] == '-') {
                    // Comment - look for the end of the comment instead
                    while(true) {
                        // Searches dash by dash until "-->", so text such as "a-b" inside the
                        // comment does not end it early.
                        position = input.IndexOfAscii(position, '-');
                        if(input[position + 1] == '-') {
                            if(input[position + 2] == '>') { // this is the end marker
                                position += 3; // jump over "-->"
                                break;
                            }
                        }
                        position++;
                    }
                } else if(input[position + 1] == '?') {
                    // Processing instruction - look for "?>" instead
                    while(true) {
                        // Processing instructions, such as an XML declaration, end at the first
                        // "?>".
                        position = input.IndexOfAscii(position, '?');
                        if(input[position + 1] == '>') { // this is the end marker
                            position += 2;
                            break;
                        }
                        position++;
                    }
                } else {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A slice of the input stored as offsets; the string is created only in GetSubString.
        /// </summary>
        protected struct SubstringInfo {
            internal int Start;
            internal int End;
            internal bool Empty;
            private bool escaped;

            internal string GetSubString(FastXmlParserInput data) {
                // Init and InitWithEmptySearch set escaped whenever an '&' lies inside the slice.
                if(!this.escaped) {
                    return data.Substring(this.Start, this.End - this.Start);
                } else {
                    // We must take the hard way and unescape the string
                    XmlTextReader r = new XmlTextReader(data.Substring(this.Start, this.End - this.Start), XmlNodeType.Element, null);
                    r.MoveToContent();
                    return r.Value;
                }
            }
            /// <summary>
            /// Works like Init but also reports whether the text is only blank. Spaces and '\r' are
            /// skipped and '\n' is remembered; the first other character clears Empty, after which
            /// a plain search for stopChar finishes the slice.
            /// </summary>
            internal int InitWithEmptySearch(FastXmlParserInput data, char stopChar, int startPos) {
                escaped = false;
                Empty = true;
                bool hasNewLine = false;
                Start = startPos;
                int pos = startPos - 1;
                while((pos = data.IndexOfNoneAscii(pos + 1, ' ', '\r')) != -1) {
                    char character = data[pos];
                    if(character == stopChar) { break; }
                    if(character == '\n') { hasNewLine = true; continue; }
                    if(character == '&') {
                        escaped = true;
                        continue;
                    }
                    Empty = false; // character not whitespace - we got something
                    if(!escaped) {
                        pos = data.IndexOfAnyAscii(pos + 1, stopChar, '&');
                        if(pos == -1 || data[pos] == stopChar) { break; }
                        escaped = true;
                    }
                    pos = data.IndexOfAscii(pos + 1, stopChar);
                    break;
                }
                // Whitespace counts as empty only if it contains a newline: "\n  <" is Empty,
                // while "   <" is not and is returned as text.
                Empty &= hasNewLine;
                if(pos == -1) { pos = data.InputLength; }
                End = pos;
                return End;
            }
            /// <summary>
            /// Finds the stop character and notes whether an '&amp;' occurs before it; a missing
            /// stop character extends the slice to the end of the input.
            /// </summary>
            internal int Init(FastXmlParserInput data, char stopChar, int startPos) {
                escaped = false;
                Start = startPos;
                int pos = data.IndexOfAnyAscii(startPos, stopChar, '&');
                if(pos != -1 && data[pos] == '&') {
                    escaped = true;
                    pos = data.IndexOfAscii(pos + 1, stopChar);
                }
                if(pos == -1) { pos = data.InputLength; }
                End = pos;
                return End;
            }
        }
    }
}
