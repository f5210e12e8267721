using Selroto.Vdf;
using Selroto.Vdf.Converters.Vdom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selroto.FenleRio.Vdf
{
    /// <summary>
    /// For mapping VDF fields to VizEngine fields. 
    /// </summary>
    public class VizMapper
    {
        /// <summary>
        /// Called to create a flat map of key->value pairs mapped directly to a payload.
        /// ListFields will be converted to a string of VDM
        /// </summary>
        /// <param name="payload">The payload including values which will be mapped</param>
        /// <returns>The flat map created from a payload</returns>
        public IDictionary<string, string> CreateFieldMap(Payload payload)
        {
            if(payload == null)
            {
                throw new ArgumentNullException("payload");
            }

            var mapping = new Dictionary<String, String>();
            BuildFieldMapRec(payload.Fields, mapping);
            return mapping;
        }

        /// <summary>
        /// Will recursively build up the field map
        /// </summary>
        /// <param name="fields">The fields which should be added</param>
        /// <param name="mapping">The map added fields should be added to</param>
        private void BuildFieldMapRec(IEnumerable<Field> fields, IDictionary<String, String> mapping)
        {
            // A field whose path starts with "-" is skipped together with all its children.
            foreach (var field in fields.Where(fld => !fld.GetPath().StartsWith("-")))
            {
                // A field is visited before its children, so the first key reached depth-first
                // keeps its value.
                AddValueIfNeeded(field, mapping);
                BuildFieldMapRec(field.Fields, mapping);
            }
        }

        /// <summary>
        /// Will add a field to a map. 
        /// Containers will not be added
        /// </summary>
        /// <param name="field">The field to be added</param>
        /// <param name="mapping">The map to add the field to</param>
        private void AddValueIfNeeded(Field field, IDictionary<String, String> mapping)
        {
            // Fields carrying publishing or indexing variables get no entry, but the recursion
            // still visits their children.
            if (Payload.HasPublishingVariables(field) || Payload.HasIndexingVariables(field))
            {
                return;
            }
            var key = GetKey(field);
            // A duplicate key keeps its first value.
            if(mapping.ContainsKey(key))
            {
                return;
            }

            var value = GetValue(field);
            mapping[key] = value;
        }

        /// <summary>
        /// Creates a key for a VizEngine field based on a VDF field
        /// </summary>
        /// <param name="field">The field to get a key from</param>
        /// <returns>The created key</returns>
        private String GetKey(Field field)
        {
            // Path separators become dots, so "a/b/c" maps to the engine key "a.b.c".
            return field.GetPath().Replace('/','.');
        }

        /// <summary>
        /// Retrieves the value of a field
        /// </summary>
        /// <param name="field">The field to retrieve a value from</param>
        /// <returns>The found value</returns>
        private String GetValue(Field field)
        {
            var listField = field as ListField;
            if (listField != null)
            {
                return GetValue(listField);
            }

            return GetValue(field as ScalarField);
        }

        /// <summary>
        /// Retrieves a value from a scalar field
        /// </summary>
        /// <param name="field">The field to retrieve the value from</param>
        /// <returns>The found value</returns>
        private String GetValue(ScalarField field)
        {
            // Only bound, non-null values of the Viz video media type are trimmed. Every other
            // value passes through unchanged.
            if(field.Value == null || !field.IsBound || field.Definition.TypeDef.MediaType != "application/vnd.selroto.viz.video")
            {
                return field.Value;
            }
            var lastIndex = field.Value.LastIndexOf('|');
            if (lastIndex == -1)
            {
                return field.Value;
            }
            // The tail is kept from the last '|', including the bar itself: "x|y" becomes "|y".
            return field.Value.Substring(lastIndex);
        }

        /// <summary>
        /// Retrieves a string containing valid content comply with VDM
        /// </summary>
        /// <param name="field">The field to retrieve a string from</param>
        /// <returns>The found string content</returns>
        private String GetValue(ListField field)
        {
            // A list field is sent as unformatted VDOM XML, so it stays on a single line.
            return PayloadConverter.ListFieldToVdomXml(field, false).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }
    }
}
