/*
 * A value pair of start and end times, compared by value. Nothing checks that start comes before
 * end.
 */
using System;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    /// <summary>
    /// A span of media time; two ranges are equal when both ends are.
    /// </summary>
    public struct TimeRange : IEquatable<TimeRange>
    {
        private readonly TimeSpan start;
        private readonly TimeSpan end;

        public TimeRange(TimeSpan start, TimeSpan end)
        {
            this.start = start;
            this.end = end;
        }

        public TimeSpan Start
        {
            get { return start; }
        }

        public TimeSpan End
        {
            get { return end; }
        }

        /// <summary>
        /// Both operators delegate to Equals, so ==, != and Equals always agree.
        /// </summary>
        public static bool operator ==(TimeRange left, TimeRange right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TimeRange left, TimeRange right)
        {
            return !left.Equals(right);
        }

        public bool Equals(TimeRange other)
        {
            return start == other.start && end == other.end;
        }

        public override bool Equals(object obj)
        {
            return obj is TimeRange && Equals((TimeRange)obj);
        }

        public override int GetHashCode()
        {
            // Equal ranges give equal hashes. Multiplying end by 397 before the XOR makes (1 s, 2
            // s) and (2 s, 1 s) hash differently in general, where a plain XOR would make them
            // equal.
            return start.GetHashCode() ^ (end.GetHashCode() * 397);
        }
    }
}
