/*
 * Gives the whole process one static logging entry point over a single shared Logger created in
 * the static constructor. Each level method, directly or after string.Format, funnels into
 * LogMessage. LogMessage bumps the warning or error tally and wraps the text in a LogEntry stamped
 * with the current time and thread before passing it on. Receivers added here are handlers on that
 * one shared logger.
 */
using System;
using Selroto.Utilities.Logging;

namespace Selroto.Utilities.Logging
{
    public static class AppLog
    {
        static readonly Logger MyLogger;

        /// <summary>
        /// Running totals since startup. LogMessage increments them before handing the entry to the
        /// logger, so they count every Warning, Error and Exception call, whatever the logger then
        /// does with the entry.
        /// </summary>
        public static ulong WarningCount { get; private set; }
        public static ulong ErrorCount { get; private set; }

        public static ILogger Logger { get { return MyLogger; } }

        static AppLog()
        {
            ErrorCount = 0;
            WarningCount = 0;
            MyLogger = new Logger();
        }

        public static void SetLevel(LogLevel level)
        {
            Logger.SetLevel(level);
        }

        public static void Debug(string message)
        {
            LogMessage(LogLevel.Debug, message);
        }

        /// <summary>
        /// string.Format runs first, so a format string that doesn't match its arguments throws
        /// here before anything is logged or counted.
        /// </summary>
        public static void Debug(string formatString, params object[] pms)
        {
            Debug(string.Format(formatString, pms));
        }

        public static void Info(string message)
        {
            LogMessage(LogLevel.Info, message);
        }

        public static void Info(string formatString, params object[] pms)
        {
            Info(string.Format(formatString, pms));
        }

        public static void Warning(string message)
        {
            LogMessage(LogLevel.Warning, message);
        }

        public static void Warning(string formatString, params object[] pms)
        {
            Warning(string.Format(formatString, pms));
        }

        public static void Error(string message)
        {
            LogMessage(LogLevel.Error, message);
        }

        public static void Error(string formatString, params object[] pms)
        {
            Error(string.Format(formatString, pms));
        }

        public static void Exception(Exception exception)
        {
            // Exceptions are logged and counted as errors, using the message text that
            // Logger.ExceptionToMessage builds.
            LogMessage(LogLevel.Error, Selroto.Utilities.Logging.Logger.ExceptionToMessage(exception));
        }

        public static void AddReceiver(ILogHandler logHandler)
        {
            MyLogger.AddHandler(logHandler);
        }

        public static void RemoveReceiver(ILogHandler logHandler)
        {
            MyLogger.RemoveHandler(logHandler);
        }

        private static void LogMessage(LogLevel level, string message)
        {
            switch (level)
            {
                case LogLevel.Warning:
                    WarningCount++;
                    break;
                case LogLevel.Error:
                    ErrorCount++;
                    break;
            }
            MyLogger.Log(new LogEntry(level, message));
        }
    }
}
