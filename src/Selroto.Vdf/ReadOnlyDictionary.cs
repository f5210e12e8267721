using System.Collections.Generic;

namespace Selroto.Vdf
{
    /// <summary>
    /// A read-only view of a dictionary, with one shared empty instance per type pair.
    /// </summary>
    /// <typeparam name="TKey">The key type.</typeparam>
    /// <typeparam name="TValue">The value type.</typeparam>
    public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>
    {
        /// <summary>
        /// An empty read-only dictionary; it can be shared because nothing can change it.
        /// </summary>
        public static readonly ReadOnlyDictionary<TKey, TValue> Empty = new ReadOnlyDictionary<TKey, TValue>(new Dictionary<TKey, TValue>());

        /// <summary>
        /// Wraps the given dictionary; later changes to it show through this view.
        /// </summary>
        /// <param name="dictionary">The dictionary to wrap.</param>
        public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }
    }
}
