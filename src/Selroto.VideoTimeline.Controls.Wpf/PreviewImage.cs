using System;
using System.IO;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// One preview image of a secondary event: where to get it, and which stretch of the item it
    /// stands for. Position is relative to the item's start. The stream is null when only the URL
    /// was asked for.
    /// </summary>
    public class PreviewImage
    {
        private readonly Uri url;
        private readonly Stream imageStream;

        public PreviewImage(Uri url, Stream imageStream)
        {
            this.url = url;
            this.imageStream = imageStream;
        }

        public Uri Url
        {
            get { return url; }
        }

        public Stream ImageStream
        {
            get { return imageStream; }
        }

        public TimeSpan Position { get; set; }

        public TimeSpan ItemDuration { get; set; }

        public TimeSpan Duration { get; set; }
    }
}
