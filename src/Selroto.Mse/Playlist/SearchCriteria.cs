using System;
using Selroto.Utilities.General;


namespace Selroto.Mse.Playlist
{
    /// <summary>
    /// Encapsulates all selectable items when selecting nodes.
    /// </summary>
    public class SearchCriteria
    {
        public SearchDirection Direction { get; set; }

        public Func<string, string, bool> MatchingFunction { get; set; }

        public string SearchText { get; set; }
        
        /// <summary>
        /// Consider if the entry currently selected should also be included.
        /// </summary>
        public bool IncludeSelectedEntry { get; set; }

        public bool WantFocus { get; set; }

        public bool UpdateValidSearchResult { get; set; }

        /// <summary>
        /// Construct a default search criteria.
        /// </summary>
        /// <param name="searchText">The text to search for.</param>
        public SearchCriteria(string searchText)
        {
            Direction = SearchDirection.Forward;
            // The default test looks for the search text, s2, inside each candidate string, s1.
            MatchingFunction = (s1, s2) => s1.ContainsSearchString(s2);
            SearchText = searchText;
            // Defaults: search forward, include the current selection, take focus and update the
            // last valid result.
            IncludeSelectedEntry = true;
            WantFocus = true;
            UpdateValidSearchResult = true;
        }
    }
}
