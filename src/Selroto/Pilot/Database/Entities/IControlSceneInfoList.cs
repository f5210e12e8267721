/*
 * IUnknown COM list of ControlSceneInfo records, read by index below Count and extended through
 * Add.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IControlSceneInfoList
    {
        int Count { get; }
        ControlSceneInfo this[int index] { get; }
        void Add(ControlSceneInfo item);
    }
}
