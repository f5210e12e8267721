/*
 * Holds a tag's identifier, name, last update time and a template count.
 */
using System;
using Selroto.Vdf;

namespace Selroto.Data.Models
{
    public class Tag
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public DateTime UpdatedDate { get; set; }

        public int TemplatesCount { get; set; }

    }
}
