using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;

namespace Selroto.Vdf.Modeling
{
    public sealed class TypeDef
    {
        /// <summary>
        /// -1 means no constraint. Each Default value equals its NoConstraint value, so an
        /// unspecified constraint is unconstrained.
        /// </summary>
        public static readonly int NoConstraintValueMaxLength = -1;
        public static readonly int NoConstraintValueMaximumCount = -1;
        public static readonly int NoConstraintValueMinimumCount = -1;
        public static readonly double NoConstraintValueMaxAspectRatio = -1d;
        public static readonly double NoConstraintValueMinAspectRatio = -1d;
        public static readonly int NoConstraintValueMinSizePixels = -1;

        public static readonly int DefaultMaxLength = NoConstraintValueMaxLength;
        public static readonly int DefaultMaximumCount = NoConstraintValueMaximumCount;
        public static readonly int DefaultMinimumCount = NoConstraintValueMinimumCount;
        public static readonly double DefaultMaxAspectRatio = NoConstraintValueMaxAspectRatio;
        public static readonly double DefaultMinAspectRatio = NoConstraintValueMinAspectRatio;
        public static readonly int DefaultMinSizePixels = NoConstraintValueMinSizePixels;

        public static readonly TypeDef Plaintext = new TypeDef(new TypeDefAttrs("text/plain", "string"));
        public static readonly TypeDef Bool = new TypeDef(new TypeDefAttrs("text/plain", "boolean"));
        public static readonly TypeDef Int = new TypeDef(new TypeDefAttrs("text/plain", "integer"));
        public static readonly TypeDef DateTime = new TypeDef(new TypeDefAttrs("text/plain", "dateTime"));
        public static readonly TypeDef RelativeDateTime = new TypeDef(new TypeDefAttrs("text/plain", "relativedatetime"));

        public static readonly TypeDef NumericExpression = new TypeDef(new TypeDefAttrs("text/plain", "numericexpression"));
        public static readonly TypeDef Empty = new TypeDef(new TypeDefAttrs(null));

        /// <summary>
        /// The type definition for audio assets.
        /// </summary>
        public static readonly TypeDef AssetAudio =
            new TypeDef(new TypeDefAttrs("application/atom+xml;type=entry;media=audio"));
        /// <summary>
        /// The type definition for image assets.
        /// </summary>
        public static readonly TypeDef AssetImage =
            new TypeDef(new TypeDefAttrs("application/atom+xml;type=entry;media=image"));
        /// <summary>
        /// The type definition for video assets.
        /// </summary>
        public static readonly TypeDef AssetVideo =
            new TypeDef(new TypeDefAttrs("application/atom+xml;type=entry;media=video"));

        #region String valued properties, read-only.

        /// <summary>
        /// Gets the MIME type of values of this definition, where such applies.
        /// </summary>
        /// <value>The type of the media.</value>
        public string MediaType
        {
            get
            {
                return mediaType;
            }

            private set
            {
                mediaType = value;
                // IsXml is kept in step with MediaType through this setter, so MediaType must
                // always be assigned through the property and never through the field.
                IsXml = !string.IsNullOrEmpty(mediaType) && mediaType.StartsWith("application/atom+xml");
            }
        }

        /// <summary>
        /// Gets the XSD type, where such applies.
        /// </summary>
        public string XsdType { get; private set; }

        /// <summary>
        /// Gets the URI media range, where such applies.
        /// </summary>
        /// <value>The URI media range.</value>
        public string UriMediaRange { get; private set; }

        #endregion

        /// <summary>
        /// Gets a value Model of the rows in this table, where such applies.
        /// </summary>
        public Model RowModel { get; private set; }

        public Regex Regex { get; private set; }

        /// <summary>
        /// Gets the maximum length of allowed values of this type definition, where
        /// that applies. -1 denotes no value in this property, and a literal
        /// value of the property may not be this value, normally.
        /// </summary>
        /// <value>The length of the maximum.</value>
        public int MaxLength { get; private set; }

        /// <summary>
        /// Gets a maximum number of values allowed by this type definition, where
        /// that applies. -1 denotes no value in this property, and a literal
        /// value of the property may not be this value.
        /// </summary>
        /// <value>The maximum count.</value>
        public int MaximumCount { get; private set; }

