using System;
using System.Text;
using System.Xml;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Selroto.Utilities.Logging;

namespace Selroto.Utilities.DragDrop
{
    /// <summary>
    /// A delegate to a generic DragObject constructor that creates a object of the specified type
    /// </summary>
    public delegate DragObject DragObjectCreator();

    /// <summary>
    /// Carries the dragged items, their XML forms and the source details between a drag source and
    /// a drop target, and serialises all of it to and from the "dragobject" XML format.
    /// </summary>
    public class DragObject
    {
        #region Variables
        private static readonly string XmlTagValue = "dragobject";
        /// <summary>
        /// Lazily created registry shared by all threads with no locking, keyed by DragObjectType.
        /// </summary>
        private static Dictionary<string, DragObjectCreator> dragObjectCreators = null;
        #endregion

        #region Constructors

        public DragObject()
        {
            DragObjectType = "unknown";
            Source = new DragObjectSource();
            AllowedOperation = DragDropOperation.Move;
            Entries = new Collection<IDraggableObject>();
            XmlEntries = new Collection<DragEntry>();
        }

        public DragObject(DragObjectSource source, DragDropOperation operation)
            : this()
        {
            Source = source;
            AllowedOperation = operation;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns a value that can be used as an xml tag associated with this object type
        /// </summary>
        public static string XmlTag
        {
            get { return XmlTagValue; }
        }

        /// <summary>
        /// Functions for Creating A specific Drag Object type
        /// </summary>
        public static Dictionary<string, DragObjectCreator> DragObjectCreators
        {
            get
            {
                if (dragObjectCreators == null)
                {
                    dragObjectCreators = new Dictionary<string, DragObjectCreator>();
                }
                return dragObjectCreators;
            }
        }

        /// <summary>
        /// Returns a string representing the type of this object.
        /// Should be a unique value, used to register the object creator
        /// </summary>
        public virtual string DragObjectType { get; set; }

        /// <summary>
        /// Returns a short string describing the contents of this object.
        /// </summary>
        public virtual string DragDescription
        {
            get
            {
                int numentries = NumberOfEntries;
                // Zero entries also gives the singular form, "0 entry".
                if (numentries > 1)
                {
                    return numentries + " entries";
                }
                return numentries + " entry";
            }
        }

        /// <summary>
        /// Reference to the object that is the source of the drag object.
        /// </summary>
        public virtual DragObjectSource Source { get; set; }

        /// <summary>
        /// Returns true if all of the xml elements are ready to be consumed.
        /// </summary>
        public virtual bool IsReady
        {
            get
            {
                // An object with no XmlEntries counts as ready.
                return XmlEntries.All(k => k.IsReady);
            }
        }

        /// <summary>
        /// Returns the number of entries in the object, if entries field is set returns number of elements
        /// in this collection if not returns the number of xml entries, they can be assumed to be equal
        /// but its possible the application can use or the other or
        /// </summary>
        public virtual int NumberOfEntries
        {
            get
            {
                // Entries and XmlEntries may describe the same items, so the larger count is used
                // instead of their sum.
                return Math.Max(Entries.Count, XmlEntries.Count);
            }
        }

        /// <summary>
        /// Returns any allowed drag drop operations, indication if this object expects to be copied, moved or inserted
        /// </summary>
        public virtual DragDropOperation AllowedOperation { get; set; }

        /// <summary>
        /// Returns true if there are any draggable entries
        /// </summary>
        public virtual bool HasEntries
        {
            get
            {
                return (Entries != null && Entries.Count > 0);
            }
        }

        /// <summary>
        /// A collection of Entries being dragged from one C# object to another
        /// </summary>
        public virtual Collection<IDraggableObject> Entries { get; set; }

        public virtual bool HasXmlEntries
        {
            get
            {
                if (XmlEntries != null && XmlEntries.Count > 0)
                {
                    // Entries still waiting on a pending request or with empty Data make the whole
                    // object report no XML entries.
                    return XmlEntries.All(e => e.IsReady && !string.IsNullOrEmpty(e.Data));
                }
                return false;
            }
        }

        /// <summary>
        /// Returns a collection of XmlEntries, these may contain the Xml representations of the real Entries
        /// may be what will be dropped AFTER a complicated operation such as uploading a static image resource to a
        /// remote server or some Xml representation of an object being dragged.
        /// </summary>
        public virtual Collection<DragEntry> XmlEntries { get; set; }
        
        /// <summary>
        /// An optional Xml filter delegate, applied to each serialised xml entry, to be used if the xml needs
        /// to be 'fully' formed so it can be handled by another application
        /// </summary>
        public virtual Func<string, string> XmlFilter { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true if the string contains : <dragobject is the start of the string and </dragobject> is the end of the string
        /// </summary>
        public static bool IsSerialisedDragObject(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }

            string str = input.Trim();

            // The opening tag must be followed by a space, so "<dragobject>" with no attributes is
            // not recognised; this matches what ToXml writes because it always emits a type
            // attribute.
            return str.StartsWith("<dragobject ") && str.EndsWith("</dragobject>");
        }

        /// <summary>
        /// Creates an drag object by requesting the drag object creator for particular type
        /// </summary>
        public static DragObject CreateDragObject(string type)
        {
            DragObjectCreator doCreator;
            // A null type throws from TryGetValue.
            DragObjectCreators.TryGetValue(type, out doCreator);

            if (doCreator != null)
            {
                return doCreator.Invoke();
            }
            // An unregistered type falls back to a plain DragObject, so custom nodes inside it are
            // only logged as unparsed.
            AppLog.Info("Unable to create DragObject of type: " + type);

            //return a default object this will implement serialising Xml, by default.
            return new DragObject();
        }

        /// <summary>
        /// Returns a Draggable object generated from a string version of the xml passed in
        /// </summary>
        public static DragObject DragObjectFromXml(string input)
        {
            //from xml to typed drag object
            var xdoc = new XmlDocument();
            // Disabling the resolver stops external DTDs and entities from being fetched while
            // pasted text is parsed.
            xdoc.XmlResolver = null;
            // Throws XmlException on malformed input; callers can screen input with
            // IsSerialisedDragObject first.
            xdoc.LoadXml(input);
            if (xdoc.ChildNodes.Count > 0)
            {
                // The first child node is assumed to be the element; a leading declaration or
                // comment leaves Attributes null.
                XmlNode node = xdoc.ChildNodes.Item(0);
                XmlNode typenode = node.Attributes.GetNamedItem("type");
                
                if (typenode == null)
                {
                    AppLog.Warning("Unable to find type in dragobject xml");
                    return null;
                }

                DragObject dragobject = CreateDragObject(typenode.Value);
                XmlNode opattrib = node.Attributes.GetNamedItem("operation");
                
                if (opattrib != null)
                {
                    dragobject.AllowedOperation = OperationFromString(opattrib.Value);
                }
                
                // The source and xmlentry children are handled here, and any other child is passed
                // to the subclass's ParseXmlData.
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode childNode = node.ChildNodes.Item(i);
                    if (childNode.Name == "source")
                    {
                        dragobject.Source.ParseXmlData(childNode);
                    }
                    else if (childNode.Name == "xmlentry")
                    {
                        dragobject.XmlEntries.Add(DragEntry.DragEntryFromXml(childNode));
                    }
                    else if (!dragobject.ParseXmlData(childNode))
                    {
                        AppLog.Warning("Unable to parse dragobject node: " + childNode.Name);
                    }
                }
                return dragobject;
            }
            return null;
        }

