namespace Selroto.Collections
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>Multiset that counts how often each item was added; enumeration yields every occurrence.</summary>
    /// <typeparam name="T">Item type.</typeparam>
    public class CountedBag<T> : IEnumerable<T>
    {
        /// <summary>Number of occurrences per item; items with no occurrence are not kept.</summary>
        private readonly Dictionary<T, int> counts = new Dictionary<T, int>();

        /// <summary>Initializes a new, empty instance of the <see cref="CountedBag{T}"/> class.</summary>
        public CountedBag()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="CountedBag{T}"/> class holding the items.</summary>
        /// <param name="items">The items, each occurrence counted.</param>
        public CountedBag(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                this.Add(item);
            }
        }

        /// <summary>Adds one occurrence of the item.</summary>
        /// <param name="item">The item.</param>
        /// <returns>The count held before the call.</returns>
        public int Add(T item)
        {
            int count;
            this.counts.TryGetValue(item, out count);
            this.counts[item] = count + 1;
            return count;
        }

        /// <summary>Removes one occurrence of the item.</summary>
        /// <param name="item">The item.</param>
        /// <returns>The count held before the call; 0 if the item was absent.</returns>
        public int Remove(T item)
        {
            int count;
            if (!this.counts.TryGetValue(item, out count))
            {
                return 0;
            }
            if (count == 1)
            {
                this.counts.Remove(item);
            }
            else
            {
                this.counts[item] = count - 1;
            }
            return count;
        }

        /// <summary>Multiset difference: each item as often as it occurs here beyond its count in <paramref name="other"/>.</summary>
        /// <param name="other">The bag to subtract.</param>
        /// <returns>A new bag.</returns>
        public CountedBag<T> Minus(CountedBag<T> other)
        {
            var result = new CountedBag<T>();
            foreach (var pair in this.counts)
            {
                int otherCount;
                other.counts.TryGetValue(pair.Key, out otherCount);
                if (pair.Value > otherCount)
                {
                    result.counts[pair.Key] = pair.Value - otherCount;
                }
            }
            return result;
        }

        /// <summary>Returns an enumerator that yields each occurrence.</summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            return this.counts.SelectMany(pair => Enumerable.Repeat(pair.Key, pair.Value)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
