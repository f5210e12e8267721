using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;

namespace Selroto.VideoTimeline.Controls.Wpf.Timeline
{
    /// <summary>   An interface that represents items which will be rendered in the timeline. </summary>
    public interface ITimelineItem
    {
        /// <summary>   Gets or sets the start time of this item. </summary>
        /// <value> The start time. </value>
        TimeSpan StartTime { get; set; }

        /// <summary>   Gets or sets the duration of this item. </summary>
        /// <value> The duration. </value>
        TimeSpan Duration { get; set; }

        /// <summary>   Gets the end time of this item. </summary>
        /// <value> The end time. </value>
        TimeSpan EndTime { get; }
        
        /// <summary>
        /// Signals that a preview could not be produced for this item. It is read-only, so the
        /// implementation owns when it becomes true or false. Callers use it only for display and
        /// don't clear it. The flag is separate from the collision flags below, so an item can
        /// carry a preview error and a collision at the same time. Manipulation and validation code
        /// should not rely on it being false before OnManipulationEnded runs, and should not expect
        /// snapping to change it. EndTime is likewise read-only and is derived by the
        /// implementation from StartTime and Duration.
        /// </summary>
        bool HasPreviewError { get; }


        /// <summary>
        /// This flag gets set to <see langword="true"/> to indicate that this item is colliding with other items in the timeline,
        /// or outside the boundaries of the BasePlaylist. Only one of this flags IsIntersecting, IsExcluded or IsNeighbor should be set to true as it indicates the severity of the collision.
        /// </summary>
        bool IsIntersecting { get; set; }

        /// <summary>
        /// This flag gets set to <see langword="true"/> to indicate that this item is inside the boundaries of the BasePlaylist colliding with this base playlist items
        /// Only one of this flags IsIntersecting, IsExcluded or IsNeighbor should be set to true as it indicates the severity of the collision.
        /// </summary>
        bool IsExcluded { get; set; }

        /// <summary>
        /// This flag gets set to <see langword="true"/> to indicate that this item is inside the boundaries of the BasePlaylist colliding with a neighbor base playlist item
        /// Only one of this flags IsIntersecting, IsExcluded or IsNeighbor should be set to true as it indicates the severity of the collision.
        /// </summary>
        bool IsNeighbor { get; set; }

        /// <summary>   Manipulation ended, validate the result of the manipulation  and snap the clip accordingly. </summary>
        /// <param name="oldStartTime">The old start time.</param>
        /// <param name="oldDuration">The old duration.</param>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "oldStartTime"), SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "oldDuration")]
        void OnManipulationEnded(TimeSpan oldStartTime, TimeSpan oldDuration);
    }
}
