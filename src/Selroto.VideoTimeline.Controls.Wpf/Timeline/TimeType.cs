namespace Selroto.VideoTimeline.Controls.Wpf.Timeline
{
    /// <summary>   Values that represent time types. </summary>
    public enum TimeType
    {
        /// <summary>   An enum constant representing the days option. </summary>
        Days,
        /// <summary>   An enum constant representing the hours option. </summary>
        Hours,
        /// <summary>   An enum constant representing the minutes option. </summary>
        Minutes,
        /// <summary>   An enum constant representing the seconds option. </summary>
        Seconds
    }
}
