using System;
using System.Linq;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;

namespace Selroto.Data.Models
{
    /// <summary>
    /// Represents a Template element from the data and design services REST API.
    /// </summary>
    public class Template: TemplateInfo
    {        
        /// <summary>
        /// Model is used by DataElement.FromTemplate to build a new payload, so it must be set
        /// before that call.
        /// </summary>
        public Model Model { get; set; }

        public Uri UpdateScriptUri { get; set; }

        public Uri ModelUri { get; set; }

        public Uri SaveElementUri { get; set; }                

    }

 
}
