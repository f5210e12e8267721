/*
 * IUnknown COM list of TableInfo entries, read by index below Count and extended through Add.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITableInfoList 
    {
        int Count { get; }
        TableInfo this[int index] { get; }
        void Add(TableInfo item);
    }
}
