using System;

namespace Selroto.Utilities.Logging
{
    /// <summary>
    /// A particular log entry
    /// </summary>
    public interface ILogEntry
    {
        /// <summary>
        /// The time when this log entry was created
        /// </summary>
        DateTime Time { get; }

        /// <summary>
        /// What kind of log entry it is
        /// </summary>
        LogLevel Type { get; }

        /// <summary>
        /// The message
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Returns an entry with the prefix added to its message; implementations may return a new
        /// entry instead of changing this one.
        /// </summary>
        ILogEntry Prefixed(string prefix);
    }
}
