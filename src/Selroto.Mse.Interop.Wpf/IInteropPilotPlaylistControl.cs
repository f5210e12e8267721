/*
 * Extends the playlist control COM interface with pilot-playlist settings: automatic preview, the
 * pilot database id and description, and whether two extra level buttons are shown. GetPlaylistXml
 * returns void and is paired with CancelGetPlaylistXml.
 */
using System;
using System.Runtime.InteropServices;
using Selroto.Interop.Wpf;
using Selroto.Mse.Controls.Wpf.Playlist;

namespace Selroto.Mse.Interop.Wpf
{
    [Guid("9700C784-19B0-4033-8022-543E24AD070F")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInteropPilotPlaylistControl : IInterOpPlaylistControl
    {
        bool GetAutoPreview();
        void SetAutoPreview(bool shouldAutoPreview);

        int GetPlaylistPilotDatabaseId();
        void SetPlaylistPilotDatabaseId(int id);

        String GetPlaylistPilotDatabaseDescription();
        void SetPlaylistPilotDatabaseDescription(String description);

        void GetPlaylistXml();
        void CancelGetPlaylistXml();

        /// <summary>By default pilot playlist has not the two 'scary' level buttons.</summary>
        /// <param name="showThatScaryStuff">True to make them visible.</param>
        void SetShowOneOrTwoScaryButtons(Boolean showThatScaryStuff);
    }
}
