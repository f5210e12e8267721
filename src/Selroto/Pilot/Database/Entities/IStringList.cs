/*
 * IUnknown COM list of strings with Count, an indexer and Add, where member order fixes the vtable
 * slots.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStringList
    {
        int Count { get; }

        string this[int index] { get; }

        void Add(string item);
    }
}
