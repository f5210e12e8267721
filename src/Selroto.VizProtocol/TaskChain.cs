/*
 * Serializes asynchronous work by chaining each enqueued action onto the task of the previous one,
 * so an action starts only after its predecessor's task finishes. A fault or cancellation skips
 * every later action and passes the same outcome down the chain and into Completion. Otherwise
 * Completion succeeds only when the step queued by Complete runs.
 */
using System;
using System.Threading.Tasks;


namespace Selroto.VizProtocol
{
    /// <summary>
    /// This is one way to ensure a non-concurrent execution of a set of operations:
    /// queue the work on a chained task queue - ensuring some sort of serializability.
    /// </summary>
    internal sealed class TaskChain
    {
        /// <summary>
        /// Tail of the chain; it is read and replaced under the lock, so concurrent enqueues each
        /// attach to a distinct predecessor.
        /// </summary>
        private Task lastTask;

        /// <summary>
        /// Starts from an already completed task, so the first action runs as soon as it is
        /// enqueued.
        /// </summary>
        public TaskChain() : this(Task.FromResult(true))
        { }

        private readonly TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

        public TaskChain(Task initialTask)
        {
            this.lastTask = initialTask;
        }

        public Task Completion
        {
            get
            {
                return this.tcs.Task;
            }
        }

        internal void Complete()
        {
            // Queued like any action, so Completion succeeds only after all earlier work. If an
            // earlier step faulted or was canceled, Completion already holds that outcome and
            // TrySetResult does nothing.
            this.EnqueueAction(() => { tcs.TrySetResult(true); return tcs.Task; });
        }

        internal Task<T> EnqueueAction<T>(Func<Task<T>> action)
        {
            lock (this)
            {
                var resultTask = lastTask.ContinueWith((t) =>
                {
                    if (t.IsFaulted)
                    {
                        this.Fault(t.Exception);
                        return TaskChain.GetFaultedResult<T>(t.Exception);
                    }
                    else if (t.IsCanceled)
                    {
                        tcs.TrySetCanceled();
                        return TaskChain.GetCancelledResult<T>();
                    }
                    else
                    {
                        // The action runs inside the continuation; a synchronous throw faults that
                        // continuation, and Unwrap turns it into a faulted result task that the
                        // next link sees.
                        return action();
                    }
                }).Unwrap();
                this.lastTask = resultTask;
                return resultTask;
            }
        }

        internal Task EnqueueAction(Func<Task> action)
        {
            lock (this)
            {
                var resultTask = lastTask.ContinueWith((t) =>
                {
                    if (t.IsFaulted)
                    {
                        this.Fault(t.Exception);
                        return TaskChain.GetFaultedResult<bool>(t.Exception);
                    }
                    else if (t.IsCanceled)
                    {
                        tcs.TrySetCanceled();
                        return TaskChain.GetCancelledResult<bool>();
                    }
                    else
                    {
                        return action();
                    }
                }).Unwrap();
                this.lastTask = resultTask;
                return resultTask;
            }
        }

        internal void Fault(Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }
            // TrySetException keeps the first outcome; later faults or completions are ignored.
            tcs.TrySetException(ex);
        }

        private static Task<T> GetCancelledResult<T>()
        {
            var tcs = new TaskCompletionSource<T>();
            tcs.SetCanceled();
            return tcs.Task;
        }

        private static Task<T> GetFaultedResult<T>(AggregateException ex)
        {
            var tcs = new TaskCompletionSource<T>();
            tcs.SetException(ex.Flatten().InnerExceptions);
            return tcs.Task;
        }
    }
}
