/*
 * Wraps a DispatcherTimer whose Tick holds the callback's target only through a weak reference, so
 * a running timer does not keep that target alive. On the first tick after the target has been
 * collected, the timer disposes itself, which stops it. After Dispose, the setters, Start and Stop
 * throw ObjectDisposedException, while the getters still work. By default it runs at Background
 * priority on the dispatcher of the constructing thread.
 */
using System;
using System.Reflection;
using System.Windows.Threading;

using JetBrains.Annotations;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    public sealed class SafeDispatcherTimer : IDisposable
    {
        [NotNull] private readonly DispatcherTimer timer;
        private bool isDisposed;

        public SafeDispatcherTimer([NotNull] EventHandler callback)
            : this(callback, DispatcherPriority.Background)
        {
        }

        public SafeDispatcherTimer([NotNull] EventHandler callback, DispatcherPriority priority)
            : this(callback, priority, Dispatcher.CurrentDispatcher)
        {
        }

        public SafeDispatcherTimer([NotNull] EventHandler callback,
                                   DispatcherPriority priority,
                                   [NotNull] Dispatcher dispatcher)
        {
            if (callback == null) throw new ArgumentNullException("callback");
            // Static methods are rejected because the weak reference needs a target object.
            if (callback.Target == null) throw new ArgumentException("The callback must be an instance method.", "callback");

            timer = new DispatcherTimer(priority, dispatcher);
            // The implicit conversion makes the Tick delegate point at the wrapper, so the timer
            // references the wrapper rather than the callback's target.
            timer.Tick += new TimerStoppingWeakEventHandler(callback, this);
        }

        /// <summary>
        /// This constructor starts the timer right away with the given interval.
        /// </summary>
        public SafeDispatcherTimer(TimeSpan interval,
                                   [NotNull] EventHandler callback,
                                   DispatcherPriority priority,
                                   [NotNull] Dispatcher dispatcher)
            : this(callback, priority, dispatcher)
        {
            Interval = interval;
            Start();
        }

        public TimeSpan Interval
        {
            get
            {
                return timer.Interval;
            }
            set
            {
                ThrowIfDisposed();
                timer.Interval = value;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return timer.IsEnabled;
            }
            set
            {
                ThrowIfDisposed();
                timer.IsEnabled = value;
            }
        }

        [CanBeNull]
        public object Tag
        {
            get
            {
                return timer.Tag;
            }
            set
            {
                ThrowIfDisposed();
                timer.Tag = value;
            }
        }

        /// <summary>
        /// Repeated calls do nothing; the timer is stopped but its Tick handler stays attached.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed)
                return;

            timer.Stop();
            isDisposed = true;
        }

        public void Start()
        {
            ThrowIfDisposed();
            timer.Start();
        }

        public void Stop()
        {
            ThrowIfDisposed();
            timer.Stop();
        }

        private void ThrowIfDisposed()
        {
            if (isDisposed)
                throw new ObjectDisposedException("SafeDispatcherTimer");
        }

        #region Nested Event Helpers

        private class TimerStoppingWeakEventHandler : WeakEventHandler<EventArgs>
        {
            [NotNull] private readonly SafeDispatcherTimer timer;

            public TimerStoppingWeakEventHandler([NotNull] EventHandler eventHandler,
                                                 [NotNull] SafeDispatcherTimer timer)
                : base((EventHandler<EventArgs>)Delegate.CreateDelegate(
                           typeof(EventHandler<EventArgs>), eventHandler.Target, eventHandler.Method))
            {
                this.timer = timer;
            }

            public static implicit operator EventHandler(
                TimerStoppingWeakEventHandler timerStoppingWeakEventHandler)
            {
                return timerStoppingWeakEventHandler.Invoke;
            }

            /// <summary>
            /// Runs when a tick finds the target collected, so the timer stops instead of ticking
            /// for nothing.
            /// </summary>
            protected override void OnTargetGone()
            {
                timer.Dispose();
            }
        }

        private class WeakEventHandler<TEventArgs> where TEventArgs : EventArgs
        {
            /// <summary>
            /// Weak, so this handler never prevents the callback's target from being collected.
            /// </summary>
            [NotNull] private readonly WeakReference<object> weakTarget;
            [NotNull] private readonly MethodInfo method;

            public WeakEventHandler([NotNull] EventHandler<TEventArgs> eventHandler)
            {
                weakTarget = new WeakReference<object>(eventHandler.Target);
                method = eventHandler.Method;
            }

            public static implicit operator EventHandler<TEventArgs>(
                WeakEventHandler<TEventArgs> weakEventHandler)
            {
                return weakEventHandler.Invoke;
            }

            /// <summary>
            /// Calls the method by reflection on the live target with the sender and args; if the
            /// target is gone, OnTargetGone is called instead.
            /// </summary>
            public void Invoke(object sender, TEventArgs e)
            {
                object target;
                if (!weakTarget.TryGetTarget(out target))
                {
                    OnTargetGone();
                    return;
                }

                method.Invoke(target, new [] {sender, e});
            }

            protected virtual void OnTargetGone()
            {
            }
        }

        #endregion
    }
}
