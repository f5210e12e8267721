/*
 * Turns an ICompletable's IsComplete flag into a Task. The constructor subscribes to
 * PropertyChanged and then checks at once, so an object that is already complete gives a finished
 * task straight away. Each later notification re-runs CheckCompletion. A lock there lets only the
 * first of completion or Cancel win, and the winner unsubscribes and then sets the task's result
 * or cancellation outside the lock. Instances are built only through CreateFor.
 */
namespace Selroto.Mse.MseClient.Common
{
    using System;
    using System.ComponentModel;
    using System.Threading.Tasks;

    /// <summary>
    /// Use this class to create Tasks that gets completed when an ICompletable IsComplete property.
    /// Create a task for when an object is complete:
    /// 
    /// var completionTrigger = CompletionTrigger.CreateFor(element);
    /// await completionTrigger.CompletionTask;
    /// or: completionEvent.CompletionTask.Wait() (if necessary)
    /// </summary>
    public class CompletionTrigger
    {
        #region instance

        /// <summary>
        /// The watched object; the constructor rejects null.
        /// </summary>
        private readonly ICompletable completable;

        /// <summary>
        /// Backing source for CompletionTask; it is set only once, either to a null result or to
        /// cancelled.
        /// </summary>
        private readonly TaskCompletionSource<object> completionTaskCompletionSource;

        /// <summary>
        /// Guards the two flags below so that completion and cancellation racing on different
        /// threads cannot both go ahead.
        /// </summary>
        private readonly object completionLock;

        private bool isCompletionRegistered;
        /// <summary>
        /// Once either flag is set, neither completion nor cancellation runs again.
        /// </summary>
        private bool isCancelled;

        private CompletionTrigger(ICompletable completable)
        {
            if (completable == null)
            {
                throw new ArgumentNullException("completable");
            }

            this.completable = completable;
            this.completionLock = new object();
            this.completionTaskCompletionSource = new TaskCompletionSource<object>();
            this.isCompletionRegistered = false;

            // Subscribing before the first check means a change that lands between the two is not
            // missed; a repeated check is harmless because the flag blocks a second SetResult.
            completable.PropertyChanged += this.CompletablePropertyChanged;
            this.CheckCompletion();
        }

        #endregion instance

        #region properties

        /// <summary>
        /// Gets a task which is completed when the element is complete.
        /// </summary>
        public Task CompletionTask
        {
            get
            {
                return this.completionTaskCompletionSource.Task;
            }
        }

        #endregion properties

        #region methods

        public static CompletionTrigger CreateFor(ICompletable completable)
        {
            return new CompletionTrigger(completable);
        }

        public void Cancel()
        {
            lock (this.completionLock)
            {
                // Cancelling after completion, or cancelling twice, does nothing, so SetCanceled
                // is never called on a task that has already finished.
                if (this.isCompletionRegistered || this.isCancelled)
                {
                    return;
                }

                this.isCancelled = true;
            }

            // Runs outside the lock; the flag set above already keeps the completion path out.
            this.Detach();
            this.completionTaskCompletionSource.SetCanceled();
        }

        private void Detach()
        {
            this.completable.PropertyChanged -= this.CompletablePropertyChanged;
        }

        private void OnCompleted()
        {
            this.Detach();
            this.completionTaskCompletionSource.SetResult(null);
        }

        private void CheckCompletion()
        {
            lock (this.completionLock)
            {
                if (this.isCancelled || this.isCompletionRegistered || !this.completable.IsComplete)
                {
                    return;
                }

                this.isCompletionRegistered = true;
            }

            // Only reached by the single caller that set the flag, so SetResult runs once.
            this.OnCompleted();
        }

        #region Event Handlers

        private void CompletablePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty PropertyName counts as a change to every property, so it also
            // triggers a check.
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != "IsComplete")
            {
                return;
            }

            this.CheckCompletion();
        }

        #endregion Event Handlers

        #endregion methods
    }
}
