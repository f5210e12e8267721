namespace Selroto.Mse.Playlist
{
    /// <summary>
    /// Values are explicit, so each name keeps its number regardless of order.
    /// </summary>
    public enum ProgressState
    {
        Pending = 0,
        Unknown = 1,
        Loading = 2,
        Finished = 3,
        Error = 4,
        /// <summary>
        /// Error and ErrorOnInit are separate states.
        /// </summary>
        ErrorOnInit = 5,   // The show is unloaded before the initial careful loading of data has finished
    }

    /// <summary>
    /// No explicit values. Idle is the first member and so the default.
    /// </summary>
    public enum PlayingState
    {
        Idle,           // The page is ready to be layed out
        Playing,
        PreQueue,       // The page has been called up and is ready to be played
        Scheduled,      // The page has been scheduled
        NotScheduled,   // The page has a schedule, but not this scheduling
        Played        
    }

    /// <summary>
    /// If you want to overcome the click attribute for playlist use flags and query
    /// NeededByPlaylist property and act accordingly
    /// </summary>
    public enum PlaylistProfileStatus
    {
        NoCurrent,
        ActiveInCurrent,
        ActiveInOther,
        Inactive
    }
}
