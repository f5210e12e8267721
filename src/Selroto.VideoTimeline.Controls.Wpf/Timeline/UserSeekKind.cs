namespace Selroto.VideoTimeline.Controls.Wpf.Timeline
{
    /// <summary>
    /// Describes where a user seek falls within a drag or scrub. A handler can treat InSequence
    /// seeks as intermediate and wait for SequenceFinished or Single to act.
    /// </summary>
    public enum UserSeekKind
    {
        /// <summary>
        /// Single seek operation
        /// </summary>
        Single,
        /// <summary>
        /// A part of a sequence of seek operations. Not the last one.
        /// </summary>
        InSequence,
        /// <summary>
        /// The last seek operation in a sequence of seek operations.
        /// </summary>
        SequenceFinished
    }
}
