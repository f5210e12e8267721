/*
 * Ties an external identifier to template, concept, variant, description and continue count, all
 * held as strings.
 */
namespace Selroto.Data.Models
{
    public class ExternalId
    {
        public string ExtId { get; set; }
        public string TemplateId { get; set; }
        public string ConceptName { get; set; }
        public string VariantName { get; set; }
        public string Description { get; set; }
        public string ContinueCount { get; set; }
    }
}
