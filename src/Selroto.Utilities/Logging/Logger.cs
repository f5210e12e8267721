/*
 * Implements a level-filtered logger that queues entries on the background LoggerThread, which
 * later calls this object's Handle to apply the prefix and pass the entry to each registered
 * handler. Loggers chain through AddSubLogger, which puts a relay with its own level and prefix
 * between a child logger and this one, so entries flow child, relay, parent, each stage filtering
 * again. The handler list lock also guards level changes and disposal.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Selroto.Utilities.General;

namespace Selroto.Utilities.Logging
{
    public class Logger : IDisposable, ILogHandler, ILogger
    {
        public Logger() : this(string.Empty)
        {
        }

        public Logger(string prefix)
        {
            this.prefix = prefix;
        }

        /// <summary>
        /// Writes inner exceptions before the outer one, so A wrapping B wrapping C prints C, B, A;
        /// an AggregateException is flattened and each of its inner exceptions is written instead
        /// of following InnerException.
        /// </summary>
        private static StringBuilder RecWriteException(StringBuilder sb, Exception e)
        {
            var aggregate = e as AggregateException;
            if (aggregate != null && aggregate.InnerExceptions != null)
            {
                aggregate.Flatten().InnerExceptions.ForEach(innerException => RecWriteException(sb, innerException));
            }
            else
            {
                var innerException = e.InnerException;
                if (innerException != null)
                {
                    RecWriteException(sb, innerException);
                }
            }
            sb.AppendLine("=====" + e.GetType() + "=====");
            sb.AppendLine("MESSAGE: " + e.Message);
            sb.AppendLine("SOURCE: " + e.Source);
            sb.AppendLine("STACKTRACE: " + e.StackTrace);
            return sb;
        }

        public static string ExceptionToMessage(Exception e)
        {
            var msg = new StringBuilder();
            var name = e.GetType().Name;
            // A type name without "Exception" gets a lead word, so a type named Fault starts
            // "Exception Fault: ".
            if (name == null || !name.Contains("Exception"))
            {
                msg.Append("Exception ");
            }
            msg.AppendFormat("{0}: {1}", (name), e.Message);
            msg.AppendLine();
            msg.AppendLine("Dumping the exception(s) from inner to outer:");
            return RecWriteException(msg, e).ToString();
        }

        private bool disposed;
        private LogLevel loglevel;
        private readonly List<ILogHandler> handlers = new List<ILogHandler>();
        private readonly string prefix = string.Empty;

        public void Debug(string message)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(string.Empty);
            }

            // Returns early when the threshold lies above Debug in LogLevel's order; Log checks
            // again.
            if (loglevel > LogLevel.Debug)
            {
                return;
            }
            Log(new LogEntry(LogLevel.Debug, message));
        }

        public void Info(string message)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(string.Empty);
            }

            if (loglevel > LogLevel.Info)
            {
                return;
            }
            Log(new LogEntry(LogLevel.Info, message));
        }

        public void Warning(string message)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(string.Empty);
            }

            if (loglevel > LogLevel.Warning)
            {
                return;
            }

            Log(new LogEntry(LogLevel.Warning, message));
        }

        public void Error(string message)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(string.Empty);
            }

            // Error skips the early check, but Log still drops it when the threshold lies above
            // Error.
            Log(new LogEntry(LogLevel.Error, message));
        }

        public void Exception(Exception e)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(string.Empty);
            }

            var msg = ExceptionToMessage(e);
            Log(new LogEntry(LogLevel.Error, msg));
        }

        public Logger AddSubLogger(Logger sublogger, LogLevel threshold)
        {
            return AddSubLogger(sublogger, threshold, string.Empty);
        }

        public Logger AddSubLogger(Logger sublogger, LogLevel threshold, string prefix)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(string.Empty);
            }
            // The relay's only handler is this logger, so its Handle forwards straight into this
            // logger's Handle; the threshold and prefix apply only to entries from sublogger.
            var relay = new Logger(prefix).SetLevel(threshold).AddHandler(this);
            sublogger.AddHandler(relay);
            return sublogger;
        }

        public Logger SetLevel(LogLevel level)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(string.Empty);
            }

            lock (handlers)
            {
                loglevel = level;
            }
            return this;
        }

        public Logger AddHandler(ILogHandler h)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(string.Empty);
            }

            lock (handlers)
            {
                handlers.Add(h);
            }
            return this;
        }

        public void RemoveHandler(ILogHandler h)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(string.Empty);
            }

            lock (handlers)
            {
                handlers.Remove(h);
            }
        }

        public void Log(ILogEntry e)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(string.Empty);
            }

            if (e.Type < loglevel)
            {
                return;
            }

            // Only queues the entry; handlers run later on the logger thread, which calls Handle
            // on this same instance.
            LoggerThread.InvokeHandler(this, e);
        }

        void ILogHandler.Handle(ILogEntry e)
        {
            if (disposed)
            {
                return;
            }

            // Checked again because the level may have changed since queuing, and because relays
            // receive entries here directly without Log.
            if (e.Type < loglevel)
            {
                return;
            }

            var x = prefix == string.Empty ? e : e.Prefixed(prefix);

            lock (handlers)
            {
                // Handlers run while the lock is held, so AddHandler, RemoveHandler, SetLevel and
                // Dispose on other threads wait until all have run.
                foreach (var h in handlers)
                {
                    h.Handle(x);
                }
            }
        }

        public void Dispose()
        {
            // Disposing twice is allowed and does nothing; after the first call every other member
            // except Handle, which drops the entry, throws ObjectDisposedException.
            lock (handlers)
            {
                if (disposed)
                {
                    return;
                }

                disposed = true;
                handlers.Clear();
            }
        }
    }
}
