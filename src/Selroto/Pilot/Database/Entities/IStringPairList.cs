/*
 * IUnknown COM list of StringPair values, with Count, an indexer and Add in that vtable order.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStringPairList
    {
        int Count { get; }
        StringPair this[int index] { get; }
        void Add(StringPair item);
    }
}
