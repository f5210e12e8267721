using System.ComponentModel;

namespace Selroto.Mse.Playlist.Filters
{
    /// <summary>
    /// Filters raise PropertyChanged and can be cloned.
    /// </summary>
    public interface IFilter<TFilteredType> : INotifyPropertyChanged, System.ICloneable
    {
        /// <summary>
        /// Matches is the single-step check. ExecuteFilter is used for stepwise chains.
        /// </summary>
        bool Matches(TFilteredType entry);
        /// <summary>
        /// Tells callers whether a change to the named property can alter this filter's result.
        /// </summary>
        bool DependsOnProperty(string propertyName);
        
        /// <summary>
        /// First step in stepwise filtering.
        /// Determines if the item would be matched at the begining of the execution. This is the normal state for the first filter of each priority queue.
        /// </summary>
        /// <param name="entry">The target event type entry which are matching by the filters.</param>
        /// <returns>Returns True if the filter is considered to match.</returns>
        bool ExecuteFilter(TFilteredType entry);
        
        /// <summary>
        /// Second step in stepwise filtering.
        /// Determines if this filter would have an "And" or "Or" effect on the result of matching a particular condition.
        /// </summary>
        /// <param name="entry">The target event type entry which are matching by the filter.</param>
        /// <param name="matchedRules">The result of all the previous filters state.</param>
        bool ExecuteFilter(TFilteredType entry, bool matchedRules);
    }
}
