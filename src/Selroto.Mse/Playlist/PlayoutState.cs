/*
 * Lists playout states; Stopped is the default value.
 */
namespace Selroto.Mse.Playlist
{
    public enum PlayoutState
    {
        Stopped,
        Playing,
        Paused,
        Ended,
        Cued,
        Cueing,
        Loaded,
        Error,
        Unavailable
    }
}
