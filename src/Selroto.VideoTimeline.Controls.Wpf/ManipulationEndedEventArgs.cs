using System;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// Raised when the user finished moving or resizing an item; carries the duration it had before.
    /// </summary>
    public class ManipulationEndedEventArgs : EventArgs
    {
        private readonly TimeSpan oldDuration;

        public ManipulationEndedEventArgs(TimeSpan oldDuration)
        {
            this.oldDuration = oldDuration;
        }

        public TimeSpan OldDuration
        {
            get { return oldDuration; }
        }
    }
}
