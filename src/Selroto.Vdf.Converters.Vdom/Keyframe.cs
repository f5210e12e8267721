using System;

namespace Selroto.Vdf.Converters.Vdom
{
    /// <summary>
    /// Simple representation of a keyframe (from Viz Artist).
    /// </summary>
    public class Keyframe
    {
        /// <summary>
        /// Gets or sets the time position (local to the director), in milliseconds.
        /// </summary>
        /// <value>The time.</value>
        public double Time { get; set; }

        /// <summary>
        /// Gets or sets the direction of the keyframe; forwards, backwards etc.
        /// </summary>
        /// <value>The direction.</value>
        public string Direction { get; set; }

        /// <summary>
        /// Gets or sets the type of the keyframe.
        /// </summary>
        /// <value>The type.</value>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the name of the keyframe.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Null members appear as empty text between the commas.
            return Name + ", " + Type + ", " + Time + ", "
                    + Direction;
        }
    }
}
