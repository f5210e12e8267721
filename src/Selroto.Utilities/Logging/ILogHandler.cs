namespace Selroto.Utilities.Logging
{
    /// <summary>
    /// A destination, such as a file or a console, that receives each logged entry.
    /// </summary>
    public interface ILogHandler
    {
        /// <summary>
        /// Handle a log entry
        /// </summary>
        /// <param name="logEntry"> the log entry </param>
        void Handle(ILogEntry logEntry);
    }
}
