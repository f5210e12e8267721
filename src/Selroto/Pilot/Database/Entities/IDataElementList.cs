/*
 * IUnknown COM list of DataElement records, with Count, an indexed read and Add in that vtable
 * order.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDataElementList
    {
        int Count { get; }
        DataElement this[int index] { get; }
        void Add(DataElement item);
    }
}
