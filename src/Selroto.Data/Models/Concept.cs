using System;
using Selroto.Vdf;

namespace Selroto.Data.Models
{
    /// <summary>
    /// Represents a concept that are associated with on or more templates.
    /// </summary>
    public class Concept
    {
        /// <summary>
        /// Plain record filled from the service; no validation is applied here.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }
        public Uri TemplatesUri { get; set; }


    }
}
