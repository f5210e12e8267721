using System;
using System.Collections.Generic;

namespace Selroto.Utilities.General
{
    /// <summary>
    /// Equality comparing using lambdas.
    /// </summary>
    public class LambdaEqualityComparer<T> : IEqualityComparer<T>
    {
        /// <summary>
        /// Both functions must agree: objects that equalFunc treats as equal have to get the same
        /// hash from hashFunc, or hashed collections will not find them.
        /// </summary>
        private readonly Func<T, T, bool> equalFunc;
        private readonly Func<T, int> hashFunc;

        /// <summary>
        /// Initializes a new instance of the <see cref="LambdaEqualityComparer&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="equalFunc">The function that is used to compare two objects.</param>
        /// <param name="hashFunc">The function that is used to compute the hash code for an object.</param>
        public LambdaEqualityComparer(Func<T, T, bool> equalFunc, Func<T, int> hashFunc)
        {
            this.equalFunc = equalFunc;
            this.hashFunc = hashFunc;
        }

        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type <paramref name="T"/> to compare.</param>
        /// <param name="y">The second object of type <paramref name="T"/> to compare.</param>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        public bool Equals(T x, T y)
        {
            return equalFunc(x, y);
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified object.</returns>
        /// <exception cref="T:System.ArgumentNullException">The type of <paramref name="obj"/> is a reference type and <paramref name="obj"/> is null.</exception>
        public int GetHashCode(T obj)
        {                        
            // Null handling is left to hashFunc; this class adds no null check of its own.
            return hashFunc(obj);
        }
    }
}
