using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Security;

namespace Selroto.Utilities.DragDrop
{
    /// <summary>
    /// Contains the data in a drag drop operation along with any meta data needed to process it
    /// </summary>
    public class DragEntry
    {
        /// <summary>
        /// A null attributeMap is replaced with an empty dictionary, so AttributeMap is never null
        /// after construction.
        /// </summary>
        public DragEntry(string data, string type,
            Dictionary<string, string> attributeMap)
        {
            Data = data;
            Type = type;
            IsReady = true;
            
            if (attributeMap == null)
            {
                AttributeMap = new Dictionary<string, string>();
            }
            else
            {
                AttributeMap = attributeMap;
            }
        }

        #region Properties

        /// <summary>
        /// Type of data, used to check if the data is acceptable to the drop target
        /// </summary>
        public virtual string Type { get; set; }

        /// <summary>
        /// Data to me moved / copied
        /// </summary>
        public virtual string Data { get; set; }

        /// <summary>
        /// Returns true if the data is ready to dropped url requests may still be pending
        /// </summary>
        public virtual bool IsReady { get; set; }

        /// <summary>
        /// Addition meta data that may be needed by the drop, contains variables such as locked
        /// </summary>
        public virtual Dictionary<string, string> AttributeMap { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Factory Method which creates an entry from provided xml
        /// </summary>
        public static DragEntry DragEntryFromXml(XmlNode xn)
        {
            // An element without a type attribute produces an entry whose type is "invalid" rather
            // than failing.
            string type = "invalid";
            var attributes = new Dictionary<string, string>();
            
            foreach (XmlAttribute attribute in xn.Attributes)
            {
                if (attribute.Name == "type")
                {
                    type = attribute.Value;
                }
                else
                {
                    // Every attribute other than type is kept as metadata, and a later duplicate
                    // name overwrites an earlier one.
                    attributes[attribute.Name] = attribute.Value;
                }
            }

            // InnerXml keeps the child markup as it is, so Data round-trips through ToXml without
            // being re-encoded.
            return new DragEntry(xn.InnerXml, type, attributes);
        }

        /// <summary>
        /// Two entries are equal when both their data and their type are equal
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj is DragEntry)
            {
                var checkitem = obj as DragEntry;
                // Throws if either entry has a null Data or Type.
                return this.Data.Equals(checkitem.Data) && this.Type.Equals(checkitem.Type);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Required to keep the compiler quite
        /// </summary>
        public override int GetHashCode()
        {
            // Combines the data and type hashes, matching Equals.
            unchecked
            {
                int hash = Data == null ? 0 : Data.GetHashCode();
                return hash * 31 + (Type == null ? 0 : Type.GetHashCode());
            }
        }

        /// <summary>
        /// Returns a string containing Xml representation of the entry
        /// </summary>
        public virtual string ToXml(string tag)
        {
            var buffer = new StringBuilder();

            buffer.Append("<");
            buffer.Append(tag);
            buffer.Append(" type=\"");
            // The type is lower-cased on output, so a mixed-case Type does not compare equal after
            // a round trip through XML.
            buffer.Append(SecurityElement.Escape(Type.ToString().ToLower()));
            buffer.Append("\" ");

            foreach (KeyValuePair<string, string> kv in AttributeMap)
            {
                // Values are escaped so quotes, ampersands and angle brackets stay well formed.
                buffer.Append(kv.Key);
                buffer.Append("=\"");
                buffer.Append(SecurityElement.Escape(kv.Value));
                buffer.Append("\" ");
            }

            buffer.Append(">");
            // Data is inserted as raw markup, not text, so it must already be valid XML content.
            buffer.Append(Data);
            buffer.Append("</");
            buffer.Append(tag);
            buffer.Append(">");

            return buffer.ToString();
        }
        #endregion
    }
}
