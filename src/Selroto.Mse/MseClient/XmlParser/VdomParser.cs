using System;
using System.IO;

namespace Selroto.Mse.MseClient.XmlParser {

    /// <summary>
    /// A non-validating XML parser optimized for speed.
    /// 
    /// For performance reasons the parser uses a byte array to hold the data,
    /// and extracts substrings from this array using the "start, end" indices in the
    /// methods and properties that provides strings as output. This means that the garbage
    /// collector can't remove the array until the parser is destroyed.
    /// 
    /// Do not use the parser over huge amounts of data in long lived objects, otherwise
    /// you will consume an unreasonable amount of memory.
    /// 
    /// You may also experience poor performance if you call Path too often, because it 
    /// can be slow for deeply nested xml. You may not call Path at all to avoid the penalty.
    /// </summary>
    public abstract class VdomParser {
        /// <summary>
        /// One factory is shared by every parser. It is created on first read of the
        /// VdomParserFactory property.
        /// </summary>
        private static VdomParserFactory vdomParserFactory;

        #region Abstract interface
        /// <summary>
        /// Gets the text directly after the start element without "white space".
        /// If the element ends first, the empty string is returned.
        /// If the text hasn't been extracted already it will be unescaped.
        /// </summary>
        public abstract string ChildText { get; }
        /// <summary>
        /// Gets the tag declared first in the element start tag.
        /// </summary>
        public abstract string NodeTag { get; }
        /// <summary>
        /// Extracts the path to the current element. Warning - this can be slow for deep xml.
        /// </summary>
        public abstract string Path { get; }
        /// <summary>
        /// Sets a bookmark at the current node.
        /// </summary>
        public abstract VdomParserBookmark SetBookmark();
        /// <summary>
        /// Gets the attribute name at the specified index
        /// </summary>
        /// <param name="index">The index.</param>
        public abstract string GetAttributeName(int index);
        /// <summary>
        /// Gets the attribute specified by index
        /// </summary>
        /// <param name="index">The index.</param>
        public abstract string GetAttributeValue(int index);
        /// <summary>
        /// Gets the attribute by name, if it exists, otherwise the empty string.
        /// </summary>
        /// <param name="name">The attribute name.</param>
        public abstract string GetAttributeValue(string name);
        /// <summary>
        /// Gets the text between the end of the current element, and the next element's start tag.
        /// </summary>
        /// <param name="ignoreEmpty">true to return the empty string if all characters are white space.</param>
        public abstract string GetTrailingText(bool ignoreEmpty);
        /// <summary>
        /// Moves the parser to the next child element;
        /// </summary>
        public abstract bool GetChild();
        /// <summary>
        /// Moves the parser to the next sibling element
        /// </summary>
        public abstract bool NextSibling();
        /// <summary>
        /// Moves the parser to the next Sibling, or to the parent's next sibling if the parent is closed, until the Depth has reached the specified stop depth or no more elements are available.
        /// Sets EmptyElement to false.
        /// </summary>
        /// <param name="stopDepth">The depth to stop on.</param>
        public abstract bool NextElement(int stopDepth);
        /// <summary>
        /// Gets the outer XML of the node
        /// </summary>
        public abstract string GetOuterXml();
        /// <summary>
        /// Gets the outer XML as a Utf-8 encoded byte array.
        /// </summary>
        public abstract byte[] GetOuterXmlAsBytes();
        /// <summary>
        /// Gets the inner XML of the node.
        /// </summary>
        public abstract string GetInnerXml();
        #endregion
        #region Properties
        /// <summary>
        /// The number of attributes on the current element.
        /// </summary>
        public int AttributeCount {
            get;
            protected set;
        }
        /// <summary>
        /// The depth of the current element. 
        /// </summary>
        public int Depth {
            get;
            protected set;
        }
        /// <summary>
        /// True if the Child text should attempt to extract child text when the Child text
        /// contains only whitespace. This is a performance optimisation for applications that 
        /// are supposed to ignore "white space only" Child text but don't do so directly.
        /// Defaults to false.
        /// </summary>
        public bool IgnoreEmptyChildText {
            get;
            set;
        }
        /// <summary>
        /// True when the current element has an end tag no consumed.
        /// </summary>
        public bool EmptyElement {
            get;
            protected set;
        }
        /// <summary>
        ///  Gets the node value of the "name" attribute of the current element
        /// </summary>
        public string NodeName {
            get;
            protected set;
        }
        #endregion

        /// <summary>
        /// The first read installs the default factory, and every later set then throws. A custom
        /// factory must be assigned before any Create call or any other read of this property.
        /// </summary>
        internal static VdomParserFactory VdomParserFactory {
            get {
                if(vdomParserFactory == null) {
                    vdomParserFactory = new VdomParserFactory();
                }
                return vdomParserFactory;
            }
            set {
                if(vdomParserFactory != null) {
                    throw new InvalidOperationException("The VdomParserFactory is already set. If you want to set it manually make sure that you do so before any VdomParser instances are created.");
                }
                vdomParserFactory = value;
            }
        }

        /// <summary>
        /// Every Create overload reads the shared factory, so calling one fixes the default factory
        /// if none was set yet.
        /// </summary>
        public static VdomParser Create(string xmlString) {
            return VdomParserFactory.Create(xmlString);
        }
        /// <summary>
        /// With the default factory, a null array parses as an empty document.
        /// </summary>
        public static VdomParser Create(byte[] xmlUtf8Bytes) {
            return VdomParserFactory.Create(xmlUtf8Bytes);
        }
        public static VdomParser Create(Stream xmlUtf8Stream) {
            return VdomParserFactory.Create(xmlUtf8Stream);
        }
        /// <summary>
        /// Moves the parser back to the location that is bookmarked.
        /// </summary>
        /// <param name="bookmark">The bookmark.</param>
        public void GotoBookmark(VdomParserBookmark bookmark) {
            // A bookmark holds positions and depth from one parser's input. Applied to another
            // parser they would point into unrelated data, so ownership is checked first.
            if(bookmark == null) {
                throw new ArgumentNullException("bookmark");
            }
            if(!object.ReferenceEquals(bookmark.Parser, this)) {
                throw new ArgumentException("The specified bookmark belongs to a different VdomParser instance.", "bookmark");
            }
            this.GotoBookmarkCore(bookmark);
        }
        /// <summary>
        /// Walks down one level per non-empty part, starting from the children of the current
        /// element, so the path is relative. Matching uses NodeName (the "name" attribute), not the
        /// tag. For example, "a/b" finds a child named "a", then its child named "b". A path of ""
        /// or "/" returns true without moving. On failure it returns false, and the parser is left
        /// where the failed search stopped. A null path throws from Split.
        /// </summary>
        public bool GotoPath(string path) {
            string[] pathParts = path.Split(new char[] { '/' });
            foreach(string part in pathParts) {
                // Empty parts also come from "//" or a trailing '/', and those are skipped the
                // same way.
                if(string.IsNullOrEmpty(part)) { continue; } // Most likely caused by a leading '/'

                bool foundChild = false;
                // The scan stops at the first match, so later siblings with the same name are
                // never chosen.
                for(bool gotChild = this.GetChild(); gotChild; gotChild = NextSibling()) {
                    // The comparison is case-sensitive, and a null NodeName never matches.
                    if(part.Equals(NodeName)) {
                        foundChild = true;
                        break;
                    }
                }
                if(!foundChild) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Called only after the null and ownership checks, so implementations can assume the
        /// bookmark came from this parser.
        /// </summary>
        protected abstract void GotoBookmarkCore(VdomParserBookmark bookmark);
    }
}
