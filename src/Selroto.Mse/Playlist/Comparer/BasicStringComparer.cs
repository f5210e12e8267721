/*
 * Orders items by a string key taken from each item through a caller-given accessor, using the
 * chosen StringComparison.
 */
using System;
using System.Collections.Generic;

namespace Selroto.Mse.Playlist.Comparer
{
    public class BasicStringComparer<T> : IComparer<T>
    {
        private readonly Func<T, string> accessor;
        private readonly bool reverse;
        private readonly StringComparison comparison;

        public BasicStringComparer(Func<T, string> keyAccessor, StringComparison comparisonType, bool reverseOrder = false)
        {
            accessor = keyAccessor;
            comparison = comparisonType;
            reverse = reverseOrder;
        }

        /// <summary>
        /// Reverse order swaps the arguments instead of negating the result. For example, keys "a"
        /// and "b" compare negative normally and positive when reversed. string.Compare sorts a
        /// null key before any non-null key.
        /// </summary>
        public int Compare(T a, T b)
        {
            return !reverse ? 
                string.Compare(accessor(a), accessor(b), comparison) : 
                string.Compare(accessor(b), accessor(a), comparison);
        }
    }
}
