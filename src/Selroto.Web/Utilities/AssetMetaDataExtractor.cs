using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using Selroto.Vdf;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;
using Selroto.Web.OpenSearch;

namespace Selroto.Web.Utilities
{
    /// <summary>
    /// Extracts meta data information for asset items for usage in publications.
    /// </summary>
    public class AssetMetaDataExtractor
    {

        /// <summary>
        /// Promotes all fields from an <see cref="AssetItem"/> to a <see cref="Payload"/> to be
        /// used in publications for a transfer item.
        /// </summary>
        /// <param name="asset">The asset to extract information from</param>
        /// <returns>
        ///     The <see cref="AssetItem"/>'s meta data fields which are formatted as a
        ///     <see cref="Payload"/>.
        /// </returns>
        public static Payload ExtractMetaData(AssetItem asset)
        {
            // Metadata fetch, then the fixed title, date, dimensions and duration fields, then the
            // model is built from the collected defs.
            if (asset == null)
            {
                throw new ArgumentNullException("asset", "Asset item must be given");
            }

            var fieldDefs = new List<FieldDef>();
            var fields = new List<Field>();
            Model model = null;

            // Promote all available meta data
            if (asset.DescribedByUri != null)
            {
                Payload payload;
                try
                {
                    payload = LoadMetaData(asset.DescribedByUri, out model);
                    CopyFieldsFromPayload(fields, fieldDefs, payload);
                }
                catch (WebException ex)
                {
                    var response = ex.Response as HttpWebResponse;
                    if (ex.Status != WebExceptionStatus.ProtocolError ||
                        response == null ||
                        response.StatusCode != System.Net.HttpStatusCode.NotFound)
                    {
                        throw;
                    }
                }
            }
            AddFieldIfNotEmptyAndUnique(fields, fieldDefs, "atom.entry.title", "Title", asset.Title);
            // The "G" format uses the server's local time zone and current culture, so the same
            // asset can render differently on different hosts.
            AddFieldIfNotEmptyAndUnique(fields, fieldDefs, "atom.entry.modified-date", "Modified Date", asset.Updated.ToLocalTime().ToString("G"));
            if (asset.MediaInfo != null && asset.MediaInfo.HasDimensions)
            {
                AddFieldIfNotEmptyAndUnique(fields, fieldDefs, "atom.entry.dimensions", "Dimensions", asset.MediaInfo.Dimensions);
            }
            // Duration is added for every media type except "image", including when MediaType is
            // null.
            if (asset.MediaType != "image")
            {
                AddFieldIfNotEmptyAndUnique(fields, fieldDefs, "atom.entry.duration", "Duration", asset.Duration.ToString());
            }
            return new Payload(
                model != null ? 
                    // Use redefine because the fieldDefs maybe on another form. The model.Redefine method
                    // creates mappings for re-mapping fields back and forth...
                    model.Redefine(fieldDefs, null) : 
                    // We didn't have any model
                    new Model(fieldDefs),
                fields
            );
        }

        private static void AddFieldIfNotEmptyAndUnique(
            IList<Field> fields, IList<FieldDef> fieldDefs, string name, string label, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            // Do not duplicate fields with the same label
            if (fields.OfType<ScalarField>().FirstOrDefault(f =>
                    f.Definition != null &&
                    f.Definition.DisplayAttributes != null &&
                    f.Definition.DisplayAttributes.Label == label &&
                    f.Value == value
                ) != null
            )
            {
                return;
            }
            // Every added field is a read-only plaintext display field, whatever the value really
            // is.
            var fieldDef = new FieldDef(
                name,
                TypeDef.Plaintext,
                new DisplayAttributes(label),
                null,
                new FieldDefOptions
                {
                    Editable = false
                });
            // I know it's not plain text, but since we are only using these as display fields.
            // they are not editable, so IT DOESN'T MATTER, so stop whining about it.
            var field = new ScalarField(fieldDef)
            {
                Value = value
            };
            fields.Add(field);
            fieldDefs.Add(fieldDef);
        }

        private static void CopyFieldsFromPayload(ICollection<Field> fields, ICollection<FieldDef> fieldDefs,
            Payload payload)
        {
            IEnumerable<Field> sourceFields;
            if (payload.Model != null)
            {
                // With a model, only fields that have a matching definition name are copied;
                // fields without one are dropped.
                sourceFields =
                    from def in payload.Model.FieldDefinitions
                    join field in payload.Fields on def.Name equals field.Name
                    select field;
            }
            else
            {
                sourceFields = payload.Fields;
            }
            foreach (var field in sourceFields)
            {
                // Empty fields are skipped, so they produce neither a field nor a definition.
                if (field.IsEmpty())
                {
                    continue;
                }
                var fieldCopy = field.Clone();
                if (field.Definition != null)
                {
                    // Field.Clone does not make a copy of the FieldDef - so we need
                    // to create a clone of the the FieldDef instead to prevent
                    // programming errors, and the such. Since the "Document-Model"
                    // might have ben specified as readonly...
                    var definitionCopy = CopyFieldDef(field.Definition);
                    if (field is ListField)
                    {
                        definitionCopy = CopyListFieldDef(definitionCopy);
                    }
                    // The clone is detached from the shared definition and bound to the copy, so
                    // the source model is left unchanged.
                    fieldCopy.RemoveDefinition();
                    fieldCopy.Bind(definitionCopy);
                    fieldDefs.Add(definitionCopy);
                }
                fields.Add(fieldCopy);
            }
        }

        /// <summary>
        /// Create a (deep) clone of the list field def
        /// </summary>
        /// <param name="definition">The list field def to create a clone from</param>
        /// <returns>Cloned list field def</returns>
        private static FieldDef CopyListFieldDef(FieldDef definition)
        {
            // List definitions need a deep copy because CopyFieldDef does not copy the row model's
            // own field definitions.
            var fieldDefs = definition.TypeDef.RowModel.FieldDefinitions;
            var fieldDefsDeep = new List<FieldDef>(fieldDefs.Count);
            fieldDefsDeep.AddRange(fieldDefs.Select(CopyFieldDef));
            definition = new FieldDef(
                definition.Name,
                new TypeDef(fieldDefsDeep),
                definition.DisplayAttributes,
                null,
                definition.CloneOptions()
            );
            return definition;
        }

        /// <summary>
        /// Prepare a field def for membership into a new model. Typically used if you use the
        /// model as a "concept" or similar...
        /// </summary>
        /// <param name="fieldDef">The field definition to clone</param>
        /// <returns>Cloned for membership</returns>
        private static FieldDef CopyFieldDef(FieldDef fieldDef)
        {
            var opts = fieldDef.CloneOptions();
            // Copied definitions are always forced to be non-editable.
            opts.Editable = false;
            return fieldDef.Clone(opts);
        }

        /// <summary>
        ///     Loads a meta data vdf file and associated model.
        /// </summary>
        /// <param name="describedByUri">The vdf uri to get</param>
        /// <param name="model">The resulting model</param>
        /// <returns>The payload associated with the document</returns>
        private static Payload LoadMetaData(Uri describedByUri, out Model model)
        {
            // The readers are never disposed; both the metadata and model documents are fetched
            // over the network.
            var payload = VdfSerializer.ReadPayload(XmlReader.Create(describedByUri.AbsoluteUri));
            if (payload.ModelUri != null)
            {
                model = VdfSerializer.ReadModel(XmlReader.Create(payload.ModelUri.AbsoluteUri));
                // Binding happens only when the payload names a model, and the out model is null
                // otherwise.
                payload.Bind(model);
            }                
            else
            {
                model = null;
            }
            return payload;
        }
    }
}
