/*
 * Forwards log output to one registered plugin listener from three places: AppLog entries, through
 * a dispatcher-bound handler and a static trace handler, global System.Diagnostics.Trace output,
 * and the listeners of each added trace source. RegisterLogger sets up, swaps or removes these
 * routes, and passing null detaches them. Trace sources collected by AddTraceSource get the
 * current trace-source listener at once, or when a logger is registered later. Unhandled
 * dispatcher exceptions go to the listener, and its return value decides whether they count as
 * handled.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Selroto.Utilities.Logging;
using Selroto.Utilities.Wpf;

namespace Selroto.Mse.Interop.Wpf
{
	[Guid("02A9A9FC-F6AB-3870-A2EB-0A3255ECCAEF"), ComVisible(true)]
	public class PluginLoggerGuestModule : IPluginLogger, ILogHandler, ITraceSourceSet
	{
		/// <summary>
		/// A set, so adding the same trace source twice attaches the listener only once.
		/// </summary>
		private readonly ISet<TraceSourceGuestModule> traceSources = new HashSet<TraceSourceGuestModule>();
		private static readonly ILogHandler TraceHandler = new TraceHandler();
		/// <summary>
		/// Created on the first RegisterLogger call, wrapping Handle with the dispatcher of the
		/// thread that made that call.
		/// </summary>
		private ILogHandler dispatcherHandler;

		public ITraceSourceSet TraceSources
		{
			get { return this; }
		}

		public void Handle(ILogEntry logEntry)
		{
			HandleLogEntry(logEntry);
		}

		private IPluginLoggerListener listener;
		private DebugLoggingTraceListener globalTraceListener;
		private DebugLoggingTraceListener traceSourceListener;

		public void RegisterLogger(IPluginLoggerListener logger)
		{
			if (dispatcherHandler == null)
			{
				dispatcherHandler = new DispatcherHandler(new WpfDispatcher(System.Windows.Threading.Dispatcher.CurrentDispatcher), Handle);
			}
			System.Windows.Threading.Dispatcher.CurrentDispatcher.UnhandledException += DispatcherUnhandledException;

			// The same logger again leaves every route as it is.
			if (listener == logger)
			{
				return;
			}
			// Unregistering removes both AppLog receivers, the global trace listener and the
			// trace-source listener, and clears the fields so a later registration starts fresh.
			if (logger == null)
			{
				AppLog.RemoveReceiver(dispatcherHandler);
				AppLog.RemoveReceiver(TraceHandler);

				System.Diagnostics.Trace.Listeners.Remove(globalTraceListener);
				globalTraceListener = null;

				StopListeningToTraceSources();
				traceSourceListener = null;
			}
			else
			{
				// The AppLog receivers are added only on the first registration. On a swap they
				// stay, because they read the listener field, and only the trace listeners built
				// around the old logger are replaced.
				if (listener == null)
				{
					AppLog.AddReceiver(dispatcherHandler);
					AppLog.AddReceiver(TraceHandler);
				}
				else
				{
					System.Diagnostics.Trace.Listeners.Remove(globalTraceListener);
					StopListeningToTraceSources();
				}

				globalTraceListener = new DebugLoggingTraceListener(logger);
				System.Diagnostics.Trace.Listeners.Add(globalTraceListener);

				// One listener instance shared by all trace sources, separate from the global one,
				// so each can be removed on its own.
				traceSourceListener = new DebugLoggingTraceListener(logger);
				foreach (var traceSource in traceSources)
				{
					traceSource.Source.Listeners.Add(traceSourceListener);
				}
			}
			listener = logger;
		}

		public void AddTraceSource(ITraceSource traceSource)
		{
			var traceSourceGuestModule = (TraceSourceGuestModule)traceSource;
			// Only a source not already in the set gets the listener, and only while a logger is
			// registered.
			if (traceSources.Add(traceSourceGuestModule) && traceSourceListener != null)
			{
				traceSourceGuestModule.Source.Listeners.Add(traceSourceListener);
			}
		}

		public void Clear()
		{
			// Detaches before clearing; once the set is emptied, the sources holding the listener
			// can no longer be reached.
			StopListeningToTraceSources();
			traceSources.Clear();
		}

		private void StopListeningToTraceSources()
		{
			// Null means no logger is registered, so no source has a listener attached.
			if (traceSourceListener == null)
			{
				return;
			}
			foreach (var traceSource in traceSources)
			{
				traceSource.Source.Listeners.Remove(traceSourceListener);
			}
		}

		private void DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			if (listener == null)
			{
				return;
			}
			// The handler is removed around the listener call and added back afterwards. If the
			// listener returns false, the exception is left unhandled.
			System.Windows.Threading.Dispatcher.CurrentDispatcher.UnhandledException -= DispatcherUnhandledException;
			e.Handled = listener.LogUnhandledException(Logger.ExceptionToMessage(e.Exception), System.DateTime.Now);
			System.Windows.Threading.Dispatcher.CurrentDispatcher.UnhandledException += DispatcherUnhandledException;
		}

		private void HandleLogEntry(ILogEntry logEntry)
		{
			if (listener == null)
			{
				return;
			}
			switch (logEntry.Type)
			{
				case LogLevel.Debug:
					listener.LogDebug(logEntry.Message, logEntry.Time);
					break;
				case LogLevel.Info:
					listener.LogInfo(logEntry.Message, logEntry.Time);
					break;
				case LogLevel.Warning:
					listener.LogWarning(logEntry.Message, logEntry.Time);
					break;
				// Any level other than Debug, Info or Warning is reported as an error.
				default:
					listener.LogError(logEntry.Message, logEntry.Time);
					break;
			}
		}
	}
}
