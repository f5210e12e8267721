using System.Collections.Generic;
using Selroto.Vdf.Serializing;

namespace Selroto.Data.Vdf
{
    /// <summary>
    /// Represents an alternative in an alternative choice
    /// </summary>
    public class ChoiceAlternative
    {
        /// <summary>
        /// Nested alternatives start empty and are exposed only through the getter, so callers fill
        /// the list in place.
        /// </summary>
        private List<ChoiceAlternative> alternatives = new List<ChoiceAlternative>();
        /// <summary>
        /// The displayed name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The value submitted when the choice is selected
        /// </summary>
        public string Value { get; set; }

        public List<ChoiceAlternative> ChoiceAlternatives
        {
            get
            {
                return alternatives;
            }
        }


        /// <summary>
        /// Starts empty and is never filled here; callers add to the returned list directly.
        /// </summary>
        private List<string> hintPaths = new List<string>();
        /// <summary>
        /// For further use.
        /// </summary>
        public List<string> HintPaths
        {
            get { return hintPaths; }
        }

    }
}
