/*
 * IUnknown COM list of Playlist records, read by index below Count and extended through Add.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPlaylistList
    {
        int Count { get; }
        Playlist this[int index] { get; }
        void Add(Playlist item);
    }
}
