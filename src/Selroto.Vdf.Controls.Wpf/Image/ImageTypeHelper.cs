using System;
using System.Linq;
using System.Text.RegularExpressions;
using Selroto.Vdf.Extensions;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf.Image
{
    /// <summary>
    /// Sorts image field values into absolute URI, control image or pool path, atom entry XML, or
    /// unknown.
    /// </summary>
    public static class ImageTypeHelper
    {   
        // ReSharper disable once InconsistentNaming
        private const string VizGhPathPattern = @"^([A-Z]+)\*/?([^/\\\: .,;?\*#\$@""<>{}`´\^]+)(/([^/\\\: .,;?\*#\$@""<>{}`´\^]+))*$";
        // ReSharper disable once InconsistentNaming
        private const string ControlImagePattern = @"^[^/\\*]+$";

        /// <summary>
        /// Throws a new <see cref="ArgumentNullException" /> if <paramref name="value" /> or <paramref name="definition" /> is null.
        /// </summary>
        /// <param name="value">Must be non-null</param>
        /// <param name="definition">Must be non-null</param>
        /// <returns>Found ImageType or ImageType.Unknown if the type could not be determined.</returns>
        public static ImageType GetImageType(string value, FieldDef definition)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }

            // The URI check must come first. A value like "urn:x" has no slash and would otherwise
            // match the control image pattern.
            if (IsUri(value))
            {
                return ImageType.Uri;
            }

            // A control image is any non-empty value without '/', '\' or '*', such as "logo". A
            // pool path is uppercase letters, then '*', then slash-separated segments, such as
            // "IMAGE*folder/name".
            if (IsControlImage(value) || IsImagePool(value))
            {
                return ImageType.ControlImage;
            }
            
            // Reached only when the value itself matches no pattern. The field's declared media
            // type then decides.
            if (definition.TypeDef.MediaType == "application/atom+xml;type=entry;media=image")
            {
                return ImageType.AssetXmlImage;
            }            

            // An empty value matches no pattern, so it ends here or as AssetXmlImage.
            return ImageType.Unknown;
        }
        
        public static bool IsUri(string val)
        {
            Uri uriResult;
            return Uri.TryCreate(val, UriKind.Absolute, out uriResult);
        }

        public static bool IsImagePool(string val)
        {
            // In .NET, '$' also matches before a final '\n', so "IMAGE*a\n" would pass the regex
            // without the control-character check.
            return !ContainsControlChars(val) && Regex.IsMatch(val, VizGhPathPattern); 
        }

        public static bool IsControlImage(string val)
        {
            return Regex.IsMatch(val, ControlImagePattern); 
        }

        /// <summary>
        /// Returns <code>false</code> if image is Uri type.
        /// Inspects the atom:entry content if image is from GraphicHub.
        /// </summary>
        internal static bool IsVizGhImageType(string value, FieldDef fieldDef)
        {
            // Checked before GetImageType, which throws on null.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            ImageType imageType = GetImageType(value, fieldDef);

            // For atom entry XML, the image value inside the atom content is classified, not the
            // whole XML.
            var imageAssetValueType =
                imageType == ImageType.AssetXmlImage
                    ? value.ExtractAtomContentValue("application/vnd.selroto.viz.image")
                    : value;
            if (string.IsNullOrEmpty(imageAssetValueType))
            {
                return false;
            }

            ImageType imageAssetType = GetImageType(imageAssetValueType, fieldDef);
            // Absolute URIs do not count as graphics hub images; Unknown is the type of an unset
            // value.
            return (imageAssetType == ImageType.ControlImage || imageAssetType == ImageType.Unknown ||
                    imageAssetType == ImageType.AssetXmlImage);
        }

        /// <summary>
        /// Returns true if this value contains control characters.
        /// </summary>
        static bool ContainsControlChars(string val)
        {
            return val.Any(char.IsControl);
        }
    }
}
