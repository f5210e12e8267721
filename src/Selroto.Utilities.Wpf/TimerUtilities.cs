using System;
using System.Windows.Threading;

namespace Selroto.Utilities.Wpf
{
	public static class TimerUtilities
	{
		/// <summary>
		/// Use this method to initiate events after msecInterval time has elapsed. On elapse the callback methods is executed, and the code returns to calling method.
		/// </summary>
		/// <param name="callback">What to do when the dispatcher event has elapsed.</param>
		/// <param name="msecInterval">This alternative expects a specific number of milliseconds to wait.</param>
		public static void DispatchTimerEventOnce(Action callback, double msecInterval)
		{
			// The timer belongs to the calling thread's dispatcher, so the callback runs on that
			// thread.
			DispatcherTimer timer = new DispatcherTimer();
			timer.Interval = TimeSpan.FromMilliseconds(msecInterval);
			timer.Tick += (sender, ev) => {
				((DispatcherTimer)sender).Stop();
				callback();
			};
			timer.Start();
		}

		/// <summary>
		/// This is a tail-recursive method, see remarks for details
		/// </summary>
		/// <param name="callback">What to do when the dispatcher event has elapsed.</param>
		/// <param name="predicate">A function that must be valid in order to unroll the recursion and callback.</param>
		/// <param name="msecInterval">This alternative expects a specific number of milliseconds to wait.</param>
		/// <remarks><para>
		/// This method needs to call itself, hence is taking a function pointer (the predicate). 
		/// This means that calls to this method must be compiled after the call to this method in order to provide valid code to the caller.
		/// This is OK since in practice this method always calls itself. After the delay, the predicate is tested again and if valid, the callback 
		/// is called and several code units unroll, otherwise the DispatchTimerEventUntil is called again.
		/// </para></remarks>
		public static void DispatchTimerEventUntil(Action callback, Func<bool> predicate, double msecInterval)
		{
			// If the predicate already holds, the callback runs at once and no timer is created.
			if (predicate()) {
				callback();
				return;
			}

			// Each retry is a fresh one-shot timer started from a later tick, so the stack does
			// not grow. If the predicate never holds, polling goes on every msecInterval
			// indefinitely.
			DispatchTimerEventOnce(() => { DispatchTimerEventUntil(callback, predicate, msecInterval); }, msecInterval);
		}
	}
}
