using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// Implemented by the host: told when the last element shown on a channel changes.
    /// </summary>
    [ComVisible(true)]
    [Guid("B7B67A95-27C3-4E38-8102-FD3E4E4AC55B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ILastElementChangedListener
    {
        void LastElementChanged(string channel, string element);
    }
}
