using System.Collections.Generic;

namespace Selroto.VideoTimeline.Controls.Wpf.Timeline
{
    /// <summary>   Interface which represents a track (row) of the timeline, and a collection of items within the track. </summary>
    /// <typeparam name="T"> Type of the items inside of this track.</typeparam>
    public interface ITimelineTrack<T> where T : ITimelineItem
    {
        /// <summary>   Gets or sets the name of this track. </summary>
        /// <value> The name. </value>
        string Name { get; set; }

        /// <summary>   Gets the items. </summary>
        /// <value> The items. </value>
        IList<T> Items { get; }
    }
}
