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
            try
            {
                var urlAvailability = UrlAvailability.CheckUrlAvailability(new Uri(serviceDocumentUrl), timeOut);
                urlAvailability.ContinueWith(task =>
                {
                    callback.VmeAvailable(task.Exception == null && task.Result);

                }, GetMainThreadScheduler());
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
                if (Marshal.IsComObject(callback))
                {
                    Marshal.ReleaseComObject(callback);
                }
            }
        }

        private static TaskScheduler GetMainThreadScheduler()
        {
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            }
            return TaskScheduler.FromCurrentSynchronizationContext();
        }
    }
}
