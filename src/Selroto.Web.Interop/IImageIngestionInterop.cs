/*
 * Declares the COM interface that ImageIngestGuestModule implements: adding a server
 * configuration, setting the completion callback, clearing the control and asking whether any
 * server is configured.
 */
using System.Runtime.InteropServices;

namespace Selroto.Web.Interop
{
    [Guid("CFDB7A81-83F9-435D-B96C-BA0DA41C21C8")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IImageIngestionInterop
    {
        void Configure(string vosName, string uri, string username, string password);

        void SetCallbackListener(ISimpleCallback callback);

        void Clear();

        bool HaveVOSServers();
    }
}
