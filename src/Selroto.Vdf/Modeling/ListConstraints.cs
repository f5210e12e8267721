/*
 * Holds list count limits and a payload-uniqueness flag, set only at construction; the shorter
 * constructors chain to the full one, supplying false or the TypeDef default counts.
 */
namespace Selroto.Vdf.Modeling {
    public class ListConstraints {
        /// <summary>
        /// Maximum comes before minimum, and neither value is range-checked.
        /// </summary>
        public ListConstraints(int maximumCount, int minimumCount, bool uniquePayloads) {
            MaximumCount = maximumCount;
            MinimumCount = minimumCount;
            UniquePayloads = uniquePayloads;
        }

        public ListConstraints(int maximumCount, int minimumCount) : this(maximumCount, minimumCount, false) {
        }

        public ListConstraints(bool uniquePayloads) : this(TypeDef.DefaultMaximumCount, TypeDef.DefaultMinimumCount, uniquePayloads) {
        }

        public bool UniquePayloads { get; private set; }

        public int MaximumCount { get; private set; }

        public int MinimumCount { get; private set; }
    }
}
