using System;
using System.Windows;

namespace Selroto.VideoTimeline.Controls.Wpf.Timeline
{
    /// <summary>
    /// The user clicked or dragged on the time ruler; the video should seek to Position.
    /// </summary>
    public class SliderScrubbedEventArgs : RoutedEventArgs
    {
        public SliderScrubbedEventArgs(RoutedEvent routedEvent, object source, TimeSpan position, UserSeekKind seekKind)
            : base(routedEvent, source)
        {
            Position = position;
            SeekKind = seekKind;
        }

        public TimeSpan Position { get; private set; }

        public UserSeekKind SeekKind { get; private set; }
    }
}
