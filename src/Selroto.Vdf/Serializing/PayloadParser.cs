using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Selroto.Vdf.Serializing
{
    /// <summary>
    /// Reads payload XML into unbound <see cref="Payload"/> and <see cref="Field"/> instances.
    /// Relative hrefs are resolved against the base URI given at construction.
    /// </summary>
    internal class PayloadParser
    {
        private readonly Uri baseUri;

        public PayloadParser(Uri baseUri)
        {
            this.baseUri = baseUri;
        }

        /// <summary>
        /// Makes a URI from an href: null stays null, a relative href is resolved against the base
        /// URI when there is one.
        /// </summary>
        public static Uri BuildUri(Uri baseUri, string href)
        {
            if (href == null) return null;
            var uri = new Uri(href, UriKind.RelativeOrAbsolute);
            if (!uri.IsAbsoluteUri && baseUri != null && baseUri.IsAbsoluteUri)
            {
                return new Uri(baseUri, uri);
            }
            return uri;
        }

        /// <summary>
        /// Reads a payload element: its model reference, fields and extension elements.
        /// </summary>
        public Payload ParsePayload(XElement payloadElem)
        {
            if (payloadElem.Name != VdfConstants.PayloadTag)
                throw new ArgumentException("Expected a payload element but found '" + payloadElem.Name + "'.", "payloadElem");

            var payload = new Payload(ParseSubFields(payloadElem))
            {
                BaseUri = baseUri,
                ModelUri = BuildUri(baseUri, payloadElem.AttrIfExists(VdfConstants.ModelAttr, null))
            };
            foreach (var extension in ParseExtensionElements(payloadElem))
            {
                payload.Extensions.Add(extension);
            }
            return payload;
        }

        /// <summary>
        /// Reads a field element: a list field when it holds a list element, else a scalar field
        /// with its value and sub fields; then its id, origin, annotation and extension elements.
        /// </summary>
        public Field ParseField(XElement fieldElem)
        {
            Field field;
            var listElem = fieldElem.Element(VdfConstants.ListTag);
            if (listElem != null)
            {
                field = new ListField(fieldElem.NameAttribute(), listElem.Elements(VdfConstants.PayloadTag).Select(ParsePayload).ToList());
            }
            else
            {
                var scalar = new ScalarField(fieldElem.NameAttribute());
                bool isXml;
                var value = fieldElem.ChildValueAsStringOrXmlStringIfExists(VdfConstants.ValueTag, out isXml);
                if (isXml)
                {
                    scalar.SetXmlValue(value);
                }
                else
                {
                    scalar.Value = value;
                }
                foreach (var subField in ParseSubFields(fieldElem))
                {
                    scalar.Fields.Add(subField);
                }
                field = scalar;
            }

            field.Id = fieldElem.AttrIfExists(VdfConstants.IdAttr, null);
            var originElem = fieldElem.Element(VdfConstants.OriginTag);
            if (originElem != null)
            {
                field.Origin = BuildUri(baseUri, originElem.AttrIfExists(VdfConstants.HrefAttr, null));
            }
            var annotationElem = fieldElem.Element(VdfConstants.AnnotationTag);
            if (annotationElem != null)
            {
                ParseAnnotation(field.Annotation, annotationElem, null);
            }
            foreach (var extension in ParseExtensionElements(fieldElem))
            {
                field.Extensions.Add(extension);
            }
            return field;
        }

        /// <summary>
        /// Reads the field elements directly below the element.
        /// </summary>
        public IList<Field> ParseSubFields(XElement parentElem)
        {
            return parentElem.Elements(VdfConstants.FieldTag).Select(ParseField).ToList();
        }

        /// <summary>
        /// Reads the value element below the element: its text, or its single child element as
        /// XML text. Null when there is no value element.
        /// </summary>
        public string ParseValue(XElement parentElem)
        {
            bool isXml;
            return parentElem.ChildValueAsStringOrXmlStringIfExists(VdfConstants.ValueTag, out isXml);
        }

        /// <summary>
        /// Copies the child elements outside the VDF namespace as extensions.
        /// </summary>
        public IList<VdfElementExtension> ParseExtensionElements(XElement parentElem)
        {
            return parentElem.Elements()
                .Where(child => child.Name.NamespaceName != VdfConstants.VdfNs)
                .Select(child => new VdfElementExtension(child.CreateReader()))
                .ToList();
        }

        /// <summary>
        /// Sets tip, visibility and editability on the target from the element's attributes;
        /// those missing come from the fallback annotation, if one is given.
        /// </summary>
        public void ParseAnnotation(FieldAnnotation target, XElement annotatedElem, FieldAnnotation fallback)
        {
            var tip = annotatedElem.AttrIfExists(VdfConstants.TipAttr, null);
            if (tip != null)
            {
                target.Tip = tip;
            }
            else if (fallback != null && fallback.Tip != null)
            {
                target.Tip = fallback.Tip;
            }

            var visibility = annotatedElem.AttrIfExists(VdfConstants.VisibilityAttr, null);
            if (visibility != null)
            {
                target.Visibility = VdfConvert.ToVisibility(visibility);
            }
            else if (fallback != null)
            {
                target.Visibility = fallback.Visibility;
            }

            var editable = annotatedElem.AttrIfExists(VdfConstants.EditableAttr, null);
            if (editable != null)
            {
                target.Editable = VdfConvert.ToBoolean(editable);
            }
            else if (fallback != null)
            {
                target.Editable = fallback.Editable;
            }
        }
    }
}
