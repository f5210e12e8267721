namespace Selroto.Collections
{
    using System;
    using System.Collections.Generic;

    /// <summary>Dictionary whose indexer creates the value of a missing key on first read and keeps it.</summary>
    /// <typeparam name="TKey">Key type.</typeparam>
    /// <typeparam name="TValue">Value type.</typeparam>
    public class LazyDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDictionary<TKey, TValue>
    {
        /// <summary>Creates the value of a key.</summary>
        private readonly Func<TKey, TValue> create;

        /// <summary>Initializes a new instance of the <see cref="LazyDictionary{TKey,TValue}"/> class.</summary>
        /// <param name="create">Creates the value of a key read for the first time.</param>
        public LazyDictionary(Func<TKey, TValue> create)
        {
            this.create = create;
        }

        /// <summary>Gets the value of a key, creating and storing it when missing, or sets it.</summary>
        /// <param name="key">The key.</param>
        public new TValue this[TKey key]
        {
            get
            {
                TValue value;
                if (!this.TryGetValue(key, out value))
                {
                    value = this.create(key);
                    this.Add(key, value);
                }
                return value;
            }
            set { base[key] = value; }
        }
    }
}
