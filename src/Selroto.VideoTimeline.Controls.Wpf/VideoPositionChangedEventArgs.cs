using System;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// Raised with the new position whenever the editor's video position changes.
    /// </summary>
    public class VideoPositionChangedEventArgs : EventArgs
    {
        private readonly TimeSpan position;

        public VideoPositionChangedEventArgs(TimeSpan position)
        {
            this.position = position;
        }

        public TimeSpan Position
        {
            get { return position; }
        }
    }
}
