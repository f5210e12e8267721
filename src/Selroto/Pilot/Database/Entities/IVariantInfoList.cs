/*
 * IUnknown COM list of VariantInfo records, with Count, an indexer and Add in that vtable order.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVariantInfoList
    {
        int Count { get; }
        VariantInfo this[int index] { get; }
        void Add(VariantInfo item);
    }
}
