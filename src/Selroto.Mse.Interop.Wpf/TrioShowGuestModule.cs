/*
 * COM-visible wrapper over a TrioShow instance owned by each module. It looks up entries by path,
 * returning them in an interop wrapper or null when none is found, and returns all scene paths
 * copied into an InteropList.
 */
using System;
using System.Runtime.InteropServices;
using Selroto.Mse.Show;

namespace Selroto.Mse.Interop.Wpf
{
    [ComVisible(true)]
    [Guid("FD8F5F4B-068A-452A-9845-3E98A9128298")]
    public class TrioShowGuestModule : ITrioShow
    {
        private readonly TrioShow trioShow = new TrioShow();


        public IPlaylistEntry FindEntry(string entryPath)
        {
            var e = trioShow.FindEntry(entryPath);
            if (e != null)
                return new PlaylistEntryInterop(e);
            return null;
        }

        public IInteropList GetAllScenePaths()
        {
            return new InteropList(trioShow.GetAllScenePaths());
        }
    }

}
