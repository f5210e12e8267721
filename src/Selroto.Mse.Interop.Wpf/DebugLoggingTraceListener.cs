using System;
using System.Diagnostics;
using System.Globalization;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// A <see cref="TraceListener"/> for relaying some trace events to normal plugin log as debug messages.
    /// </summary>
    internal class DebugLoggingTraceListener : TraceListener
    {
        /// <summary>
        /// Receives the relayed lines; never null after construction.
        /// </summary>
        private readonly IPluginLoggerListener logListener;


        /// <summary>
        /// Initializes a new instance of the <see cref="DebugLoggingTraceListener"/> class.
        /// </summary>
        /// <param name="logListener">The object to use as normal plugin logger listener.</param>
        public DebugLoggingTraceListener(IPluginLoggerListener logListener)
        {
            // The listener is required, because every relayed event goes through it.
            if (logListener == null)
                throw new ArgumentNullException("logListener", "Need a logging listener interface for logging trace errors.");
            this.logListener = logListener;
        }


        /// <inheritdoc cref="TraceListener.Write(string)"/>
        public override void Write(string message)
        {
            // no no.
        }


        /// <inheritdoc cref="TraceListener.WriteLine(string)"/>
        public override void WriteLine(string message)
        {
            // no no.
        }

        
        /// <summary>
        /// Relays debug and verbose trace messages into normal plugin log lines.
        /// </summary>
        /// <param name="eventCache">A <see cref="TraceEventCache"/> object that contains the current process ID,
        /// thread ID, and stack trace information.</param>
        /// <param name="source">A name used to identify the output, typically the name of the application that generated the trace event.</param>
        /// <param name="eventType">One of the <see cref="TraceEventType"/> values specifying the type of event that has caused the trace.</param>
        /// <param name="id">A number you can use to identify the type of event that caused the trace.</param>
        /// <param name="data">The <see cref="Object"/> whose <see cref="Object.ToString"/> method is be called.</param>
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            LogAsDebug(eventType, source, data.ToString());
        }


        /// <summary>
        /// Relays debug and verbose trace messages into normal plugin log lines.
        /// </summary>
        /// <param name="eventCache">A <see cref="TraceEventCache"/> object that contains the current process ID,
        /// thread ID, and stack trace information.</param>
        /// <param name="source">A name used to identify the output, typically the name of the application that generated the trace event.</param>
        /// <param name="eventType">One of the <see cref="TraceEventType"/> values specifying the type of event that has caused the trace.</param>
        /// <param name="id">A number you can use to identify the type of event that caused the trace.</param>
        /// <param name="data">An array of objects to emit as data.</param>
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
            // Each data item becomes its own log line.
            foreach (var obj in data)
                LogAsDebug(eventType, source, obj.ToString());
        }


        /// <summary>
        /// Relays debug and verbose trace messages into normal plugin log lines.
        /// </summary>
        /// <param name="eventCache">A <see cref="TraceEventCache"/> object that contains the current process ID,
        /// thread ID, and stack trace information.</param>
        /// <param name="source">A name used to identify the output, typically the name of the application that generated the trace event.</param>
        /// <param name="eventType">One of the <see cref="TraceEventType"/> values specifying the type of event that has caused the trace.</param>
        /// <param name="id">A number you can use to identify the type of event that caused the trace.</param>
        /// <param name="message">A message to write.</param>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            LogAsDebug(eventType, source, message);
        }


        /// <summary>
        /// Relays debug and verbose trace messages into normal plugin log lines.
        /// </summary>
        /// <param name="eventCache">A <see cref="TraceEventCache"/> object that contains the current process ID,
        /// thread ID, and stack trace information.</param>
        /// <param name="source">A name used to identify the output, typically the name of the application that generated the trace event.</param>
        /// <param name="eventType">One of the <see cref="TraceEventType"/> values specifying the type of event that has caused the trace.</param>
        /// <param name="id">A number you can use to identify the type of event that caused the trace.</param>
        /// <param name="format">A format string that contains zero or more format items, which correspond to objects in the args array.</param>
        /// <param name="args">An object array containing zero or more objects to format.</param>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // Formatted with the invariant culture. A format that does not match its args throws
            // FormatException.
            LogAsDebug(eventType, source, string.Format(CultureInfo.InvariantCulture, format, args));
        }


        private void LogAsDebug(TraceEventType eventType, string source, string message)
        {
            // Only Error and Verbose events pass. Warning, Information and other types are
            // dropped. Both passing types are logged as debug lines with the local time, e.g.
            // source "Mse", message "x" gives "Mse: x".
            if (eventType == TraceEventType.Error || eventType == TraceEventType.Verbose)
                logListener.LogDebug(string.Format(CultureInfo.InvariantCulture, "{0}: {1}", source, message), DateTime.Now);
        }
    }
}
