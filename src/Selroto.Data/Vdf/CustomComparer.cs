using System;
using System.Collections.Generic;


namespace Selroto.Data.Vdf
{
	/// <summary>
	/// This class is used to create custom comparerers for use with linq
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class CustomComparer<T> : IEqualityComparer<T>
	{
        /// <summary>
        /// Equality is left entirely to the supplied delegate.
        /// </summary>
        private readonly Func<T, T, bool> comparer;
        public CustomComparer(Func<T, T, bool> comparer)
		{
			if (comparer == null)
				throw new ArgumentNullException("comparer");
            this.comparer = comparer;
		}

		public bool Equals(T x, T y)
		{
            return this.comparer(x, y);
		}

	    /// <summary>
	    /// The hash uses the lower-cased ToString text, so the delegate must treat as equal only
	    /// objects whose text matches ignoring case, or LINQ set operations will miss matches; a
	    /// null obj throws.
	    /// </summary>
	    public int GetHashCode(T obj)
        {
            return obj.ToString().ToLower().GetHashCode();
        }
    }
}
