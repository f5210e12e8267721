using System.Xml.Linq;

namespace Selroto.Vdf.Serializing
{
    public static class VdfConstants
    {
        /// <summary>
        /// The namespace for every VDF element, and the namespace an extension element may not use.
        /// </summary>
        public const string VdfNs = "http://www.selroto.com/types";
        public static readonly XNamespace VizNs = VdfNs;
        public static readonly XName PayloadTag = VizNs + "payload";
        public static readonly XName FieldTag = VizNs + "field";
        public static readonly XName TypeDefTag = VizNs + "typedef";

        public static readonly XName OriginTag = VizNs + "origin";

        /// <summary>
        /// type of content for binary data.
        /// </summary>
        public static readonly string MediaTypeAttr = "mediatype";

        public static readonly XName ValueTag = VizNs + "value";

        public static readonly XName MandatoryTag = VizNs + "mandatory";

        public static readonly string XsdTypeAttr = "xsdtype";
        public static readonly string UriMediaRangeAttr = "urimediarange";

        /// <summary>
        /// This attribute is used to specify to include extra resources that are needed
        /// for this document to be complete. Typically belonging in different namespaces.
        /// </summary>
        public static readonly string ScopeAttr = "scope";

        public static readonly string SrcAttr = "src";

        /// <summary>
        /// This is used to identify where the annotation should be used for
        /// </summary>
        public static readonly string SelectAttr = "select";

        public static readonly string LabelAttr = "label";

        /// <summary>
        /// Uses the xml:lang attribute from the XML namespace, not the VDF namespace.
        /// </summary>
        public static readonly XName LanguageAttr = XNamespace.Xml + "lang";

        public static readonly string TipAttr = "tip";

        public static readonly string ModelAttr = "model";

        public static readonly XName ModelTag = VizNs + "model";

        public static readonly XName SchemaTag = VizNs + "schema";

        public static readonly string NameAttr = "name";

        public static readonly XName FieldDefTag = VizNs + "fielddef";

        public static readonly XName ChoiceTag = VizNs + "choice";

        public static readonly XName CollectionTag = VizNs + "collection";

        /// <summary>
        /// This is the type attribute for fields.
        /// </summary>
        public static readonly string LocalTypeAttr = "localtype";

        public static readonly XName SubChoiceTag = VizNs + "subchoice";

        /// <summary>
        /// Used to link documents together with other documents
        /// </summary>
        public static readonly string HrefAttr = "href";

        public static readonly string IdAttr = "id";

        /// <summary>
        /// This is currently a string containing one or more spaced-sepated link relations (here are a few: http://microformats.org/wiki/existing-rel-values )
        /// that indicate the semantics of the link.
        /// </summary>
        public static readonly string LinkRelAttr = "linkrel";

        public static readonly XName AlternativeTag = VizNs + "alternative";

        public static readonly XName PublishingVariableTag = VizNs + "publishingvariable";

        public static readonly XName IndexingVariableTag = VizNs + "indexingvariable";

        public static readonly XName ListDefTag = VizNs + "listdef";

        public static readonly XName ListTag = VizNs + "list";

        public static readonly XName UpdateServiceTag = VizNs + "updateservice";

        public static readonly XName RegExTag = VizNs + "regex";

        public static readonly XName MaxLengthTag = VizNs + "maxlength";
        public static readonly XName MaximumCount = VizNs + "maximumcount";
        public static readonly XName MinimumCount = VizNs + "minimumcount";

        /// <summary>
        /// Defines if the field contains only unique payloads, or it can contain duplicate payloads.
        /// </summary>
        public static readonly XName UniquePayloadsTag = VizNs + "uniquepayloads";

        public static readonly XName ImageSizeTag = VizNs + "imagesize";

        /// <summary>
        /// These three names are in no namespace, unlike the other tags here.
        /// </summary>
        public static readonly XName MinSizePixelsTag = (XName)"minpixels";

        public static readonly XName MinAspectRatioTag = (XName)"minaspectratio";

        public static readonly XName MaxAspectRatioTag = (XName)"maxaspectratio";

        public static readonly string VisibilityAttr = "visibility";

        public static readonly string EditableAttr = "contenteditable";

        public static readonly string MandatoryAttr = "mandatory";

        public static readonly string ErrorAttr = "error";

        public static readonly XName ActionTag = VizNs + "action";
        public static readonly XName AnnotationTag = VizNs + "annotation";
        public static readonly XName SceneInfoTag = VizNs + "sceneinfo";
        public static readonly XName ScenePathTag = VizNs + "scenepath";
        public static readonly XName ViewTag = VizNs + "view";
        public static readonly XName FieldRefTag = VizNs + "fieldref";

        // Impersonate Atom entry
        public static readonly XNamespace AtomNs = "http://www.w3.org/2005/Atom";
        public static readonly XName FromAtomTag = VizNs + "fromatom";
        public static readonly XName ApplySubfieldsTag = VizNs + "applysubfields";

        public static readonly string VdfPayloadMediaType = "application/vnd.selroto.payload+xml";
    }
}
