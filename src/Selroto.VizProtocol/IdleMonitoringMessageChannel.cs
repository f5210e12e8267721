/*
 * A MessageChannel that runs a callback whenever no operation has been in progress for a set time.
 * The base operation hooks stop and restart a System.Timers.Timer through a pending-operation
 * counter guarded by lock(this), so the timer runs only while the count is zero. Init must be
 * called before any operation, because StopTimer and StartTimer treat a missing timer as disposed.
 */
using System;
using System.Timers;
using System.Threading;

namespace Selroto.VizProtocol
{
    public class IdleMonitoringMessageChannel : MessageChannel
    {
        private Action idleTimeAction;
        private System.Timers.Timer idleTimer;
        /// <summary>
        /// Counts operations in progress, including a running idle action. The timer stops on the
        /// move from 0 to 1 and restarts on the move from 1 to 0.
        /// </summary>
        private int pending;

        public IdleMonitoringMessageChannel(System.IO.Stream stream, CancellationToken cancellationToken)
            : base(stream, cancellationToken)
        {
        }

        public void Init(double idleTimeoutMilliseconds, Action idleAction)
        {
            lock (this)
            {
                if (this.idleTimer != null)
                {
                    throw new System.InvalidOperationException("Already initialized.");

                }
                if (idleAction == null)
                {
                    throw new ArgumentNullException(nameof(idleAction));
                }
                this.idleTimeAction = idleAction;
                
                // A Timer built this way starts disabled, so the first countdown begins when the
                // first operation stops.
                this.idleTimer = new System.Timers.Timer(idleTimeoutMilliseconds);
                this.idleTimer.Elapsed += this.IdleTimer_Elapsed;    
            }
        }

        protected override void OperationStarted()
        {
            this.StopTimer();
        }

        protected override void OperationStopped()
        {
            this.StartTimer();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The timer is cleaned up only for explicit disposal, and only after Init has created
            // it.
            if (!disposing || this.idleTimer == null)
            {
                return;
            }
            this.idleTimer.Elapsed -= this.IdleTimer_Elapsed;
            this.idleTimer.Dispose();
            this.idleTimer = null;
        }

        private void IdleTimer_Elapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            // The idle action counts as an operation, so the timer stays paused while it runs and
            // operations started meanwhile do not restart it early.
            this.StopTimer();
            this.idleTimeAction.Invoke();
            this.StartTimer();
        }

        private void StopTimer()
        {
            lock (this)
            {
                this.ThrowIfDisposed();
                if (this.pending == 0)
                {
                    this.idleTimer.Stop();
                }
                this.pending++;
            }
        }

        private void StartTimer()
        {
            lock (this)
            {
                this.pending--;
                this.ThrowIfDisposed();
                // Restarting is skipped when the base channel's Completion is faulted, so a broken
                // channel gets no more idle callbacks.
                if (this.pending == 0 && !Completion.IsFaulted)
                {
                    this.idleTimer.Start();
                }
            }
        }

        private void ThrowIfDisposed()
        {
            // A null timer means either Init was never called or Dispose has already run.
            if (this.idleTimer == null)
            {
                throw new ObjectDisposedException("IdleMonitoringChannel is disposed or not initialized.");
            }
        }
    }
}
