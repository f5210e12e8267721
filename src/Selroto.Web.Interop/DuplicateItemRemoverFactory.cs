/*
 * The factory returns a fresh remover with an empty history on each call. The remover flags an id
 * as a duplicate when it was first recorded at a different location, and the dictionary is locked
 * so callers on several threads can share one remover.
 */
using System.Collections;
using System.Collections.Generic;

namespace Selroto.Web.Interop
{
    public class DuplicateItemRemoverFactory : IDuplicateItemRemoverFactory
    {
        public IDuplicateItemRemover CreateDuplicateItemRemover()
        {
            return new DuplicateItemRemover();
        }
    }

    public class DuplicateItemRemover : IDuplicateItemRemover
    {
        private readonly IDictionary seenItems = new Dictionary<object, object>();

        public bool HasBeenSeen(string id, object location)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            lock (seenItems)
            {
                // Locations are compared by reference, and the first location stays the owner. For
                // example, ("a", L1) gives false and records L1, ("a", L1) again gives false, and
                // ("a", L2) gives true without changing the entry. A null or empty id is never
                // recorded.
                bool exists = seenItems.Contains(id) && seenItems[id] != location;
                if(!exists)
                {
                    seenItems[id] = location;
                }
                return exists;
            }
        }

    }
}
