/*
 * Builds a Vdf Model, a tree of FieldDefs, from Viz scene schema field elements, with optional
 * layer choice fields and a concept/variant choice field placed in front of the schema fields. The
 * public entry points pick a default concept/variant relation and hand off to
 * CreateModelFromConceptVariantListInternal. That method merges the schema fields of every scene
 * info by name, then CreateFieldDefsFromFields nests dotted field names recursively and maps each
 * field's "type" attribute to a TypeDef. The static UseOldVizMediaTypes flag is read while
 * building TypeDefs and default values, so it must be set before any conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Selroto.Vdf.Extensions;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;
using Selroto.Utilities.General;

namespace Selroto.Vdf.Converters.Vdom
{
    /// <summary>
    /// Utility methods for converting various model to a Vdf model.
    /// </summary>
    public static class ModelConverter
    {
        /// <summary>
        /// Method to converting a Vdf model from a list of concept variant combinations and the a given collection
        /// of scene infos. This method is the glue between this converter and the viz converter, and will most likely change in the future.
        /// </summary>
        /// <param name="list">The list of concept variant relations.</param>
        /// <param name="layerlist">The layerlist.</param>
        /// <returns>Vdf model representation of a VIZ scene.</returns>
        public static Model CreateModelFromConceptVariantList(IEnumerable<ConceptVariantSiRelation> list, IEnumerable<Layer> layerlist)
        {
            // With no explicit default, the first relation in the list is used; an empty list
            // gives null, so the model gets no concept/variant field.
            return CreateModelFromConceptVariantListInternal(list, layerlist, list.FirstOrDefault());
        }

        /// <summary>
        /// Method to converting a Vdf model from a list of concept variant combinations and the a given collection
        /// of scene infos. This method is the glue between this converter and the viz converter, and will most likely change in the future.
        /// </summary>
        /// <param name="list">The list of concept variant relations.</param>
        /// <param name="layerlist">The layerlist.</param>
        /// <param name="defaultConceptName">Default concept name.</param>
        /// <param name="defaultVariantName">Default variant name.</param>
        /// <returns>Vdf model representation of a VIZ scene.</returns>
        public static Model CreateModelFromConceptVariantList(IEnumerable<ConceptVariantSiRelation> list, IEnumerable<Layer> layerlist, string defaultConceptName, string defaultVariantName)
        {
            // A relation matches only when both its concept name and its variant name are equal to
            // the given names; the first match wins.
            var defaultConceptVariant = list.FirstOrDefault(cv => cv.ConceptName.Equals(defaultConceptName) && cv.VariantName.Equals(defaultVariantName));

            // An empty list is accepted and yields a model without a concept/variant field, but a
            // non-empty list with no matching pair is rejected.
            if (list.Any() && defaultConceptVariant == null)
            {
                throw new ArgumentException(@"defaultConceptName and defaultVariantName combo does not exist in list");
            }

            return CreateModelFromConceptVariantListInternal(list, layerlist, defaultConceptVariant);
        }

        /// <summary>
        /// Method to converting a Vdf model from a a given scene info.
        /// </summary>
        /// <param name="sceneInfo">The scene info.</param>
        /// <returns>Vdf model representation of a VIZ scene.</returns>
        public static Model CreateModelFromSceneInfo(SceneInfo sceneInfo)
        {
            if (sceneInfo == null) throw new ArgumentNullException("sceneInfo");

            // The empty parent name starts grouping at the top level; the default value dictionary
            // is looked up by each field's full dotted name.
            return new Model(CreateFieldDefsFromFields(string.Empty, sceneInfo.GetSchemaFields(), sceneInfo.CreateDefaultValueDictionary()), null);
        }

        internal static List<FieldDef> CreateFieldDefsFromFields(IEnumerable<XElement> uniqueFields)
        {
            // Passing no default dictionary leaves every resulting FieldDef without a default
            // value.
            return CreateFieldDefsFromFields(string.Empty, uniqueFields, null);
        }

        /// <summary>
        /// Gets or sets a value indicating whether to create typedefs with pre Viz4 4 media types. This is causes
        /// the scene definition to be independent of the Artist user that imports it.
        /// </summary>
        /// <value><c>true</c> if use old viz media types; otherwise, <c>false</c>.</value>
        public static bool UseOldVizMediaTypes { get; set; }

        /// <summary>
        /// Only the three atom entry media types produced by CreateTypeDefFromField when
        /// UseOldVizMediaTypes is off are converted. For example, a media=image type with a plain
        /// Viz value gets that value wrapped by AtomExtensions.WrapInAtomEntry with the
        /// "application/vnd.selroto.viz.image" asset type; every other type returns the value
        /// unchanged.
        /// </summary>
        internal static string ConvertOldVizValueToAssetEntryValue(TypeDef type, string value)
        {
            string assetType;
            switch (type.MediaType)
            {
                case "application/atom+xml;type=entry;media=audio":
                    assetType = "application/vnd.selroto.viz.audio";
                    break;
                case "application/atom+xml;type=entry;media=image":
                    assetType = "application/vnd.selroto.viz.image";
                    break;
                case "application/atom+xml;type=entry;media=video":
                    assetType = "application/vnd.selroto.viz.video";
                    break;
                default:
                    return value;
            }
            return AtomExtensions.WrapInAtomEntry(value, assetType);            
        }

        private static Model CreateModelFromConceptVariantListInternal(IEnumerable<ConceptVariantSiRelation> list, IEnumerable<Layer> layerlist, ConceptVariantSiRelation defaultConceptVariant)
        {
            // Scene infos from all relations are flattened and merged by field name, and no
            // default dictionary is passed, so these schema fields get no default values.
            var subFields = CreateFieldDefsFromFields(
                GetFieldUnion(
                    list.SelectMany(cvsi => cvsi.SceneInfos)
                    ).Values
                );

            var layerFields = CreateLayerDefs(layerlist);

            // Layer fields go before the schema fields.
            subFields.InsertRange(0, layerFields);

            // only insert concept variant field if there are actually concepts
            if (list.Count() > 0 && defaultConceptVariant!=null)
            {
                // Inserting at index 0 after the layers makes the concept/variant field the first
                // field of the model.
                var conceptVariant = CreateConceptVariantFieldDef(list, defaultConceptVariant);
                subFields.Insert(0, conceptVariant);
            }
            return new Model(
                subFields,
                null);
        }

        private static IEnumerable<FieldDef> CreateLayerDefs(IEnumerable<Layer> list)
        {
            var ret = new List<FieldDef>();
            // A null layer list gives no layer fields rather than an error.
            if (list != null)
            {
                foreach (var layer in list)
                {
                    var choice = CreateLayerChoice(layer);
                    // A layer named "bg" becomes a text/plain choice field named "-vizlayer-bg"
                    // published through the variable "layer_alternative_bg".
                    ret.Add(
                        new FieldDef(ConverterConstants.CreateVdfLayerName(layer.Name),
                            new TypeDef(choice, new TypeDefAttrs("text/plain")),
                            null,
                            new FieldDefOptions { PublishingVariables = new[] { ConverterConstants.LayerPublishingVariablePrefix + layer.Name } }
                            )
                        );
                }
            }
            return ret;
        }

        private static List<FieldDef> CreateFieldDefsFromFields(string parentName, IEnumerable<XElement> uniqueFieldsList, IDictionary<string, string> defaultValues)
        {
            var retlist = new List<FieldDef>();
            // Elements are grouped by the first name segment below parentName. With fields "a",
            // "a.b", "a.c" and "d" at the top level, the groups are "a" and "d"; in group "a" the
            // element named "a" becomes the parent and "a.b" and "a.c" recurse with parentName
            // "a", giving child keys "b" and "c".
            foreach (var grouping in uniqueFieldsList.GroupBy(x => GetGroupByIdentifier(x, parentName)))
            {
                string currentKey = string.IsNullOrEmpty(parentName)
                    ? grouping.Key
                    : String.Format("{0}.{1}", parentName, grouping.Key);

                // A group whose own name has no element, such as "a.b" present without "a", has no
                // parent and becomes a dummy field holding only the subfields.
                var parent = grouping.FirstOrDefault(x => x.NameAttribute().Equals(currentKey));

                // The parent is excluded by reference, so the recursion only sees the deeper
                // elements of this group.
                var subfields = CreateFieldDefsFromFields(currentKey,
                    grouping.Where(el => !el.Equals(parent)), defaultValues);

                string defval;
                if (defaultValues != null)
                {
                    // A key missing from the dictionary leaves defval null.
                    defaultValues.TryGetValue(currentKey, out defval);
                }
                else
                {
                    defval = null;
                }
                // The FieldDef is named with the short group key, while currentKey, the full
                // dotted path, is used only for matching and default lookup.
                retlist.Add(parent != null ? CreateFieldDefFromField(parent, grouping.Key, subfields, defval): CreateDummyFieldDef(grouping.Key, subfields));
            }
            return retlist;
        }

        private static string GetGroupByIdentifier(XElement element, string parentFieldName)
        {
            string identifierName = element.NameAttribute();

            // An element named exactly as the parent returns its full name; cutting
            // parentName.Length + 1 characters from a name of equal length would throw.
            if (identifierName.Equals(parentFieldName))
            {
                return identifierName;
            }
            int index = !string.IsNullOrEmpty(parentFieldName) ? parentFieldName.Length + 1 : 0;

            var subnames = identifierName.Substring(index).Split('.');

            var ret = subnames.First();

            // An empty second segment keeps a trailing dot in the key: "a..b" splits into "a", ""
            // and "b" and groups under "a.", whose children are then cut after "a.." and yield
            // "b".
            if (subnames.Count() > 1 && string.IsNullOrEmpty(subnames[1]))
            {
                ret += ".";
            }

            return ret;
        }

        private static FieldDef CreateDummyFieldDef(string key, IEnumerable<FieldDef> subfields)
        {
            return new FieldDef(key, TypeDef.Empty, subfields, null);
        }

        private static FieldDef CreateFieldDefFromField(XElement uniqueField, string name,
            IEnumerable<FieldDef> subfields, string defaultValue)
        {
            TypeDef typeDef = CreateTypeDefFromField(uniqueField);
            string desc = uniqueField.ValueOrEmptyString("description");
            // Default values are rewritten only for types without a RowModel, when the new media
            // types are in use and when there is a default to rewrite.
            if (typeDef.RowModel == null && ! UseOldVizMediaTypes && !string.IsNullOrEmpty(defaultValue))
            {
                string atomEntry;
                // A default that already holds an atom entry is kept as the extracted text, which
                // is trimmed and has a trailing pipe removed; any other default is wrapped
                // according to the media type.
                if (FieldValueHelper.TryExtractAtomEntryText(defaultValue, out atomEntry))
                {
                    defaultValue = atomEntry;
                }
                else
                {
                    defaultValue = ConvertOldVizValueToAssetEntryValue(typeDef, defaultValue);
                }
            }
            var options = new FieldDefOptions();
            // The singleline option is set only for rich text fields; for text fields singleline
            // is expressed through the normalizedString type instead.
            options.SpecifySingleline(IsSingleline(uniqueField) && typeDef.MediaType.Equals("application/vnd.selroto.richtext+xml"));
            options.SpecifyUppercase(IsUppercase(uniqueField));

            return new FieldDef(name, typeDef, new DisplayAttributes(desc, string.Empty), defaultValue,
                subfields, options);
        }

        private static TypeDef CreateTypeDefFromField(XElement field)
        {
            if (field != null)
            {
                var isSingleline = IsSingleline(field);
                // Any type value not listed below, including list fields without special handling,
                // falls back to plain text.
                switch (field.AttrIfExists("type"))
                {
                    case "bool":
                        return TypeDef.Bool;
                    case "float":
                        return new TypeDef(new TypeDefAttrs("text/plain", "decimal"));
                    case "integer":
                        return new TypeDef(new TypeDefAttrs("text/plain", "integer"));
                    case "text":
                        // A singleline text field becomes a normalizedString, a multiline one a
                        // string, both limited by the "charlimit" attribute.
                        return new TypeDef(new TypeDefAttrs("text/plain", isSingleline ? "normalizedString" : "string", null, GetMaxLength(field)));
                    case "richtext":
                        return new TypeDef(new TypeDefAttrs("application/vnd.selroto.richtext+xml", isSingleline ? "normalizedString" : null, null, GetMaxLength(field)));
                    case "duplet":
                        return new TypeDef(new TypeDefAttrs(MediaTypes.Duplet));
                    case "triplet":
                        return new TypeDef(new TypeDefAttrs("application/vnd.selroto.triplet"));
                    case "material":
                        return new TypeDef(new TypeDefAttrs("application/vnd.selroto.viz.material"));
                    case "geom":
                        return new TypeDef(new TypeDefAttrs("application/vnd.selroto.viz.geom"));
                    case "font":
                        return new TypeDef(new TypeDefAttrs("application/vnd.selroto.viz.font"));
                    case "image":
                        // With UseOldVizMediaTypes on, media fields keep Viz-specific media types;
                        // otherwise they become atom entry types whose defaults
                        // ConvertOldVizValueToAssetEntryValue can wrap.
                        if (UseOldVizMediaTypes)
                        {
                            return new TypeDef(new TypeDefAttrs("application/vnd.selroto.viz.image"));
                        }
                        return new TypeDef(new TypeDefAttrs("application/atom+xml;type=entry;media=image"));
                    case "clock":
                        return new TypeDef(new TypeDefAttrs("application/vnd.selroto.viz.clockcommands"));
                    case "audio":
                        if (UseOldVizMediaTypes)
                        {
                            return new TypeDef(new TypeDefAttrs("application/vnd.selroto.viz.audio"));
                        }
                        return new TypeDef(new TypeDefAttrs("application/atom+xml;type=entry;media=audio"));
                    case "video":
                        if (UseOldVizMediaTypes)
                        {
                            return new TypeDef(new TypeDefAttrs("application/vnd.selroto.viz.video"));
                        }
                        return new TypeDef(new TypeDefAttrs("application/atom+xml;type=entry;media=video"));
                    case "vizmap":
                        return new TypeDef(new TypeDefAttrs("application/vnd.selroto.curious.map+xml"));
                    case "scroll_elements":
                        return new TypeDef(new TypeDefAttrs("application/vnd.selroto.trio.scrollelements+xml"));
                    case "list":
                        return CreateListTypeDef(field);
                    default:
                        return new TypeDef(new TypeDefAttrs("text/plain"));
                }
            }
            return new TypeDef(new TypeDefAttrs("text/plain"));
        }

        private static bool IsSingleline(XElement field)
        {
            bool singleline;
            // A value that does not parse as a boolean counts as not singleline.
            if (!Boolean.TryParse(field.AttrIfExists("singleline", bool.FalseString), out singleline)) singleline = false;
            return singleline;
        }

        private static bool IsUppercase(XElement field)
        {
            // An "upper" value that does not parse, such as "yes", counts as not uppercase.
            return Boolean.TryParse(field.AttrIfExists("upper", bool.FalseString), out var uppercase) && uppercase;
        }

        private static int GetMaxLength(XElement field)
        {
            // A missing charlimit yields -1 through the "-1" fallback, while a non-numeric one
            // such as "abc" yields TypeDef.NoConstraintValueMaxLength.
            if (!Int32.TryParse(field.AttrIfExists("charlimit", "-1"), out int value)) {
                return TypeDef.NoConstraintValueMaxLength;
            }

            return value;
        }

        private static TypeDef CreateListTypeDef(XElement field)
        {
            var elem = field.Element("schema");

            // A list field without a schema child element cannot be converted and throws.
            if (elem == null) throw new ArgumentException("List field  must have a schema node", "field");

            // Each child of the schema element becomes a column FieldDef named by its name
            // attribute, with no subfields and no default; a nested list column recurses through
            // CreateListTypeDef.
            return new TypeDef(elem.Elements().Select(x => CreateFieldDefFromField(x, x.NameAttribute(), null, null)));
        }

        /// <summary>
        /// These arrays are shared by every concept and variant FieldDef built here.
        /// </summary>
        private static readonly string[] SingleElementArrayWithConceptPublishingVariableName = { ConverterConstants.ConceptPublishingVariableName };
        private static readonly string[] SingleElementArrayWithVariantPublishingVariableName = { ConverterConstants.VariantPublishingVariableName };

        private static FieldDef CreateConceptVariantFieldDef(IEnumerable<ConceptVariantSiRelation> list, ConceptVariantSiRelation defaultRelation)
        {
            var choice = CreateConceptVariantChoice(list);

            // The concept and variant subfields take their defaults from the chosen default
            // relation.
            var conceptDef = new FieldDef(ConverterConstants.ConceptFieldName, new TypeDef(new TypeDefAttrs("text/plain")), defaultRelation.ConceptName, null, new FieldDefOptions { PublishingVariables = SingleElementArrayWithConceptPublishingVariableName });
            var variantDef = new FieldDef(ConverterConstants.VariantFieldName, new TypeDef(new TypeDefAttrs("text/plain")), defaultRelation.VariantName, null, new FieldDefOptions { PublishingVariables = SingleElementArrayWithVariantPublishingVariableName });
            return new FieldDef(ConverterConstants.ConceptVariantFieldName,
                new TypeDef(choice),
                new List<FieldDef> { conceptDef, variantDef }
                );
        }

        private static Choice CreateConceptVariantChoice(IEnumerable<ConceptVariantSiRelation> list)
        {
            // Relations (A,v1), (A,v1), (A,v2) and (B,v1) give concept A with variant alternatives
            // v1 and v2, and concept B with v1; duplicate variant names within a concept are
            // dropped.
            var concepts = list.GroupBy(cv => cv.ConceptName).ToList();

            var alternatives = new List<Alternative>();

            foreach (var concept in concepts)
            {
                var conceptalternatives = new List<Alternative>();
                foreach (var variant in concept.Distinct(new LambdaEqualityComparer<ConceptVariantSiRelation>((ci1, ci2) => ci1.VariantName == ci2.VariantName, ci => ci.VariantName.GetHashCode())))
                {
                    // Each leaf alternative sets both the concept and the variant field, so
                    // selecting a variant fills the whole pair.
                    conceptalternatives.Add(
                        new Alternative(
                            new List<Field>
                            {
                                new ScalarField(ConverterConstants.ConceptFieldName,variant.ConceptName),
                                new ScalarField(ConverterConstants.VariantFieldName,variant.VariantName)
                            },
                            displayAttributes: new DisplayAttributes(variant.VariantName, null)));
                }
                var subchoice = new SubChoice(conceptalternatives, new DisplayAttributes("Variant", string.Empty));
                alternatives.Add(new Alternative(subchoice, new DisplayAttributes(concept.Key, string.Empty)));
            }

            return new Choice(ChoiceScope.Limit, alternatives, new DisplayAttributes("Concept", string.Empty));
        }

        private static Dictionary<string, XElement> GetFieldUnion(IEnumerable<SceneInfo> list)
        {
            var fieldsByName = new Dictionary<string, XElement>();

            foreach (var si in list)
            {
                foreach (var field in si.GetSchemaFields())
                {
                    var nameAttr = field.NameAttribute();
                    // Fields without a name are skipped, and for a name defined by several scene
                    // infos only the first element seen is kept.
                    if (!string.IsNullOrEmpty(nameAttr) && !fieldsByName.ContainsKey(nameAttr))
                    {
                        fieldsByName.Add(nameAttr, field);
                    }
                }
            }
            return fieldsByName;
        }

        private static Choice CreateLayerChoice(Layer layer)
        {
            // first: Empty alternative 
            var alternatives = new List<Alternative>
            {
                new Alternative(string.Empty, new DisplayAttributes("<ignore>", "Ignore this layer"))
            };
            // Layer alternatives follow the leading empty "<ignore>" alternative, each shown under
            // its own text.
            alternatives.AddRange(layer.Alternatives.Select(layeralternative => new Alternative(layeralternative, new DisplayAttributes(layeralternative))));

            return new Choice(ChoiceScope.Limit, alternatives, new DisplayAttributes(layer.Name));
        }
    }
}
