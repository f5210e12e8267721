/*
 * Two enums: the player's media loading state and its internal playing state.
 */
namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    public enum PilotVideoPlayerMediaState
    {
        NoMedia = 0,
        Loading,
        Ready,
        Failed
    }

    internal enum PilotVideoPlayerPlayingState
    {
        None = 0,
        Paused,
        Playing
    }
}
