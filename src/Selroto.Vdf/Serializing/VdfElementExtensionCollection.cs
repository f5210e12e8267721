using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace Selroto.Vdf.Serializing
{
    /// <summary>
    /// A collection of extension element (or null for no extensions). A collection
    /// instance is always non-null, but can of course be empty.
    /// </summary>
    public class VdfElementExtensionCollection : Collection<VdfElementExtension>
    {
        /// <summary>
        /// Create a new instance initially with no extensions.
        /// </summary>
        public VdfElementExtensionCollection()
        {
        }

        /// <summary>
        /// Create a new instance that wraps a copy of the specified collection.
        /// </summary>
        /// <param name="items">Collection to wrap (must not be null).</param>
        public VdfElementExtensionCollection(IEnumerable<VdfElementExtension> items)
            : this(new List<VdfElementExtension>(items))
        {
        }

        /// <summary>
        /// Create a new instance that wraps the specified collection.
        /// </summary>
        /// <param name="collectionToWrap">Collection to wrap (must not be null).</param>
        /// <exception cref="ArgumentException">If null items are present.</exception>
        public VdfElementExtensionCollection(IList<VdfElementExtension> collectionToWrap) : base(collectionToWrap)
        {
            // Items are checked only after base has taken the list, so a null item still throws
            // but only once the list is already wrapped.
            foreach (var extension in collectionToWrap)
            {
                if (extension == null)
                {
                    throw new ArgumentException("The collection contains null elements.", "collectionToWrap");
                }
            }
        }

        /// <summary>
        /// Get the first extension element with the specified name.
        /// </summary>
        /// <param name="name">The XML element name (must not be null).</param>
        /// <returns>The found element, or null if not present.</returns>
        public VdfElementExtension Element(XName name)
        {
            // A null name returns null rather than throwing, unlike the summary's precondition.
            if (name == null) return null;

            foreach (var extension in this)
            {
                if (extension.Name == name)
                {
                    return extension;
                }
            }

            return null;
        }

        /// <summary>
        /// Enumerate all extension elements with the specified name.
        /// </summary>
        /// <param name="name">The XML element name (use null for none).</param>
        /// <returns>Sequence of extension elements.</returns>
        public IEnumerable<VdfElementExtension> Elements(XName name)
        {
            // Because this is an iterator, the null check and the scan run only when the result is
            // enumerated, not at call time.
            if (name == null) yield break;

            foreach (var extension in this)
            {
                if (extension.Name == name)
                {
                    yield return extension;
                }
            }
        }

        /// <summary>
        /// Enumerate all extension elements with the specified XML name space.
        /// </summary>
        /// <param name="ns">The XML name space name (use null for none).</param>
        /// <returns>Sequence of extension elements.</returns>
        public IEnumerable<VdfElementExtension> Elements(XNamespace ns)
        {
            // Compares the namespace only, so elements with any local name in that namespace are
            // returned in collection order.
            if (ns == null) yield break;

            foreach (var extension in this)
            {
                if (extension.Name.Namespace == ns)
                {
                    yield return extension;
                }
            }
        }

        /// <summary>
        /// Add a new element, must not be null.
        /// </summary>
        /// <param name="index">The index at which the element should be inserted.</param>
        /// <param name="item">The element to insert.</param>
        /// <exception cref="ArgumentNullException">If element is null.</exception>
        protected override void InsertItem(int index, VdfElementExtension item)
        {
            // Add and Insert both route through here, so this check keeps null out of every
            // insertion path.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Replace an element, must not be null.
        /// </summary>
        /// <param name="index">The index of the element to update</param>
        /// <param name="item">The new element.</param>
        /// <exception cref="ArgumentNullException">If element is null.</exception>
        protected override void SetItem(int index, VdfElementExtension item)
        {
            // The indexer setter routes through here, so replacing an entry with null is rejected
            // as well.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            base.SetItem(index, item);
        }
    }
}
