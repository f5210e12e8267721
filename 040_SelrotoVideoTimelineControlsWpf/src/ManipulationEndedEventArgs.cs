using System;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// Raised when the user finished moving or resizing an item; carries the times it had before.
    /// </summary>
    public class ManipulationEndedEventArgs : EventArgs
    {
        private readonly TimeSpan oldStartTime;
        private readonly TimeSpan oldDuration;

        public ManipulationEndedEventArgs(TimeSpan oldStartTime, TimeSpan oldDuration)
        {
            this.oldStartTime = oldStartTime;
            this.oldDuration = oldDuration;
        }

        public TimeSpan OldStartTime
        {
            get { return oldStartTime; }
        }

        public TimeSpan OldDuration
        {
            get { return oldDuration; }
        }
    }
}
