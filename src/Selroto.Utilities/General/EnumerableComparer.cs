/*
 * Orders sequences lexicographically: both are walked in step, and the first unequal pair of
 * elements decides. When one sequence runs out first, the shorter one sorts first.
 */
using System.Collections.Generic;

namespace Selroto.Utilities.General
{
    /// <summary>
    /// This class allow us to compare two sequences of Ts by comparing the elements.
    /// </summary>
    /// <typeparam name="T">Type of the elements inside the sequence</typeparam>
    public class EnumerableComparer<T> : IComparer<IEnumerable<T>>
    {    
        private readonly IComparer<T> comp;

        /// <summary>
        /// Comparer&lt;T&gt;.Default uses T's IComparable implementation when it has one.
        /// </summary>
        public EnumerableComparer()
        {
            comp = Comparer<T>.Default;
        }

        public EnumerableComparer(IComparer<T> comparer)
        {
            comp = comparer;
        }

        public int Compare(IEnumerable<T> x, IEnumerable<T> y)
        {
            // A null x or y throws NullReferenceException here; both enumerators are disposed on
            // every return path.
            using (var xIter = x.GetEnumerator())
            {
                using (var yIter = y.GetEnumerator())
                {
                    bool moreX, moreY;
                    int result;
                    do
                    {
                        moreX = xIter.MoveNext();
                        moreY = yIter.MoveNext();

                        if (!moreX && !moreY)
                        {
                            return 0;
                        }

                        // Example: [1, 2] against [1, 2, 3] reaches this after two equal pairs and
                        // returns -1, while [1, 3] against [1, 2, 5] returns 1 at the second pair.
                        if (!moreX)
                        {
                            return -1;
                        }

                        if (!moreY)
                        {
                            return 1;
                        }

                        result = comp.Compare(xIter.Current, yIter.Current);
                    }
                    while (result == 0);
                    return result;
                }
            }
        }
    }
}
