/*
 * Turns a model XML element into a Model object graph by descending recursively through schema,
 * type definition, field definition, choice and view elements. ParseModel is the entry point. It
 * parses the schema's field definitions first, because views, parsed next, resolve their field
 * references against that finished list. Type definitions declared in a schema are gathered into a
 * name-keyed dictionary and passed down, so that field definitions can refer to them by local type
 * name. Parsing options such as language, editability and visibility are handed down from parent
 * to child. URI resolution and payload-level parsing go through one lazily created PayloadParser,
 * which shares the base URI.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Selroto.Vdf.Modeling;
using TypeDefAttrs = Selroto.Vdf.Modeling.TypeDefAttrs;

namespace Selroto.Vdf.Serializing
{
    class ModelParser
    {
        /// <summary>
        /// Base for resolving relative href and src attributes. It is also handed to the
        /// PayloadParser and to the resulting Model.
        /// </summary>
        private readonly Uri baseUri;

        public ModelParser(Uri baseUri)
        {
            this.baseUri = baseUri;
        }

        /// <summary>
        /// Created on first access and reused after that, so every parse step works with the same
        /// instance and base URI.
        /// </summary>
        PayloadParser PayloadParser
        {
            get { return payloadParser ?? (payloadParser = new PayloadParser(baseUri)); }
        }

        internal Model ParseModel(XElement modelElem)
        {
            // The model-level call starts with no outer type definitions and fresh default
            // options. ParseSchema returns null when no schema child exists, which is turned into
            // an empty list here.
            var schemaFieldDefs = ParseSchema(modelElem, null, new FieldDefOptions());
            var fieldDefs = schemaFieldDefs != null ? schemaFieldDefs.ToList() : new List<FieldDef>();
            // Views must be parsed after the field definitions, because each field reference is
            // looked up in this list.
            var views = ParseViews(modelElem, fieldDefs);

            return new Model(
                fieldDefs,
                modelElem, ParseUpdateActions(modelElem), PayloadParser.ParseExtensionElements(modelElem), views, baseUri);
        }


        /// <summary>
        /// Builds one field definition and recurses into nested field definitions and
        /// list-definition schemas. inheritedOptions supplies the defaults for language,
        /// editability and visibility that this element may override.
        /// </summary>
        internal FieldDef ParseFieldDef(XElement fieldDefElem, Dictionary<string, TypeDef> typeDefs, FieldDefOptions inheritedOptions)
        {
            XAttribute nameAttr = fieldDefElem.Attribute("name");

            if (nameAttr == null)
            {
                throw new ArgumentException("Field definitions must have a name property");
            }

            // The inherited editability and visibility are passed to ParseAnnotation together with
            // the element. The effective values end up in fieldDefAnnotation.
            var fieldAnnotation = new FieldAnnotation { Editable = inheritedOptions.Editable, Visibility = inheritedOptions.Visibility };
            string language = fieldDefElem.AttrIfExists(VdfConstants.LanguageAttr, inheritedOptions.Language);
            var displayAttributes = GetDisplayAttributes(fieldDefElem);
            var fieldDefAnnotation = new FieldAnnotation();
            PayloadParser.ParseAnnotation(fieldDefAnnotation, fieldDefElem, fieldAnnotation);

            // These options are passed down to this field's type definition and nested fields so
            // they inherit the resolved language and annotation. ParseSchema may overwrite
            // Language on this same object while the type definition is parsed, and GetFieldDefs
            // below runs afterwards, so it sees that change.
            var fieldDefOptions = new FieldDefOptions
            {
                Language = language,
                Editable = fieldDefAnnotation.Editable,
                Visibility = fieldDefAnnotation.Visibility
            };

            var typeDef = GetTypeDefinition(fieldDefElem, typeDefs, fieldDefOptions);

            // Nested field definitions are read as direct children of this field element, not from
            // a schema element.
            var fieldDefs = GetFieldDefs(fieldDefElem, typeDefs, fieldDefOptions);

            var pubVars = fieldDefElem
                .Elements(VdfConstants.PublishingVariableTag)
                .Select(element => element.Value)
                .ToList();

            var indexVars = fieldDefElem
                .Elements(VdfConstants.IndexingVariableTag)
                .Select(element => element.Value)
                .ToList();

            var extensions = PayloadParser.ParseExtensionElements(fieldDefElem).ToArray();

            var updateService = ParseUpdateService(fieldDefElem.Element(VdfConstants.UpdateServiceTag));

            // This is a separate options object from the one above. Only this one carries
            // publishing variables, indexing variables, the update service and extensions, and it
            // is what gets stored on the FieldDef.
            var options = new FieldDefOptions
            {
                PublishingVariables = pubVars,
                IndexingVariables = indexVars,
                UpdateService = updateService,
                Visibility = fieldDefAnnotation.Visibility,
                Editable = fieldDefAnnotation.Editable,
                Language = language,
                Extensions = extensions
            };

            // XML-typed fields keep the value child as an XML string. Other fields take its text,
            // or null when there is no value child.
            string vals = typeDef.IsXml ? fieldDefElem.ChildValueAsXmlStringIfExists(VdfConstants.ValueTag) : fieldDefElem.ChildValueIfExists(VdfConstants.ValueTag, null);

            var subFields = PayloadParser.ParseSubFields(fieldDefElem);

            Dictionary<string, string> subMap = new Dictionary<string, string>();
            // Only the presence of the mandatory child counts; its content is ignored.
            var mandatory = fieldDefElem.Element(VdfConstants.MandatoryTag) != null;
            // Flattens the parsed sub-fields into subMap, starting from an empty key prefix.
            FieldComposite.CreateFieldMapInternal(subFields, string.Empty, true, subMap);

            return new FieldDef(nameAttr.Value, typeDef, displayAttributes, subMap, vals, fieldDefs, options, mandatory);
        }

        /// <summary>
        /// Reads a view that is identified by either a type or a name, but not both, plus an
        /// optional label. Its field references are keyed by field name, so the same field
        /// referenced twice makes ToDictionary throw.
        /// </summary>
        internal View ParseView(XElement viewElem, List<FieldDef> fieldDefs)
        {
            var type = viewElem.Attribute("type");
            var name = viewElem.Attribute("name");
            var label = viewElem.Attribute("label");

            if (type != null && name != null)
            {
                throw new ArgumentException("View can not contain both Type and Name attribute.");
            }

            var t = type != null ? type.Value : null;
            var n = name != null ? name.Value : null;
            var l = label != null ? label.Value : null;

            var fieldRefs = viewElem.Elements(VdfConstants.FieldRefTag)
                .Select(fieldRef => GetFieldReference(fieldRef, fieldDefs))
                .ToDictionary(p => p.Name);

            return new View(fieldRefs, t, n, l);
        }


        /// <summary>
        /// Single throws InvalidOperationException when no field, or more than one field, has the
        /// referenced name. Only the list passed in is searched, which from ParseModel means the
        /// top-level schema fields.
        /// </summary>
        internal FieldDef GetFieldReference(XElement fieldRefElem, List<FieldDef> fieldDefs)
        {
            XAttribute nameAttr = fieldRefElem.Attribute("name");
            if (nameAttr == null)
            {
                throw new ArgumentException("FieldRefs must have a name attribute.");
            }

            return fieldDefs.Single(p => p.Name == nameAttr.Value);
        }

        static DisplayAttributes GetDisplayAttributes(XElement element)
        {
            return new DisplayAttributes(
                element.AttrIfExists(VdfConstants.LabelAttr, null),
                element.AttrIfExists(VdfConstants.TipAttr, null));
        }

        /// <summary>
        /// Each constraint falls back to its TypeDef no-constraint value when the attribute is
        /// missing or does not parse. For example, maxAspectRatio="1.5" yields 1.5, and an absent
        /// attribute yields NoConstraintValueMaxAspectRatio.
        /// </summary>
        static ImageSizeConstraints ParseImageConstraints(XElement element)
        {
            if (element == null)
            {
                return null;
            }
            // ratio is reused for both aspect ratios; each TryParse overwrites it before its own
            // value is read.
            int minSize; double ratio;
            return new ImageSizeConstraints
            {
                MinSizePixels = int.TryParse(element.AttrIfExists(VdfConstants.MinSizePixelsTag, null), out minSize) ? minSize : TypeDef.NoConstraintValueMinSizePixels,
                MaxAspectRatio = double.TryParse(element.AttrIfExists(VdfConstants.MaxAspectRatioTag, null), NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out ratio) ? ratio : TypeDef.NoConstraintValueMaxAspectRatio,
                MinAspectRatio = double.TryParse(element.AttrIfExists(VdfConstants.MinAspectRatioTag, null), NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out ratio) ? ratio : TypeDef.NoConstraintValueMinAspectRatio,
            };
        }

        /// <summary>
        /// Collects media type, XSD type, URI media range, length, image and list constraints. It
        /// then picks one of three TypeDefAttrs constructors depending on where feed-selection
        /// settings come from.
        /// </summary>
        static TypeDefAttrs ParseAttrs(XElement typeDefElem, Choice choice)
        {
            var mediaType = typeDefElem.AttrIfExists(VdfConstants.MediaTypeAttr, null);
            var xsdType = typeDefElem.AttrIfExists(VdfConstants.XsdTypeAttr, null);
            var uriMediaRange = typeDefElem.AttrIfExists(VdfConstants.UriMediaRangeAttr, null);
            var maxLengthText = typeDefElem.ChildValueIfExists(VdfConstants.MaxLengthTag, null);
            // A max length that is not a valid integer makes Convert.ToInt32 throw FormatException
            // instead of falling back to the default.
            var maxLength = maxLengthText == null ? TypeDef.NoConstraintValueMaxLength : Convert.ToInt32(maxLengthText);
            var imageConstraints = ParseImageConstraints(typeDefElem.Element(VdfConstants.ImageSizeTag));
            var listConstraints = ParseListConstraints(typeDefElem.Element(VdfConstants.ListDefTag));

            var fromAtomElem = typeDefElem.Element(VdfConstants.FromAtomTag);
            TypeDefAttrs attrs;
            // An explicit fromatom element takes precedence over a choice's collection source. Its
            // select value is parsed case-insensitively, and an unknown name makes Enum.Parse
            // throw ArgumentException.
            if (fromAtomElem != null)
            {
                var select = fromAtomElem.AttrIfExists(VdfConstants.SelectAttr, null);
                if (string.IsNullOrEmpty(select))
                {
                    throw new ArgumentException("A fromatom element must always specify select attribute.");
                }
                var mode = (FeedSelectMode)Enum.Parse(typeof(FeedSelectMode), select, true);
                var linkRel = fromAtomElem.AttrIfExists(VdfConstants.LinkRelAttr, null);
                attrs = new TypeDefAttrs(mediaType, mode, linkRel, imageConstraints, xsdType, uriMediaRange, maxLength, listConstraints);
            }
            else if (choice != null && choice.CollectionSource != null)
            {
                // Without fromatom, a collection-backed choice lends its select mode and link
                // relation to the attributes.
                attrs = new TypeDefAttrs(mediaType, choice.CollectionSource.Mode, choice.CollectionSource.LinkRel, imageConstraints, xsdType, uriMediaRange, maxLength, listConstraints);
            }
            else
            {
                attrs = new TypeDefAttrs(mediaType, imageConstraints, xsdType, uriMediaRange, maxLength, listConstraints);
            }

            return attrs;
        }

        /// <summary>
        /// Missing count children fall back to the TypeDef defaults. Counts that are present must
        /// be integers, or Convert throws.
        /// </summary>
        static ListConstraints ParseListConstraints(XElement listElement)
        {
            if (listElement == null)
            {
                return null;
            }

            var maxCountText = listElement.ChildValueIfExists(VdfConstants.MaximumCount, null);
            var maxCount = maxCountText == null ? TypeDef.DefaultMaximumCount : Convert.ToInt32(maxCountText, CultureInfo.InvariantCulture);

            var minCountText = listElement.ChildValueIfExists(VdfConstants.MinimumCount, null);
            var minCount = minCountText == null ? TypeDef.DefaultMinimumCount : Convert.ToInt32(minCountText, CultureInfo.InvariantCulture);

            // Uniqueness is switched on whenever the child yields a value, whatever that value is.
            var uniquePayloads = listElement.ChildValueIfExists(VdfConstants.UniquePayloadsTag, null) != null;

            return new ListConstraints(maxCount, minCount, uniquePayloads);
        }

        /// <summary>
        /// A non-empty local type attribute must name an entry in typeDefs, otherwise this throws.
        /// Without that attribute, an inline type definition is parsed from the field element
        /// itself.
        /// </summary>
        TypeDef GetTypeDefinition(XElement fieldDefElem, Dictionary<string, TypeDef> typeDefs, FieldDefOptions inheritedOptions)
        {
            string localType = fieldDefElem.AttrIfExists(VdfConstants.LocalTypeAttr, null);
            if (!string.IsNullOrEmpty(localType))
            {
                TypeDef typeDef;
                if (typeDefs.TryGetValue(localType, out typeDef))
                {
                    return typeDef;
                }
                throw new ArgumentException(String.Format("FieldDef '{0}' refers to non-existing local type '{1}'", fieldDefElem.NameAttribute(), localType));
            }

            return ParseTypeDefinition(fieldDefElem, typeDefs, inheritedOptions);
        }

        /// <summary>
        /// Returns null when the container has no schema child; callers use that null to mean "no
        /// list fields". Type definitions in this schema shadow outer ones that have the same name,
        /// while outer ones not redefined stay visible.
        /// </summary>
        IEnumerable<FieldDef> ParseSchema(XContainer modelElem, Dictionary<string, TypeDef> outerTypeDefs, FieldDefOptions inheritedOptions)
        {
            var elem = modelElem.Element(VdfConstants.SchemaTag);
            if (elem == null)
            {
                return null;
            }

            // Two local type definitions with the same name make ToDictionary throw.
            var local = GetLocalTypedefDict(elem);
            if (outerTypeDefs != null)
                foreach (var typeDefPair in outerTypeDefs)
                {
                    if (!local.ContainsKey(typeDefPair.Key))
                    {
                        local.Add(typeDefPair.Key, typeDefPair.Value);
                    }
                }

            // This writes into the caller's options object rather than a copy, so the schema's
            // language becomes the default for everything parsed with it from here on.
            inheritedOptions.Language = elem.AttrIfExists(VdfConstants.LanguageAttr, inheritedOptions.Language);

            return GetFieldDefs(elem, local, inheritedOptions);
        }

        /// <summary>
        /// A list definition carries its fields inside its own schema child, so a listdef element
        /// without one yields null.
        /// </summary>
        IEnumerable<FieldDef> ParseListDef(XContainer listDefElem, Dictionary<string, TypeDef> outerTypeDefs, FieldDefOptions inheritedOptions)
        {
            return listDefElem != null ? ParseSchema(listDefElem, outerTypeDefs, inheritedOptions) : null;
        }

        Dictionary<string, TypeDef> GetLocalTypedefDict(XContainer schemaElem)
        {
            if (schemaElem == null)
            {
                return new Dictionary<string, TypeDef>();
            }
            return schemaElem.Elements(VdfConstants.TypeDefTag)
                .Select(ParseLocalTypeDef)
                .ToDictionary(t => t.Name);
        }

        /// <summary>
        /// Local type definitions are parsed with no outer type definitions and fresh options.
        /// Their nested list fields therefore see only type definitions declared in their own
        /// nested schema. The name is checked after parsing, so errors in the body are reported
        /// before a missing name.
        /// </summary>
        TypeDef ParseLocalTypeDef(XElement typedefElem)
        {
            var typeDef = ParseTypeDefinition(typedefElem, null, new FieldDefOptions());
            var name = typedefElem.Attribute("name");
            if (name == null)
            {
                throw new ArgumentException("Typedefs must have a name property");
            }
            typeDef.Name = name.Value;
            return typeDef;
        }

        IEnumerable<FieldDef> GetFieldDefs(XContainer schemaElement, Dictionary<string, TypeDef> typedefs, FieldDefOptions inheritedOptions)
        {
            return schemaElement.Elements(VdfConstants.FieldDefTag)
                .Select(fieldDef => ParseFieldDef(fieldDef, typedefs, inheritedOptions))
                .ToList();
        }

        /// <summary>
        /// Builds the type from its parts in a fixed order of precedence: a choice wins, then list
        /// fields, then a regex, then plain attributes. A choice keeps any regex as well, but list
        /// fields drop it.
        /// </summary>
        TypeDef ParseTypeDefinition(XElement typeDefElem, Dictionary<string, TypeDef> typedefs, FieldDefOptions inheritedOptions)
        {
            var regex = typeDefElem.ChildValueIfExists(VdfConstants.RegExTag, null);
            // Singleline lets '.' match newlines in multi-line values. An invalid pattern makes
            // the Regex constructor throw ArgumentException.
            var parsedRegex = regex == null ? (Regex)null : new Regex(regex, RegexOptions.Singleline);

            bool applySubFields = typeDefElem.ChildValueIfExists(VdfConstants.ApplySubfieldsTag, null) != null;
            var choice = ParseChoices(typeDefElem.Element(VdfConstants.ChoiceTag), applySubFields);

            var attrs = ParseAttrs(typeDefElem, choice);

            var fieldDefs = ParseListDef(typeDefElem.Element(VdfConstants.ListDefTag), typedefs, inheritedOptions);
            if (choice != null)
            {
                return new TypeDef(choice, attrs, parsedRegex);
            }
            if (fieldDefs != null)
            {
                return new TypeDef(fieldDefs, attrs);
            }
            if (parsedRegex == null)
            {
                return new TypeDef(attrs);
            }
            return new TypeDef(parsedRegex, attrs);
        }

        /// <summary>
        /// Returns null both when the element is absent and when its href is missing or empty.
        /// Otherwise the href is resolved against the base URI.
        /// </summary>
        Uri ParseUpdateService(XElement updateServiceElement)
        {
            if (updateServiceElement == null)
            {
                return null;
            }
            var href = updateServiceElement.AttrIfExists(VdfConstants.HrefAttr, null);
            if (!string.IsNullOrEmpty(href))
            {
                return PayloadParser.BuildUri(baseUri, href);
            }

            return null;
        }

        /// <summary>
        /// The scope is required and parsed case-insensitively. If a collection child is present,
        /// the choice is backed by that feed and any alternative children are not read.
        /// </summary>
        Choice ParseChoices(XElement choiceElement, bool applySubFields)
        {
            if (choiceElement == null)
            {
                return null;
            }

            var displayAttrs = GetDisplayAttributes(choiceElement);
            var scope = choiceElement.AttrIfExists(VdfConstants.ScopeAttr, null);
            if (string.IsNullOrEmpty(scope))
            {
                throw new ArgumentException("A choice must always specify a scope");
            }
            var choiceScope = (ChoiceScope)Enum.Parse(typeof(ChoiceScope), scope, true);

            XElement collection = choiceElement.Element(VdfConstants.CollectionTag);

            if (collection != null)
            {
                var src = PayloadParser.BuildUri(baseUri, collection.AttrIfExists(VdfConstants.SrcAttr, null));
                var select = collection.AttrIfExists(VdfConstants.SelectAttr, null);
                // A collection without a select attribute gets NotSpecified rather than failing.
                var selectMode = FeedSelectMode.NotSpecified;
                if (select != null)
                {
                    selectMode = (FeedSelectMode)Enum.Parse(typeof(FeedSelectMode), select, true);
                }
                var linkRel = collection.AttrIfExists(VdfConstants.LinkRelAttr, null);
                return new Choice(choiceScope, new CollectionSource(src, selectMode, linkRel, applySubFields), displayAttrs);
            }



            var alternatives = choiceElement.Elements(VdfConstants.AlternativeTag).Select(ParseAlternative).ToList();
            return new Choice(choiceScope, alternatives, displayAttrs);
        }

        /// <summary>
        /// An alternative either wraps a sub-choice or carries a value with sub-fields. When a
        /// sub-choice child is present, the sub-choice form is built.
        /// </summary>
        Alternative ParseAlternative(XElement altElem)
        {
            var displayAttrs = GetDisplayAttributes(altElem);

            var subChoiceElement = altElem.Element(VdfConstants.SubChoiceTag);

            var val = PayloadParser.ParseValue(altElem);

            if (subChoiceElement == null)
            {
                var subFields = PayloadParser.ParseSubFields(altElem);
                return new Alternative(subFields, val, displayAttrs);
            }

            return new Alternative(ParseSubChoice(subChoiceElement), displayAttrs);
        }

        /// <summary>
        /// ParseAlternative and ParseSubChoice call each other, so sub-choices can be nested to any
        /// depth.
        /// </summary>
        SubChoice ParseSubChoice(XElement subChoiceElement)
        {
            var alternatives = subChoiceElement.Elements(VdfConstants.AlternativeTag)
                .Select(ParseAlternative)
                .ToList();
            return new SubChoice(alternatives, GetDisplayAttributes(subChoiceElement));
        }

        IEnumerable<UpdateAction> ParseUpdateActions(XContainer modelElem)
        {
            return modelElem.Elements(VdfConstants.ActionTag).Select(ParseUpdateAction).ToList();
        }

        /// <summary>
        /// Both the label and an update service with a non-empty href are required, and a missing
        /// one throws. The tip is optional and stays null when absent.
        /// </summary>
        UpdateAction ParseUpdateAction(XElement actionElem)
        {
            var labelAttr = actionElem.Attribute(VdfConstants.LabelAttr);
            if (labelAttr == null)
            {
                throw new ArgumentException("Actions must have a label property");
            }

            var tipAttr = actionElem.Attribute(VdfConstants.TipAttr);

            var updateService = ParseUpdateService(actionElem.Element(VdfConstants.UpdateServiceTag));
            if (updateService == null)
            {
                throw new ArgumentException("Actions must have an update service");
            }

            return new UpdateAction(updateService, new DisplayAttributes(labelAttr.Value, tipAttr == null ? null : tipAttr.Value));
        }

        /// <summary>
        /// Views are keyed by type when it is non-empty, and by name otherwise. Two views that
        /// produce the same key make ToDictionary throw.
        /// </summary>
        Dictionary<string, View> ParseViews(XContainer modelElem, List<FieldDef> fieldDefs)
        {
            return modelElem
                .Elements(VdfConstants.ViewTag)
                .Select(view => ParseView(view, fieldDefs))
                .ToDictionary(p => string.IsNullOrEmpty(p.Type) ? p.Name : p.Type);
        }

        private PayloadParser payloadParser;
    }


}
