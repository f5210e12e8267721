/*
 * Lets COM clients check a service document URL's availability, passing a timeout and a callback
 * object.
 */
using System;
using System.Runtime.InteropServices;
namespace Selroto.Web.Interop
{
    [ComVisible(true)]
    [Guid("CA762988-C9FA-4623-B64C-1D7B8C10EBF5")]
    public interface IVmeUtils
    {
        void CheckVmeAvailability(string serviceDocumentUrl, int timeOut, IVmeAvailabilityCallback callback);
    }
}
