/*
 * COM interface through which the host passes the guest its home URL and callback, toggles the
 * debug panel and disposes it.
 */
using System;
using System.Runtime.InteropServices;

namespace Selroto.OrderMgt.Interop.Wpf
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("72E801EF-972D-40F1-92C2-C66E6D3327CC")]
    public interface IOrderMgtInterop : IDisposable
    {
        void SetHomeUrlAndCallback(String url, IOrderMgtHost callback);
        void SetIsDebugToolsVisible(bool visible);
    }
}
