/*
 * Carries whether the hosted player is now playing, as a flag fixed at construction.
 */
using System;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    public class HtmlMediaPlayerPlayingStateChangedEventArgs : EventArgs
    {
        private readonly bool isPlaying;

        public HtmlMediaPlayerPlayingStateChangedEventArgs(bool isPlaying)
        {
            this.isPlaying = isPlaying;
        }

        public bool IsPlaying
        {
            get { return isPlaying; }
        }
    }
}
