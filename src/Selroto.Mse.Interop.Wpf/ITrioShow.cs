using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// Lookups over every playlist that is loaded in the process.
    /// </summary>
    [ComVisible(true)]
    [Guid("CE4A5011-78B3-4116-AFFB-5A90BDD4B2D9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITrioShow
    {
        /// <summary>
        /// The entry at entryPath, or null when no loaded playlist has it.
        /// </summary>
        IPlaylistEntry FindEntry(string entryPath);
        /// <summary>
        /// The sorted, distinct scene and background scene paths of all loaded playlists.
        /// </summary>
        IInteropList GetAllScenePaths();
    }
}
