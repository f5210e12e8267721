/*
 * Orders playlist entries by their Timecode string, parsed with the frame rate of each entry's own
 * playlist, so both entries must belong to a playlist.
 */
using System.Collections.Generic;
using Selroto.Utilities.General;

namespace Selroto.Mse.Playlist.Comparer
{
    public class TimeCodeComparer<T> : IComparer<T>
        where T : PlaylistEntry
    {
        public int Compare(T a, T b)
        {
            TimeCode timeCodeA;
            TimeCode.TryParse(a.Timecode, out timeCodeA, a.Playlist.FrameRate);

            TimeCode timeCodeB;
            TimeCode.TryParse(b.Timecode, out timeCodeB, b.Playlist.FrameRate);

            // A timecode that fails to parse leaves null and is replaced by zero at 25.0, so it
            // sorts with the earliest entries.
            if (timeCodeA == null)
            {
                timeCodeA = new TimeCode(0, 25.0);
            }

            if (timeCodeB == null)
            {
                timeCodeB = new TimeCode(0, 25.0);
            }

            // Equal timecodes give 0; otherwise the greater-than operator decides between 1 and
            // -1.
            return timeCodeA.Equals(timeCodeB) ? 0 : (timeCodeA > timeCodeB ? 1 : -1);
        }
    }
}
