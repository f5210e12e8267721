using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Selroto.Utilities.General
{
    /// <summary>
    /// String comparer for strings that contains numbers.
    /// The default behavior of the build in strings comparer is that a string such as news18 < news4, even if 18 > 4.
    /// </summary>
    /// <remarks>https://stackoverflow.com/questions/28655037/natural-sort-list-of-strings-containing-both-letters-and-numbers</remarks>
    public class NaturalStringComparer : IComparer<string>, IComparer
    {
        /// <summary>
        /// The constructor is private, so Default is the only instance.
        /// </summary>
        private static readonly NaturalStringComparer DefaultComparer = new NaturalStringComparer();
        private static readonly EnumerableComparer<object> EnumerableComparer = new EnumerableComparer<object>();
        /// <summary>
        /// The capture group keeps the digit runs in Split's output, so "news18" becomes "news",
        /// "18", "".
        /// </summary>
        private static readonly Regex DigitsRegex = new Regex(@"(\d+)", RegexOptions.Compiled);

        /// <summary>
        /// Numbers that overflow a long stay strings and are compared as text.
        /// </summary>
        private static readonly Func<string, object> ConvertToNumberOrString = str =>
        {                                
            long number;
            return long.TryParse(str, out number) ? number : (object) str;
        };

        private NaturalStringComparer()
        {
            
        }

        /// <summary>
        /// Gets the default comparer instance.
        /// </summary>
        public static NaturalStringComparer Default
        {
            get { return DefaultComparer; }
        }

        /// <summary>
        /// Compares the specified <see cref="System.String" /> to another.
        /// </summary>
        /// <param name="x">The first string.</param>
        /// <param name="y">The second string.</param>
        public int Compare(string x, string y)
        {
            // Null sorts like the empty string, and spaces are ignored, so "news 4" equals
            // "news4".
            var xClean = x != null ? x.Replace(" ", string.Empty) : string.Empty;
            var yClean = y != null ? y.Replace(" ", string.Empty) : string.Empty;

            var xs = DigitsRegex.Split(xClean).Select(ConvertToNumberOrString);
            var ys = DigitsRegex.Split(yClean).Select(ConvertToNumberOrString);

            // Splits are compared piece by piece, so "news4" comes before "news18" because the
            // number 4 is less than 18.
            return EnumerableComparer.Compare(xs, ys);
        }

        int IComparer.Compare(object x, object y)
        {
            return Compare(x != null ? x.ToString() : string.Empty, y != null ? y.ToString() : string.Empty);
        }
    }
}
