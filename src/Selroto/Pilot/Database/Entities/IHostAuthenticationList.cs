/*
 * IUnknown COM list of HostAuthentication entries, with Count, an indexer and Add in that vtable
 * order.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHostAuthenticationList
    {
        int Count { get; }
        HostAuthentication this[int index] { get; }
        void Add(HostAuthentication item);
    }
}
