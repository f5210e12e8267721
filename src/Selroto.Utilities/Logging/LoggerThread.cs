/*
 * Runs queued log work on one background thread. Producers append to a singly linked list under
 * tailLock and release a semaphore once per entry; only the worker advances head, blocking on the
 * semaphore and calling each handler with its entry. Shutdown stops new work, wakes the worker and
 * waits while it drains what is already queued.
 */
using System;
using System.Threading;

namespace Selroto.Utilities.Logging
{
    public class LoggerThread
    {
        private class Work
        {
            public ILogHandler Handler { get; set; }
            public ILogEntry Entry { get; set; }
            public Work Next { get; set; }
        }

        private static Thread thread;
        private static Semaphore queueSize;
        /// <summary>
        /// tail is always an empty node that InvokeHandler fills before appending a fresh empty
        /// one, so the semaphore count equals the filled nodes from head onward.
        /// </summary>
        private static Work head, tail;
        private static object tailLock;
        private static bool shutdown;
        private static object shutdownLock;

        static LoggerThread()
        {
            thread = new Thread(WorkerLoop);
            // Caps pending entries at 100000; one more Release throws SemaphoreFullException,
            // rethrown below as LoggerThreadOverwhelmedException.
            queueSize = new Semaphore(0, 100000);
            tailLock = new object();
            shutdown = false;
            shutdownLock = new object();
            lock (thread)
            {
                if (thread.ThreadState != ThreadState.Unstarted)
                {
                    return;
                }
                // A background thread does not keep the process alive at exit.
                thread.IsBackground = true;
                tail = new Work();
                head = tail;
                thread.Start();
            }
        }

        public static void InvokeHandler(ILogHandler handler, ILogEntry entry)
        {
            if (shutdown)
            {
                return;
            }
            lock (tailLock)
            {
                tail.Handler = handler;
                tail.Entry = entry;
                tail.Next = new Work();
                tail = tail.Next;
            }
            try
            {
                queueSize.Release();
            }
            catch (SemaphoreFullException)
            {
                throw new LoggerThreadOverwhelmedException();
            }
        }

        public static void Shutdown()
        {
            lock (shutdownLock)
            {
                if (shutdown)
                {
                    return;
                }
                shutdown = true;
            }
            // Interrupt wakes the worker from WaitOne so it sees the flag; Join waits until the
            // drain loop finishes.
            thread.Interrupt();
            thread.Join();
        }

        private static void WorkerLoop()
        {
            if (Thread.CurrentThread != thread)
                throw new Exception("Called from wrong thread.");
            while (!shutdown)
            {
                try
                {
                    queueSize.WaitOne();
                }
                catch (ThreadInterruptedException) { continue; }
                try
                {
                    // Handler exceptions are swallowed so one failing handler cannot stop the
                    // loop.
                    head.Handler.Handle(head.Entry);
                }
                catch (Exception) { }
                head = head.Next;
            }
            while (true)
            {
                bool empty;
                try
                {
                    // A zero timeout returns false once the count is used up, which ends the
                    // drain.
                    empty = queueSize.WaitOne(0);
                }
                catch (ThreadInterruptedException) { continue; }
                if (!empty)
                    break;
                try
                {
                    head.Handler.Handle(head.Entry);
                }
                catch (Exception) { }
                head = head.Next;
            }
        }
    }

    public class LoggerThreadOverwhelmedException : Exception
    {
    }

    public class DelegateHandler : ILogHandler
    {
        public delegate void Receiver(string logMessage);
        Receiver d;

        public DelegateHandler(Receiver d)
        {
            this.d = d;
        }

        void ILogHandler.Handle(ILogEntry e)
        {
            d(e.ToString());
        }
    }

    public class TraceHandler : ILogHandler
    {
        void ILogHandler.Handle(ILogEntry e)
        {
            System.Diagnostics.Trace.WriteLine(e.ToString());
            // Flushes after each entry when AutoFlush is off, so the entry appears without waiting
            // for a later flush.
            if (!System.Diagnostics.Trace.AutoFlush)
                System.Diagnostics.Trace.Flush();
        }
    }
}
