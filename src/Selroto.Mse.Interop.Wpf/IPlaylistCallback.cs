using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// Callbacks the playlist control makes into its native host.
    /// </summary>
    [Guid("1EB7075F-3C4C-490F-98E0-FE7EBD16ACFB")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPlaylistCallback
    {
        /// <summary>Tells the host that a element was opened in rehearsal.</summary>
        /// <param name="path">Path of the element.</param>
        /// <param name="isTimelineElement">A convenience boolean to tell whether or not we are talking about a standard element.</param>
        void ElementOpened(String path, bool isTimelineElement);

        void ElementSelected(String path, bool isTimelineElement);

        /// <summary>Tells the host that the context has changed.</summary>
        /// <param name="newContext">New context.</param>
        void PlaylistContextChanged(IInteropDictionary newContext);

        /// <summary>Tells the host to come up with the icon.</summary>
        /// <param name="scenepath">Path of the scene to be rendered.</param>
        void RequestSceneIcon(String scenepath);

        /// <summary>Tells the host when an element context changes.</summary>
        /// <param name="path">Path to the element.</param>
        /// <param name="newContext">Newly updated context.</param>
        void ElementContextChanged(String path, IInteropDictionary newContext);

        /// <summary>Playlist has been deleted on disk.</summary>
        void PlaylistDeleted();

        /// <summary>Opens the filter editor for the playlist.</summary>
        /// <returns><code>true</code> if the filter changed, <code>false</code> otherwise.</returns>
        bool EditFilter();

        /// <summary>
        /// Error happened inside playlist control.
        /// </summary>
        /// <param name="message">
        /// A human readable string that describes the error.
        /// </param>
        void PlaylistError(String message);
    }
}
