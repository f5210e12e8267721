using System;
using System.Runtime.InteropServices;

namespace Selroto.Interop.Wpf
{
    /// <summary>
    /// What the host hands over when it asks a guest module for its UI: the host window the UI
    /// goes into, its size, and a module-specific object (usually a host callback).
    /// </summary>
    [Guid("6E0B5A3C-2F41-4C8E-9D17-5B2A9C4E7F10")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGuestUIParameters
    {
        /// <summary>
        /// Handle of the host window that becomes the parent of the guest window.
        /// </summary>
        IntPtr ParentWindow { get; }

        int Width { get; }

        int Height { get; }

        /// <summary>
        /// Module-specific object from the host; each module casts it to the API it expects.
        /// </summary>
        object ModuleSpecificParameter { get; }
    }
}
