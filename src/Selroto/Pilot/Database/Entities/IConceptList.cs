/*
 * IUnknown COM list of Concept structs, with Count, an indexed read and Add in that vtable order.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IConceptList
    {
        int Count { get; }
        Concept this[int index] { get; }
        void Add(Concept item);
    }
}
