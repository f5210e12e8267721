/*
 * IUnknown COM list of ConfigParameter entries, with Count, an indexer and Add in that vtable
 * order.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IConfigParameterList
    {
        int Count { get; }
        ConfigParameter this[int index] { get; }
        void Add(ConfigParameter item);
    }
}
