using System;
using System.Windows;

namespace Selroto.VideoTimeline.Controls.Wpf.Timeline
{
    /// <summary>
    /// The mouse hovers over the time ruler at Position (IsPreviewFrameNeeded true), or has left
    /// it (IsPreviewFrameNeeded false, Position unused).
    /// </summary>
    public class PreviewFrameChangedEventArgs : RoutedEventArgs
    {
        public PreviewFrameChangedEventArgs(RoutedEvent routedEvent, object source, TimeSpan position, bool isPreviewFrameNeeded)
            : base(routedEvent, source)
        {
            Position = position;
            IsPreviewFrameNeeded = isPreviewFrameNeeded;
        }

        public TimeSpan Position { get; private set; }

        public bool IsPreviewFrameNeeded { get; private set; }
    }
}
