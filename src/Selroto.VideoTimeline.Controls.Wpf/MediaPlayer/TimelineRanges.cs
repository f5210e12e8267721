/*
 * Wraps a snapshot of time ranges that can be counted and enumerated but not changed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    /// <summary>
    /// An immutable list of time ranges, such as the buffered or unavailable parts of the timeline.
    /// </summary>
    public sealed class TimelineRanges : IEnumerable<TimeRange>
    {
        /// <summary>
        /// One shared empty instance, safe to reuse because the list cannot change.
        /// </summary>
        public static readonly TimelineRanges Empty = new TimelineRanges(new TimeRange[0]);

        private readonly ReadOnlyCollection<TimeRange> ranges;

        public TimelineRanges(IEnumerable<TimeRange> ranges)
        {
            // ToList copies the input, so later changes to the source sequence do not show here; a
            // null sequence throws ArgumentNullException.
            this.ranges = new ReadOnlyCollection<TimeRange>(ranges.ToList());
        }

        public int Count
        {
            get { return ranges.Count; }
        }

        public IEnumerator<TimeRange> GetEnumerator()
        {
            return ranges.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