        /// <summary>
        /// Gets a minimum number of values that this type definition is to accept, whereever
        /// that applies. -1 denotes no value in this property, and a literal
        /// value of the property may not be this value.
        /// </summary>
        /// <value>The minimum count.</value>
        public int MinimumCount { get; private set; }

        /// <summary>
        /// Gets a value indicating that if MaximumCount is more than one, then
        /// all values of a field with this definition must be unique.
        /// </summary>
        /// <value><c>true</c> if unique payloads are required; otherwise, <c>false</c>.</value>
        public bool UniquePayloads { get; private set; }

        /// <summary>
        /// Gets a value indicating the choice that this type definition has where
        /// that applies.
        /// </summary>
        public Choice Choice { get; private set; }

        public double MaxAspectRatio { get; private set; }
        public double MinAspectRatio { get; private set; }
        public int MinSizePixels { get; private set; }

        /// <summary>
        /// Gets the mode that should be used when showing a list of feed items that the user can choose from.
        /// </summary>
        /// <value>The feed select mode.</value>
        public FeedSelectMode FeedSelectMode { get; private set; }

        /// <summary>
        /// Gets the link rel of the feed elements that have been selected.
        /// </summary>
        /// <value>The feed select link rel.</value>
        public string FeedSelectLinkRel { get; private set; }

        public bool IsXml { get; private set; }


        internal string Name { get; set; }

