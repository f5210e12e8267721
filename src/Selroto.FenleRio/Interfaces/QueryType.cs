namespace Selroto.FenleRio.Interfaces
{
    /// <summary>
    /// Different query types the vizEngine can reply with
    /// </summary>
    public enum QueryType
    {
        /// <summary>
        /// VizEngine text data reply
        /// </summary>
        Text,

        /// <summary>
        /// VizEngine Icon data reply
        /// </summary>
        Icon,

        /// <summary>
        /// VizEngine Snapshot (file/gui) reply
        /// </summary>
        /// <seealso cref="http://en.wikipedia.org/wiki/Snapshot_%28graphical_user_interface%29"/>
        Capture,
    }
}
