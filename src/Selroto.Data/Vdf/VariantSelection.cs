using System.Collections.Generic;

namespace Selroto.Data.Vdf
{
    /// <summary>
    /// Represents a variant
    /// </summary>
    public class VariantSelection
    {
        /// <summary>
        /// Displayed name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Value to submit to service if selected.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Starts empty and is filled only by callers.
        /// </summary>
        private List<string> hintPaths = new List<string>();
        /// <summary>
        /// Not in production yet - typically one path for template file and one for thumbnail
        /// </summary>
        public List<string> HintPaths
        {
            get
            {
                return hintPaths;
            }
        }

    }
}
