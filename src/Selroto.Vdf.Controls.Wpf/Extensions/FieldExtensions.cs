using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Selroto.Vdf.Extensions;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;

namespace Selroto.Vdf.Controls.Wpf.Extensions
{
    /// <summary>
    /// Helpers the editor's view models use on fields and payloads.
    /// </summary>
    public static class FieldExtensions
    {
        /// <summary>
        /// The feed select mode of the field's type; the field must be bound.
        /// </summary>
        public static FeedSelectMode GetFeedSelectionMode(this Field field)
        {
            return field.Definition.TypeDef.FeedSelectMode;
        }

        /// <summary>
        /// The link relation that the <see cref="FeedSelectMode.Link"/> mode of the field's type
        /// selects; the field must be bound.
        /// </summary>
        public static string GetFeedSelectLinkRel(this Field field)
        {
            return field.Definition.TypeDef.FeedSelectLinkRel;
        }

        /// <summary>
        /// Merges each sub-field of <paramref name="source"/> into the sub-field of the same name
        /// of <paramref name="field"/> (value, origin, id and their own sub-fields). Sub-fields
        /// that only one side has are left alone.
        /// </summary>
        public static void ApplySubFieldValuesRecursively(this Field field, FieldComposite source)
        {
            foreach (var subField in field.Fields)
            {
                var sourceField = source.Fields.FirstOrDefault(f => f.Name == subField.Name);
                if (sourceField != null)
                    subField.Merge(sourceField);
            }
        }

        /// <summary>
        /// Clears the value, origin and id of the field and of all its sub-fields.
        /// </summary>
        public static void RemoveValues(this Field field)
        {
            var scalarField = field as ScalarField;
            if (scalarField != null)
                scalarField.Value = null;
            field.Origin = null;
            field.Id = null;
            foreach (var subField in field.Fields)
                subField.RemoveValues();
        }

        /// <summary>
        /// Before <paramref name="value"/> (a field edited as plain text) is merged into
        /// <paramref name="target"/>, wraps its value in an Atom entry when the target is an asset
        /// image field, whose values are Atom entries.
        /// </summary>
        public static void WrapValueInAtomEntryIfAssetImage(this Field value, Field target)
        {
            var scalarField = value as ScalarField;
            if (scalarField == null || string.IsNullOrEmpty(scalarField.Value) || !IsAssetImage(target))
                return;
            if (!IsAtomEntry(scalarField.Value))
                scalarField.Value = scalarField.Value.WrapInAtomEntry(MediaTypes.Image);
        }

        /// <summary>
        /// The reverse of <see cref="WrapValueInAtomEntryIfAssetImage"/>: an asset image field's
        /// Atom entry value is replaced by the image value inside it, so it can be edited as text.
        /// </summary>
        public static void SetValueFromExtractedAtomContentIfAssetImage(this Field field)
        {
            var scalarField = field as ScalarField;
            if (scalarField == null || string.IsNullOrEmpty(scalarField.Value) || !IsAssetImage(field) || !IsAtomEntry(scalarField.Value))
                return;
            scalarField.Value = scalarField.Value.ExtractAtomContentValue(MediaTypes.Image);
        }

        /// <summary>
        /// The outermost composite above the field: the payload that holds it, or, for a field in
        /// a list row, the payload that holds the list.
        /// </summary>
        public static FieldComposite GetTopMostParent(this Field field)
        {
            FieldComposite current = field;
            while (current.Parent != null)
                current = current.Parent;
            return current;
        }

        /// <summary>
        /// A model with the definitions of the bound fields, each made editable.
        /// </summary>
        public static Model CreateEditableModel(this IEnumerable<Field> fields)
        {
            return new Model(fields.Where(f => f.Definition != null).Select(f =>
                {
                    var options = f.Definition.CloneOptions();
                    options.Editable = true;
                    return f.Definition.Clone(options);
                }));
        }

        /// <summary>
        /// Whether no field of the payload holds a value.
        /// </summary>
        public static bool IsValueEmpty(this Payload payload)
        {
            return payload.Fields.All(f => f.IsEmpty());
        }

        /// <summary>
        /// Reads the <c>atom:id</c> of an Atom entry given as XML text. Returns false, with a null
        /// id, when the text is not an Atom entry with an id.
        /// </summary>
        public static bool TryExtractIdFromAtomEntryString(this string value, out string id)
        {
            id = null;
            if (!IsAtomEntry(value))
                return false;
            var idElement = XElement.Parse(value).Element(VdfConstants.AtomNs + "id");
            if (idElement == null)
                return false;
            id = idElement.Value;
            return true;
        }

        /// <summary>
        /// The text followed by a line break.
        /// </summary>
        public static string AppendNewLine(this string value)
        {
            return value + Environment.NewLine;
        }

        private static bool IsAssetImage(Field field)
        {
            return field != null && field.Definition != null && field.Definition.TypeDef.MediaType == MediaTypes.AssetImage;
        }

        private static bool IsAtomEntry(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            try
            {
                return XElement.Parse(value).Name == VdfConstants.AtomNs + "entry";
            }
            catch (XmlException)
            {
                return false;
            }
        }
    }
}
