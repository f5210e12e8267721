using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Selroto.Media.Interop.Wpf
{
    public static class StringEnumeratorExtension
    {
        /// <summary>
        /// Gets the elements of the specified IStringEnumerator object as a collection of strings.
        /// </summary>
        /// <param name="strings">The IStringEnumerator instance.</param>
        /// <returns>The elements as a collection of strings.</returns>
        public static IEnumerable<string> ToEnumerable(this  IStringEnumerator strings)
        {
            var collection = new Collection<string>();
            var count = strings.Count;
            // COM enumerators are read by index into a materialised collection, so later
            // enumeration does not call back into COM; a count of zero yields an empty collection.
            for (var i = 0; i <= count - 1; i++)
            {
                collection.Add(strings.ElementAt(i));
            }
            return collection;
        }
    }
}
