using System;
using System.Linq;
using System.Xml.Linq;

namespace Selroto.Vdf.Serializing
{
    /// <summary>
    /// Writes <see cref="Payload"/> and <see cref="Field"/> instances as payload XML.
    /// </summary>
    internal static class PayloadBuilder
    {
        /// <summary>
        /// Builds the payload element: the model reference, the fields and the extension elements.
        /// </summary>
        public static XElement BuildPayloadElement(Payload payload)
        {
            var element = new XElement(VdfConstants.PayloadTag);
            if (payload.ModelUri != null)
            {
                element.SetAttributeValue(VdfConstants.ModelAttr, UriText(payload.ModelUri));
            }
            foreach (var field in payload.Fields)
            {
                element.Add(BuildFieldElement(field));
            }
            AddExtensions(element, payload);
            return element;
        }

        /// <summary>
        /// Writes the field into the parent, replacing the parent's field element of the same
        /// name if it has one.
        /// </summary>
        public static void UpdateFieldElement(XContainer parent, Field field)
        {
            var newElem = BuildFieldElement(field);
            var oldElem = parent.Elements(VdfConstants.FieldTag).FirstOrDefault(e => e.NameAttribute() == field.Name);
            if (oldElem != null)
            {
                oldElem.ReplaceWith(newElem);
            }
            else
            {
                parent.Add(newElem);
            }
        }

        /// <summary>
        /// Builds the field element: id, annotation, the value (text, or an element when the value
        /// is XML) or the list rows, sub fields, origin and extension elements.
        /// </summary>
        public static XElement BuildFieldElement(Field field)
        {
            var element = new XElement(VdfConstants.FieldTag, new XAttribute(VdfConstants.NameAttr, field.Name));
            if (field.Id != null)
            {
                element.SetAttributeValue(VdfConstants.IdAttr, field.Id);
            }

            var annotation = field.Annotation;
            if (annotation.IsSpecified)
            {
                var annotationElem = new XElement(VdfConstants.AnnotationTag);
                if (annotation.TipSpecified) annotationElem.SetAttributeValue(VdfConstants.TipAttr, annotation.Tip);
                if (annotation.VisibilitySpecified) annotationElem.SetAttributeValue(VdfConstants.VisibilityAttr, VdfConvert.VisibilityValues[(int)annotation.Visibility]);
                if (annotation.EditableSpecified) annotationElem.SetAttributeValue(VdfConstants.EditableAttr, annotation.Editable ? "true" : "false");
                element.Add(annotationElem);
            }

            var scalar = field as ScalarField;
            if (scalar != null && scalar.Value != null)
            {
                var value = scalar.Value;
                // An XML value is written as its element; text that is no element (for example an
                // old plain value in an asset field) stays text.
                if (scalar.IsXml && value.TrimStart().StartsWith("<", StringComparison.Ordinal))
                {
                    element.Add(new XElement(VdfConstants.ValueTag, XElement.Parse(value)));
                }
                else
                {
                    element.Add(new XElement(VdfConstants.ValueTag, value));
                }
            }

            var list = field as ListField;
            if (list != null)
            {
                element.Add(new XElement(VdfConstants.ListTag, list.Rows.Select(BuildPayloadElement)));
            }

            foreach (var subField in field.Fields)
            {
                element.Add(BuildFieldElement(subField));
            }

            if (field.Origin != null)
            {
                element.Add(new XElement(VdfConstants.OriginTag, new XAttribute(VdfConstants.HrefAttr, UriText(field.Origin))));
            }
            AddExtensions(element, field);
            return element;
        }

        private static void AddExtensions(XElement element, FieldComposite composite)
        {
            foreach (var extension in composite.Extensions)
            {
                element.Add(XElement.Load(extension.Reader));
            }
        }

        private static string UriText(Uri uri)
        {
            return uri.IsAbsoluteUri ? uri.AbsoluteUri : uri.OriginalString;
        }
    }
}
