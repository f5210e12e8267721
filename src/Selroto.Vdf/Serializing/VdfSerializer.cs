using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Serializing
{
    /// <summary>
    /// Reads and writes VDF models, payloads and fields as XML.
    /// </summary>
    public static class VdfSerializer
    {
        /// <summary>
        /// Reads an unbound payload. The model reference and relative hrefs are resolved against
        /// the reader's base URI, which also becomes the payload's base URI.
        /// </summary>
        /// <param name="reader">A reader at the start of a document or of a payload element.</param>
        public static Payload ReadPayload(XmlReader reader)
        {
            var baseUri = ReadBaseUri(reader);
            return new PayloadParser(baseUri).ParsePayload(XElement.Load(reader));
        }

        /// <summary>
        /// Writes the payload as a payload element.
        /// </summary>
        public static void WritePayload(Payload payload, XmlWriter writer)
        {
            if (payload == null) throw new ArgumentNullException("payload");
            PayloadBuilder.BuildPayloadElement(payload).WriteTo(writer);
        }

        /// <summary>
        /// Reads a model; relative hrefs are resolved against the reader's base URI.
        /// </summary>
        /// <param name="reader">A reader at the start of a document or of a model element.</param>
        public static Model ReadModel(XmlReader reader)
        {
            var baseUri = ReadBaseUri(reader);
            return new ModelParser(baseUri).ParseModel(XElement.Load(reader));
        }

        /// <summary>
        /// Writes the model as a model element.
        /// </summary>
        public static void WriteModel(Model model, XmlWriter writer)
        {
            if (model == null) throw new ArgumentNullException("model");
            new ModelBuilder().BuildModelElement(model).WriteTo(writer);
        }

        /// <summary>
        /// Writes the model with an Atom link element added for each pair (rel, href).
        /// </summary>
        public static void WriteModelWithExtraLinks(Model model, XmlWriter writer, params KeyValuePair<string, Uri>[] links)
        {
            if (model == null) throw new ArgumentNullException("model");
            // A copy, so the model's cached source element stays as it was.
            var element = new XElement(new ModelBuilder().BuildModelElement(model));
            foreach (var link in links)
            {
                element.Add(new XElement(VdfConstants.AtomNs + "link",
                    new XAttribute("rel", link.Key),
                    new XAttribute(VdfConstants.HrefAttr, link.Value == null ? string.Empty : link.Value.ToString())));
            }
            element.WriteTo(writer);
        }

        /// <summary>
        /// Writes a field definition on its own, with its type written inline.
        /// </summary>
        public static void WriteFieldDef(FieldDef fieldDef, XmlWriter writer)
        {
            if (fieldDef == null) throw new ArgumentNullException("fieldDef");
            new ModelBuilder(true).BuildFieldDefElement(fieldDef).WriteTo(writer);
        }

        /// <summary>
        /// Writes a field as a field element.
        /// </summary>
        public static void WriteField(Field field, XmlWriter writer)
        {
            if (field == null) throw new ArgumentNullException("field");
            PayloadBuilder.BuildFieldElement(field).WriteTo(writer);
        }

        /// <summary>
        /// Reads a field element and merges it into the field; the field read wins.
        /// </summary>
        /// <exception cref="ArgumentException">The field read has another name.</exception>
        public static void MergeField(Field field, XmlReader reader)
        {
            if (field == null) throw new ArgumentNullException("field");
            var baseUri = ReadBaseUri(reader);
            field.Merge(new PayloadParser(baseUri).ParseField(XElement.Load(reader)));
        }

        /// <summary>
        /// Reads the scene information of a model.
        /// </summary>
        public static ISceneInfoBase ReadSceneInfo(XElement sceneInfoElement)
        {
            return new SceneInfoModel { ScenePath = sceneInfoElement.ChildValueIfExists(VdfConstants.ScenePathTag, null) };
        }

        private static Uri ReadBaseUri(XmlReader reader)
        {
            if (reader == null) throw new ArgumentNullException("reader");
            reader.MoveToContent();
            return string.IsNullOrEmpty(reader.BaseURI) ? null : new Uri(reader.BaseURI, UriKind.RelativeOrAbsolute);
        }
    }
}
