using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Extensions
{
    /// <summary>
    /// Extends the payload class with misc. methods.
    /// </summary>
    public static class PayloadExtensions
    {
        #region Get Auto Description

        /// <summary>
        /// Gets an automatically generated description for this payload.
        /// </summary>
        /// <param name="payload"></param>
        public static string GetAutoDescription(this Payload payload)
        {
            // Example: values "Hello", "42" and "true" come out as "Hello/42/true": text first,
            // then numbers, then booleans, each group sorted by field name.
            var fieldValues = from field in payload.Fields
                              // We must have a flat collection of fields, so let's go down to field level
                              from subField in GetScalarSubFields(field, payload)
                              let fieldValue = new
                              {
                                  name = subField.Name,
                                  value = ExtractFieldValue(subField, payload)
                              }
                              // Remove one-line non-text content (matrices, tuplets, enum,  names...)
                              where fieldValue.value != null && fieldValue.value.Trim() != string.Empty

                              // Force booleans and numbers last, as they are not very indicative of content
                              let priority = (fieldValue.value == "true" || fieldValue.value == "false") ? 2 :
                                                (double.TryParse(fieldValue.value, NumberStyles.Any, CultureInfo.InvariantCulture, out _) ? 1 : 0)
                              
                              // Sort by priority and then name
                              orderby priority ascending, fieldValue.name ascending
                              select fieldValue.value;
          
            // No usable value gives an empty string, not null.
            return string.Join("/", fieldValues);
                
        }

        /// <summary>
        /// Gets the scalar fields this field stands for. 
        /// </summary>
        /// <remarks>
        /// Non-scalar fields yield nothing. A scalar field without a value that holds sub fields 
        /// yields its scalar sub fields; any other scalar field yields itself.
        /// </remarks>
        private static IEnumerable<Field> GetScalarSubFields(Field field, Payload payload)
        {
            if (!(field is ScalarField))
            {
                return new Field[0];
            }

            // A scalar field with no value of its own but with sub fields stands for its direct
            // scalar sub fields; only one level is expanded.
            if (payload.GetFieldValue(field.GetPath()) == null && field.Fields != null)
            {
                // We have no value, so this is a "hierarchical field". Let's go one level down.
                return field.Fields.Where(subField => subField is ScalarField);
            }

            // We have a direct value, directly return the field.
            return new Field[] { field };
        }

        /// <summary>
        /// Extracts the field's value. 
        /// </summary>
        /// <param name="field"></param>
        /// <param name="payload"></param>
        /// <returns></returns>
        public static string ExtractFieldValue(Field field, Payload payload)
        {
            // Every failure, including malformed XML or a missing definition part, yields an empty
            // string, which the description then drops.
            try
            {
                var fieldValue = payload.GetFieldValue(field.GetPath());

                // We have no field definitions, so nothing else to do than return the raw field value
                if (field.Definition == null)
                {
                    return fieldValue;
                }

                // Get the media type
                var mediaType = field.Definition.TypeDef.MediaType;

                // text/plain: just return it, no processing needed
                if (mediaType == MediaTypes.TextPlain)
                {
                    return fieldValue;
                }

                // rich text document format: we need to strip a bit of markup
                if (mediaType == "application/vnd.selroto.richtext+xml")
                {
                    return StripMarkup(fieldValue);
                }

                // atom entries (e.g. viz assets): we need to extract portions of it. 
                if (mediaType.Contains("application/atom+xml"))
                {
                    // Any media type containing the Atom type is handled here, including asset
                    // types with parameters such as "application/atom+xml;type=entry;media=image".
                    var item = SyndicationItem.Load(XmlReader.Create(new StringReader(fieldValue)));
                    if (item == null) return string.Empty;

                    // Viz asset scenegraph entries: we need to extract the scene name and remove the path
                    if (item.Content.Type.StartsWith("application/vnd.selroto.viz"))
                    {
                        var viz = item.Content as XmlSyndicationContent;
                        // Example: scene content "GFX/Lower/Name" yields "Name".
                        return GetLastPathLevel(viz.GetReaderAtContent().ReadString());
                    }

                    // Other atom entries: use its title as the field's value
                    return item.Title == null ? string.Empty : item.Title.Text;
                }

                // Viz specific field (path value)
                if (mediaType.StartsWith("application/vnd.selroto.viz"))
                {
                    // This check runs after the Atom check, so Atom entries never reach it even
                    // when they carry viz parameters.
                    return GetLastPathLevel(fieldValue);
                }

                // Unsupported type
                return String.Empty;
            }
            catch (Exception)
            {
                // Something is wrong....
                return String.Empty;
            }
        }


        /// <summary>
        /// Strips the markup in a rich text XML element
        /// </summary>
        /// <param name="richTextXml"></param>
        private static string StripMarkup(string richTextXml)
        {
            var dummy = new XmlDocument();
            XmlElement root = dummy.CreateElement("root");
            root.SetAttribute("xmlns:fo", "http://www.w3.org/1999/XSL/Format");
            // The fo prefix is declared on the wrapper root before InnerXml is set, so fragments
            // that use fo: without declaring it still parse; InnerText then drops every tag.
            root.InnerXml = richTextXml;
            dummy.AppendChild(root);
            return root.InnerText;
        }

        /// <summary>
        /// Returns last part of a "path"
        /// </summary>
        private static string GetLastPathLevel(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            int pos = path.LastIndexOf('/');
            // Example: "a/b/c" gives "c"; a trailing slash gives an empty string; a value without
            // a slash is returned unchanged.
            return (pos >= 0) ? path.Substring(pos + 1) : path;
        }

        #endregion



    }
}
