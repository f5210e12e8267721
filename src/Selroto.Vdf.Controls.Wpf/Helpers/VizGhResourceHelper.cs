/*
 * Decides whether a field definition refers to a graphics hub resource, and builds a copy of a
 * type definition with a different media type.
 */
using Selroto.Vdf.Controls.Wpf.Image;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf.Helpers
{
    internal class VizGhResourceHelper
    {
        public static bool IsVizGhResource(FieldDef fieldDef)
        {
            string mediaType = fieldDef.TypeDef.MediaType;
            if (mediaType == "application/vnd.selroto.viz.geom" || mediaType == "application/vnd.selroto.viz.material")
            {
                return true;
            }

            bool isImage = mediaType == "application/vnd.selroto.viz.image" ||
                           mediaType == "application/atom+xml;type=entry;media=image";
            // Image media types count only when the default value is a graphics hub image; an
            // empty default or an absolute URI gives false.
            return isImage && ImageTypeHelper.IsVizGhImageType(fieldDef.DefaultValue, fieldDef);
        }

        public static TypeDef ChangeMediaTypeOfGhResource(TypeDef typeDef, string newMediaType)
        {
            if (typeDef.MediaType == newMediaType)
            {
                return typeDef;
            }

            // When the media type already matches, the original TypeDef is returned as it is.
            // Otherwise the copy keeps the other attributes, rebuilds the size limits from the old
            // values and leaves out list constraints.
            var sizeConstraints = new ImageSizeConstraints(typeDef.MinSizePixels, typeDef.MinAspectRatio, typeDef.MaxAspectRatio);
            return new TypeDef(new TypeDefAttrs(newMediaType, typeDef.FeedSelectMode, typeDef.FeedSelectLinkRel,
                sizeConstraints, typeDef.XsdType, typeDef.UriMediaRange, typeDef.MaxLength, (ListConstraints)null));
        }
    }
}
