/*
 * IUnknown COM list of Category structs, with Count, an indexed read and Add in that vtable order.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICategoryList
    {
        int Count { get; }
        Category this[int index] { get; }
        void Add(Category item);
    }
}
