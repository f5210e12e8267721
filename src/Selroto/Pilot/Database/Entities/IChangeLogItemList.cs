/*
 * IUnknown COM list of ChangeLogItem values, read by index below Count and extended through Add.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IChangeLogItemList
    {
        int Count { get; }
        ChangeLogItem this[int index] { get; }
        void Add(ChangeLogItem item);
    }
}
