using System.Diagnostics.CodeAnalysis;

namespace Selroto.Utilities.Logging
{
    /// <summary>
    /// What kind of message is being logged
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Used to log generic debug messages
        /// </summary>
        Debug,
        /// <summary>
        /// Used to log informational messages
        /// </summary>
        Info,
        /// <summary>
        /// Used to log warning messages
        /// </summary>
        Warning,
        /// <summary>
        /// Used to log error messages
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "error",
            Justification = "Clashes with property of the same name")]
        Error
    }
}
