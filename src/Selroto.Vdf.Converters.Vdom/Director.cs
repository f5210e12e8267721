using System;
using System.Collections.Generic;

namespace Selroto.Vdf.Converters.Vdom
{
    /// <summary>
    /// Simple representation of a director (from Viz Artist).
    /// </summary>
    public class Director
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public Director()
        {
            // Keyframes starts as an empty list so callers can add to it without a null check;
            // only subclasses may replace it.
            Keyframes = new List<Keyframe>();
        }

        /// <summary>
        /// Gets or sets the name of the director.
        /// </summary>
        /// <value>The name of the director.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the duration of the director.
        /// </summary>
        /// <value>The duration.</value>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Gets or sets the list of keyframes.
        /// </summary>
        /// <value>The keyframes.</value>
        public List<Keyframe> Keyframes { get; protected set; }

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Returns null when Name has not been set.
            return Name;
        }
    }
}
