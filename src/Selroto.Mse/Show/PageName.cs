/*
 * Wraps a page name so that names differing only in leading zeros compare equal, while the zeros
 * are still written back out and reused when a new name is derived. The constructor classifies the
 * text once. All-digit text becomes a callup code, stored without leading zeros and with a zero
 * count; any other text is kept verbatim with a count of -1. NextName either adds one to the
 * number or appends or increments a "#" suffix. CompareNames orders raw name strings, putting
 * numbers first.
 */
using System;
using System.Globalization;
using System.Linq;


namespace Selroto.Mse.Show
{
    /// <summary>
    /// Immutable data structure for page names that make it possible to compare names and to derive
    /// new page names from an existing name.
    /// A name consisting only of digits is a valid callup code. Leading zeros are not part of the normalized
    /// name but are kept when deriving a new name.
    /// </summary>
    internal struct PageName 
    {
        /// <summary>
        /// Leading zeros stripped for callup codes, the original text otherwise; Equals and
        /// GetHashCode use only this field.
        /// </summary>
        private readonly string normalizedText;
        /// <summary>
        /// Count of stripped leading zeros, or -1 when the name is not a callup code.
        /// </summary>
        private readonly int firstNonZeroIdx;

        public PageName(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text", "A page name must not be null.");
            }

            firstNonZeroIdx = 0;

            // Don't count the first 0 if it is the last digit
            while (firstNonZeroIdx < text.Length - 1 && text[firstNonZeroIdx] == '0')
            {
                firstNonZeroIdx++;
            }

            var suffixStartIdx = firstNonZeroIdx;
            while (suffixStartIdx < text.Length && char.IsDigit(text[suffixStartIdx]))
            {
                suffixStartIdx++;
            }

            // Valid only if the text is non-empty and every character after the zero run is a
            // digit. char.IsDigit also accepts non-ASCII decimal digits.
            var validName = text.Length > 0 && ! (suffixStartIdx < text.Length);
            if (!validName)
            {
                firstNonZeroIdx = -1;
            }

            normalizedText = validName ? text.Substring(firstNonZeroIdx) : text; 
        }
    
        public bool IsCallupCode
        {
            get { return firstNonZeroIdx >= 0; }
        }


        public static int CompareNames(string x, string y)
        {
            ulong xUlong, yUlong;

            // Parsing as ulong decides what counts as numeric, so digit strings too long for ulong
            // are compared as text.
            var xIsUlong = ulong.TryParse(x, out xUlong); 
            var yIsUlong = ulong.TryParse(y, out yUlong);
            if (xIsUlong == yIsUlong)
            {
                if (xIsUlong)
                {
                    if (xUlong == yUlong)
                    {
                        return 0;
                    }
                    return xUlong < yUlong ? -1 : 1;
                }

                return String.Compare(x, y, StringComparison.InvariantCultureIgnoreCase);
            }

            // Numbers sort before text. For example, "9" comes before "10", "10" before "A", and
            // "abc" equals "ABC".
            return xIsUlong ? -1 : 1;
        }

        public override string ToString()
        {
            // Restores the stripped zeros, so "007" prints as "007" again.
            return 0 < firstNonZeroIdx ? new string('0', firstNonZeroIdx) + normalizedText : normalizedText;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is PageName))
                return false;
            var other = (PageName) obj;
            // Ordinal comparison of normalized text, so "007" equals "7".
            return normalizedText.Equals(other.normalizedText);
        }

        public override int GetHashCode()
        {
            return normalizedText.GetHashCode();
        }

        public PageName NextName()
        {
            return IsCallupCode ? DeriveByOffset(1) : DeriveWithSuffix();
        }

		public PageName DeriveByOffset(int offset)
		{
            if(!IsCallupCode)
                throw new InvalidOperationException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Cannot derive a page name by offset because the page name {0} is not a valid callup code.",
                        normalizedText));

            var nextValue = int.Parse(normalizedText, NumberStyles.None, CultureInfo.InvariantCulture);
            nextValue += offset;
            if (nextValue < 0)
            {
                throw new OverflowException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Cannot derive page name {0} by offset {1} because it would result in a negative number.",
                        normalizedText, offset));
            }

            // Pads to the original width. "007"+1 gives "008" and "099"+1 gives "100"; "99"+1
            // gives "100" because D sets only a minimum width; "010"-3 gives "007".
            return new PageName(nextValue.ToString("D" + (firstNonZeroIdx + normalizedText.Length), CultureInfo.InvariantCulture));
		}

		public PageName DeriveWithSuffix()
        {
            if(IsCallupCode)
                throw new InvalidOperationException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Cannot derive a page name with suffix because page name {0} is a valid callup code.",
                        normalizedText));

			// Examples: "Intro#2" becomes "Intro#3", "Intro" becomes "Intro#2", and "Intro#x"
			// becomes "Intro#x#2". With no '#', the index is -1 and the whole text is tried as the
			// number.
			var suffixStartIdx = normalizedText.LastIndexOf("#", StringComparison.Ordinal);
            string textWithoutSuffix;
            int suffix;
            if (int.TryParse(normalizedText.Substring(suffixStartIdx + 1), out suffix))
            {
                textWithoutSuffix = normalizedText.Substring(0, suffixStartIdx + 1);
                suffix++;
            }
            else
            {
                textWithoutSuffix = normalizedText + "#";
                suffix = 2;
            }

            return new PageName(textWithoutSuffix + suffix.ToString(CultureInfo.InvariantCulture));            
        }

	}
}
