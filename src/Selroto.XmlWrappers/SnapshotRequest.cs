/*
 * Wraps a snapshot request model, an XML document that asks for a single image, an image set or a
 * joined image at given jump positions, and exposes its optional settings as typed properties with
 * defaults. A request is built empty or parsed from XML text, edited through the property setters
 * and the Set...Request methods, and written back with ToXml. Every property reads and writes the
 * one model object held in a field, and a setter creates the overlay, snapshotdata, stretching or
 * video mode child object on first write. The static helpers at the end convert between
 * JumpPosition values and the model's choice items in both directions. Clone and
 * GetRequestWithSingleJump copy the model by an XML round trip, so a copy shares no objects with
 * this request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using Selroto.Utilities.Image;
using Selroto.XmlWrappers.XmlModels.Snapshot;

namespace Selroto.XmlWrappers
{
    /// <summary>
    /// Mutable wrapper that can be cloned through ICloneable; the copy is independent because its
    /// model is rebuilt from serialized XML.
    /// </summary>
    [SuppressMessage(
        "Microsoft.Design",
        "CA1034:NestedTypesShouldNotBeVisible") /* XML models */]
    public class SnapshotRequest : ICloneable
    {
        /// <summary>
        /// The only state of a request. Every getter and setter goes straight to this object, so
        /// changes show at once in ToXml, GetContext and GetJumpPositions.
        /// </summary>
        private readonly snapshotrequest model;

        /// <summary>
        /// Starts from an empty model, so every getter returns its default: single image, full
        /// frame, top-left, all pixels, quality 100, timeout -1 and key ensured.
        /// </summary>
        public SnapshotRequest()
        {
            model = new snapshotrequest();
        }

        /// <summary>
        /// Null or empty text gives the same empty model as the default constructor. Any other text
        /// is read by XmlSerializer, which throws InvalidOperationException when the text is not a
        /// valid snapshotrequest document.
        /// </summary>
        public SnapshotRequest(string xmlSource)
        {
            if (String.IsNullOrEmpty(xmlSource))
                model = new snapshotrequest();
            else
            {
                var reader = new StringReader(xmlSource);
                var deserializer = new XmlSerializer(typeof(snapshotrequest));
                model = deserializer.Deserialize(reader) as snapshotrequest;
            }
        }

        /// <summary>
        /// Adopts the given model without copying it; Clone passes in a freshly deserialized copy,
        /// so the two requests never share state.
        /// </summary>
        private SnapshotRequest(snapshotrequest model)
        {
            this.model = model;
        }

        /// <summary>
        /// Alias that returns WantsSingleImage unchanged.
        /// </summary>
        [Obsolete("Please use WantsSingleImage")]
        public bool WantsImage
        {
            get
            {
                return WantsSingleImage;
            }
        }

        /// <summary>
        /// A missing item counts as a single-image request, so a new request asks for one image,
        /// and GetJumpPositions then yields the default preview. At most one of the three
        /// Wants...Image properties is true for any item, and none is true for an item of another
        /// type.
        /// </summary>
        public bool WantsSingleImage
        {
            get
            {
                return 
                    Model.Item == null ||
                    Model.Item is snapshotrequestPosition;
            }
        }

        public bool WantsJoinedImage
        {
            get
            {
                return
                    Model.Item != null &&
                    Model.Item is snapshotrequestJoinedimage;
            }
        }

        public bool WantsImageSet
        {
            get
            {
                return
                    Model.Item != null &&
                    Model.Item is positionset;
            }
        }
        
        /// <summary>
        /// Derived from TotalStretchLength, so a length of 0, whether unset or set to 0, means no
        /// stretching.
        /// </summary>
        public bool WantsStretching
        {
            get
            {
                return TotalStretchLength != 0;
            }
        }

        /// <summary>
        /// Reads 0 when the stretching object or its length is absent. The setter always marks the
        /// length as specified so the serializer writes it, even when the value is 0.
        /// </summary>
        public uint TotalStretchLength
        {
            get
            {
                if (Model.stretching != null && Model.stretching.lengthSpecified)
                    return Model.stretching.length;
                else
                    return 0;
            }

            set
            {
                if (Model.stretching == null)
                    Model.stretching = new snapshotrequestStretching();
                Model.stretching.lengthSpecified = true;
                Model.stretching.length = value;
            }
        }

        /// <summary>
        /// Reads false unless the overlay exists, the flag is marked specified and it holds yes.
        /// The setter creates the overlay on demand and sets the Specified flag, which
        /// XmlSerializer checks before writing the optional value, so an explicit false is written
        /// as no instead of being left out.
        /// </summary>
        public bool WantsBoundingBoxes
        {
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Null check performed by caller.")]
            get
            {
                return
                    Model.overlay != null &&
                    Model.overlay.boundingboxSpecified &&
                    Model.overlay.boundingbox == YesNoType.yes;
            }
            set
            {
                if (Model.overlay == null)
                    Model.overlay = new snapshotrequestOverlay();
                Model.overlay.boundingboxSpecified = true;
                Model.overlay.boundingbox = value ? YesNoType.yes : YesNoType.no;
            }
        }

        /// <summary>
        /// Same read and create-on-write pattern as WantsBoundingBoxes, applied to the safe area
        /// flag.
        /// </summary>
        public bool WantsSafeArea
        {
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Null check performed by caller.")]
            get
            {
                return
                    Model.overlay != null &&
                    Model.overlay.safeareaSpecified &&
                    Model.overlay.safearea == YesNoType.yes;
            }
            set
            {
                if (Model.overlay == null)
                    Model.overlay = new snapshotrequestOverlay();
                Model.overlay.safeareaSpecified = true;
                Model.overlay.safearea = value ? YesNoType.yes : YesNoType.no;
            }
        }

        /// <summary>
        /// Same pattern again, for the title area flag.
        /// </summary>
        public bool WantsTitleArea
        {
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Null check performed by caller.")]
            get
            {
                return
                    Model.overlay != null &&
                    Model.overlay.titleareaSpecified &&
                    Model.overlay.titlearea == YesNoType.yes;
            }
            set
            {
                if (Model.overlay == null)
                    Model.overlay = new snapshotrequestOverlay();
                Model.overlay.titleareaSpecified = true;
                Model.overlay.titlearea = value ? YesNoType.yes : YesNoType.no;
            }
        }

        /// <summary>
        /// True only for a non-empty name; an empty string set through TabfieldToFocusOn counts as
        /// no focus.
        /// </summary>
        public bool WantsFocusOnTabfield
        {
            get
            {
                return !string.IsNullOrEmpty(TabfieldToFocusOn);
            }
        }

        /// <summary>
        /// Null when there is no overlay. The setter creates the overlay even when given null, so
        /// assigning null still adds an overlay object.
        /// </summary>
        public string TabfieldToFocusOn
        {
            get
            {
                if (Model.overlay == null)
                    return null;
                return Model.overlay.tabfieldfocus;
            }
            set
            {
                if (Model.overlay == null)
                    Model.overlay = new snapshotrequestOverlay();
                Model.overlay.tabfieldfocus = value;
            }
        }

        /// <summary>
        /// The model has five field values but the wrapper has three. Even and bottom both read as
        /// FromEven, odd and top read as FromOdd, and an unset or unlisted value reads as
        /// FullFrame. The setter writes only even, fullframe or odd, so a request read with bottom
        /// and set back to the same value is written out as even.
        /// </summary>
        public FieldSpecification FieldSpecificationToRequest
        {
            get
            {
                if (Model.snapshotdata != null && Model.snapshotdata.fieldspecSpecified)
                {
                    switch (Model.snapshotdata.fieldspec)
                    {
                    case snapshotrequestSnapshotdataFieldspec.even:
                    case snapshotrequestSnapshotdataFieldspec.bottom:
                        return FieldSpecification.FromEven;
                    case snapshotrequestSnapshotdataFieldspec.fullframe:
                        return FieldSpecification.FullFrame;
                    case snapshotrequestSnapshotdataFieldspec.odd:
                    case snapshotrequestSnapshotdataFieldspec.top:
                        return FieldSpecification.FromOdd;
                    }
                }
                return FieldSpecification.FullFrame;
            }
            set
            {
                if (Model.snapshotdata == null)
                    Model.snapshotdata = new snapshotrequestSnapshotdata();
                Model.snapshotdata.fieldspecSpecified = true;
                switch (value)
                {
                case FieldSpecification.FromEven:
                    Model.snapshotdata.fieldspec = snapshotrequestSnapshotdataFieldspec.even;
                    break;
                case FieldSpecification.FullFrame:
                    Model.snapshotdata.fieldspec = snapshotrequestSnapshotdataFieldspec.fullframe;
                    break;
                case FieldSpecification.FromOdd:
                    Model.snapshotdata.fieldspec = snapshotrequestSnapshotdataFieldspec.odd;
                    break;
                default:
                    throw new ArgumentException("Unknown FieldSpecification value encountered.");
                }
            }
        }

        /// <summary>
        /// Reads TopLeft when unset. The setter throws ArgumentException for any Orientation value
        /// other than the two listed.
        /// </summary>
        public Orientation Orientation
        {
            get
            {
                if (Model.snapshotdata != null && Model.snapshotdata.orientationSpecified)
                {
                    switch (Model.snapshotdata.orientation)
                    {
                    case snapshotrequestSnapshotdataOrientation.bottomleft:
                        return Orientation.BottomLeft;
                    case snapshotrequestSnapshotdataOrientation.topleft:
                        return Orientation.TopLeft;
                    }
                }
                return Orientation.TopLeft;
            }
            set
            {
                if (Model.snapshotdata == null)
                    Model.snapshotdata = new snapshotrequestSnapshotdata();
                Model.snapshotdata.orientationSpecified = true;
                switch (value)
                {
                case Orientation.TopLeft:
                    Model.snapshotdata.orientation = snapshotrequestSnapshotdataOrientation.topleft;
                    break;
                case Orientation.BottomLeft:
                    Model.snapshotdata.orientation = snapshotrequestSnapshotdataOrientation.bottomleft;
                    break;
                default:
                    throw new ArgumentException("Unknown Orientation value encountered.");
                }
            }
        }

        /// <summary>
        /// Builds a new VideoModeRequest on each read, so changing the returned object does not
        /// change the request; assign it back through the setter. Width and height are stored as
        /// text and copied only when they parse as integers, otherwise the VideoModeRequest keeps
        /// its own defaults. The aspect ratio is copied only when it is marked specified.
        /// </summary>
        public VideoModeRequest VideoModeRequest
        {
            get
            {
                var ret = new VideoModeRequest();
                if (Model.videomoderequest != null)
                {
                    var videomoderequest = Model.videomoderequest;
                    int width;
                    if (Int32.TryParse(videomoderequest.width, out width))
                        ret.Width = width;
                    int height;
                    if (Int32.TryParse(videomoderequest.height, out height))
                        ret.Height = height;
                    ret.FieldRate = videomoderequest.fieldrate;
                    if (videomoderequest.aspectratioSpecified)
                        ret.AspectRatio = videomoderequest.aspectratio;
                }
                return ret;
            }
            // Creates the video mode object when absent, writes width and height as decimal text
            // over any earlier text, and marks the field rate specified so it is serialized.
            set
            {
                if (Model.videomoderequest == null)
                    Model.videomoderequest = new snapshotrequestVideomoderequest();
                Model.videomoderequest.width = value.Width.ToString();
                Model.videomoderequest.height = value.Height.ToString();
                Model.videomoderequest.fieldrateSpecified = true;
                Model.videomoderequest.fieldrate = value.FieldRate;
            }
        }

        /// <summary>
        /// Starts from AllPixels, so an unset view, or one the switch does not list, reads as
        /// AllPixels.
        /// </summary>
        public SnapshotView SnapshotViewRequest
        {
            get
            {
                var snapshotView = SnapshotView.AllPixels;
                if (Model.snapshotdata != null && Model.snapshotdata.viewSpecified)
                {
                    switch (Model.snapshotdata.view)
                    {
                    case snapshotrequestSnapshotdataView.all:
                        snapshotView = SnapshotView.AllPixels;
                        break;
                    case snapshotrequestSnapshotdataView.fill:
                        snapshotView = SnapshotView.Fill;
                        break;
                    case snapshotrequestSnapshotdataView.key:
                        snapshotView = SnapshotView.Key;
                        break;
                    }
                }
                return snapshotView;
            }
            set
            {
                if (Model.snapshotdata == null)
                    Model.snapshotdata = new snapshotrequestSnapshotdata();
                Model.snapshotdata.viewSpecified = true;
                switch (value)
                {
                case SnapshotView.AllPixels:
                    Model.snapshotdata.view = snapshotrequestSnapshotdataView.all;
                    break;
                case SnapshotView.Fill:
                    Model.snapshotdata.view = snapshotrequestSnapshotdataView.fill;
                    break;
                case SnapshotView.Key:
                    Model.snapshotdata.view = snapshotrequestSnapshotdataView.key;
                    break;
                default:
                    throw new ArgumentException("Unknown SnapshotView value encountered.");
                }
            }
        }

        /// <summary>
        /// Checks only that the video mode object exists; its width and height may still be missing
        /// or fail to parse.
        /// </summary>
        public bool HasVideoMode
        {
            get
            {
                return Model.videomoderequest != null;
            }
        }

        /// <summary>
        /// Unlike the other yes/no flags, this one defaults to true. It reads false only when
        /// snapshotdata exists, ensurekey is marked specified and it holds a value other than yes.
        /// </summary>
        public bool EnsureKey
        {
            get
            {
                return
                    Model.snapshotdata == null ||
                    !Model.snapshotdata.ensurekeySpecified ||
                    Model.snapshotdata.ensurekey == YesNoType.yes;
            }
            set
            {
                if (Model.snapshotdata == null)
                    Model.snapshotdata = new snapshotrequestSnapshotdata();
                Model.snapshotdata.ensurekeySpecified = true;
                Model.snapshotdata.ensurekey = value ? YesNoType.yes : YesNoType.no;
            }
        }

        /// <summary>
        /// Defaults to false; reads true only when snapshotdata exists and the flag is both
        /// specified and yes.
        /// </summary>
        public bool PreferResizeOnViz
        {
            get
            {
                return
                    Model.snapshotdata != null &&
                    Model.snapshotdata.resizeonvizSpecified &&
                    Model.snapshotdata.resizeonviz == YesNoType.yes;
            }

            set
            {
                if (Model.snapshotdata == null)
                    Model.snapshotdata = new snapshotrequestSnapshotdata();
                Model.snapshotdata.resizeonvizSpecified = true;
                Model.snapshotdata.resizeonviz = value ? YesNoType.yes : YesNoType.no;
            }
        }

        public int Quality
        {
            get
            {
                // Worked cases: missing snapshotdata or text such as "abc" keeps 100, "0" or "-3"
                // becomes 100, "250" is cut to 100, and "75" reads as 75.
                int parsed = 100;
                int value;
                if (Model.snapshotdata != null &&
                    Int32.TryParse(Model.snapshotdata.quality, out value))
                {
                    parsed = value;
                }
                // Default and bound to appropriate minimum:
                if (parsed < 1)
                    parsed = 100;
                // Bound to appropriate maximum:
                else if (parsed > 100)
                    parsed = 100;
                return parsed;
            }
            // Stores any int as text without bounds, so the limits apply only on read: setting 0
            // reads back as 100.
            set
            {
                if (Model.snapshotdata == null)
                    Model.snapshotdata = new snapshotrequestSnapshotdata();
                Model.snapshotdata.quality = value.ToString();
            }
        }

        /// <summary>
        /// Overlay flag with the same default-false read and create-on-write setter as
        /// WantsBoundingBoxes.
        /// </summary>
        public bool KeyWarningOverlay
        {
            get
            {
                return
                    Model.overlay != null &&
                    Model.overlay.keywarningSpecified &&
                    Model.overlay.keywarning == YesNoType.yes;
            }

            set
            {
                if (Model.overlay == null)
                    Model.overlay = new snapshotrequestOverlay();
                Model.overlay.keywarningSpecified = true;
                Model.overlay.keywarning = value ? YesNoType.yes : YesNoType.no;
            }
        }

        /// <summary>
        /// Same overlay flag pattern, for the blank scene warning.
        /// </summary>
        public bool BlankSceneWarningOverlay
        {
            get
            {
                return
                    Model.overlay != null &&
                    Model.overlay.blankscenewarningSpecified &&
                    Model.overlay.blankscenewarning == YesNoType.yes;
            }
            set
            {
                if (Model.overlay == null)
                    Model.overlay = new snapshotrequestOverlay();
                Model.overlay.blankscenewarningSpecified = true;
                Model.overlay.blankscenewarning = value ? YesNoType.yes : YesNoType.no;
            }
        }

        /// <summary>
        /// Valid means the text parses as an int that is either -1 or positive; 0, any other
        /// negative number, empty text and non-numeric text are all invalid.
        /// </summary>
        public bool HasValidTimeoutSeconds
        {
            get
            {
                int timeoutsec;
                return (
                    Model.timeoutseconds != null &&
                    Int32.TryParse(Model.timeoutseconds, out timeoutsec) &&
                    (timeoutsec == -1 || 0 < timeoutsec));
            }
        }

        /// <summary>
        /// Returns -1 for a missing or invalid value, and -1 is also a valid stored value, so the
        /// result cannot tell the two apart. Examples: "30" gives 30, while "0" or "-5" give -1.
        /// The second TryParse runs only after validation, so it succeeds. The setter writes any
        /// int, so setting 0 reads back as -1.
        /// </summary>
        public int TimeoutSeconds
        {
            get
            {
                int timeoutsec = -1;
                if (HasValidTimeoutSeconds)
                    Int32.TryParse(Model.timeoutseconds, out timeoutsec);
                return timeoutsec;
            }
            set
            {
                Model.timeoutseconds = value.ToString();
            }
        }

        /// <summary>
        /// Internal access to the live model, not a copy; writes through it change this request
        /// directly.
        /// </summary>
        internal snapshotrequest Model
        {
            get
            {
                return model;
            }
        }

        /// <summary>
        /// Returns a copy of this request aimed at one jump position, so a single image can be
        /// asked for while the original request keeps its own item.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Null check performed by caller.")]
        public SnapshotRequest GetRequestWithSingleJump(
            JumpPosition pos)
        {
            var clone = Clone() as SnapshotRequest;
            // Anything but a single position (a missing item, an image set or a joined image) is
            // replaced by an empty single position, and an existing single position is reused and
            // overwritten. Only the clone is changed, never this request.
            if (!(clone.Model.Item is snapshotrequestPosition))
                clone.Model.Item = new snapshotrequestPosition();

            var position = clone.Model.Item as snapshotrequestPosition;
            // A JumpType outside the three cases leaves the position's current item and element
            // name as they were.
            switch (pos.JumpType)
            {
            case JumpType.AbsolutePosition:
                position.ItemElementName = ItemChoiceType.absoluteposition;
                position.Item = pos.AbsolutePosition;
                break;
            case JumpType.FPosition:
                position.ItemElementName = ItemChoiceType.fposition;
                // Stored as the int itself, as SetSingleImageRequest does; the fposition element
                // holds an int. ToInt also reads text back.
                position.Item = pos.FPosition;
                break;
            case JumpType.NamedPosition:
                position.ItemElementName = ItemChoiceType.namedposition;
                position.Item = pos.NamedPosition;
                break;
            }
            return clone;
        }

        /// <summary>
        /// Flattens the request's positions into one list in document order. A single-image request
        /// adds one entry, which is the default preview when the position or its item is missing.
        /// An image set adds one entry per item. A joined image adds the items of each set one
        /// after another, e.g. sets of 2 and 3 positions give 5 entries. Any other item type gives
        /// an empty list.
        /// </summary>
        public IList<JumpPosition> GetJumpPositions()
        {
            List<JumpPosition> list = new List<JumpPosition>();

            if (WantsSingleImage)
            {
                snapshotrequestPosition singlepos = Model.Item as snapshotrequestPosition;
                if (singlepos != null && singlepos.Item != null)
                {
                    // Uses the ItemChoiceType overload, which also turns an empty named position
                    // into the default preview.
                    list.Add(CreateJumpPosition(singlepos.Item, singlepos.ItemElementName));
                }
                else
                {
                    list.Add(JumpPosition.DefaultPreview);
                }
            }
            else if (WantsImageSet)
            {
                positionset imageset = Model.Item as positionset;
                if (imageset == null)
                    return list;
                int itemCount = imageset.Items.Length;
                for (int i = 0; i < itemCount; i++)
                {
                    // Items and ItemsElementName are parallel arrays: the name at index i tells
                    // how to read the item at index i. An unknown name gives a null entry.
                    list.Add(CreateJumpPosition(imageset.Items[i], imageset.ItemsElementName[i]));
                }
            }
            else if (WantsJoinedImage)
            {
                snapshotrequestJoinedimage joinedimage = Model.Item as snapshotrequestJoinedimage;
                if (joinedimage == null)
                    return list;
                // Each set has its own parallel arrays; the list does not record where one set
                // ends and the next begins.
                foreach (var set in joinedimage.positionset)
                {
                    int itemCount = set.Items.Length;
                    for (int i = 0; i <itemCount; i++)
                    {
                        list.Add(CreateJumpPosition(set.Items[i], set.ItemsElementName[i]));
                    }
                }
            }
            return list;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Exception is thrown.")]
        public void SetSingleImageRequest(JumpPosition position)
        {
            if (position == null)
                throw new ArgumentNullException("position");
            Model.Item = ConvertJumpPositionToSingleImageRequest(position);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Exception is thrown.")]
        public void SetImageSetRequest(ICollection<JumpPosition> positions)
        {
            if (positions == null)
                throw new ArgumentNullException("positions");
            var imageSet = new positionset();
            imageSet.Items = new Object[positions.Count];
            imageSet.ItemsElementName = new ItemsChoiceType[positions.Count];
            int index = 0;
            foreach (var jpos in positions)
            {
                if (jpos == null)
                    throw new ArgumentException("Null position encountered.");
                ExtractMultiItemInfoFromJumpPosition(
                    jpos, out imageSet.Items[index], out imageSet.ItemsElementName[index]);
                index++;
            }
            Model.Item = imageSet;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Exception is thrown.")]
        public void SetJoinedImageRequest(ICollection<ICollection<JumpPosition>> positions)
        {
            if (positions == null)
                throw new ArgumentNullException("positions");

            var joinedImages = new snapshotrequestJoinedimage();
            joinedImages.positionset = new positionset[positions.Count];
            {
                int positionSetIndex = 0;
                foreach (var positionSet in positions)
                {
                    if (positionSet == null)
                        throw new ArgumentException("Null position set encountered.");
                    var imageSet = new positionset();
                    imageSet.Items = new Object[positionSet.Count];
                    imageSet.ItemsElementName = new ItemsChoiceType[positionSet.Count];
                    joinedImages.positionset[positionSetIndex] = imageSet;

                    int posIndex = 0;
                    foreach (var jpos in positionSet)
                    {
                        if (jpos == null)
                            throw new ArgumentException("Null position encountered.");

                        ExtractMultiItemInfoFromJumpPosition(
                            jpos,
                            out imageSet.Items[posIndex],
                            out imageSet.ItemsElementName[posIndex]);
                        posIndex++;
                    }
                    positionSetIndex++;
                }
            }
            Model.Item = joinedImages;
        }

        /// <summary>
        /// Serializes the model as UTF-8 without a byte order mark.
        /// </summary>
        public string ToXml()
        {
            var stream = new MemoryStream();
            var encoding = new UTF8Encoding(false);
            var writer = new StreamWriter(stream, encoding);

            var serializer = new XmlSerializer(typeof(snapshotrequest));
            serializer.Serialize(writer, this.Model);

            // GetBuffer returns the whole internal buffer, which can be longer than the written
            // data, so only the first Length bytes are decoded.
            return encoding.GetString(stream.GetBuffer(), 0, (int)stream.Length);
        }

        /// <summary>
        /// Deep copy: UglyClone rebuilds the model through an XML round trip, so the clone shares
        /// no objects with this request.
        /// </summary>
        public object Clone()
        {
            return new SnapshotRequest(UglyClone(Model));
        }

        /// <summary>
        /// Copies the context entries into a new dictionary, so edits to it do not reach the
        /// request. Dictionary.Add throws ArgumentException on a repeated key and
        /// ArgumentNullException on a null key.
        /// </summary>
        public IDictionary<string, string> GetContext()
        {
            Dictionary<string, string> context = new Dictionary<string, string>();
            if (Model.context != null)
            {
                foreach (snapshotrequestEntry ent in Model.context)
                {
                    context.Add(ent.key, ent.value);
                }
            }
            return context;
        }

        /// <summary>
        /// Replaces the whole context with the dictionary's entries in its enumeration order. An
        /// empty dictionary leaves an empty entry array, not a missing context.
        /// </summary>
        public void SetContext(IDictionary<string, string> newContext)
        {
            Model.context = new snapshotrequestEntry[newContext.Count];

            int i = 0;
            foreach (KeyValuePair<string, string> kv in newContext)
            {
                Model.context[i++] = new snapshotrequestEntry()
                {
                    key = kv.Key,
                    value = kv.Value
                };
            }
        }

        /// <summary>
        /// Copies a model by serializing it to memory and reading it back. The stream is rewound
        /// first because Deserialize reads from the current position. Anything the serializer does
        /// not write is lost in the copy.
        /// </summary>
        internal static snapshotrequest UglyClone(snapshotrequest s)
        {
            var ms = new MemoryStream();
            var serializer = new XmlSerializer(typeof(snapshotrequest));
            serializer.Serialize(ms, s);
            ms.Position = 0;
            return serializer.Deserialize(ms) as snapshotrequest;
        }

        /// <summary>
        /// Reads one entry of a multi-position set. A null item becomes 0 for the numeric kinds, a
        /// named position can come back with a null name, and an unknown choice returns null.
        /// </summary>
        internal static JumpPosition CreateJumpPosition(object item, ItemsChoiceType jumpType)
        {
            switch (jumpType)
            {
            case ItemsChoiceType.absoluteposition:
                return new JumpPosition()
                {
                    JumpType = JumpType.AbsolutePosition,
                    AbsolutePosition = ToFloat(item),
                };
            case ItemsChoiceType.fposition:
                return new JumpPosition()
                {
                    JumpType = JumpType.FPosition,
                    FPosition = ToInt(item),
                };
            case ItemsChoiceType.namedposition:
                return new JumpPosition()
                {
                    JumpType = JumpType.NamedPosition,
                    NamedPosition = item as string,
                };
            }
            return null;
        }

        /// <summary>
        /// Single-position counterpart of the overload above. A null item, or a null or empty name,
        /// yields JumpPosition.DefaultPreview instead, and an unknown choice still returns null.
        /// </summary>
        internal static JumpPosition CreateJumpPosition(object item, ItemChoiceType jumpType)
        {
            if (item == null)
                return JumpPosition.DefaultPreview;

            switch (jumpType)
            {
            case ItemChoiceType.absoluteposition:
                return new JumpPosition()
                {
                    JumpType = JumpType.AbsolutePosition,
                    AbsolutePosition = ToFloat(item),
                };
            case ItemChoiceType.fposition:
                return new JumpPosition()
                {
                    JumpType = JumpType.FPosition,
                    FPosition = ToInt(item),
                };
            case ItemChoiceType.namedposition:
                if (String.IsNullOrEmpty(item as string))
                    return JumpPosition.DefaultPreview;
                return new JumpPosition()
                {
                    JumpType = JumpType.NamedPosition,
                    NamedPosition = item as string,
                };
            }
            return null;
        }

        /// <summary>
        /// Accepts a double, a float, or text that Single.Parse can read; Single.Parse throws
        /// FormatException on other text. A double is narrowed to float, so precision beyond float
        /// is lost. Any other type throws.
        /// </summary>
        internal static float ToFloat(object item)
        {
            if (item == null)
            {
                return 0f;
            }
            else if (item is double)
            {
                return (float)((double)item);
            }
            else if (item is float)
            {
                return (float)item;
            }
            else if (item is String)
            {
                return Single.Parse(item as string);
            }
            throw new Exception("Cannot convert " + item + " of type " + item.GetType() + " to float.");
        }

        /// <summary>
        /// Accepts long, int or text. Text goes through Int32.Parse, which throws on non-numeric
        /// text or on values outside the int range. Any other type throws.
        /// </summary>
        internal static int ToInt(object item)
        {
            if (item == null)
            {
                return 0;
            }
            else if (item is long)
            {
                return (int)((long)item);
            }
            else if (item is int)
            {
                return (int)item;
            }
            else if (item is String)
            {
                return Int32.Parse(item as string);
            }
            throw new Exception("Cannot convert " + item + " of type " + item.GetType() + " to int.");
        }

        /// <summary>
        /// Builds a fresh single-position item for SetSingleImageRequest, storing the value
        /// unconverted under the matching element name. Any other jump type throws
        /// ArgumentException.
        /// </summary>
        private static snapshotrequestPosition ConvertJumpPositionToSingleImageRequest(JumpPosition jumpPosition)
        {
            switch (jumpPosition.JumpType)
            {
            case JumpType.AbsolutePosition:
                return new snapshotrequestPosition()
                {
                    Item = jumpPosition.AbsolutePosition,
                    ItemElementName = ItemChoiceType.absoluteposition,
                };
            case JumpType.FPosition:
                return new snapshotrequestPosition()
                {
                    Item = jumpPosition.FPosition,
                    ItemElementName = ItemChoiceType.fposition,
                };
            case JumpType.NamedPosition:
                return new snapshotrequestPosition()
                {
                    Item = jumpPosition.NamedPosition,
                    ItemElementName = ItemChoiceType.namedposition,
                };
            }
            throw new ArgumentException("Unknown jump type encountered.");
        }

        /// <summary>
        /// Multi-item counterpart used by both set builders. It returns the raw value together with
        /// the ItemsChoiceType name that has to sit at the same index in the set's parallel arrays.
        /// </summary>
        private static void ExtractMultiItemInfoFromJumpPosition(JumpPosition jumpPosition, out Object value, out ItemsChoiceType itemsChoiceType)
        {
            switch (jumpPosition.JumpType)
            {
            case JumpType.AbsolutePosition:
                value = jumpPosition.AbsolutePosition;
                itemsChoiceType = ItemsChoiceType.absoluteposition;
                return;
            case JumpType.FPosition:
                value = jumpPosition.FPosition;
                itemsChoiceType = ItemsChoiceType.fposition;
                return;
            case JumpType.NamedPosition:
                value = jumpPosition.NamedPosition;
                itemsChoiceType = ItemsChoiceType.namedposition;
                return;
            }
            throw new ArgumentException("Unknown jump type encountered.");
        }
    }
}
