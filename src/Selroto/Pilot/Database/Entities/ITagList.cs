/*
 * IUnknown COM list of Tag records, with Count, an indexer and Add in that vtable order.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITagList
    {
        int Count { get; }
        Tag this[int index] { get; }
        void Add(Tag item);
    }
}
