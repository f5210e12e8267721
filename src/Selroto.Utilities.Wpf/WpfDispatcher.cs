/*
 * Adapts a WPF Dispatcher to the portable dispatcher interface by forwarding invocation and
 * thread-access checks to the wrapped dispatcher. Each unhandled-exception subscriber is wrapped
 * in a delegate that passes on only the exception. A list pairs each subscriber with its wrapper,
 * so removal can detach that same wrapper instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Selroto.Utilities.General;

namespace Selroto.Utilities.Wpf
{
	/// <summary>
	/// WPF dispatcher wrapper
	/// </summary>
	public class WpfDispatcher : IPortableDispatcher
	{
		private readonly Dispatcher wpfDispatcher;
		private readonly List<KeyValuePair<PortableUnhandledExceptionEventHandler, DispatcherUnhandledExceptionEventHandler>> exceptionHandlers =
			new List<KeyValuePair<PortableUnhandledExceptionEventHandler, DispatcherUnhandledExceptionEventHandler>>();

		public WpfDispatcher() : this(Dispatcher.CurrentDispatcher) { }
		public WpfDispatcher(Dispatcher disp)
		{
			this.wpfDispatcher = disp;
		}

		public event PortableUnhandledExceptionEventHandler UnhandledException
		{
			add
			{
				// A new lambda is made on each add, so it must be recorded here: a lambda built
				// again on remove would not match this one.
				DispatcherUnhandledExceptionEventHandler handler = (sender, e) => value(sender, e.Exception);
				lock (exceptionHandlers)
					exceptionHandlers.Add(new KeyValuePair<PortableUnhandledExceptionEventHandler, DispatcherUnhandledExceptionEventHandler>(value, handler));
				wpfDispatcher.UnhandledException += handler;
			}
			remove
			{
				DispatcherUnhandledExceptionEventHandler handler = null;
				lock (exceptionHandlers)
				{
					// Takes the most recently added pair for this subscriber, so a handler added
					// twice needs two removes. A handler that was never added is ignored.
					int index = exceptionHandlers.FindLastIndex(pair => pair.Key == value);
					if (index >= 0)
					{
						handler = exceptionHandlers[index].Value;
						exceptionHandlers.RemoveAt(index);
					}
				}
				if (handler != null)
					wpfDispatcher.UnhandledException -= handler;
			}
		}

		public void BeginInvoke(Delegate dlg, params object[] arguments)
		{
			wpfDispatcher.BeginInvoke(dlg, DispatcherPriority.Normal, arguments);
		}

		public void Invoke(Delegate dlg, params object[] arguments)
		{
			wpfDispatcher.Invoke(dlg, arguments);
		}

		public bool CheckAccess()
		{
			return wpfDispatcher.CheckAccess();
		}
	}
}
