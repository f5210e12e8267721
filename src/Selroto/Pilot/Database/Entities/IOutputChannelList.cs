/*
 * IUnknown COM list of OutputChannel records, with Count, an indexer and Add in that vtable order.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOutputChannelList
    {
        int Count { get; }
        OutputChannel this[int index] { get; }
        void Add(OutputChannel item);
    }
}
