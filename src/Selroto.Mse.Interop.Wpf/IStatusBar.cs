using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// The channel status bar of a profile.
    /// </summary>
    [ComVisible(true)]
    [Guid("D681AD92-D098-40AE-8394-5AF2E4F5649E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStatusBar : IMseGuestModule
    {
        /// <summary>
        /// Shows the profile with this name; a null or empty name keeps the current one.
        /// </summary>
        void SetProfile(string profile);
    }
}
