/*
 * Handle on an asynchronous refresh that lets the client swap its callback or cancel.
 */
using System.Runtime.InteropServices;

namespace Selroto.Vdf.Interop
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVdfPayloadRefresher
    {
        IVdfPayloadRefreshCallback Callback { get; set; }
        void Cancel();
    }
}
