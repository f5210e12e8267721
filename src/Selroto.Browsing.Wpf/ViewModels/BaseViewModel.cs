using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace Selroto.Browsing.Wpf.ViewModels
{
	/// <summary>
	/// A base view model with support of property change events and delayed set actions.
	/// </summary>
	public class BaseViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Event raised when a property is set.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Invokes the registered events telling a property has changed.
		/// </summary>
		/// <param name="propertyName">The name of the changed property.</param>
		public void FirePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				try
				{
					PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Registers a set value in the view model with an property name.
		/// Will alert the user interface of the new value for this property, if the value is actually different from
		/// the value stored in the view model.
		/// If the method is called with a value equal to that of the currently stored value, no further action is
		/// taken.
		/// </summary>
		/// <typeparam name="T">The type of the field and value.</typeparam>
		/// <param name="field">The field to replace the value of.</param>
		/// <param name="value">The new value to store in the field.</param>
		/// <param name="propertyName">The name of the changed property, usually supplied by
		/// [CallerMemberName].</param>
		/// <returns>true if the field value was changed, false if it was left unchanged.</returns>
		protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			// Object.Equals accepts null on either side.
			if (!Object.Equals(field, value))
			{
				field = value;
				FirePropertyChanged(propertyName);
				return true;
			}
			return false;
		}

		private class TimerData
		{
			public Action Action { get; set; }
			public DispatcherTimer Timer { get; set; }
		}

		private IDictionary<string, TimerData> propertyToTimerData;

		/// <summary>
		/// Registers a set value in the view model with a property name, and calls the suppled action delayMs
		/// milliseconds after the last set action for this property name is registered.
		/// Will alert the user interface of the new value for this property, if the value is actually different from
		/// the value stored in the view model.
		/// 
		/// If the method is called with a value equal to that of the currently stored value, no further action is
		/// taken.
		/// </summary>
		/// <typeparam name="T">The type of the field and value.</typeparam>
		/// <param name="field">The field to replace the value of.</param>
		/// <param name="value">The new value to store in the field.</param>
		/// <param name="propertyName">The property name of the property being set.</param>
		/// <param name="delayMs">If this is 0, the supplied action will run synchronously;
		/// otherwise, the supplied delegate will be run delayMs milliseconds after the last set value operation with
		/// the same propertyName as parameter. Used e.g. when text boxes causes this SetWithDelay to run.</param>
		/// <param name="action">Action to run when set is finished or was set synchronously. This is usually an action
		/// that won't be triggered by user interface elements that would cause this method to be called.</param>
		protected void SetWithDelay<T>(ref T field, T value, string propertyName, int delayMs, Action action)
		{
			// An equal value raises no notification, runs no action and leaves a pending timer
			// untouched.
			if (!Set(ref field, value, propertyName))
			{
				return;
			}

			// Zero or a negative delay runs the action at once and leaves any timer already
			// pending for this property running.
			if (0 >= delayMs)
			{
				action();
				return;
			}

			// Here, we known that Set was called with a different value than the previous.
			TimerData timerData = GetTimerForProperty(propertyName);

			// Update the timer to execute the most recently registered action.
			timerData.Timer.Stop();
			// Replacing Action means only the action from the most recent call runs. Stopping
			// first makes the timer fire once, since a DispatcherTimer otherwise repeats every
			// Interval.
			timerData.Action = (() =>
			{
				timerData.Timer.Stop();
				action();
			});
			// Stop followed by Start restarts the countdown. With delayMs 300 and values set at 0,
			// 100 and 200 ms, the action runs once, at about 500 ms.
			timerData.Timer.Interval = new TimeSpan(0, 0, 0, 0, delayMs);
			timerData.Timer.Start();
		}

		/// <summary>
		/// Invokes the provided action on the UI thread by using Application.Current.Dispatcher.
		/// Uses Dispatcher.CurrentDispatcher as fallback if Application.Current is null.
		/// </summary>
		/// <param name="action">The action to invoke on the UI thread.</param>
		protected void InvokeWithFallbackOnUiThread(Action action)
		{
			// Dispatcher.CurrentDispatcher belongs to the calling thread, so with no Application
			// the check below passes and the action runs inline.
			Dispatcher currentDispatcher = Application.Current == null ?
				Dispatcher.CurrentDispatcher :
				Application.Current.Dispatcher;
			if (currentDispatcher.CheckAccess())
			{
				action();
			}
			else
			{
				// Invoke blocks the caller until the action has finished on the dispatcher thread.
				currentDispatcher.Invoke(action);
			}
		}

		/// <summary>
		/// Stops the delayed set action (e.g. from <see cref="SetWithDelay"/>) for the supplied propertyName, if it
		/// is running. Calling <see cref="SetWithDelay"/> will restart the timer with the supplied delay.
		/// </summary>
		/// <param name="propertyName">The property name that was registered in SetWithDelay.</param>
		/// <returns>true if the timer was stopped, false if the property was not registered, or if it was not
		/// running: in both cases no further action was taken.</returns>
		protected bool StopDelayedSetAction(string propertyName)
		{
			TimerData timerData;
			if (propertyToTimerData != null && propertyToTimerData.TryGetValue(propertyName, out timerData) &&
				timerData.Timer.IsEnabled)
			{
				// Action is kept, so a later SetWithDelay with a changed value starts the timer
				// again.
				timerData.Timer.Stop();
				return true;
			}
			return false;
		}

		private TimerData GetTimerForProperty(string propertyName)
		{
			if (propertyToTimerData == null)
			{
				propertyToTimerData = new Dictionary<string, TimerData>();
			}

			TimerData timerData;
			if (!propertyToTimerData.TryGetValue(propertyName, out timerData))
			{
				timerData = new TimerData();
				// The timer belongs to the dispatcher of the thread that first calls SetWithDelay
				// for this property, and its ticks run on that thread.
				timerData.Timer = new DispatcherTimer();
				timerData.Timer.Tick += ((s, e) =>
				{
					// Action is read when the tick fires, not when the handler is attached, so it
					// picks up the latest replacement made by SetWithDelay.
					timerData.Action();
				});
				// Entries are never removed, so each property name keeps one timer for the life of
				// this object.
				propertyToTimerData.Add(propertyName, timerData);
			}
			return timerData;
		}

		#region Property name verification in debug builds.
		/// <summary>
		/// Verifies that the property name matches a property on this object.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		[Conditional("DEBUG")]
		[DebuggerStepThrough]
		private void VerifyPropertyName(string propertyName)
		{
			// Verify that the property name matches a real,  
			// public, instance property on this object. 
			if (TypeDescriptor.GetProperties(this)[propertyName] == null)
			{
				string msg = "Invalid property name: " + propertyName;
				Debug.Fail(msg);
			}
		}
		#endregion
	}
}
