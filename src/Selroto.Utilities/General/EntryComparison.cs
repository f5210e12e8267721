using System;
using System.Collections.Generic;
using System.Globalization;

namespace Selroto.Utilities.General
{
    // This implements IComparer<T> and sorts the set of elements with a comparison of
    // a certain element on the element.
    // It is used to sort elements that contain one or more strings to be sorted on.
    public class EntryComparison<T> : IComparer<T>
    {
        private readonly Func<T, string> keyAccessor;

        public EntryComparison(Func<T, string> keyAccessor)
        {
            this.keyAccessor = keyAccessor;
            CaseInsensitiveComparison = false;
            Culture = CultureInfo.CurrentCulture;
        }

        public EntryComparison(Func<T, string> keyAccessor, bool caseInsensitive, CultureInfo culture)
        {
            this.keyAccessor = keyAccessor;
            CaseInsensitiveComparison = caseInsensitive;
            Culture = culture;
        }

        public CultureInfo Culture { get; set; }

        public bool CaseInsensitiveComparison { get; set; }

        /// <summary>
        /// Culture and CaseInsensitiveComparison are not used by the comparison below.
        /// </summary>
        public int Compare(T a, T b)
        {
            try
            {
                return NaturalStringComparer.Default.Compare(keyAccessor(a), keyAccessor(b));
            }
            catch
            {
                // Any exception from the key accessor or the comparer makes the two entries
                // compare equal.
                return 0;
            }
        }
    }
}
