using System;
using System.Collections;
using System.Collections.Generic;

namespace Selroto.Utilities.General
{
    /// <summary>
    /// Used to compare to object by extracting the numeric value.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class NumericComparison<T> : IComparer<T>
    {
        private readonly Func<T, int> keyAccessor;

        /// <summary>
        /// Used to extract the key from the objects.
        /// </summary>
        /// <param name="keyAccessor">Returns the value of the key</param>
        public NumericComparison(Func<T, int> keyAccessor)
        {
            this.keyAccessor = keyAccessor;
        }

        /// <summary>
        /// Compares two objects by comparing its keys as integers
        /// </summary>
        /// <param name="x">the first object</param>
        /// <param name="y">the second object</param>
        /// <returns>negative if x less than y; 0 if x and y equals; positive if x greather than y.</returns>
        public int Compare(T x, T y)
        {
            // Ordering relies only on the int keys; objects with equal keys compare as 0.
            return keyAccessor(x).CompareTo(keyAccessor(y));
        }
    }
}
