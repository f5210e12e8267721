/*
 * Turns an in-memory model into an XML element tree: a model element holding a schema of field
 * definitions, then update actions, then extension elements loaded from their readers.
 * BuildFieldDefElement recurses through sub-fields, list row models, choices and alternatives, and
 * passes each type definition to BuildTypeDefElement. Named types are collected in the instance's
 * typeMap. Each is written once as a shared typedef element, and field definitions refer to it by
 * name. The map is filled while the field definitions are built, and its elements are placed at
 * the front of the schema afterwards; entries stay in the map for the life of the builder
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Serializing
{
    internal class ModelBuilder
    {
        /// <summary>
        /// Maps a type name to the shared typedef element built for it, so each named type is
        /// filled only once per builder; null when types are written inline on each field.
        /// </summary>
        private readonly Dictionary<string, XElement> typeMap = new Dictionary<string, XElement>();

        /// <summary>
        /// Keeps typeMap as an empty dictionary, so named types become shared typedef elements.
        /// </summary>
        public ModelBuilder()
        {
        }

        /// <summary>
        /// With inline types, named types are written on each field element rather than as
        /// shared typedefs, so a field definition can be written on its own.
        /// </summary>
        internal ModelBuilder(bool inlineTypes)
        {
            // Passing false keeps the dictionary, giving the same behaviour as the parameterless
            // constructor.
            if (inlineTypes)
            {
                typeMap = null;
            }
        }

        internal XElement BuildModelElement(Modeling.Model model)
        {
            // This is an optimization, to avoid recreating the unchanged XML for every write.
            if (model.VdfModelElement != null)
            {
                // The cached element is returned as it is, without looking at the model's current
                // contents.
                return model.VdfModelElement;
            }

            var modelElem = new XElement(VdfConstants.ModelTag);

            // BEGIN as long as the VDF standard doesn't define this:
            var schemaElem = new XElement(VdfConstants.SchemaTag);
            // The schema element is attached before it is filled; XElement children are held by
            // reference, so field definitions added to schemaElem later still appear under
            // modelElem.
            modelElem.Add(schemaElem);
            // END as long as the VDF standard doesn't define this:

            foreach (var fieldDef in model.FieldDefinitions)
            {
                // Building a field definition may add entries to typeMap; once the loop ends those
                // typedefs are inserted ahead of all field definitions, so each appears before the
                // fields that name it.
                schemaElem.Add(BuildFieldDefElement(fieldDef));
            }

            // BEGIN as long as the VDF standard doesn't define this:
            schemaElem.AddFirst(typeMap.Values);
            // END as long as the VDF standard doesn't define this:

            foreach (var updateAction in model.UpdateActions)
            {
                modelElem.Add(BuildUpdateActionElement(updateAction));
            }

            foreach (var extension in model.Extensions)
            {
                // Each extension is parsed from its reader into a new element and appended after
                // the update actions, so extensions come last in the model element.
                modelElem.Add(XElement.Load(extension.Reader));
            }

            return modelElem;
        }

        /// <summary>
        /// Builds one field definition element: name, annotation and display attributes, type
        /// information (inline or as a reference to a shared typedef), then child elements in a
        /// fixed order: sub-fields recursively, publishing variables, indexing variables, default
        /// value, mandatory marker, update service and extensions.
        /// </summary>
        internal XElement BuildFieldDefElement(Modeling.FieldDef fieldDef)
        {
            var element = new XElement(VdfConstants.FieldDefTag);
            element.SetAttributeValue(VdfConstants.NameAttr, fieldDef.Name);

            // Only visibility and editability are copied from the field definition into the
            // annotation.
            var annotation = new FieldAnnotation
                                 {
                                     Visibility = fieldDef.Visibility,
                                     Editable = fieldDef.Editable,
                                 };

            AddAnnotationAttributes(element, annotation);
            AddDisplayAttributes(element, fieldDef.DisplayAttributes);
            // Runs before the child loops below because, for an unnamed type or in inline mode, it
            // adds type children (list definition, limits, choice) directly to this element, ahead
            // of the sub-fields.
            BuildTypeDefElement(element, fieldDef.TypeDef);
            
            foreach (var subFieldDef in fieldDef.SubFieldDefs)
            {
                element.Add(BuildFieldDefElement(subFieldDef));
            }

            foreach (var publishingVariable in fieldDef.PublishingVariables)
            {
                element.Add(new XElement(VdfConstants.PublishingVariableTag, publishingVariable));
            }

            foreach (var indexingVariable in fieldDef.IndexingVariables)
            {
                element.Add(new XElement(VdfConstants.IndexingVariableTag, indexingVariable));
            }

            if (fieldDef.DefaultValue != null)
            {
                // For a non-XML type the default is written as element text, so an empty string
                // still yields an empty value element. For an XML type it is parsed into a child
                // element; XElement.Parse throws on malformed XML, and blank text is skipped.
                if (!fieldDef.TypeDef.IsXml)
                {
                    element.Add(new XElement(VdfConstants.ValueTag, fieldDef.DefaultValue));
                }
                else if (!string.IsNullOrWhiteSpace(fieldDef.DefaultValue)) // Empty attribute not allowed
                {
                    element.Add(new XElement(VdfConstants.ValueTag, XElement.Parse(fieldDef.DefaultValue)));
                }
            }

            // Mandatory is written as an empty marker element and left out when false.
            if (fieldDef.Mandatory)
            {
                element.Add(new XElement(VdfConstants.MandatoryTag));
            }

            // BEGIN as long as the VDF standard doesn't define this:
            if (fieldDef.UpdateService != null)
            {
                element.Add(new XElement(VdfConstants.UpdateServiceTag, new XAttribute(VdfConstants.HrefAttr, fieldDef.UpdateService.ToString())));
            }
            // END as long as the VDF standard doesn't define this:

            foreach (var extension in fieldDef.Extensions)
            {
                element.Add(XElement.Load(extension.Reader));
            }

            return element;
        }

        /// <summary>
        /// SetAttributeValue with a null value leaves the attribute out, so default visibility and
        /// editable true add nothing. For example, Editable false writes editable as "false", while
        /// Visibility Visible adds no visibility attribute because AsString returns null for it.
        /// </summary>
        private static void AddAnnotationAttributes(XElement annotationElem, FieldAnnotation annotation)
        {
            annotationElem.SetAttributeValue(VdfConstants.TipAttr, annotation.Tip);
            annotationElem.SetAttributeValue(VdfConstants.VisibilityAttr, VdfConvert.AsString(annotation.Visibility));
            // Only write attribute if false, since the value is by def true.
            annotationElem.SetAttributeValue(VdfConstants.EditableAttr, annotation.Editable ? null : "false");
        }

        /// <summary>
        /// Writes the feed's absolute URI as the source. The select mode is written as its
        /// lower-cased enum name (Link becomes "link") and is left out when NotSpecified; an empty
        /// or null link relation is left out too.
        /// </summary>
        private static XElement BuildCollectionElement(CollectionSource collectionSource)
        {
            var collectionElem = new XElement(VdfConstants.CollectionTag);
            collectionElem.SetAttributeValue(VdfConstants.SrcAttr, collectionSource.FeedUri.AbsoluteUri);
            // Only write if not default
            if (collectionSource.Mode != FeedSelectMode.NotSpecified)
            {
                collectionElem.SetAttributeValue(VdfConstants.SelectAttr, collectionSource.Mode.ToString().ToLower());
            }
            // Only write if not null
            if (!string.IsNullOrEmpty(collectionSource.LinkRel))
            {
                collectionElem.SetAttributeValue(VdfConstants.LinkRelAttr, collectionSource.LinkRel);
            }

            return collectionElem;
        }

        /// <summary>
        /// Writes the alternative's value element, if any, then its field map: the map is turned
        /// into a payload, and each payload field is written into the alternative element by
        /// PayloadBuilder.
        /// </summary>
        private static void AddContent(XContainer alternativeElem, Alternative alternative)
        {
            if (alternative.Value != null)
            {
                alternativeElem.Add(new XElement(VdfConstants.ValueTag, alternative.Value));
            }
            var payload = Payload.CreateFromFieldMap(alternative.FieldMap);
            foreach (var field in payload.Fields)
            {
                PayloadBuilder.UpdateFieldElement(alternativeElem, field);
            }
        }

        /// <summary>
        /// A null displayAttributes adds nothing. Label and tip are each written only when
        /// non-null. Setting the tip here replaces any tip attribute that AddAnnotationAttributes
        /// already wrote, since SetAttributeValue overwrites an attribute of the same name.
        /// </summary>
        private static void AddDisplayAttributes(XElement element, DisplayAttributes displayAttributes)
        {
            if (displayAttributes == null)
            {
                return;
            }

            // Only write Label attribute if set.
            if (displayAttributes.Label != null)
            {
                element.SetAttributeValue(VdfConstants.LabelAttr, displayAttributes.Label);
            }

            // Keep tip attribute after label, just to make it easier to read output file
            if (displayAttributes.Tip != null)
            {
                element.SetAttributeValue(VdfConstants.TipAttr, displayAttributes.Tip);
            }
        }

        /// <summary>
        /// The label is always passed, so a null label simply produces no attribute. The update
        /// service becomes a child element carrying its URI string in href.
        /// </summary>
        private static XElement BuildUpdateActionElement(UpdateAction updateAction)
        {
            var element = new XElement(VdfConstants.ActionTag);
            element.SetAttributeValue(VdfConstants.LabelAttr, updateAction.DisplayAttributes.Label);
            if (updateAction.DisplayAttributes.Tip != null)
            {
                element.SetAttributeValue(VdfConstants.TipAttr, updateAction.DisplayAttributes.Tip);
            }

            var svcElem = new XElement(VdfConstants.UpdateServiceTag);
            svcElem.SetAttributeValue(VdfConstants.HrefAttr, updateAction.UpdateService.ToString());
            element.Add(svcElem);

            return element;
        }

        /// <summary>
        /// Decides where type information goes. Unnamed types, or any type when typeMap is null,
        /// are written straight onto the field definition element. A named type gets a localtype
        /// reference on the field plus a shared typedef in typeMap, and only the first field with
        /// that name fills the typedef. Example: fields A and B share type name "Code"; A creates
        /// and fills the typedef, while B only gets the reference and returns early, so settings on
        /// B's TypeDef are not written.
        /// </summary>
        private void BuildTypeDefElement(XElement fieldDefElem, TypeDef typedef)
        {
            XElement typeDefElem;

            // BEGIN as long as the VDF standard doesn't define this:
            if (string.IsNullOrEmpty(typedef.Name) || typeMap == null)
            {
                typeDefElem = fieldDefElem;
            }
            else
            {
                bool filled = typeMap.TryGetValue(typedef.Name, out typeDefElem);
                if (!filled)
                {
                    typeDefElem = new XElement(VdfConstants.TypeDefTag);
                    typeMap.Add(typedef.Name, typeDefElem);
                    typeDefElem.SetAttributeValue(VdfConstants.NameAttr, typedef.Name);
                }

                fieldDefElem.SetAttributeValue(VdfConstants.LocalTypeAttr, typedef.Name);
                // The shared typedef element was filled by the first field of this type.
                if (filled)
                {
                    return;
                }
            }
            // END as long as the VDF standard doesn't define this:

            if (typedef.RowModel != null)
            {
                // A row model becomes a nested list definition whose schema is built through
                // BuildFieldDefElement, so named types inside rows go into the same typeMap.
                typeDefElem.Add(BuildListDefElement(typedef));
            }

            // Null values here leave the attributes out.
            typeDefElem.SetAttributeValue(VdfConstants.MediaTypeAttr, typedef.MediaType);
            typeDefElem.SetAttributeValue(VdfConstants.XsdTypeAttr, typedef.XsdType);
            typeDefElem.SetAttributeValue(VdfConstants.UriMediaRangeAttr, typedef.UriMediaRange);

            // Each limit is written only when it differs from the TypeDef default.
            if (typedef.MaxLength != TypeDef.DefaultMaxLength)
            {
                typeDefElem.Add(new XElement(VdfConstants.MaxLengthTag, typedef.MaxLength));
            }

            if (typedef.MaximumCount != TypeDef.DefaultMaximumCount)
            {
                typeDefElem.Add(new XElement(VdfConstants.MaximumCount, typedef.MaximumCount));
            }

            if (typedef.MinimumCount != TypeDef.DefaultMinimumCount)
            {
                typeDefElem.Add(new XElement(VdfConstants.MinimumCount, typedef.MinimumCount));
            }

            if (typedef.Regex != null)
            {
                typeDefElem.Add(new XElement(VdfConstants.RegExTag, typedef.Regex.ToString()));
            }

            if (typedef.FeedSelectMode != FeedSelectMode.NotSpecified)
            {
                // The fromAtom element is written only when there is no choice, or when the
                // choice's collection source has no select mode of its own. A choice with its own
                // mode, or one with alternatives and no collection source, suppresses it. Example:
                // FeedSelectMode Link with no choice gives fromAtom with select "link" plus the
                // link relation.
                if ((typedef.Choice == null) || ((typedef.Choice.CollectionSource != null) && (typedef.Choice.CollectionSource.Mode == FeedSelectMode.NotSpecified)))
                {
                    var fromAtom = new XElement(VdfConstants.FromAtomTag);
                    fromAtom.SetAttributeValue(VdfConstants.SelectAttr, typedef.FeedSelectMode.ToString().ToLower());
                    if (typedef.FeedSelectMode == FeedSelectMode.Link)
                    {
                        fromAtom.SetAttributeValue(VdfConstants.LinkRelAttr, typedef.FeedSelectLinkRel);
                    }
                    typeDefElem.Add(fromAtom);
                }
            }

            // Check if properties have default values, if so skip the element completely
            if (typedef.MaxAspectRatio != TypeDef.DefaultMaxAspectRatio || typedef.MinAspectRatio != TypeDef.DefaultMinAspectRatio || typedef.MinSizePixels != TypeDef.DefaultMinSizePixels)
            {
                // Reached only if at least one of the three image settings differs from its
                // default. Each attribute is then written only for a non-default value, so
                // changing MinSizePixels alone yields an image-size element with just that
                // attribute.
                var imageSizeElem = new XElement(VdfConstants.ImageSizeTag);
                if (typedef.MinSizePixels != TypeDef.DefaultMinSizePixels)
                {
                    imageSizeElem.SetAttributeValue(VdfConstants.MinSizePixelsTag, typedef.MinSizePixels);
                }
                if (typedef.MinAspectRatio != TypeDef.DefaultMinAspectRatio)
                {
                    imageSizeElem.SetAttributeValue(VdfConstants.MinAspectRatioTag, typedef.MinAspectRatio);
                }
                if (typedef.MaxAspectRatio != TypeDef.DefaultMaxAspectRatio)
                {
                    imageSizeElem.SetAttributeValue(VdfConstants.MaxAspectRatioTag, typedef.MaxAspectRatio);
                }
                typeDefElem.Add(imageSizeElem);
            }

            if (typedef.Choice != null)
            {
                typeDefElem.Add(BuildChoiceElement(typedef.Choice));
                // This is to have correct behavior on the service side.
                if (typedef.Choice.CollectionSource != null
                     && typedef.Choice.CollectionSource.ApplySubfields)
                {
                    // The apply-subfields marker follows the choice element, and is added only
                    // when the choice draws on a collection source with ApplySubfields set.
                    typeDefElem.Add(BuildApplySubfieldsElement());
                }
            }
        }

        /// <summary>
        /// The count limits are written here as well as on the typedef itself, and uniqueness is an
        /// empty marker element. The row model's field definitions go into their own schema
        /// element, which is added as the last child.
        /// </summary>
        private XElement BuildListDefElement(TypeDef typeDef)
        {
            var element = new XElement(VdfConstants.ListDefTag);
            if (typeDef.MaximumCount != TypeDef.DefaultMaximumCount)
            {
                element.Add(new XElement(VdfConstants.MaximumCount, typeDef.MaximumCount));
            }
            if (typeDef.MinimumCount != TypeDef.DefaultMinimumCount)
            {
                element.Add(new XElement(VdfConstants.MinimumCount, typeDef.MinimumCount));
            }
            if (typeDef.UniquePayloads)
            {
                element.Add(new XElement(VdfConstants.UniquePayloadsTag));
            }

            var fieldDefs = typeDef.RowModel.FieldDefinitions;
            var schemaElement = new XElement(VdfConstants.SchemaTag);
            foreach (var fieldDef in fieldDefs)
            {
                schemaElement.Add(BuildFieldDefElement(fieldDef));
            }
            element.Add(schemaElement);

            return element;
        }

        private XElement BuildChoiceElement(Choice choice)
        {
            var element = new XElement(VdfConstants.ChoiceTag);
            // Scope is written as its lower-cased enum name. A non-null alternatives list takes
            // precedence, and the collection source is used only when alternatives is null; an
            // empty list therefore yields a choice with no alternatives and no collection.
            element.SetAttributeValue(VdfConstants.ScopeAttr, choice.Scope.ToString().ToLower());
            AddDisplayAttributes(element, choice.DisplayAttributes);
            if (choice.Alternatives != null)
            {
                foreach (var alternative in choice.Alternatives)
                {
                    element.Add(BuildAlternativeElement(alternative));
                }
            }
            else
            {
                element.Add(BuildCollectionElement(choice.CollectionSource));
            }
            return element;
        }

        private XElement BuildAlternativeElement(Alternative alternative)
        {
            var element = new XElement(VdfConstants.AlternativeTag);
            AddDisplayAttributes(element, alternative.DisplayAttributes);
            // An alternative with a sub-choice gets only the nested sub-choice element; its own
            // value and field map are written only when there is no sub-choice.
            if (alternative.SubChoice != null)
            {
                element.Add(BuildSubChoiceElement(alternative.SubChoice));
            }
            else
            {
                AddContent(element, alternative);
            }
            return element;
        }

        /// <summary>
        /// Unlike BuildChoiceElement, this writes no scope and has no collection fallback. Its
        /// alternatives are built through BuildAlternativeElement, so sub-choices can nest to any
        /// depth.
        /// </summary>
        private XElement BuildSubChoiceElement(ChoiceBase choice)
        {
            var element = new XElement(VdfConstants.SubChoiceTag);
            AddDisplayAttributes(element, choice.DisplayAttributes);
            foreach (var alternative in choice.Alternatives)
            {
                element.Add(BuildAlternativeElement(alternative));
            }

            return element;
        }

        private XElement BuildApplySubfieldsElement()
        {
            return new XElement(VdfConstants.ApplySubfieldsTag);
        }
    }
}
