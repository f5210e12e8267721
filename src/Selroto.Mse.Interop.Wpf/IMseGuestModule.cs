using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// A guest module that works on one MSE; the host names it before anything else.
    /// </summary>
    [ComVisible(true)]
    [Guid("4C6CB654-DE0C-4F46-A460-6992DF40E366")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMseGuestModule
    {
        /// <summary>
        /// Connects the module to the MSE on host ("name" or "name:port").
        /// </summary>
        void SetMseHost(string host);
    }
}
