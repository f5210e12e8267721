using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// Sets the targets of a VDCP handler without showing anything.
    /// </summary>
    [ComVisible(true)]
    [Guid("469847C7-84D0-45DB-9139-71DA416DCB0D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVdcpConfiguration : IMseGuestModule
    {
        /// <summary>
        /// The path of the VDCP handler; null or empty for the default handler.
        /// </summary>
        String HandlerPath { get; set; }
        void SetPrimaryTarget(String collectionStoragePath);
        void SetFallbackTarget(String collectionStoragePath);
    }
}
