/*
 * Notifications a COM client receives from a payload refresh: each failure message, the refreshed
 * payload, or cancellation.
 */
using System.Runtime.InteropServices;

namespace Selroto.Vdf.Interop
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVdfPayloadRefreshCallback
    {
        void OnFinished(IVdfPayload payload);
        void OnError(string message);
        void OnCanceled();
    }
}
