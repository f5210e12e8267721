using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// Implemented by the host: receives the answer of a request sent to a channel.
    /// </summary>
    [ComVisible(true)]
    [Guid("7FB27BAD-CD6E-498F-A839-7AD1C42408A3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IProfileCommandResponseListener
    {
        void ReceivedResponse(int reqId, string answer);
    }
}
