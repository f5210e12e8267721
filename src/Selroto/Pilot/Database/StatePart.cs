namespace Selroto.Pilot.Database
{
	using System;

	/// <summary>
	/// Describes a part of the state of an entity.
	/// </summary>
	internal class StatePart
	{
		/// <summary>
		/// Initializes a new instance of the StatePart class.
		/// </summary>
		public StatePart(string what, IComparable value)
		{
			What = what;
			Value = value;
		}

	    /// <summary>
	    /// IComparable lets state parts be compared by value. A null Value prints as "What: ".
	    /// </summary>
	    internal IComparable Value { get; private set; }

	    internal string What { get; private set; }

        /// <summary>
        /// Returns a string representation of this state part.
        /// </summary>
        /// <remarks>This returns something like "What: Value"</remarks>
        /// <returns>The string representation of this state part.</returns>
        public override string ToString()
		{
			return What + ": " + Value;
		}
	}
}