        public static DragDropOperation OperationFromString(string input)
        {
            DragDropOperation result = DragDropOperation.None;
            
            // Accepts both separators, so "copy, move" from Enum.ToString and "copy move" parse
            // the same; unknown words are ignored.
            string[] operations = input.Split(',', ' ');
            
            foreach (string op in operations)
            {
                if (String.Compare(op, "copy", true) == 0)
                {
                    result |= DragDropOperation.Copy;
                }
                else if (String.Compare(op, "move", true) == 0)
                {
                    result |= DragDropOperation.Move;
                }
                else if (String.Compare(op, "insert", true) == 0)
                {
                    result |= DragDropOperation.Insert;
                }
                else if (String.Compare(op, "reference", true) == 0)
                {
                    result |= DragDropOperation.Reference;
                }
                else
                {
                    // The other names ToXml can write ("link", "both", ...) parse by enum name.
                    DragDropOperation named;
                    if (Enum.TryParse(op, true, out named))
                    {
                        result |= named;
                    }
                }
            }
            // No recognised operation falls back to Move, matching the constructor default.
            if (result == DragDropOperation.None)
            {
                result = DragDropOperation.Move;
            }
            return result;
        }

        public static bool HasOperation(DragDropOperation operation, DragDropOperation operationToMatch)
        {
            // True if any of the flags overlap, not only when all of them are present.
            return ((operation & operationToMatch) != DragDropOperation.None);
        }

