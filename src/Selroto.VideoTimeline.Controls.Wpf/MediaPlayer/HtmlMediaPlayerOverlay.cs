using System;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    /// <summary>
    /// One preview image of an overlay group; times are in seconds, relative to the group's in
    /// time.
    /// </summary>
    public class HtmlMediaPlayerOverlay
    {
        public Uri ImageUrl { get; set; }

        public double RelativeInTime { get; set; }

        public double Duration { get; set; }
    }
}
