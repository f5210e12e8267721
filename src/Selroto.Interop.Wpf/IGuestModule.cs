using System.Runtime.InteropServices;

namespace Selroto.Interop.Wpf
{
    /// <summary>
    /// What the host calls on a guest module to get the module's UI.
    /// </summary>
    [Guid("C41F7A92-5D3B-4E86-B0A9-7E2D5F1C3B68")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGuestModule
    {
        /// <summary>
        /// Builds the module's UI as a child of the window that the parameters carry.
        /// </summary>
        IGuestUI CreateGuestUI(IGuestUIParameters parameters);
    }
}
