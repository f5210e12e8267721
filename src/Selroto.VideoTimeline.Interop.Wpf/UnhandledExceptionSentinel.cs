using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Selroto.Utilities.Logging;

namespace Selroto.VideoTimeline.Interop.Wpf
{
    /// <summary>
    /// Our custom unhandled exception catcher.
    /// Hooks up exception handlers and forwards exception objects to VDS.
    /// </summary>
    internal class UnhandledExceptionSentinel
    {
        private IVideoHostServiceInterop host;

        /// <summary>Hooks up the UI thread and app domain exception handlers.</summary>
        public UnhandledExceptionSentinel()
        {
            // The dispatcher handler is hooked up only when a WPF application exists, while the
            // app-domain handler is always hooked up.
            if (Application.Current != null) // Will be null in unit tests
                Application.Current.DispatcherUnhandledException +=
                    OnDispatcherUnhandledException;

            AppDomain.CurrentDomain.UnhandledException +=
                OnAppDomainUnhandledException;
        }

        public void SetHost(IVideoHostServiceInterop host)
        {
            this.host = host;
        }

        /// <summary>Occurs on unhandled exception in a UI thread.</summary>
        /// <remarks>Design note: The Visual Studio debugger will usually halt
        /// on these exceptions, but it's nice to also catch them outside the
        /// debugger.</remarks>
        private void OnDispatcherUnhandledException(object sender,
                                                    DispatcherUnhandledExceptionEventArgs e)
        {
            if (host != null) {
                var ex = e.Exception;
                host.OnException(ex, false);
            } else {
                AppLog.Error("The following exception went unhandled on a UI thread:");
                AppLog.Exception(e.Exception);
            }

            // Marking the exception handled keeps the dispatcher running instead of ending the
            // application.
            e.Handled = true;
        }

        /// <summary>Occurs on unhandled exception in a non-UI thread.</summary>
        /// <remarks>Design note: In non-UI threads, the Visual Studio debugger
        /// will generally not halt on unhandled exception: Instead, it will
        /// exit the application immediately afterwards (and you won't see any
        /// log messages before that happens).</remarks>
        private void OnAppDomainUnhandledException(object sender,
                                                   UnhandledExceptionEventArgs e)
        {
            // While the app domain unloads, the exception is ignored and the thread is not put to
            // sleep.
            if (AppDomain.CurrentDomain.IsFinalizingForUnload())
                return; // Only happens relatively rarely in .NET (!)

            // ExceptionObject may be something other than an Exception, in which case null is
            // reported.
            var exceptionObject = e.ExceptionObject as Exception;

            if (host != null) {
                // We shouldn't hold a running ISA call because that keeps it
                // from dying during clean shutdown (has ended up blocking some
                // Selenium test runs). To get around that, we have to switch to
                // the main UI thread before we later block.
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    host.OnException(exceptionObject, true);
                }));
            } else {
                AppLog.Error("The following exception went unhandled on a " +
                             "worker thread - putting the thread to sleep:");
                AppLog.Exception(exceptionObject);
            }

            // Sleep the worker thread: any further operations are not
            // guaranteed to be well defined anyway after an exception.
            Thread.CurrentThread.IsBackground = true;
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
