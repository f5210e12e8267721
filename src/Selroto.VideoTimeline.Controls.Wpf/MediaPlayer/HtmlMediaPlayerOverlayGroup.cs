using System.Collections.Generic;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    /// <summary>
    /// The C# side of a script overlay group: the span it covers on the timeline, in seconds, and
    /// the overlays last sent to the page.
    /// </summary>
    public class HtmlMediaPlayerOverlayGroup
    {
        public HtmlMediaPlayerOverlayGroup()
        {
            Overlays = new List<HtmlMediaPlayerOverlay>();
        }

        public double InTime { get; set; }

        public double Duration { get; set; }

        public string PreviewErrorMessage { get; set; }

        public List<HtmlMediaPlayerOverlay> Overlays { get; private set; }
    }
}
