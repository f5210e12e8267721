namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    /// <remarks>
    /// <seealso href="https://html.spec.whatwg.org/multipage/embedded-content.html#mediaevents">HTML specification of these events</seealso>
    /// </remarks>
    public enum HtmlMediaPlayerReadyState
    {
        /// <summary>
        /// No information is available about the media resource.
        /// </summary>
        HaveNothing   = 0,

        /// <summary>
        /// Enough of the media resource has been obtained that the duration of the resource is available.
        /// When in this state, <see cref="System.Windows.Controls.MediaElement.NaturalDuration"/> will have a value.
        /// </summary>
        HaveMetadata  = 1,

        /// <summary>
        /// Data for the immediate current playback position is available.
        /// In the other case of video, however, the user agent might not be able to render the data
        /// at the current playback position (e.g. it might have loaded an image for this frame,
        /// but not the next frame); the media element is said to be potentially playing.
        /// </summary>
        HaveCurrentData   = 2,

        /// <summary>
        /// Data for the immediate current playback position as well as for at least a little
        /// bit of time into the future is available
        /// Data for the immediate current playback position is available.
        /// In the other case of video, however, the user agent might not be able to render the data
        /// at the current playback position (e.g. it might have loaded an image for this frame,
        /// but not the next frame); the media element is said to be potentially playing.
        /// </summary>
        HaveFutureData    = 3,

        /// <summary>
        /// All the conditions described for the HAVE_FUTURE_DATA state are met,
        /// and, in addition, either of the following conditions is also true:
        /// <list type="bullet">
        /// <item>
        /// The user agent estimates that data is being downloaded at a rate where the current playback position,
        /// if it were to advance at the element's <see cref="MediaPlayerRate"/> attribute, would not overtake the
        /// available data before playback reaches the end of the media resource. Logically, at this point in time,
        /// the <see cref="MediaPlayerEvent.CanPlayThrough"/> event is fired and the user agent switches from its
        /// buffering state to its progress state.
        /// </item>
        /// <item>
        /// The user agent estimates that the rest of the media resource can be downloaded fully and decoded at
        /// the element's <see cref="MediaPlayerRate"/> without the download rate dropping below the element's
        /// current playback rate.
        /// Logically, at this point in time, the
        /// <see cref="MediaPlayerEvent.UninterruptedPlaybackSeemsPossible"/> event is fired and the user agent
        /// switches from its buffering state to its progress state.
        /// </item>
        /// <item>
        /// The user agent has entered a state where waiting longer will not result in further data being
        /// obtained, and therefore nothing would be gained by delaying playback any further.
        /// Typically this state is reached once the user agent has stalled a number of times already
        /// and on each occasion the network has taken an extended period of time to recover.
        /// </item>
        /// </list>
        /// </summary>
        HaveEnoughData    = 4
    }
}
