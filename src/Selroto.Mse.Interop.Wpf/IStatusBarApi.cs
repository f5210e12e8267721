using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// Implemented by the host: told when the status bar needs another height.
    /// </summary>
    [ComVisible(true)]
    [Guid("1CD60522-C4BC-4D17-99D2-600E22A2305F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStatusBarApi
    {
        void HeightChanged(int height);
    }
}
