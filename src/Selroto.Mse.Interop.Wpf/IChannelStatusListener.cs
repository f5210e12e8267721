using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// Implemented by the host: told when the status of a channel changes.
    /// </summary>
    [ComVisible(true)]
    [Guid("DB049AD3-DC3A-4D5D-9E7B-FF2B0DB13877")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IChannelStatusListener
    {
        void ChannelStatusChanged(string channel, string status);
    }
}
