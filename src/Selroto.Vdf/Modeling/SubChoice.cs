using System;
using System.Collections.Generic;

namespace Selroto.Vdf.Modeling
{
    /// <summary>
    /// A sub choice with a set of alternatives, set as the constructor parameter.
    /// </summary>
    public sealed class SubChoice : ChoiceBase
    {
        /// <summary>
        /// Initializes a new SubChoice instance.
        /// </summary>
        /// <param name="alternatives">The alternatives.</param>
        /// <param name="displayAttributes">The display attributes.</param>
        public SubChoice(IEnumerable<Alternative> alternatives, DisplayAttributes displayAttributes = null)
            : base(alternatives, displayAttributes)
        {}

	    /// <summary>
        /// Initializes a new SubChoice instance.
	    /// </summary>
	    /// <param name="alternativeValues">Alternative values. Each of these alternatives will only have their value set.</param>
	    /// <param name="displayAttributes">The display attributes.</param>
	    public SubChoice(IEnumerable<string> alternativeValues, DisplayAttributes displayAttributes = null)
            : base(alternativeValues, displayAttributes)
	    {
	    }

	    /// <summary>
		/// Converts value to a string.
	    /// </summary>
	    /// <returns>
		/// A <see cref="System.String" /> that represents this instance.
	    /// </returns>
	    public override string ToString()
	    {
            // Shows the alternatives joined by commas, for example "Sub-Choice: a, b", using each
            // alternative's own ToString.
            return "Sub-Choice: " + DotNet35Backport.StringJoin(", ", Alternatives);
	    }
    }
}
