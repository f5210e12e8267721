/*
 * Declares one COM-visible call that turns automatic reconnection on or off for a named host.
 */
using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    [Guid("B04E8F45-8E98-4664-B358-507FC3AB9BD3")]
    [ComVisible(true)]
    public interface IMseConnectionPool
    {
        void SetAutoReconnectForHost(String hostName, bool autoReconnect);
    }
}