        /// <summary>
        /// Enumerates the objects in Entries and XmlEntries looking for a match, returns true
        /// if any of the objects match.
        /// </summary>
        public virtual bool Any(Func<Object, bool> predicate)
        {
            // Entries are checked before XmlEntries; both collections must be non-null.
            foreach (IDraggableObject entry in Entries)
            {
                if (predicate.Invoke(entry))
                {
                    return true;
                }
            }

            foreach (var entry in XmlEntries)
            {
                if (predicate.Invoke(entry))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Enumerates the objects in Entries and XmlEntries looking for a match, returns false
        /// if any one of the objects doesn't match.
        /// </summary>
        public virtual bool All(Func<Object, bool> predicate)
        {
            foreach (IDraggableObject entry in Entries)
            {
                if (!predicate.Invoke(entry))
                {
                    return false;
                }
            }

            foreach (var entry in XmlEntries)
            {
                if (!predicate.Invoke(entry))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns an XML representation of this object, it is very important that sub implemenations
        /// are able to handle this incoming Xml
        /// </summary>
        public virtual string ToXml()
        {
            var buffer = new StringBuilder();

            buffer.Append("<dragobject");
            buffer.Append(" type=\"");
            buffer.Append(DragObjectType);
            buffer.Append("\" operation=\"");
            // The flags enum writes combined values as "copy, move", which OperationFromString
            // splits back.
            buffer.Append(AllowedOperation.ToString().ToLower());
            buffer.Append("\">");

            // The order is source, xmlentry elements, then subclass XML; the parser accepts these
            // children in any order.
            Source.SerialiseToXml(buffer);

            foreach (var k in XmlEntries)
            {
                string s = k.ToXml("xmlentry");
                if (XmlFilter != null)
                {
                    // The filter is applied only to XmlEntries, not to the source or the subclass
                    // output.
                    s = XmlFilter(s);
                }
                buffer.Append(s);
            }

            SerialiseEntriesToXml(buffer);

            buffer.Append("</dragobject>");
            return buffer.ToString();
        }

        public virtual string ToText()
        {
            return string.Empty;
        }

        /// <summary>
        /// Method that can be subclassed to allow this object to serialise custom xml
        /// </summary>
        protected virtual void SerialiseEntriesToXml(StringBuilder sb)
        {
            //NO OP BY DEFAULT
        }

        /// <summary>
        /// Method that can be subclassed to allow this object to process custom xml
        /// </summary>
        protected virtual bool ParseXmlData(XmlNode xn)
        {
            // Returning false makes DragObjectFromXml log the node as unparsed.
            return false;
        }

        #endregion
    }
}
