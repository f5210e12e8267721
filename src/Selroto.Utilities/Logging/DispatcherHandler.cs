/*
 * Passes log entries to a callback, moving the call onto the dispatcher's thread when needed.
 */
using System;
using Selroto.Utilities.General;

namespace Selroto.Utilities.Logging
{
    public class DispatcherHandler : ILogHandler
    {
        private readonly IPortableDispatcher dispatcher;
        private readonly Action<ILogEntry> callback;

        public DispatcherHandler(IPortableDispatcher dispatcher, Action<ILogEntry> callback)
        {
            this.dispatcher = dispatcher;
            this.callback = callback;
        }

        public void Handle(ILogEntry logEntry)
        {
            // With no dispatcher, or when already on its thread, the callback runs synchronously.
            // Otherwise BeginInvoke queues it, and Handle returns before it runs.
            if ((dispatcher != null) && (!(dispatcher.CheckAccess())))
            {
                dispatcher.BeginInvoke(callback, new object[] { logEntry });
            }
            else
            {
                callback(logEntry);
            }
        }
    }
}
