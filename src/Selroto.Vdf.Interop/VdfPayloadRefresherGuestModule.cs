/*
 * Runs one cancellable refresh of a payload clone on a worker task and reports the outcome to a
 * COM callback. The calls must come in order: set Callback, call RefreshLinkedDataAsync to clone
 * the payload, then call StartRefresh. Wait blocks until the continuation has run. The worker
 * fills failures, and the continuation, posted to the starting thread's synchronization context,
 * reads them. It then calls OnFinished, OnCanceled or OnError and releases the callback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Selroto.Utilities.Logging;

namespace Selroto.Vdf.Interop
{
    [ComVisible(true)]
    public class VdfPayloadRefresherGuestModule : IVdfPayloadRefresher
    {
        public IVdfPayloadRefreshCallback Callback
        {
            get { return callback; }
            // Releases the previous COM callback before replacing it, so setting null at the end
            // releases the last one.
            set
            {
                VdfGuestModuleHelper.ReleaseCallback(callback);
                callback = value;
            }
        }

        /// <summary>
        /// Cancelling does not stop an update that is already running. The continuation checks the
        /// token and reports OnCanceled instead of OnFinished.
        /// </summary>
        public void Cancel()
        {
            cancellationTokenSource.Cancel();
        }

        internal void StartRefresh()
        {
            // TaskScheduler.FromCurrentSynchronizationContext throws when there is no current
            // context, so a dispatcher context for this thread is installed first.
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            }

            // The continuation runs after success, failure or cancellation alike, on the starting
            // thread's context, so the callbacks are not made from the worker.
            refreshTask = Task.Factory.StartNew(
                    () => Refresh(clonedPayload),
                    cancellationTokenSource.Token)
                .ContinueWith(RefreshFinished, TaskScheduler.FromCurrentSynchronizationContext());
        }
 
        internal void Wait()
        {
            // Waits on the continuation task, so it returns only after the callback has been
            // notified. StartRefresh must have been called first.
            refreshTask.Wait();
        }

        internal void RefreshLinkedDataAsync(VdfPayloadGuestModule payload)
        {
            // refreshTask is set only by StartRefresh, so this rejects preparing again once a
            // refresh has started.
            if (refreshTask != null)
            {
                throw new InvalidOperationException("Can only refresh once.");
            }

            if (Callback == null)
            {
                throw new NullReferenceException("Callback is not set.");
            }

            // The refresh updates this clone, and the clone is what OnFinished receives.
            clonedPayload = payload.Clone();
        }

        private VdfPayloadGuestModule Refresh(VdfPayloadGuestModule payload)
        {
            payload.UpdateAllLinkedFields(out failures);
            return payload;
        }

        private void RefreshFinished(Task<VdfPayloadGuestModule> task)
        {
            // If the callback was cleared before the task ended, nobody is notified.
            if (Callback == null)
            {
                return;
            }

            try
            {
                // Cancellation is checked before the result is read, so a cancelled refresh
                // reports OnCanceled even when the update completed.
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                // task.Result rethrows a worker failure wrapped in AggregateException, which is
                // handled below.
                var payload = task.Result;
                
                payload.CallOnErrorForAllFailures(Callback, failures);
                Callback.OnFinished(payload);
            }
            catch (OperationCanceledException)
            {
                Callback.OnCanceled();
            }
            catch (AggregateException e)
            {
                // A failed refresh produced no payload: its error is reported, and the refresh
                // ends as cancelled.
                Callback.OnError(e.GetBaseException().Message);
                Callback.OnCanceled();
            }

            // Releases the COM callback once the outcome has been reported.
            Callback = null;
        }

        #region Private variables
        /// <summary>
        /// Written by the worker in Refresh and read in RefreshFinished. The continuation runs only
        /// after the worker ends, so the read sees the finished dictionary.
        /// </summary>
        private IDictionary<string, string> failures;
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private Task refreshTask;
        private VdfPayloadGuestModule clonedPayload;
        private IVdfPayloadRefreshCallback callback;
        #endregion
    }
}
