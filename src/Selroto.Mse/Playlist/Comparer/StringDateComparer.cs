/*
 * Orders playlist entries by BeginDate, parsed as a DateTime under the current culture. An entry
 * whose date is missing or fails to parse counts as DateTime.MinValue and so sorts first.
 */
using System;
using System.Collections.Generic;

namespace Selroto.Mse.Playlist.Comparer
{
    public class StringDateComparer<T> : IComparer<T>
        where T : PlaylistEntry
    {
        public int Compare(T a, T b)
        {
            DateTime beginDateA;
            DateTime.TryParse(a.BeginDate, out beginDateA);

            DateTime beginDateB;
            DateTime.TryParse(b.BeginDate, out beginDateB);

            return beginDateA.CompareTo(beginDateB);
        }
    }
}
