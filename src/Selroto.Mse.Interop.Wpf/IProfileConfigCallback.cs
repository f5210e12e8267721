using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// Implemented by the host: told about the profile configuration.
    /// </summary>
    [ComVisible(true)]
    [Guid("D4753495-D39B-4D98-A734-F90F6486C1A9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IProfileConfigCallback
    {
        /// <summary>
        /// The profiles have been loaded from the MSE.
        /// </summary>
        void ProfilesLoaded();
        /// <summary>
        /// An error occurred; returns true when the host has dealt with it.
        /// </summary>
        bool OnError(string message);
    }
}
