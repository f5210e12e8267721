using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// Implemented by the host: asked to open its VDCP configuration.
    /// </summary>
    [ComVisible(true)]
    [Guid("1D34710D-1B51-4328-B54C-3F83EC16D3C4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPlaylistVdcpCallback
    {
        /// <summary>
        /// handlerNameHint names the handler targeting the playlist, or is null.
        /// </summary>
        void OpenVdcpConfiguration(string handlerNameHint);
    }
}
