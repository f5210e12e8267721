/*
 * Maps a snapshot request to XML for XmlSerializer: the root holds the image source as one of
 * three element choices, then optional option groups and a key/value context list. Each optional
 * value-type element is paired with an ignored bool flag, and the choice enums name the element a
 * position value is written as, so a request is built by filling the object graph and setting
 * those flags before serializing.
 */
using System.Xml.Serialization;

namespace Selroto.XmlWrappers.XmlModels.Snapshot
{
    /// <summary>
    /// XML model of a snapshot request: one of position, positionset or joinedimage, then the
    /// options. Wrapped by <see cref="Selroto.XmlWrappers.SnapshotRequest"/>.
    /// </summary>
    [XmlRoot("snapshotrequest")]
    public class snapshotrequest
    {
        /// <summary>
        /// XmlSerializer picks the element name from the runtime type of Item: a
        /// snapshotrequestPosition is written as position, a positionset as positionset and a
        /// snapshotrequestJoinedimage as joinedimage; a null Item writes none of them.
        /// </summary>
        [XmlElement("position", typeof(snapshotrequestPosition))]
        [XmlElement("positionset", typeof(positionset))]
        [XmlElement("joinedimage", typeof(snapshotrequestJoinedimage))]
        public object Item;

        public snapshotrequestStretching stretching;

        public snapshotrequestOverlay overlay;

        public snapshotrequestSnapshotdata snapshotdata;

        public snapshotrequestVideomoderequest videomoderequest;

        public string timeoutseconds;

        /// <summary>
        /// Written as a context wrapper element with one entry child per array item, with key and
        /// value as attributes.
        /// </summary>
        [XmlArrayItem("entry", IsNullable = false)]
        public snapshotrequestEntry[] context;
    }

    /// <summary>
    /// A single position: absolute (float), frame jump (int) or named (string).
    /// </summary>
    public class snapshotrequestPosition
    {
        /// <summary>
        /// On writing, ItemElementName picks the element and must name the one whose type Item
        /// holds, for example fposition with a boxed int such as 25. On reading, the serializer
        /// sets ItemElementName to the element it found.
        /// </summary>
        [XmlElement("absoluteposition", typeof(float))]
        [XmlElement("fposition", typeof(int))]
        [XmlElement("namedposition", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item;

        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    /// <summary>
    /// A set of positions, one image each; Items and ItemsElementName are parallel.
    /// </summary>
    public class positionset
    {
        /// <summary>
        /// Written with no wrapper element; ItemsElementName[i] names the element for Items[i], so
        /// both arrays must have the same length and order.
        /// </summary>
        [XmlElement("absoluteposition", typeof(float))]
        [XmlElement("fposition", typeof(int))]
        [XmlElement("namedposition", typeof(string))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items;

        [XmlIgnore]
        public ItemsChoiceType[] ItemsElementName;
    }

    /// <summary>
    /// Position sets joined into one image.
    /// </summary>
    public class snapshotrequestJoinedimage
    {
        /// <summary>
        /// No wrapper element: each array item becomes a positionset child of joinedimage.
        /// </summary>
        [XmlElement("positionset")]
        public positionset[] positionset;
    }

    public class snapshotrequestStretching
    {
        public uint length;

        /// <summary>
        /// The length element is written only while this is true, and reading a length element sets
        /// it, so a length of 0 stays distinct from no length.
        /// </summary>
        [XmlIgnore]
        public bool lengthSpecified;
    }

    public class snapshotrequestOverlay
    {
        public YesNoType boundingbox;

        [XmlIgnore]
        public bool boundingboxSpecified;

        public YesNoType safearea;

        [XmlIgnore]
        public bool safeareaSpecified;

        public YesNoType titlearea;

        [XmlIgnore]
        public bool titleareaSpecified;

        public YesNoType keywarning;

        [XmlIgnore]
        public bool keywarningSpecified;

        public YesNoType blankscenewarning;

        [XmlIgnore]
        public bool blankscenewarningSpecified;

        public string tabfieldfocus;
    }

    public class snapshotrequestSnapshotdata
    {
        public snapshotrequestSnapshotdataFieldspec fieldspec;

        [XmlIgnore]
        public bool fieldspecSpecified;

        public snapshotrequestSnapshotdataOrientation orientation;

        [XmlIgnore]
        public bool orientationSpecified;

        public snapshotrequestSnapshotdataView view;

        [XmlIgnore]
        public bool viewSpecified;

        public YesNoType ensurekey;

        [XmlIgnore]
        public bool ensurekeySpecified;

        public YesNoType resizeonviz;

        [XmlIgnore]
        public bool resizeonvizSpecified;

        public string quality;
    }

    public class snapshotrequestVideomoderequest
    {
        public string width;

        public string height;

        public float fieldrate;

        [XmlIgnore]
        public bool fieldrateSpecified;

        public float aspectratio;

        [XmlIgnore]
        public bool aspectratioSpecified;
    }

    /// <summary>
    /// One context entry.
    /// </summary>
    public class snapshotrequestEntry
    {
        [XmlAttribute]
        public string key;

        [XmlAttribute]
        public string value;
    }

    public enum YesNoType
    {
        yes,
        no
    }

    [XmlType(IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        absoluteposition,
        fposition,
        namedposition
    }

    [XmlType(IncludeInSchema = false)]
    public enum ItemsChoiceType
    {
        absoluteposition,
        fposition,
        namedposition
    }

    public enum snapshotrequestSnapshotdataFieldspec
    {
        even,
        bottom,
        fullframe,
        odd,
        top
    }

    public enum snapshotrequestSnapshotdataOrientation
    {
        topleft,
        bottomleft
    }

    public enum snapshotrequestSnapshotdataView
    {
        all,
        fill,
        key
    }
}
