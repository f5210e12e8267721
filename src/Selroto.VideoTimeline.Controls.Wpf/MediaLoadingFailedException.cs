using System;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// Thrown by WaitUntilVideoIsLoaded when the player could not load the video.
    /// </summary>
    [Serializable]
    public class MediaLoadingFailedException : Exception
    {
        public MediaLoadingFailedException()
            : base("The video could not be loaded. The file may be missing, unreachable or in a format the player does not support.")
        {
        }
    }
}
