using System;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    /// <summary>
    /// Occurs when loading of media fails
    /// </summary>
    public class MediaLoadingFailedEventArgs : EventArgs
    {
    }
}
