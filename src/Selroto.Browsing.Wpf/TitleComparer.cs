/*
 * Non-generic comparers for sorting entries, by title in natural string order or by LastUpdated,
 * with Descending reversing the sign of the result.
 */
using System.Collections;
using Selroto.Browsing.Core.Interfaces;
using Selroto.Browsing.Wpf.Interfaces;
using Selroto.Utilities.General;

namespace Selroto.Browsing.Wpf {
    internal class TitleComparer : IComparer {
        public bool Descending { get; set; }

        public int Compare(object x, object y) {
            // Both items must implement IEntry or the cast throws; TimeComparer instead requires
            // IEntryViewModel.
            var x1 = (IEntry) x;
            var y1 = (IEntry) y;
            var result = NaturalStringComparer.Default.Compare(x1.Title, y1.Title);
            if (Descending)
                result = -result;
            return result;
        }
    }

    internal class TimeComparer : IComparer {
        public bool Descending { get; set; }

        public int Compare(object x, object y) {
            var x1 = (IEntryViewModel) x;
            var y1 = (IEntryViewModel) y;
            // DateTime.CompareTo puts earlier times first, so Descending puts the newest entry
            // first.
            var result = x1.LastUpdated.CompareTo(y1.LastUpdated);
            if (Descending)
                result = -result;
            return result;
        }
    }
}
