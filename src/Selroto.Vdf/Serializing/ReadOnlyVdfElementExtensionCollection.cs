/*
 * Gives the base extension collection a read-only list: either one shared empty list or a snapshot
 * of the given items.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Selroto.Vdf.Serializing
{
    public class ReadOnlyVdfElementExtensionCollection : VdfElementExtensionCollection
    {
        private static readonly ReadOnlyCollection<VdfElementExtension> EmptyExtensionCollection = new ReadOnlyCollection<VdfElementExtension>(new VdfElementExtension[0]);

        public ReadOnlyVdfElementExtensionCollection() : base(EmptyExtensionCollection)
        {
        }

        /// <summary>
        /// The items are copied into a new list first, so later changes to the source sequence do
        /// not show here.
        /// </summary>
        public ReadOnlyVdfElementExtensionCollection(IEnumerable<VdfElementExtension> items) : base(new List<VdfElementExtension>(items).AsReadOnly())
        {
        }
    }
}
