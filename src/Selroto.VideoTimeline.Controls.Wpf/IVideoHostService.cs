using System;

using JetBrains.Annotations;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// Service used in the host application hosting video timeline i.e Pilot.
    /// </summary>
    public interface IVideoHostService
    {
        /// <summary>
        /// Implemented by the host application and called by it, so these members show no direct
        /// callers here.
        /// </summary>
        [UsedImplicitly]
        event EventHandler<ItemSelectedEventArgs> ItemSelected;

        [UsedImplicitly]
        event EventHandler<ItemEditedEventArgs> ItemEdited;

        [UsedImplicitly]
        event EventHandler SessionEnded;

        [UsedImplicitly]
        void EditItem([NotNull] string id);

        [UsedImplicitly]
        void SelectItemToAdd();

        /// <summary>
        /// Tell host timeline has been changed.
        /// </summary>
        [UsedImplicitly]
        void TimelineChanged();

        [UsedImplicitly]
        void TimelineValidityChanged(bool isTimelineValid);
    }
}
