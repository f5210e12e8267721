/*
 * Converts between a Payload built from a template Model and a trio page XML element. The page's
 * "data" entry holds field values named by dot-separated paths, and its "internal_data" entry
 * holds an "active_layers" text of "name=value" lines. Reading goes through TrioPageToPayload:
 * layer choices from internal_data first, then scalar and list values from the data section.
 * Writing either builds a fresh element (PayloadToTrioPageData) or patches an existing page in
 * place (ApplyPayloadToTrioPage). Payload paths use '/' and XML entry names use '.', converted at
 * each crossing; list rows nest as xml > entry > element > entry "data" > value entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;

namespace Selroto.Vdf.Converters.Vdom
{
    public static class PayloadConverter
    {
        /// <summary>
        /// Payload fields named with this prefix carry layer selections, written to active_layers
        /// instead of to the data section.
        /// </summary>
        private const string LayerPrefix = "-vizlayer";
        /// <summary>
        /// Prefixed to a layer key from internal_data to find the field whose definition lists that
        /// publishing variable.
        /// </summary>
        private const string LayerAlternativePrefix = "layer_alternative_";

        /// <summary>
        /// Returns null when the page or template is missing or the page has no direct "data" entry
        /// child. The Payload is seeded from the template, so paths in the page resolve against its
        /// field definitions.
        /// </summary>
        public static Payload TrioPageToPayload(Model templateModel, XElement dataelementTrioPage, IList<Layer> layers, Uri modelUri, string conceptName, string variantName)
        {
            if (dataelementTrioPage == null || ReferenceEquals(templateModel, null))
            {
                return null;
            }

            XElement dataNode = GetDataElementNodeFromTrioPage(dataelementTrioPage);
            if (dataNode == null)
            {
                return null;
            }

            var payload = new Payload(templateModel) { ModelUri = modelUri };
            // Layers are applied before the data entries, so a data entry that resolves to the
            // same field overwrites the layer value.
            SetLayerSelections(payload, dataelementTrioPage);
            SetFieldValuesFromTrioPageData(payload, dataNode);
            // Concept and variant are written only as a pair; one without the other is ignored.
            if (!string.IsNullOrEmpty(conceptName) && !string.IsNullOrEmpty(variantName))
            {
                SetConceptAndVariant(payload, conceptName, variantName);
            }
            return payload;
        }

        /// <summary>
        /// Builds a new element rather than editing a page; every field lands as one flat entry in
        /// "data", nested fields included, under its dotted full path.
        /// </summary>
        public static XElement PayloadToTrioPageData(Payload payload)
        {
            XElement dataNode = CreateTrioPageEntry("data");
            AddRawFieldsRecursively(payload.Fields, dataNode);
            // This may be null when no layer is set, and LINQ to XML drops null content, so the
            // result then has no internal_data entry.
            XElement activeLayers = CreateActiveLayersXml(payload);
            return new XElement("element", activeLayers, dataNode);
        }

        /// <summary>
        /// Overwrites the text of existing leaf entries in place and never adds data entries, so
        /// payload fields with no matching entry are dropped unless they are layer selectors.
        /// </summary>
        public static void ApplyPayloadToTrioPage(Payload payload, XElement trioPage)
        {
            XElement dataNode = GetDataElementNodeFromTrioPage(trioPage);
            if (dataNode == null)
            {
                return;
            }

            // List rows, held under an "xml" entry, are left out. ToDictionary throws if two other
            // leaf entries share a name, even at different depths.
            Dictionary<string, XElement> leafEntries = dataNode.Descendants("entry")
                .Where(entry => !entry.Elements("entry").Any())
                .Where(entry => !entry.Ancestors("xml").Any(xml => xml.Ancestors().Contains(dataNode)))
                .Where(item => item.Attribute("name") != null)
                .ToDictionary(item => item.Attribute("name").Value);

            var layerSelectors = new List<ScalarField>();
            // Keys are payload paths such as "group/title"; the '.' form below ("group.title") is
            // what the page's entry names use.
            IDictionary<string, string> fieldMap = payload.CreateFieldMap(true);
            foreach (string path in fieldMap.Keys)
            {
                XElement entry;
                string entryName = path.Replace('/', '.');
                if (leafEntries.TryGetValue(entryName, out entry))
                {
                    string unwrapped;
                    // Values in the legacy wrapped form are stored unwrapped, matching what
                    // AddRawFieldValue writes for new pages.
                    if (FieldValueHelper.TryUnwrapLegacyContent(fieldMap[path], out unwrapped))
                    {
                        entry.Value = unwrapped;
                    }
                    else
                    {
                        entry.Value = fieldMap[path];
                    }
                }
                else if (path.StartsWith(LayerPrefix))
                {
                    layerSelectors.Add(payload[path] as ScalarField);
                }
            }
            // Rewrites the whole active_layers text from the collected selectors, creating
            // internal_data and active_layers if the page lacks them.
            UpdateLayerSelection(layerSelectors, trioPage);
        }

        /// <summary>
        /// With enclosedInXmlTag the list entry is wrapped in an &lt;xml&gt; element, the shape the
        /// reader in SetListValue expects; without it the bare entry is returned.
        /// </summary>
        public static XElement ListFieldToVdomXml(ListField field, bool enclosedInXmlTag)
        {
            XElement result;
            var listEntry = new XElement("entry");
            if (enclosedInXmlTag)
            {
                result = new XElement("xml");
                result.Add(listEntry);
            }
            else
            {
                result = listEntry;
            }

            foreach (Payload row in field.Rows)
            {
                var rowElement = new XElement("element");
                var dataEntry = new XElement("entry");
                dataEntry.SetAttributeValue("name", "data");
                listEntry.Add(rowElement);
                rowElement.Add(dataEntry);
                // Only scalar fields are written per row, so a list nested in a row is left out of
                // the XML.
                foreach (Field rowField in row.Fields)
                {
                    if (rowField is ScalarField)
                    {
                        var valueEntry = new XElement("entry");
                        valueEntry.SetAttributeValue("name", rowField.Name);
                        valueEntry.Add((rowField as ScalarField).Value);
                        dataEntry.Add(valueEntry);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Depth-first: each field is added before its children, and all of them go straight into
        /// dataNode rather than into nested entries.
        /// </summary>
        private static void AddRawFieldsRecursively(IEnumerable<Field> fields, XElement dataNode)
        {
            foreach (Field field in fields)
            {
                AddRawFieldValue(field, dataNode);
                if (field.Fields.Count > 0)
                {
                    AddRawFieldsRecursively(field.Fields, dataNode);
                }
            }
        }

        private static void AddRawFieldValue(Field field, XElement dataNode)
        {
            string path = field.GetPath().Replace("/", ".");
            // Paths starting with "-" are internal fields such as layer selectors or the
            // concept/variant choice; fields with publishing variables are skipped too.
            if (path.StartsWith("-") || Payload.HasPublishingVariables(field))
            {
                return;
            }

            var scalarField = field as ScalarField;
            if (scalarField != null)
            {
                string unwrapped;
                string value = scalarField.Value;
                if (FieldValueHelper.TryUnwrapLegacyContent(scalarField.Value, out unwrapped))
                {
                    value = unwrapped;
                }
                AddEntry(dataNode, path, value);
                return;
            }

            var listField = field as ListField;
            if (listField != null)
            {
                // A list becomes one entry whose content is the <xml>-wrapped row structure.
                AddEntry(dataNode, path, ListFieldToVdomXml(listField, true));
            }
        }

        private static void AddEntry(XElement dataNode, string name, object value)
        {
            dataNode.Add(new XElement("entry", new XAttribute("name", name), value));
        }

        /// <summary>
        /// For layers main=2 and bug=1 the text becomes "main=2\nbug=1": every line but the last
        /// gets a trailing newline.
        /// </summary>
        private static XElement CreateActiveLayersXml(Payload payload)
        {
            IList<KeyValuePair<string, string>> layers = GetActiveLayersFromPayload(payload);
            if (layers.Count == 0)
            {
                return null;
            }

            KeyValuePair<string, string> lastLayer = layers.Last();
            var activeLayers = new XElement("entry",
                new XAttribute("name", "active_layers"),
                layers.TakeWhile((layer, index) => index < layers.Count - 1)
                      .Select(layer => layer.Key + "=" + layer.Value + "\n"),
                lastLayer.Key + "=" + lastLayer.Value);

            return new XElement("entry", new XAttribute("name", "internal_data"), activeLayers);
        }

        /// <summary>
        /// Only top-level scalar fields with a non-blank value count. The key drops the prefix plus
        /// one separator character, so "-vizlayer-main" gives "main".
        /// </summary>
        private static IList<KeyValuePair<string, string>> GetActiveLayersFromPayload(Payload payload)
        {
            return payload.Fields
                .OfType<ScalarField>()
                .Where(field => field.Name.StartsWith(LayerPrefix) && !string.IsNullOrWhiteSpace(field.Value))
                .Select(field => new KeyValuePair<string, string>(field.Name.Substring(LayerPrefix.Length + 1), field.Value))
                .ToList();
        }

        /// <summary>
        /// Reads the first direct internal_data entry. Its Value joins all descendant text, so an
        /// active_layers child is read through it.
        /// </summary>
        private static List<KeyValuePair<string, string>> GetInternalLayerDataFromTrioPage(XElement root)
        {
            var layers = new List<KeyValuePair<string, string>>();
            IEnumerable<XElement> internalData = root.Elements("entry")
                .Where(entry => GetAttributeVal(entry, "name", string.Empty) == "internal_data");

            if (internalData.Count() >= 1)
            {
                // Blank lines are dropped; each line splits at its first '=', so "a=b=c" gives key
                // "a" and value "b=c".
                foreach (string line in internalData.ElementAt(0).Value.Split("\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    int separator = line.IndexOf("=");
                    if (separator == -1)
                    {
                        // A line with no '=' ends parsing, so later lines are ignored even if well
                        // formed.
                        break;
                    }
                    string key = line.Substring(0, separator);
                    string value = line.Substring(separator + 1);
                    layers.Add(new KeyValuePair<string, string>(key, value));
                }
            }
            return layers;
        }

        private static void SetConceptAndVariant(Payload p, string conceptName, string variantName)
        {
            p.SetFieldValue("-concept-variant-choice/concept", conceptName);
            p.SetFieldValue("-concept-variant-choice/variant", variantName);
        }

        /// <summary>
        /// Non-list values go first, then list rows; both draw on the same entry selection in
        /// GetFieldsFromDataSection.
        /// </summary>
        private static void SetFieldValuesFromTrioPageData(Payload payload, XContainer dataNode)
        {
            SetNonListValues(dataNode, payload);
            SetListValues(dataNode, payload);
        }

        private static void SetListValues(XContainer dataNode, Payload payload)
        {
            foreach (XElement listElement in GetFieldsFromDataSection(dataNode, el => el.Element("xml") != null))
            {
                SetListValue(listElement, payload);
            }
        }

        /// <summary>
        /// Picks leaf entries directly under dataNode plus leaf children of entries that contain
        /// entries, one nesting level only. A list entry counts as a leaf here because its only
        /// child element is &lt;xml&gt;, which is what the predicates test for.
        /// </summary>
        private static IEnumerable<XElement> GetFieldsFromDataSection(XContainer dataNode, Func<XElement, bool> predicate)
        {
            List<XElement> entries = dataNode.Elements("entry").ToList();
            IEnumerable<XElement> topLevelFields = entries.Where(el => el.Element("entry") == null);
            IEnumerable<XElement> nestedFields = entries
                .Where(el => el.Element("entry") != null)
                .SelectMany(nestedField => nestedField.Elements("entry").Where(el => el.Element("entry") == null));

            return topLevelFields.Concat(nestedFields).Where(predicate).ToList();
        }

        private static void SetListValue(XElement listElement, Payload payload)
        {
            // Follows the layout from ListFieldToVdomXml: xml > entry > one element per row.
            List<XElement> rows = listElement.Element("xml").Element("entry").Elements("element").ToList();
            string listName = listElement.NameAttribute();
            foreach (XElement row in rows)
            {
                SetRowValue(payload, listName, row);
            }
        }

        private static void SetRowValue(Payload payload, string listName, XContainer rowElement)
        {
            // The list name must resolve to a ListField in the payload; each XML row appends one
            // new row in document order.
            Payload row = ((ListField)payload[listName]).AddRow();
            // The row's first entry child is its "data" entry. Entries holding <xml> are filtered
            // out by SetNonListValues, so nested lists in a row are not read.
            SetNonListValues(rowElement.Element("entry"), row);
        }

        private static void SetNonListValues(XContainer dataNode, Payload payload)
        {
            foreach (XElement fieldElement in GetFieldsFromDataSection(dataNode, el => el.Element("xml") == null))
            {
                // Entry names like "group.title" map back to payload paths like "group/title".
                string path = fieldElement.NameAttribute().Replace('.', '/');
                if (string.IsNullOrWhiteSpace(path))
                {
                    continue;
                }

                Field field = payload.Resolve(path) as Field;
                // Fields with a definition get their value converted by type; anything else is
                // kept as an extra scalar field named by its path.
                if (!ReferenceEquals(field, null) && !ReferenceEquals(field.Definition, null))
                {
                    TypeDef typeDef = field.Definition.TypeDef;
                    string value = fieldElement.Value;
                    // XML-typed values are stored as the Atom entry text when it can be extracted,
                    // else converted from the older value format by ModelConverter.
                    if (typeDef.IsXml)
                    {
                        string entryText;
                        if (FieldValueHelper.TryExtractAtomEntryText(value, out entryText))
                        {
                            value = entryText;
                        }
                        else
                        {
                            value = ModelConverter.ConvertOldVizValueToAssetEntryValue(typeDef, value);
                        }
                    }
                    payload.SetFieldValue(path, value);
                }
                else
                {
                    payload.Fields.Add(new ScalarField(path, fieldElement.Value));
                }
            }
        }

        private static void SetLayerSelections(Payload payload, XElement triopageroot)
        {
            List<KeyValuePair<string, string>> layers = GetInternalLayerDataFromTrioPage(triopageroot);
            // Maps each publishing variable of a top-level scalar field to that field;
            // ToDictionary throws if two fields declare the same variable.
            Dictionary<string, ScalarField> fieldsByVariable = payload.Fields
                .Where(f => f is ScalarField && f.Definition.PublishingVariables.Count > 0)
                .Cast<ScalarField>()
                .SelectMany(field => field.Definition.PublishingVariables
                    .Select(variable => new { PublishingVariable = variable, Field = field }))
                .ToDictionary(pair => pair.PublishingVariable, pair => pair.Field);

            // Layer "main" from the page sets the field that publishes "layer_alternative_main";
            // layers with no such field are skipped.
            foreach (KeyValuePair<string, string> layer in layers.Where(layer => fieldsByVariable.ContainsKey(LayerAlternativePrefix + layer.Key)))
            {
                fieldsByVariable[LayerAlternativePrefix + layer.Key].Value = layer.Value;
            }
        }

        /// <summary>
        /// Selector "-vizlayer-main" with value "2" contributes "main=2". A newline is added before
        /// each selector after the first non-empty text, even when that selector's value is empty.
        /// </summary>
        private static void UpdateLayerSelection(IEnumerable<ScalarField> layerSelectors, XElement trioPage)
        {
            string activeLayers = string.Empty;
            foreach (ScalarField selector in layerSelectors)
            {
                if (activeLayers != string.Empty)
                {
                    activeLayers += "\n";
                }
                if (selector.Value != string.Empty)
                {
                    string layerName = selector.Name.Replace("-vizlayer-", string.Empty);
                    activeLayers = activeLayers + layerName + "=" + selector.Value;
                }
            }
            GetOrCreateActiveLayersElement(trioPage).Value = activeLayers;
        }

        /// <summary>
        /// Reuses the first direct internal_data entry and its first active_layers child, creating
        /// and appending each when absent, so repeated calls do not add duplicates.
        /// </summary>
        private static XElement GetOrCreateActiveLayersElement(XElement trioPage)
        {
            IEnumerable<XElement> internalDataEntries = trioPage.Elements("entry")
                .Where(entry => entry.Attribute("name") != null && entry.Attribute("name").Value == "internal_data");

            XElement internalData;
            if (internalDataEntries.Count() > 0)
            {
                internalData = internalDataEntries.ElementAt(0);
            }
            else
            {
                internalData = CreateTrioPageEntry("internal_data");
                trioPage.Add(internalData);
            }

            string layersNodeName = "active_layers";
            IEnumerable<XElement> layersEntries = internalData.Elements("entry")
                .Where(entry => entry.Attribute("name") != null && entry.Attribute("name").Value == layersNodeName);
            if (layersEntries.Count() > 0)
            {
                return layersEntries.ElementAt(0);
            }

            XElement layersEntry = CreateTrioPageEntry(layersNodeName);
            internalData.Add(layersEntry);
            return layersEntry;
        }

        /// <summary>
        /// Creates a bare entry named by its argument; it is used for "data", "internal_data" and
        /// "active_layers" alike.
        /// </summary>
        private static XElement CreateTrioPageEntry(string layersNodeName)
        {
            return new XElement("entry", new XAttribute("name", layersNodeName));
        }

        /// <summary>
        /// Only direct children of root are searched, and the first "data" entry wins.
        /// </summary>
        private static XElement GetDataElementNodeFromTrioPage(XElement root)
        {
            IEnumerable<XElement> dataEntries = root.Elements("entry")
                .Where(entry => GetAttributeVal(entry, "name", string.Empty) == "data");
            if (dataEntries.Count() == 0)
            {
                return null;
            }
            return dataEntries.ElementAt(0);
        }

        /// <summary>
        /// Returns valIfNotFound when the attribute is missing, so callers can compare names
        /// without null checks.
        /// </summary>
        private static string GetAttributeVal(XElement element, string attrName, string valIfNotFound)
        {
            XAttribute attribute = element.Attribute(attrName);
            if (attribute == null)
            {
                return valIfNotFound;
            }
            return attribute.Value;
        }
    }
}
