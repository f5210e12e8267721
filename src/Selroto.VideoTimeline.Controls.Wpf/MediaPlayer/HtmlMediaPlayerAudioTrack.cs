namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    /// <summary>
    /// An audio track as the video element reports it.
    /// </summary>
    public class HtmlMediaPlayerAudioTrack
    {
        public string Id { get; set; }

        public string Label { get; set; }

        public string Language { get; set; }

        public bool IsEnabled { get; set; }
    }
}
