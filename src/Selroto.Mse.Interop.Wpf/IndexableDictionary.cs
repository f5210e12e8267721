/*
 * Adapts a string-to-string IDictionary to the COM dictionary interface by forwarding each call to
 * the wrapped map. Positional reads use LINQ ElementAt over Keys and Values, so each read walks up
 * to index items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// Wrapper class for a Dictionary containing strings mapped to strings, so that it can be used from COM.
    /// </summary>
    [Guid("A8F63AFC-C9D1-42b1-8290-1F6803F5F61A")]
    [ComVisible(true)]
    public class IndexableDictionary : IInteropDictionary
    {
        private readonly IDictionary<string, string> dictionary;

        public IndexableDictionary()
        {
            dictionary = new Dictionary<string, string>();
        }

        /// <summary>
        /// Keeps the caller's dictionary without copying it, so changes made here appear in the
        /// caller's map and the reverse.
        /// </summary>
        public IndexableDictionary(IDictionary<string, string> dictionary)
        {
            this.dictionary = dictionary;
        }

        public IDictionary<string, string> Dictionary
        {
            get { return dictionary; }
        }

        public int Count()
        {
            return Dictionary.Count;
        }

        public string GetValue(string key)
        {
            // Uses the indexer, so an absent key throws KeyNotFoundException; call ContainsKey
            // first.
            return Dictionary[key];
        }

        public string GetKeyAt(int index)
        {
            // Keys and Values enumerate in matching order, so GetKeyAt(i) and GetValueAt(i) give
            // one pair while the map is unchanged.
            return Dictionary.Keys.ElementAt(index);
        }

        public string GetValueAt(int index)
        {
            return Dictionary.Values.ElementAt(index);
        }

        public void SetValue(string key, string value)
        {
            Dictionary[key] = value;
        }

        public void Remove(string key)
        {
            Dictionary.Remove(key);
        }

        public bool ContainsKey(string key)
        {
            return Dictionary.ContainsKey(key);
        }
    }
}
