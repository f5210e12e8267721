namespace Selroto.Collections
{
    using System;
    using System.Collections.Generic;

    /// <summary>Defines sorting criteria of item.</summary>
    /// <typeparam name="T">Type of item.</typeparam>
    public class SortingCriteria<T>
    {
        /// <summary>The sort order.</summary>
        private SortOrder order;

        /// <summary>Comparer used to compare T</summary>
        private IComparer<T> comparison;

        /// <summary>Initializes a new instance of the SortingCriteria class.</summary>
        /// <param name="order">The sort order.</param>
        /// <param name="comparison">In case the object needs comparison function this parameter takes it.</param>
        public SortingCriteria(SortOrder order, IComparer<T> comparison) {
            // Neither value is checked; a null comparer only fails later when Ascending or
            // Descending order compares items.
            this.order = order;
            this.comparison = comparison;
        }

        /// <summary>Gets the comparer.</summary>
        public IComparer<T> Comparer { get { return this.comparison; } }

        /// <summary>Gets the sort order.</summary>
        public SortOrder Order { get { return this.order; } }

        /// <summary>String representation of the SortOrder parameter</summary>
        /// <param name="order">The Sortorder.</param>
        /// <returns>Corresponding String</returns>
        public static string ToString(SortOrder order)
        {
            // Every value other than NoSort and Ascending, including undefined ones, is reported
            // as Descending.
            switch (order)
            {
                case SortOrder.NoSort:
                    return "NoSort";
                case SortOrder.Ascending:
                    return "Ascending";
                default:
                    return "Descending";
            }
        }

        /// <summary>String representation of the object</summary>
        /// <returns>Return string</returns>
        public override string ToString()
        {
            // The static overload is named explicitly because this override takes no argument.
            return "SortingCriteria: " + ToString(this.Order);
        }

    }
}
