/*
 * Groups numeric template, concept and variant identifiers as one value.
 */
namespace Selroto.Data.Models
{
    public class ElementThumbnailInfo
    {
        public long TemplateID { get; set; }

        public long ConceptID { get; set; }

        public long VariantID { get; set; }

    }
}
