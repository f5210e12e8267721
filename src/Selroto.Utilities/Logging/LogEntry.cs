/*
 * Holds one log message with its time, level and originating managed thread id, and ToString
 * formats it as a single line.
 */
using System;
using System.Threading;

namespace Selroto.Utilities.Logging
{
    public class LogEntry : ILogEntry
    {
        public LogEntry(DateTime time, LogLevel type, string message, int threadId = 0)
        {
            Time = time;
            Type = type;
            Message = message;
            ThreadId = threadId;
        }

        /// <summary>
        /// Stamps the entry with the caller's local time and managed thread id; the longer
        /// constructor defaults the thread id to 0.
        /// </summary>
        public LogEntry(LogLevel level, string message)
            : this(DateTime.Now, level, message, Thread.CurrentThread.ManagedThreadId)
        {
        }

        public DateTime Time { get; private set; }
        public LogLevel Type { get; private set; }
        public ulong Number { get; private set; }
        public string Message { get; private set; }
        int ThreadId { get; set; }

        public ILogEntry Prefixed(string prefix)
        {
            return new LogEntry(Time, Type, prefix + Message, ThreadId);
        }

        public override string ToString()
        {
            // The output shape is "<date> <time>.fff [7] WARNING: disk low", with the level name
            // upper-cased.
            return String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}",
                Time, ThreadId, Type.ToString().ToUpper(), Message);
        }
    }
}
