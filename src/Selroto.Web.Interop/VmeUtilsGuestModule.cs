/*
 * Checks whether a service document URL responds within a timeout and reports the answer once to a
 * COM callback. The continuation runs on the calling thread's synchronization context, and
 * GetMainThreadScheduler installs a dispatcher context there when none is present. A failure whose
 * base exception is a WebException is reported as unavailable, while any other failure is logged
 * and rethrown.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Selroto.Interop.Wpf;
using Selroto.Utilities.Logging;

namespace Selroto.Web.Interop
{
    [Guid("870A4ACF-9CF5-4151-AAE5-DEDB17256FB1")]
    [ComVisible(true)]
    public class VmeUtilsGuestModule : IVmeUtils
    {
        public void CheckVmeAvailability(string serviceDocumentUrl, int timeOut, IVmeAvailabilityCallback callback)
        {
            // The callback is released once it has been called: by the continuation, or below when
            // no continuation was scheduled.
            var continued = false;
            try
            {
                // An invalid URL throws UriFormatException, which is not a WebException. It is
                // logged and rethrown, and the finally block releases the callback without calling
                // it.
                var urlAvailability = UrlAvailability.CheckUrlAvailability(new Uri(serviceDocumentUrl), timeOut);
                urlAvailability.ContinueWith(task =>
                {
                    // Exception is tested first because reading Result of a faulted task would
                    // throw; a faulted check reports false.
                    callback.VmeAvailable(task.Exception == null && task.Result);
                    ReleaseCallback(callback);
                }, GetMainThreadScheduler());
                // Set only after ContinueWith has been scheduled, so any earlier exception leaves
                // the release to the finally block.
                continued = true;
            }
            catch (Exception exception)
            {
                if (exception.GetBaseException() is WebException)
                {
                    callback.VmeAvailable(false);
                }
                else
                {
                    Trace.TraceError(Logger.ExceptionToMessage(exception));
                    throw;
                }
            }
            finally
            {
                if (!continued)
                {
                    ReleaseCallback(callback);
                }
            }
        }

        private static void ReleaseCallback(IVmeAvailabilityCallback callback)
        {
            if (Marshal.IsComObject(callback))
            {
                Marshal.ReleaseComObject(callback);
            }
        }

        private static TaskScheduler GetMainThreadScheduler()
        {
            // Installing a context here affects the current thread and remains for its later
            // calls.
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            }
            return TaskScheduler.FromCurrentSynchronizationContext();
        }
    }
}
