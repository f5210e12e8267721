using System.Collections.Generic;

namespace Selroto.Vdf
{
    /// <summary>
    /// Helpers that newer framework versions offer directly.
    /// </summary>
    internal static class DotNet35Backport
    {
        /// <summary>
        /// Joins the string forms of the values with the separator.
        /// </summary>
        public static string StringJoin<T>(string separator, IEnumerable<T> values)
        {
            return string.Join(separator, values);
        }
    }
}
