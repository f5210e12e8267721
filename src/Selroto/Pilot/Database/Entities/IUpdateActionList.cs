/*
 * IUnknown COM list of UpdateAction steps, read by index below Count and extended through Add.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUpdateActionList
    {
        int Count { get; }
        UpdateAction this[int index] { get; }
        void Add(UpdateAction item);
    }
}
