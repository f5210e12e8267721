using System;
using System.Collections.Generic;
using System.Linq;

namespace Selroto.Vdf.Modeling
{
    /// <summary>
    /// Represents a choice that can be made on a <see cref="ChoiceFieldDef"/>.
    /// A choice consists of either an explicit set of alternatives, or
    /// a dynamic collection of alternatives described by a <see cref="CollectionSource"/>.
    /// </summary>
    public sealed class Choice : ChoiceBase
    {
        /// <summary>
        /// Creates a new instance of the <see cref="Choice"/> class.
        /// </summary>
        /// <param name="scope">The choice scope.</param>
        /// <param name="alternatives">The alternatives in this choice.</param>
        /// <param name="displayAttributes">Display attributes.</param>
        public Choice(ChoiceScope scope, IEnumerable<Alternative> alternatives, DisplayAttributes displayAttributes = null)
            : base(alternatives, displayAttributes)
        {
            Scope = scope;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Choice"/> class.
        /// </summary>
        /// <param name="scope">The choice scope.</param>
        /// <param name="alternativeValues">The values of the alternatives in this choice.</param>
        /// <param name="displayAttributes">Display attributes.</param>
        public Choice(ChoiceScope scope, IEnumerable<string> alternativeValues, DisplayAttributes displayAttributes = null)
            : base(alternativeValues, displayAttributes)
        {
            Scope = scope;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Choice"/> class.
        /// </summary>
        /// <param name="scope">The choice scope.</param>
        /// <param name="collectionSource">A collection source.</param>
        /// <param name="displayAttributes">Display attributes.</param>
        public Choice(ChoiceScope scope, CollectionSource collectionSource, DisplayAttributes displayAttributes = null)
            : base(displayAttributes)
        {
            if (collectionSource == null) { throw new ArgumentNullException("collectionSource", "Creating a choice with a collection source should always supply an instance."); }
            Scope = scope;
            CollectionSource = collectionSource;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Choice"/> class.
        /// </summary>
        /// <param name="scope">The choice scope.</param>
        /// <param name="feedUri">An absolute URI to a dynamic collection of alternatives in this choice.</param>
        /// <param name="displayAttributes">Display attributes.</param>
        public Choice(ChoiceScope scope, Uri feedUri, DisplayAttributes displayAttributes = null)
            : base(displayAttributes)
        {
            Scope = scope;
            // Uses the default mode, with no link relation and no subfields; a null feedUri throws
            // inside CollectionSource.
            CollectionSource = new CollectionSource(feedUri);
        }

        /// <summary>
        /// Gets the scope of this choice.
        /// </summary>
        public ChoiceScope Scope { get; private set; }

        /// <summary>
        /// Gets the collection source for this choice.
        /// </summary>
        public CollectionSource CollectionSource { get; private set; }

        public override string ToString()
        {
            // Exactly one of the two sources is set by the constructors, so the collection source
            // is checked first.
            return "Choice: " + (CollectionSource != null ? CollectionSource.ToString() : string.Join(", ", Alternatives));
        }
    }
}
