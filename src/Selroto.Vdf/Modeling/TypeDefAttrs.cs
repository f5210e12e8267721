namespace Selroto.Vdf.Modeling
{
    /// <summary>
    /// Defines common properties in a <see cref="TypeDef"/>.
    /// </summary>
    /// <remarks>
    /// We define a small class to enable easier creation of <see cref="TypeDef"/> instances.
    /// This class does not contain any logic or arguments checks at all.
    /// </remarks>
    public class TypeDefAttrs
    {
        /// <summary>
        /// Creates a new <see cref="TypeDefAttrs"/> instance.
        /// </summary>
        /// <param name="mediaType">The media type.</param>
        /// <param name="xsdType">The XSD type name.</param>
        /// <param name="uriMediaRange">The URI media range.</param>
        /// <param name="maxLength">The maximum length of the value.</param>
        public TypeDefAttrs(string mediaType, string xsdType = null, string uriMediaRange = null, int maxLength = -1)
        {
            MediaType = mediaType;
            XsdType = xsdType;
            UriMediaRange = uriMediaRange;
            // The default of -1 is stored as given; no check is made here.
            MaxLength = maxLength;

            // Set default image constraints
            MaxAspectRatio = TypeDef.DefaultMaxAspectRatio;
            MinAspectRatio = TypeDef.DefaultMinAspectRatio;
            MinSizePixels = TypeDef.DefaultMinSizePixels;

            MaximumCount = TypeDef.DefaultMaximumCount;
            MinimumCount = TypeDef.DefaultMinimumCount;
            UniquePayloads = false;
        }

        /// <summary>
        /// Creates a new <see cref="TypeDefAttrs"/> instance, this constructor is mean to be used with 
        /// media types that represent images.
        /// </summary>
        /// <param name="mediaType">The media type.</param>
        /// <param name="imageconstraints">The minimum, maximum aspect ratio and minimum image size.</param>
        /// <param name="xsdType">The XSD type name.</param>
        /// <param name="uriMediaRange">The URI media range.</param>
        /// <param name="maxLength">The maximum length of the value.</param>
        /// <param name="listConstraints">The minimum and maximum count and should the value list contain unique values.</param>
        public TypeDefAttrs(string mediaType, ImageSizeConstraints imageconstraints, string xsdType = null, string uriMediaRange = null, int maxLength = -1, ListConstraints listConstraints = null)
            : this(mediaType, xsdType, uriMediaRange, maxLength)
        {
            // A null argument leaves the defaults set by the chained constructor in place.
            if (imageconstraints != null)
            {
                MaxAspectRatio = imageconstraints.MaxAspectRatio;
                MinAspectRatio = imageconstraints.MinAspectRatio;
                MinSizePixels = imageconstraints.MinSizePixels;
            }

            // Count and uniqueness are taken as a group: either all three come from the argument
            // or all keep their defaults.
            if (listConstraints != null)
            {
                MaximumCount = listConstraints.MaximumCount;
                MinimumCount = listConstraints.MinimumCount;
                UniquePayloads = listConstraints.UniquePayloads;
            }
        }

        /// <summary>
        /// Creates a new <see cref="TypeDefAttrs"/> instance, this constructor is mean to be used with 
        /// media types that represent images.
        /// </summary>
        /// <param name="mediaType">The media type.</param>
        /// <param name="mode">The feed select mode.</param>
        /// <param name="linkRel">Link rel if the mode is set to link, otherwise null.</param>
        /// <param name="imageconstraints">The minimum, maximum aspect ratio and minimum image size.</param>
        /// <param name="xsdType">The XSD type name.</param>
        /// <param name="uriMediaRange">The URI media range.</param>
        /// <param name="maxLength">The maximum length of the value.</param>
        /// <param name="listConstraints">The minimum and maximum count and should the value list contain unique values.</param>
        public TypeDefAttrs(string mediaType, FeedSelectMode mode, string linkRel = null, ImageSizeConstraints imageconstraints = null, string xsdType = null, string uriMediaRange = null, int maxLength = -1, ListConstraints listConstraints = null)
            : this(mediaType, imageconstraints, xsdType, uriMediaRange, maxLength, listConstraints)
        {
            // The check runs after both properties are set; a non-Link mode keeps whatever link
            // relation was given.
            FeedSelectMode = mode;

            FeedSelectLinkRel = linkRel;
            // Same rule as CollectionSource: Link mode needs a non-empty link relation.
            if (FeedSelectMode == FeedSelectMode.Link && string.IsNullOrEmpty(linkRel))
            {
                throw new System.ArgumentException("LinkRel can not be empty when the FeedSelectMode is set to Link.");
            }
        }

        #region options

        /// <summary>
        /// Size in pixels that the files have to at least meet for total height or width.
        /// Only applies if media type is an image.
        /// </summary>
        /// <value>Minimum picture size (width or height) in pixels.</value>
        public int MinSizePixels { get; set; }

        /// <summary>
        /// Size of the image, expressed as a ratio, that the pictures must at least meet.
        /// The ratio is calculated as picture width divided by picture height.  
        /// For example a minmal aspect ratio of 1.5 indicates that the picture width 
        /// must be at least 1.5 times larget than the height.
        /// </summary>
        /// <value>Minimum aspect ratio.</value>
        public double MinAspectRatio { get; set; }

        /// <summary>
        /// Maximum picture size in aspect.
        /// </summary>
        /// <value>Maximum aspect ratio of the picture, specified as width divided by height.</value>
        public double MaxAspectRatio { get; set; }
        #endregion

        #region properties

        /// <summary>
        /// MIME type for the type.
        /// For example "Text", "Uri", "Image", "Plugin", "Contents".
        /// </summary>
        /// <value>MIME type for the type.</value>
        public string MediaType { get; private set; }

        /// <summary>
        /// Name of the corresponding XSD type for this type, or a null reference if none.
        /// </summary>
        /// <value>Corresponding XML schema type.</value>
        public string XsdType { get; private set; }

        /// <summary>
        /// String identifier for the valid URI scheme or media range, 
        /// such as "admin:///" or "plugin:///". Use a null reference if there is no constraint on the URI scheme.
        /// </summary>
        /// <value>A string identifier for valid URI scheme or medi range constraint.</value>
        public string UriMediaRange { get; private set; }

        /// <summary>
        /// Maximum length of the value.
        /// </summary>
        /// <value>Maximum value length.</value>
        public int MaxLength { get; private set; }

        /// <summary>
        /// Get the feed select mode.
        /// </summary>
        /// <value>
        /// The feed select mode.
        /// </value>
        public FeedSelectMode FeedSelectMode { get; private set; }

        /// <summary>
        /// Get the link rel to use with the feed select mode.  Set to null
        /// if the mode is not set to Link.
        /// </summary>
        /// <value>
        /// The link rel.
        /// </value>
        public string FeedSelectLinkRel { get; private set; }

        /// <summary>
        /// Gets the minimum count if <value>MediaType</value> is set to <value>Contents</value>.  
        /// >= 0
        /// </summary>
        /// <value>
        /// The minimum count of a list/scene.
        /// </value>
        public int MinimumCount { get; private set; }

        /// <summary>
        /// Gets the maximum count if <value>MediaType</value> is set to <value>Contents</value>.
        /// </summary>
        /// <value>
        /// The maximum count of a list/scene.
        /// </value>
        public int MaximumCount { get; private set; }

        /// <summary>
        /// Gets a value indicating whether to enforce unique values per <value>MediaType</value>
        /// in a list/scene.
        /// </summary>
        /// <value>
        ///   <c>true</c> if unique payloads; otherwise, <c>false</c>.
        /// </value>
        public bool UniquePayloads { get; private set; }
        #endregion
    }
}
