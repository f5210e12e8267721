using System.Runtime.InteropServices;

namespace Selroto.Interop.Wpf
{
    /// <summary>
    /// A guest module's UI as the host sees it: a child window inside the host's window.
    /// </summary>
    [Guid("3A9D2E71-8B64-4F0C-A5E2-1C7F6B8D9E24")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGuestUI
    {
        /// <summary>
        /// Module-specific API the host may call on this UI; null when the module sets none.
        /// </summary>
        object GuestSpecificApi { get; }
    }
}
