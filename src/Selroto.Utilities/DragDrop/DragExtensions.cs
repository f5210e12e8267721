/*
 * Reduces a set of dragged objects to those that have no ancestor, by IsAncestorOf, among the
 * others kept.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Selroto.Utilities.DragDrop
{
    public static class DragExtensions
    {
        /// <summary>
        /// Removes all the entries that are children of other entries
        /// left with only the smallest common subtree
        /// </summary>
        public static IList<IDraggableObject> SmallestCompatibleSubtree(this IEnumerable<IDraggableObject> entries)
        {
            var pEntries = new Collection<IDraggableObject>();
            // Reads pEntries while the loop below fills it, so each entry is checked only against
            // the entries kept before it.
            System.Func<IDraggableObject, bool> test = delegate(IDraggableObject entry)
            {
                return pEntries.All(pe => !pe.IsAncestorOf(entry));
            };

            foreach (IDraggableObject obj in entries.Where(test))
            {
                pEntries.Add(obj);
            }

            // The first pass misses ancestors that come after their descendants: for [child C,
            // parent P] it keeps both, and this pass drops C.
            var result = new Collection<IDraggableObject>();
            foreach (IDraggableObject p in pEntries)
            {
                if (!pEntries.Any(pe => pe.IsAncestorOf(p)))
                {
                    result.Add(p);
                }
            }
            return result;
        }
    }
}
