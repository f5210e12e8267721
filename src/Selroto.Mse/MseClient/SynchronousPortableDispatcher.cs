/*
 * Runs delegates inline on the calling thread. BeginInvoke and Invoke both call DynamicInvoke at
 * once, and CheckAccess always returns true, so callers never marshal. The UnhandledException
 * event accepts and drops its handlers, and an exception thrown by a delegate reaches the caller
 * wrapped in a TargetInvocationException.
 */
using System;
using Selroto.Utilities.General;

namespace Selroto.Mse.MseClient
{
    internal class SynchronousPortableDispatcher : IPortableDispatcher
    {
        public event PortableUnhandledExceptionEventHandler UnhandledException
        {
            add
            {
            }

            remove
            {
            }
        }

        /// <summary>
        /// Returns only after the delegate has run, just like Invoke, instead of queuing it.
        /// </summary>
        public void BeginInvoke(Delegate dlg, params object[] arguments)
        {
            dlg.DynamicInvoke(arguments);
        }

        public bool CheckAccess()
        {
            return true;
        }

        public void Invoke(Delegate dlg, params object[] arguments)
        {
            dlg.DynamicInvoke(arguments);
        }
    }
}
