using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// The clip list of the active profile's MVCP handlers; it follows the MSE set through SetMseHost.
    /// </summary>
    [ComVisible(true)]
    [Guid("A88B7241-E06A-443A-930B-404037804CA2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICliplist : IMseGuestModule
    {
    }
}
