namespace Selroto.Collections
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;

    /// <summary>Dictionary that reports its changes through <see cref="CollectionChanged"/>, with
    /// <see cref="KeyValuePair{TKey,TValue}"/> items: Add for a new key, Replace when a key is overwritten,
    /// Remove, and Reset on Clear.</summary>
    /// <typeparam name="TKey">Key type.</typeparam>
    /// <typeparam name="TValue">Value type.</typeparam>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IDictionary, INotifyCollectionChanged
    {
        /// <summary>The entries.</summary>
        private readonly Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();

        /// <summary>Occurs when an entry is added, replaced or removed, or the dictionary is cleared.</summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>Gets the number of entries.</summary>
        public int Count { get { return this.dictionary.Count; } }

        /// <summary>Gets the keys.</summary>
        public ICollection<TKey> Keys { get { return this.dictionary.Keys; } }

        /// <summary>Gets the values.</summary>
        public ICollection<TValue> Values { get { return this.dictionary.Values; } }

        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly { get { return false; } }
        bool IDictionary.IsReadOnly { get { return false; } }
        bool IDictionary.IsFixedSize { get { return false; } }
        ICollection IDictionary.Keys { get { return this.dictionary.Keys; } }
        ICollection IDictionary.Values { get { return this.dictionary.Values; } }
        object ICollection.SyncRoot { get { return ((ICollection)this.dictionary).SyncRoot; } }
        bool ICollection.IsSynchronized { get { return false; } }

        /// <summary>Gets or sets the value of a key; setting an existing key raises Replace, a new key Add.</summary>
        /// <param name="key">The key.</param>
        public TValue this[TKey key]
        {
            get { return this.dictionary[key]; }
            set
            {
                TValue oldValue;
                if (this.dictionary.TryGetValue(key, out oldValue))
                {
                    this.dictionary[key] = value;
                    this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                        new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, oldValue)));
                }
                else
                {
                    this.Add(key, value);
                }
            }
        }

        object IDictionary.this[object key]
        {
            get
            {
                TValue value;
                return key is TKey && this.dictionary.TryGetValue((TKey)key, out value) ? (object)value : null;
            }
            set { this[(TKey)key] = (TValue)value; }
        }

        /// <summary>Adds an entry; throws if the key exists.</summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Add(TKey key, TValue value)
        {
            this.dictionary.Add(key, value);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                new KeyValuePair<TKey, TValue>(key, value)));
        }

        /// <summary>Removes the entry of a key.</summary>
        /// <param name="key">The key.</param>
        /// <returns>True if the key was present.</returns>
        public bool Remove(TKey key)
        {
            TValue value;
            if (!this.dictionary.TryGetValue(key, out value))
            {
                return false;
            }
            this.dictionary.Remove(key);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                new KeyValuePair<TKey, TValue>(key, value)));
            return true;
        }

        /// <summary>Removes every entry and raises Reset.</summary>
        public void Clear()
        {
            this.dictionary.Clear();
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>Determines whether the key is present.</summary>
        /// <param name="key">The key.</param>
        /// <returns>True if present.</returns>
        public bool ContainsKey(TKey key)
        {
            return this.dictionary.ContainsKey(key);
        }

        /// <summary>Gets the value of a key if present.</summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value, or the default.</param>
        /// <returns>True if present.</returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            return this.dictionary.TryGetValue(key, out value);
        }

        /// <summary>Returns an enumerator over the entries.</summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return this.dictionary.GetEnumerator();
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            this.Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)this.dictionary).Contains(item);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)this.dictionary).CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)this).Contains(item) && this.Remove(item.Key);
        }

        void IDictionary.Add(object key, object value)
        {
            this.Add((TKey)key, (TValue)value);
        }

        bool IDictionary.Contains(object key)
        {
            return key is TKey && this.dictionary.ContainsKey((TKey)key);
        }

        void IDictionary.Remove(object key)
        {
            if (key is TKey)
            {
                this.Remove((TKey)key);
            }
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            return ((IDictionary)this.dictionary).GetEnumerator();
        }

        void ICollection.CopyTo(System.Array array, int index)
        {
            ((ICollection)this.dictionary).CopyTo(array, index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>Raises <see cref="CollectionChanged"/>.</summary>
        /// <param name="e">The change.</param>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var handler = this.CollectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
