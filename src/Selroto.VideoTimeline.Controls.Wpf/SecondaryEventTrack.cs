/*
 * Holds a track name and an observable list of secondary event items, so bindings to Items see
 * additions and removals.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Selroto.VideoTimeline.Controls.Wpf.Timeline;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// One row of the timeline: the secondary events on one layer.
    /// </summary>
    public class SecondaryEventTrack : ITimelineTrack<SecondaryEventItem>
    {
        /// <summary>
        /// Created once and never replaced; Items hands out this same instance, so callers edit it
        /// in place.
        /// </summary>
        private readonly ObservableCollection<SecondaryEventItem> items = new ObservableCollection<SecondaryEventItem>();

        public SecondaryEventTrack(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public IList<SecondaryEventItem> Items
        {
            get { return items; }
        }
    }
}
