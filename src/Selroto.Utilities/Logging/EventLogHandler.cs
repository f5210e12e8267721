/*
 * Copies each log entry's message, without timestamp or thread id, into a Windows event log as a
 * warning, error or information entry.
 */
using System.Diagnostics;
using Selroto.Utilities.Logging;

namespace Selroto.Utilities.Logging
{
    public class EventLogHandler : ILogHandler
    {
        private readonly EventLog eventLog;

        public EventLogHandler(EventLog eventLog)
        {
            this.eventLog = eventLog;
        }

        public void Handle(ILogEntry logEntry)
        {
            EventLogEntryType type;
            switch (logEntry.Type)
            {
                case LogLevel.Warning:
                    type = EventLogEntryType.Warning;
                    break;
                case LogLevel.Error:
                    type = EventLogEntryType.Error;
                    break;
                // Debug, Info and any other level are all written as Information.
                default:
                    type = EventLogEntryType.Information;
                    break;
            }
            // A failed write is sent to Trace rather than thrown, so event-log problems don't
            // reach the code that logged.
            try
            {
                eventLog.WriteEntry(logEntry.Message, type);
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("Exception during WriteEntry: " + e.Message + "\r\n" + e.StackTrace);
            }
        }
    }
}
