using System;

namespace Selroto.Utilities.Logging
{
    /// <summary>
    /// The logging interface
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Log a debug message
        /// </summary>
        /// <param name="message"> debug message </param>
        void Debug(string message);

        /// <summary>
        /// Log an informational message
        /// </summary>
        /// <param name="message"> the message </param>
        void Info(string message);

        /// <summary>
        /// Log a warning message
        /// </summary>
        /// <param name="message"> the message </param>
        void Warning(string message);

        /// <summary>
        /// Log an error message
        /// </summary>
        /// <param name="message"> the message </param>
        void Error(string message);

        /// <summary>
        /// Log an exception
        /// </summary>
        /// <param name="e"> the exception </param>
        void Exception(Exception e);

        /// <summary>
        /// Set the log level
        /// </summary>
        /// <param name="level"> the level </param>
        /// <returns> this </returns>
        Logger SetLevel(LogLevel level);

        /// <summary>
        /// Add a log handler
        /// </summary>
        /// <param name="h"> the handler </param>
        /// <returns> this </returns>
        Logger AddHandler(ILogHandler h);

        /// <summary>
        /// Remove a log handler
        /// </summary>
        /// <param name="h"> the handler to remove </param>
        void RemoveHandler(ILogHandler h);

        /// <summary>
        /// Log a log entry
        /// </summary>
        void Log(ILogEntry e);
   }
}
