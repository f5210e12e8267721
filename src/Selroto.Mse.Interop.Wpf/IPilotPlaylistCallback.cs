using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// Implemented by the host: receives the answer of GetPlaylistXml.
    /// </summary>
    [ComVisible(true)]
    [Guid("E569CBAF-C93F-47D4-B240-C45226A4F106")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPilotPlaylistCallback
    {
        void PlaylistXmlReceived(string xml);
        void GetPlaylistXmlFailed();
    }
}
