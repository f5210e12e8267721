using System;

namespace Selroto.Data.Models
{
    /// <summary>
    /// Used to associate thumbnails and concepts with a template.
    /// </summary>
    public class TemplateConceptInfo
    {
        /// <summary>
        /// Plain record linking a concept to a template; nothing checks that the ids match.
        /// </summary>
        public string ConceptId { get; set; }
        public string ConceptName { get; set; }
        public string TemplateId { get; set; }
        public Uri ThumbnailUri { get; set; }
        public Uri TemplateUri { get; set; }
    }
}
