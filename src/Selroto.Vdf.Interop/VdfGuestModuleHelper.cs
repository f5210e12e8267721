/*
 * Releases a callback's runtime callable wrapper when it is a COM object. Null and managed
 * callbacks are left alone, so callers can pass any callback.
 */
using System.Runtime.InteropServices;

namespace Selroto.Vdf.Interop
{
    internal class VdfGuestModuleHelper
    {
        internal static void ReleaseCallback(object callback)
        {
            if (callback == null)
            {
                return;
            }

            if (Marshal.IsComObject(callback))
            {
                Marshal.ReleaseComObject(callback);
            }
        }
    }
}
