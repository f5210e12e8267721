/*
 * Converts between VDF attribute strings and model values: exact lower-case true and false for
 * booleans, and four visibility names mapped by list position onto FieldVisibility.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Selroto.Vdf.Serializing
{
    internal static class VdfConvert
    {
        /// <summary>
        /// A name's position in this list is its FieldVisibility value. ToVisibility casts the
        /// index and AsString indexes by the integer, so the order must match the enum; for
        /// example, "hidden" at index 3 becomes (FieldVisibility)3.
        /// </summary>
        public static readonly ReadOnlyCollection<string> VisibilityValues = new List<string>
        {
            "visible", 
            "visible-if-changed",
            "initially-hidden",
            "hidden",
        }.AsReadOnly();

        public static bool ToBoolean(string boolStr)
        {
            // Matching is exact and case-sensitive, so "True", null or an empty string throw.
            switch (boolStr)
            {
                case "true":
                    return true;
                case "false":
                    return false;
                default:
                    throw new ArgumentOutOfRangeException("boolStr", "Invalid boolean specification " + boolStr + ", must be either true or false.");
            }
        }

        public static FieldVisibility ToVisibility(string visiblityStr)
        {
            // IndexOf is case-sensitive; an unknown name or null gives -1 and throws with the list
            // of valid names.
            var i = VisibilityValues.IndexOf(visiblityStr);
            if (i < 0)
            {
                var valueList = DotNet35Backport.StringJoin(", ", VisibilityValues);
                throw new ArgumentOutOfRangeException("visiblityStr", "Invalid field visibility specification " + visiblityStr + ", must be one of " + valueList + ".");
            }

            return (FieldVisibility)i;
        }

        public static string AsString(FieldVisibility visibility)
        {
            // Returning null for Visible leaves the visibility attribute out when it is written.
            if (visibility == FieldVisibility.Visible)
                return null;      // This is the default value

            return VisibilityValues[(int)visibility];
        }
    }

}