        public override string ToString()
        {
            string strType = string.Empty;
            if (!string.IsNullOrEmpty(MediaType))
            {
                strType = "Media Type: " + MediaType;
            }
            if (!string.IsNullOrEmpty(XsdType))
            {
                if (strType != string.Empty)
                {
                    strType += ", ";
                }
                strType = strType + "XSD Type: " + XsdType;
            }
            string restriction = string.Empty;
            if (Choice != null)
            {
                restriction = Choice.ToString();
            }
            else if (RowModel != null)
            {
	            restriction = "Columns: " + DotNet35Backport.StringJoin(", ", RowModel.FieldDefinitions);
            }
            else if (Regex != null)
            {
                restriction = "Regex: " + Regex;
            }
            if (restriction != string.Empty && strType != string.Empty)
            {
                restriction = ", " + restriction;
            }
            // Produces output such as "Type: Media Type: text/plain, XSD Type: string, Regex:
            // ^a$". Only one restriction is shown: choice first, then row model, then regex.
            return "Type: " + strType + restriction;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeDef"/> class.
        /// </summary>
        /// <param name="attrs">The proposed set of attributes of the resulting type definition.</param>
		public TypeDef(TypeDefAttrs attrs)
        {
            // Without attrs the type is plain text with every constraint at -1. XsdType stays
            // null, and FeedSelectMode keeps the enum's default value.
            if (attrs == null)
            {
                MediaType = "text/plain";
                MaxLength = DefaultMaxLength;
                MaximumCount = DefaultMaximumCount;
                MinimumCount = DefaultMinimumCount;
                MaxAspectRatio = DefaultMaxAspectRatio;
                MinAspectRatio = DefaultMinAspectRatio;
                MinSizePixels = DefaultMinSizePixels;
                return;
            }
			MediaType = attrs.MediaType;
	        XsdType = attrs.XsdType;
	        UriMediaRange = attrs.UriMediaRange;
	        MaxLength = attrs.MaxLength;
	        MaximumCount = attrs.MaximumCount;
	        MinimumCount = attrs.MinimumCount;
	        UniquePayloads = attrs.UniquePayloads;
	        MaxAspectRatio = attrs.MaxAspectRatio;
	        MinAspectRatio = attrs.MinAspectRatio;
	        MinSizePixels = attrs.MinSizePixels;
	        FeedSelectMode = attrs.FeedSelectMode;
	        FeedSelectLinkRel = attrs.FeedSelectLinkRel;
        }

        public TypeDef(Choice choice, TypeDefAttrs attrs = null, Regex regex = null) : this(attrs)
        {
            if (choice == null)
            {
                throw new ArgumentNullException("choice", "Creating a type definition for a choice should always supply an instance.");   
            }
            Regex = regex;
            Choice = choice;
            // The collection source's mode, when specified, overrides the mode from attrs, and its
            // link rel is taken together with it.
            if (Choice.CollectionSource != null && choice.CollectionSource.Mode != FeedSelectMode.NotSpecified)
            {
                if (FeedSelectMode != choice.CollectionSource.Mode)
                {
                    FeedSelectMode = choice.CollectionSource.Mode;
                    FeedSelectLinkRel = choice.CollectionSource.LinkRel;
                }
            }
        }

        public TypeDef(Regex regex, TypeDefAttrs attrs = null)
            : this(attrs)
        {
            if (regex == null)
            {
                throw new ArgumentNullException("regex", "Creating a type definition for a regular expression should always supply an instance.");
            }
            Regex = regex;
        }

        public TypeDef(IEnumerable<FieldDef> columnDefinitions, TypeDefAttrs attrs = null)
            : this(attrs)
        {
            if (columnDefinitions == null)
            {
                throw new ArgumentNullException("columnDefinitions", "Creating a type definition with a list definition should supply column definitions.");
            }
            // Cleared after the chained constructor has set it from attrs, which also resets IsXml
            // to false.
            MediaType = null;  // List definitions do not have a type.
            // Wrapping the columns in a Model validates them, so a bad FeedSelectMode in a column
            // throws here.
            RowModel = new Model(columnDefinitions);
        }

        public ListConstraints ListConstraints
        {
            get { return new ListConstraints(MaximumCount, MinimumCount, UniquePayloads); }
        }

        private string mediaType;

        /// <summary>
        /// Returns a copy of this instance with loose restrictions.
        /// </summary>
        /// <returns></returns>
        public TypeDef LooseRestriction()
        {
            // Drops the choice and the feed selection but keeps the regex. Count and uniqueness
            // limits are not carried over by GetTypeDefAttrs.
            if (Choice != null || FeedSelectMode != FeedSelectMode.NotSpecified)
            {
                if (Regex != null)
                {
                    return new TypeDef(Regex, GetTypeDefAttrs(FeedSelectMode.NotSpecified, null));
                }
                return new TypeDef(GetTypeDefAttrs(FeedSelectMode.NotSpecified, null));
            }
            // Returns the same instance rather than a copy when there is nothing to loosen.
            return this;
        }

        /// <summary>
        /// Returns a copy of this instance restricted by the given choice.
        /// </summary>
        /// <param name="choice">A new choice to restrict this type definition by.</param>
        /// <returns>A copy of this instance, but containing the specified choice restriction.</returns>
        public TypeDef RestrictBy(Choice choice)
        {
            var mode = FeedSelectMode;
            var linkRel = FeedSelectLinkRel;
            // A null choice is passed on to the choice constructor, which throws
            // ArgumentNullException.
            if (choice != null && choice.CollectionSource != null)
            {
                mode = choice.CollectionSource.Mode;
                linkRel = choice.CollectionSource.LinkRel;
            }
            return new TypeDef(choice, GetTypeDefAttrs(mode, linkRel), Regex);
        }

        /// <summary>
        /// Returns a copy of this instance, overriding current values of the specified restrictions with new given values.
        /// </summary>
        /// <param name="mode">A new feed select mode to be applied.</param>
        /// <param name="linkRel">A new feed select link rel to be applied.</param>
        public TypeDef RestrictBy(FeedSelectMode mode, string linkRel)
        {
	        var attrs = GetTypeDefAttrs(mode, linkRel);
            return Regex != null ? new TypeDef(Regex, attrs) : new TypeDef(attrs);
        }

        /// <summary>
        /// Passing any mode, even NotSpecified, replaces both mode and link rel. Row model, choice,
        /// counts and UniquePayloads are not included in the result.
        /// </summary>
        private TypeDefAttrs GetTypeDefAttrs(FeedSelectMode? overridingMode = null, string overridingLinkRel = null)
        {
            var imageSizeConstraint = new ImageSizeConstraints(MinSizePixels, MinAspectRatio, MaxAspectRatio);
            var effectiveMode = overridingMode.HasValue ? overridingMode.GetValueOrDefault() : FeedSelectMode;
            var effectiveLinkRel = overridingMode.HasValue ? overridingLinkRel : FeedSelectLinkRel;
            return new TypeDefAttrs(MediaType, effectiveMode, effectiveLinkRel, imageSizeConstraint, XsdType, UriMediaRange, MaxLength);
		}
    }
}
